/*
 * Drives the offline till end to end through its real windows and checks the local PosRetail
 * tables, the server's tables or the messages shown. Each test is a script of steps and waits
 * played inside a modal window's message loop. Every test starts from FreshLocalDatabases, which
 * deletes both local database files and writes the app settings an offline login needs. It then
 * logs in through LoginOffline and opens a new OffFormMain. Controls are reached by name through
 * Find, tool bar buttons are clicked by raising the strip's ItemClicked, and calls that open a
 * modal window are queued with BeginInvoke so the current step returns first. Dispose puts the
 * shared settings, user and UI hooks back after each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>
    /// Offline POS: the login's offline box leads to OffFormMain, whose OffPosMain sells
    /// from the local master data ..\Log\PosBase.sdf into ..\Log\PosRetail.sdf (SQL CE stand-in on SQLite)
    /// and uploads the paid sales to the application server.
    /// </summary>
    public class OfflineTests : IDisposable
    {
        /// <summary>
        /// Captured when the test instance is built, before any login replaces FormBase.User, so
        /// Dispose can put it back.
        /// </summary>
        private readonly User _user = FormBase.User;
        /// <summary>
        /// Saved for the same reason as _user: Dispose restores Func.UI after the test.
        /// </summary>
        private readonly UIBase _ui = Func.UI;
        /// <summary>
        /// Shop and till number written to the settings by FreshLocalDatabases; with Today they
        /// make the expected bill numbers, K + Today + S01 + 01 + 001 for the first paid bill.
        /// </summary>
        private const string Store = "S01", StoreNo = "01";
        /// <summary>
        /// The date in yyyyMMdd form, the form used in bill numbers and in busretail.billdate.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyyMMdd");

        /// <summary>
        /// The whole job as a cashier runs it: the shop's master data downloaded online (DoPosZip) and put
        /// where the till reads it, offline login through CheckLogin (DialogResult.Yes, then
        /// OffFormMain as Program.RunPC does), two scans, a remark holding a semicolon (saved with the paid
        /// bill), F7 quantity edit, a SKU added by search, cash payment with change, the receipt preview
        /// from the SYSTEMPLATE row, the day's takings in the status bar after a second sale, and a
        /// setting changed in OffUserSetup.
        /// </summary>
        [Fact]
        public void OfflineSaleFromScanToPaymentIsWrittenToPosRetail()
        {
            FreshLocalDatabases();
            List<string> online = new List<string>();
            // The downloaded package replaces the PosBase.sdf just deleted, so this sale uses the
            // server's SKUs, prices and parameters.
            File.Copy(DownloadPosBase(online), Path.Combine("..", "Log", "PosBase.sdf"));
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            Assert.True(FormBase.User.OffPos);
            OffFormMain main = NewOffFormMain();
            OffPosMain pos = null;
            // Values captured inside the script are kept in locals so the asserts after Run can
            // read them.
            string bill = null, bill2 = null, receiptBill = null;
            int receiptPages = 0, copies = 0, found = 0, scanWidth = 0;
            decimal due = 0;
            string foundSku = null;
            UiScript ui = new UiScript();
            // Steps that return a bool are waits and hold the script until true; steps that return
            // nothing run once. This first wait needs the window shown and a bill number assigned.
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() =>
              {
                  pos = OffPosMain.Instance;
                  bill = pos.MasterId;
                  // Two scans of one each: T100-01-M at 99 and J200-02-30 at 259, the prices the
                  // due total below is built from.
                  Scan(pos, "T100-01-M");
                  Scan(pos, "J200-02-30");
                  // The remark holds a semicolon and is asserted unchanged in busretail.remark
                  // after payment.
                  Find<TextBox>(pos, "txRemark").Text = "门店自提;周六";
              })
              .Then(() => Later(pos, () => Click(pos, "tool2", "btF7")))
              .Then(() => Open<OffPosEdit>() != null && Find<TextBox>(Open<OffPosEdit>(), "txQty").Text == "1")
              .Then(() =>
              {
                  // The edit window opens with quantity 1, and the due total shows the 3 typed
                  // here goes to J200-02-30, giving 3 x 259.
                  OffPosEdit edit = Open<OffPosEdit>();
                  Find<TextBox>(edit, "txQty").Text = "3";
                  Find<Button>(edit, "btOK").PerformClick();
              })
              .Then(() => Open<OffPosEdit>() == null)
              .Then(() => Later(pos, () => Click(pos, "toolAct", "btAddSkus")))
              .Then(() => Open<OffPosAddSku>() != null && Open<OffPosAddSku>().Visible)
              .Then(() =>
              {
                  OffPosAddSku add = Open<OffPosAddSku>();
                  // Searches by SKU name; the grid is filled by the btSearch click that follows.
                  Find<TextBox>(add, "txSkuName").Text = "大衣";
                  Click(add, "toolAct", "btSearch");
                  FlexCell.Grid g = Find<FlexCell.Grid>(add, "grid1");
                  // Rows counts the header row, so Rows - 1 is the number of SKUs found; one is
                  // expected.
                  found = g.Rows - 1;
                  foundSku = g.Cell(1, 2).Text;
                  // A 1 in column 1 ticks the found row, and btOK adds the ticked rows to the
                  // bill.
                  g.Cell(1, 1).Text = "1";
                  Click(add, "toolAct", "btOK");
              })
              .Then(() => Open<OffPosAddSku>() == null)
              .Then(() => Later(pos, () => Click(pos, "tool1", "btF5")))
              .Then(() => Open<OffPosPay>() != null && Open<OffPosPay>().Visible)
              .Then(() =>
              {
                  OffPosPay pay = Open<OffPosPay>();
                  NumericUpDown txPay = Find<NumericUpDown>(pay, "txPay");
                  // txPay opens holding the amount still due, read here as the due total before
                  // 2200 is typed over it.
                  due = txPay.Value;
                  txPay.Focus();
                  // 2200 against 2175 due leaves 25 in change, saved as a 找零 pay row of -25.
                  txPay.Value = 2200;
                  Key(pay, Keys.Return);
                  // OK is queued, not clicked here, because it ends the sale and opens the receipt
                  // preview modally.
                  Later(pay, () => Find<Button>(pay, "btOK").PerformClick());
              })
              .Then(() => Open<RdlcViewer>() != null && Open<RdlcViewer>().Visible)
              .Then(() =>
              {
                  RdlcViewer viewer = Open<RdlcViewer>();
                  // The report viewer is found by type because it sits somewhere inside the viewer
                  // window's controls.
                  Microsoft.Reporting.WinForms.ReportViewer rv = OfType<Microsoft.Reporting.WinForms.ReportViewer>(viewer);
                  // The head table behind the BUSRETAIL data source names the bill the receipt was
                  // made for.
                  DataTable head = (DataTable)rv.LocalReport.DataSources["BUSRETAIL"].Value;
                  receiptBill = (string)head.Rows[0]["MASTERID"];
                  // RefreshReport renders the report so GetTotalPages has pages to count.
                  rv.RefreshReport();
                  receiptPages = rv.GetTotalPages();
                  viewer.Close();
              })
              .Then(() => OffPosMain.Instance.MasterId != bill)
              .Then(() =>
              {
                  // The second sale of the session: a new pay window, paid in full.
                  bill2 = pos.MasterId;
                  // The scan box's width is read after the tool strip has been laid out for a
                  // second sale.
                  scanWidth = ((ToolStripTextBox)Find<ToolStrip>(pos, "toolAct").Items["txSku"]).TextBox.Width;
                  Scan(pos, "T100-01-M");
                  Later(pos, () => Click(pos, "tool1", "btF5"));
              })
              .Then(() => Open<OffPosPay>() != null && Open<OffPosPay>().Visible)
              .Then(() =>
              {
                  OffPosPay pay = Open<OffPosPay>();
                  // 99 pays the single T100-01-M exactly, so no change is due.
                  Pay(pay, 99);
                  Later(pay, () => Find<Button>(pay, "btOK").PerformClick());
              })
              .Then(() => Open<RdlcViewer>() != null && Open<RdlcViewer>().Visible)
              .Then(() => Open<RdlcViewer>().Close())
              .Then(() => OffPosMain.Instance.MasterId != bill2)
              .Then(() =>
              {
                  // 设置 → 用户设置: the till's own value for 3904 (copies) overrides PosBase's.
                  foreach (ToolStripItem it in ((ToolStripDropDownButton)Find<ToolStrip>(main, "toolStrip1").Items[2]).DropDownItems)
                      if ("用户设置".Equals(it.Tag)) it.PerformClick();
              })
              .Then(() => Open<OffUserSetup>() != null && Find<FlexCell.Grid>(Open<OffUserSetup>(), "grid").Rows > 1)
              .Then(() =>
              {
                  // Column 1 holds the parameter code; on the 3904 row column 4 gets 1 and column
                  // 3 gets 2, and btOK saves it.
                  OffUserSetup setup = Open<OffUserSetup>();
                  FlexCell.Grid g = Find<FlexCell.Grid>(setup, "grid");
                  for (int r = 1; r < g.Rows; r++)
                      if (g.Cell(r, 1).Text == "3904") { g.Cell(r, 4).Text = "1"; g.Cell(r, 3).Text = "2"; }
                  Click(setup, "toolParm", "btOK");
              })
              .Then(() => FormBase.GetAppSet("3904") == "2" && !Find<UserWait>(Open<OffUserSetup>(), "userWait1").Visible)
              .Then(() => { copies = pos.FM.GetSysInt(3904); main.Close(); });
            // Run shows the main window modally and plays the script inside its message loop.
            ui.Run(() => main.ShowDialog());

            // The unpacked file is handed to the system to open; with no opener here that ends in the code's warning.
            Assert.StartsWith("..\\Local\\PosBase.sdf", online[0]);
            // No message box was shown during either sale.
            Assert.Empty(ui.Messages);
            Assert.Equal(1, found);
            Assert.Equal("C300-03-M", foundSku);
            // Due: T100-01-M 99 + J200-02-30 3 x 259 + C300-03-M 1299.9 = 2175.9, rounded down to the yuan (3910=0).
            Assert.Equal(2175m, due);
            // First paid bill of the day for shop S01 and till 01, so the sequence is 001.
            Assert.Equal("K" + Today + Store + StoreNo + "001", bill);
            Assert.Equal(bill, receiptBill);
            Assert.True(receiptPages > 0);
            // The tests insert paid bills with status 2 and open ones with 1; isup stays false
            // until an upload.
            DataRow m = pos.SDF.ExecuteDataRow("select status, qty, famount, damount, submiter, isup, remark from busretail where masterid='{0}'", bill);
            Assert.Equal("2", m["status"].ToString());
            // qty 5 = 1 + 3 + 1, from the first scan, the F7 edit and the added SKU.
            Assert.Equal(5m, Convert.ToDecimal(m["qty"]));
            Assert.Equal(2175m, Convert.ToDecimal(m["famount"]));
            // damount keeps the unrounded 2175.9 while famount holds the 2175 charged.
            Assert.Equal(2175.9m, Convert.ToDecimal(m["damount"]));
            // submiter is the user 000 typed at the offline login.
            Assert.Equal("000", m["submiter"].ToString());
            Assert.False(Func.ConvertFlg(m["isup"]));
            Assert.Equal("门店自提;周六", m["remark"].ToString());
            // Ordered by amount, the change row of -25 comes before the 2200 cash row.
            DataTable pays = pos.SDF.ExecuteDataSet("select paytypename, amount from busretaildtpay where masterid='{0}' order by amount", bill).Tables[0];
            Assert.Equal(2, pays.Rows.Count);
            Assert.Equal("找零", pays.Rows[0][0]);
            // Change is stored as a negative pay row, so cash 2200 plus -25 equals the 2175
            // charged.
            Assert.Equal(-25m, Convert.ToDecimal(pays.Rows[0][1]));
            Assert.Equal("现金", pays.Rows[1][0]);
            Assert.Equal(2200m, Convert.ToDecimal(pays.Rows[1][1]));
            // The second bill of the session is one after 001.
            Assert.Equal("K" + Today + Store + StoreNo + "002", bill2);
            Assert.Equal(99m, Convert.ToDecimal(pos.SDF.ExecuteScalar("select famount from busretail where masterid='{0}' and status=2", bill2)));
            // 2175 + 99 = 2274, the day's takings, all paid in cash.
            Assert.Contains("今日收款：2274", main.StatusInfo);
            Assert.Contains("现金:2274", main.StatusInfo);
            Assert.Equal(2, copies);
            Assert.Equal(130, scanWidth);        // the scan box's designed width, which Mono's tool strip layout doesn't give by itself
        }

        /// <summary>
        /// The server's single-item price rule comes down with the master data: T100-01-L (99) is sold offline
        /// at the rule's price 79, and the line names the rule.
        /// </summary>
        [Fact]
        public void DownloadedPriceRulePricesItsSku()
        {
            FreshLocalDatabases();
            // The download's messages are not checked here, so a throwaway list takes them.
            File.Copy(DownloadPosBase(new List<string>()), Path.Combine("..", "Log", "PosBase.sdf"));
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            OffFormMain main = NewOffFormMain();
            DataTable line = null;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() => Scan(OffPosMain.Instance, "T100-01-L"))
              .Then(() => (line = OffPosMain.Instance.SDF.ExecuteDataSet("select dprice, fprice, onename from busretaildt where masterid='{0}'", OffPosMain.Instance.MasterId).Tables[0]).Rows.Count == 1)
              .Then(() => main.Close());
            ui.Run(() => main.ShowDialog());

            // dprice keeps the SKU's list price, fprice the rule's price, and onename the rule's
            // name.
            Assert.Equal(99m, Convert.ToDecimal(line.Rows[0]["dprice"]));
            Assert.Equal(79m, Convert.ToDecimal(line.Rows[0]["fprice"]));
            Assert.Equal("T恤L码特价", line.Rows[0]["onename"]);
        }

        /// <summary>
        /// F1 → 上传零售单 with the server's token set (the licence check refuses CheckLogin.Login, so the
        /// test signs in behind it): each unsent paid sale goes as impstr_busretail(CID, xml) and is
        /// stored by the server, then marked uploaded; a bill the server already has is refused with
        /// 单据已存在！ and still marked uploaded; with nothing left the code says so.
        /// </summary>
        [Fact]
        public void UploadSendsUnsentSalesToTheServer()
        {
            FreshLocalDatabases();
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            OffFormMain main = NewOffFormMain();
            OffPosMain pos = null;
            string bill = null;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() =>
              {
                  pos = OffPosMain.Instance;
                  // HHmmssfff after the date, shop and till gives a bill number the server has not
                  // seen before.
                  bill = "K" + Today + Store + StoreNo + DateTime.Now.ToString("HHmmssfff"); // new to the server on each run
                  // A paid sale as OffPosPay and the F5 close leave it: lines, cash with change, staff, unique code.
                  pos.SDF.ExecuteNonQuery("insert into busretail(masterid,store,billdate,vipno,emps,status,qty,damount,famount,submiter,submitdate) values('{0}','{1}','{2}','V01','E1',2,3,250,240,'000',getdate());"
                      + "insert into busretaildt(masterid,sku,skuname,style,attrib,dprice,fprice,qty,damount,famount,status) values('{0}','A001','衬衫','ST1','上装',100,90,2,200,180,1);"
                      + "insert into busretaildt(masterid,sku,skuname,style,attrib,dprice,fprice,qty,damount,famount,status) values('{0}','B002','长裤','ST2','下装',50,60,1,50,60,1);"
                      + "insert into busretaildtpay(masterid,paytypename,amount) values('{0}','现金',300);"
                      + "insert into busretaildtpay(masterid,paytypename,amount) values('{0}','找零',-60);"
                      + "insert into busretaildtemp(masterid,emp,discount) values('{0}','E1',100);"
                      + "insert into busretaildtms(masterid,sku,mastercode) values('{0}','A001','A00199')", bill, Store, Today);
                  // SignIn gives the upload a server session; OffPos is then set on the user
                  // again, as the offline login left it.
                  Backstage.SignIn();
                  FormBase.User.OffPos = true;
                  pos.FM.Parms.Clear();
                  // The upload first asks for confirmation. AnswerYes answers it and records the
                  // question, and UiScript records the result message, so two messages are waited
                  // for.
                  AnswerYes(ui, pos, () => Upload(pos));
              })
              .Then(() => ui.Messages.Count >= 2)
              .Then(() =>
              {
                  // Sent again (as if the mark were lost): the server refuses, the bill is marked all the same.
                  pos.SDF.ExecuteNonQuery("update busretail set isup=0 where masterid='{0}'", bill);
                  // The same bill goes again with isup reset to 0, so the server sees a bill it
                  // already holds.
                  AnswerYes(ui, pos, () => Upload(pos));
              })
              .Then(() => ui.Messages.Count >= 4)
              .Then(() => Upload(pos))
              .Then(() => ui.Messages.Count >= 5)
              .Then(() => main.Close());
            // After the refused resend, the third upload finds nothing unsent and only reports it,
            // with no question to answer. It is called plainly and adds the fifth message.
            ui.Run(() => main.ShowDialog());

            // Each upload with a question adds two messages, the question and the result; the last
            // adds one.
            Assert.Equal(new[] { "确认要上传 1 条零售单？", "上传零售单成功 1 条，失败 0 条", "确认要上传 1 条零售单？",
                "上传零售单成功 0 条，失败 1 条", "没有未上传的零售单！" }, ui.Messages.ToArray());
            // isup is set although the second send was refused.
            Assert.True(Func.ConvertFlg(pos.SDF.ExecuteScalar("select isup from busretail where masterid='{0}'", bill)));
            // ui2.DB reads the server's tables, where the uploaded bill was stored.
            FormBase ui2 = new FormBase();
            // The server header is found by the till's bill number; its id is the key the server's
            // detail tables use.
            DataRow m = ui2.DB.ExecuteDataRowStr("select id, cid, store, billdate, vipno, status, submiter, qty, damount, famount from busretail where masterid=:1", bill);
            Assert.Equal(1, Func.ConvertInt(m["cid"]));
            Assert.Equal(Store, m["store"].ToString());
            Assert.Equal("V01", m["vipno"].ToString());
            Assert.Equal("000", m["submiter"].ToString());
            // qty 3 = 2 + 1, damount 250 = 200 + 50 and famount 240 = 180 + 60, from the two
            // inserted lines.
            Assert.Equal(3m, Func.ConvertMoney(m["qty"]));
            Assert.Equal(250m, Func.ConvertMoney(m["damount"]));
            Assert.Equal(240m, Func.ConvertMoney(m["famount"]));
            // Server detail rows take masterid from the header's id, not from the till's bill
            // number.
            int id = Func.ConvertInt(m["id"]);
            DataTable dt = ui2.DB.ExecuteDataSetStr("select sku, qty, fprice, famount from busretaildt where masterid=:1 order by sku", id).Tables[0];
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("A001", dt.Rows[0]["sku"].ToString());
            Assert.Equal(180m, Func.ConvertMoney(dt.Rows[0]["famount"]));
            // Cash 300 and change -60 sum to 240, the paid famount, so the difference is 0.
            Assert.Equal(0m, Func.ConvertMoney(ui2.DB.ExecuteScalarStr("select sum(amount) - 240 from busretaildtpay where masterid=:1", id)));
            Assert.Equal("E1", ui2.DB.ExecuteScalarStr("select emp from busretaildtemp where masterid=:1", id));
            Assert.Equal("A00199", ui2.DB.ExecuteScalarStr("select mastercode from busretaildtms where masterid=:1", id));
        }

        /// <summary>
        /// The rules a sale rests on: the bill number (K + date + store + till number + 3 digits, one
        /// after the last paid bill), the DEFPOSONE* price rules (the lowest price of today's rules
        /// for this shop by style, SKU or attribute: percentage, special price, reduction), the barcode
        /// suffix cut (4051 characters cut from codes of at least 4052, 4053 trimmed in front, the
        /// scanned code kept as unique code), an unknown code's warning, and OffPosPay's limits on
        /// paying more than is due (3911) with the cash rounding of 3910.
        /// </summary>
        [Fact]
        public void SaleRulesNumberingPricesSuffixCutAndChange()
        {
            FreshLocalDatabases();
            // With 3902 at 0 no receipt window opens, so paying ends without a viewer to close.
            FormBase.SetAppSet("3902", "0"); // no receipt here
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            OffFormMain main = NewOffFormMain();
            OffPosMain pos = null;
            // d is the bill number prefix; the tests add the three-digit sequence.
            string d = "K" + Today + Store + StoreNo, billA = null, billB = null, back = null;
            string[] discounts = null;
            string yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyyMMdd");
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() =>
              {
                  pos = OffPosMain.Instance;
                  // SeedPosBase fills the master data after the window is up, with three SKUs and
                  // the parameters 3910=0 and 3911=1.
                  SeedPosBase(pos.SDB);
                  // 4051=2, 4052=6 and 4053=0 set up the suffix cut. 3911 is set to 0 so paying
                  // more than is due is refused.
                  pos.SDB.ExecuteNonQuery("insert into sysparm(parmcode,parmname,parmvalue,parmpreid,profile) values('4051','截取位数','2',0,0);"
                      + "insert into sysparm(parmcode,parmname,parmvalue,parmpreid,profile) values('4052','条码长度','6',0,0);"
                      + "insert into sysparm(parmcode,parmname,parmvalue,parmpreid,profile) values('4053','去掉前缀','0',0,0);"
                      + "update sysparm set parmvalue='0' where parmcode='3911'");
                  // A001 (style ST1, 上装, list 100) matches rule 1, 70% for S01, giving 70, and
                  // rule 2, a special price of 80. Rule 3 is for S02 only and rule 4 ended
                  // yesterday, so the lowest, 70 from 款式七折, applies. B002 (下装, 50) takes rule 5's
                  // reduction of 5, giving 45.
                  pos.SDB.ExecuteNonQuery("insert into defposone(id,disname,allstore,datebeg,dateend) values(1,'款式七折',0,{0},{1});"
                      + "insert into defposonestore(masterid,store) values(1,'S01');insert into defposonestyle(masterid,style,distype,execontent) values(1,'ST1',1,70);"
                      + "insert into defposone(id,disname,allstore,datebeg,dateend) values(2,'单品特价',1,{0},{1});"
                      + "insert into defposonesku(masterid,sku,distype,execontent) values(2,'A001',2,80);"
                      + "insert into defposone(id,disname,allstore,datebeg,dateend) values(3,'他店直降',0,{0},{1});"
                      + "insert into defposonestore(masterid,store) values(3,'S02');insert into defposoneattrib(masterid,attrib,distype,execontent) values(3,'上装',3,50);"
                      + "insert into defposone(id,disname,allstore,datebeg,dateend) values(4,'已过期',1,{2},{3});"
                      + "insert into defposonesku(masterid,sku,distype,execontent) values(4,'A001',2,10);"
                      + "insert into defposone(id,disname,allstore,datebeg,dateend) values(5,'下装直降',1,{0},{1});"
                      + "insert into defposoneattrib(masterid,attrib,distype,execontent) values(5,'下装',3,5)",
                      Today, tomorrow, DateTime.Today.AddDays(-10).ToString("yyyyMMdd"), yesterday);
                  // A paid bill 007 and an open one 009 from before: only paid bills count.
                  pos.SDF.ExecuteNonQuery("insert into busretail(masterid,store,billdate,status) values('{0}007','{1}','{2}',2);"
                      + "insert into busretail(masterid,store,billdate,status) values('{0}009','{1}','{2}',1)", d, Store, Today);
                  // Parms is cleared after the sysparm writes, so the values the sale reads come
                  // from the rows just inserted.
                  pos.FM.Parms.Clear();
                  // After F2 the bill number is 008, one after the paid 007; the open 009 is not
                  // counted.
                  Click(pos, "tool1", "btF2");
                  billA = pos.MasterId;
                  Scan(pos, "A001");
                  Scan(pos, "B002");
                  // 00C00399 has 8 characters, at least the 6 of 4052, so 2 come off the end,
                  // giving 00C003. The front trim then brings it to C003, and the scanned code is
                  // kept as the line's unique code.
                  Scan(pos, "00C00399");
                  // C003 is shorter than 6 and is used as it stands, with no unique code row.
                  Scan(pos, "C003");
                  // ZZ999 matches no SKU and raises the warning awaited next.
                  Scan(pos, "ZZ999");
                  FlexCell.Grid g = Find<FlexCell.Grid>(pos, "grid1");
                  // Column 6 holds the discount shown on the first two lines, checked as 0.7 and
                  // 0.9.
                  discounts = new[] { g.Cell(1, 6).Text, g.Cell(2, 6).Text };
              })
              .Then(() => ui.Messages.Count >= 1)
              .Then(() => Later(pos, () => Click(pos, "tool1", "btF5")))
              .Then(() => Open<OffPosPay>() != null && Open<OffPosPay>().Visible)
              .Then(() =>
              {
                  // 135 is more than the 134 due, and 3911=0 forbids paying over, so the first
                  // refusal comes.
                  Pay(Open<OffPosPay>(), 135);
              })
              .Then(() => ui.Messages.Count >= 2)
              .Then(() =>
              {
                  // The app setting 3911=1 allows change. RemoveVar drops the 3911 that FM holds,
                  // so the new value is read on the next payment.
                  FormBase.SetAppSet("3911", "1");
                  pos.FM.RemoveVar(3911);
                  // 234 - 134 = 100 in change, refused because change must stay under 100.
                  Pay(Open<OffPosPay>(), 234);
              })
              .Then(() => ui.Messages.Count >= 3)
              .Then(() =>
              {
                  OffPosPay pay = Open<OffPosPay>();
                  // 233.99 - 134 = 99.99 is accepted, shown in txPayback and saved as a 找零 row of
                  // -99.99.
                  Pay(pay, 233.99m);
                  back = Find<Label>(pay, "txPayback").Text;
                  Later(pay, () => Find<Button>(pay, "btOK").PerformClick());
              })
              .Then(() => Open<OffPosPay>() == null && pos.MasterId != billA)
              .Then(() => { billB = pos.MasterId; main.Close(); });
            ui.Run(() => main.ShowDialog());

            Assert.Equal(new[] { "ZZ999 条码不存在或已作废！", "付款金额不能超过未付金额！", "找零金额不能超过 100 元！" }, ui.Messages.ToArray());
            Assert.Equal(d + "008", billA);
            // After 008 is paid the next number is 009, though an open bill 009 was inserted
            // before.
            Assert.Equal(d + "009", billB);
            DataTable dt = pos.SDF.ExecuteDataSet("select sku, dprice, fprice, oneid, onename from busretaildt where masterid='{0}' order by id", billA).Tables[0];
            Assert.Equal(4, dt.Rows.Count);
            Assert.Equal("A001", dt.Rows[0]["sku"]);
            Assert.Equal(70m, Func.ConvertMoney(dt.Rows[0]["fprice"]));
            Assert.Equal("款式七折", dt.Rows[0]["onename"]);
            Assert.Equal(45m, Func.ConvertMoney(dt.Rows[1]["fprice"]));
            // 折扣(%) is fprice/dprice: 70/100 and 45/50 divide as decimals.
            Assert.Equal(new[] { 0.7m, 0.9m }, Array.ConvertAll(discounts, Func.ConvertMoney));
            Assert.Equal("下装直降", dt.Rows[1]["onename"]);
            Assert.Equal("C003", dt.Rows[2]["sku"]);
            Assert.Equal("C003", dt.Rows[3]["sku"]);
            Assert.Equal("00C00399", pos.SDF.ExecuteScalar("select mastercode from busretaildtms where masterid='{0}' and sku='C003'", billA));
            // Only the cut code 00C00399 left a unique code row; the plain C003 scan added none.
            Assert.Equal(1, Func.ConvertInt(pos.SDF.ExecuteScalar("select count(1) from busretaildtms where masterid='{0}'", billA)));
            // 70 + 45 + 9.9 + 9.9 = 134.8 is rounded down to 134 (3910=0); the 0.8 comes off one line.
            Assert.Equal(134m, Func.ConvertMoney(pos.SDF.ExecuteScalar("select famount from busretail where masterid='{0}'", billA)));
            // The line famounts also sum to 134, so the rounding is taken off the lines as well as
            // the head.
            Assert.Equal(134m, Func.ConvertMoney(pos.SDF.ExecuteScalar("select sum(famount) from busretaildt where masterid='{0}'", billA)));
            Assert.Equal(-99.99m, Func.ConvertMoney(pos.SDF.ExecuteScalar("select amount from busretaildtpay where masterid='{0}' and paytypename='找零'", billA)));
            Assert.Contains("99.99", back);
        }

        /// <summary>
        /// 添加 → 查询 with no filter lists the shop's three SKUs; 全选 then 确定 adds all three to the bill,
        /// the last row's with the others.
        /// </summary>
        [Fact]
        public void AddSkusSelectAllAddsEveryFoundSku()
        {
            FreshLocalDatabases();
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            OffFormMain main = NewOffFormMain();
            OffPosMain pos = null;
            int found = 0;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() =>
              {
                  pos = OffPosMain.Instance;
                  // The three seeded SKUs are all the search can find.
                  SeedPosBase(pos.SDB);
                  Later(pos, () => Click(pos, "toolAct", "btAddSkus"));
              })
              .Then(() => Open<OffPosAddSku>() != null && Open<OffPosAddSku>().Visible)
              .Then(() =>
              {
                  OffPosAddSku add = Open<OffPosAddSku>();
                  Click(add, "toolAct", "btSearch");
                  // Rows - 1 leaves out the header row: three SKUs with no filter.
                  found = Find<FlexCell.Grid>(add, "grid1").Rows - 1;
                  // btSelAll ticks every found row, so btOK adds all three, the last row included.
                  Click(add, "toolAct", "btSelAll");
                  Click(add, "toolAct", "btOK");
              })
              .Then(() => Open<OffPosAddSku>() == null)
              .Then(() => main.Close());
            ui.Run(() => main.ShowDialog());

            Assert.Empty(ui.Messages);
            Assert.Equal(3, found);
            DataTable dt = pos.SDF.ExecuteDataSet("select sku from busretaildt where masterid='{0}' order by sku", pos.MasterId).Tables[0];
            // Sorted by SKU, the bill's lines are exactly the three seeded SKUs.
            Assert.Equal(new[] { "A001", "B002", "C003" }, new List<DataRow>(dt.Select()).ConvertAll(r => r["sku"].ToString()).ToArray());
        }

        /// <summary>F11 修改日期 opens on the bill's date; 确定 saves the typed date to the bill.</summary>
        [Fact]
        public void F11ShowsAndChangesTheBillDate()
        {
            FreshLocalDatabases();
            Assert.Equal(DialogResult.Yes, LoginOffline("123456").DialogResult);
            OffFormMain main = NewOffFormMain();
            OffPosMain pos = null;
            string shown = null, yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && OffPosMain.Instance.MasterId != "")
              .Then(() => { pos = OffPosMain.Instance; Later(pos, () => Click(pos, "tool2", "btF11")); })
              .Then(() => Open<PosDate>() != null && Open<PosDate>().Visible)
              .Then(() =>
              {
                  PosDate date = Open<PosDate>();
                  TextBox tx = Find<TextBox>(date, "txDate");
                  // The date box opens on the bill's date, asserted to be today.
                  shown = tx.Text;
                  tx.Text = yesterday;
                  Find<ToolStrip>(date, "toolAct").Items["btOK"].PerformClick();
              })
              .Then(() => Open<PosDate>() == null || !Open<PosDate>().Visible)
              .Then(() => main.Close());
            ui.Run(() => main.ShowDialog());

            Assert.Empty(ui.Messages);
            Assert.Equal(Today, shown);
            // The new date is held by the window's BillDate and saved to the bill's busretail row.
            Assert.Equal(yesterday, pos.BillDate);
            Assert.Equal(yesterday, pos.SDF.ExecuteScalar("select billdate from busretail where masterid='{0}'", pos.MasterId));
        }

        /// <summary>The offline box refuses a wrong password, another user than the till's and a till with no shop.</summary>
        [Fact]
        public void OfflineLoginRefusesWrongPasswordOtherUserAndUnregisteredTill()
        {
            FreshLocalDatabases();
            // The stored Pass is the encrypted 123456, so 654321 is refused.
            Assert.NotEqual(DialogResult.Yes, LoginOffline("654321").DialogResult);
            Assert.Equal(new[] { "密码不匹配！" }, LastMessages.ToArray());
            // The setting User names account 001 while the login types 000.
            FormBase.SetAppSet("User", "001");
            Assert.NotEqual(DialogResult.Yes, LoginOffline("123456").DialogResult);
            Assert.Equal(new[] { "请使用 001 账号登陆！" }, LastMessages.ToArray());
            FormBase.SetAppSet("User", "000");
            // With User back to 000, an empty Store leaves the till with no shop.
            FormBase.SetAppSet("Store", "");
            Assert.NotEqual(DialogResult.Yes, LoginOffline("123456").DialogResult);
            Assert.Equal(new[] { "没有注册店铺！" }, LastMessages.ToArray());
        }

        /// <summary>Puts back what the offline login changed, so other tests start online.</summary>
        public void Dispose()
        {
            // These flags go back to 0 so the next test's login is online.
            foreach (string k in new[] { "CanOffPos", "FlagOff", "Flag" }) FormBase.SetAppSet(k, "0");
            foreach (string k in new[] { "Url", "Company", "User", "Pass", "Store", "StoreNo", "StoreName" }) FormBase.SetAppSet(k, "");
            foreach (string k in Overrides) FormBase.SetAppSet(k, "");
            FormBase.User = _user;
            Func.UI = _ui;
            // FM.OnRefresh runs after the settings are restored, so the restored values apply to
            // the next test.
            new FormBase().FM.OnRefresh();
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>
        /// The till's master data as a user gets it online: module 2290 离线资料, 其他 - 打包下载资料 (the
        /// server packs it, DoPosZip), then the new package's file cell, which downloads and unpacks it.
        /// </summary>
        private static string DownloadPosBase(List<string> messages)
        {
            // Deleted first, so the File.Exists wait below finds the newly unpacked copy.
            string local = Path.Combine("..", "Local", "PosBase.sdf");
            File.Delete(local);
            // Packing the master data is an online job, so this runs under a server session in
            // FormMain.
            Backstage.SignIn();
            FormMain main = FormMain.Instance;
            DataList list = null;
            FlexCell.Grid g = null;
            UiScript ui = new UiScript();
            // Module 2290 is opened from the main window, then the script waits until its list and
            // toolbar are built and the busy indicator is hidden.
            ui.Then(() => main.Visible).Then(() => main.OpenModule(2290))
              .Then(() => (list = Open<DataList>()) != null && list.B != null && list.B.T != null && !Find<UserWait>(list, "userWait1").Visible)
              .Then(() =>
              {
                  // 打包下载资料 is found by its text among btOthers' drop-down items.
                  foreach (ToolStripItem it in ((ToolStripDropDownItem)Gui.Tool(list, "btOthers")).DropDownItems)
                      if (it.Text == "打包下载资料") it.PerformClick();
              })
              .Then(() => (g = Find<FlexCell.Grid>(list, "grid1")).Rows > 2 && !Find<UserWait>(list, "userWait1").Visible)
              .Then(() =>
              {
                  // The 资料包 column is found by its header text in row 0.
                  int col = 1;
                  while (g.Cell(0, col).Text != "资料包") col++;
                  g.Cell(1, col).SetFocus();
                  // The cell button's click is raised by building the event args through their
                  // non-public constructor for row 1 and that column, then invoking the grid's
                  // private ButtonClick delegate.
                  object e = Activator.CreateInstance(typeof(FlexCell.Grid.ButtonClickEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 1, col }, null);
                  ((Delegate)typeof(FlexCell.Grid).GetField("ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g)).DynamicInvoke(g, e);
              })
              .Then(() => File.Exists(local) && Open<TransBox>() == null)
              .Then(() => main.Close());
            // Run is given 30000 as its second argument for this packing and download.
            ui.Run(() => main.ShowDialog(), 30000);
            // Messages shown during the download go back to the caller; the first test checks the
            // open warning among them.
            messages.AddRange(ui.Messages);
            return local;
        }

        /// <summary>Types an amount and presses Enter in OffPosPay.</summary>
        private static void Pay(OffPosPay pay, decimal amount)
        {
            // txPay is focused before the value is set, then Enter goes through the form's own key
            // handling.
            NumericUpDown txPay = Find<NumericUpDown>(pay, "txPay");
            txPay.Focus();
            txPay.Value = amount;
            Key(pay, Keys.Return);
        }

        private static void Upload(OffPosMain pos)
        {
            // F1 is a drop-down button; its btUpload item starts the upload.
            ToolStripDropDownButton f1 = (ToolStripDropDownButton)Find<ToolStrip>(pos, "tool1").Items["btF1"];
            f1.DropDownItems["btUpload"].PerformClick();
        }

        /// <summary>
        /// The message box's form type and its private text field, found by name in the Windows
        /// Forms assembly, let AnswerYes read the question text.
        /// </summary>
        private static readonly FieldInfo MsgText = typeof(Form).Assembly
            .GetType("System.Windows.Forms.MessageBox+MessageBoxForm")
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Runs open, which asks a question, and answers 是 in the loop of the question box itself
        /// (UiScript's own tick closes boxes, which answers 否).
        /// </summary>
        private static void AnswerYes(UiScript ui, Control c, Action open)
        {
            // tries caps the retries at 100 queued passes.
            int tries = 0;
            Action answer = null;
            // Each pass looks for a visible message box with a selectable Yes or 是 button. If none
            // is shown yet, the pass queues itself again.
            answer = delegate
            {
                // OpenForms is copied first because clicking the button closes the box and changes
                // the collection.
                foreach (Form f in new List<Form>(EnumForms()))
                    if (f.GetType() == MsgText.DeclaringType && f.Visible)
                        foreach (Control b in f.Controls)
                            if (b is Button && (b.Text == "Yes" || b.Text == "是") && b.CanSelect)
                            {
                                // The question is recorded before the click closes the box.
                                ui.Messages.Add((string)MsgText.GetValue(f));
                                ((Button)b).PerformClick();
                                return;
                            }
                if (++tries < 100) c.BeginInvoke(answer);
            };
            // open is queued before answer, so the question box is shown first. answer then runs
            // from the box's own message loop.
            c.BeginInvoke(open);
            c.BeginInvoke(answer);
        }

        private static IEnumerable<Form> EnumForms()
        {
            // Application.OpenForms is a non-generic collection; this yields it as forms so it can
            // be copied into a List<Form>.
            foreach (Form f in Application.OpenForms) yield return f;
        }

        /// <summary>
        /// Setting keys cleared before and after each test, so a value one test sets does not carry
        /// into the next.
        /// </summary>
        private static readonly string[] Overrides = { "3900", "3901", "3902", "3904", "3910", "3911", "4051", "4052", "4053" };

        private static void FreshLocalDatabases()
        {
            // Both local files are deleted, so each test starts with no local bills and no master
            // data.
            foreach (string f in new[] { "PosBase.sdf", "PosRetail.sdf" })
                File.Delete(Path.Combine("..", "Log", f));
            FormBase.SetAppSet("CanOffPos", "1");
            FormBase.SetAppSet("FlagOff", "1");
            FormBase.SetAppSet("Flag", "0");
            FormBase.SetAppSet("Url", Backstage.Url);
            FormBase.SetAppSet("Company", "000001");
            FormBase.SetAppSet("Store", Store);
            FormBase.SetAppSet("StoreNo", StoreNo);
            FormBase.SetAppSet("StoreName", "一号店");
            FormBase.SetAppSet("User", "000");
            // Pass holds the encrypted 123456, the password LoginOffline must match.
            FormBase.SetAppSet("Pass", Func.Encrypt("123456"));
            foreach (string k in Overrides) FormBase.SetAppSet(k, "");
        }

        /// <summary>Shop master data: three SKUs and the till's parameters.</summary>
        private static void SeedPosBase(SqlCeProvider sdb)
        {
            // List prices: A001 100, B002 50, C003 9.9. Style and attribute are what the DEFPOSONE
            // rules match on.
            sdb.ExecuteNonQuery("insert into defsku(sku,dprice,style,skuname,attrib) values('A001',100,'ST1','衬衫','上装');"
                + "insert into defsku(sku,dprice,style,skuname,attrib) values('B002',50,'ST2','长裤','下装');"
                + "insert into defsku(sku,dprice,style,skuname,attrib) values('C003',9.9,'ST3','棉袜','配件')");
            // 3910=0 rounds the due down to the yuan; 3911=1 allows change.
            sdb.ExecuteNonQuery("insert into sysparm(parmcode,parmname,parmvalue,parmpreid,profile) values('3910','抹零','0',7,1);"
                + "insert into sysparm(parmcode,parmname,parmvalue,parmpreid,profile) values('3911','允许找零','1',1,1)");
        }

        /// <summary>The login window as Program.RunPC opens it, with the offline box ticked.</summary>
        private static CheckLogin LoginOffline(string password)
        {
            CheckLogin login = new CheckLogin();
            login.Tag = new string[0];
            UiScript ui = new UiScript();
            ui.Then(() => login.Visible)
              .Then(() =>
              {
                  Find<TextBox>(login, "txUser").Text = "000";
                  Find<TextBox>(login, "txPass").Text = password;
                  // The script then waits until the window hides on success or a message appears
                  // on refusal; a window still open is closed so Run returns.
                  Find<Button>(login, "btLogin").PerformClick();
              })
              .Then(() => !login.Visible || ui.Messages.Count > 0)
              .Then(() => { if (login.Visible) login.Close(); });
            // login.Open shows the window, and Run plays the script in its loop.
            ui.Run(() => login.Open());
            // Kept in a static field so the refusal test can read the messages after the call
            // returns.
            LastMessages = ui.Messages;
            return login;
        }

        private static List<string> LastMessages;

        /// <summary>OffFormMain.Instance keeps its first window; each test starts with a new one.</summary>
        private static OffFormMain NewOffFormMain()
        {
            // Clearing the private static instance makes Instance build a new window.
            typeof(OffFormMain).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            new FormBase().FM.OnRefresh();
            return OffFormMain.Instance;
        }

        private static void Scan(OffPosMain pos, string code)
        {
            // Typing into txSku and clicking btAddSku is how a scan reaches the bill.
            Find<ToolStrip>(pos, "toolAct").Items["txSku"].Text = code;
            Click(pos, "toolAct", "btAddSku");
        }

        /// <summary>Runs a click that opens a modal window after the current step has returned.</summary>
        private static void Later(Control c, Action a)
        {
            // Queued on the control's thread, so the action runs after the current step returns
            // instead of blocking it inside a modal loop.
            c.BeginInvoke(a);
        }

        private static void Click(Control form, string bar, string item)
        {
            // A click on a tool bar button raises the bar's ItemClicked (Mono's PerformClick raises only Click).
            ToolStrip strip = Find<ToolStrip>(form, bar);
            // OnItemClicked is protected, so it is called through reflection with the item looked
            // up by name.
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(strip, new object[] { new ToolStripItemClickedEventArgs(strip.Items[item]) });
        }

        /// <summary>A key press as the form sees it first (KeyPreview).</summary>
        private static void Key(Form form, Keys key)
        {
            // OnKeyDown is protected, so it is reached by reflection on the form itself.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { new KeyEventArgs(key) });
        }

        private static T Open<T>() where T : Form
        {
            // Returns the first open form of type T, or null when none is open; the waits use null
            // to mean closed.
            foreach (Form f in Application.OpenForms) if (f is T) return (T)f;
            return null;
        }

        private static T OfType<T>(Control root) where T : Control
        {
            // Depth-first: each child is checked, then its own children, and the first match is
            // returned.
            foreach (Control c in root.Controls)
            {
                T t = c as T ?? OfType<T>(c);
                if (t != null) return t;
            }
            return null;
        }

        private static T Find<T>(Control root, string name) where T : Control
        {
            // Finding by name is left to UiScript.Find.
            return UiScript.Find<T>(root, name);
        }
    }
}
