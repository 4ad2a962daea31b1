/*
 * Order-related actions for the shop module, plus the loader that builds an edit form's sub-item
 * area and its lazy tab-switch handler. Most public actions follow one pattern: prompt the user
 * with an InputBox or editor, write the result to the database through a stored routine or SQL for
 * the current _ItemId, and report it in a JsonOut whose success flag is set only when the write
 * ran. The price-changing actions first call wsorder_closewx to void the existing payment.
 * ADDRESS_API caches an access token in sysparm, then passes each row to ADDRESS_API_Row.
 * GetEditSub creates the sub tabs, and _tabSubItem_SelectedIndexChanged builds each tab's child
 * Builder on first view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Normetro.Frame.WinUI;
using System.Data;
using LitJson;
using Microsoft.Reporting.WinForms;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Opens a three-line input box for reply text and passes the current item, the user and
        /// the entered text to the WSCTM_REPLY routine; cancelling leaves success false and writes
        /// nothing.
        /// </summary>
        public JsonOut WSCTM_REPLY(string jin)
        {
            JsonOut jOut = new JsonOut();
            InputBox s = new InputBox();
            s.Rows = 3;
            s.Label = "回复内容：";
            if (s.Open())
            {
                _DB.ExecuteNonQuery("WSCTM_REPLY", _ItemId, _UserId, s.Value);
                jOut.success = true;
            }
            return jOut;
        }

        public JsonOut WSORDER_REMARK(string jin)
        {
            JsonOut jOut = new JsonOut();
            InputBox s = new InputBox();
            s.Label = "请修改卖家备注";
            // Pre-fills the box with the panel's current REMARK so the user edits the existing
            // value rather than retyping it.
            s.Value = GetPanelVal("REMARK");
            s.Rows = 3;
            if (s.Open())
            {
                _DB.ExecuteNonQueryStr("update wsorder set remark=:1, modifyid=:2, modifytime=sysdate where id=:3", s.Value, _UserId, _ItemId);
                jOut.success = true;
            }
            return jOut;
        }

        public JsonOut WSORDER_ADDRESS(string jin)
        {
            // Subscribing after OpenEdit means the refresh runs whenever that editor closes,
            // whether or not it saved.
            Form editForm = (Form)OpenEdit(2409, _ItemId);
            editForm.FormClosing += new FormClosingEventHandler(WSORDER_ADDRESS_FormClosing);
            return new JsonOut();
        }

        private void WSORDER_ADDRESS_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Refreshes only when this builder is hosted in a DataEdit.
            if (_UI is DataEdit)
                DoRefresh();
        }

        public JsonOut WSORDER_ADDRCOPY(string jin)
        {
            // Joins district full name, address, mobile and receiver into one line, e.g.
            // "<district> <address>,<mobile>,<receiver>", ready to paste.
            string addr = _DB.ExecuteScalarStr("select b.fullname||' '||a.address||','|| a.mobil||','||a.receiver as addr from wsorder a, defdistrict b where a.id=:1 and a.districtid=b.id", _ItemId);
            Clipboard.SetText(addr);
            ShowMessage("复制成功");
            return new JsonOut();
        }

        public JsonOut ADDRESS_API(string jin)
        {
            JsonOut jOut = new JsonOut();
            try
            {
                // The ORDER BY parmcode fixes the row positions the code below relies on: row 0 is
                // 6010, row 1 is 6011, row 2 is the cached token (6012) and row 3 its expiry time
                // (6013).
                DataTable dtPara = _DB.ExecuteDataSetStr("select parmvalue from sysparm where parmcode in (6010,6011,6012,6013) and cid=:1 order by parmcode", _UI.CID).Tables[0];
                // Exactly four rows are required because the code below reads them by position.
                if (dtPara.Rows.Count != 4)
                    Func.ThrowExp("请生成参数6010-6013");
                string token = Func.ConvertStr(dtPara.Rows[2][0]);
                DateTime tret = Func.ConvertDate(dtPara.Rows[3][0]);
                // A new token is requested when none is cached or the stored expiry has passed;
                // otherwise the cached one is reused for every row.
                if (token == "" || tret < DateTime.Now)
                {
                    string X = JsonHelper.PostHttpFmt("https://aip.baidubce.com/oauth/2.0/token?grant_type=client_credentials&client_id={0}&client_secret={1}",
                    dtPara.Rows[0][0], dtPara.Rows[1][0]);
                    token = ((JsonData)JsonMapper.ToObject(X))["access_token"].ToString();
                    _DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=6012 and cid=:2", token, _UI.CID);
                    // Stores the expiry as now plus 60*60*24*30 = 2,592,000 seconds, i.e. 30 days,
                    // in the same text format that ConvertDate reads back next time.
                    _DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where parmcode=6013 and cid=:2", DateTime.Now.AddSeconds(60 * 60 * 24 * 30).ToString("yyyy-MM-dd HH:mm:ss"), _UI.CID);
                }

                // Each returned row has an ID in column 0 and address text in column 1, as
                // ADDRESS_API_Row expects.
                DataRowCollection drs = _DB.ExecuteDataTable("ADDRESS_API", GetItemId(), InvokeC.ID).Rows;
                // More than five rows, e.g. 6, asks for confirmation and runs in the background
                // through _Wait; five or fewer are handled inline on the calling thread.
                if (drs.Count > 5)
                {
                    if (ShowQuestion("有 {0} 条地址需要识别，是否继续？", drs.Count))
                    {
                        _Wait.RunAync(delegate
                        {
                            foreach (DataRow dr in drs)
                                ADDRESS_API_Row(dr, token);
                        }, delegate { });
                    }
                }
                else
                {
                    foreach (DataRow dr in drs)
                        ADDRESS_API_Row(dr, token);
                    // success is set only on the inline path.
                    jOut.success = true;
                }
            }
            catch (Exception e1)
            {
                Func.ThrowExp(e1);
            }
            return jOut;
        }

        /// <summary>
        /// Sends one address text to the address-parsing endpoint and, when the reply contains a
        /// province, stores the reply through ADDRESS_API_SET and copies the returned row's columns
        /// onto the panel.
        /// </summary>
        private void ADDRESS_API_Row(DataRow dr, string token)
        {
            string str = dr[1].ToString();
            try
            {
                // A row ID of 0 means column 1 holds a panel field name, so the text is read from
                // that field; otherwise column 1 is the text itself and may not be blank.
                if (Func.ConvertInt(dr["ID"]) == 0)
                    str = GetPanelVal(str);
                else if (Func.IsNull(str))
                    Func.ThrowExp("智能地址文本不能为空");
                JsonData p = new JsonData();
                p["text"] = str;
                p["confidence"] = 100;
                string x = JsonHelper.PostHttp("https://aip.baidubce.com/rpc/2.0/nlp/v1/address?access_token=" + token, p.ToJson());
                JsonData d = JsonMapper.ToObject(x);
                if (Func.HasJsonVal(d, "province")) {
                    // The JSON reply is converted to XML and only its last child node is passed to
                    // the routine along with the row ID, invoker ID and company ID.
                    DataRow dr2 = _DB.ExecuteDataRow("ADDRESS_API_SET", dr[0], InvokeC.ID, _UI.CID, Func.JSON2XML(x).LastChild.OuterXml);
                    // Panel values are written back only when a returned row exists and the host
                    // is an edit or POS main form; each column name is used as the panel field
                    // name.
                    if (dr2 != null && IsDataEditOrPosMain) {
                        foreach (DataColumn dc in dr2.Table.Columns)
                            SetPanelVal(dc.ColumnName, dr2[dc.ColumnName]);
                    }
                }
                else
                    Func.ThrowExp(x);
            }
            catch (Exception e1)
            {
                // Rethrows with the address text in front of the original message so a failing row
                // in a batch can be identified.
                Func.ThrowExp(str + " " + e1.Message);
            }
        }

        /// <summary>
        /// Edits the shipping method and then the tracking number in two dialogs that reuse one
        /// InputBox.
        /// </summary>
        public JsonOut WSORDER2_EDITNO(string jin)
        {
            JsonOut jOut = new JsonOut();
            InputBox s = new InputBox();
            s.Label = "请修改物流方式";
            s.Value = GetPanelVal("TRAFFICID");
            if (s.Open())
            {
                // The method is saved before the second dialog opens, so cancelling the
                // tracking-number dialog keeps the new method but returns success false. This call
                // passes an extra trailing 1 that the second call omits.
                _DB.ExecuteNonQuery("WSORDER2_EDITNO", _ItemId, s.Value, _UserId, 1);
                s.Label = "请修改物流单号";
                s.Value = GetPanelVal("TRAFFICNO");
                s.Rows = 3;
                if (s.Open()) {
                    _DB.ExecuteNonQuery("WSORDER2_EDITNO", _ItemId, s.Value, _UserId);
                    jOut.success = true;
                }
            }
            return jOut;
        }

        public JsonOut GETTRAFFIC(string jin)
        {
            // Builds the tracking page URL from the server base URL, this table's ID and the
            // current item ID, then opens it in the built-in web viewer.
            string websrv = string.Format("{0}/WebMobile/Vip/GetTraffic.aspx?tableid={1}&id={2}", _DB.POSTURL, T.ID, _ItemId);
            DataWeb.OpenTraffic(websrv);
            return new JsonOut();
        }

        public JsonOut WSORDER_POSTFEE(string jin)
        {
            JsonOut jOut = new JsonOut();
            InputBox s = new InputBox();
            s.Label = "请修改运费";
            s.Value = GetPanelVal("POSTFEE");
            s.Rows = 3;
            if (s.Open())
            {
                // The existing payment is voided before the new fee is written; failures there are
                // only logged, so the fee update still runs.
                wsorder_closewx();
                _DB.ExecuteNonQuery("WSORDER_POSTFEE", _ItemId, s.Value, _UserId);
                jOut.success = true;
            }
            return jOut;
        }

        public JsonOut WSORDER_ADJAMT(string jin)
        {
            JsonOut jOut = new JsonOut();
            InputBox s = new InputBox();
            // Positive input raises the price and negative input lowers it; the value is passed to
            // WSORDER_ADJAMT as entered.
            s.Label = "请输入涨价(正)或减价(负)金额";
            s.Value = GetPanelVal("ADJAMT");
            s.Rows = 3;
            if (s.Open())
            {
                wsorder_closewx();
                _DB.ExecuteNonQuery("WSORDER_ADJAMT", _ItemId, s.Value, _UserId);
                jOut.success = true;
            }
            return jOut;
        }

        /// <summary>
        /// Voids the order's existing payment through the EPAY service, choosing the void operation
        /// by the store's isvsp flag.
        /// </summary>
        private void wsorder_closewx()
        {
            try
            {
                // Builds the payment reference from masterid, adding "-payno" unless payno is 0;
                // e.g. masterid 123 with payno 2 gives "123-2", and payno 0 gives "123".
                DataRow dr = _DB.ExecuteDataRowStr("select masterid||decode(payno,0,'','-'||payno) masterid, storeid, wsc_EPay_isvsp(storeid) isvsp from wsorder where id=:1", _ItemId);
                int storeid = Func.ConvertInt(dr["storeid"]);
                if (Func.ConvertFlg(dr["isvsp"]))
                    _DB.PostHttpMT("EPAY", "通联支付.Void", _UserId, dr["masterid"]);
                else
                    _DB.PostHttpMT("EPAY", "微信.Void", _UserId, dr["masterid"]);
            }
            catch (Exception e1)
            {
                // Errors are logged under code 2391 and swallowed, so callers continue with their
                // price change.
                Logger(2391, "微商城订单改价作废原支付", Func.GetErrMsg(e1));
            }
        }

        public JsonOut WSORDER_CHK(string jin)
        {
            JsonOut jOut = new JsonOut();
            // Moves an order from status 16 to 1 before querying; orders in any other status are
            // left unchanged.
            _DB.ExecuteNonQueryStr("update wsorder set status=1 where id=:1 and status=16", GetItemId());

            DataRow dr = _DB.ExecuteDataRowStr("select getparm2(4800,cid) appid, masterid, storeid, vipid from wsorder where id=:1", GetItemId());
            JsonData jData = new JsonData();
            jData["api"] = "wsc_orderQuery";
            jData["appid"] = dr[0].ToString();
            jData["order_no"] = dr[1].ToString();
            jData["storeid"] = dr[2].ToString();
            jData["vipid"] = dr[3].ToString();
            // Asks the server's wscapi.ashx to query the order with the app ID, order number,
            // store and member; a "200" code refreshes the view, and any other code shows the
            // returned msg.
            string ret = APITest.PostHttpJS(JsonMapper.ToJson(jData), _DB.POSTURL + "/wscapi.ashx", "application/json");
            JsonData jObj = JsonMapper.ToObject(ret);
            if (jObj["code"].ToString() == "200")
            {
                jOut.success = true;
                DoRefresh();
            }
            else
            {
                jOut.error = jObj["msg"].ToString();
                ShowWarning(jOut.error);
            }
            return jOut;
        }

        public JsonOut WXMITEMP_GET(string jin)
        {
            JsonOut jOut = new JsonOut();
            // The access token is fetched once and placed in the query string of the template-list
            // request.
            string url = "https://api.weixin.qq.com/wxaapi/newtmpl/gettemplate?access_token=" + Func.GetWscToken();
            try
            {
                string ret = JsonHelper.PostHttp(url);
                JsonData jObj = JsonMapper.ToObject(ret);
                if (jObj["errcode"].ToString() == "0")
                {
                    // Each template in data is passed to wxmitemp_add with its ID, title, type,
                    // content and example; the refresh runs only after all are saved.
                    foreach (JsonData jItem in jObj["data"])
                    {
                        _DB.ExecuteNonQuery("wxmitemp_add", _UI.CID, jItem["priTmplId"].ToString(), jItem["title"].ToString(),
                            jItem["type"].ToString(), jItem["content"].ToString(), jItem["example"].ToString());
                    }
                    DoRefresh();
                }
                else
                {
                    Func.ThrowExp(jObj["errmsg"].ToString());
                }
            }
            catch (Exception e1)
            {
                // Any failure in the request, parsing or saving is reported with the same prefix
                // followed by the original message.
                Func.ThrowExp("获取模板失败："+ e1.Message);
            }
            jOut.success = true;
            return jOut;
        }

        public JsonOut CRMCONFIG_TOKEN(string jin)
        {
            JsonOut jOut = new JsonOut();
            // Calls GetQyToken for the user's company with argument 1 and then 2.
            Func.GetQyToken(_DB, FormBase.User.Company, 1);
            Func.GetQyToken(_DB, FormBase.User.Company, 2);
            jOut.success = true;
            return jOut;
        }

        /// <summary>
        /// Reads the store's VSPTERMINFO JSON and address, registers a terminal through the config
        /// class selected by "type", copies the request and reply to the clipboard and shows the
        /// reply.
        /// </summary>
        public JsonOut VSPTERMINFO_GET(string jin)
        {
            string termInfo = _DB.ExecuteScalarStr("select VSPTERMINFO from defstore where id=:1", _ItemId);
            string address = _DB.ExecuteScalarStr("select ADDRESS from defstore where id=:1", _ItemId);
            if (!Func.IsJson(termInfo))
                Func.ThrowExp("请填写json格式");
            JsonData jd1 = JsonMapper.ToObject(termInfo);
            string pay = Func.GetJsonVal(jd1, "type");
            string here = Func.GetJsonVal2(jd1, "termno");
            // A "type" of "2" uses Vsp2PayConfig, which also takes "shopid"; any other value uses
            // VspPayConfig.
            if (pay == "2")
            {
                Vsp2PayConfig vsp = new Vsp2PayConfig(_DB, _ItemId, false, true);
                string postStr = "";
                string ret = vsp.addTerm(here, address, Func.GetJsonVal2(jd1, "shopid"), ref postStr);
                string str1 = "请求：" + postStr + "\r\n返回：" + ret;
                Clipboard.SetText(str1);
                ShowMessage(ret);
            }
            else
            {
                VspPayConfig vsp = new VspPayConfig(_DB, _ItemId, false, true);
                string postStr = "";
                Dictionary<string, string> ret = vsp.addTerm(here, address, ref postStr);
                string str1 = "请求：" + postStr + "\r\n返回：" + UnicodeToString(JsonMapper.ToJson(ret));
                Clipboard.SetText(str1);
                ShowMessage(ret["retmsg"]);
            }
            return new JsonOut(true);
        }


        public string UnicodeToString(string unicode)
        {
            string outStr = "";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"(?i)\\u([0-9a-f]{4})");
            outStr = re.Replace(unicode, m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            return outStr;
        }

        /// <summary>
        /// Builds the sub-item area of an edit form, skipped for new records. With a Process value
        /// it loads one embedded view; otherwise it creates one tab per sub table.
        /// </summary>
        public void GetEditSub()
        {
            if (_IsAdd)
                return;
            Column col = T.SubItem;
            if (col != null && !string.IsNullOrEmpty(col.Process))
            {
                string pro = col.Process;
                // A Process starting with "http" is treated as a URL. The $URLHOST$ and $URL$
                // placeholders are filled from the database settings, and token and module ID are
                // appended, so the configured URL must end ready for another parameter.
                if (pro.ToLower().StartsWith("http"))
                {
                    pro = pro.Replace("$URLHOST$", _DB.POSTURLHost).Replace("$URL$", _DB.POSTURL);
                    UserWeb subw = new UserWeb();
                    _SubItem = subw;
                    subw.LoadUrl(pro + "token=" + _DB.TOKEN + "&modid=" + _UI.ModuleId, _ItemId.ToString());
                    Panel plScoll = (Panel)_UI.GetControl("plScoll");
                    plScoll.Controls.Add(subw);
                    // Child index 1 sets where the new control sits in plScoll's z-order, which
                    // decides the docking order among its siblings.
                    plScoll.Controls.SetChildIndex(subw, 1);
                    // ColWidth 0 means fill the remaining space; any other value is used as a
                    // fixed height in pixels.
                    if (col.ColWidth == 0)
                        subw.Dock = DockStyle.Fill;
                    else
                    {
                        subw.Dock = DockStyle.Top;
                        subw.AutoSize = false;
                        subw.Height = col.ColWidth;
                    }
                }
                else if (pro == "RdlcViewer")
                {
                    // The viewer is embedded only when one exists for this table and LoadData
                    // succeeds for the current item; it is turned into a borderless child window
                    // so it can live inside the panel.
                    RdlcViewer rv = RdlcViewers.Create(T.ID, "");
                    if (rv != null)
                    {
                        if (rv.LoadData(_ItemId))
                        {
                            Panel plScoll = (Panel)_UI.GetControl("plScoll");
                            rv.Dock = DockStyle.Fill;
                            rv.FormBorderStyle = FormBorderStyle.None;
                            rv.TopLevel = false;
                            plScoll.Controls.Add(rv);
                            plScoll.Controls.SetChildIndex(rv, 1);
                            rv.Show();
                        }
                    }
                }
                else
                {
                    // Any other Process value is treated as a class name. The created instance
                    // must be both an ISubItem and a UserControl, because it is cast to each.
                    _SubItem = (ISubItem)_UI.CreateInstanceNull(pro);
                    if (_SubItem != null)
                    {
                        UserControl u = (UserControl)_SubItem;
                        Panel plScoll = (Panel)_UI.GetControl("plScoll");
                        plScoll.Controls.Add(u);
                        plScoll.Controls.SetChildIndex(u, 1);
                        u.Dock = DockStyle.Top;
                        u.AutoSize = false;
                        u.Height = col.ColWidth;
                    }
                    else
                        ShowWarning("子项定义的类不存在，" + pro);
                }
            }
            else
            {
                if (T.Subs == 0)
                    return;
                SubTables list = T.GetSubTables(_UserId, _ItemId);
                foreach (SubTable t in list)
                {
                    TabPage tab = new TabPage();
                    tab.BackColor = System.Drawing.SystemColors.Window;
                    tab.Padding = new System.Windows.Forms.Padding(3);
                    tab.Text = t.DispName;
                    tab.Tag = t;
                    // Clearing B makes the tab handler build a fresh child Builder the first time
                    // this tab is shown.
                    t.B = null;
                    _tabSubItem.TabPages.Add(tab);
                    // Registers each sub table under "Keys" plus its one-based tab position, e.g.
                    // the first tab becomes "Keys1".
                    T.UI.Keys["Keys" + _tabSubItem.TabPages.Count] = t;
                }
                if (_tabSubItem.TabPages.Count > 0)
                {
                    _tabSubItem.SelectedIndexChanged += new EventHandler(_tabSubItem_SelectedIndexChanged);
                    // Calling the handler directly loads the initially selected tab, since no
                    // selection change fires for it.
                    _tabSubItem_SelectedIndexChanged(_tabSubItem, null);
                    _tabSubItem.Visible = true;
                    // On pad devices with visible tab headers, the tab control is enlarged to 520
                    // high with 76x32 headers.
                    if (Func.IsPad && _tabSubItem.ItemSize.Height > 1)
                    {
                        _tabSubItem.Height = 520;
                        _tabSubItem.ItemSize = new System.Drawing.Size(76, 32);

                    }
                }
            }

        }

        /// <summary>
        /// Loads the selected sub table on demand. Single-record tabs, custom-control tabs and grid
        /// tabs each build their child Builder once and keep it in SubTable.B.
        /// </summary>
        private void _tabSubItem_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                SubTable t = (SubTable)_tabSubItem.SelectedTab.Tag;
                _SubTable = t;
                // Single-record tab: the child is filtered to rows whose FullName column equals
                // the parent ID. When the tab is revisited it is reloaded only if it has a Loading
                // script.
                if (t.Ones)
                {
                    if (t.B == null)
                    {
                        t.B = new Builder(_UI, t.TableId, t.FullName + "=" + _ItemId, this);
                        DoLoad(t.B.T.Loading);
                        t.B.T.ActionType = t.B.T.ActionType1;
                        t.B.canSave = canSave;
                        // Inherits the parent's save permission unless the sub table is marked
                        // NotSave.
                        if (t.NotSave)
                            t.B.canSave = false;
                        t.B.GetEditSql(_ItemId);
                        t.B.GetEditOnesInit(_tabSubItem.SelectedTab);
                    }
                    else if (!string.IsNullOrEmpty(t.B.T.Loading))
                    {
                        DoLoad(t.B.T.Loading);
                        t.B.GetEditSql(_ItemId);
                        t.B.GetEditOnesInit(_tabSubItem.SelectedTab);
                    }
                }
                else if (t.ISubTable != null)
                {
                    if (t.B == null)
                    {
                        // Custom-control tab: the control is added and docked once, and OnLoadSub
                        // is called only on the first view.
                        t.B = new Builder(_UI, t.TableId, "", this);
                        UserBase u = (UserBase)t.ISubTable;
                        _tabSubItem.SelectedTab.Controls.Add(u);
                        u.Dock = DockStyle.Fill;
                        t.ISubTable.OnLoadSub(t);
                    }
                }
                else
                {
                    if (t.B == null)
                    {
                        // Grid tab filter, e.g. FullName "ORDERID", item 42 and IsDel "ISDEL" give
                        // "ORDERID=42 AND ISDEL=0"; an empty IsDel adds no condition.
                        string s = t.FullName + "=" + _ItemId;
                        if (t.IsDel != "")
                            s += " AND " + t.IsDel + "=0";
                        t.B = new Builder(_UI, t.TableId, s, this);
                        t.B.T.ActionType = t.B.T.ActionType1;
                        t.B.GetEditSubInit(_tabSubItem.SelectedTab);
                    }
                    // Unlike the other two kinds, the grid is searched again every time its tab is
                    // selected, so it reflects changes made elsewhere.
                    t.B.DoSearch();
                }
            }
            catch (Exception e1)
            {
                // Errors while loading a tab are shown as a warning instead of propagating out of
                // the event handler.
                ShowWarning(e1);
            }
        }

    }
}
