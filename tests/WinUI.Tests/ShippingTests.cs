using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using OutsideApis;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// Shipping (stubs/AppServer/sql/A7_shipping.sql), from the menu 业务管理 - 销售管理 - 发货管理:
    /// 发货单 (table 92) made from WMS orders and from customer orders, merged into a box document,
    /// packed box by box with the scan shortcut codes, box codes found by scanning, and the packing-list
    /// prints of 发货单, 进货单, 采购单 and 团购单, whose previews hold the rows of the boxes chosen.
    /// </summary>
    public class ShippingTests
    {
        const int WmsOrders = 30002, OrderShipping = 30003, Shipments = 30004, BoxCodes = 30006, GroupBuys = 30007;
        const int Receipts = 20121, Purchases = 147;

        /// <summary>IMPBUS_DO: the ticked WMS orders each become a 发货单 with the order's lines, shown in the refreshed list.</summary>
        [Fact]
        public void WmsOrdersBecomeShipmentsWithTheirLines()
        {
            List<string> asked = new List<string>();
            DataList list = null;
            UiScript ui = DocHelperTests.RunModule(WmsOrders, (main, u) => u
                .Then(() => (list = Loaded(WmsOrders)) != null && Row(list.B.Grid, "70002") > 0)
                .Then(() =>
                {
                    Tick(list.B.Grid, Row(list.B.Grid, "70001"));
                    Tick(list.B.Grid, Row(list.B.Grid, "70002"));
                    AnswerYes(asked, "确定要");
                    Others(list, "WMS出库单生成发货单");
                })
                .Then(() => Scalar("select count(1) from busout where wmshid in (3001, 3002)") == "2")
                .Then(() => Loaded(WmsOrders) != null && Row(list.B.Grid, "FH", 4) > 0));

            Assert.Empty(ui.Messages);
            Assert.Equal(new[] { "确定要WMS出库单生成发货单 2 条？" }, asked);
            Assert.Equal("S2601-01-S:2 S2601-01-M:1", Lines("busoutdt", "(select id from busout where wmshid = 3001)"));
            Assert.Equal("S2602-03-L:3", Lines("busoutdt", "(select id from busout where wmshid = 3002)"));
            Assert.Equal("WMS:70001", Scalar("select origin from busout where wmshid = 3001"));
        }

        /// <summary>BUSOUT_JOINS (发货开单): the ticked orders of one customer become one 发货单, opened in its edit form.</summary>
        [Fact]
        public void OrdersOfOneCustomerShipAsOneNewShipment()
        {
            List<string> asked = new List<string>();
            DataList list = null;
            DataEdit edit = null;
            UiScript ui = DocHelperTests.RunModule(OrderShipping, (main, u) => u
                .Then(() => (list = Loaded(OrderShipping)) != null && Row(list.B.Grid, "DH3002") > 0)
                .Then(() =>
                {
                    Tick(list.B.Grid, Row(list.B.Grid, "DH3001"));
                    Tick(list.B.Grid, Row(list.B.Grid, "DH3002"));
                    AnswerYes(asked, "确定要");
                    Others(list, "发货开单");
                })
                .Then(() => (edit = Edit(main, 92)) != null));

            Assert.Empty(ui.Messages);
            Assert.Equal(new[] { "确定要发货开单 2 条？" }, asked);
            int id = edit.ItemId;
            Assert.Equal("DH3001,DH3002", Scalar("select origin from busout where id = :1", id));
            Assert.Equal("S2601-01-S:7 S2601-01-M:2", Lines("busoutdt", id.ToString()));
            Assert.Equal("0", Scalar("select count(1) from busbespeakdt where masterid in (3001, 3002) and qty > qtyref"));
        }

        /// <summary>BUSOUT_BOXJOINS (合并装箱): the ticked 发货单 go into a new box document (794), which opens.</summary>
        [Fact]
        public void TickedShipmentsMergeIntoABoxDocument()
        {
            List<string> asked = new List<string>();
            DataList list = null;
            DataEdit edit = null;
            UiScript ui = DocHelperTests.RunModule(Shipments, (main, u) => u
                .Then(() => (list = Loaded(Shipments)) != null && Row(list.B.Grid, "FH3005") > 0)
                .Then(() =>
                {
                    Tick(list.B.Grid, Row(list.B.Grid, "FH3004"));
                    Tick(list.B.Grid, Row(list.B.Grid, "FH3005"));
                    AnswerYes(asked, "确定要");
                    Others(list, "合并装箱");
                })
                .Then(() => (edit = Edit(main, 794)) != null));

            Assert.Empty(ui.Messages);
            int id = edit.ItemId;
            Assert.Equal("FH3004,FH3005|3.00|1", Scalar("select outs || '|' || qty || '|' || boxes from busboxjoin where id = :1", id));
            Assert.Equal("2", Scalar("select count(1) from busout where boxjoinid = :1", id));
        }

        /// <summary>BUSOUT_BOXSEL: 打印选中箱单 of a 发货单 previews the lines of the box of the ticked row only.</summary>
        [Fact]
        public void ShipmentBoxSelPreviewsTheTickedBox()
        {
            DataTable rows = OnDoc(Shipments, "FH3001", (main, edit, u) => u
                .Then(() => TickId(Page(edit(), "装箱明细"), 3002))
                .Then(() => Others(edit(), "打印选中箱单")), "装箱单");
            Assert.Equal("FH3001:2:S2601-01-M:1", Text(rows));
        }

        /// <summary>BUSOUT_BOXALL: a 发货单 without boxes is packed into box 1 first; the whole-document print previews it.</summary>
        [Fact]
        public void ShipmentBoxAllPacksAnUnpackedShipmentAndPreviewsIt()
        {
            DataTable rows = OnDoc(Shipments, "FH3002", (main, edit, u) => u
                .Then(() => Others(edit(), "打印整单箱单")), "整单箱单");
            Assert.Equal("FH3002:1:S2602-03-M:4", Text(rows));
            Assert.Equal("1:111:4", Scalar("select string_agg(boxno || ':' || skuid || ':' || qty::int, ' ') from busbox where masterid = 3002"));
        }

        /// <summary>PRINTSEL: the action names the box table (FkId 797) and the template (箱唛): one row per ticked box.</summary>
        [Fact]
        public void PrintSelPreviewsTheLabelOfTheTickedBox()
        {
            DataTable rows = OnDoc(Shipments, "FH3001", (main, edit, u) => u
                .Then(() => TickId(Page(edit(), "装箱明细"), 3001))
                .Then(() => Others(edit(), "箱唛")), "箱唛");
            Assert.Equal("FH3001:1:2", Text(rows));
        }

        /// <summary>
        /// BUSBOX_SHORTCUT sets the two scan codes; scanned into the 发货单's boxes (797) the first prints the
        /// 发货单 on the packing station's printer and presses 打印并装新箱 (the next scan goes into box 2), the
        /// second 打印并装箱完成; each closed box gets its box code. The station prints to a cloud printer (print
        /// setting YM:, the cloud stand-in), so the edit form stays in front for the buttons.
        /// </summary>
        [Fact]
        public void ShortcutCodesPrintAndCloseTheBoxesWhileScanning()
        {
            DataEdit doc = null;
            UiScript ui = null;
            int printed = OnPrinter(ym =>
            {
                ui = DocHelperTests.RunModule(Shipments, (main, u) => u
                    .Then(() => OpenDoc(Shipments, "FH3003"))
                    .Then(() => (doc = Doc(Shipments)) != null)
                    .Then(() => Later(main, () => Others(doc, "装箱快捷码")))
                    .Then(() => Answer("#NEXT30#"))
                    .Then(() => Answer("#DONE30#"))
                    .Then(() => Page(doc, "装箱明细") != null)
                    .Then(() => Scan(doc, "装箱明细", "S2601-01-S"))
                    .Then(() => Scalar("select count(1) from busbox where masterid = 3003") == "1")
                    .Then(() => Scan(doc, "装箱明细", "#NEXT30#"))
                    .Then(() => Scalar("select boxno from busout where id = 3003") == "2" && Idle(doc))
                    .Then(() => Scan(doc, "装箱明细", "S2601-01-S"))
                    .Then(() => Scalar("select count(1) from busbox where masterid = 3003") == "2")
                    .Then(() => Scan(doc, "装箱明细", "#DONE30#"))
                    .Then(() => Scalar("select boxdone from busout where id = 3003") == "1" && Idle(doc)));
                lock (ym.Jobs) return ym.Jobs.Count;
            });

            // Each pressed button reports its procedure's end.
            Assert.Equal(new[] { "操作完成！", "操作完成！" }, ui.Messages);
            Assert.Equal(2, printed);
            Assert.Equal("#NEXT30#|#DONE30#", Const.BOXSHORTCUT + "|" + Const.BOXSHORTCUT2);
            Assert.Equal("1:101:1 2:101:1", Scalar("select string_agg(boxno || ':' || skuid || ':' || qty::int, ' ' order by boxno) from busbox where masterid = 3003"));
            Assert.Equal("FH3003-1:1 FH3003-2:1", Scalar("select string_agg(masterid || ':' || qty::int, ' ' order by boxno) from defbox where docid = 3003 and tableid = 797"));
        }

        /// <summary>The 进货单's boxes (828) take the shortcut codes too, with their own buttons BUSBOXIN_NEXT/_DONE.</summary>
        [Fact]
        public void ReceiptBoxesTakeTheShortcutCodes()
        {
            DataEdit doc = null;
            UiScript ui = null;
            int printed = OnPrinter(ym =>
            {
                ui = DocHelperTests.RunModule(Receipts, (main, u) => u
                    .Then(() => { Const.BOXSHORTCUT = "#NEXT30IN#"; Const.BOXSHORTCUT2 = "#DONE30IN#"; return OpenDoc(Receipts, "JH0002"); })
                    .Then(() => (doc = Doc(Receipts)) != null && Page(doc, "进货装箱") != null)
                    .Then(() => Scan(doc, "进货装箱", "#NEXT30IN#"))
                    .Then(() => Scalar("select boxno from busin where id = 2") == "2" && Idle(doc))
                    .Then(() => Scan(doc, "进货装箱", "S2602-03-L"))
                    .Then(() => Scalar("select count(1) from busboxin where masterid = 2") == "2")
                    .Then(() => Scan(doc, "进货装箱", "#DONE30IN#"))
                    .Then(() => Scalar("select boxdone from busin where id = 2") == "1" && Idle(doc)));
                lock (ym.Jobs) return ym.Jobs.Count;
            });

            Assert.Equal(new[] { "操作完成！", "操作完成！" }, ui.Messages);
            Assert.Equal(2, printed);
            Assert.Equal("1:112:1 2:112:1", Scalar("select string_agg(boxno || ':' || skuid || ':' || qty::int, ' ' order by boxno) from busboxin where masterid = 2"));
            Assert.Equal("JH0002-1 JH0002-2", Scalar("select string_agg(masterid, ' ' order by boxno) from defbox where docid = 2 and tableid = 828"));
        }

        /// <summary>BUSIN_BOXSEL: 打印选中箱单 of a 进货单 previews the ticked box of its 进货装箱 page.</summary>
        [Fact]
        public void ReceiptBoxSelPreviewsTheTickedBox()
        {
            DataTable rows = OnDoc(Receipts, "JH0001", (main, edit, u) => u
                .Then(() => TickId(Page(edit(), "进货装箱"), 3002))
                .Then(() => Others(edit(), "打印选中箱单")), "进货装箱单");
            Assert.Equal("JH0001:2:S2601-01-M:2", Text(rows));
        }

        /// <summary>BUSIN_BOXALL: the whole 进货单's boxes, not another receipt's.</summary>
        [Fact]
        public void ReceiptBoxAllPreviewsAllItsBoxes()
        {
            DataTable rows = OnDoc(Receipts, "JH0001", (main, edit, u) => u
                .Then(() => Others(edit(), "打印整单箱单")), "进货整单箱单");
            Assert.Equal("JH0001:1:S2601-01-S:3 JH0001:2:S2601-01-M:2", Text(rows));
        }

        /// <summary>BUSPUR_BOXALL: the 采购单's planned boxes (BUSBOXPREDT).</summary>
        [Fact]
        public void PurchaseBoxAllPreviewsItsPlannedBoxes()
        {
            DataTable rows = OnDoc(Purchases, "CG0001", (main, edit, u) => u
                .Then(() => Others(edit(), "打印整单箱单")), "采购预装箱单");
            Assert.Equal("CG0001:1:S2601-01-S:6 CG0001:2:S2601-02-S:4", Text(rows));
        }

        /// <summary>BUSVIP_BOXSEL: box numbers typed as 1-2,4 (BusVip_Page) print those boxes' lines.</summary>
        [Fact]
        public void GroupBuyBoxSelPrintsTheBoxNumbersTyped()
        {
            DataTable rows = OnDoc(GroupBuys, "TG3001", (main, edit, u) => u
                .Then(() => Later(main, () => Others(edit(), "打印选中箱单")))
                .Then(() => Answer("1-2，4")), "团购箱单");
            Assert.Equal("TG3001:1:S2601-01-S:3 TG3001:2:S2601-01-M:2 TG3001:4:S2601-02-M:1", Text(rows));
        }

        /// <summary>BUSVIP_BOXALL: all boxes of the 团购单.</summary>
        [Fact]
        public void GroupBuyBoxAllPreviewsAllItsBoxes()
        {
            DataTable rows = OnDoc(GroupBuys, "TG3001", (main, edit, u) => u
                .Then(() => Others(edit(), "打印整单箱单")), "团购整单箱单");
            Assert.Equal(4, rows.Rows.Count);
            Assert.DoesNotContain("TG3002", Text(rows));
        }

        /// <summary>DEFBOX_SCAN: 扫描箱码 in the 箱码 list opens the box whose code was scanned.</summary>
        [Fact]
        public void ScannedBoxCodeOpensItsBox()
        {
            DataList list = null;
            DataEdit edit = null;
            UiScript ui = DocHelperTests.RunModule(BoxCodes, (main, u) => u
                .Then(() => (list = Loaded(BoxCodes)) != null && Row(list.B.Grid, "FH3001-2") > 0)
                .Then(() => Later(main, () => Others(list, "扫描箱码")))
                .Then(() => Answer("FH3001-2"))
                .Then(() => (edit = Edit(main, 3010)) != null));

            Assert.Empty(ui.Messages);
            Assert.Equal(3002, edit.ItemId);
        }

        /// <summary>DEFBOX_SCAN2 on a box's edit form: DEFBOX_CHECK counts and checks the open box, then the scanned code's box is shown in its place.</summary>
        [Fact]
        public void CheckThenScanMarksTheBoxCheckedAndShowsTheScannedOne()
        {
            DataEdit edit = null;
            UiScript ui = DocHelperTests.RunModule(BoxCodes, (main, u) => u
                .Then(() => OpenDoc(BoxCodes, "FH3001-1"))
                .Then(() => (edit = Doc(BoxCodes)) != null)
                .Then(() => Later(main, () => Others(edit, "复核并扫描")))
                .Then(() => Answer("FH3001-2"))
                .Then(() => edit.ItemId == 3002 && Idle(edit)));

            Assert.Empty(ui.Messages);
            Assert.Equal("2:2", Scalar("select status || ':' || checkqty::int from defbox where id = 3001"));
            Assert.Equal("1", Scalar("select status from defbox where id = 3002"));
        }

        /// <summary>
        /// The rules the jobs rest on: box prints need their box page (请选择要打印的装箱单！), unknown box numbers
        /// and codes are refused (找不到相关箱号！, 找不到箱码), 发货开单 takes one customer's orders only, and an
        /// empty box is not closed.
        /// </summary>
        [Fact]
        public void RefusalsOfTheShippingActions()
        {
            List<string> asked = new List<string>();
            string empty = null;
            UiScript sel = DocHelperTests.RunModule(Shipments, (main, u) => u
                .Then(() => OpenDoc(Shipments, "FH3001"))
                .Then(() => Doc(Shipments) != null && Page(Doc(Shipments), "发货明细") != null)
                .Then(() => Others(Doc(Shipments), "打印选中箱单"))
                .Then(() => u.Messages.Count == 1)
                .Then(() => All<Button>(Doc(Shipments)).First(b => b.Text == "打印并装新箱").PerformClick())
                .Then(() => (empty = WaitError(UiScript.Find<UserWait>(Doc(Shipments) ?? All<DataEdit>(main).First(), "userWait1"))) != null));
            Assert.Equal(new[] { "请选择要打印的装箱单！" }, sel.Messages);
            Assert.Contains("第3箱还没有装货", empty);
            Assert.Equal("0", Scalar("select count(1) from defbox where docid = 3001 and boxno = 3"));

            UiScript vip = DocHelperTests.RunModule(GroupBuys, (main, u) => u
                .Then(() => OpenDoc(GroupBuys, "TG3001"))
                .Then(() => Doc(GroupBuys) != null)
                .Then(() => Later(main, () => Others(Doc(GroupBuys), "打印选中箱单")))
                .Then(() => Answer("5-6"))
                .Then(() => u.Messages.Count == 1)
                .Then(() => Later(main, () => Others(Doc(GroupBuys), "打印选中箱单")))
                .Then(() => Answer("x-3"))
                .Then(() => u.Messages.Count == 2));
            Assert.Equal(new[] { "找不到相关箱号！", "x 不是有效箱号！" }, vip.Messages);

            UiScript code = DocHelperTests.RunModule(BoxCodes, (main, u) => u
                .Then(() => Loaded(BoxCodes) != null)
                .Then(() => Later(main, () => Others(Loaded(BoxCodes), "扫描箱码")))
                .Then(() => Answer("NOBOX"))
                .Then(() => u.Messages.Count == 1));
            Assert.Equal(new[] { "找不到箱码 NOBOX" }, code.Messages);

            DataList list = null;
            UiScript ship = DocHelperTests.RunModule(OrderShipping, (main, u) => u
                .Then(() => (list = Loaded(OrderShipping)) != null && Row(list.B.Grid, "DH3003") > 0)
                .Then(() =>
                {
                    Tick(list.B.Grid, Row(list.B.Grid, "DH3003"));
                    Tick(list.B.Grid, Row(list.B.Grid, "DH3001"));
                    AnswerYes(asked, "确定要");
                    Others(list, "发货开单");
                })
                .Then(() => u.Messages.Count == 1));
            Assert.Contains("所选订单不是同一客户", ship.Messages[0]);
            Assert.Equal("0", Scalar("select count(1) from busout where origin like '%DH3003%'"));
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>
        /// Opens the module, its record billNo with 修改, plays the steps on the edit form and returns the rows
        /// of the preview through the template named pname.
        /// </summary>
        static DataTable OnDoc(int mod, string billNo, Func<FormMain, Func<DataEdit>, UiScript, UiScript> steps, string pname)
        {
            DataEdit edit = null;
            DataTable rows = null;
            UiScript ui = DocHelperTests.RunModule(mod, (main, u) =>
            {
                u.Then(() => OpenDoc(mod, billNo)).Then(() => (edit = Doc(mod)) != null);
                steps(main, () => edit, u);
                u.Then(() => (rows = Preview(main, pname)) != null);
            });
            Assert.Empty(ui.Messages);
            Assert.NotNull(rows);
            return rows;
        }

        /// <summary>
        /// Runs act with the user's print setting (3100) on the cloud printer YM:YM030 of the cloud stand-in
        /// (company parameter 6014); restores both.
        /// </summary>
        static int OnPrinter(Func<JolimarkCloud, int> act)
        {
            Backstage.SignIn();
            using (JolimarkCloud ym = new JolimarkCloud(18460, "ym-app-0001", "ym-key-0001"))
            {
                ym.Devices["YM030"] = true;
                try
                {
                    Func.UI.DB.ExecuteNonQueryStr("update sysparm set parmvalue=:1 where cid=:2 and parmcode=:3", ym.Url.TrimEnd('/'), 1, 6014);
                    // as the user's settings window saves it
                    Func.UI.FM.SetSysVar(3100, "YM:YM030");
                    return act(ym);
                }
                finally
                {
                    Func.UI.DB.ExecuteNonQueryStr("update sysparm set parmvalue=null where cid=:1 and parmcode in (6014, 6017, 6018)", 1);
                    Func.UI.FM.SetSysVar(3100, "");
                }
            }
        }

        static DataList Loaded(int mod)
        {
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == mod && f.Visible)
                {
                    DataList l = (DataList)f;
                    return l.B != null && l.B.DataTable != null && Idle(l) ? l : null;
                }
            return null;
        }

        /// <summary>The text of a wait overlay when it shows an error, else null.</summary>
        static string WaitError(UserWait w)
        {
            if (!w.Visible) return null;
            Control[] close = w.Controls.Find("btClose", true), msg = w.Controls.Find("txMsg", true);
            return close.Length > 0 && close[0].Visible && msg.Length > 0 ? msg[0].Text : null;
        }

        static bool Idle(Form f)
        {
            return !UiScript.Find<UserWait>(f, "userWait1").Visible;
        }

        /// <summary>The grid row with a cell holding text (or starting with it, given a length), else 0.</summary>
        static int Row(FlexCell.Grid g, string text, int prefix = 0)
        {
            for (int r = 1; r < g.Rows; r++)
                for (int c = 2; c < g.Cols; c++)
                {
                    string s = g.Cell(r, c).Text;
                    if (s == text || (prefix > 0 && s.Length >= prefix && s.StartsWith(text))) return r;
                }
            return 0;
        }

        /// <summary>Ticks a row's check cell, as a user's click on it does.</summary>
        static void Tick(FlexCell.Grid g, int r)
        {
            g.Cell(r, 2).SetFocus();
            g.Cell(r, 1).Text = "1";
        }

        /// <summary>Ticks the row of a page whose id (column 2) is id.</summary>
        internal static bool TickId(FlexCell.Grid page, int id)
        {
            if (page == null) return false;
            int r = Row(page, id.ToString());
            if (r == 0) return false;
            Tick(page, r);
            return true;
        }

        static bool OpenDoc(int mod, string billNo)
        {
            DataList l = Loaded(mod);
            if (l == null) return false;
            int r = Row(l.B.Grid, billNo);
            if (r == 0) return false;
            l.B.Grid.Cell(r, 2).SetFocus();
            Click(Tool(l, "btUpdate"));
            return true;
        }

        static DataEdit Doc(int mod)
        {
            DataList l = null;
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == mod && f.Visible) l = (DataList)f;
            DataEdit e = l == null ? null : All<DataEdit>(l).FirstOrDefault(x => !x.IsDisposed && x.Visible);
            return e != null && e.B != null && Idle(e) ? e : null;
        }

        /// <summary>A loaded edit form of table tableId anywhere in the main window.</summary>
        static DataEdit Edit(FormMain main, int tableId)
        {
            DataEdit e = All<DataEdit>(main).FirstOrDefault(x => !x.IsDisposed && x.Visible && x.B != null && x.B.T.ID == tableId);
            return e != null && Idle(e) && e.ItemId > 0 ? e : null;
        }

        /// <summary>The grid of the edit form's page of that name (selected) once loaded, else null.</summary>
        static FlexCell.Grid Page(DataEdit e, string name)
        {
            if (e == null) return null;
            TabPage p = All<TabPage>(e).FirstOrDefault(x => x.Text == name);
            if (p == null) return null;
            ((TabControl)p.Parent).SelectedTab = p;
            SubTable sub = p.Tag as SubTable;
            return sub != null && sub.B != null && sub.B.DataTable != null ? p.Controls.OfType<FlexCell.Grid>().FirstOrDefault() : null;
        }

        /// <summary>Clicks the item with that text in the 其他 menu of a list or edit form.</summary>
        static void Others(Form form, string text)
        {
            ToolStripDropDownButton others = (ToolStripDropDownButton)UiScript.Find<ToolStrip>(form, "toolAct").Items["btOthers"];
            foreach (ToolStripItem it in others.DropDownItems)
                if (it.Text == text) { it.PerformClick(); return; }
            throw new ArgumentException("其他 has no " + text);
        }

        /// <summary>Types text into the open input box and presses OK; false while none is open.</summary>
        static bool Answer(string text)
        {
            InputBox ib = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
            if (ib == null) return false;
            ib.txtInput.Text = text;
            UiScript.Find<Button>(ib, "btnOK").PerformClick();
            return true;
        }

        /// <summary>Types a code into the scan bar of the edit form's page (once loaded) and presses Enter, as the scanner does.</summary>
        static bool Scan(DataEdit doc, string page, string code)
        {
            if (!Idle(doc) || Page(doc, page) == null) return false;
            Builder b = ((SubTable)All<TabPage>(doc).First(p => p.Text == page).Tag).B;
            ToolStripTextBox tx = (ToolStripTextBox)b._Tool.Items[1];
            tx.Text = code;
            typeof(Builder).GetMethod("txSku_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(b, new object[] { tx, new KeyEventArgs(Keys.Return) });
            return true;
        }

        /// <summary>Runs act after the current step, so the script goes on inside the modal windows it opens.</summary>
        static void Later(Control c, Action act)
        {
            c.BeginInvoke(act);
        }

        /// <summary>The rows of the open preview through template pname, once loaded.</summary>
        static DataTable Preview(FormMain main, string pname)
        {
            RdlcViewer v = All<RdlcViewer>(main).FirstOrDefault(x => x.Template != null && x.Template.PName == pname);
            ReportViewer rv = v == null ? null : All<ReportViewer>(v).FirstOrDefault();
            return rv != null && rv.LocalReport.DataSources.Count > 0 ? rv.LocalReport.DataSources[0].Value as DataTable : null;
        }

        /// <summary>A preview's rows as "billno:box:sku:qty" (the fields in their order), space-separated.</summary>
        static string Text(DataTable t)
        {
            return string.Join(" ", t.Rows.Cast<DataRow>().Select(r => string.Join(":", t.Columns.Cast<DataColumn>()
                .Where(c => c.DataType != typeof(byte[])).Select(c => r[c] is decimal ? ((decimal)r[c]).ToString("0.##") : Convert.ToString(r[c])))));
        }

        /// <summary>The lines of a document table for the record(s) given as SQL, as "sku:qty" by line.</summary>
        static string Lines(string table, string master)
        {
            return Scalar("select string_agg(k.sku || ':' || d.qty::int, ' ' order by d.id) from " + table + " d join defsku k on k.id = d.skuid where d.masterid in (" + master + ")");
        }

        static string Scalar(string sql, params object[] args)
        {
            return Func.ConvertStr(Func.UI.DB.ExecuteScalarStr(sql, args));
        }
    }
}
