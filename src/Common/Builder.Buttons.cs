/*
 * Button handlers for a Builder that turn a clicked column or the current selection into stored
 * procedure calls, HTTP calls or generated PL/SQL blocks. Most handlers work over the selected ids
 * or the current _ItemId, call the database through _DB and report progress through _Wait. Several
 * finish by handing a result to ButtonClicked, refreshing, or marshalling DoSaved back to the
 * form. Long loops run on a separate thread; ADDRESS_API also pumps window messages until its
 * worker ends or the user cancels. DOSUBMIT and DOUNSUBMIT place the table's update SQL, a submit
 * or unsubmit procedure and a log insert inside one savepoint-guarded block run through DoWhile.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 
    /// </summary>
    public partial class Builder
    {
        /// <summary>
        /// Parameterless callback, used as DOSUBMIT's after-submit hook and to marshal DoSaved onto
        /// the form's thread in DoSQL.
        /// </summary>
        public delegate void EditedHandler();

        #region 按钮之微信获取素材

        /// <summary>
        /// Asks for a cutoff date, then requests the WeChat draft and material lists one offset at
        /// a time and stores items newer than the cutoff with WXimage_ADD or WXNEWS_ADD. An InvokeC
        /// value of 1 selects images; any other value selects news.
        /// </summary>
        void MaterialToken()
        {
            var box = new InputBox("往前自动索引", "索引时间", InputType.Date);
            box.ShowDialog();
            var dt = Func.ConvertDate(box.Value);
            var token = Func.GetAppToken();
            var isImg = Func.GetIntVal(InvokeC) == 1;

            // Both endpoints are processed in this order. The draft count reply gives total_count,
            // while the material count reply gives separate image and news counts, picked just
            // below.
            var ms = new[] { "draft/count", "material/get_materialcount" };

            foreach (var m in ms)
            {
                var js = JsonHelper.PostHttp(WXAPI + m + "?access_token=" + token);
                var c = JsonHelper.ParseFromJson<wx_count>(js);
                // A non-empty errmsg in a count reply aborts the whole run through ThrowExp,
                // before any item is fetched for that endpoint.
                if (!Func.IsNull(c.errmsg))
                    Func.ThrowExp(c.errmsg);

                var total = (isImg ? c.image_count : c.news_count);
                if (m == "draft/count")
                    total = c.total_count;

                // total is the number of requests, one per offset, and only item[0] of each reply
                // is read, so a news_count of 30 means 30 calls and at most 30 stored rows.
                for (int i = 0; i < total; i++)
                {
                    _Wait.ShowMessage("正在" + InvokeC.DispName + (i + 1));
                    wx_newsin m1 = new wx_newsin();
                    if (isImg) m1.type = "image";
                    m1.offset = i;
                    var js1 = JsonHelper.GetJson<wx_newsin>(m1);
                    // The batch endpoint paired with the count endpoint of the current pass.
                    var url = m == "draft/count" ? "draft/batchget" : "material/batchget_material";
                    js = JsonHelper.PostHttp(WXAPI + url + "?access_token=" + token, js1);

                    if (isImg)
                    {
                        var m2 = JsonHelper.ParseFromJson<wx_image>(js);
                        // A reply without an item list is read again as an error reply; its errmsg
                        // is shown and logged under 1840, and the loop moves on to the next
                        // offset.
                        if (m2.item == null)
                        {
                            var m4=JsonHelper.ParseFromJson<wx_result>(js);
                            _Wait.ShowMessage(m4.errmsg);
                            Logger(1840, InvokeC.DispName + "失败", m4.errmsg);
                        }
                        else
                        {
                            var item = m2.item[0];
                            // For images, the first item older than the cutoff ends the current
                            // pass with break, so later offsets of that list are not requested.
                            if (GetWxDate(item.update_time) < dt)
                            {
                                _Wait.ShowMessage("创建时间小于 " + box.Value);
                                break;
                            }
                            _DB.ExecuteNonQuery("WXimage_ADD",
                                _UI.CID, item.media_id, item.name, item.url,
                                GetWxDate(item.update_time));
                        }
                    }
                    else
                    {
                        var m2 = JsonHelper.ParseFromJson<wx_news>(js);
                        if (m2.item == null)
                        {
                            var m4 = JsonHelper.ParseFromJson<wx_result>(js);
                            _Wait.ShowMessage(m4.errmsg);
                            Logger(1840, InvokeC.DispName + "失败", m4.errmsg);
                        }
                        else
                        {
                            var item = m2.item[0];
                            // For news, an older item is only reported, and the loop still goes on
                            // to the next offset.
                            if (GetWxDate(item.update_time) < dt)
                            {
                                _Wait.ShowMessage("创建时间小于 " + box.Value);
                            }
                            else
                            {
                                // A failing insert of one news item is shown and skipped, so the
                                // rest of the list is still imported.
                                try
                                {
                                    _DB.ExecuteNonQuery("WXNEWS_ADD",
                                        _UI.CID, item.media_id, item.content.news_item[0].title,
                                        item.content.news_item[0].url, GetWxDate(item.update_time));
                                }
                                catch (Exception ex)
                                {
                                    _Wait.ShowMessage(ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region 按钮之自动识别

        /// <summary>
        /// Optionally resets iszddz to 0 for the invoking table. It then runs ADDRESS_API_Row for
        /// every row on a background thread, while this thread loops on Application.DoEvents so the
        /// window stays live and the cancel flag can be read.
        /// </summary>
        void ADDRESS_API(DataRowCollection drs)
        {
            if (UserWait.yesnoMsg(this, "是否不活动地址重新识别"))
            {
                InvokeC.Table.Updates.Add("iszddz", "0");
                DoWhile(InvokeC.Table.GetupdateSql());
            }

            string token = "";

            Thread td = new Thread(new ThreadStart(() =>
            {
                int i = 1;

                foreach (DataRow dr in drs)
                {
                    ADDRESS_API_Row(dr, token);

                    _Wait.ShowMessage((i++) + " / " + drs.Count + " 地址正在识别", 0.2);
                }
            }));

            td.IsBackground = true;
            td.Start();
            // Cross-thread checks stay off only while the polling loop runs and are set back to
            // true after it, whichever way the loop ends.
            Control.CheckForIllegalCrossThreadCalls = false;

            // The loop ends in one of two ways. Either the worker finishes, in which case the
            // count is shown and the view refreshed, or the user confirms cancel, in which case
            // the worker is aborted and nothing is refreshed. Declining the prompt clears IsCancel
            // so it is not asked again at once.
            while (true)
            {
                if (!td.IsAlive)
                {
                    ShowMessage(drs.Count + " 条地址识别完成");
                    DoRefresh();
                    break;
                }

                if (_Wait.IsCancel)
                {
                    if (UserWait.yesnoMsg(this, "确定要取消吗？"))
                    {
                        td.Abort();
                        break;
                    }
                    else
                    {
                        _Wait.IsCancel = false;
                    }
                }

                Application.DoEvents();
            }

            Control.CheckForIllegalCrossThreadCalls = true;
        }

        #endregion

        #region 按钮之执行操作

        private void DoMsBtnClick(Column c)
        {
            // Gets the txSku menu item and opens its scan input; both callbacks empty and refocus
            // the box so the next SKU can be scanned straight away.
            var txSku = UserWait.FindToolStripItem(_MenuStrip, "txSku", "温馨提示...");

            txSku.ShowInputBox("扫描商品SKU按Enter", (sender, e) =>
            {
                txSku.Text = "";
                txSku.Focus();
            }, (sender, e) => {
                txSku.Text = "";
                txSku.Focus();
            });
        }

        /// <summary>
        /// Runs the column's Process procedure on the selection. In a list view with TmpSql it is
        /// called once with all ids joined; otherwise it is called once per id, each followed by
        /// Speaking.
        /// </summary>
        private void DoBusStatusClick(Column c)
        {
            string rst = null;

            // A numeric Memo above 20 raises the database timeout for this run, and it is set back
            // to 20 at the end. For example, Memo "120" gives TimeOut 120 during the calls, then
            // 20.
            int xiao_shuadd = 20;
            if (Func.IsDigital(c.Memo))
            {
                xiao_shuadd = Func.ConvertInt(c.Memo);
                if(xiao_shuadd > 20)
                    _DB.TimeOut = xiao_shuadd;
            }

            string emit = c.Process;

            if (_UI is DataList && c.TmpSql)
            {
                rst = _DB.ExecuteScalar(emit, Func.Join(ids), _UserId);
            }
            else
            {
                foreach (var id in ids)
                {
                    // A ":2" suffix marks a procedure that also takes the user id. It is stripped
                    // and called with (id, user id). Other procedures are wrapped as a call with
                    // v_id and run through DoWhile, and a non-empty SubmitEmit becomes the result.
                    if (emit.EndsWith(":2"))
                    {
                        rst = _DB.ExecuteScalar(emit.Replace(":2", ""), id, _UserId);
                    }
                    else
                    {
                        // In a list view _ItemId is moved to each id before its DoWhile call.
                        if (_UI is Normetro.Frame.WinUI.DataList)
                            _ItemId = Func.ConvertInt(id);

                        DoWhile("" + emit + "(v_id);\r\n");
                        if (SubmitEmit.Length > 0)
                            rst = SubmitEmit;
                    }

                    Speaking(id.ToString());
                }

            }

            if (xiao_shuadd > 20)
                _DB.TimeOut = 20;


            // rst holds whatever was assigned last, from the joined call or from the per-id loop,
            // or null if nothing was assigned.
            ButtonClicked(rst, c);
        }
        #endregion


        #region 按钮之引用(通用)
        /// <summary>
        /// Calls the column's Emit command through Func.InvokeEx once per selected id. Each
        /// successful reply passes its scale to ButtonClicked; the success message appears only
        /// when Required is set.
        /// </summary>
        private void DoGoto(Column C)
        {
            var ui = _UI;
            string cmd = C.Emit;
            foreach (string id in ids)
            {
                var jout = Func.InvokeEx(this, cmd, id.ToString());
                if (jout != null && jout.success)
                {
                    this.ButtonClicked(jout.scale, C);
                    if (C.Required)
                        ui.ShowMessage(C.DispName + "成功");
                }
            }
        }
        #endregion

        //=======================================================//

        void DoMD(string text)
        {
            _UI.B.DoSubmit(text);
        }

        /// <summary>
        /// Submits, passing a callback that prints the current _ItemId.
        /// </summary>
        void DoMDPRINT(string text)
        {
            DoSubmit(text, () => {
                DoPrint(_ItemId);
            });
        }

        void DoPRTLBL(Column c, int id)
        {
            // Creates a print record for the given id and this table through BusPrint_Create, then
            // opens editor 734 on the id that comes back.
            string pid = _UI.DB.ExecuteScalar("BusPrint_Create", id, T.ID, _UserId);
            OpenEdit(734, Func.ConvertInt(pid));
        }

        void DOUNSUBMIT(string text)
        {
            // Throws before any SQL is built if the table has no Unsubmit procedure.
            if (string.IsNullOrEmpty(T.Unsubmit))
                Func.ThrowExp("请先设置【" + text + "】存储过程！");

            var ts = T.UpdateSQL;
            var emit = T.Unsubmit;

            // 后缀后加“:2” 是指有汇仓参数
            if (emit.EndsWith(":2"))
                ts += string.Format("{0}(v_id, {1}, v_emit);\r\n", emit.Replace(":2", ""), _UserId);
            else
                ts += string.Format("{0}(v_id, v_emit);\r\n", emit);
            // AddLog is a format string filled with the table id and the button text, so each run
            // also writes a log row.
            ts += string.Format(AddLog, T.ID, text);

            // The wrapper binds :p1 to v_id and :p2 to v_emit and sets savepoint a. On any error
            // it rolls back to that savepoint unless the last three characters of SQLCODE are 999.
            // Either way the error text plus those characters is returned through :r_out. For
            // example, SQLCODE -20999 keeps the work done so far and returns SQLERRM followed by
            // 999.
            ts = string.Format("declare\r\nv_emit  nvarchar2(255);\r\nv_err   nvarchar2(2000);\r\nv_id    number(10);\r\nbegin\r\n    v_id := :p1;\r\n    v_emit := :p2;\r\n    begin\r\n        savepoint a;\r\n        {0}      \r\n    EXCEPTION\r\n        WHEN OTHERS THEN\r\n        if substr(SQLCODE,-3) != '999' then\r\n            rollback to a;\r\n        end if;\r\n        v_err := SQLERRM || substr(SQLCODE,-3);\r\n    end;\r\n    :r_out := v_err;\r\nend;", ts);

            DoWhile(ts, text);
        }

        /// <summary>
        /// Runs the same savepoint block as DOUNSUBMIT, but with the Submit procedure, then fires
        /// the submit SMS trigger. In an edit form it then opens SubmitEmit if that is set,
        /// refreshes if the status column is a SubItem select, and otherwise closes the form.
        /// Submited runs last.
        /// </summary>
        void DOSUBMIT(string text, EditedHandler Submited)
        {
            var submit = T.Submit;
            var ts = T.UpdateSQL;
            var emit = submit;
            // 后缀后加“:2” 是指有汇仓参数
            if (emit.EndsWith(":2"))
                ts += string.Format("{0}(v_id, {1}, v_emit);\r\n", emit.Replace(":2", ""), _UserId);
            else
                ts += string.Format("{0}(v_id, v_emit);\r\n", emit);
            ts += string.Format(AddLog, T.ID, text);

            ts = string.Format("declare\r\nv_emit  nvarchar2(255);\r\nv_err   nvarchar2(2000);\r\nv_id    number(10);\r\nbegin\r\n    v_id := :p1;\r\n    v_emit := :p2;\r\n    begin\r\n        savepoint a;\r\n        {0}      \r\n    EXCEPTION\r\n        WHEN OTHERS THEN\r\n        if substr(SQLCODE,-3) != '999' then\r\n            rollback to a;\r\n        end if;\r\n        v_err := SQLERRM || substr(SQLCODE,-3);\r\n    end;\r\n    :r_out := v_err;\r\nend;", ts);

            DoWhile(ts, text);

            T.SmsTrig(ActionType.Submit, _ItemId);

            if ((_UI is Normetro.Frame.WinUI.DataEdit) == true)
            {
                if (SubmitEmit.Length > 0)
                    DoOpenEdit(SubmitEmit);
                else if(T.StatusColumn != null
                    && T.StatusColumn.SelectType == Common.SelectType.SubItem)
                {
                    DoRefresh();
                }
                else
                    ((Form)_UI).Close();
            }

            if (Submited != null)
                Submited();
        }

        /// <summary>
        /// Voids or deletes the current _ItemId in one anonymous PL/SQL block assembled from
        /// statement strings, in this order: bind, update SQL, status check, Recycle, delete,
        /// detail cleanup, flow recycle, _PB's saved SQL and log.
        /// </summary>
        void DoRemove(string text)
        {
            var ts = new List<string>();
            ts.Add("v_id := :p1;");
            ts.Add(T.UpdateSQL);

            // With StatusLimit, a row whose status is at or above SubmitValue raises geterr,
            // aborting the block. For example, with SubmitValue 2, status 3 is refused and status
            // 1 passes.
            if (T.StatusLimit)
            {
                ts.Add("" + string.Format("select {0} into v_status from {1} where id=v_id;",
                    T.StatusColumnName, T.RealTable));

                ts.Add("" + string.Format("if v_status>={0} then\r\ngeterr('单据已提交，不能作废！');end if;",
                    T.SubmitValue));
            }

            if (!string.IsNullOrEmpty(T.Recycle))
                ts.Add(T.Recycle + "(v_id);");

            // HasIsDel chooses a soft delete that sets isdel=1 over a real delete.
            ts.Add("" + string.Format(T.HasIsDel ?
                "update {0} set isdel=1 where id=v_id;"
                : "delete from {0} where id=v_id;", T.RealTable));

            // Rows in the table named with the MS suffix are removed only on a real delete.
            if (!T.HasIsDel && T.IsMS())
                ts.Add("" + string.Format("delete from {0}MS where dtid=v_id;", T.RealTable));

            if (T.HasIsDel && T.HasFlow)
                ts.Add(string.Format("flowrun_recycle({0},v_id,1);",T.ID));

            if (_PB != null)
                ts.Add(_PB.ExecSaved(0));

            // Tables whose name ends in LOG get no log entry of their own.
            if (!T.TableName.EndsWith("LOG"))
                ts.Add(string.Format(AddLog, T.ID, text));

            // v_status is always declared so the optional status check can select into it.
            var sql = "DECLARE\r\n"
                + "v_id number(10);v_status number(10);\r\n"
                + "BEGIN\r\n"
                + Func.JoinX(ts) + "\r\n"
                + "END;";

            // The single argument binds :p1, which supplies v_id.
            _DB.ExecuteNonQueryStr(sql, _ItemId);
        }
        #region;
        /// <summary>
        /// Runs a scalar query through the button's LongRead and stores the returned value in
        /// _ItemId. It then calls DoSaved on the form's thread with Control.Invoke.
        /// </summary>
        void DoSQL(string sql, List<string> val)
        {
            _UI.Butn.HadClicked = false;

            _UI.Butn.LongRead(() =>
            {
                this._ItemId = Func.ConvertInt(_DB.ExecuteScalarSql(sql, val.ToArray()));

                ((Control)_UI).Invoke(new EditedHandler(DoSaved));
            });
        }
        #endregion

        #region 洽客商品上传更新

        private void DoQKBtnClick(Column C)
        {
            // The local array shadows the ids field, so the worker thread iterates a fixed copy of
            // the selection.
            string[] ids = this.ids.ToArray();
            int all = ids.Length;

            // An empty QKHelper.URL throws before any thread starts; a Process value other than
            // the two cases does nothing.
            if (string.IsNullOrEmpty(QKHelper.URL))
                Func.ThrowExp("请先设置URL");

            switch(C.Process)
            {
                case "上传":
                    new Thread(new ThreadStart(() =>
                    {
                        // i++ inside the message makes the counter 1-based: the first message
                        // reads 1 / all.
                        int i = 1;
                        foreach (var id in ids)
                        {
                            _Wait.ShowMessage("正在上传洽客商品 " + i++ + " / " + all);
                            QKHelper.SetProduct(id);
                        }

                    })).Start();

                    break;
                case "更新":

                    new Thread(new ThreadStart(() =>
                    {
                        int i = 1;
                        foreach (var id in ids)
                        {
                            _Wait.ShowMessage("更新洽客商品 " + i++ + " / " + all);
                        }
                    })).Start();

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs the invoking table's Submit procedure for each selected id on a new thread, with
        /// null as the second argument. The method returns as soon as the thread starts.
        /// </summary>
        private void DoImport1(Column c)
        {
            string[] ids = this.ids.ToArray();
            int all = ids.Length;

            new Thread(new ThreadStart(() =>
            {
                int i = 1;
                var t = InvokeC.Table;
                foreach (var id in ids)
                {
                    _Wait.ShowMessage("正在导入单据 " + i++ + " / " + all);
                    _DB.ExecuteNonQuery(t.Submit, id, null);
                }
            })).Start();
        }

        /// <summary>
        /// Calls MRPNEED_DOPLAN for the current item and user with the given ids string, then
        /// reruns the search of the Keys1 sub-table.
        /// </summary>
        public void DoDoPlan(string ids)
        {
            SubTable sub = InvokeC.Table.UI.Keys["Keys1"] as SubTable;

            _DB.ExecuteNonQuery("MRPNEED_DOPLAN", _ItemId, _UserId, ids);
            sub.B.DoSearch();
        }

        /// <summary>
        /// Checks each row's payment by calling the EPAY Query service named by column f2, using
        /// the value of column f1 and the row's StoreId. The first unsuccessful reply throws and
        /// stops the loop.
        /// </summary>
        public void InportRow(DataRow[] drs,string f1,string f2,string f3)
        {
            int i = 1 , all = drs.Length;
            foreach (DataRow dr in drs)
            {
                int storeId = Func.ConvertInt(dr["StoreId"]);
                decimal amount = Func.ConvertMoney(dr[f3]);

                _Wait.ShowMessage("正在验证收款单 " + (i++) + " / " + all);

                var rst = _DB.PostHttpMT("EPAY", dr[f2] + ".Query", _UserId, dr[f1].ToString(), storeId);

                if(rst.success)
                {
                    _Wait.ShowMessage(dr[f1] + " 收款成功", 2);

                    // The status=1 condition means only rows still at status 1 move to 2, stamped
                    // with the current user and time; rows in any other status are left as they
                    // are.
                    Func.UI.DB.ExecuteScalarStr(
                        "update buspay set status=2, submiter=:1, submitdate=sysdate where id=:2 and status=1",
                        Func.UI.UserId, dr["ID"]);
                        
                }
                else
                    Func.ThrowExp(dr[f1] + " 收款不成功！" + rst.error);
            }
        }

        void DoCopyPpers(Normetro.Frame.WinUI.Selector selOrg)
        {
            // The selector's table id chooses the procedure: 311 uses DEFSTORE_COPYPPERS and 554
            // uses SYSUSER_COPYPPERS, each given _ItemId and ActiveIndex.
            if (selOrg.TableId == 311)
                _DB.ExecuteNonQuery("DEFSTORE_COPYPPERS", _ItemId, selOrg.ActiveIndex);
            else if (selOrg.TableId == 554)
                _DB.ExecuteNonQuery("SYSUSER_COPYPPERS", _ItemId, selOrg.ActiveIndex);

            _Wait.ShowMessage("复制店仓权限成功。", 0.5);
        }
    }
}
