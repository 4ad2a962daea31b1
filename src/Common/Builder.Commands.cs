/*
 * Handles the command buttons of screens built by Builder. The right-hand toolbar
 * (Tool_ItemClicked) and the paging bar (Navi_Search) each dispatch on the clicked item's name to
 * search, edit, batch actions, printing, import/export and window toggles. Batch actions build one
 * Oracle PL/SQL block from per-record steps chosen by the table metadata T, run it asynchronously
 * through _Wait, and re-run the search when it finishes. Printing looks up a printer name in
 * system variables: an empty name opens a preview, a name prints directly through an RdlcViewer,
 * and a missing viewer opens the print-template setup. Paging state (PageSize, PageIndex,
 * PageCount) is set up in NaviInit, changed in Navi_Search and reconciled with the row count in
 * SetCount, which also stores the target page in each page button's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using FlexCell;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 列表、编辑，查询条生成器类 - 存放DV相关
    /// </summary>
    public partial class Builder
    {
        /// <summary>
        /// 右侧操作栏
        /// </summary>
        private void Tool_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripItem tsb = e.ClickedItem;
            // Drops a two-character prefix from the item name, so "xxSearch" becomes "Search". A
            // name of two characters or fewer becomes "" and the click is ignored.
            string name = tsb.Name.Length > 2 ? tsb.Name.Substring(2) : "";
            if (name == "")
                return;
            switch (name)
            {
                case "Search":
                    // Resets to the first page so a new search cannot land on a page past the end
                    // of the new result.
                    PageIndex = 0;
                    DoSearch();
                    break;
                case "Insert":
                    // Opens the edit form for the current table with item id 0. CopyTo below
                    // passes the active row index in the same position instead.
                    OpenEdit(T.ID, 0, true);
                    break;
                case "Update":
                    OpenEdit();
                    break;
                case "Delete":
                    // The button text becomes the action name, which appears in the confirmation,
                    // in the per-record error prefix and in the log entry that DoBatch builds.
                    DoBatch(tsb.Text, ActionType.Delete);
                    break;
                case "Revert":
                    DoBatch(tsb.Text, ActionType.Revert);
                    break;
                case "Submit":
                    DoBatch(tsb.Text, ActionType.Submit);
                    break;
                case "Unsubmit":
                    DoBatch(tsb.Text, ActionType.Unsubmit);
                    break;
                case "Flow":
                    DoFlow();
                    break;
                case "SaveAll":
                    break;
                case "Export":
                    DoExport();
                    break;
                case "Import":
                    DoImport();
                    break;
                case "ImpAnti":
                    DoBatch(tsb.Text, ActionType.ImpAnti);
                    break;
                case "Max":
                    // The cast assumes this item is a ToolStripButton. While it is checked, the
                    // search panel stays hidden; clicking again shows the panel.
                    ToolStripButton tsbMax = (ToolStripButton)tsb;
                    tsbMax.Checked = !tsbMax.Checked;
                    if (_Search != null)
                        _Search.Visible = !tsbMax.Checked;
                    break;
                case "CopyTo":
                    OpenEdit(T.ID, Func.ConvertInt(ActiveIndex), true);
                    break;
                case "Print":
                    DoPrints();
                    break;
                case "PrintSet":
                    DoPrintSet();
                    break;
                case "PrintView":
                    // A preview needs a selected row, and uses that row's ActiveId.
                    if (IsSelRow())
                    {
                        DoPrintView(ActiveId);
                    }
                    else
                    {
                        ShowWarning("请选择要打印预览的单据！");
                    }
                    break;
                case "BusPrint":
                    DoBusPrints();
                    break;
                case "RdlcGrid":
                    DoRdlcGrid();
                    break;
                case "Close":
                    _UI.Close();
                    break;
                case "Batch":
                    new BatchEdit() { B = this }.ShowDialog();
                    break;
                case "Favs":
                    _UI.DoFavs();
                    break;
                case "UserCol":
                    OpenUserCol();
                    break;
            }
        }
        /// <summary>
        /// 自定义列表项目
        /// </summary>
        private void OpenUserCol()
        {
            // Opens the column-customisation form as a child of this builder. Its close handler
            // reloads the screen when the user confirms.
            UserCol col = new UserCol();
            col.B = this;
            OpenChild(col);
            col.FormClosed += new FormClosedEventHandler(col_FormClosed);
        }

        private void col_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Nothing happens unless the form closed with OK.
            if (((UserCol)sender).DialogResult == DialogResult.OK)
            {
                // Removes the cached table definition for T.ID so the refresh rebuilds with the
                // new column settings. Only DataList, DataEdit and Selector screens are refreshed;
                // any other UI type keeps its current display.
                _UI.FM.Tables.Remove(T.ID);
                if (_UI is DataList)
                    ((DataList)_UI).DoRefresh();
                else if (_UI is DataEdit)
                    ((DataEdit)_UI).DoRefresh();
                else if (_UI is Selector)
                    ((Selector)_UI).DoRefresh();
            }
        }
        /// <summary>
        /// 合并显示多个矩阵单据
        /// </summary>
        public void DoRdlcGrid()
        {
            // SelectCheck returns the checked rows. An empty array leads to the warning at the
            // bottom.
            DataRow[] rs = SelectCheck();
            if (rs.Length > 0)
            {
                // A single row goes ahead without asking; several rows need the user's
                // confirmation first.
                if (rs.Length == 1 || ShowQuestion("是否要合并显示 " + rs.Length + " 条单据的矩阵明细？"))
                {
                    // Joins the first column of each row into an IN clause, e.g. rows with ids 5
                    // and 8 give "in (5,8)" after the trailing comma is trimmed.
                    string ids = "";
                    foreach (DataRow r in rs)
                        ids += r[0] + ",";
                    RdlcGrid g = new RdlcGrid();
                    g.B = this;
                    g.IDS = "in (" + ids.TrimEnd(',') + ")";
                    OpenChild(g);
                }
            }
            else
            {
                ShowWarning("请选择要显示的单据！");
            }
        }
        /// <summary>
        /// 打印条码，价签
        /// </summary>
        public void DoBusPrints()
        {
            DataRow[] rs = SelectCheck();
            if (rs.Length > 0)
            {
                if (rs.Length == 1 || ShowQuestion("是否要批量打印 " + rs.Length + " 条单据的条码价签？"))
                {
                    string ids = "";
                    foreach (DataRow r in rs)
                        ids += r[0] + ",";
                    string pid = "";
                    // The first delegate does the data work. The second, in the completion
                    // position (as in DoBatch), opens the preview once that work is done.
                    _Wait.RunAync(delegate()
                    {
                        // pid is captured by both delegates. It is fetched here inside the work
                        // delegate, so the completion delegate reads the value set during the run.
                        if (pid == "")
                            pid = RdlcViewers.GetPrintId(_UI.CID);//先取打印ID
                        // One call passes three parameters: the selected item ids, the print id,
                        // and a barcode-print log table built by GetToolTable from the same ids
                        // and print id.
                        DataSet ds = _DB.ExecuteDataSet("VW_ITEM8List", new object[]{
                        "wd_ItemIDs:" + ids.TrimEnd(','),
                        "wd_PrintID:" + pid,
                       "syt_ItemBarcodePrintLog_Save:"+RdlcViewers.GetToolTable(542,ids,pid,_DB)}//条码打印日志
                        );
                        // Each SKUBARCODE value is passed through Func.NM2 before the data set is
                        // bound.
                        foreach (DataRow r in ds.Tables[0].Rows)
                            r["SKUBARCODE"] = Func.NM2(r["SKUBARCODE"]);
                        _DB.BindData(ds);
                        // This Math is the calculator type used here, not System.Math. It runs the
                        // child rules of rule 9 of table 542 over the result table. ExecSaveSQL
                        // then writes out what binding and calculation produced.
                        Math calc = new Math();
                        calc.TagTable = ds.Tables[0];
                        calc.DB = _DB;
                        calc.RunCalcs(TableCache.Instance[542].Rule(9).Childs);
                        _DB.ExecSaveSQL();
                    }
                    ,
                    delegate()
                    {
                        // Previews the print batch by its print id, using the template of table
                        // 542.
                        DoPrintView(Func.ConvertInt(pid), 542);
                    });
                }
            }
            else
            {
                ShowWarning("请选择要打印的单据！");
            }
        }
        /// <summary>
        /// 批量打印
        /// </summary>
        public void DoPrints()
        {
            DataRow[] rs = SelectCheck();
            if (rs.Length > 0)
            {
                string printer = GetPrinter();
                // With no printer configured, only the first selected row is previewed; the other
                // selected rows are not printed.
                if (string.IsNullOrEmpty(printer))
                    DoPrintView(Func.ConvertInt(rs[0][0]));
                else
                {
                    // Viewers are cached per table id in FM.RdlcViewers. A missing viewer sends
                    // the user to template setup instead of printing.
                    RdlcViewer viewer = _UI.FM.RdlcViewers[T.ID];
                    if (viewer != null)
                    {
                        viewer.Printer = printer;
                        if (rs.Length == 1 || ShowQuestion("是否要批量打印 " + rs.Length + " 条单据？"))
                        {
                            // Each row is loaded and printed in turn. A row whose LoadData returns
                            // false is skipped without a message.
                            foreach (DataRow r in rs)
                                if (viewer.LoadData(Func.ConvertInt(r[0])))
                                    viewer.Print(printer);
                        }

                    }
                    else
                    {
                        DoPrintSet();
                    }
                }
            }
            else
            {
                ShowWarning("请选择要打印的单据！");
            }
        }
        /// <summary>
        /// 预览视图
        /// </summary>
        public void PrintView()
        {
        }

        private string GetPrinter()
        {
            return GetPrinter(T.ID);
        }
        /// <summary>
        /// Chooses which system variable holds the printer name by table id. 822, 734, 129 and the
        /// ids in Const.BOXPRINT each read their own variable; every other table reads 3100.
        /// </summary>
        private string GetPrinter(int tid)
        {
            // If reading the variable for 822 throws, the exception is ignored and the chain below
            // decides, where 822 reaches the BOXPRINT test or 3100.
            try
            {//格口标签打印配置
                if (tid == 822)
                {
                    return _UI.FM.GetSysVar(3103);
                }
            }
            catch
            { }
            return _UI.FM.GetSysVar(
                tid == 734 ? 3101 :
                tid == 129 ? 3900 :
                Const.BOXPRINT.Contains(tid) ? 3102 :
                3100);
        }
        /// <summary>
        /// Static counterpart with the same mapping. It reads the value through SysParm_Get for a
        /// given user and provider, so it works without a Builder instance.
        /// </summary>
        public static string GetPrinter(int tid, int userid, IDataProvider dp)
        {
            try
            {//格口标签打印配置
                if (tid == 822)
                {
                    return dp.ExecuteScalar("SysParm_Get", 3103, userid);
                }
            }
            catch
            { }
            return dp.ExecuteScalar("SysParm_Get",
                tid == 734 ? 3101 :
                tid == 129 ? 3900 :
                Const.BOXPRINT.Contains(tid) ? 3102 :
                3100, userid);
        }
        public void DoPrintOth(string id, int tid)
        {
            DoPrintOth(id, tid, "", null);
        }
        public void DoPrintOth(string id, int tid, string pname)
        {
            DoPrintOth(id, tid, pname, null);
        }
        /// <summary>
        /// Prints or previews a record of another table tid, with an optional template name pname
        /// and a callback run after printing.
        /// </summary>
        public void DoPrintOth(string id, int tid, string pname, CloseHandler afterPrint)
        {
            // The printer is looked up for tid, not for the current table.
            string printer = GetPrinter(tid);
            if (string.IsNullOrEmpty(printer))
            {
                // Preview path: needs an id, creates a fresh viewer for tid and pname, and opens
                // it as an MDI window only when the record loads.
                if (Func.IsNull(id))
                {
                    ShowWarning("请选择要打印的单据！");
                }
                else
                {
                    RdlcViewer rdlcViewer = RdlcViewers.Create(tid, pname);
                    if (rdlcViewer != null)
                    {
                        // The callback is attached before loading, so it is in place when Print
                        // runs.
                        rdlcViewer.AfterPrint = afterPrint;
                        if (rdlcViewer.LoadData(id))
                            FormMain.Instance.OpenMdi(rdlcViewer);
                    }
                    else
                        DoPrintSet(tid);
                }
            }
            else
            {
                // Direct-print path: reuses the cached viewer for tid and pname rather than
                // creating one.
                RdlcViewer rdlcViewer = _UI.FM.RdlcViewers.Get(tid, pname);
                if (rdlcViewer != null)
                {
                    rdlcViewer.AfterPrint = afterPrint;
                    if (rdlcViewer.LoadData(id))
                        rdlcViewer.Print(printer);
                }
                else
                {
                    DoPrintSet(tid);
                }
            }
        }
        public void DoPrint(int tempid, string printer)
        {
            DoPrint(_ItemId, tempid, printer);
        }
        /// <summary>
        /// Builds a new viewer on every call. Query is set to the template id before LoadRdlc, then
        /// the record id is loaded and printed to the given printer.
        /// </summary>
        public void DoPrint(int id, int tempid, string printer)
        {
            RdlcViewer rdlcViewer = new RdlcViewer();
            rdlcViewer.Query = tempid;
            rdlcViewer.LoadRdlc(_UI.CID, _UserId, _DB);
            rdlcViewer.Printer = printer;
            if (rdlcViewer.LoadData(id))
                rdlcViewer.Print(printer);
        }
        /// <summary>
        /// 批量打印
        /// </summary>
        /// <param name="id"></param>
        public void DoPrint(int id)
        {
            // Single-record version of DoPrints: it previews when no printer is set and opens
            // setup when no cached viewer exists.
            string printer = GetPrinter();
            if (string.IsNullOrEmpty(printer))
                DoPrintView(id);
            else
            {
                RdlcViewer viewer = _UI.FM.RdlcViewers[T.ID];
                if (viewer != null)
                {
                    viewer.Printer = printer;
                    if (viewer.LoadData(id))
                        viewer.Print(printer);
                }
                else
                {
                    DoPrintSet();
                }
            }
        }
        /// <summary>
        /// 预览单据
        /// </summary>
        /// <param name="id"></param>
        public void DoPrintView(int id)
        {
            // Id 0 is treated as "nothing selected".
            if (id == 0)
            {
                ShowWarning("请选择要打印的单据！");
            }
            else
            {
                RdlcViewer viewer = RdlcViewers.Create(T.ID, "");
                if (viewer != null)
                {
                    // LoadData returning false means the record was not found, so the list is
                    // searched again instead of opening an empty preview.
                    if (viewer.LoadData(id))//是否有该单号
                        FormMain.Instance.OpenMdi(viewer);
                    else
                        DoSearch(false);//没有就刷新
                }
                else
                {
                    DoPrintSet();
                }
            }
        }
        /// <summary>
        /// 安装设置窗口
        /// </summary>
        public void DoPrintSet()
        {
            DoPrintSet(T.ID);
        }
        public void DoPrintSet(int tableId)
        {
            // Drops the cached viewer for this table so the next print reloads the template after
            // it has been edited.
            _UI.FM.RdlcViewers.Remove(tableId);
            // Builds a helper Builder on table 550 whose item is tableId and whose sub table is
            // 717. A DataList of 717 filtered by SYSTEMPVIEW.TABLEID then shows only this table's
            // templates.
            Builder pb = new Builder(_UI, 550);
            pb._ItemId = tableId;
            pb._SubTable = pb.T.SubTables[717];
            pb.canSave = true;
            DataList tableSub = new DataList();
            tableSub.TableId = 717;
            tableSub.PB = pb;
            tableSub.Cascade = "SYSTEMPVIEW.TABLEID=" + tableId;
            // The list's Tag carries the current item id of this builder.
            tableSub.Tag = GetItemId();
            this.OpenChild(tableSub);
        }
        /// <summary>
        /// 工作流处理
        /// </summary>
        public bool DoFlow()
        {
            try
            {
                // On an edit form, the same form is switched to table 371 with the workflow run id
                // and then refreshed, so the open form itself becomes the workflow form.
                if (_UI is DataEdit)//编辑时才可以直接办理
                {
                    _UI.TableId = 371;
                    ((DataEdit)_UI).ItemId = FlowEngine.GetRunId(_ItemId, T.ID);//复合工作流的ItemID
                    DoRefresh();
                }
                else
                {
                    //列表时，打开工作流选择表单
                    DataRow[] rs = SelectCheck();
                    if (rs.Length == 0)
                    {
                        // The method returns whatever ShowWarning returns.
                        return ShowWarning("请选中要操作的纪录");
                    }
                    else if (rs.Length == 1 || _UI.ShowQuestion("多选时只能操作第一项"))
                    {
                        DataRow r = rs[0];
                        int id = Func.ConvertInt(r["ID"]);
                        id = FlowEngine.GetRunId(id, T.ID);
                        OpenEdit(371, id);
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                // Any exception is shown as a warning, and its result is returned.
                return ShowWarning(e);
            }
        }
        /// <summary>
        /// 批量执行过程 - Delete\Revert\Submit\Unsubmit\ImpAnti
        /// </summary>
        public bool DoBatch(string actName, ActionType act)
        {
            // The rows here only decide the count and the message; the ids actually processed come
            // from SelIds.
            DataRow[] rs = SelectCheck();
            if (rs.Length == 0)
            {
                return ShowWarning("请选中要" + actName + "的纪录");
            }

            string msg = string.Format("确定要 {0} 选中的 {1} 项？",
                actName, rs.Length);
            // When the DOBATCH_MSG procedure exists and returns non-empty text, that text replaces
            // the default confirmation.
            if (Func.HasProc("DOBATCH_MSG"))
            {
                string msg2 = _DB.ExecuteScalar("DOBATCH_MSG", T.ID, actName, Func.Join(SelIds));
                if (!Func.IsNull(msg2))
                    msg = msg2;
            }
            if (_UI.ShowQuestion(msg))
            {
                // The comma-joined ids are bound to :p1 and split by getsplit inside the PL/SQL
                // loop.
                string ids = Func.Join(SelIds);

                // ls collects statements that run once per id g.id inside the loop. The reads into
                // v_act, v_status and v_isdel must come before the checks that use them.
                List<string> ls = new List<string>();
                //错误捕获
                string filter = T.ViewFilter;
                // Sets v_act, the prefix used in the error text. Because of the view filter, an id
                // outside the view finds no row; the select raises, and that id is rolled back and
                // reported. With actName "Delete", v_act is " Delete异常：".
                ls.Add(string.Format("select id, ' {0}异常：' into v_id, v_act from {1} where id=g.id {2};", actName, T.RealTable, filter));
                // ImpAnti skips the table's UpdateSQL step; every other action runs it first.
                if (act != ActionType.ImpAnti)
                    ls.Add(T.UpdateSQL);
                if (T.StatusLimit)
                    ls.Add(string.Format("select {0} into v_status from {1} where id=g.id {2};", T.StatusColumnName, T.RealTable, filter));
                if (T.HasIsDel)
                    ls.Add(string.Format("select isdel into v_isdel from {0} where id=g.id {1};", T.RealTable, filter));

                switch (act)
                {
                    case ActionType.Delete:
                        if (T.HasIsDel)
                        {
                            // geterr stops this id when it is already voided. If the table has a
                            // workflow, its run is recycled with flag 1.
                            ls.Add(string.Format("if v_isdel=1 then\r\ngeterr('已作废，不能{1}！');end if;", T.RealTable, actName));
                            if (T.HasFlow)
                                ls.Add(string.Format("flowrun_recycle({0},g.id,1);", T.ID));
                        }
                        if (T.StatusLimit)
                        {
                            // Blocks deletion once the status has reached SubmitValue, e.g.
                            // SubmitValue 2 with status 2 raises the "already submitted" error.
                            ls.Add(string.Format("if v_status>={0} then\r\ngeterr('单据已提交，不能{1}！');end if;", T.SubmitValue, actName));
                        }
                        // The Recycle procedure, when set, runs for each id before the row is
                        // removed.
                        if (!string.IsNullOrEmpty(T.Recycle))
                            ls.Add(T.Recycle + "(g.id);");
                        string tableName = T.RealTable;
                        if (T.IsDtStyle && Func.HasProc("DTSTYLE_DELETE"))
                        {
                            // For style tables, the first statement's table name has DTSTYLE
                            // replaced by DT (e.g. XDTSTYLE to XDT), so the existence check reads
                            // the matching detail table before DTSTYLE_DELETE runs.
                            ls[0] = ls[0].Replace(tableName, tableName.Replace("DTSTYLE", "DT"));//明细款式表的ID与款式尺码表一一对应，先替换ID，后批量
                            ls.Add("DTSTYLE_DELETE(" + T.ID + ",g.id);");
                        }
                        else
                            ls.Add(string.Format(T.HasIsDel ? "update {0} set isdel=1 where id=g.id;" : "delete from {0} where id=g.id;", T.RealTable));//删除关联的数据

                        // Only hard deletes clear the MS child rows. The table name is
                        // RealTable+"MS" when TS lists it, otherwise TableName+"MS".
                        if (!T.HasIsDel && T.IsMS())
                        {
                            string tms = T.RealTable + "MS";
                            if (!TS.Contains(tms))
                                tms = T.TableName + "MS";
                            //有些矩阵明细表不存在MS表，必须检查
                            ls.Add(string.Format("delete from {0} where DTid=g.id;", tms));
                        }
                        break;
                    case ActionType.Revert:
                        // Revert clears isdel and, for workflow tables, recycles the run with flag
                        // 0.
                        ls.Add(string.Format("update {0} set isdel=0 where id=g.id;", T.RealTable));
                        if (T.HasFlow)
                            ls.Add(string.Format("flowrun_recycle({0},g.id,0);", T.ID));
                        break;
                    case ActionType.Submit:
                        if (T.HasIsDel)
                            ls.Add(string.Format("if v_isdel=1 then\r\ngeterr('已作废，不能{1}！');end if;", T.RealTable, actName));
                        if (T.StatusLimit)
                            ls.Add(string.Format("if v_status!={0} then\r\ngeterr('状态为 {1} 才能{2}！');end if;", T.SubmitLast, T.GetStatusName(T.SubmitLast), actName));
                        // Returns before anything runs when no Submit procedure is configured, or
                        // when it ends with "()".
                        if (string.IsNullOrEmpty(T.Submit))
                            return ShowWarning("请先设置【" + actName + "】存储过程！");
                        if (T.Submit.EndsWith("()"))
                            return ShowWarning("请打开单据后提交！");
                        string submit = T.Submit;
                        // A ":2" suffix selects the form with a user id: "P:2" for user 7 becomes
                        // "P(g.id, 7, '');". Without the suffix it is "P(g.id, '');".
                        if (submit.EndsWith(":2"))
                            ls.Add(string.Format("{0}(g.id, {1}, '');", submit.Replace(":2", ""), _UserId));
                        else
                            ls.Add(string.Format("{0}(g.id, '');", submit));
                        break;
                    case ActionType.Unsubmit:
                        if (T.StatusLimit)
                            ls.Add(string.Format("if v_status!={0} then\r\ngeterr('状态为 {1} 才能{2}！');end if;", T.SubmitValue, T.GetStatusName(T.SubmitValue), actName));
                        if (string.IsNullOrEmpty(T.Unsubmit))
                            return ShowWarning("请先设置【" + actName + "】存储过程！");
                        string unsubmit = T.Unsubmit;
                        if (unsubmit.EndsWith(":2"))
                            ls.Add(string.Format("{0}(g.id, {1}, '');", unsubmit.Replace(":2", ""), _UserId));
                        else
                            ls.Add(string.Format("{0}(g.id, '');", unsubmit));
                        break;
                    case ActionType.ImpAnti:
                        if (string.IsNullOrEmpty(T.Import))
                            return ShowWarning("请先设置【" + actName + "】存储过程！");//用启用、禁用为例
                        // ImpAnti calls the Import procedure with the id and the current user.
                        ls.Add(T.Import + "(g.id, " + _UserId + ", '');");
                        break;
                }
                // AddLog is a format string taking the table id and the action name. No log entry
                // is added for tables whose name ends in LOG or for style tables.
                if (!T.TableName.EndsWith("LOG") && !T.IsDtStyle)
                    ls.Add(string.Format(AddLog, T.ID, actName));

                // The parent builder's save SQL runs once after the loop, inside the same block.
                string timeUI = (_PB != null) ? _PB.ExecSaved(0) : "";//父表上UserData设置的SAVE过程
                UserWait.CompletedHandler complit = delegate()
                {
                    DoSearch();
                };

                // Both the completion callback and the close handler re-run the search.
                CloseHandler handler = delegate(string msg2)
                {
                    DoSearch();
                };

                BatchMerge bm = new BatchMerge();
                bm.ids = ids;
                // Each id runs in its own BEGIN/EXCEPTION with savepoint a. A failure rolls back
                // only that id, appends v_doc, v_act and up to 200 characters of SQLERRM (starting
                // at the 12th) to v_err, and the loop moves on. The collected errors come back
                // through :r_out.
                bm.sql = string.Format("declare \r\nv_ids clob;\r\nv_err clob;\r\nv_id number(10);\r\nv_doc nvarchar2(100);\r\nv_act nvarchar2(100);\r\nv_status number(10);\r\nv_isdel number(1);\r\nbegin\r\n"
                    + "    v_ids := :p1;\r\n    for g in (select id from table(getsplit(v_ids))) loop\r\n    BEGIN\r\n        savepoint a;\r\n        {0}\r\n"
                    + "    EXCEPTION\r\n       WHEN OTHERS THEN\r\n\t\trollback to a;\r\n\t\tv_err := v_err || v_doc || v_act || substr(SQLERRM,12,200) || chr(13) || chr(10);\r\n"
                    + "    END;\r\n    end loop;\r\n    {1} --父表SAVE\r\n    :r_out := v_err;\r\nend;", Func.JoinX(ls), timeUI);
                // Fast path for matrix detail deletes without isdel or Recycle. It skips every
                // per-id check and deletes all ids in one IN list through execute immediate (the
                // MS rows first when IsMS), e.g. ids "3,4" give "delete from XDT where id in
                // (3,4)". :r_out is always empty here.
                if (act == ActionType.Delete && T.IsMatrix && T.RealTable.EndsWith("DT") && !T.HasIsDel && Func.IsNull(T.Recycle))
                {//矩阵明细删除
                    if (T.IsMS())
                        bm.sql = string.Format("declare \r\nv_sql clob;\r\nbegin\r\n"
                            + "    v_sql :='delete from {0}ms where dtid in ('||:p1||')';    \r\n    execute immediate v_sql;\r\n"
                            + "    v_sql :='delete from {0} where id in ('||:p1||')';    \r\n    execute immediate v_sql;\r\n"
                            + "    {1} --父表SAVE\r\n    :r_out := '';\r\nend;", T.RealTable, timeUI);
                    else
                        bm.sql = string.Format("declare \r\nv_sql clob;\r\nbegin\r\n"
                            + "    v_sql :='delete from {0} where id in ('||:p1||')';    \r\n    execute immediate v_sql;\r\n"
                            + "    {1} --父表SAVE\r\n    :r_out := '';\r\nend;", T.RealTable, timeUI);
                }
                // Only actions whose name contains 月结 get a timeout, read from StatusColumn.Memo
                // with 20 as the default; all others pass 0.
                bm.timeout = actName.Contains("月结") ? Func.ConvertInt(T.StatusColumn.Memo, 20) : 0;
                _Wait.RunAync(bm.Exec, complit, handler);
            }
            return true;
        }

        #region 事件定义
        /// <summary>
        /// 导航条初始化
        /// </summary>
        private void NaviInit()
        {
            _Navi.ItemClicked += new ToolStripItemClickedEventHandler(Navi_ItemClicked);
            _toolPageSize = (ToolStripComboBox)_Navi.Items["toolPageSize"];
            List<DV> ls = new List<DV>();
            // Page-size choices default to this list. System variable 2007 overrides it, with
            // full-width commas accepted, and the POS screen forces a single 1000-row choice.
            string setSize = "10,20,50,100,1000";
            string setSize2 = _UI.FM.GetSysVar(2007).Replace("，", ",");//中文逗号也行
            if (_UI is PosMain)
                setSize = "1000";//pos界面 1000行/页
            else if (!Func.IsNull(setSize2))
                setSize = setSize2;

            string[] ss = setSize.Split(',');
            foreach (string s in ss)
            {
                // Entries that are not numbers in 1..10000 are replaced by a 10-row entry, e.g.
                // "20,abc,50000" gives 20, 10 and 10.
                if (Func.ConvertInt(s) > 0 && Func.ConvertInt(s) <= 10000)
                    ls.Add(new DV(s + " " + Func.StrConv("行/页"), s));
                else
                    ls.Add(new DV("10 " + Func.StrConv("行/页"), 10));
            }
            // The first entry becomes the starting page size. The selection is set before the
            // handler is attached, so it does not trigger a search.
            PageSize = Func.ConvertInt(ls[0].Value);
            _toolPageSize.Items.AddRange(ls.ToArray());
            _toolPageSize.SelectedIndex = 0;
            _toolPageSize.SelectedIndexChanged += new EventHandler(toolPageSize_SelectedIndexChanged);
            ToolStripTextBox toolPage = (ToolStripTextBox)_Navi.Items["toolPage"];
            toolPage.KeyPress += new KeyPressEventHandler(toolPage_KeyPress);
        }
        /// <summary>
        /// 页码键盘事件
        /// </summary>
        private void toolPage_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter jumps to the typed page. Any other key except digits and backspace (8) is
            // swallowed.
            if (e.KeyChar == '\r') 
            {
                Navi_Search((ToolStripItem)sender);
            }
            else if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 8)
            {
                e.Handled = true;
            }
        }

        private void toolPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo box is passed on as the sender, so Navi_Search matches its name
            // "toolPageSize".
            Navi_Search((ToolStripItem)sender);
        }
        /// <summary>
        /// 插入单据
        /// </summary>
        private void DoInsert()
        {
            // Chooses the entry form by table mode: SKU, material or ratio matrices, or the plain
            // edit form.
            if (T.IsSkuMode)
            {
                if (T.ID == TSQL.BUSOUTDTSN || T.ID == 1765)
                    OpenMatrixSN("");
                else
                {
                    if (Const.SKUFIRST) OpenMatrixSku();
                    else OpenMatrix();
                }
            }
            else if (T.IsMatMode)
                OpenMatrixMat();
            else if (T.TableName.EndsWith("DTRAT") || T.TableName == "DEFBOXSRAT")
                OpenMatrixRat();
            else
                OpenEdit(T.ID, 0, true, _UI.B);
        }
        /// <summary>
        /// Lets other code trigger a navigation item by name; unknown names are ignored.
        /// </summary>
        public void Navi_Search(string name)
        {
            if (_Navi.Items.ContainsKey(name))
                Navi_Search(_Navi.Items[name]);
        }
        /// <summary>
        /// 导航按钮事件
        /// </summary>
        public void Navi_Search(ToolStripItem sender)
        {
            switch (sender.Name)
            {
                case "toolSelAll":
                    if (_rows != null && grid != null)
                    {
                        // Toggles select-all. Grid rows are numbered from 1 because row 0 is the
                        // header, so data row i is grid row i+1.
                        selAll = !selAll;
                        // Redrawing is paused during the bulk change and resumed, with one
                        // refresh, afterwards.
                        grid.AutoRedraw = false;
                        if (_UI is Selector)
                        {
                            ((Selector)_UI).AdjustBefore();
                            // A Selector stores the check state as "1" or "0" in grid column 1.
                            for (int i = 0; i < _rows.Length; i++)
                                grid.Cell(i + 1, 1).Text = selAll ? "1" : "0";
                        }
                        else
                        {
                            int i = 1;
                            if (selAll)
                                foreach (DataRow r in _rows)
                                {
                                    // Only unlocked, unchanged rows are marked as modified. i was
                                    // already advanced, so i - 1 is the grid row just tested.
                                    // Clearing the selection rejects changes on every row.
                                    if (!grid.Row(i++).Locked && r.RowState == DataRowState.Unchanged)
                                        SetModified(r, i - 1);
                                }
                            else
                                foreach (DataRow r in _rows)
                                    RejectChanges(r, i++);
                        }
                        sender.Image = Func.CheckImage(selAll);
                        grid.AutoRedraw = true;
                        grid.Refresh();
                        if (_UI is Selector)
                            ((Selector)_UI).AdjustHeight();
                    }
                    break;
                case "toolPageSize":
                    // The page size falls back to 10 if the selected value does not convert.
                    PageSize = Func.ConvertInt(((DV)_toolPageSize.SelectedItem).Value, 10);
                    PageIndex = 0;
                    DoSearch(true);
                    break;
                case "toolPage":
                    // The typed page number is 1-based and is clamped to the last page, e.g.
                    // typing 9 with 5 pages gives PageIndex 4. Text that does not convert counts
                    // as 1, i.e. index 0.
                    PageIndex = Func.ConvertInt(sender.Text, 1) - 1;
                    if (PageIndex >= PageCount)
                        PageIndex = PageCount - 1;
                    DoSearch(true);
                    break;
                case "toolRefresh":
                    DoSearch();
                    break;
                case "toolCond":
                    DoSearch();
                    break;
                case "toolBatch":
                    FormMain.Instance.ShowBatchEdit(this);
                    break;
                case "toolInsert":
                    DoInsert();
                    break;
                case "toolDelete":
                    DoBatch(sender.Text, ActionType.Delete);
                    break;
                case "toolExport":
                    DoExport();
                    break;
                case "toolImport":
                    DoImport(_UI.B);
                    break;
                case "toolUserCol":
                    OpenUserCol();
                    break;
                case "toolMax":
                case "btMax":
                    if (_UI is DataEdit)
                    {
                        // isHide holds the current visibility. Visible panels get hidden, and the
                        // sub tab then fills the form; hidden panels are shown again with the tab
                        // docked at the top.
                        bool isHide = _PB._plTop.Visible;
                        _PB._plTop.Visible = !isHide;
                        _PB._plBtm.Visible = !isHide;
                        TabControl tabSub = _PB._tabSubItem; //矩阵单只有一个子表，还是表体(这里添加怪怪的)
                        tabSub.Dock = isHide ? DockStyle.Fill : DockStyle.Top;
                    }
                    else if (_UI is DataCube)
                    {
                        bool isHide = _UI.B._Search.Visible;
                        // The search and action panels are always toggled together.
                        _UI.B._plAct.Visible = _UI.B._Search.Visible = !isHide;
                    }
                    else if (_UI is PosMain)
                    {
                        FormMain.Instance.FrmMaxMin();
                    }
                    break;
                case "btShop"://店铺收货
                    PosMain.Instance.btStore_Click(null, null);
                    break;
                case "btRet"://退货登记
                    PosMain.Instance.btRet_Click(null, null);
                    break;
                case "btOrd"://预约
                    PosMain.Instance.btOrd_Click(32);
                    break;
                case "btOrdRet"://预约退货
                    PosMain.Instance.btOrd_Click(64);
                    break;
                case "btTmpOrdPay":
                case "btTmpOrd":
                case "btTmpOrdRet":
                    PosMain.Instance.btTmpOrder(sender.Name);
                    break;
                case "btVipAmtAdj":
                    DataEdit dts = new DataEdit();
                    dts.TableId = 2053;
                    dts.ItemId = 0;
                    dts.IsAdd = true;
                    // The new record gets the current POS item id. The close handler reloads the
                    // member shown on the POS screen.
                    dts.GetEditAfterKey = Func.ConvertStr(PosMain.Instance.ItemId);
                    dts.FormClosed += new FormClosedEventHandler(VipAmtAdj_FormClosed);
                    this.OpenChild(dts);
                    break;
                case "btMatrixStock"://物料矩阵条
                    FormMain.Instance.OpenModule(742);
                    break;
                case "btRetailList"://销售折扣明细
                    FormMain.Instance.OpenModule(267, "BUSRETAIL.STATUS=2");
                    break;
                case "btQDRetail"://渠道零售
                    FormMain.Instance.OpenModule(1604);
                    break;
                case "btQDOut"://渠道出库
                    FormMain.Instance.OpenModule(2155);
                    break;
                case "btDeposit":
                    {//存包
                        // BusDeposit_Create returns an existing or new document id. A result that
                        // converts to 0 opens the form in add mode.
                        string docid = _DB.ExecuteScalar(
                            "BusDeposit_Create",//新建或填充产品单据
                            PosMain.Instance.StoreId, _UserId);

                        DataEdit dt = new DataEdit();
                        dt.TableId = 2457;
                        dt.ItemId = Func.ConvertInt(docid);
                        dt.IsAdd = dt.ItemId == 0;

                        OpenChild(dt);
                    }
                    break;
                case "btDepositOut":
                    {
                        DataEdit dt = new DataEdit();
                        dt.TableId = 2459;
                        dt.ItemId = 0;
                        dt.IsAdd = true;

                        OpenChild(dt);
                    }
                    break;
                case "btNavi":
                    FormMain.Instance.OpenModule(2289, "店务导航", typeof(PosNavi));
                    break;
                case "btFavs":
                    _DB.ExecuteNonQuery("SysFavor_Set", _UserId, _UI.ModuleId);
                    ShowMessage("收藏成功");
                    break;
                case "btClose":
                    _UI.Close();
                    break;
                default:
                    // "btPosStart_" is 11 characters long, so the rest of the name is the module
                    // id, e.g. "btPosStart_1604" opens module 1604.
                    if (sender.Name.StartsWith("btPosStart_"))
                    {
                        FormMain.Instance.OpenModule(Func.ConvertInt(sender.Name.Substring(11)));
                        break;
                    }
                    // First/prev/next/last carry their target page index in Tag, as set by
                    // SetCount.
                    if (sender.Tag != null)
                    {
                        PageIndex = Func.ConvertInt(sender.Tag);
                        DoSearch(false);
                    }
                    break;
            }
        }

        void VipAmtAdj_FormClosed(object sender, FormClosedEventArgs e)
        {
            PosMain posMain = PosMain.Instance;
            //刷新会员信息
            DataRow r = _DB.ExecuteDataRow("GetPosVipById2", posMain.VipId, posMain.ItemId);
            posMain.ShowVip(r);
        }
        private void SetCount(int count)
        {
            if (PageSize > 0)
            {
                // Rounds the page count up, e.g. 45 rows at 20 per page gives 2 full pages plus
                // remainder 5, so 3 pages. Then PageIndex is clamped to the last page.
                PageCount = count / PageSize;
                if (count % PageSize > 0)
                    PageCount++;

                if (PageIndex >= PageCount)
                    PageIndex = PageCount - 1;
            }
            else
            {
                // A page size of 0 or less shows everything on a single page.
                PageIndex = 0;
                PageCount = 1;
            }
            // Goes back to the first page when the current page starts past the last row. With
            // count 0, PageCount is 0 and PageIndex stays -1, so the page box is disabled and
            // shows 0.
            if (count < (PageIndex * PageSize) + 1)
                PageIndex = 0;
            var items = _Navi.Items;
            bool isEnabled = PageIndex > 0;
            // First and prev are enabled only after the first page; last and next only before the
            // last page.
            items["toolFirst"].Enabled = items["toolPrev"].Enabled = isEnabled;
            isEnabled = PageIndex < PageCount - 1;
            items["toolLast"].Enabled = items["toolNext"].Enabled = isEnabled;
            // These Tags are the page indexes that Navi_Search's default case reads when the
            // buttons are clicked.
            items["toolFirst"].Tag = 0;
            items["toolPrev"].Tag = (PageIndex - 1);
            items["toolLast"].Tag = (PageCount - 1);
            items["toolNext"].Tag = (PageIndex + 1);
            items["toolPage"].Text = Func.ConvertStr(PageIndex + 1);
            items["toolPage"].Enabled = PageIndex >= 0;
            // The summary shows the total row count, the 1-based current page and the page count.
            items["toolSum"].Text = string.Format(Func.StrConv("共有 {0} 条，{1}/{2} 页"), count, PageIndex + 1, PageCount);
        }
        #endregion
    }

}
