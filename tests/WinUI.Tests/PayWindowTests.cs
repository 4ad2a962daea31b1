using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// The payment windows of the till (PosPay) and of 收款单 (sql/A8_paywin.sql): the pay types of store S02's till
    /// open the first commit's windows; the gateways answer unpaid until the test itself marks a payment paid.
    /// </summary>
    public class PayWindowTests
    {
        static FormBase Ui { get { return (FormBase)Func.UI; } }
        static string Scalar(string sql, params object[] args) { return Ui.DB.ExecuteScalarStr(sql, args); }

        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        static T Child<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && c.Visible) return (T)c;
                T x = Child<T>(c);
                if (x != null) return x;
            }
            return null;
        }

        static Form Modal(Type t)
        {
            foreach (Form f in Application.OpenForms) if (f.GetType() == t && f.Visible) return f;
            return null;
        }

        /// <summary>Store S02's till (its pay types include the payment windows), on a new bill.</summary>
        static void Till()
        {
            Backstage.SignIn();
            FormBase.SetAppSet("Store", "S02");
            FormBase.SetAppSet("StoreNo", "B");
            FormBase.SetAppSet("StoreName", "淮海路店");
            Ui.DB.ExecuteNonQueryStr("update tmpretail set status=1 where status=0");
        }

        /// <summary>The 通联 certificate of store S02, uploaded through the client's file service as a user does.</summary>
        static void UploadVspCert()
        {
            Type mtom = typeof(FormMain).Assembly.GetType("Normetro.Frame.WinUI.MTOMRef");
            object svc = Activator.CreateInstance(mtom);
            long size = 0;
            try { size = (long)mtom.GetMethod("GetFileSize").Invoke(svc, new object[] { "\\000001\\cert\\vsp_S02.pem" }); } catch (TargetInvocationException) { }
            if (size <= 0)
                mtom.GetMethod("AppendChunk").Invoke(svc, new object[] { "\\000001\\cert\\vsp_S02.pem",
                    System.Text.Encoding.ASCII.GetBytes("-----BEGIN PRIVATE KEY-----\nMIIB\n-----END PRIVATE KEY-----\n"), 0L });
        }

        static void RunMain(UiScript ui, int ms = 60000)
        {
            Timer dog = new Timer { Interval = ms };
            dog.Tick += delegate
            {
                dog.Stop();
                foreach (Form f in new List<Form>(Open())) if (!(f is FormMain)) f.Close();
                FormMain.Instance.Close();
            };
            dog.Start();
            try { ui.Run(() => FormMain.Instance.ShowDialog(), ms + 10000); }
            finally { dog.Dispose(); foreach (string m in ui.Messages) Console.WriteLine("MSG " + m); }
        }

        static IEnumerable<Form> Open() { foreach (Form f in Application.OpenForms) yield return f; }

        /// <summary>Opens the till from FormMain, scans J200 (259) and opens the payment window (F5).</summary>
        static UiScript PayWindow(PosMain[] pm, PosPay[] pay)
        {
            Till();
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible)
              .Then(() => FormMain.Instance.OpenModule(728))
              .Then(() => (pm[0] = PosMain.Instance) != null && pm[0].B2 != null && pm[0].B2.DataTable != null)
              .Then(() => pm[0].Activate())
              .Then(() => PosTests.Scan(pm[0], "J200-02-30"))
              .Then(() => pm[0].B2.DataTable.Rows.Count == 1)
              .Then(() => pm[0].ItemClicked("F5"))
              .Then(() => (pay[0] = Child<PosPay>(pm[0])) != null && pay[0].ArPayType.Count > 6);
            return ui;
        }

        /// <summary>Picks the pay type whose window is cls and pays amt with it; added[0] gets what AddPay returned.</summary>
        static void PayBy(UiScript ui, PosPay[] pay, string cls, decimal amt, bool[] added, Form[] win)
        {
            ui.Then(() =>
              {
                  ComboBox cb = UiScript.Find<ComboBox>(pay[0], "cbPayType");
                  for (int i = 0; i < pay[0].ArPayType.Count; i++)
                      if (Func.ConvertStr(pay[0].ArPayType[i].Third).Split(':')[0] == cls) cb.SelectedIndex = i;
                  added[0] = true;
                  pay[0].BeginInvoke(new Action(() => added[0] = (bool)Call(pay[0], "AddPay", amt)));
              })
              .Then(() => (win[0] = Modal(typeof(PosPay).Assembly.GetType("Normetro.Frame.WinUI." + cls))) != null);
        }

        /// <summary>
        /// From the till of S02: each gateway window (银联商务 POS 通, 收钱吧, 农信, 工行, 通联, 通联分账) opens on the
        /// bill's number and amount and, cancelled, adds no payment. 收钱吧: the code is sent, the gateway keeps it
        /// waiting unpaid (the window polls and shows its answer, nothing is counted); once the test marks the bill paid
        /// the next query closes the window and its amount is counted, and the bill is saved with that payment under the
        /// bill's number.
        /// </summary>
        [Fact]
        public void TillOpensEachPaymentWindowAndCountsOnlyWhatItReportsPaid()
        {
            PosMain[] pm = new PosMain[1];
            PosPay[] pay = new PosPay[1];
            UiScript ui = PayWindow(pm, pay);
            UploadVspCert();
            bool[] added = new bool[1];
            Form[] win = new Form[1];
            List<string> docs = new List<string>();
            List<bool> taken = new List<bool>();
            int bill = 0;
            string unpaid = null;
            decimal before = -1;
            foreach (string cls in new[] { "PosUmsPay", "PosSqbPay", "PosNXPay", "PosGHPay", "PosVspPay", "PosVsp2Pay" })
            {
                PayBy(ui, pay, cls, 259m, added, win);
                ui.Then(() => { docs.Add(UiScript.Find<Label>(win[0], "lbDoc").Text + " " + UiScript.Find<Label>(win[0], "lbAmt").Text); })
                  .Then(() => Call(win[0], "btCancel_Click", null, EventArgs.Empty))
                  .Then(() => Modal(win[0].GetType()) == null && !added[0])
                  .Then(() => taken.Add(pay[0].ArPayed.Count > 0));
            }
            PayBy(ui, pay, "PosSqbPay", 259m, added, win);
            ui.Then(() =>
              {
                  bill = pm[0].ItemId;
                  UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789";
                  Call(win[0], "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => (unpaid = UiScript.Find<Label>(win[0], "lbPompt").Text).Contains("未支付"))
              .Then(() =>
              {
                  before = pay[0].ArPayed.Count;
                  Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '收钱吧扫码', :2)", Func.ConvertStr(pm[0].MasterId), 259m);
              })
              .Then(() => Modal(typeof(PosSqbPay)) == null && added[0])
              .Then(() => UiScript.Find<Button>(pay[0], "btOK").PerformClick())
              .Then(() => pm[0].ItemId != bill)
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            string master = Scalar("select masterid from tmpretail where id=:1", bill);
            Assert.Equal(6, docs.Count);
            foreach (string d in docs) Assert.Equal("单据编号：" + master + " 金额：" + Func.ToRMB(259m), d);
            Assert.DoesNotContain(true, taken);
            Assert.Equal("订单 " + master + " 未支付，等待顾客付款", unpaid);
            Assert.Equal(0m, before);
            Assert.Equal("2", Scalar("select status from tmpretail where id=:1", bill));
            DataRow p = Ui.DB.ExecuteDataRowStr("select paytypeid, amount, docno from tmpretailpay where masterid=:1", bill);
            Assert.Equal(3102, Func.ConvertInt(p["PAYTYPEID"]));
            Assert.Equal(259m, Func.ConvertMoney(p["AMOUNT"]));
            Assert.Equal(master, p["DOCNO"]);
        }

        /// <summary>
        /// From the till of S02, 收钱吧 with the customer's code sent and the gateway still answering unpaid: 二次确认
        /// (its question answered yes) asks the gateway again and, the bill still unpaid, leaves the window open and
        /// polling; once the test marks the bill paid, the window's next query closes it and its amount is counted.
        /// </summary>
        [Fact]
        public void TillSecondCheckWhileUnpaidKeepsThePaymentWindowWaiting()
        {
            PosMain[] pm = new PosMain[1];
            PosPay[] pay = new PosPay[1];
            UiScript ui = PayWindow(pm, pay);
            bool[] added = new bool[1];
            Form[] win = new Form[1];
            List<string> asked = new List<string>(), shown = new List<string>();
            string master = null, answer = null, after = null;
            PayBy(ui, pay, "PosSqbPay", 259m, added, win);
            ui.Then(() =>
              {
                  master = Func.ConvertStr(pm[0].MasterId);
                  UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789";
                  Call(win[0], "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => UiScript.Find<Label>(win[0], "lbPompt").Text.Contains("未支付"))
              .Then(() =>
              {
                  AnswerYes(asked, "如移动已支付", 5);
                  UiScript.Find<Button>(win[0], "btCheck").PerformClick();
                  answer = UiScript.Find<Label>(win[0], "lbPompt").Text;
              })
              // Open, the window counts its wait for the next query; closed, it is reported with how it closed.
              .Then(() => Modal(typeof(PosSqbPay)) == null || UiScript.Find<Label>(win[0], "lbPompt").Text.StartsWith("等待"))
              .Then(() =>
              {
                  after = Modal(typeof(PosSqbPay)) != null ? UiScript.Find<Label>(win[0], "lbPompt").Text : "closed " + win[0].DialogResult;
                  Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '收钱吧扫码', :2)", master, 259m);
              })
              .Then(() => Modal(typeof(PosSqbPay)) == null)
              .Then(() =>
              {
                  foreach (object o in UiScript.Find<ListBox>(pay[0], "lsPayed").Items) shown.Add(Func.ConvertStr(o));
                  UiScript.Find<Button>(pay[0], "btCancel").PerformClick();
              })
              .Then(() => Child<PosPay>(pm[0]) == null)
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。" }, asked.ToArray());
            Assert.Equal("订单 " + master + " 未支付，等待顾客付款", answer);
            Assert.StartsWith("等待收钱吧扫码确认", after);
            Assert.True(added[0]);
            Assert.Equal(2, shown.Count);
            Assert.Equal(Func.RPad("收钱吧扫码", 12) + "259.00", shown[1]);
        }
        /// <summary>
        /// From the till of S02, J200 (259) paid in parts: 银联商务 POS 通 50 (the till's merchant, by its POS number; the
        /// customer pays after the scan, which the gateway answers 用户支付中, and 查询 counts it),
        /// 收钱吧 50, 农信 50, 工行 50 and 通联 59, each gateway paid for its own part only (农信 waits unpaid though
        /// 收钱吧's part of the same bill is paid); the payment list names each pay type. Its return (the return bill's
        /// original set by SQL: the till has no way to name it) refunds each part through the same window, which
        /// opens on its refund page, and is saved with the refunds.
        /// </summary>
        [Fact]
        public void TillSplitPaymentAndItsReturnGoThroughEachGateway()
        {
            PosMain[] pm = new PosMain[1];
            PosPay[] pay = new PosPay[1];
            UiScript ui = PayWindow(pm, pay);
            UploadVspCert();
            string[] cls = { "PosUmsPay", "PosSqbPay", "PosNXPay", "PosGHPay", "PosVspPay" };
            string[] prov = { "", "收钱吧扫码", "农信支付", "工行支付", "通联支付" };
            decimal[] amt = { 50m, 50m, 50m, 50m, 59m };
            bool[] added = new bool[1];
            Form[] win = new Form[1];
            List<string> asked = new List<string>(), shown = new List<string>();
            string master = null, nx = null, paying = null;
            int bill = 0, ret = 0;
            using (UmsGateway ums = new UmsGateway(18480, "UMSAPP", "UMSKEY"))
            try
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=case parmcode when 3024 then :1 when 3025 then 'UMSAPP' else 'UMSKEY' end"
                    + " where cid=1 and parmcode in (3024, 3025, 3026)", ums.Url.TrimEnd('/'));
                ui.Then(() => { bill = pm[0].ItemId; master = Func.ConvertStr(pm[0].MasterId); });
                for (int i = 0; i < cls.Length; i++)
                {
                    int k = i;
                    if (k != 0 && k != 2)
                        ui.Then(() => Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount, orderno) values (:1, :2, :3, :4)",
                            master, prov[k], amt[k], k == 3 ? "15" + master : ""));
                    PayBy(ui, pay, cls[k], amt[k], added, win);
                    ui.Then(() => { UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789"; Call(win[0], "btPay_Click", null, EventArgs.Empty); });
                    if (k == 0)
                        ui.Then(() => (paying = UiScript.Find<TextBox>(win[0], "txMsg").Text).Contains("用户支付中"))
                          .Then(() => { ums.Pay(master, 50m); Call(win[0], "btOK_Click", null, EventArgs.Empty); });
                    if (k == 2)
                        ui.Then(() => (nx = UiScript.Find<Label>(win[0], "lbPompt").Text).Contains("未支付"))
                          .Then(() => Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, :2, :3)", master, prov[k], amt[k]));
                    ui.Then(() => Modal(win[0].GetType()) == null && added[0]);
                }
                ui.Then(() =>
                  {
                      foreach (object o in UiScript.Find<ListBox>(pay[0], "lsPayed").Items) shown.Add(Func.ConvertStr(o));
                      UiScript.Find<Button>(pay[0], "btOK").PerformClick();
                  })
                  .Then(() => pm[0].ItemId != bill)
                  .Then(() =>
                  {
                      ret = pm[0].ItemId;
                      PosTests.Click(pm[0].B2._Navi, "btRet");
                      PosTests.Scan(pm[0], "J200-02-30");
                  })
                  .Then(() => pm[0].B2.DataTable.Rows.Count == 1)
                  .Then(() => pm[0].ItemClicked("F5"))
                  .Then(() => (pay[0] = Child<PosPay>(pm[0])) != null && pay[0].FAmount == -259m);
                for (int i = 0; i < cls.Length; i++)
                {
                    PayBy(ui, pay, cls[i], -amt[i], added, win);
                    ui.Then(() => UiScript.Find<Button>(win[0], "btRefund").CanSelect)
                      .Then(() => { AnswerYes(asked, "确定要", 5); UiScript.Find<Button>(win[0], "btRefund").PerformClick(); })
                      .Then(() => Modal(win[0].GetType()) == null && added[0]);
                }
                ui.Then(() => UiScript.Find<Button>(pay[0], "btOK").PerformClick())
                  .Then(() => pm[0].ItemId != ret)
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui, 120000);

                Assert.Equal(new[] { "退货成功", "退款成功！", "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal(new[] { "确定要退货？", "确定要退款 " + Func.ToRMB(-50m) + "？", "确定要退款 " + Func.ToRMB(-50m) + "？",
                    "确定要退款 " + Func.ToRMB(-50m) + "？", "确定要退款 " + Func.ToRMB(-59m) + "？" }, asked.ToArray());
                Assert.Contains("用户支付中", paying);
                Assert.Contains("用户尚未支付", nx);
                string[] names = { "POS 通", "收钱吧扫码", "农信支付", "工行支付", "通联支付" };
                for (int i = 0; i < names.Length; i++)
                    Assert.Equal(Func.RPad(names[i], 18 - amt[i].ToString("0.00").Length) + amt[i].ToString("0.00"), shown[i + 1]);
                Assert.Equal("2|2", Scalar("select string_agg(status::text, '|' order by id) from tmpretail where id in (:1, :2)", bill, ret));
                Assert.Equal("-50.00 -50.00 -50.00 -50.00 -59.00", Scalar("select string_agg(amount::text, ' ' order by id) from tmpretailpay where masterid=:1", ret));
                Assert.Equal("50.00 50.00 50.00 59.00", Scalar("select string_agg(refunded::text, ' ' order by refunded) from epay_paid where masterid=:1", master));
                Request refund = ums.Requests.Find(r => r.Path == "/v2/poslink/transaction/refund");
                Assert.Equal(5000, (int)Newtonsoft.Json.Linq.JObject.Parse(refund.Body)["transactionAmount"]);
            }
            finally { Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue='' where cid=1 and parmcode in (3024, 3025, 3026)"); }
        }

        /// <summary>
        /// The device windows from the till of S02: 农行扫码 (PosBmpPay) and 刷卡 (PosMisPay, the bank-card terminal) open
        /// on the bill, but their device libraries (chaseinterfaceqr.dll, bankpos\BankPos.dll) are not here: paying
        /// reports the device missing, the window stays, and cancelling it takes no payment.
        /// </summary>
        [Fact]
        public void DeviceWindowsReportTheDeviceMissingAndTakeNoPayment()
        {
            PosMain[] pm = new PosMain[1];
            PosPay[] pay = new PosPay[1];
            UiScript ui = PayWindow(pm, pay);
            bool[] added = new bool[1];
            Form[] win = new Form[1];
            string scanner = null;
            bool bmpOpen = false, misOpen = false;
            PayBy(ui, pay, "PosBmpPay", 259m, added, win);
            ui.Then(() =>
              {
                  UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789";
                  Call(win[0], "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => (scanner = UiScript.Find<TextBox>(win[0], "txMsg").Text).Contains("chaseinterfaceqr"))
              .Then(() => { bmpOpen = Modal(typeof(PosBmpPay)) != null; Call(win[0], "btCancel_Click", null, EventArgs.Empty); })
              .Then(() => Modal(typeof(PosBmpPay)) == null && !added[0]);
            PayBy(ui, pay, "PosMisPay", 259m, added, win);
            ui.Then(() => win[0].BeginInvoke(new Action(() => Call(win[0], "btPay_Click", null, EventArgs.Empty))))
              .ThenMessage()
              .Then(() => { misOpen = Modal(typeof(PosMisPay)) != null; Call(win[0], "btCancel_Click", null, EventArgs.Empty); })
              .Then(() => Modal(typeof(PosMisPay)) == null && !added[0])
              .Then(() => UiScript.Find<Button>(pay[0], "btCancel").PerformClick())
              .Then(() => Child<PosPay>(pm[0]) == null)
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal("找不到设备接口库 chaseinterfaceqr.dll！", scanner);
            Assert.Contains("BankPos.dll", ui.Messages[0]);
            Assert.True(bmpOpen && misOpen);
            Assert.Empty(pay[0].ArPayed);
            Assert.Equal("0", Scalar("select count(1) from tmpretailpay where masterid=:1", pm[0].ItemId));
        }

        /// <summary>
        /// 代金券 (PROCESS PosPay1:PosCoupon_Chk) opens the coupon window, whose check runs the procedure after the
        /// prefix: a used coupon is refused, Q3100 offers its 30; 会员储值 (PosVipPay) on a bill of member V0001 checks
        /// the member's password and offers the rest from the balance (500). Saving the bill uses the coupon and takes
        /// the payment off the member's balance.
        /// </summary>
        [Fact]
        public void CouponAndMemberBalancePayThroughTheirWindows()
        {
            PosMain[] pm = new PosMain[1];
            PosPay[] pay = new PosPay[1];
            UiScript ui = PayWindow(pm, pay);
            try
            {
                bool[] added = new bool[1];
                Form[] win = new Form[1];
                List<string> answers = new List<string>();
                decimal coupon = 0, member = 0;
                int bill = 0;
                ui.Then(() =>
                  {
                      bill = pm[0].ItemId;
                      // The bill's member (the till reads it with the bill).
                      Ui.DB.ExecuteNonQueryStr("update tmpretail set vipid=1 where id=:1", bill);
                      pm[0].SetEdit(bill);
                  })
                  .Then(() => pm[0].VipId == 1);
                PayBy(ui, pay, "PosPay1", 259m, added, win);
                ui.Then(() =>
                  {
                      foreach (string code in new[] { "Q3101", "Q3100" })
                      {
                          UiScript.Find<TextBox>(win[0], "txDocNo").Text = code;
                          ((PosPay1)win[0]).DoCheck();
                          answers.Add(UiScript.Find<TextBox>(win[0], "lbRst").Text);
                      }
                      coupon = UiScript.Find<NumericUpDown>(win[0], "nPrice").Value;
                      UiScript.Find<Button>(win[0], "btOK").PerformClick();
                  })
                  .Then(() => Modal(typeof(PosPay1)) == null && added[0]);
                PayBy(ui, pay, "PosVipPay", 229m, added, win);
                ui.Then(() =>
                  {
                      UiScript.Find<TextBox>(win[0], "txDocNo").Text = "123456";
                      UiScript.Find<Button>(win[0], "btChk").PerformClick();
                      answers.Add(UiScript.Find<TextBox>(win[0], "lbRst").Text);
                      member = UiScript.Find<NumericUpDown>(win[0], "nPrice").Value;
                      UiScript.Find<Button>(win[0], "btOK").PerformClick();
                  })
                  .Then(() => Modal(typeof(PosVipPay)) == null && added[0])
                  .Then(() => UiScript.Find<Button>(pay[0], "btOK").PerformClick())
                  .Then(() => pm[0].ItemId != bill)
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui);

                Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal(new[] { "无效：券已使用", "有效", "有效" }, answers.ToArray());
                Assert.Equal(30m, coupon);
                Assert.Equal(229m, member);
                Assert.Equal("2", Scalar("select status from tmpretail where id=:1", bill));
                Assert.Equal("2", Scalar("select status from defcoupon where docno='Q3100'"));
                Assert.Equal(271m, Func.ConvertMoney(Scalar("select vipamount from defvip where id=1")));
                DataTable pays = Ui.DB.ExecuteDataSetStr("select paytypeid, amount, docno from tmpretailpay where masterid=:1 order by paytypeid", bill).Tables[0];
                Assert.Equal(2, pays.Rows.Count);
                Assert.Equal("Q3100", pays.Rows[0]["DOCNO"]);
                Assert.Equal(3110, Func.ConvertInt(pays.Rows[1]["PAYTYPEID"]));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update defcoupon set status=1 where docno='Q3100'");
                Ui.DB.ExecuteNonQueryStr("update defvip set vipamount=500 where id=1");
            }
        }

        /// <summary>Clicks the edit form's 其他 item text (later, as its handler may open a modal box).</summary>
        static void Others(DataEdit edit, string text)
        {
            foreach (ToolStrip ts in Descendants<ToolStrip>(edit))
                if (ts.Items.ContainsKey("btOthers"))
                    foreach (ToolStripItem it in ((ToolStripDropDownButton)ts.Items["btOthers"]).DropDownItems)
                        if (it.Text == text) { ToolStripItem item = it; edit.BeginInvoke(new Action(() => item.PerformClick())); return; }
            throw new ArgumentException(text);
        }

        internal static bool Answer(string text)
        {
            foreach (Form f in Application.OpenForms)
                if (f is InputBox && f.Visible)
                {
                    ((InputBox)f).txtInput.Text = text;
                    UiScript.Find<Button>(f, "btnOK").PerformClick();
                    return true;
                }
            return false;
        }

        /// <summary>
        /// The payment settings (零售管理 > 支付设置): 收支定义's 其他 - 微信秘钥 asks for the key and stores it encrypted
        /// (on the form and in the table); 收款终端's 其他 - 激活 sends the activation code, but no store has a 收钱吧
        /// service-provider account, so activation fails and no terminal key is stored; 店铺's 其他 - 通联终端登记 stops
        /// at the store's missing 通联 certificate.
        /// </summary>
        [Fact]
        public void PaymentSettingsStoreTheKeyEncryptedAndIssueNoTerminalKey()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("update defepay set wxkey='' where id=2");
            DataEdit[] edit = new DataEdit[1];
            string shown = null;
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            OpenDoc(ui, 31003, 5, "1900000002", edit);
            ui.Then(() => Others(edit[0], "微信秘钥"))
              .Then(() => Answer("wx-key-31"))
              .Then(() => Scalar("select wxkey from defepay where id=2") != "")
              .Then(() => { shown = edit[0].B.GetPanel("WXKEY").Controls[0].Text; Click(ToolOf(edit[0], "btClose")); });
            OpenDoc(ui, 31002, 5, "A", edit);
            ui.Then(() => Others(edit[0], "激活"))
              .Then(() => Answer("12345678"))
              .ThenMessage()
              .Then(() => Click(ToolOf(edit[0], "btClose")));
            OpenDoc(ui, 26006, 4, "S01", edit);
            ui.Then(() => Others(edit[0], "通联终端登记"))
              .ThenMessage()
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(Func.Encrypt("wx-key-31"), Scalar("select wxkey from defepay where id=2"));
            Assert.NotEqual("wx-key-31", shown);
            Assert.Equal(Func.Encrypt("wx-key-31"), shown);
            Assert.Contains("没有收钱吧服务商账号", ui.Messages[0]);
            Assert.Equal("", Scalar("select sqbsn || sqbkey from defstoreums where id=2"));
            Assert.Contains("缺少证书", ui.Messages[1]);
        }

        // ------------------------------------------------------------------ 收款单 (761)

        static DataList DocList(int modId)
        {
            object dock = FormMain.Instance.GetType().GetField("dockPanel1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FormMain.Instance);
            foreach (object d in (System.Collections.IEnumerable)dock.GetType().GetProperty("Documents").GetValue(dock))
                if (d is DataList && ((DataList)d).ModuleId == modId) return (DataList)d;
            return null;
        }

        static bool Idle(FormBase f) { return !UiScript.Find<UserWait>(f, "userWait1").Visible; }

        static IEnumerable<T> Descendants<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (T x in Descendants<T>(c)) yield return x;
            }
        }

        static ToolStripItem ToolOf(FormBase f, string name)
        {
            foreach (ToolStrip ts in Descendants<ToolStrip>(f))
                if (ts.Items.ContainsKey(name)) return ts.Items[name];
            throw new ArgumentException(name);
        }

        /// <summary>Opens module modId's list from FormMain and its row docno (4th column) in the edit form (修改): edit[0].</summary>
        static void OpenDoc(UiScript ui, int modId, string docno, DataEdit[] edit) { OpenDoc(ui, modId, 4, docno, edit); }

        static void OpenDoc(UiScript ui, int modId, int col, string docno, DataEdit[] edit)
        {
            ui.Then(() => FormMain.Instance.OpenModule(modId))
              .Then(() => DocList(modId) != null && DocList(modId).B != null && DocList(modId).B.T != null && Idle(DocList(modId)))
              .Then(() =>
              {
                  DataList l = DocList(modId);
                  l.Activate();
                  FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
                  for (int r = 1; r < g.Rows - 1; r++)
                      if (g.Cell(r, col).Text == docno) { g.Cell(r, col).SetFocus(); Click(ToolOf(l, "btUpdate")); return true; }
                  return false;
              })
              .Then(() => (edit[0] = Child<DataEdit>(DocList(modId))) != null && edit[0].B != null && edit[0].B._ItemId > 0 && Idle(edit[0]));
        }

        /// <summary>
        /// 收款单 SK3101 (120, pay type POS 通 of store S02): 记账 opens the 银联商务 window (PosUmsPay) on the document,
        /// which sends the customer's code to the 银联商务 stand-in (parameters 3024-3026); the customer hasn't paid, so
        /// the payment fails with the gateway's answer; paid 100 of its 120, 查询 finds it unpaid and the receipt stays
        /// unposted. Once the test pays the order at the gateway, 查询 records the gateway's order on the receipt and it
        /// is posted.
        /// </summary>
        [Fact]
        public void ReceiptCollectedByUmsIsPostedOncePaidAtTheGateway()
        {
            Backstage.SignIn();
            using (UmsGateway ums = new UmsGateway(18470, "UMSAPP", "UMSKEY"))
            try
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=case parmcode when 3024 then :1 when 3025 then 'UMSAPP' else 'UMSKEY' end"
                    + " where cid=1 and parmcode in (3024, 3025, 3026)", ums.Url.TrimEnd('/'));
                Ui.DB.ExecuteNonQueryStr("update buspay set status=1, payno='' where id=3101");
                List<string> asked = new List<string>();
                DataEdit[] edit = new DataEdit[1];
                PosUmsPay win = null;
                string doc = null, failed = null, unposted = null;
                UiScript ui = new UiScript();
                ui.Then(() => FormMain.Instance.Visible);
                OpenDoc(ui, 20231, "SK3101", edit);
                ui.Then(() => { AnswerYes(asked, "确定要", 5); Click(ToolOf(edit[0], "btSubmit")); })
                  .Then(() => (win = Child<PosUmsPay>(edit[0])) != null)
                  .Then(() =>
                  {
                      doc = UiScript.Find<Label>(win, "lbDoc").Text + " " + UiScript.Find<Label>(win, "lbAmt").Text;
                      UiScript.Find<TextBox>(win, "txCode").Text = "134567890123456789";
                      Call(win, "btPay_Click", null, EventArgs.Empty);
                  })
                  .Then(() => (failed = UiScript.Find<TextBox>(win, "txMsg").Text).Contains("支付中"))
                  .Then(() => { ums.Pay("SK3101", 100m); win.BeginInvoke(new Action(() => Call(win, "btOK_Click", null, EventArgs.Empty))); })
                  .ThenMessage()
                  .Then(() =>
                  {
                      unposted = Scalar("select status from buspay where id=3101");
                      ums.Pay("SK3101", 120m);
                      Call(win, "btOK_Click", null, EventArgs.Empty);
                  })
                  .Then(() => win.IsDisposed && Idle(edit[0]) && Scalar("select status from buspay where id=3101") == "2")
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui);

                Assert.Equal(new[] { "确定要记账吗？" }, asked.ToArray());
                Assert.Equal(new[] { "交易未成功", "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal("单据编号：SK3101 金额：" + Func.ToRMB(120m), doc);
                Assert.Contains("用户支付中", failed);
                Assert.Equal("1", unposted);
                Assert.Equal("UMSSK3101", Scalar("select payno from buspay where id=3101"));
                // Pay, query (unpaid), query (paid), each signed with the company's app id and key.
                Assert.Equal(new[] { "/v2/poslink/transaction/pay", "/v2/poslink/transaction/query", "/v2/poslink/transaction/query" },
                    ums.Requests.ConvertAll(r => r.Path).ToArray());
            }
            finally { Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue='' where cid=1 and parmcode in (3024, 3025, 3026)"); }
        }
        /// <summary>
        /// 收款单 of store S02 by the other gateways: 记账 on SK3151 (收钱吧扫码), SK3152 (农信), SK3153 (工行) and SK3154
        /// (通联) opens the pay type's window on the receipt's number and amount; the customer's code is sent, the
        /// gateway's unpaid answer is shown on the window, and the window cancelled leaves the receipt unposted. Its
        /// 付款方式 offers only pay types 记账 collects by a window or that need none.
        /// </summary>
        [Fact]
        public void ReceiptsOpenTheirGatewayWindowAndStayUnpostedWhileUnpaid()
        {
            Backstage.SignIn();
            UploadVspCert();
            List<string> asked = new List<string>(), docs = new List<string>(), answers = new List<string>(), status = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            Form[] win = new Form[1];
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            string[] nos = { "SK3151", "SK3152", "SK3153", "SK3154" };
            Type[] types = { typeof(PosSqbPay), typeof(PosNXPay), typeof(PosGHPay), typeof(PosVspPay) };
            List<string> offered = new List<string>();
            for (int i = 0; i < nos.Length; i++)
            {
                string no = nos[i];
                Type t = types[i];
                OpenDoc(ui, 20231, no, edit);
                if (i == 0)
                    ui.Then(() =>
                      {
                          foreach (PanelEx p in Descendants<PanelEx>(edit[0]))
                              if (p.C.ColumnName == "PAYTYPEID")
                              {
                                  ComboBox cb = (ComboBox)p.Control;
                                  cb.DroppedDown = true;
                                  foreach (object o in cb.Items) offered.Add(cb.GetItemText(o));
                                  cb.DroppedDown = false;
                              }
                      });
                ui.Then(() => { AnswerYes(asked, "确定要", 5); Click(ToolOf(edit[0], "btSubmit")); })
                  .Then(() =>
                  {
                      foreach (Form f in Descendants<Form>(edit[0])) if (f.GetType() == t && f.Visible) win[0] = f;
                      return win[0] != null && win[0].GetType() == t && !win[0].IsDisposed;
                  })
                  .Then(() =>
                  {
                      docs.Add(UiScript.Find<Label>(win[0], "lbDoc").Text + " " + UiScript.Find<Label>(win[0], "lbAmt").Text);
                      UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789";
                      Call(win[0], "btPay_Click", null, EventArgs.Empty);
                  })
                  .Then(() => UiScript.Find<Label>(win[0], "lbPompt").Text.Contains("未支付"))
                  .Then(() => { answers.Add(UiScript.Find<Label>(win[0], "lbPompt").Text); Call(win[0], "btCancel_Click", null, EventArgs.Empty); })
                  .Then(() => win[0].IsDisposed && Idle(edit[0]))
                  .Then(() => { status.Add(Scalar("select status from buspay where masterid=:1", no)); Click(ToolOf(edit[0], "btClose")); });
            }
            ui.Then(() => FormMain.Instance.Close());
            RunMain(ui, 120000);

            Assert.Equal(new[] { "确定要记账吗？", "确定要记账吗？", "确定要记账吗？", "确定要记账吗？" }, asked.ToArray());
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal(new[] { "单据编号：SK3151 金额：" + Func.ToRMB(61m), "单据编号：SK3152 金额：" + Func.ToRMB(62m),
                "单据编号：SK3153 金额：" + Func.ToRMB(63m), "单据编号：SK3154 金额：" + Func.ToRMB(64m) }, docs.ToArray());
            Assert.Equal(new[] { "订单 SK3151 未支付，等待顾客付款", "USERPAYING：用户尚未支付", "USERPAYING：用户尚未支付",
                "USERPAYING：用户尚未支付" }, answers.ToArray());
            Assert.Equal(new[] { "1", "1", "1", "1" }, status.ToArray());
            // 付款方式 offers those without a window and those whose window 记账 opens.
            Assert.Equal(new[] { "现金", "银行卡", "微信", "支付宝", "POS 通", "收钱吧扫码", "农信支付", "工行支付", "通联支付" }, offered.ToArray());
        }

        /// <summary>
        /// 收款单 SK3155 (65, 农信): 记账 opens PosNXPay, the code is sent and the window waits, finding the order unpaid
        /// (the receipt unposted); once the test marks it paid at the gateway, the window's next query closes it and
        /// the receipt is posted.
        /// </summary>
        [Fact]
        public void ReceiptCollectedByNXIsPostedOncePaid()
        {
            Backstage.SignIn();
            Ui.DB.ExecuteNonQueryStr("update buspay set status=1 where id=3155");
            Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid='SK3155'");
            List<string> asked = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            PosNXPay win = null;
            string waiting = null, unposted = null;
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            OpenDoc(ui, 20231, "SK3155", edit);
            ui.Then(() => { AnswerYes(asked, "确定要", 5); Click(ToolOf(edit[0], "btSubmit")); })
              .Then(() => (win = Child<PosNXPay>(edit[0])) != null)
              .Then(() =>
              {
                  UiScript.Find<TextBox>(win, "txCode").Text = "134567890123456789";
                  Call(win, "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => (waiting = UiScript.Find<Label>(win, "lbPompt").Text).Contains("未支付"))
              .Then(() =>
              {
                  unposted = Scalar("select status from buspay where id=3155");
                  Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values ('SK3155', '农信支付', :1)", 65m);
              })
              .Then(() => win.IsDisposed && Idle(edit[0]) && Scalar("select status from buspay where id=3155") == "2")
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "确定要记账吗？" }, asked.ToArray());
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Contains("用户尚未支付", waiting);
            Assert.Equal("1", unposted);
        }
        /// <summary>
        /// 退款单 of each gateway's collected receipt: TK3101 (50 of the 银联商务 receipt SK3101) and TK3151-TK3154 (20 of
        /// SK3151 收钱吧, SK3152 农信, SK3153 工行, SK3154 通联); 工行's SK3153 is first collected from 收款单, where it keeps
        /// its number and records the gateway's order. 记账 opens each window on its refund page (its button shown) with
        /// the original receipt; the refund goes to the gateway against what was paid there, the refund document is
        /// posted and the refund recorded.
        /// </summary>
        [Fact]
        public void RefundDocumentsRefundThroughEachGatewayWindow()
        {
            Backstage.SignIn();
            UploadVspCert();
            using (UmsGateway ums = new UmsGateway(18471, "UMSAPP", "UMSKEY"))
            try
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=case parmcode when 3024 then :1 when 3025 then 'UMSAPP' else 'UMSKEY' end"
                    + " where cid=1 and parmcode in (3024, 3025, 3026)", ums.Url.TrimEnd('/'));
                Ui.DB.ExecuteNonQueryStr("update buspay set status=2, payno='UMSSK3101' where id=3101");
                Ui.DB.ExecuteNonQueryStr("update buspayret set status=1 where id in (3101, 3151, 3152, 3153, 3154)");
                Ui.DB.ExecuteNonQueryStr("delete from buspayretlog where docid in (3101, 3151, 3152, 3153, 3154)");
                Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount, orderno) values ('SK3151', '收钱吧扫码', 61, ''),"
                    + " ('SK3152', '农信支付', 62, ''), ('SK3153', '工行支付', 63, '1520261213003153'), ('SK3154', '通联支付', 64, '')");
                ums.Pay("SK3101", 120m);
                List<string> asked = new List<string>(), origs = new List<string>();
                DataEdit[] edit = new DataEdit[1];
                Form[] win = new Form[1];
                UiScript ui = new UiScript();
                ui.Then(() => FormMain.Instance.Visible);
                OpenDoc(ui, 20231, "SK3153", edit);
                ui.Then(() => { AnswerYes(asked, "确定要", 5); Click(ToolOf(edit[0], "btSubmit")); })
                  .Then(() => (win[0] = Child<PosGHPay>(edit[0])) != null)
                  .Then(() => { UiScript.Find<TextBox>(win[0], "txCode").Text = "134567890123456789"; Call(win[0], "btPay_Click", null, EventArgs.Empty); })
                  .Then(() => win[0].IsDisposed && Idle(edit[0]) && Scalar("select status from buspay where id=3153") == "2")
                  .Then(() => Click(ToolOf(edit[0], "btClose")));
                string[] nos = { "TK3101", "TK3151", "TK3152", "TK3153", "TK3154" };
                Type[] types = { typeof(PosUmsPay), typeof(PosSqbPay), typeof(PosNXPay), typeof(PosGHPay), typeof(PosVspPay) };
                for (int i = 0; i < nos.Length; i++)
                {
                    string no = nos[i];
                    Type t = types[i];
                    OpenDoc(ui, 20232, no, edit);
                    ui.Then(() => { AnswerYes(asked, "确定要", 5); Click(ToolOf(edit[0], "btSubmit")); })
                      .Then(() =>
                      {
                          foreach (Form f in Descendants<Form>(edit[0])) if (f.GetType() == t && f.Visible) win[0] = f;
                          return win[0].GetType() == t && !win[0].IsDisposed && UiScript.Find<Button>(win[0], "btRefund").CanSelect;
                      })
                      .Then(() =>
                      {
                          origs.Add(UiScript.Find<Label>(win[0], "lbOrig").Text);
                          AnswerYes(asked, "确定要", 5);
                          UiScript.Find<Button>(win[0], "btRefund").PerformClick();
                      })
                      .Then(() => win[0].IsDisposed && Idle(edit[0]) && Scalar("select status from buspayret where masterid=:1", no) == "2")
                      .Then(() => Click(ToolOf(edit[0], "btClose")));
                }
                ui.Then(() => FormMain.Instance.Close());
                RunMain(ui, 120000);

                List<string> expect = new List<string> { "确定要记账吗？" };
                foreach (string q in new[] { "确定要退货？", "确定要退款 " + Func.ToRMB(-20m) + "？" })
                    for (int i = q.Contains("退货") ? 4 : 1; i <= 4; i++) expect.AddRange(new[] { "确定要记账吗？", q });
                Assert.Equal(expect.ToArray(), asked.ToArray());
                Assert.Equal(new[] { "退货成功", "退款成功！", "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal("SK3153 1520261213003153", Scalar("select masterid || ' ' || docno from buspay where id=3153"));
                Assert.Equal("原单：SK3101　　　原单金额：" + Func.ToRMB(120m), origs[0]);
                for (int i = 1; i < 5; i++) Assert.StartsWith("原单：SK315" + i + "　　　原单金额：" + Func.ToRMB(60m + i), origs[i]);
                Request refund = ums.Requests.Find(r => r.Path == "/v2/poslink/transaction/refund");
                Assert.Equal("UMSSK3101", (string)Newtonsoft.Json.Linq.JObject.Parse(refund.Body)["originalOrderId"]);
                Assert.Equal(5000, (int)Newtonsoft.Json.Linq.JObject.Parse(refund.Body)["transactionAmount"]);
                Assert.Equal("20.00 20.00 20.00 20.00", Scalar("select string_agg(refunded::text, ' ' order by masterid) from epay_paid where masterid in ('SK3151', 'SK3152', 'SK3153', 'SK3154')"));
                Assert.Equal("-50.00 -20.00 -20.00 -20.00 -20.00", Scalar("select string_agg(amount::text, ' ' order by docid) from buspayretlog where docid in (3101, 3151, 3152, 3153, 3154)"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue='' where cid=1 and parmcode in (3024, 3025, 3026)");
                Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid like 'SK315%' or masterid like 'TK315%'");
                Ui.DB.ExecuteNonQueryStr("update buspay set status=1, docno='' where id=3153");
            }
        }
    }
}
