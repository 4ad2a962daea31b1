/*
 * Carries out the button actions of the business document screens: printing packing lists and
 * generating boxes, ordering materials, save variants, payment and refund flows, building an
 * offline POS data package, message triggers, opening linked modules, daily sales confirmation and
 * batch payment checks. Each action returns a JsonOut whose success flag tells the caller whether
 * it went through, and most actions ignore their jin argument. Many wrap their work in try/catch
 * and show the error as a warning instead of rethrowing it. Payments follow one path. BusPay reads
 * a payment row and picks a payment window by its CLASSEX value. The window's FormClosing handler
 * then submits the document when the window closes with OK. DOPOSZIP is static and needs no form:
 * it copies Oracle query results into a new SQL CE file and zips that file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Normetro.Frame.WinUI;
using System.Windows.Forms;
using System.IO;
using System.Data;
using ErikEJ.SqlCe;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 营业相关类
    /// </summary>
    public partial class Builder
    {
        #region 箱单操作
        //营业 单品
        public JsonOut BUSIN_BOXSEL(string jin)
        {
            // Prints the boxes ticked in the open sub-table with the BUSBOXIN print format.
            // res.success is never set here, so it stays as constructed.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["BUSBOXIN"];
                DataEdit UI = (DataEdit)_UI;
                // When no sub-table is open, nothing is printed and no warning is shown.
                if (UI.B._SubTable != null)
                {
                    Builder B = UI.B._SubTable.B;
                    // The open sub-table must be BUSBOXIN, because its SelIds are printed with the
                    // BUSBOXIN format. Ids from any other table would not match that format.
                    if (B.T.TableName != "BUSBOXIN") Func.ThrowExp("请选择要打印的装箱单！");
                    // The ticked ids are joined into one string and handed to DoPrintOth together
                    // with the format table's ID.
                    DoPrintOth(Func.Join(B.SelIds), FM.ID);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        public JsonOut BUSIN_BOXALL(string jin)
        {
            JsonOut res = new JsonOut();
            // Prints the whole document: only the current _ItemId is passed, with the detail
            // format BUSBOXINDT instead of the per-box format.
            try
            {
                Table FM = _UI.FM.Tables["BUSBOXINDT"];
                DoPrintOth(_ItemId.ToString(), FM.ID);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //采购 整单
        public JsonOut BUSPUR_BOXALL(string jin)
        {
            // Same whole-document print as BUSIN_BOXALL, but with the BUSBOXPREDT format.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["BUSBOXPREDT"];
                DoPrintOth(_ItemId.ToString(), FM.ID);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //团购 单品
        public JsonOut BUSVIP_BOXSEL(string jin)
        {
            // Asks for box numbers first. A non-empty answer prints those boxes; an empty answer
            // falls back to the ticked rows of the BUSVIPBOX sub-table.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["BUSVIPBOX"];
                InputBox chh = new InputBox();
                chh.Label = "请输入要打印箱号如：1-10,15,16 为空时打印勾选的箱单。";
                chh.Open();
                // The typed text goes through Func.ToDBC before it is parsed.
                string Value = Func.ToDBC(chh.Value);
                if (!Func.IsNull(Value))
                {
                    List<int> ChhList = new List<int>();
                    // Each comma-separated part is either a single box number or a range a-b.
                    // Empty parts, such as the one left by a trailing comma, are skipped.
                    foreach (string s in Value.Split(','))
                    {
                        if (string.IsNullOrEmpty(s)) continue;
                        if (s.Contains("-"))
                        {
                            // Only the first two pieces of a dashed part are read, so in "1-2-3"
                            // the "3" is ignored.
                            string[] ps = s.Split('-');
                            if (!Func.IsDigital(ps[0])) Func.ThrowExp(ps[0] + " 不是有效箱号！");
                            if (!Func.IsDigital(ps[1])) Func.ThrowExp(ps[1] + " 不是有效箱号！");
                            // Ranges are inclusive: "1-3,5" gives 1, 2, 3, 5. A reversed range
                            // such as 5-3 adds nothing, and repeated numbers are kept.
                            for (int i = Func.ConvertInt(ps[0]); i <= Func.ConvertInt(ps[1]); i++) ChhList.Add(i);
                        }
                        else
                        {
                            // A part that is not a number stops the whole print with a warning
                            // naming that part.
                            if (Func.IsDigital(s)) ChhList.Add(Func.ConvertInt(s));
                            else Func.ThrowExp(s + " 不是有效箱号！");
                        }
                    }
                    // BusVip_Page receives the document id and the joined box numbers, and its
                    // result is the id string printed next. An empty result means no box matched.
                    string docbox2 = _DB.ExecuteScalar("BusVip_Page", _ItemId, Func.Join(ChhList));
                    if (string.IsNullOrEmpty(docbox2)) Func.ThrowExp("找不到相关箱号！");
                    DoPrintOth(docbox2, FM.ID);
                }
                else
                {
                    // With empty input, the ticked boxes of the BUSVIPBOX sub-table are printed.
                    // Nothing happens, and no warning appears, when no sub-table is open.
                    DataEdit UI = (DataEdit)_UI;
                    if (UI.B._SubTable != null)
                    {
                        Builder B = UI.B._SubTable.B;
                        if (B.T.TableName != "BUSVIPBOX") Func.ThrowExp("请选择要打印的装箱单！");
                        DoPrintOth(Func.Join(B.SelIds), FM.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //团购 整单
        public JsonOut BUSVIP_BOXALL(string jin)
        {
            // Whole-document print for this screen, using the BUSVIPBOXDT format.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["BUSVIPBOXDT"];
                DoPrintOth(_ItemId.ToString(), FM.ID);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //仓储 单品
        public JsonOut WMSOUT_BOXSEL(string jin)
        {
            // Prints the ticked boxes of the WMSOUTBOX sub-table, following the same rules as
            // BUSIN_BOXSEL.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["WMSOUTBOX"];
                DataEdit UI = (DataEdit)_UI;
                if (UI.B._SubTable != null)
                {
                    Builder B = UI.B._SubTable.B;
                    if (B.T.TableName != "WMSOUTBOX") Func.ThrowExp("请选择要打印的装箱单！");
                    DoPrintOth(Func.Join(B.SelIds), FM.ID);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //仓储 整单
        public JsonOut WMSOUT_BOXALL(string jin)
        {
            // Whole-document print using the WMSOUTBOXDT format.
            JsonOut res = new JsonOut();
            try
            {
                Table FM = _UI.FM.Tables["WMSOUTBOXDT"];
                DoPrintOth(_ItemId.ToString(), FM.ID);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        //生成装箱单按钮
        public JsonOut WMSOUT_BOXADD(string jin)
        {
            JsonOut res = new JsonOut();
            try
            {
                // Counts the wmsoutbox rows already linked to this out document; :1 is bound to
                // _ItemId.
                int cnt = Func.ConvertInt(_DB.ExecuteScalarStr("select count(1) from wmsoutbox where outid=:1", _ItemId));
                // Generation runs when no boxes exist or when the user confirms. For example,
                // cnt=3 first asks whether to delete the 3 existing box lists. Declining changes
                // nothing and leaves success unset.
                if (cnt == 0 || ShowQuestion("已存在 " + cnt + " 箱单，是否删除后重新生成？"))
                {
                    // WMSOUT_BOXADD gets the document and user ids. Nothing in this method deletes
                    // the old boxes itself.
                    _DB.ExecuteNonQuery("WMSOUT_BOXADD", _ItemId, _UserId);
                    res.success = true;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        #endregion

        #region MRPNEED_DOPLAN 订购物料
        public JsonOut MRPNEED_DOPLAN(string jin)
        {
            JsonOut res = new JsonOut();
            // Acts only when the selected sub-item tab has controls and its Tag is a SubTable; any
            // other tab gets a warning.
            if (_tabSubItem.SelectedTab.Controls.Count > 0 && _tabSubItem.SelectedTab.Tag is SubTable)
            {
                SubTable sub = (SubTable)_tabSubItem.SelectedTab.Tag;
                // A SubTable on a different real table is ignored without any warning, and success
                // stays unset.
                if (sub.B.T.RealTable == "MRPNEEDMAT"){
                    // The ids are joined before DoSave, so the delegate uses the selection taken
                    // before the save.
                    string ids = Func.Join(sub.B.SelIds);
                    DoSave(delegate {
                        // The ticked materials are ordered (none ticked: the current one, as SelIds gives it).
                        _DB.ExecuteNonQuery("MRPNEED_DOPLAN", _ItemId, ids);
                    });
                    // success is set once DoSave returns; it is not tied to whether the delegate
                    // ran.
                    res.success = true;
                }
            }
            else ShowWarning("请选择要订购的物料！");
            return res;
        }
        #endregion
        #region 发送下载包
        /// <summary>
        /// 发送下载
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut DEFPOSOFF_DOPOSZIP(string jin)
        {
            JsonOut res = new JsonOut();
            // The first delegate runs the packaging and shows progress messages. The second
            // refreshes the list with DoSearch. success is never set here.
            _Wait.RunAync(
                delegate()
                {
                    _Wait.ShowMessage("正在打包...");
                    // The user id is posted as text to the DoPosZip HTTP action.
                    _DB.PostHttp("DoPosZip", _UserId.ToString());
                    _Wait.ShowMessage("打包成功。", 0.5);
                },
                delegate() { DoSearch(); }
            );
            return res;
        }
        #endregion

        #region SAVE_SUBMIT 保存并记帐
        public JsonOut SAVE_SUBMIT(string jin)
        {
            JsonOut res = new JsonOut();
            // After the save, the callback submits the document through the UI builder with the
            // caption 记账.
            this.DoSave(delegate {
                _UI.B.DoSubmit("记账");
            });
            // success is explicitly false here even when save and submit work, unlike SAVE and
            // SAVE_CONTINUE.
            res.success = false;
            return res;
        }
        #endregion

        #region SAVE 保存并关闭
        public JsonOut SAVE(string jin)
        {
            JsonOut res = new JsonOut();
            // After the save, the callback replays a button click on the UI builder with an empty
            // name and InvokeC.
            DoSave(delegate {
                _UI.B.ButtonClicked("", InvokeC);
            });
            res.success = true;
            return res;
        }
        #endregion

        #region SAVE_CONTINUE 保存并继续
        public JsonOut SAVE_CONTINUE(string jin)
        {
            JsonOut res = new JsonOut();
            // _IsContinue is set before DoSave so the save sees it; no callback is passed.
            _IsContinue = true;
            DoSave();
            res.success = true;
            return res;
        }
        #endregion

        #region 出纳相关
        /// <summary>
        /// 充值单记账
        /// </summary>
        /// <param name="jin"></param>
        /// <param name="Submited"></param>
        /// <returns></returns>
        public JsonOut VIPPLUS_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut res = new JsonOut();
            // A top-up counts as a refund only when this vipplus row has a negative plusamt and a
            // non-null origdoc. In that case the count comes back as "1"; any other text, such as
            // "0", means a normal payment.
            bool DoRet = _DB.ExecuteScalarStr("select count(1) from vipplus where id=:1 and plusamt<0 and origdoc is not null", _ItemId).Equals("1");
            // BusPay's result becomes success: false for a zero amount or a refund above the
            // original, and true once a window opens or the submit starts.
            res.success = BusPay(DoRet, Submited);
            return res;
        }
        /// <summary>
        /// 扣款处理
        /// </summary>
        /// <param name="jin"></param>
        /// <param name="Submited"></param>
        /// <returns></returns>
        public JsonOut BUSAMOUNTADJFAST_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut res = new JsonOut();
            // Direct payment, not a refund: ORIG stays null and the amount stays positive.
            res.success = BusPay(false, Submited);
            return res;
        }
        public JsonOut BUSPAY_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut res = new JsonOut();
            // Same direct payment path as BUSAMOUNTADJFAST_SUBMIT.
            res.success = BusPay(false, Submited);
            return res;
        }
        /// <summary>
        /// 退款单核实
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut BUSPAYRET_CHECK(string jin)
        {
            JsonOut res = new JsonOut();
            // Same refund path as BUSPAYRET_SUBMIT but with no callback, so the window's Tag is
            // null and the submit after OK notifies no caller.
            res.success = BusPay(true, null);
            return res;
        }
        /// <summary>
        /// 退款单记帐
        /// </summary>
        /// <param name="jin"></param>
        /// <param name="Submited"></param>
        /// <returns></returns>
        public JsonOut BUSPAYRET_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut res = new JsonOut();
            // Refund with the caller's callback, which is passed on to the submit after payment.
            res.success = BusPay(true, Submited);
            return res;
        }
        /// <summary>
        /// ret==true 退款待确认 false 直接单据付款
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="Submited"></param>
        /// <returns></returns>
        private bool BusPay(bool ret, EditedHandler Submited)
        {
            // GetBusPay2 gets the table id, the document id and the refund flag as 1 or 0. The row
            // must contain MASTERID, PAYTYPENAME, CLASSEX and AMOUNT, and for refunds also ORIGAMT
            // and ORIGDOC.
            DataRow r = _DB.ExecuteDataRow("GetBusPay2", T.ID, _ItemId, ret ? 1 : 0);
            string MasterId = Func.ConvertStr(r["MASTERID"]);
            string PayTypeName = Func.ConvertStr(r["PAYTYPENAME"]);
            string classEx = Func.ConvertStr(r["CLASSEX"]);
            // The amount is rounded to 2 places before the zero test, so 0.004 rounds to 0.00 and
            // is rejected.
            Decimal Amt = Math.Round(Func.ConvertMoney(r["AMOUNT"]), 2);
            // Returns ShowWarning's result without opening any window.
            if (Amt == 0) return ShowWarning("金额必须大于零！");
            string[] ORIG = null;
            if (ret)
            {
                // A refund may not exceed the original amount: AMOUNT 50 against ORIGAMT 30 is
                // refused, while 30 against 30 passes.
                if (Amt > Func.ConvertMoney(r["ORIGAMT"])) return ShowWarning("退款金额不能大于原单金额！");
                // Refunds are passed to the windows as negative amounts, so 30.00 becomes -30.00.
                Amt = -Amt;
                string s = Func.ConvertStr(r["ORIGAMT"]);
                // ORIG is the original document number followed by the unrounded original amount
                // four times, all as text. For payments it stays null.
                ORIG = new string[] { Func.ConvertStr(r["ORIGDOC"]), s, s, s, s };
            }
            int STOREID = 0;
            // STOREID is optional in the row; if that column is missing, it stays 0.
            if (r.Table.Columns.Contains("STOREID")) STOREID = Func.ConvertInt(r["STOREID"]);
            // CLASSEX picks the payment window. Each window gets the master id and the signed
            // amount, and its Tag holds Submited so the closing handler can pass it on.
            if (classEx == "PosWxPay")
            {
                PosWxPay posWxPay = new PosWxPay();
                posWxPay.STOREID = STOREID;
                posWxPay.MASTERID = MasterId;
                posWxPay.FAMOUNT = Amt;
                // Only PosWxPay, PosAliPay and PosVspPay receive ORIG; the other windows get
                // TableId and ItemId instead.
                posWxPay.ORIG = ORIG;
                posWxPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posWxPay.Tag = Submited;
                OpenChild(posWxPay);
            }
            else if (classEx == "PosAliPay")
            {
                PosAliPay posAliPay = new PosAliPay();
                posAliPay.STOREID = STOREID;
                posAliPay.MASTERID = MasterId;
                posAliPay.FAMOUNT = Amt;
                posAliPay.ORIG = ORIG;
                posAliPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posAliPay.Tag = Submited;
                OpenChild(posAliPay);
            }
            else if (classEx == "PosUmsPay")
            {
                PosUmsPay posUmsPay = new PosUmsPay();
                // PosUmsPay takes a store code from an optional STORE column instead of STOREID,
                // and also gets the pay type name.
                if (r.Table.Columns.Contains("STORE")) posUmsPay.STORE = Func.ConvertStr(r["STORE"]);
                posUmsPay.TableId = T.ID;
                posUmsPay.ItemId = _ItemId;
                posUmsPay.TYPENAME = PayTypeName;
                posUmsPay.MASTERID = MasterId;
                posUmsPay.FAMOUNT = Amt;
                posUmsPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posUmsPay.Tag = Submited;
                OpenChild(posUmsPay);
            }
            else if (classEx == "PosSqbPay")
            {
                PosSqbPay posSqbPay = new PosSqbPay();
                posSqbPay.TableId = T.ID;
                posSqbPay.TYPENAME = PayTypeName;
                posSqbPay.STOREID = STOREID;
                // The store number comes from the StoreNo application setting, not from the row.
                posSqbPay.STORENO = FormBase.GetAppSet("StoreNo");
                posSqbPay.ItemId = _ItemId;
                posSqbPay.MASTERID = MasterId;
                posSqbPay.FAMOUNT = Amt;
                posSqbPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posSqbPay.Tag = Submited;
                OpenChild(posSqbPay);
            }
            else if (classEx == "PosNXPay")
            {
                PosNXPay posNXPay = new PosNXPay();
                posNXPay.TableId = T.ID;
                posNXPay.STOREID = STOREID;
                posNXPay.STORENO = FormBase.GetAppSet("StoreNo");
                posNXPay.ItemId = _ItemId;
                posNXPay.MASTERID = MasterId;
                posNXPay.FAMOUNT = Amt;
                posNXPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posNXPay.Tag = Submited;
                OpenChild(posNXPay);
            }
            else if (classEx == "PosGHPay")
            {
                PosGHPay posGHPay = new PosGHPay();
                posGHPay.TableId = T.ID;
                posGHPay.STOREID = STOREID;
                posGHPay.STORENO = FormBase.GetAppSet("StoreNo");
                posGHPay.ItemId = _ItemId;
                // Query is set to the document id; busPayDocNo_FormClosing later uses it as the id
                // of the row whose docno it writes.
                posGHPay.Query = _ItemId;

                posGHPay.MASTERID = MasterId;
                posGHPay.FAMOUNT = Amt;
                // This window closes through busPayDocNo_FormClosing, which writes the platform
                // document number before the usual submit.
                posGHPay.FormClosing += new FormClosingEventHandler(busPayDocNo_FormClosing);
                posGHPay.Tag = Submited;
                OpenChild(posGHPay);
            }
            else if (classEx == "PosVspPay")
            {
                PosVspPay posVspPay = new PosVspPay();
                posVspPay.TableId = T.ID;
                posVspPay.STOREID = STOREID;

                posVspPay.MASTERID = MasterId;
                posVspPay.FAMOUNT = Amt;
                posVspPay.ORIG = ORIG;
                posVspPay.FormClosing += new FormClosingEventHandler(busPay_FormClosing);
                posVspPay.Tag = Submited;
                OpenChild(posVspPay);
            }
            else
            {
                // Any other CLASSEX needs no window, and the document is submitted at once. The
                // table's Submit text is used without "()", so "PROC()" becomes "PROC".
                DoSubmit(T.Submit.Replace("()", ""), "记账", Submited);
            }
            // true here only means a window was opened or the submit was started, not that the
            // payment finished.
            return true;
        }
        /// <summary>
        /// 订单移动支付退款
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut TMPORDER_RET(string jin)
        {
            JsonOut res = new JsonOut();
            // TMPORDER_RET gives the mobile payment row for this order, or null when there is
            // none.
            DataRow r = _DB.ExecuteDataRow("TMPORDER_RET", _ItemId);
            if (r == null)
            {
                ShowWarning("非移动支付无需在这里操作！");
                return res;
            }
            string MasterId = Func.ConvertStr(r["MASTERID"]);
            string PayTypeName = Func.ConvertStr(r["PAYTYPENAME"]);
            string classEx = Func.ConvertStr(r["CLASSEX"]);
            // Here ORIG has three entries: the original document number, then the paid amount
            // twice.
            string[] ORIG = new string[] { Func.ConvertStr(r["ORIGDOC"]), Func.ConvertStr(r["AMOUNT"]), Func.ConvertStr(r["AMOUNT"]) };
            InputBox chh = new InputBox();
            chh.Label = "请输入要退款金额";
            // The full paid amount is offered as the default refund.
            chh.Value = Func.ConvertStr(r["AMOUNT"]);
            // Cancelling the input box ends the method without any refund.
            if (chh.Open())
            {
                // The refund goes to the payment window as a negative amount, as BusPay sends it;
                // the window caps it at the original amount.
                Decimal Amt = -Math.Abs(Math.Round(Func.ConvertMoney(chh.Value), 2));
                // Amt is negative whatever sign was typed, so entering 20 or -20 both give -20.00.
                if (classEx == "PosWxPay")
                {
                    PosWxPay posWxPay = new PosWxPay();
                    posWxPay.MASTERID = MasterId;
                    posWxPay.FAMOUNT = Amt;
                    posWxPay.ORIG = ORIG;
                    // The refund is recorded when the window closes with OK.
                    posWxPay.FormClosing += new FormClosingEventHandler(orderRet_FormClosing);
                    OpenChild(posWxPay);
                }
                else if (classEx == "PosAliPay")
                {
                    PosAliPay posAliPay = new PosAliPay();
                    posAliPay.MASTERID = MasterId;
                    posAliPay.FAMOUNT = Amt;
                    posAliPay.ORIG = ORIG;
                    posAliPay.FormClosing += new FormClosingEventHandler(orderRet_FormClosing);
                    OpenChild(posAliPay);
                }
                else
                {
                    // A row whose CLASSEX matches neither window ends here, even though a payment
                    // row was found.
                    ShowWarning("非移动支付无需在这里操作！");
                }
            }
            return res;
        }
        /// <summary>
        /// 退款窗口关闭后记录退款
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void orderRet_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a window closed with OK records a refund; any other result writes nothing.
            if (((Form)sender).DialogResult != DialogResult.OK) return;
            if (sender is PosWxPay)
            {
                PosWxPay posWxPay = (PosWxPay)sender;
                // BUSPAYRET_add stores the refund with the window's MASTERID and FAMOUNT as read
                // back from the window, together with the order and user ids.
                _DB.ExecuteNonQuery("BUSPAYRET_add", _ItemId, posWxPay.MASTERID, posWxPay.FAMOUNT, _UserId);
            }
            else if (sender is PosAliPay)
            {
                PosAliPay posAliPay = (PosAliPay)sender;
                _DB.ExecuteNonQuery("BUSPAYRET_add", _ItemId, posAliPay.MASTERID, posAliPay.FAMOUNT, _UserId);
            }
        }
        /// <summary>
        /// 重要 调美团时需要业务单据号 记录美团单号 给美团对账
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void busPayDocNo_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The sender is cast to FormBase, so any window wired to this handler must derive from
            // it.
            FormBase FormSender = (FormBase)sender;
            try
            {
                // Writes Query2 as docno into the real table behind the window's TableId, on the
                // row whose id is Query. This update runs whatever the dialog result.
                _DB.ExecuteScalarStr("update " + _UI.FM.Tables[FormSender.TableId].RealTable + " set docno=:1 where id=:2", FormSender.Query2, FormSender.Query);
            }
            catch {
                // A failed update only shows a warning and does not stop the close handling below.
                ShowWarning("没有记录平台单号，请联系管理员");
            }
            // The usual close handling still runs, submitting the document when the result is OK.
            busPay_FormClosing(sender, e);
        }
        /// <summary>
        /// 移动支付成功后自行记账
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void busPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormBase FormSender = (FormBase)sender;
            // A Tag that is not an EditedHandler, such as the null set for BUSPAYRET_CHECK, gives
            // a null callback.
            EditedHandler d = FormSender.Tag is EditedHandler ? (EditedHandler)FormSender.Tag : null;
            // Only a window closed with OK submits the document, using the same rule for the
            // Submit text as BusPay's fallback branch.
            if (FormSender.DialogResult == DialogResult.OK) DoSubmit(T.Submit.Replace("()", ""), "记账", d);
        }
        #endregion

        #region DOPOSZIP

        /// <summary>
        /// 生成下载资料包
        /// </summary>
        /// <param name="userid"></param>
        public static int DOPOSZIP(string userid)
        {
            // Static: uses its own OracleProvider and returns the cid read from DefPOSZIP_Create's
            // row.
            OracleProvider op = new OracleProvider();
            DataRow r = op.ExecuteDataRow("DefPOSZIP_Create", userid);
            // Errors from DefPOSZIP_Create or from reading cid fall outside the try and reach the
            // caller. Later errors are stored in filememo instead.
            int cid = Func.ConvertInt(r["cid"]);
            try
            {
                string FileVer = r["filever"].ToString();
                // The zip path comes from filename_path under RootDir plus \Server. The .sdf file
                // takes the same name, so x.zip becomes x.sdf.
                string FileName = Func.FixPath(Func.RootDir + @"\Server" + r["filename_path"].ToString());
                string SdfName = FileName.Replace(".zip", ".sdf");
                // Create makes the new SQL CE database file that every table below is copied into.
                SqlCeProvider sp = new SqlCeProvider(SdfName);
                sp.Create();
                // GetTempOff returns template ids that are pasted into the SYSTEMPLATE query's IN
                // clause. That query's :1=:1 keeps a :1 parameter so the loop can bind cid to
                // every query.
                string templateId = op.ExecuteScalar("GetTempOff", cid);
                string attrb = "null as ATTRIB";
                // When system variable 3913 is set, its text becomes the expression for DEFSKU's
                // ATTRIB column; otherwise ATTRIB is null.
                if (!string.IsNullOrEmpty(op.GetSysVar(3913, cid))) attrb = op.GetSysVar(3913, cid) + " as ATTRIB";
                // tables, TableName, cTables and pTables are parallel arrays. Entry i holds the
                // target table, its label, its CREATE statement and its source query, and the loop
                // length follows TableName.
                string[] tables = new string[] { "DEFSKU", "SYSPARM", "SYSTEMPLATE", "DEFSKUOUT", "DEFPOSONE", "DEFPOSONESTORE", "DEFPOSONESTYLE", "DEFPOSONESKU", "DEFPOSONEATTRIB" };
                string[] TableName = new string[] { "商品条码", "POS 参数", "小票模板", "外部条码", "单品补充策略", "参与店铺", "参与款号", "参与条码", "参与类型" };
                string[] cTables = new string[] {
                    "CREATE TABLE [DEFSKU] (SKU NVARCHAR(50) primary key, DPRICE numeric(14,2), STYLE NVARCHAR(50), SKUNAME NVARCHAR(100), ATTRIB NVARCHAR(100))",
                    "CREATE TABLE [SYSPARM] (PARMCODE NVARCHAR(50) primary key, PARMNAME NVARCHAR(50), PARMVALUE NVARCHAR(1000), PARMPREID INT, PROFILE BIT NOT NULL)",
                    "CREATE TABLE [SYSTEMPLATE] (PNAME NVARCHAR(50), PDIR int, PSIZE int, PWIDTH int, PHEIGHT int, PSQL ntext, PXML ntext)",
                    "CREATE TABLE [DEFSKUOUT] (SKUOUT NVARCHAR(50) primary key)",
                    "CREATE TABLE [DEFPOSONE] (ID int primary key, DISNAME NVARCHAR(50), ALLSTORE BIT,DATEBEG int, DATEEND int)",
                    "CREATE TABLE [DEFPOSONESTORE] (MASTERID int, STORE NVARCHAR(50))",
                    "CREATE TABLE [DEFPOSONESTYLE] (MASTERID int, STYLE NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))",
                    "CREATE TABLE [DEFPOSONESKU] (MASTERID int, SKU NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))",
                    "CREATE TABLE [DEFPOSONEATTRIB] (MASTERID int, ATTRIB NVARCHAR(50), DISTYPE int, EXECONTENT numeric(14,2))"
                };
                string[] pTables = new string[] {
                    "select sku, dprice, style, skuname, " + attrb + " from defskuviewoff where isdel=0 and cid=:1 order by sku",
                    "select PARMCODE, PARMNAME, PARMVALUE, PARMPREID, PROFILE from SYSPARM where ((parmcode like '39%' and parmcode not in (3930,3935,3961,3964,3969,3990,3992,3994)) or parmcode in (4051,4052,4053)) and isdel=0 and cid=:1 order by PARMCODE",
                    "select PNAME, PDIR, PSIZE, PWIDTH,PHEIGHT,PSQL,PXML from SYSTEMPLATE where :1=:1 and id in (" + templateId + ")",
                    "select skuout from defskuview where isdel=0 and cid=:1 and skuout is not null order by skuout",
                    "select id,disname,allstore,datebeg,dateend from DEFPOSONE where status=2 and cid=:1 and GetDay()<=dateend order by masterid",
                    "select b.masterid,c.store from DEFPOSONE a,DEFPOSONEstore b, defstore c where a.status=2 and a.cid=:1 and GetDay()<=a.dateend and a.id=b.masterid and b.storeid=c.id",
                    "select b.masterid,c.style,b.DISTYPE,b.EXECONTENT from DEFPOSONE a,DEFPOSONEstyle b, defstyle c where a.status=2 and a.cid=:1 and GetDay()<=a.dateend and a.id=b.masterid and b.styleid=c.id",
                    "select b.masterid,c.sku,b.DISTYPE,b.EXECONTENT from DEFPOSONE a,DEFPOSONEsku b, defsku c where a.status=2 and a.cid=:1 and GetDay()<=a.dateend and a.id=b.masterid and b.skuid=c.id",
                    "select b.masterid,c.attribname ATTRIB,b.DISTYPE,b.EXECONTENT from DEFPOSONE a,DEFPOSONEattrib b, defattrib c where a.status=2 and a.cid=:1 and GetDay()<=a.dateend and a.id=b.masterid and b.attribid=c.id"
                };
                string TableInfo = "";
                SqlCeBulkCopyOptions BulkCopyOptions = new SqlCeBulkCopyOptions();
                // One bulk copier is reused. For each entry it creates the target table, streams
                // the Oracle reader into it and counts the rows copied.
                using (ErikEJ.SqlCe.SqlCeBulkCopy bulkCopy = new ErikEJ.SqlCe.SqlCeBulkCopy(sp.ConnectionString, BulkCopyOptions))
                {
                    for (int i = 0; i < TableName.Length; i++)
                    {
                        sp.ExecuteScalar(cTables[i]);
                        string tn = tables[i];
                        System.Data.IDataReader rd = op.ExecuteReaderStr(pTables[i], cid);
                        bulkCopy.DestinationTableName = tn;
                        bulkCopy.WriteToServer(rd);
                        // The row count is read from the SQL CE table after the copy, so the
                        // report reflects what was stored, for example "打包 商品条码 1200 行".
                        int rc = Func.ConvertInt(sp.ExecuteScalar("select count(1) from " + tn));
                        TableInfo += string.Format("打包 {0} {1} 行\r\n", TableName[i], rc);
                    }
                }
                // DEFEMP is created empty with the composite key (STORE, EMP); no rows are copied
                // into it here.
                sp.ExecuteNonQuery("CREATE TABLE [DEFEMP] (STORE NVARCHAR(50) NOT NULL, EMP NVARCHAR(50) NOT NULL, EMPNAME NVARCHAR(50) NOT NULL, EMPAB NVARCHAR(10), FULLNAME NVARCHAR(100)); ALTER TABLE [DEFEMP] ADD PRIMARY KEY (STORE, EMP)");
                // The size memo records the .sdf size, then after CreateZip the size of the file
                // at FileName.
                string FileMemo = Func.FormatSize(Func.FileLength(SdfName));
                UIFunc.CreateZip(SdfName);
                FileMemo += " 压缩后 " + Func.FormatSize(Func.FileLength(FileName));
                // defposzip_done stores the per-table report and the size memo on the package row.
                op.ExecuteNonQuery("defposzip_done", r["ID"], TableInfo, FileMemo);
            }
            catch (Exception ex)
            {
                // On failure, the exception message replaces filememo on the same row, and cid is
                // still returned.
                op.ExecuteNonQueryStr("update defposzip set filememo=:1 where id=:2", ex.Message, r["ID"]);
            }
            return cid;
        }
        #endregion

        public JsonOut SMSTRIG(string jin)
        {
            JsonOut res = new JsonOut();
            try
            {
                // GetSmsTrig2 lists the trigger settings for T.ID, the UI's CID and InvokeC.ID.
                DataTable dt = Func.UI.DB.ExecuteDataTable("GetSmsTrig2", T.ID, Func.UI.CID, InvokeC.ID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each trigger names its own procedure in TrigProc, which is called with
                        // the document id and the trigger id. Its result is what gets posted to
                        // SmsSends.
                        string docMobile = Func.UI.DB.ExecuteScalar(dr["TrigProc"].ToString(), _ItemId, dr["ID"]);
                        // A result made only of commas, such as ",,", counts as empty and sends
                        // nothing.
                        if (!Func.IsNull(docMobile.TrimEnd(',')))
                        {
                            string ok = Func.UI.DB.PostHttp("SmsSends", docMobile).scale;
                            // A non-empty scale in the reply is treated as an error and stops the
                            // remaining triggers.
                            if (!Func.IsNull(ok)) Func.ThrowExp(ok);
                        }
                    }
                    // success is set only after every trigger row has been handled without an
                    // error.
                    res.success = true;
                }
                else ShowWarning("没有相关的单据触发消息设置，请先到消息平台中设置！");
            }
            catch (Exception ex)
            {
                ShowWarning("触发异常：" + ex.Message);
            }
            return res;
        }
        #region SYSTABLE_OPENMOD 打开连带模块
        /// <summary>
        /// 打开连带模块
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut SYSTABLE_OPENMOD(string jin)
        {
            JsonOut res = new JsonOut();
            // Each sysmodule whose contentid equals this item is opened in its own edit window, in
            // existing-record mode.
            DataSet ds = Func.UI.DB.ExecuteDataSetStr("select id from sysmodule where contentid=:1", _ItemId);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DataEdit de = new DataEdit();
                de.TableId = 532;
                de.ItemId = Func.ConvertInt(dr[0]);
                de.IsAdd = false;
                FormMain.Instance.OpenMdi(de);
            }
            return res;
        }
        #endregion

        #region  ECDAYLY_SUBMIT 每日销售确认

        public JsonOut ECDAYLY_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut res = new JsonOut();
            // With system flag 3730 set, the document's transaction ids are first posted to
            // ECAPI_SETTRAN, using system variable 3731 as the URL and 3732 as the token.
            if (GetSysFlg(3730)){
                string Transaction = "";
                foreach (DataRow dr in Func.UI.DB.ExecuteDataTable("ECDAYLY_GETIDS", _ItemId).Rows)
                {
                    // The ids are comma-joined, for example 11,12,13. With no rows, an empty
                    // string is still sent.
                    Transaction+=dr[0]+",";
                }
                Transaction = Transaction.TrimEnd(',');
                HttpProvider httpDB = new HttpProvider(){
                     POSTURL=GetSysVar(3731),TOKEN=GetSysVar(3732)
                };
                httpDB.ExecuteNonQuery("ECAPI_SETTRAN", Transaction);
            }
            // The local submit runs whether or not the flag is set. Because there is no try block,
            // an exception from the HTTP call skips it.
            _DB.ExecuteNonQuery("ECDAYLY_SUBMIT", _ItemId, null);
            // Only an edit form is refreshed, then the caller's callback runs if one was given.
            // success is never set.
            if (_UI is DataEdit) DoRefresh();
            if (Submited != null) Submited();
            return res;
        }
        #endregion
        #region BUSPAY_CHK 金额核實
        /// <summary>
        /// 批量核实
        /// </summary>
        /// <param name="jin"></param>
        /// <returns></returns>
        public JsonOut BUSPAY_CHK(string jin)
        {
            JsonOut res = new JsonOut();
            try
            {
                // SelectCheck gives the ticked rows, and GetFx gives the column names used to read
                // MasterId, PayTypeId and AMOUNT from each row.
                DataRow[] drs = SelectCheck();
                string f1 = GetFx("MasterId");
                string f2 = GetFx("PayTypeId");
                string f3 = GetFx("AMOUNT");
                int all = drs.Length;
                // Each row is checked with BUSPAY_CHK. A non-empty result throws with the master
                // id prefixed, which stops the loop at that row.
                _Wait.RunAync(delegate()
                {
                    foreach (DataRow r in drs)
                    {
                        _Wait.ShowMessage("正在核实：" + r[f1]);
                        string rs = _DB.ExecuteScalarStr("BUSPAY_CHK", r[f1], r[f2], r[f3], _ItemId);
                        if (!Func.IsNull(rs)) Func.ThrowExp(r[f1] + "：" + rs);
                    }
                    // The overall amount check BUSPAY_CHKMNY runs only after every row has passed.
                    string mr = _DB.ExecuteScalarStr("BUSPAY_CHKMNY", _ItemId);
                    if (!Func.IsNull(mr)) Func.ThrowExp(mr);
                }, delegate()
                {
                    // The list is refreshed by DoSearch once the background work ends.
                    DoSearch();
                });
                // success is set once RunAync returns.
                res.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return res;
        }
        #endregion
        public JsonOut DEFBOX_SCAN2(string jin)
        {
            // Forwards to DEFBOX_SCAN with the same argument and returns its result unchanged.
            return DEFBOX_SCAN(jin);
        }

    }
}
