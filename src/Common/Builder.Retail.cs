/*
 * Handles retail and POS screen actions, mostly by opening a child form and acting when it closes.
 * On close, a handler either reruns the sub-item button through ButtonClicked to reload the grid,
 * or copies the chosen record into the edit panels. The other actions call stored procedures or
 * HTTP endpoints through _DB: they post signed coupon requests and confirm self-pickup codes in
 * two ordered calls. Handlers such as selOrg_FormClosing and BusDtRef_FormClosed are shared by
 * several actions. State comes from the Builder fields _ItemId, _UI and T, and from the PosMain
 * singleton for POS work.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using Newtonsoft.Json;
using Normetro.Frame;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Finds menu items under _others whose text carries an access-key marker. From each, it
        /// takes the text between the first &amp; and the first ) and compares it with the key
        /// name, "P" for Keys.P. On a match it runs the item's Column as if the item were clicked.
        /// The loop does not stop at the first match, so every matching item fires.
        /// </summary>
        public void DoShortCut(Keys key)
        {
            string sKey = key.ToString();
            foreach (ToolStripItem tsi in _others.DropDownItems)
            {
                if (tsi.Text.Contains("(&"))
                {
                    int p1 = tsi.Text.IndexOf("&");
                    int p2 = tsi.Text.IndexOf(")");
                    // The substring length p2-p1-1 is the span strictly between the markers: for
                    // "Save(&S)", p1 is 5 and p2 is 7, giving "S".
                    if (sKey == tsi.Text.Substring(p1+1, p2-p1-1))
                    {
                        Column c = (Column)tsi.Tag;
                        item_Click(c.DispName, c);
                    }
                }
            }
        }

        public string GetSysVar(int parmCode)
        {
            return _UI.FM.GetSysVar(parmCode);
        }

        public bool GetSysFlg(int parmCode)
        {
            return _UI.FM.GetSysFlg(parmCode);
        }

        public JsonOut BUSRATION_GETALL(string jin)
        {
            JsonOut jout = new JsonOut();
            // The current screen's sub item must be a BusRation; any other type throws
            // InvalidCastException here.
            BusRation br = (BusRation)_UI.B._SubItem;
            br.GetAllStyle();
            return jout;
        }

        public JsonOut TMPRETAIL_VIP(string jin)
        {
            JsonOut jout = new JsonOut();
            PosMain pm = PosMain.Instance;
            DataEdit dataEdit = new DataEdit();
            // With no member loaded (VipId 0), table 338 opens in add mode; otherwise table 1127
            // opens on that member's id.
            dataEdit.TableId = pm.VipId == 0 ? 338 : 1127;
            dataEdit.ItemId = pm.VipId;
            dataEdit.IsAdd = pm.VipId == 0;
            // A new member takes the number the cashier scanned (GetEditAfter of table 338).
            dataEdit.GetEditAfterKey = pm.VipKey;
            // When the window closes, PosVip_FormClosed reloads the member row and shows it on the
            // POS screen.
            dataEdit.FormClosed += PosVip_FormClosed;
            OpenChild(dataEdit);
            return jout;
        }

        public JsonOut DEFVIP_SETMOBIL(string jin)
        {
            JsonOut jout = new JsonOut();
            // Copies the member-number panel's value into the mobile panel; if either panel is
            // absent, nothing happens.
            PanelEx p1 = GetPanel("VIPNO");
            PanelEx p2 = GetPanel("Mobil");
            if (p1 != null && p2 != null)
                p2.SetEdit(p1.GetEditVal());
            return jout;
        }

        void PosVip_FormClosed(object sender, FormClosedEventArgs e)
        {
            PosMain pm = PosMain.Instance;
            DataEdit dataEdit = (DataEdit)sender;
            // The procedure receives the ItemId left on the closed edit form and the current POS
            // document id. The returned row goes straight to ShowVip whichever way the form was
            // closed.
            DataRow dr = _DB.ExecuteDataRow("GetPosVipById2", dataEdit.ItemId, pm.ItemId);
            pm.ShowVip(dr);
        }

        public JsonOut DEFSTORE_COPYPPERS(string jin)
        {
            JsonOut jout = new JsonOut();

            // Opens a single-choice selector on table 311; selOrg_FormClosing performs the copy
            // once a row is chosen.
            Selector selOrg = new Selector();
            selOrg.Multi = false;
            selOrg.TableId = 311;
            selOrg.FormClosing += selOrg_FormClosing;
            OpenChild(selOrg);
            selOrg.B.FocusGrid();
            return jout;
        }

        void selOrg_FormClosing(object sender, FormClosingEventArgs e)
        {
            Selector selOrg = (Selector)sender;
            // Acts only on OK with a positive ActiveIndex, which is passed as the source id. The
            // procedure runs in the first delegate and the second delegate reloads the sub-item
            // grid. Both copy actions share this handler, so both call the DEFSTORE_COPYPPERS
            // procedure.
            if (selOrg.DialogResult == DialogResult.OK && selOrg.ActiveIndex > 0)
                _Wait.RunAync(() =>
                {
                     _DB.ExecuteNonQuery("DEFSTORE_COPYPPERS", _ItemId, selOrg.ActiveIndex);
                },()=>
                {
                     ButtonClicked("", false, SelectType.SubItem, 0);
                });
             
        }

        public JsonOut SYSUSER_COPYPPERS(string jin)
        {
            JsonOut jout = new JsonOut();

            // Follows the same flow as DEFSTORE_COPYPPERS, with a selector on table 554 and the
            // same closing handler.
            Selector selOrg = new Selector();
            selOrg.Multi = false;
            selOrg.TableId = 554;
            selOrg.FormClosing += selOrg_FormClosing;
            OpenChild(selOrg);
            selOrg.B.FocusGrid();
            return jout;
        }

        public JsonOut DEFCARDMAKE_HCE(string jin)
        {
            JsonOut jout = new JsonOut();
            // Query passes the current item id to the card dialog, and closing the dialog reloads
            // the sub-item grid.
            PosCardMake pm = new PosCardMake();
            pm.Query = _ItemId;
            pm.FormClosed += posCardMake_FormClosed;
            OpenChild(pm);
            return jout;
        }

        void posCardMake_FormClosed(object sender, FormClosedEventArgs e)
        {
            ButtonClicked("", false, SelectType.SubItem, 0);
        }

        public JsonOut OPENURL(string jin)
        {
            JsonOut jout = new JsonOut();
            string strURL = InvokeC.Memo;
            if(!strURL.StartsWith("http"))
                strURL = "http://" + strURL;
            _UI.ProcessStart(strURL);

            return jout;
        }

        public JsonOut MLGIFT(string jin)
        {
            JsonOut jout = new JsonOut();
            // jin is passed to GetMLGIFT to fetch the rows to send; a null or empty result returns
            // the empty JsonOut.
            DataTable dt = _DB.ExecuteDataTable("GetMLGIFT", jin);
            if (dt == null || dt.Rows.Count == 0) return jout;

            // System variables 3456, 3457 and 3455 supply the app key, the signing secret and the
            // base URL; one timestamp is shared by every request in the loop.
            string app_key = _UI.FM.GetSysVar(3456);
            string secret = _UI.FM.GetSysVar(3457);
            string tm = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (DataRow dr in dt.Rows)
            {
                // The same seven values go into the signed dictionary and the query string below,
                // so a change to one must be matched in the other.
                IDictionary<string, string> parms = new Dictionary<string, string>();
                parms.Add("app_key", app_key);
                parms.Add("masterId", dr["masterId"].ToString());
                parms.Add("memberNo", dr["vipno"].ToString());
                parms.Add("startTime", dr["datebeg"].ToString());
                parms.Add("validityDate", dr["dateend"].ToString());
                parms.Add("counponStatuses", "0");
                parms.Add("timestamp", tm);

                string sign = Func.YBSSign(parms, "PostAddCoupon", secret);
                // Values are signed raw but URL-encoded in the query string, except app_key. data
                // is both appended to the URL and sent as the post body.
                string data = string.Format("app_key={0}&masterId={1}&memberNo={2}&startTime={3}&validityDate={4}&counponStatuses=0&timestamp={5}&sign={6}",
                    app_key, HttpUtility.UrlEncode(dr["masterId"].ToString()), HttpUtility.UrlEncode(dr["vipno"].ToString()), 
                    HttpUtility.UrlEncode(dr["datebeg"].ToString()), HttpUtility.UrlEncode(dr["dateend"].ToString()),
                    HttpUtility.UrlEncode(tm), sign);
                string url = string.Format("{0}/api/Member/PostAddCoupon?{1}", _UI.FM.GetSysVar(3455), data);
                // The reply text is read from the scale field of the JsonOut from PostHttp and
                // parsed as ybs_rst.
                string retVal = _DB.PostHttp("YBSHttp", url, data).scale;
                ybs_rst ret_data = JsonConvert.DeserializeObject<ybs_rst>(retVal);
                // On success the row id and UnderLineSN are written back through GetMLGIFTDt. On
                // failure jout.error is overwritten, so only the last failing row's message
                // survives, and the loop continues.
                if (ret_data.Success && ret_data.Data != null)
                    _DB.ExecuteNonQuery("GetMLGIFTDt", jin, dr["id"], ret_data.Data.UnderLineSN);
                else
                    jout.error = ret_data.ErrorMsg;
            }
            return jout;
        }

        public JsonOut BUSDTREFMATRIX(string jin)
        {
            // The matrix form works against the Builder of the first sub table and closes through
            // the same refresh handler as BUSDTREF.
            MatrixRef matrix = new MatrixRef();
            matrix.FormClosed += BusDtRef_FormClosed;
            matrix.B = T.SubTables.GetIndex(0).B;
            matrix.Query = _ItemId;
            OpenChild(matrix);
            return new JsonOut();
        }

        public JsonOut BUSDTREF(string jin)
        {
            // ISRAT picks the variant: if the field exists and its value is a true flag,
            // BusDtRefRat is used, otherwise BusDtRef. Both are wired the same way.
            string f = GetFx("ISRAT");
            if (!Func.IsNull(f) && Func.ConvertFlg(_ItemData[GetFx("ISRAT")]))
            {
                BusDtRefRat frm = new BusDtRefRat();
                frm.FormClosed += BusDtRef_FormClosed;
                frm.B = this;
                // Panels are scanned in order. Each 出库 panel reached becomes Orig, so the last one
                // before the stop wins. The first 入库 panel becomes Dest and ends the scan, so
                // later panels are never checked.
                foreach (PanelEx p in _editPanels)
                {
                    if (p.C.Memo == "出库") frm.Orig = p;
                    else if (p.C.Memo == "入库")
                    {
                        frm.Dest = p;
                        break;
                    }
                }
                // System flag 2009 chooses OpenMatrixDialog over a plain child window.
                if(_UI.FM.GetSysFlg(2009))
                    OpenMatrixDialog(frm, null);
                else
                    OpenChild(frm);
            }
            else
            {
                BusDtRef frm = new BusDtRef();
                frm.FormClosed += BusDtRef_FormClosed;
                frm.B = this;
                foreach (PanelEx p in _editPanels)
                {
                    if (p.C.Memo == "出库") frm.Orig = p;
                    else if (p.C.Memo == "入库")
                    {
                        frm.Dest = p;
                        break;
                    }
                }
                if(_UI.FM.GetSysFlg(2009))
                    OpenMatrixDialog(frm, null);
                else
                    OpenChild(frm);
            }
            return new JsonOut();
        }

        void BusDtRef_FormClosed(object sender, FormClosedEventArgs e)
        {
            ButtonClicked("", false, SelectType.SubItem, 0);
        }

        public JsonOut QDRETAIL_ADDR(string jin)
        {
            // A VIP number from panel VIPID is required. The cascade filter limits table 2330 to
            // addresses whose DEFVIP row in this company has that vipno, with single quotes
            // doubled so the value stays one SQL literal.
            string v_v = GetPanelVal("VIPID");
            if (Func.IsNull(v_v)) Func.ThrowExp("请先选择VIP客户");

            Selector sel = new Selector();
            sel.TableId = 2330;
            sel.Cascade = @"exists(select 1 from DEFVIP a where a.id=DEFVIPADDRESS.VIPID and a.cid=" + _UI.CID + @" and a.vipno='" + v_v.Replace("'", "''") + "')";
            sel.FormClosing += QDRETAIL_ADDR_FormClosing;
            OpenChild(sel);
            sel.B.FocusGrid();
            return new JsonOut();
        }

        public JsonOut QDRETAIL_ADDR_ADD(string jin)
        {
            string v_v = GetPanelVal("VIPID");
            if (Func.IsNull(v_v)) Func.ThrowExp("请先选择VIP客户");

            // A new address opens in add mode with the VIP number as GetEditAfterKey; on close,
            // only a positive ItemId is loaded into the panels.
            DataEdit edit = new DataEdit();
            edit.TableId = 2330;
            edit.IsAdd = true;
            edit.GetEditAfterKey = v_v;
            edit.FormClosed += QDRETAIL_ADDR_ADD_FormClosed;
            OpenChild(edit);
            return new JsonOut();
        }

        void QDRETAIL_ADDR_ADD_FormClosed(object sender, FormClosedEventArgs e)
        {
            DataEdit edit = (DataEdit)sender;
            if (edit.ItemId > 0) QDRetail_addr(edit.ItemId);
        }

        void QDRETAIL_ADDR_FormClosing(object sender, FormClosingEventArgs e)
        {
            Selector sel = (Selector)sender;
            if (sel.DialogResult == DialogResult.OK && sel.ActiveIndex > 0)
                QDRetail_addr(sel.ActiveIndex);
        }

        void QDRetail_addr(int id)
        {
            // Each column of the returned row is copied into the panel of the same name where one
            // exists; a null row throws at dr.Table.
            DataRow dr = _DB.ExecuteDataRow("DEFVIPADDRESS_Get2", T.ID, _ItemId, id);
            foreach (System.Data.DataColumn c in dr.Table.Columns)
            {
                PanelEx p = GetPanel(c.ColumnName);
                if (p != null) p.SetEdit(dr[c.ColumnName]);
            }
        }

        public JsonOut YZRETAILDT_SELFFETCH(string jin)
        {
            JsonOut jout = new JsonOut();
            try
            {
                // Self-pickup takes two HTTP calls in order: GetSelfFetch with the code and
                // MASTERID, then SetSelfFetch with the code and the user code. The line is flagged
                // selfok and submitted only after both succeed.
                string strCode = GetPanelVal("SELFFETCHCODE");
                if (Func.IsNull(strCode)) Func.ThrowExp("请输入自提码");
                JsonOut _jout;
                _jout = _DB.PostHttp("YZHttp", "GetSelfFetch", _UI.CID, strCode, GetPanelVal("MASTERID"));
                if (!_jout.success) Func.ThrowExp(_jout.error);

                _jout = _DB.PostHttp("YZHttp", "SetSelfFetch", _UI.CID, strCode, FormBase.User.UserCode);
                if (!_jout.success) Func.ThrowExp(_jout.error);

                _DB.ExecuteNonQueryStr("update yzretaildt set selfok=1 where id=:1", _ItemId);
                _DB.ExecuteNonQuery("yzretaildt_Submit", _ItemId, "");
                jout.success = true;
            }
            catch (Exception ex)
            {
                // This error message carries an order id after the seven-character prefix, which
                // Substring(7) skips. If that id equals the tid of this line's master order, the
                // line is completed as in the success path. Otherwise a mismatch warning is shown.
                if (ex.Message.StartsWith("自提码已核销:"))
                {
                    string v_id = ex.Message.Substring(7);
                    string v_n = _DB.ExecuteScalarStr("select count(1) from yzretaildt a, yzretail b where a.id=:1 and a.masterid=b.id and b.tid=:2", _ItemId, v_id);
                    if (v_n != "0")
                    {
                        _DB.ExecuteNonQueryStr("update yzretaildt set selfok=1 where id=:1", _ItemId);
                        _DB.ExecuteNonQuery("yzretaildt_Submit", _ItemId, "");
                        jout.success = true;

                    }
                    else
                        ShowWarning("核销码已核销订单:" + v_id + "，于当前订单不匹配");
                }
                else
                    ShowWarning(ex);
            }
            return jout;
        }

        /// <summary>
        /// With a comma in cls, the type resolves by assembly-qualified name; otherwise it resolves
        /// as eBoss.WapUI.&lt;cls&gt; in assembly eBoss.WapUI. The call targets the public static
        /// method whose parameter types exactly match the runtime types of args. The result is null
        /// when the type or method is not found, and a null arg throws at GetType.
        /// </summary>
        public static object Invoke(string cls, string func, params object[] args)
        {
            Type t = cls.Contains(",") ?
                Type.GetType(cls) : Type.GetType(string.Format("eBoss.WapUI.{0}, eBoss.WapUI", cls));
            if ( t != null)
            {
                List<Type> ts = new List<Type>();
                foreach (object o in args)
                    ts.Add(o.GetType());
                System.Reflection.MethodInfo mi = t.GetMethod(func, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, ts.ToArray(), null);
                if (mi != null)
                {
                    return mi.Invoke(null, args);
                }
            }
            return null;
        }
    }
}
