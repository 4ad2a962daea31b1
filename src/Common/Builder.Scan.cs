/*
 * Handles payment-key entry, scanning screens, RFID reads and small utility actions. Several
 * actions open child forms bound to this Builder and react when those forms close. Others prompt
 * through InputBox and write to the database or to Const. RFID reading depends on system flag
 * 6032. When set, RfidBox2 and RFID_IP_new collect the codes; otherwise RFID_IP resolves a device
 * address cached in p6030 and RFID_Get fetches codes over HTTP. RFID_RET sends the codes to a
 * stored procedure as XML on both routes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using Normetro.Frame;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Newtonsoft.Json;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        public JsonOut DEFEPAY_WXKEY(string jin)
        {
            JsonOut jout = new JsonOut();
            InputBox ib = new InputBox();
            ib.Label = "请输入微信秘钥";
            if (ib.Open())
            {
                // The typed key is kept only in encrypted form, both in the WXKEY panel and in the
                // current row of T.RealTable.
                string strEn = Func.Encrypt(ib.Value);
                SetPanelVal("WXKEY", strEn);
                _DB.ExecuteScalarStr("update " + T.RealTable + " set WXKEY=:1 where id=:2", strEn, _ItemId);
            }
            return jout;
        }

        public JsonOut MSSCAN(string jin)
        {
            JsonOut jout = new JsonOut();

            if (_UI is DataEdit)
            {
                // MsScan receives this Builder, the row's SkuId and the edit screen's item id, and
                // closing it also closes the edit screen. On other screens nothing opens, but
                // success is still set true.
                MsScan mss = new MsScan();
                mss.B = this;
                mss.SkuId = Func.ConvertInt(_ItemData["SkuId"]);
                mss.Query = (_UI as DataEdit).ItemId;
                OpenChild(mss, (sender, e) => { _UI.Close(); });
            }
            jout.success = true;
            return jout;
        }

        public JsonOut BUSDEPOSITOUT_RET(string jin)
        {
            JsonOut jout = new JsonOut();
            // Confirming runs BUSDEPOSITOUT_RET with the open POS document and this record, then
            // reloads that POS document.
            if (ShowQuestion("领取后自动导入原单明细，请继续输入要换的商品"))
            {
                int v_id = PosMain.Instance.ItemId;
                _DB.ExecuteNonQuery("BUSDEPOSITOUT_RET", v_id, _ItemId);
                PosMain.Instance.SetEdit(v_id);
                jout.success = true;
            }
            return jout;
        }

        public JsonOut DEFSTYLE_CHK(string jin)
        {
            JsonOut jout = new JsonOut();
            string s = GetPanelVal("STYLE");
            if (Func.IsNull(s)) ShowWarning("请先输入款号！");
            // ShowMessage is reached only if the procedure returns without throwing; success is
            // left false either way.
            _DB.ExecuteNonQuery("DEFSTYLE_CHK", _UserId, s);
            ShowMessage("新款号不存在，可以新增");
            jout.success = false;
            return jout;
        }

        public JsonOut BUSSALE_RATIO(string jin)
        {
            JsonOut jout = new JsonOut();
            BusSale_Ratio frm = new BusSale_Ratio();
            frm.TableId = T.ID;
            frm.Query = _ItemId;
            // When the form closes, the grid of the sub table in the selected tab searches again.
            OpenChild(frm, (sender, e) => 
            {
                ((SubTable)_tabSubItem.SelectedTab.Tag).B.DoSearch();
            });
            return jout;
        }

        public JsonOut BATCH_SCAN(string jin)
        {
            JsonOut jout = new JsonOut();
            BatchScan frm = new BatchScan();

            // Prefers a table named <TableName>DT from the form manager and otherwise falls back
            // to the first sub table's id. The new Builder receives this Builder as its last
            // argument.
            Table t=Func.UI.FM.Tables[T.TableName+"DT"];
            int tid = t!=null?t.ID:T.SubTables.GetIndex(0).TableId;
            frm.B = new Builder(_UI, tid, "", this);
            OpenChild(frm);
            return jout;
        }

        public JsonOut DEFSTOREUMS_ACT(string jin)
        {
            JsonOut jout = new JsonOut();
            InputBox ib = new InputBox();
            ib.Label = "请输入激活码";
            if (ib.Open())
            {
                string v_act = ib.Value;
                // An empty code sets an error without calling SqbPay; a cancelled dialog leaves
                // jout unchanged and it goes to the same success test below.
                if (Func.IsNull(v_act))
                    jout.error = "激活码不能为空";
                else
                    jout = SqbPay.Activate(_DB, v_act, _ItemId);
            }

            // On success the screen is refreshed as a DataEdit; otherwise jout.error is shown.
            if (jout.success)
                (_UI as DataEdit).DoRefresh();
            else
                ShowWarning(jout.error);

            return jout;
        }

        public JsonOut CLEAR_REDIS(string jin)
        {
            // Both cache-clearing actions send the company code and return the PostHttp result
            // directly.
            return _DB.PostHttp("CLEAR_REDIS", FormBase.User.Company);
        }

        public JsonOut CLEAR_CRMREDIS(string jin)
        {
            return _DB.PostHttp("CLEAR_CRMREDIS", FormBase.User.Company);
        }
        public JsonOut OPENMSG(string jin)
        {
            // Reads the tableid and docid of the message that owns this detail line; when no row
            // comes back or tableid is null, nothing opens.
            DataRow dr = _DB.ExecuteDataRowStr("select a.tableid,a.docid from SysMsg a, SysMsgDt b where a.ID=b.MasterId  and b.id=:1",_ItemId);
            if (dr != null && !Func.IsNull(dr[0]))
            {
                OpenEdit(Func.ConvertInt(dr[0]), Func.ConvertInt(dr[1]), false, null);
            }
            return new JsonOut();
        }

        public JsonOut INSERT_STYLE(string jin)
        {
            _DB.ExecuteNonQuery("INSERT_STYLE", _ItemId);
            string s = GetPanelVal("STYLE");

            // After INSERT_STYLE, Items[1] of the sub table's toolbar receives the style number
            // and takes focus.
            ToolStripTextBox tb = _SubTable.B._Tool.Items[1] as ToolStripTextBox;
            tb.Text = s;
            tb.Focus();            
            return new JsonOut(true);
        }

        public JsonOut BUSBOX_SHORTCUT(string jin)
        {
            InputBox ib = new InputBox();
            ib.Label = "请设置装新箱特殊码，扫该码将执行->打印并装新箱";
            // Each dialog is prefilled with the current Const value, a cancelled dialog keeps that
            // value, and the two codes are set independently.
            ib.Value = Const.BOXSHORTCUT;
            if (ib.Open())
            {
                Const.BOXSHORTCUT = ib.Value;
            }

            InputBox ib2 = new InputBox();
            ib2.Label = "请设置装箱完成特殊码，扫该码将执行->打印并装箱完成";
            ib2.Value = Const.BOXSHORTCUT2;
            if (ib2.Open())
            {
                Const.BOXSHORTCUT2 = ib2.Value;
            }
            return new JsonOut(true);
        }

        public JsonOut RFID_RET(string jin)//扫描RFID标签读取数据
        {
            try
            {
                // With flag 6032, an empty address from RFID_IP_new stops with a false result.
                // Otherwise RfidBox2 in return mode collects the codes in its Tag.
                if (_UI.FM.GetSysFlg(6032))
                {
                    string v_ip = RFID_IP_new();
                    if (Func.IsNull(v_ip)) return new JsonOut(false);
               
                    RfidBox2 frm = new RfidBox2();
                    frm.isret = true;
                    frm.B = this;
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        List<string> codes = (List<string>)frm.Tag;
                        string strRst = JsonConvert.SerializeObject(codes);
                        // Codes are wrapped and converted to XML for the procedure: ["A","B"]
                        // becomes {"data":["A","B"]}.
                        strRst = "{\"data\":" + strRst + "}";

                        _DB.ExecuteNonQuery("RFID_RET", T.ID, _ItemId, _UserId, Func.JSON2XML(strRst));
                        PosMain.Instance.SetEdit(_ItemId);

                    }
                    return new JsonOut(true);
                }
                else
                {
                    // This route reads the address through RFID_IP and the raw JSON array through
                    // RFID_Get, then wraps, saves and reloads like the route above.
                    string v_ip = RFID_IP();
                    string strRst = RFID_Get(v_ip);
                    strRst = "{\"data\":" + strRst + "}";
                    _DB.ExecuteNonQuery("RFID_RET", T.ID, _ItemId, _UserId, Func.JSON2XML(strRst));
                    PosMain.Instance.SetEdit(_ItemId);
                    return new JsonOut(true);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, and the method still returns a true JsonOut.
                ShowMsgBox(ex);
            }
            return new JsonOut(true);
        }

        /// <summary>
        /// Callers splice the returned text in as the value of data, so it must be a JSON array.
        /// </summary>
        public static string RFID_Get(string ip)
        {
            string retString = "[\"0000000000\",\"0000000001\"]";
            if (Func.MachineName != "DEVBOX01") //测试直接返回数据
                retString = Func.GetResponse("http://" + ip + "/rfid.api?id=1");
            return retString;
        }

        public string RFID_IP()
        {
            // p6030 caches the address for this Builder. It is first filled from the user's own
            // value for parameter 6030; if there is none, the user is prompted and the answer
            // replaces the user's stored row. A blank or cancelled prompt leaves p6030 empty, and
            // that is what gets returned.
            if (Func.IsNull(p6030))
            {
                p6030 = _DB.ExecuteScalarStr("select max(a.parmvalue) pv from sysparmuser a, sysparm b where a.parmid=b.id and b.parmcode=6030 and a.userid=:1", _UserId);
                if (Func.IsNull(p6030))
                {
                    string v_id = _DB.ExecuteScalarStr("select max(id) from sysparm b where parmcode=6030 and cid=:1", _UI.CID);
                    // The company's definition of parameter 6030 must exist, because its id keys
                    // the user row.
                    if (Func.IsNull(v_id)) Func.ThrowExp("请先添加参数6030");

                    InputBox ib = new InputBox();
                    ib.Label = "请设置RFID设备的扫描地址";
                    if (ib.Open())
                    {
                        if (!Func.IsNull(ib.Value))
                        {
                            // Deleting before inserting keeps a single stored value per user for
                            // this parameter.
                            _DB.ExecuteNonQueryStr("delete from sysparmuser where userid=:1 and parmid=:2", _UserId, v_id);
                            _DB.ExecuteNonQueryStr("insert into sysparmuser(id,cid, userid, parmid, parmvalue) values(get_seq('sysparmuser'),:1,:2,:3,:4)", _UI.CID, _UserId, v_id, ib.Value);
                            p6030 = ib.Value;
                        }
                    }
                }
            }
            return p6030;
        }

        public JsonOut RFID_SCANWS(string jin)
        {
            return RfidScan(jin, true);
        }

        public JsonOut RFID_SCAN(string jin)
        {
            // Flag 6032 routes to the dialog-based scan; otherwise RfidScan runs with false, while
            // RFID_SCANWS passes true.
            if (_UI.FM.GetSysFlg(6032)) return RFID_SCAN_new(jin);
            else
                return RfidScan(jin, false);
        }

        public JsonOut RFID_SCAN_new(string jin)
        {
            string v_ip = RFID_IP_new();
            if (Func.IsNull(v_ip)) return new JsonOut(false);

            try
            {
                RfidBox2 frm = new RfidBox2();
                frm.B = this;

                try
                {
                    // Codes already saved in <TableName>DTMS for this master preload the dialog's
                    // Tag. If the query fails, the error is ignored and the dialog opens without
                    // them.
                    DataTable dt = _DB.ExecuteDataTableStr("select mastercode from " + T.TableName + "DTMS where masterid=:1", _ItemId);
                    List<string> codes = new List<string>();
                    foreach (DataRow dr in dt.Rows)
                        codes.Add(dr[0].ToString());
                    frm.Tag = codes;
                }
                catch { }

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    // The dialog's Tag list is serialized to a JSON array and passed to the
                    // single-argument RfidScan overload.
                    List<string> codes = (List<string>)frm.Tag;
                    string strRst = JsonConvert.SerializeObject(codes);
                    RfidScan(strRst);
                }
            }
            catch (Exception ex)
            {
                ShowMsgBox(ex);
            }
            return new JsonOut(true);

        }
    }
}
