using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Newtonsoft.Json.Linq;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// The online POS (module 728) as FormMain opens it, on the stand-in server's seeded store S01,
    /// SKUs, staff and pay types (stubs/AppServer/sql/60_pos.sql).
    /// </summary>
    public class PosTests
    {
        static FormBase Ui { get { return (FormBase)Func.UI; } }

        static void Till()
        {
            Backstage.SignIn();
            // The till's local settings (PosStore writes them on first use).
            FormBase.SetAppSet("Store", "S01");
            FormBase.SetAppSet("StoreNo", "A");
            FormBase.SetAppSet("StoreName", "南京路店");
            // A bill another test left open is hung, so each test's till starts on a new bill.
            Ui.DB.ExecuteNonQueryStr("update tmpretail set status=1 where status=0");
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

        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>Types a code into the scan bar and presses Enter, as the scanner does.</summary>
        internal static void Scan(PosMain pm, string code)
        {
            ToolStripTextBox tx = (ToolStripTextBox)pm.B2._Tool.Items[1];
            tx.Text = code;
            Call(pm.B2, "txSku_KeyDown", tx, new KeyEventArgs(Keys.Return));
        }

        static int Lines(PosMain pm) { return pm.B2.DataTable == null ? 0 : pm.B2.DataTable.Rows.Count; }

        /// <summary>Selects the grid row of the bill's line with this SKU id.</summary>
        static void Select(PosMain pm, int skuId)
        {
            FlexCell.Grid g = Child<FlexCell.Grid>((Control)Field(pm, "tabSubItem"));
            DataRowCollection rows = pm.B2.DataTable.Rows;
            for (int i = 0; i < rows.Count; i++)
                if (Func.ConvertInt(rows[i]["SKUID"]) == skuId) g.Cell(i + 1, 1).SetFocus();
        }

        /// <summary>Opens a POS edit key (F7 quantity, F8 amount) on the line of SKU id r and confirms box i = text.</summary>
        static void EditLine(UiScript ui, int r, string key, int box, string text)
        {
            PosEdit edit = null;
            PosMain pm = null;
            ui.Then(() => pm = PosMain.Instance).Then(() => { Select(pm, r); pm.ItemClicked(key); })
              .Then(() => (edit = Child<PosEdit>(pm)) != null && Field(edit, "boxs") != null)
              .Then(() =>
              {
                  TextBox[] boxs = (TextBox[])Field(edit, "boxs");
                  boxs[box].Focus();
                  edit.GetType().GetField("cur", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(edit, box);
                  boxs[box].Text = text;
                  UiScript.Find<Button>(edit, "btOK").PerformClick();
              })
              .Then(() => edit.IsDisposed || !edit.Visible);
        }

        static DataRow Row(string sql, params object[] args) { return Ui.DB.ExecuteDataRowStr(sql, args); }

        /// <summary>
        /// A cash sale: scan two SKUs, set the first line's quantity to 2 (F7), bring the second
        /// line to 220 (F8), pick a salesperson (F3), then pay (F5) 100 by card and 350 in cash:
        /// 32 change. The bill is submitted on the server with its lines, staff and payments, and
        /// the till starts a new bill.
        /// </summary>
        [Fact]
        public void CashSaleThroughPosMainAndPosPay()
        {
            Till();
            FormMain main = FormMain.Instance;
            UiScript ui = new UiScript();
            PosMain pm = null;
            PosPay pay = null;
            int bill = 0, scanWidth = 0;
            string change = null, empty = null, second = null;
            bool fourFigures = false;
            ui.Then(() => main.Visible)
              .Then(() => main.OpenModule(728))
              .Then(() => (pm = PosMain.Instance) != null && pm.B2 != null && pm.B2._Tool != null && pm.B2.DataTable != null)
              .Then(() => pm.Activate())        // in front of the documents other tests left in FormMain
              .Then(() => { bill = pm.ItemId; scanWidth = ((ToolStripTextBox)pm.B2._Tool.Items[1]).TextBox.Width; Scan(pm, "t100-01-m"); })
              .Then(() => Lines(pm) == 1)
              .Then(() => Scan(pm, "J200-02-30"))
              .Then(() => Lines(pm) == 2);
            EditLine(ui, 1, "F7", 0, "2");
            EditLine(ui, 3, "F8", 1, "220");
            PosInput input = null;
            ui.Then(() => pm.ItemClicked("F3"))
              .Then(() => (input = Child<PosInput>(pm)) != null && input.lsInput.Items.Count == 2)
              .Then(() => { input.lsInput.SetSelected(1, true); UiScript.Find<Button>(input, "btOK").PerformClick(); })
              .Then(() => { pm.ItemClicked("F5"); })
              .Then(() => (pay = Child<PosPay>(pm)) != null && pay.ArPayType.Count == 6)
              .Then(() =>
              {
                  ComboBox cb = UiScript.Find<ComboBox>(pay, "cbPayType");
                  cb.SelectedIndex = 1;                 // 银行卡
                  Call(pay, "AddPay", 100m);
                  cb.SelectedIndex = 0;                 // 现金
                  Call(pay, "AddPay", 350m);
                  change = UiScript.Find<Label>(pay, "txPayback").Text;
                  UiScript.Find<Button>(pay, "btOK").PerformClick();
              })
              .Then(() => pm.ItemId != bill)
              .Then(() => (empty = UiScript.Find<Label>(pm, "lbAmount").Text) == "金额：" + Func.ToRMB(0m))
              .Then(() => Scan(pm, "J200-02-30"))
              .Then(() => (second = UiScript.Find<Label>(pm, "lbAmount").Text) == "金额：" + Func.ToRMB(259m))
              .Then(() => Scan(pm, "C300-03-M"))
              .Then(() =>
              {
                  Label lb = UiScript.Find<Label>(pm, "lbAmount");
                  if (lb.Text != "金额：" + Func.ToRMB(1558.9m)) return false;
                  fourFigures = lb.Width >= lb.PreferredWidth;
                  return true;
              })
              .Then(() => main.Close());
            RunMain(ui);

            // No warning on the way; closing the main window asks the usual exit question.
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal(Func.ToRMB(32m), change);
            Assert.Equal(150, scanWidth);        // the scan box's designed width, which Mono's tool strip layout doesn't give by itself
            // The next bill's amount follows its own lines: empty, then the scanned one.
            Assert.Equal("金额：" + Func.ToRMB(0m), empty);
            Assert.Equal("金额：" + Func.ToRMB(259m), second);
            Assert.True(fourFigures);            // a four-figure total shows whole
            DataRow b = Row("select status, famount, payamount, maling, emps from tmpretail where id=:1", bill);
            Assert.Equal(2, Func.ConvertInt(b["STATUS"]));
            Assert.Equal(418m, Func.ConvertMoney(b["FAMOUNT"]));
            Assert.Equal(450m, Func.ConvertMoney(b["PAYAMOUNT"]));
            Assert.Equal(32m, Func.ConvertMoney(b["MALING"]));
            Assert.Equal("王芳", Func.ConvertStr(b["EMPS"]));
            DataTable dt = Ui.DB.ExecuteDataSetStr("select k.sku, d.qty, d.famount from tmpretaildt d, defsku k where k.id=d.skuid and d.masterid=:1 order by d.id", bill).Tables[0];
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("T100-01-M", dt.Rows[0]["SKU"]);
            Assert.Equal(2m, Func.ConvertMoney(dt.Rows[0]["QTY"]));
            Assert.Equal(198m, Func.ConvertMoney(dt.Rows[0]["FAMOUNT"]));
            Assert.Equal(220m, Func.ConvertMoney(dt.Rows[1]["FAMOUNT"]));
            DataTable pays = Ui.DB.ExecuteDataSetStr("select paytypeid, amount from tmpretailpay where masterid=:1 order by paytypeid", bill).Tables[0];
            Assert.Equal(2, pays.Rows.Count);
            Assert.Equal(350m, Func.ConvertMoney(pays.Rows[0]["AMOUNT"]));    // 1 现金
            Assert.Equal(100m, Func.ConvertMoney(pays.Rows[1]["AMOUNT"]));    // 2 银行卡
            // Submitting posted the bill to the sales tables: lines, payments (cash net of the change) and staff.
            DataRow r = Row("select id, store, status, qty, famount from busretail where masterid=(select masterid from tmpretail where id=:1)", bill);
            Assert.Equal("S01", r["STORE"]);
            Assert.Equal(2, Func.ConvertInt(r["STATUS"]));
            Assert.Equal(3m, Func.ConvertMoney(r["QTY"]));
            Assert.Equal(418m, Func.ConvertMoney(r["FAMOUNT"]));
            DataTable rdt = Ui.DB.ExecuteDataSetStr("select sku, qty, famount from busretaildt where masterid=:1 order by id", r["ID"]).Tables[0];
            Assert.Equal(2, rdt.Rows.Count);
            Assert.Equal("T100-01-M", rdt.Rows[0]["SKU"]);
            Assert.Equal(220m, Func.ConvertMoney(rdt.Rows[1]["FAMOUNT"]));
            DataTable rpay = Ui.DB.ExecuteDataSetStr("select paytypename, amount from busretaildtpay where masterid=:1 order by amount", r["ID"]).Tables[0];
            Assert.Equal("银行卡", rpay.Rows[0]["PAYTYPENAME"]);
            Assert.Equal(318m, Func.ConvertMoney(rpay.Rows[1]["AMOUNT"]));    // 现金 350 - 32
            Assert.Equal("王芳", Scalar("select emp from busretaildtemp where masterid=:1", r["ID"]));
        }

        /// <summary>
        /// Shows the main window while the script runs. Should a step never come true, a watchdog
        /// closes the open windows after 30 s (the script still answers the exit question), so the
        /// test fails instead of hanging.
        /// </summary>
        static void RunMain(UiScript ui)
        {
            Timer dog = new Timer { Interval = 30000 };
            dog.Tick += delegate
            {
                dog.Stop();
                foreach (Form f in new List<Form>(EnumOpen())) if (!(f is FormMain)) f.Close();
                FormMain.Instance.Close();
            };
            dog.Start();
            try { ui.Run(() => FormMain.Instance.ShowDialog(), 40000); }
            finally { dog.Dispose(); foreach (string m in ui.Messages) Console.WriteLine("MSG " + m); }
        }

        static IEnumerable<Form> EnumOpen() { foreach (Form f in Application.OpenForms) yield return f; }

        /// <summary>A click on a tool strip button, as the strip reports it to its ItemClicked handlers.</summary>
        internal static void Click(ToolStrip strip, string name)
        {
            Call(strip, "OnItemClicked", new ToolStripItemClickedEventArgs(strip.Items[name]));
        }

        /// <summary>Opens the POS from FormMain, runs the steps, then closes the main window.</summary>
        static UiScript OpenPos(out Func<PosMain> pos)
        {
            Till();
            PosMain[] holder = new PosMain[1];
            pos = () => holder[0];
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible)
              .Then(() => FormMain.Instance.OpenModule(728))
              .Then(() => (holder[0] = PosMain.Instance) != null && holder[0].B2 != null && holder[0].B2.DataTable != null)
              .Then(() => holder[0].Activate());
            return ui;
        }

        static Form Modal<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms) if (f is T && f.Visible) return f;
            return null;
        }

        /// <summary>
        /// A code that is no SKU gets the scan's warning and adds no line. A WeChat payment that the
        /// gateway (stand-in: unpaid) does not confirm keeps the payment window waiting with the
        /// code's own prompt, then the gateway's answer; cancelling adds no payment. The shop
        /// dashboard (店务导航 button) then opens with the day's figures.
        /// </summary>
        [Fact]
        public void UnknownSkuWarnsAndUnpaidWeChatPaymentIsNotTaken()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosPay pay = null;
            Form wx = null;
            string waiting = null, answer = null;
            bool added = true;
            PosNavi navi = null;
            string sales = null, cash = null;
            ui.Then(() => Scan(pm(), "NOSUCH-01"))
              .ThenMessage()
              .Then(() => Scan(pm(), "C300-03-M"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => pm().ItemClicked("F5"))
              .Then(() => (pay = Child<PosPay>(pm())) != null && pay.ArPayType.Count == 6)
              .Then(() =>
              {
                  UiScript.Find<ComboBox>(pay, "cbPayType").SelectedIndex = 2;      // 微信
                  pay.BeginInvoke(new Action(() => added = (bool)Call(pay, "AddPay", 1299.9m)));
              })
              .Then(() => (wx = Modal<PosWxPay>()) != null)
              .Then(() => { UiScript.Find<TextBox>(wx, "txCode").Text = "134567890123456789"; Call(wx, "btPay_Click", null, EventArgs.Empty); })
              .Then(() => (waiting = UiScript.Find<Label>(wx, "lbPompt").Text).Contains("等待"))
              .Then(() => (answer = UiScript.Find<Label>(wx, "lbPompt").Text).Contains("未支付"))
              .Then(() => UiScript.Find<Button>(wx, "btCancel").PerformClick())
              .Then(() => Modal<PosWxPay>() == null && !added)
              .Then(() => { UiScript.Find<Button>(pay, "btCancel").PerformClick(); })
              .Then(() => Child<PosPay>(pm()) == null)
              .Then(() => pm().BeginInvoke(new Action(() => Click(pm().B2._Navi, "btNavi"))))
              .Then(() => (navi = Modal<PosNavi>() as PosNavi ?? FindDoc<PosNavi>()) != null && navi.Visible)
              .Then(() => (sales = UiScript.Find<Label>(navi, "txAmt").Text) != "")
              .Then(() => { UiScript.Find<Button>(navi, "btYesterday").PerformClick(); cash = UiScript.Find<Label>(navi, "B0").Text; })
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal("条码 NOSUCH-01 不存在！", ui.Messages[0]);
            Assert.Equal("正在交易中，等待客户输入密码", waiting);
            Assert.Contains("用户尚未支付", answer);
            Assert.Empty(pay.ArPayed);
            DataRow b = Row("select status, famount from tmpretail where id=:1", pm().ItemId);
            Assert.Equal(0, Func.ConvertInt(b["STATUS"]));
            Assert.Equal(0, Func.ConvertInt(Ui.DB.ExecuteScalarStr("select count(1) from tmpretailpay where masterid=:1", pm().ItemId)));
            // The dashboard shows today's takings of the store: the bills submitted today.
            decimal today = Func.ConvertMoney(Ui.DB.ExecuteScalarStr(
                "select coalesce(sum(famount),0) from tmpretail where storeid=1 and status=2 and billdate=:1", DateTime.Today.ToString("yyyyMMdd")));
            Assert.Equal(today, Func.ConvertMoney(sales));
            // 昨天 shows yesterday's cash (net of change), not the column today's figures left there.
            decimal yCash = Func.ConvertMoney(Ui.DB.ExecuteScalarStr("select coalesce(sum(y.amount - t.maling),0) from tmpretailpay y, tmpretail t"
                + " where t.id=y.masterid and y.paytypeid=1 and t.storeid=1 and t.status=2 and t.billdate=:1", DateTime.Today.AddDays(-1).ToString("yyyyMMdd")));
            Assert.Equal(yCash, Func.ConvertMoney(cash));
        }

        /// <summary>
        /// 支付宝 in the payment window opens the Alipay window on the bill's number; the gateway (stand-in:
        /// unpaid) keeps it waiting with the gateway's answer. Once the customer has paid (the test marks
        /// the number paid) the next query closes it and the payment is taken under the bill's number.
        /// </summary>
        [Fact]
        public void AlipayPaymentWaitsUntilTheGatewaySaysPaid()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosPay pay = null;
            Form ali = null;
            string doc = null, answer = null;
            bool added = false;
            ui.Then(() => Scan(pm(), "C300-03-M"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => pm().ItemClicked("F5"))
              .Then(() => (pay = Child<PosPay>(pm())) != null && pay.ArPayType.Count == 6)
              .Then(() =>
              {
                  UiScript.Find<ComboBox>(pay, "cbPayType").SelectedIndex = 3;      // 支付宝
                  pay.BeginInvoke(new Action(() => added = (bool)Call(pay, "AddPay", 1299.9m)));
              })
              .Then(() => (ali = Modal<PosAliPay>()) != null)
              .Then(() =>
              {
                  doc = UiScript.Find<Label>(ali, "lbDoc").Text;
                  UiScript.Find<TextBox>(ali, "txCode").Text = "284567890123456789";
                  Call(ali, "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => (answer = UiScript.Find<Label>(ali, "lbPompt").Text).Contains("未支付"))
              .Then(() => Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '支付宝', :2)", pm().MasterId, 1299.9m))
              .Then(() => Modal<PosAliPay>() == null && added)
              .Then(() => UiScript.Find<Button>(pay, "btCancel").PerformClick())
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal("单据编号：" + pm().MasterId, doc);
            Assert.Contains("用户尚未支付", answer);
            Triobject paid = pay.ArPayed.GetByKey(4L);
            Assert.Equal(1299.9m, Func.ConvertMoney(paid.First));
            Assert.Equal(pm().MasterId, paid.Second);
        }

        /// <summary>
        /// F11 修改日期 moves the open bill's business date: a date further back than the 7 days of
        /// setting 3905 is refused with the server's reason and the window stays; yesterday is taken,
        /// on the server and on the till's date label.
        /// </summary>
        [Fact]
        public void F11MovesTheBillDateWithinTheAllowedDays()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosDate date = null;
            string early = DateTime.Today.AddDays(-8).ToString("yyyyMMdd"), yesterday = DateTime.Today.AddDays(-1).ToString("yyyyMMdd");
            string label = null;
            ui.Then(() => pm().ItemClicked("F11"))
              .Then(() => (date = Child<PosDate>(pm())) != null)
              .Then(() =>
              {
                  UiScript.Find<TextBox>(date, "txDate").Text = early;
                  date.BeginInvoke(new Action(() => UiScript.Find<ToolStrip>(date, "toolAct").Items["btOK"].PerformClick()));
              })
              .ThenMessage()
              .Then(() =>
              {
                  UiScript.Find<TextBox>(date, "txDate").Text = yesterday;
                  UiScript.Find<ToolStrip>(date, "toolAct").Items["btOK"].PerformClick();
              })
              .Then(() => date.IsDisposed || !date.Visible)
              .Then(() => { label = UiScript.Find<Label>(pm(), "lbBillDate").Text; FormMain.Instance.Close(); });
            RunMain(ui);

            Assert.Equal(new[] { "日期只能在 " + DateTime.Today.AddDays(-7).ToString("yyyyMMdd") + " 到 " + DateTime.Today.ToString("yyyyMMdd") + " 之间！", "是否要退出系统？" },
                ui.Messages.ToArray());
            Assert.Equal(yesterday, Scalar("select billdate from tmpretail where id=:1", pm().ItemId));
            Assert.Equal("日期：" + yesterday, label);
        }

        /// <summary>
        /// The till's side windows: after a payment window was opened and left, Ctrl+Q shows the bill's
        /// styles in the image list and Alt+W the picked line's fields under the lines' captions.
        /// </summary>
        [Fact]
        public void PosImagesAndPosInfoFollowTheBillsLines()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosImages images = null;
            PosInfo info = null;
            string[] tiles = null, rows = null;
            ui.Then(() => Scan(pm(), "T100-01-M"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => Scan(pm(), "J200-02-30"))
              .Then(() => Lines(pm()) == 2)
              .Then(() => pm().ItemClicked("F5"))
              .Then(() => Child<PosPay>(pm()) != null)
              .Then(() => UiScript.Find<Button>(Child<PosPay>(pm()), "btCancel").PerformClick())
              .Then(() => Child<PosPay>(pm()) == null)
              .Then(() =>
              {
                  Call(FormMain.Instance, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Q));
                  Call(FormMain.Instance, "OnKeyDown", new KeyEventArgs(Keys.Alt | Keys.W));
                  images = (PosImages)Modal<PosImages>();
                  info = (PosInfo)Modal<PosInfo>();
                  Select(pm(), 1);
                  Select(pm(), 3);
              })
              .Then(() => UiScript.Find<ListView>(info, "lvInfo").Items.Count > 0)
              .Then(() =>
              {
                  tiles = UiScript.Find<FlowLayoutPanel>(images, "plImages").Controls.Cast<Control>().Select(p => p.Controls[1].Text).ToArray();
                  rows = UiScript.Find<ListView>(info, "lvInfo").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
                  FormMain.Instance.Close();
              });
            RunMain(ui);

            Assert.Equal(new[] { "J200", "T100" }, tiles);
            Assert.Equal(new[] { "条码=J200-02-30", "品名=牛仔裤", "数量=1" }, rows.Take(3).ToArray());
        }

        /// <summary>A window FormMain shows as a document of its dock panel.</summary>
        static T FindDoc<T>() where T : Form
        {
            object dock = Field(FormMain.Instance, "dockPanel1");
            foreach (object d in (System.Collections.IEnumerable)dock.GetType().GetProperty("Documents").GetValue(dock))
                if (d is T) return (T)d;
            return null;
        }

        /// <summary>
        /// The rules the sale rests on. Discount and rounding: F9 at 85% prices each line at
        /// 85% of its retail price (4 places) and the line amounts are rounded to cents. Change:
        /// paying more than 100 over is refused, paying less cannot be confirmed, the rest is
        /// given back as change. Return bill: in 退货 mode a scan adds a negative return line and
        /// the bill is paid back in cash.
        /// </summary>
        [Fact]
        public void DiscountRoundingChangeAndReturnBill()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosPay pay = null;
            int sale = 0, ret = 0;
            string change = null, retSum = null;
            ui.Then(() => { sale = pm().ItemId; Scan(pm(), "C300-03-M"); })
              .Then(() => Lines(pm()) == 1)
              .Then(() => Scan(pm(), "T100-01-M"))
              .Then(() => Lines(pm()) == 2);
            EditLine(ui, 1, "F9", 0, "85");
            ui.Then(() => pm().ItemClicked("F5"))
              .Then(() => (pay = Child<PosPay>(pm())) != null && pay.ArPayType.Count == 6)
              .Then(() => Call(pay, "AddPay", 1339.07m))            // 150 over
              .ThenMessage()
              .Then(() => Call(pay, "AddPay", 500m))
              .Then(() => UiScript.Find<Button>(pay, "btOK").PerformClick())
              .ThenMessage()
              .Then(() => { Call(pay, "AddPay", 700m); change = UiScript.Find<Label>(pay, "txPayback").Text; })
              .Then(() => UiScript.Find<Button>(pay, "btOK").PerformClick())
              .Then(() => pm().ItemId != sale)
              .Then(() => { ret = pm().ItemId; Click(pm().B2._Navi, "btRet"); Scan(pm(), "T100-01-M"); })
              .Then(() => Lines(pm()) == 1)
              .Then(() => pm().ItemClicked("F5"))
              .Then(() => (pay = Child<PosPay>(pm())) != null && pay.FAmount == -99m)
              .Then(() => { retSum = UiScript.Find<Label>(pay, "txSum").Text; Call(pay, "AddPay", -99m); UiScript.Find<Button>(pay, "btOK").PerformClick(); })
              .Then(() => pm().ItemId != ret)
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "找零金额不能超过 100 元！", "付款金额小于总金额，请继续付款！", "是否要退出系统？" }, ui.Messages.ToArray());
            DataTable dt = Ui.DB.ExecuteDataSetStr("select fprice, famount, discount from tmpretaildt where masterid=:1 order by skuid desc", sale).Tables[0];
            Assert.Equal(1104.915m, Func.ConvertMoney(dt.Rows[0]["FPRICE"]));   // 1299.90 x 85%
            Assert.Equal(1104.92m, Func.ConvertMoney(dt.Rows[0]["FAMOUNT"]));
            Assert.Equal(84.15m, Func.ConvertMoney(dt.Rows[1]["FAMOUNT"]));      // 99 x 85%
            Assert.Equal(85m, Func.ConvertMoney(dt.Rows[1]["DISCOUNT"]));
            DataRow b = Row("select status, famount, payamount, maling from tmpretail where id=:1", sale);
            Assert.Equal(2, Func.ConvertInt(b["STATUS"]));
            Assert.Equal(1189.07m, Func.ConvertMoney(b["FAMOUNT"]));
            Assert.Equal(1200m, Func.ConvertMoney(b["PAYAMOUNT"]));
            Assert.Equal(10.93m, Func.ConvertMoney(b["MALING"]));
            Assert.Equal(Func.ToRMB(10.93m), change);
            DataRow r = Row("select t.status, t.famount, d.qty, d.status dtstatus from tmpretail t, tmpretaildt d where d.masterid=t.id and t.id=:1", ret);
            Assert.Equal(2, Func.ConvertInt(r["STATUS"]));
            Assert.Equal(-99m, Func.ConvertMoney(r["FAMOUNT"]));
            Assert.Equal(-1m, Func.ConvertMoney(r["QTY"]));
            Assert.Equal(8, Func.ConvertInt(r["DTSTATUS"]));
            Assert.Equal(Func.ToRMB(-99m), retSum);
        }

        /// <summary>
        /// F9 with 优惠后所有商品折扣一样 unchecked spreads the typed 成交金额 evenly over the bill's pieces: T100 (99) at
        /// quantity 2 (F7) brought to 180 is priced 90 a piece, so the line and the bill come to 180.
        /// </summary>
        [Fact]
        public void DiscountTypedAsDealAmountIsSpreadPerPiece()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            int bill = 0;
            // The box opens as it was last left; here unchecked.
            Normetro.Frame.Common.Const.POSCKDIS = false;
            ui.Then(() => { bill = pm().ItemId; Scan(pm(), "T100-01-M"); })
              .Then(() => Lines(pm()) == 1);
            EditLine(ui, 1, "F7", 0, "2");
            EditLine(ui, 1, "F9", 1, "180");
            ui.Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            DataRow d = Row("select qty, fprice, famount from tmpretaildt where masterid=:1", bill);
            Assert.Equal(2m, Func.ConvertMoney(d["QTY"]));
            Assert.Equal(90m, Func.ConvertMoney(d["FPRICE"]));
            Assert.Equal(180m, Func.ConvertMoney(d["FAMOUNT"]));
            Assert.Equal(180m, Func.ConvertMoney(Scalar("select famount from tmpretail where id=:1", bill)));
        }

        /// <summary>
        /// PosEdit's 折扣 (F9) takes the lowest discount of another user of the store by that user's
        /// password: a wrong one is refused; the store manager's (888888) sets the lowest to his 70%,
        /// so 60% is then refused.
        /// </summary>
        [Fact]
        public void EditDiscountTakesAnotherUsersLowestByPassword()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            PosEdit edit = null;
            InputBox box = null;
            string head = null, lowest = null;
            ui.Then(() => Scan(pm(), "T100-01-M"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => { Select(pm(), 1); pm().ItemClicked("F9"); })
              .Then(() => (edit = Child<PosEdit>(pm())) != null && Field(edit, "boxs") != null);
            foreach (string pswd in new[] { "123457", "888888" })
                ui.Then(() => edit.BeginInvoke(new Action(() => UiScript.Find<Button>(edit, "btDis").PerformClick())))
                  .Then(() => (box = Modal<InputBox>() as InputBox) != null)
                  .Then(() => { box.txtInput.Text = pswd; UiScript.Find<Button>(box, "btnOK").PerformClick(); })
                  .Then(() => Modal<InputBox>() == null && (pswd != "888888" ? ui.Messages.Count == 1
                      : (head = UiScript.Find<Label>(edit, "lbHead").Text).EndsWith("店长")));
            ui.Then(() =>
              {
                  lowest = UiScript.Find<Label>(edit, "label1").Text;
                  TextBox[] boxs = (TextBox[])Field(edit, "boxs");
                  edit.GetType().GetField("cur", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(edit, 0);
                  boxs[0].Text = "60";
                  edit.BeginInvoke(new Action(() => UiScript.Find<Button>(edit, "btOK").PerformClick()));
              })
              .ThenMessage()
              .Then(() => UiScript.Find<Button>(edit, "btCancel").PerformClick())
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(3, ui.Messages.Count);
            Assert.Equal("密码不对，或不是本店用户！", ui.Messages[0]);
            Assert.Contains("不能低于最低", ui.Messages[1]);
            Assert.Equal("修改总额折扣：店长", head);
            Assert.Equal("最低折扣：70%", lowest);
            Assert.Equal(99m, Func.ConvertMoney(Scalar("select famount from tmpretaildt where masterid=:1", pm().ItemId)));
        }

        // ------------------------------------------------------------------ paying and refunding a document

        const int ReceiptMod = 20231, RefundMod = 20232;

        /// <summary>The list FormMain shows for this module, once opened.</summary>
        static DataList DocList(int modId)
        {
            object dock = Field(FormMain.Instance, "dockPanel1");
            foreach (object d in (System.Collections.IEnumerable)dock.GetType().GetProperty("Documents").GetValue(dock))
                if (d is DataList && ((DataList)d).ModuleId == modId) return (DataList)d;
            return null;
        }

        static bool Idle(FormBase f) { return !UiScript.Find<UserWait>(f, "userWait1").Visible; }

        static void ClickTool(FormBase f, string name)
        {
            foreach (ToolStrip ts in Descendants<ToolStrip>(f))
                if (ts.Items.ContainsKey(name)) { Click(ts, name); return; }
            throw new ArgumentException(name);
        }

        static IEnumerable<T> Descendants<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) yield return (T)c;
                foreach (T x in Descendants<T>(c)) yield return x;
            }
        }

        /// <summary>
        /// Opens the module's list from FormMain, opens document docno in the edit form (修改) and
        /// clicks 记账, answering its question yes. edit[0] holds the edit form.
        /// </summary>
        static void SubmitDoc(UiScript ui, int modId, string docno, DataEdit[] edit, List<string> asked)
        {
            OpenDoc(ui, modId, docno, edit);
            ui.Then(() => { AnswerYes(asked, "确定要", 5); ClickTool(edit[0], "btSubmit"); });
        }

        /// <summary>Opens the module's list from FormMain and the row whose 4th column is docno in the edit form (修改).</summary>
        static void OpenDoc(UiScript ui, int modId, string docno, DataEdit[] edit)
        {
            ui.Then(() => FormMain.Instance.OpenModule(modId))
              .Then(() => DocList(modId) != null && DocList(modId).B != null && DocList(modId).B.T != null && Idle(DocList(modId)))
              .Then(() =>
              {
                  DataList l = DocList(modId);
                  // FormMain is shared by the tests: the list goes in front of the till they left open.
                  l.Activate();
                  FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
                  for (int r = 1; r < g.Rows - 1; r++)
                      if (g.Cell(r, 4).Text == docno) { g.Cell(r, 5).SetFocus(); ClickTool(l, "btUpdate"); return true; }
                  return false;
              })
              .Then(() => (edit[0] = Child<DataEdit>(DocList(modId))) != null && edit[0].B != null && edit[0].B._ItemId > 0 && Idle(edit[0]));
        }

        static string Scalar(string sql, params object[] args) { return Ui.DB.ExecuteScalarStr(sql, args); }

        /// <summary>
        /// Paying a receipt by WeChat: 记账 on the open receipt SK0001 (268, pay type 微信) opens the
        /// WeChat window on the document's number and amount; the gateway leaves it unpaid, so the
        /// window keeps waiting with the code's prompt and the gateway's answer and the receipt stays
        /// unposted. Once the customer has paid (the test marks the number paid), the next query
        /// closes the window and the receipt is posted.
        /// </summary>
        [Fact]
        public void ReceiptPaidByWeChatIsPostedOnceThePaymentArrives()
        {
            Till();
            Ui.DB.ExecuteNonQueryStr("update buspay set status=1 where id=:1", 1);
            Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid=:1", "SK0001");
            List<string> asked = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            PosWxPay wx = null;
            string doc = null, amt = null, waiting = null, answer = null, unposted = null;
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            SubmitDoc(ui, ReceiptMod, "SK0001", edit, asked);
            ui.Then(() => (wx = Child<PosWxPay>(edit[0])) != null)
              .Then(() =>
              {
                  doc = UiScript.Find<Label>(wx, "lbDoc").Text;
                  amt = UiScript.Find<Label>(wx, "lbAmt").Text;
                  UiScript.Find<TextBox>(wx, "txCode").Text = "134567890123456789";
                  Call(wx, "btPay_Click", null, EventArgs.Empty);
              })
              .Then(() => (waiting = UiScript.Find<Label>(wx, "lbPompt").Text).Contains("等待"))
              .Then(() => (answer = UiScript.Find<Label>(wx, "lbPompt").Text).Contains("未支付"))
              .Then(() =>
              {
                  unposted = Scalar("select status from buspay where id=:1", 1);
                  Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '微信', :2)", "SK0001", 268);
              })
              .Then(() => wx.IsDisposed && Idle(edit[0]) && Scalar("select status from buspay where id=:1", 1) == "2")
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "确定要记账吗？" }, asked.ToArray());
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal("单据编号：SK0001", doc);
            Assert.Equal("金额：" + Func.ToRMB(268m), amt);
            Assert.Equal("正在交易中，等待客户输入密码", waiting);
            Assert.Contains("用户尚未支付", answer);
            Assert.Equal("1", unposted);
        }

        /// <summary>
        /// Refunding: 记账 on the refund document TK0001 (100 of the WeChat receipt SK0002, paid at
        /// the gateway) opens the WeChat refund tab with the original number and amount; 退款 takes
        /// the money back at the gateway, the refund document is posted and the refund recorded
        /// (BUSPAYRET_add) under the refund's number.
        /// </summary>
        [Fact]
        public void RefundDocumentRefundsTheWeChatReceipt()
        {
            Till();
            Ui.DB.ExecuteNonQueryStr("update buspayret set status=1 where id=:1", 1);
            Ui.DB.ExecuteNonQueryStr("delete from buspayretlog where docid in (1, 2)");
            Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid=:1", "SK0002");
            Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '微信', :2)", "SK0002", 500);
            List<string> asked = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            PosWxPay wx = null;
            string orig = null;
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            SubmitDoc(ui, RefundMod, "TK0001", edit, asked);
            ui.Then(() => (wx = Child<PosWxPay>(edit[0])) != null)
              .Then(() => UiScript.Find<Button>(wx, "btRefund").CanSelect)
              .Then(() =>
              {
                  orig = UiScript.Find<Label>(wx, "lbOrig").Text;
                  AnswerYes(asked, "确定要", 5);
                  UiScript.Find<Button>(wx, "btRefund").PerformClick();
              })
              .Then(() => wx.IsDisposed && Idle(edit[0]) && Scalar("select status from buspayret where id=:1", 1) == "2")
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal(new[] { "确定要记账吗？", "确定要退款 " + Func.ToRMB(-100m) + "？" }, asked.ToArray());
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal("原单：SK0002　　　原单金额：" + Func.ToRMB(500m), orig);
            DataRow log = Row("select masterid, amount from buspayretlog where docid=:1", 1);
            Assert.Equal("TK0001", log["MASTERID"]);
            Assert.Equal(-100m, Func.ConvertMoney(log["AMOUNT"]));
            Assert.Equal(100m, Func.ConvertMoney(Scalar("select refunded from epay_paid where masterid=:1", "SK0002")));
        }

        /// <summary>
        /// The rules document payment rests on: a receipt with nothing to collect (SK0003, 0) is
        /// refused with the code's warning and opens no payment window; leaving the WeChat window of
        /// SK0001 with 取消 leaves the receipt unposted; a receipt whose pay type has no payment window
        /// (SK0004, cash) is posted straight away; a refund of more than is left of the original
        /// receipt (TK0002, 600 of 500) is refused.
        /// </summary>
        [Fact]
        public void DocumentPaymentRulesZeroCancelCashAndRefundOverOriginal()
        {
            Till();
            Ui.DB.ExecuteNonQueryStr("update buspay set status=1 where id in (1, 3, 4)");
            Ui.DB.ExecuteNonQueryStr("update buspayret set status=1 where id=:1", 2);
            Ui.DB.ExecuteNonQueryStr("delete from buspayretlog where docid in (1, 2)");
            Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid in ('SK0001', 'SK0002')");
            List<string> asked = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            PosWxPay wx = null;
            bool zeroWindow = true, retWindow = true;
            DataEdit tk2 = null;
            string madeBy = null;
            string cancelled = null, cash = null;
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            SubmitDoc(ui, ReceiptMod, "SK0003", edit, asked);
            ui.ThenMessage()
              .Then(() => Idle(edit[0]))
              .Then(() => { zeroWindow = Child<PosWxPay>(edit[0]) != null; ClickTool(edit[0], "btClose"); });
            SubmitDoc(ui, ReceiptMod, "SK0001", edit, asked);
            ui.Then(() => (wx = Child<PosWxPay>(edit[0])) != null)
              .Then(() => UiScript.Find<Button>(wx, "btCancel").PerformClick())
              .Then(() => wx.IsDisposed && Idle(edit[0]))
              .Then(() => { cancelled = Scalar("select status from buspay where id=:1", 1); ClickTool(edit[0], "btClose"); });
            SubmitDoc(ui, ReceiptMod, "SK0004", edit, asked);
            ui.Then(() => Idle(edit[0]) && (cash = Scalar("select status from buspay where id=:1", 4)) == "2")
              .Then(() => ClickTool(edit[0], "btClose"));
            SubmitDoc(ui, RefundMod, "TK0002", edit, asked);
            ui.ThenMessage()
              .Then(() => Idle(edit[0]))
              .Then(() => { retWindow = Child<PosWxPay>(edit[0]) != null; tk2 = edit[0]; ClickTool(DocList(RefundMod), "btInsert"); })
              // A new refund document saved with no original receipt is refused by the form's own check.
              .Then(() => (edit[0] = Descendants<DataEdit>(DocList(RefundMod)).FirstOrDefault(e => e != tk2 && !e.IsDisposed && e.Visible)) != null && edit[0].B != null && Idle(edit[0]))
              .Then(() => ClickTool(edit[0], "btSave"))
              .ThenMessage()
              // With its receipt it saves, under the user who made it (the user its refund is logged under).
              .Then(() =>
              {
                  Dictionary<string, Control> box = Descendants<PanelEx>(edit[0]).ToDictionary(x => x.C.ColumnName, x => x.Control);
                  box["MASTERID"].Text = "TK0099";
                  box["ORIGID"].Text = "SK0002";
                  box["AMOUNT"].Text = "10";
                  ClickTool(edit[0], "btSave");
              })
              .Then(() => Idle(edit[0]) && Scalar("select count(1) from buspayret where masterid='TK0099'") == "1")
              .Then(() => FormMain.Instance.Close());
            try { RunMain(ui); }
            finally { madeBy = Scalar("select createid || '|' || origid from buspayret where masterid='TK0099'"); Ui.DB.ExecuteNonQueryStr("delete from buspayret where masterid='TK0099'"); }

            Assert.Equal("1|2", madeBy);
            Assert.Equal(new[] { "金额必须大于零！", "退款金额不能大于原单金额！", "原收款单不能为空！", "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal(4, asked.Count);
            Assert.False(zeroWindow);
            Assert.Equal("1", Scalar("select status from buspay where id=:1", 3));
            Assert.Equal("1", cancelled);
            Assert.Equal("2", cash);
            Assert.False(retWindow);
            Assert.Equal("1", Scalar("select status from buspayret where id=:1", 2));
            Assert.Equal("0", Scalar("select count(1) from buspayretlog where docid=:1", 2));
        }

        /// <summary>
        /// The 其他 actions of the receipts: 移动支付退款 on a cash receipt (SK0004) is refused with the code's
        /// warning; on the collected WeChat receipt SK0002 it asks the amount (what is left of it), and the
        /// refund tab takes 120 back at the gateway under the refund number SK0002R1, which is recorded.
        /// 核实 on the refund document TK0002 (600 of 500) is refused as 记账 is.
        /// </summary>
        [Fact]
        public void ReceiptMobileRefundAndRefundCheckFromTheOthersMenu()
        {
            Till();
            Ui.DB.ExecuteNonQueryStr("delete from buspayretlog where masterid like 'SK0002R%' or docid in (1, 2)");
            Ui.DB.ExecuteNonQueryStr("delete from epay_paid where masterid=:1", "SK0002");
            Ui.DB.ExecuteNonQueryStr("insert into epay_paid(masterid, provider, amount) values (:1, '微信', :2)", "SK0002", 500);
            // TK0001 has refunded 100 of SK0002; TK0002 asks 300 of what is left.
            Ui.DB.ExecuteNonQueryStr("insert into buspayretlog(docid, masterid, amount, userid) values (1, 'TK0001', -100, 1)");
            Ui.DB.ExecuteNonQueryStr("update buspayret set amount=300, status=1 where id=2");
            List<string> asked = new List<string>();
            DataEdit[] edit = new DataEdit[1];
            PosWxPay wx = null;
            string asks = null, orig = null;
            Action<string> others = text => edit[0].BeginInvoke(new Action(((ToolStripDropDownButton)Descendants<ToolStrip>(edit[0])
                .SelectMany(t => t.Items.OfType<ToolStripDropDownButton>()).First(b => b.Name == "btOthers"))
                .DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text).PerformClick));
            UiScript ui = new UiScript();
            ui.Then(() => FormMain.Instance.Visible);
            OpenDoc(ui, ReceiptMod, "SK0004", edit);
            ui.Then(() => others("移动支付退款"))
              .ThenMessage()
              .Then(() => ClickTool(edit[0], "btClose"));
            OpenDoc(ui, ReceiptMod, "SK0002", edit);
            ui.Then(() => others("移动支付退款"))
              .Then(() =>
              {
                  InputBox box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
                  if (box == null) return false;
                  asks = box.Value;
                  box.Value = "120";
                  UiScript.Find<Button>(box, "btnOK").PerformClick();
                  return true;
              })
              .Then(() => (wx = Child<PosWxPay>(edit[0])) != null)
              .Then(() => UiScript.Find<Button>(wx, "btRefund").CanSelect)
              .Then(() =>
              {
                  orig = UiScript.Find<Label>(wx, "lbOrig").Text;
                  AnswerYes(asked, "确定要", 5);
                  UiScript.Find<Button>(wx, "btRefund").PerformClick();
              })
              .Then(() => wx.IsDisposed && Scalar("select count(1) from buspayretlog where masterid='SK0002R1'") == "1")
              .Then(() => ClickTool(edit[0], "btClose"));
            OpenDoc(ui, RefundMod, "TK0002", edit);
            ui.Then(() => others("核实"))
              .ThenMessage()
              .Then(() => FormMain.Instance.Close());
            try { RunMain(ui); }
            finally { Ui.DB.ExecuteNonQueryStr("update buspayret set amount=600 where id=2"); }

            // 500 - 100 (TK0001) - 120 (SK0002R1) leaves 280, less than TK0002's 300.
            Assert.Equal(new[] { "非移动支付无需在这里操作！", "退款金额不能大于原单金额！", "是否要退出系统？" }, ui.Messages.ToArray());
            Assert.Equal("400", asks);
            Assert.Equal(new[] { "确定要退款 " + Func.ToRMB(-120m) + "？" }, asked.ToArray());
            Assert.Equal("原单：SK0002　　　原单金额：" + Func.ToRMB(400m), orig);
            DataRow log = Row("select docid, amount, userid from buspayretlog where masterid='SK0002R1'");
            Assert.Equal("2|-120|1", log["DOCID"] + "|" + Func.ConvertMoney(log["AMOUNT"]).ToString("0") + "|" + log["USERID"]);
            Assert.Equal(120m, Func.ConvertMoney(Scalar("select refunded from epay_paid where masterid=:1", "SK0002")));
            Assert.Equal("1", Scalar("select status from buspayret where id=:1", 2));
            Ui.DB.ExecuteNonQueryStr("delete from buspayretlog where masterid like 'SK0002R%' or docid=1");
        }
            // ------------------------------------------------------------------ YZ coupons and pickup codes (YZHttp)

        /// <summary>
        /// The YZ gateway stand-in on 18220 with the company's app id, its address and key set;
        /// the key row is removed again when the test ends.
        /// </summary>
        static YzGateway Yz()
        {
            YzGateway yz = new YzGateway(18220, "YZAPP");
            Ui.DB.ExecuteNonQueryStr("delete from yzapi where cid=1");
            Ui.DB.ExecuteNonQueryStr("insert into yzapi(id,cid,appid,url,pkey) values(1,1,:1,:2,:3)", "YZAPP", yz.UrlFormat, yz.PrivateKey);
            return yz;
        }

        static JObject Coupon(string code, int value, int threshold, int status)
        {
            return new JObject { ["code"] = code, ["title"] = "满减券", ["value"] = value, ["threshold"] = threshold, ["status"] = status };
        }

        /// <summary>
        /// Scans a J200 line (259) into the open bill and opens its payment window (F5), held in pay[0]; there picks the
        /// pay type at index (4 有赞券, 5 储值卡) and pays amt, which opens its card window (PosCardYZ, PosCard); card[0]
        /// holds it and added[0] what AddPay returned once it closed.
        /// </summary>
        static void PayByCard<T>(UiScript ui, Func<PosMain> pm, PosPay[] pay, int index, decimal amt, T[] card, bool[] added) where T : PosCard
        {
            ui.Then(() => Scan(pm(), "J200-02-30"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => pm().ItemClicked("F5"))
              .Then(() => (pay[0] = Child<PosPay>(pm())) != null && pay[0].ArPayType.Count == 6)
              .Then(() =>
              {
                  ComboBox cb = UiScript.Find<ComboBox>(pay[0], "cbPayType");
                  cb.SelectedIndex = index;
                  added[0] = false;
                  pay[0].BeginInvoke(new Action(() => added[0] = (bool)Call(pay[0], "AddPay", amt)));
              })
              .Then(() => (card[0] = Modal<T>() as T) != null);
        }

        /// <summary>Pays the rest in cash (现金), confirms the payment and, once the bill is saved (a new one opens), closes the main window and runs the script.</summary>
        static void PayRestInCash(UiScript ui, PosPay[] pay, Func<PosMain> pm, Func<int> bill, decimal cash)
        {
            ui.Then(() =>
              {
                  UiScript.Find<ComboBox>(pay[0], "cbPayType").SelectedIndex = 0;
                  Call(pay[0], "AddPay", cash);
                  UiScript.Find<Button>(pay[0], "btOK").PerformClick();
              })
              .Then(() => pm().ItemId != bill())
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);
        }

        /// <summary>The saved bill (status 2) has two pay lines: the cash and the card's, of its pay type, amount and number.</summary>
        static void AssertSavedPays(int bill, decimal cash, int payType, decimal amount, string docNo)
        {
            Assert.Equal(2, Func.ConvertInt(Scalar("select status from tmpretail where id=:1", bill)));
            DataTable pays = Ui.DB.ExecuteDataSetStr("select paytypeid, amount, docno from tmpretailpay where masterid=:1 order by paytypeid", bill).Tables[0];
            Assert.Equal(2, pays.Rows.Count);
            Assert.Equal(cash, Func.ConvertMoney(pays.Rows[0]["AMOUNT"]));
            Assert.Equal(payType, Func.ConvertInt(pays.Rows[1]["PAYTYPEID"]));
            Assert.Equal(amount, Func.ConvertMoney(pays.Rows[1]["AMOUNT"]));
            Assert.Equal(docNo, pays.Rows[1]["DOCNO"]);
        }

        /// <summary>Types a number into the card window and clicks its check (核销/校验); returns the window's answer.</summary>
        static string CheckCard(PosCard card, string code)
        {
            UiScript.Find<TextBox>(card, "txDocNo").Text = code;
            UiScript.Find<Button>(card, "btChk").PerformClick();
            return UiScript.Find<TextBox>(card, "lbRst").Text;
        }

        /// <summary>
        /// A sale paid partly by a YZ coupon: in the payment window (F5) the pay type 有赞券 opens the coupon
        /// window; 核销 checks the coupon at the YZ gateway through the server (YZHttp GetGift), which offers
        /// its value (50 of 259 due); 确定 takes it and the rest is paid in cash. Confirming the payment
        /// redeems the coupon at the gateway for the store (SetGift), and the bill is saved with the
        /// coupon's number on its coupon payment.
        /// </summary>
        [Fact]
        public void CouponPaymentThroughPosPayRedeemsTheYzCoupon()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            using (YzGateway yz = Yz())
            try
            {
                yz.Coupons.Add(Coupon("YZ5000", 5000, 20000, 0));
                PosPay[] pay = new PosPay[1];
                PosCardYZ[] card = new PosCardYZ[1];
                bool[] added = new bool[1];
                int bill = 0;
                string answer = null;
                decimal offered = 0;
                ui.Then(() => { bill = pm().ItemId; });
                PayByCard(ui, pm, pay, 4, 259m, card, added);
                ui.Then(() =>
                  {
                      answer = CheckCard(card[0], "YZ5000");
                      offered = UiScript.Find<NumericUpDown>(card[0], "nPrice").Value;
                      UiScript.Find<Button>(card[0], "btOK").PerformClick();
                  })
                  .Then(() => added[0] && Modal<PosCardYZ>() == null);
                PayRestInCash(ui, pay, pm, () => bill, 209m);

                Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal("可以使用", answer);
                Assert.Equal(50m, offered);
                AssertSavedPays(bill, 209m, 5, 50m, "YZ5000");
                // Checked, then redeemed once, for store 1.
                Assert.Equal(new[] { "/open/gateway/CouponQueryRest/v1", "/open/gateway/CouponVerifyRest/v1" }, yz.Requests.ConvertAll(r => r.Path).ToArray());
                Assert.Equal(1, (int)yz.Coupons[0]["status"]);
                Assert.Equal("1", (string)yz.Coupons[0]["storeId"]);
            }
            finally { Ui.DB.ExecuteNonQueryStr("delete from yzapi where cid=1"); }
        }

        /// <summary>
        /// The coupon rules: a code the gateway doesn't know, a coupon already redeemed and one whose
        /// threshold (满 500) the bill doesn't reach are refused in the coupon window with the gateway's
        /// or the server's reason; a coupon of 20 can't pay 25; and a coupon redeemed elsewhere between
        /// the check and the payment's 确定 fails its redemption, so the bill is not saved.
        /// </summary>
        [Fact]
        public void CouponRulesUnknownUsedThresholdOverValueAndRedeemedMeanwhile()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            using (YzGateway yz = Yz())
            try
            {
                yz.Coupons.Add(Coupon("YZ3000", 3000, 0, 1));
                yz.Coupons.Add(Coupon("YZ8000", 8000, 50000, 0));
                yz.Coupons.Add(Coupon("YZ2000", 2000, 0, 0));
                PosPay[] pay = new PosPay[1];
                PosCardYZ[] card = new PosCardYZ[1];
                bool[] added = new bool[1];
                List<string> answers = new List<string>();
                bool shut = false;
                PayByCard(ui, pm, pay, 4, 259m, card, added);
                ui.Then(() =>
                  {
                      foreach (string code in new[] { "NOSUCH", "YZ3000", "YZ8000", "YZ2000" }) answers.Add(CheckCard(card[0], code));
                      UiScript.Find<NumericUpDown>(card[0], "nPrice").Value = 25m;
                      card[0].BeginInvoke(new Action(() => UiScript.Find<Button>(card[0], "btOK").PerformClick()));
                  })
                  .ThenMessage()
                  .Then(() => { shut = Modal<PosCardYZ>() == null; UiScript.Find<NumericUpDown>(card[0], "nPrice").Value = 20m; UiScript.Find<Button>(card[0], "btOK").PerformClick(); })
                  .Then(() => added[0] && Modal<PosCardYZ>() == null)
                  .Then(() =>
                  {
                      UiScript.Find<ComboBox>(pay[0], "cbPayType").SelectedIndex = 0;     // 现金
                      Call(pay[0], "AddPay", 239m);
                      lock (yz.Coupons) yz.Coupons[2]["status"] = 1;                         // used at another till
                      pay[0].BeginInvoke(new Action(() => UiScript.Find<Button>(pay[0], "btOK").PerformClick()));
                  })
                  .ThenMessage().ThenMessage()
                  .Then(() => UiScript.Find<Button>(pay[0], "btCancel").PerformClick())
                  .Then(() => Child<PosPay>(pm()) == null)
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui);

                Assert.Equal(new[] { "优惠券不存在", "优惠券已核销", "优惠券满 500 元可用", "可以使用" }, answers.ToArray());
                Assert.False(shut);
                Assert.Equal(new[] { "付款要在 0 - 20.00 之间！", "优惠券已核销", "YZ2000 核销失败！", "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal(0, Func.ConvertInt(Scalar("select status from tmpretail where id=:1", pm().ItemId)));
                Assert.Equal("0", Scalar("select count(1) from tmpretailpay where masterid=:1", pm().ItemId));
            }
            finally { Ui.DB.ExecuteNonQueryStr("delete from yzapi where cid=1"); }
        }

        /// <summary>
        /// 自提核销 on a self-fetch line of a YZ order (module 20241 有赞自提): 修改 on the line, type the
        /// customer's pickup code, then 其他 - 自提核销. The server checks the code at the YZ gateway
        /// (GetSelfFetch: unused and of this order) and redeems it for the user (SetSelfFetch); the line is
        /// marked picked up and handed over (YZRETAILDT_SUBMIT).
        /// </summary>
        [Fact]
        public void SelfFetchCodeRedeemedFromTheLinesToolbar()
        {
            Till();
            using (YzGateway yz = Yz())
            try
            {
                yz.SelfFetches.Add(new JObject { ["code"] = "Z123456", ["tid"] = "E20261201001", ["status"] = 0 });
                DataEdit[] edit = new DataEdit[1];
                UiScript ui = new UiScript();
                ui.Then(() => FormMain.Instance.Visible);
                OpenDoc(ui, 20241, "E20261201001", edit);
                ui.Then(() =>
                  {
                      edit[0].B.GetPanel("SELFFETCHCODE").Controls[0].Text = "Z123456";
                      ToolStripDropDownButton others = null;
                      foreach (ToolStrip ts in Descendants<ToolStrip>(edit[0]))
                          if (ts.Items.ContainsKey("btOthers")) others = (ToolStripDropDownButton)ts.Items["btOthers"];
                      foreach (ToolStripItem it in others.DropDownItems) if (it.Text == "自提核销") it.PerformClick();
                  })
                  .Then(() => Idle(edit[0]) && Scalar("select status from yzretaildt where id=:1", 1) == "2")
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui);

                Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal("1", Scalar("select selfok from yzretaildt where id=:1", 1));
                Assert.Equal(new[] { "/open/gateway/SelfFetchQueryRest/v1", "/open/gateway/SelfFetchVerifyRest/v1" }, yz.Requests.ConvertAll(r => r.Path).ToArray());
                Assert.Equal(1, (int)yz.SelfFetches[0]["status"]);
                Assert.Equal("000", (string)yz.SelfFetches[0]["operator"]);
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update yzretaildt set selfok=0, status=1, selffetchcode='', submittime=null where id=:1", 1);
                Ui.DB.ExecuteNonQueryStr("delete from yzapi where cid=1");
            }
        }

            // ------------------------------------------------------------------ stored-value card (PosCard, sql/64_poscard.sql)

        /// <summary>
        /// A sale paid partly by the store's stored-value card: in the payment window (F5) the pay type 储值卡 opens
        /// the card window (PosCard); 校验 checks card C0001 on the server (PosCardChkById), which offers the whole
        /// 259 due (balance 300); the cashier lowers it to 100, takes it with 确定 and pays the rest in cash. The
        /// bill is saved with the card's number on its card payment, and its save takes the 100 off the card.
        /// </summary>
        [Fact]
        public void CardPaymentThroughPosPayTakesItOffTheBalance()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            try
            {
                PosPay[] pay = new PosPay[1];
                PosCard[] card = new PosCard[1];
                bool[] added = new bool[1];
                int bill = 0;
                string answer = null;
                decimal offered = 0;
                ui.Then(() => { bill = pm().ItemId; });
                PayByCard(ui, pm, pay, 5, 259m, card, added);
                ui.Then(() =>
                  {
                      answer = CheckCard(card[0], "C0001");
                      NumericUpDown price = UiScript.Find<NumericUpDown>(card[0], "nPrice");
                      offered = price.Value;
                      price.Value = 100m;
                      UiScript.Find<Button>(card[0], "btOK").PerformClick();
                  })
                  .Then(() => added[0] && Modal<PosCard>() == null);
                PayRestInCash(ui, pay, pm, () => bill, 159m);

                Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal("有效", answer);
                Assert.Equal(259m, offered);
                AssertSavedPays(bill, 159m, 6, 100m, "C0001");
                Assert.Equal(200m, Func.ConvertMoney(Scalar("select amount from defcard where docno=:1", "C0001")));
            }
            finally { Ui.DB.ExecuteNonQueryStr("update defcard set amount=:1 where docno=:2", 300, "C0001"); }
        }

        /// <summary>
        /// The card rules: an unknown number and a stopped card are refused in the card window with the server's
        /// reason; a card of balance 20 offers 20 and can't pay 25; with card passwords on (3972) the window asks
        /// for the password and a wrong one is refused; a card spent at another till between the check and the
        /// payment's 确定 fails the bill's save (balance too low), so neither the bill nor the card changes.
        /// </summary>
        [Fact]
        public void CardRulesUnknownStoppedOverBalanceWrongPasswordAndSpentMeanwhile()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            try
            {
                PosPay[] pay = new PosPay[1];
                PosCard[] card = new PosCard[1];
                bool[] added = new bool[1];
                List<string> answers = new List<string>();
                InputBox box = null;
                bool shut = false;
                PayByCard(ui, pm, pay, 5, 259m, card, added);
                ui.Then(() =>
                  {
                      foreach (string code in new[] { "NOSUCH", "C0003", "C0002" }) answers.Add(CheckCard(card[0], code));
                      UiScript.Find<NumericUpDown>(card[0], "nPrice").Value = 25m;
                      card[0].BeginInvoke(new Action(() => UiScript.Find<Button>(card[0], "btOK").PerformClick()));
                  })
                  .ThenMessage()
                  .Then(() =>
                  {
                      shut = Modal<PosCard>() == null;
                      CardPassword("1");
                      UiScript.Find<TextBox>(card[0], "txDocNo").Text = "C0001";
                      card[0].BeginInvoke(new Action(() => UiScript.Find<Button>(card[0], "btChk").PerformClick()));
                  })
                  .Then(() => (box = Modal<InputBox>() as InputBox) != null)
                  .Then(() => { box.txtInput.Text = "654321"; UiScript.Find<Button>(box, "btnOK").PerformClick(); })
                  .Then(() => Modal<InputBox>() == null && UiScript.Find<TextBox>(card[0], "lbRst").Text != "有效")
                  .Then(() =>
                  {
                      answers.Add(UiScript.Find<TextBox>(card[0], "lbRst").Text);
                      CardPassword("0");
                      CheckCard(card[0], "C0002");
                      UiScript.Find<Button>(card[0], "btOK").PerformClick();
                  })
                  .Then(() => added[0] && Modal<PosCard>() == null)
                  .Then(() =>
                  {
                      UiScript.Find<ComboBox>(pay[0], "cbPayType").SelectedIndex = 0;     // 现金
                      Call(pay[0], "AddPay", 239m);
                      Ui.DB.ExecuteNonQueryStr("update defcard set amount=:1 where docno=:2", 5, "C0002");   // spent at another till
                      pay[0].BeginInvoke(new Action(() => UiScript.Find<Button>(pay[0], "btOK").PerformClick()));
                  })
                  .ThenMessage()
                  .Then(() => UiScript.Find<Button>(pay[0], "btCancel").PerformClick())
                  .Then(() => Child<PosPay>(pm()) == null)
                  .Then(() => FormMain.Instance.Close());
                RunMain(ui);

                Assert.Equal(new[] { "无效：卡号 NOSUCH 不存在", "无效：卡已停用", "有效", "无效：密码错误" }, answers.ToArray());
                Assert.False(shut);
                Assert.Equal(new[] { "付款要在 0 - 20.00 之间！", "储值卡 C0002 余额不足！", "是否要退出系统？" }, ui.Messages.ToArray());
                Assert.Equal(0, Func.ConvertInt(Scalar("select status from tmpretail where id=:1", pm().ItemId)));
                Assert.Equal("0", Scalar("select count(1) from tmpretailpay where masterid=:1", pm().ItemId));
                Assert.Equal(5m, Func.ConvertMoney(Scalar("select amount from defcard where docno=:1", "C0002")));
            }
            finally
            {
                CardPassword("0");
                Ui.DB.ExecuteNonQueryStr("update defcard set amount=:1 where docno=:2", 20, "C0002");
            }
        }

        /// <summary>Turns the card password check (flag 3972) on ("1") or off ("0"), on the server and in the client's cache.</summary>
        static void CardPassword(string on)
        {
            Ui.DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where cid=1 and parmcode=3972", on);
            Ui.FM.RemoveVar(3972);
        }

        /// <summary>
        /// 换购: a sale of 259 reaches the promotion 满250换购T恤 once; F4 opens its add-on window (DisEditEx). A SKU
        /// outside the promotion is refused; a T-shirt of style S2601 is staged, 执行 shows, and 执行 puts it on the
        /// bill at half its price under the promotion.
        /// </summary>
        [Fact]
        public void F4AddsAPromotionsAddOnAtItsPrice()
        {
            Func<PosMain> pm;
            UiScript ui = OpenPos(out pm);
            DisEditEx dis = null;
            string title = null;
            ui.Then(() => Scan(pm(), "J200-02-30"))
              .Then(() => Lines(pm()) == 1)
              .Then(() => pm().ItemClicked("F4"))
              .Then(() => (dis = Child<DisEditEx>(pm())) != null)
              .Then(() =>
              {
                  title = UiScript.Find<Label>(dis, "lbTitle").Text;
                  UiScript.Find<TextBox>(dis, "txSku").Text = "T100-01-M";
                  dis.BeginInvoke(new Action(() => Call(dis, "txSku_KeyDown", null, new KeyEventArgs(Keys.Return))));
              })
              .ThenMessage()
              .Then(() =>
              {
                  UiScript.Find<TextBox>(dis, "txSku").Text = "S2601-01-M";
                  Call(dis, "txSku_KeyDown", null, new KeyEventArgs(Keys.Return));
              })
              .Then(() => UiScript.Find<Button>(dis, "btOK").Visible)
              .Then(() => UiScript.Find<Button>(dis, "btOK").PerformClick())
              .Then(() => Child<DisEditEx>(pm()) == null && Lines(pm()) == 2)
              .Then(() => FormMain.Instance.Close());
            RunMain(ui);

            Assert.Equal("换购商品 - 满250换购T恤", title);
            Assert.Equal(new[] { "条码 T100-01-M 不是本促销的换购商品！", "是否要退出系统？" }, ui.Messages.ToArray());
            DataRow r = Row("select d.fprice, d.disid from tmpretaildt d, defsku k where k.id=d.skuid and d.masterid=:1 and k.sku=:2",
                pm().ItemId, "S2601-01-M");
            Assert.Equal(49.5m, Func.ConvertMoney(r["FPRICE"]));
            Assert.Equal(1, Func.ConvertInt(r["DISID"]));
        }
    }
}
