using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// The document helpers as a user reaches them from the menu, against the stand-in
    /// application server (seed: stubs/AppServer/sql/A25_*.sql).
    /// </summary>
    public class DocHelperTests
    {
        static string Scalar(string sql, params object[] args) { return Func.UI.DB.ExecuteScalarStr(sql, args); }

        static void Exec(string sql, params object[] args) { Func.UI.DB.ExecuteNonQueryStr(sql, args); }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Signs in, shows a fresh main window, opens module mod from it and plays the steps (ShippingTests' too).</summary>
        internal static UiScript RunModule(int mod, Action<FormMain, UiScript> steps)
        {
            Backstage.SignIn();
            FieldInfo f = typeof(FormMain).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FormMain old = (FormMain)f.GetValue(null);
            if (old != null && !old.IsDisposed) old.Dispose();
            f.SetValue(null, null);
            FormMain main = FormMain.Instance;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible).Then(() => main.OpenModule(mod));
            steps(main, ui);
            ui.Then(() => main.Close());
            try { ui.Run(() => main.ShowDialog(), 40000); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; messages: " + string.Join(" | ", ui.Messages)); }
            ui.Messages.Remove("是否要退出系统？");
            return ui;
        }

        /// <summary>The visible list window of module modId once loaded, or null.</summary>
        static DataList ModuleDoc(int modId)
        {
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == modId && f.Visible)
                {
                    DataList l = (DataList)f;
                    return l.B != null && !UiScript.Find<UserWait>(l, "userWait1").Visible ? l : null;
                }
            return null;
        }

        /// <summary>Focuses the list's row holding text (a click on it); false while not listed.</summary>
        static bool SelectRow(DataList l, string text)
        {
            if (l == null) return false;
            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
            for (int r = 1; r < g.Rows; r++)
                for (int c = 1; c < g.Cols; c++)
                    if (g.Cell(r, c).Text == text) { g.Cell(r, c).SetFocus(); return true; }
            return false;
        }

        /// <summary>Selects the row of text in the module's list and opens it with 修改; true once done.</summary>
        static bool OpenDoc(int mod, string text)
        {
            DataList l = ModuleDoc(mod);
            if (!SelectRow(l, text)) return false;
            Click(Tool(l, "btUpdate"));
            return true;
        }

        /// <summary>The open edit form in the module's list once loaded, else null.</summary>
        static DataEdit Doc(int mod)
        {
            DataList l = ModuleDoc(mod);
            DataEdit e = l == null ? null : All<DataEdit>(l).FirstOrDefault(x => !x.IsDisposed && x.Visible);
            return e != null && e.B != null && !UiScript.Find<UserWait>(e, "userWait1").Visible ? e : null;
        }

        /// <summary>Clicks the item of that text in the 其他 menu under root, after the current step.</summary>
        static void Others(Control root, string text)
        {
            ToolStripItem it = ((ToolStripDropDownButton)Tool(root, "btOthers")).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
            root.BeginInvoke(new Action(it.PerformClick));
        }

        internal static Control EditBox(DataEdit e, string column)
        {
            PanelEx p = All<PanelEx>(e).FirstOrDefault(x => x.C.ColumnName == column);
            return p == null ? null : p.Control;
        }

        static T Open<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T && f.Visible) return (T)f;
            return null;
        }

        /// <summary>The visible window of type T, on its own or inside an open window, or null.</summary>
        static T Shown<T>() where T : Control
        {
            // The newest first: windows an earlier test left open come before this test's.
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                if (f is T && f.Visible) return (T)(Control)f;
                T inner = All<T>(f).FirstOrDefault(x => x.Visible);
                if (inner != null) return inner;
            }
            return null;
        }

        // ------------------------------------------------------------------ edit-form actions

        /// <summary>
        /// The supplier's edit form (供应商列表, module 10291), 其他 menu: 保存并继续 saves the changed phone;
        /// 保存并记账 saves the changed name and submits the supplier; 复制新增 runs its column's procedure
        /// (DOWHILE, DEFSUPPLY_COPY), which copies it with its contacts under S591-1. On S591-1, 记账并复制 runs
        /// both its procedures (DEFSUPPLY_SUBMIT|DEFSUPPLY_COPY): S591-1 is submitted and copied to S591-1-1.
        /// </summary>
        [Fact]
        public void SupplierFormSavesSubmitsAndCopies()
        {
            Backstage.SignIn();
            Exec("delete from defsupply where code like 'S591%'");
            Exec("insert into defsupply(id, cid, code, name, areaid, tel, status) values (2591, 1, 'S591', '无锡织造', 1, '0510-1', 1)");
            Exec("insert into defsupplyct(id, cid, masterid, name, tel) values (2591, 1, 2591, '王五', '0510-2')");
            bool quiet = false;
            string copy = null;
            const string Copied = "select s.name || '|' || s.tel || '|' || s.status || '|' || c.name from defsupply s join defsupplyct c on c.masterid = s.id where s.code=:1";
            try
            {
            UiScript ui = RunModule(10291, (main, u) => u
              .Then(() => OpenDoc(10291, "S591"))
              .Then(() => Doc(10291) != null && EditBox(Doc(10291), "TEL").Text == "0510-1")
              .Then(() => { EditBox(Doc(10291), "TEL").Text = "0510-9"; Others(Doc(10291), "保存并继续"); })
              .Then(() => Scalar("select tel from defsupply where id=2591") == "0510-9" && Doc(10291) != null)
              .Then(() => { EditBox(Doc(10291), "NAME").Text = "无锡织造厂"; Others(Doc(10291), "保存并记账"); })
              .Then(() => Scalar("select status from defsupply where id=2591") == "2" && Doc(10291) != null)
              .Then(() => Others(Doc(10291), "复制新增"))
              .Then(() => Scalar("select count(1) from defsupply where code='S591-1'") == "1" && Doc(10291) != null)
              .Then(() => { copy = Scalar(Copied, "S591-1"); Click(Tool(Doc(10291), "btClose")); })
              .Then(() => ModuleDoc(10291) != null && Doc(10291) == null)
              .Then(() => Click(Tool(ModuleDoc(10291), "btSearch")))
              .Then(() => OpenDoc(10291, "S591-1"))
              .Then(() => Doc(10291) != null && EditBox(Doc(10291), "NAME").Text == "无锡织造厂")
              .Then(() => { quiet = u.Messages.Count == 0; Others(Doc(10291), "记账并复制"); })
              .Then(() => Scalar("select status from defsupply where code='S591-1'") == "2"
                  && Scalar("select count(1) from defsupply where code='S591-1-1'") == "1" && Doc(10291) != null)
              .Then(() => Click(Tool(Doc(10291), "btClose"))));

            // Each procedure step says it is done.
            Assert.True(quiet);
            Assert.All(ui.Messages, m => Assert.Equal("操作完成！", m));
            Assert.Equal("无锡织造厂|0510-9|2", Scalar("select name || '|' || tel || '|' || status from defsupply where id=2591"));
            Assert.Equal("无锡织造厂|0510-9|1|王五", copy);
            Assert.Equal("无锡织造厂|0510-9|2|王五", Scalar(Copied, "S591-1"));
            Assert.Equal("无锡织造厂|0510-9|1|王五", Scalar(Copied, "S591-1-1"));
            }
            finally { Exec("delete from defsupply where code like 'S591%'"); }
        }

        /// <summary>The grid of the edit form's sub-table page of that name (selected) once loaded, else null.</summary>
        internal static FlexCell.Grid Page(DataEdit e, string name)
        {
            TabPage p = All<TabPage>(e).FirstOrDefault(x => x.Text == name);
            if (p == null) return null;
            if (((TabControl)p.Parent).SelectedTab != p) ((TabControl)p.Parent).SelectedTab = p;
            SubTable sub = p.Tag as SubTable;
            return sub != null && sub.B != null && sub.B.DataTable != null ? p.Controls.OfType<FlexCell.Grid>().FirstOrDefault() : null;
        }

        /// <summary>
        /// The other edit-form actions, each from its module: 表设计 (module 25003) - 打开连带模块 on the table
        /// BUSRATION, found by its name in the search bar, opens its module 配货单 (149) in the module editor 532
        /// (SYSTABLE_OPENMOD); 收到的消息 (module 25004) - 打开单据 on a message about supplier S593 opens that
        /// supplier (OPENMSG); purchase CG0005 (module 147) - 全矩阵 opens the full matrix of its lines
        /// (BUSDTREFMATRIX); distribution PH0001 (module 149) - 加载全部款 loads every style, so that 保存 keeps the stored lines (BUSRATION_GETALL).
        /// </summary>
        [Fact]
        public void TableMessageMatrixAndRationActions()
        {
            Backstage.SignIn();
            Exec("delete from defsupply where code='S593'");
            Exec("insert into defsupply(id, cid, code, name, areaid, tel, status) values (2593, 1, 'S593', '宁波纺织', 1, '0574-1', 1)");
            Exec("delete from sysmsg where title='供应商待审核'");
            Exec("insert into sysmsg(cid, userid, title, content, sender, isread, tableid, docid) values (1, 1, '供应商待审核', '宁波纺织', '系统管理员', 1, 1020, 2593)");
            Exec("insert into sysmsgdt(cid, masterid, userid) select 1, id, 1 from sysmsg where title='供应商待审核'");
            Exec("delete from busrationdt where masterid=1");
            Exec("insert into busrationdt(id, cid, masterid, bespeakid, skuid, qty) values (2591, 1, 1, 1, 101, 6), (2592, 1, 1, 2, 104, 3)");
            Exec("delete from buspurdt where masterid=5");
            Exec("insert into buspurdt(id, cid, masterid, skuid, qty) values (2593, 1, 5, 101, 1)");
            List<string> asked = new List<string>();
            string module = null, supplier = null;
            int matrixRows = 0;
            MatrixRef m = null;
            try
            {
            UiScript ui = RunModule(25003, (main, u) => u
              .Then(() => ModuleDoc(25003) != null)
              .Then(() => { ListTests.SearchBox(ModuleDoc(25003), "TABLENAME").Text = "BUSRATION"; Click(Tool(ModuleDoc(25003), "btSearch")); })
              .Then(() => SelectRow(ModuleDoc(25003), "BUSRATION"))
              .Then(() => Others(ModuleDoc(25003), "打开连带模块"))
              .Then(() =>
              {
                  DataEdit e = All<DataEdit>(main).FirstOrDefault(x => x.TableId == 532 && x.B != null);
                  if (e == null) return false;
                  module = e.ItemId + ":" + EditBox(e, "DISPNAME").Text;
                  return true;
              })
              .Then(() => main.OpenModule(25004))
              .Then(() => SelectRow(ModuleDoc(25004), "供应商待审核"))
              .Then(() => Others(ModuleDoc(25004), "打开单据"))
              .Then(() => Doc(25004) != null && Doc(25004).TableId == 1020 && EditBox(Doc(25004), "NAME") != null)
              .Then(() => { supplier = EditBox(Doc(25004), "CODE").Text + ":" + EditBox(Doc(25004), "NAME").Text; Click(Tool(Doc(25004), "btClose")); })
              .Then(() => main.OpenModule(147))
              .Then(() => OpenDoc(147, "CG0005"))
              .Then(() => Doc(147) != null && Page(Doc(147), "采购明细") != null)
              .Then(() => Others(Doc(147), "全矩阵"))
              .Then(() => (m = Shown<MatrixRef>()) != null && m.Visible
                  && Field<FlexCell.Grid>(m, "grid").Rows > 4)
              .Then(() => { matrixRows = Field<FlexCell.Grid>(m, "grid").Rows; Click(Field<ToolStripButton>(m, "btClose")); })
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btClose")))
              .Then(() => main.OpenModule(149))
              .Then(() => OpenDoc(149, "PH0001"))
              .Then(() => Doc(149) != null && All<BusRation>(Doc(149)).Any())
              .Then(() => Others(Doc(149), "加载全部款"))
              .Then(() => Doc(149) != null)
              .Then(() => { AnswerYes(asked, "是否保存"); Click(Tool(Doc(149), "btSave")); })
              .Then(() => asked.Count == 1 && Doc(149) != null)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("149:配货单", module);
            Assert.Equal("S593:宁波纺织", supplier);
            Assert.Equal(7, matrixRows);
            Assert.Equal(new[] { "是否保存配货量？" }, asked.ToArray());
            Assert.Equal("1:101:6 2:104:3", Scalar("select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ' order by bespeakid, skuid) from busrationdt where masterid=1"));
            Assert.Equal("9", Func.ConvertMoney(Scalar("select qty from busration where id=1")).ToString("0.##"));
            }
            finally
            {
                Exec("delete from sysmsg where title='供应商待审核'");
                Exec("delete from defsupply where code='S593'");
                Exec("delete from busrationdt where masterid=1");
            }
        }

        // ------------------------------------------------------------------ styles and sale ratios

        /// <summary>
        /// 款式资料 (module 25005): in the insert form 检查款号 refuses the taken code S2601 (DEFSTYLE_CHK) and
        /// passes S2603, which is then saved. 销售单 XS0001 (module 25006, style S2601): 其他 - 加入款号 adds the
        /// style's six SKUs to the lines (INSERT_STYLE), which the lines page then shows, and puts S2601 in the lines' scan box; on the 配码明细
        /// page 配码录入 lists the style's colours and ratios (BusSale_Ratio_Get), and the packs typed in are
        /// saved as ratio lines, which the page then shows; the sale counts their pieces.
        /// </summary>
        [Fact]
        public void StyleCheckInsertStyleAndSaleRatios()
        {
            Backstage.SignIn();
            Exec("delete from defstyle where style='S2603'");
            Exec("delete from bussaledt where masterid=1");
            Exec("delete from bussaledtrat where masterid=1");
            string scan = null, ratios = null;
            FlexCell.Grid page = null;
            BusSale_Ratio win = null;
            UiScript ui = RunModule(25005, (main, u) => u
              .Then(() => ModuleDoc(25005) != null)
              .Then(() => Click(Tool(ModuleDoc(25005), "btInsert")))
              .Then(() => Doc(25005) != null && EditBox(Doc(25005), "STYLE") != null)
              .Then(() =>
              {
                  EditBox(Doc(25005), "STYLE").Text = "S2601";
                  All<Button>(Doc(25005)).First(b => b.Text == "检查款号").PerformClick();
              })
              .Then(() =>
              {
                  EditBox(Doc(25005), "STYLE").Text = "S2603";
                  All<Button>(Doc(25005)).First(b => b.Text == "检查款号").PerformClick();
              })
              .Then(() => { EditBox(Doc(25005), "STYLENAME").Text = "针织开衫"; Click(Tool(Doc(25005), "btSave")); })
              .Then(() => Scalar("select count(1) from defstyle where style='S2603'") == "1" && Doc(25005) != null)
              .Then(() => Click(Tool(Doc(25005), "btClose")))
              .Then(() => main.OpenModule(25006))
              .Then(() => OpenDoc(25006, "XS0001"))
              .Then(() => Doc(25006) != null && Page(Doc(25006), "销售明细") != null)
              .Then(() => Others(Doc(25006), "加入款号"))
              .Then(() => Scalar("select count(1) from bussaledt where masterid=1") == "6")
              .Then(() => Page(Doc(25006), "销售明细").Rows == 6 + 2)
              .Then(() =>
              {
                  scan = All<ToolStrip>(Doc(25006)).First(t => t.Name == "toolSku").Items[1].Text;
                  return Page(Doc(25006), "配码明细") != null;
              })
              .Then(() => Others(Doc(25006), "配码录入"))
              .Then(() => (win = Shown<BusSale_Ratio>()) != null && win.Visible
                  && All<DataGridView>(win).First().Rows.Count > 0)
              .Then(() =>
              {
                  DataGridView g = All<DataGridView>(win).First();
                  ratios = string.Join("|", g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["颜色"].Value + "," + r.Cells["配码"].Value).ToArray());
                  g.Rows[0].Cells["QTY"].Value = 2m;
                  g.Rows[3].Cells["QTY"].Value = 1m;
                  All<Button>(win).First(b => b.Text == "确定").PerformClick();
              })
              .Then(() => win.IsDisposed && (page = Page(Doc(25006), "配码明细")) != null && page.Rows == 3 + 1)
              .Then(() => Click(Tool(Doc(25006), "btClose"))));

            Assert.Equal(new[] { "款号S2601已存在", "新款号不存在，可以新增" }, ui.Messages.ToArray());
            Assert.Equal("针织开衫", Scalar("select stylename from defstyle where style='S2603'"));
            Assert.Equal("101 102 103 104 105 106", Scalar("select string_agg(skuid::text, ' ' order by skuid) from bussaledt where masterid=1"));
            Assert.Equal("S2601", scan);
            Assert.Equal("白色,[A]S1M2L1|白色,[B]S1M1L1|黑色,[A]S1M2L1|黑色,[B]S1M1L1", ratios);
            Assert.Equal("11,1,1:2 11,2,2:1", Scalar("select string_agg(styleid || ',' || clrid || ',' || ratid || ':' || qty::int, ' ' order by clrid) from bussaledtrat where masterid=1"));
            Assert.Equal("11", Func.ConvertMoney(Scalar("select qty from bussale where id=1")).ToString("0.##"));
        }

        /// <summary>Types text into a tool strip box and presses Enter.</summary>
        static void Enter(ToolStripTextBox box, string text)
        {
            box.Text = text;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box.TextBox, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        // ------------------------------------------------------------------ serial numbers

        /// <summary>
        /// 提货单 TH0001 (module 25007, out of 总仓): scanning P2590-01-S (a SKU kept by serial number) on its
        /// 提货明细 page opens the serial numbers of that SKU in stock at 总仓 (OpenMatrixSN: not the one at
        /// another store, nor another SKU's, nor one sold); the two ticked become lines (AddSkuSN). A new 提货单
        /// without 发货仓 is not saved.
        /// </summary>
        [Fact]
        public void ScanPicksSerialNumbersInStock()
        {
            Backstage.SignIn();
            Exec("delete from bustakedt where masterid=1");
            Selector sel = null;
            string listed = null;
            UiScript ui = RunModule(25007, (main, u) => u
              .Then(() => ModuleDoc(25007) != null)
              .Then(() => Click(Tool(ModuleDoc(25007), "btInsert")))
              .Then(() => Doc(25007) != null && EditBox(Doc(25007), "BILLNO") != null)
              .Then(() => { EditBox(Doc(25007), "BILLNO").Text = "TH0009"; Click(Tool(Doc(25007), "btSave")); })
              .ThenMessage()
              .Then(() => Click(Tool(Doc(25007), "btClose")))
              .Then(() => Doc(25007) == null)
              .Then(() => OpenDoc(25007, "TH0001"))
              .Then(() => Doc(25007) != null && Page(Doc(25007), "提货明细") != null)
              .Then(() => Doc(25007).BeginInvoke(new Action(() =>
                  Enter((ToolStripTextBox)All<ToolStrip>(Doc(25007)).First(t => t.Name == "toolSku").Items[1], "P2590-01-S"))))
              .Then(() => (sel = Shown<Selector>()) != null && sel.Visible
                  && sel.B != null && sel.B.DataTable != null)
              .Then(() =>
              {
                  FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(sel, "grid1");
                  int sn = Enumerable.Range(1, g.Cols - 1).First(c => g.Cell(0, c).Text == "序列号");
                  listed = string.Join(",", Enumerable.Range(1, g.Rows - 1).Select(r => g.Cell(r, sn).Text).Where(t => t != "").OrderBy(t => t).ToArray());
                  for (int r = 1; r < g.Rows; r++)
                      if (g.Cell(r, sn).Text == "SN0001" || g.Cell(r, sn).Text == "SN0003") g.Cell(r, 1).Text = "1";
                  UiScript.Find<Button>(sel, "btOK").PerformClick();
              })
              .Then(() => Scalar("select count(1) from bustakedt where masterid=1") == "2")
              .Then(() => Click(Tool(Doc(25007), "btClose"))));

            Assert.Equal(new[] { "发货仓不能为空！" }, ui.Messages.ToArray());
            Assert.Equal("0", Scalar("select count(1) from bustake where billno='TH0009'"));
            Assert.Equal("SN0001,SN0002,SN0003", listed);
            Assert.Equal("2591:SN0001:1 2591:SN0003:1", Scalar("select string_agg(skuid || ':' || sn || ':' || qty::int, ' ' order by sn) from bustakedt where masterid=1"));
            Assert.Equal("2", Func.ConvertMoney(Scalar("select qty from bustake where id=1")).ToString("0.##"));
        }

        // ------------------------------------------------------------------ deposits and MRP

        /// <summary>
        /// While the till (module 728) runs for 南京路店, 寄存领取 (module 25008): 领取换货 on pickup JC0001,
        /// answered yes, takes its lines into the till's open bill as returns at the price paid
        /// (BUSDEPOSITOUT_RET) and the till shows them; the pickup is taken, and taking it again is refused.
        /// 物料需求 XQ0001 (module 25009), whose form shows its 附件 last (a list view of the stored address, NOPATH):
        /// 订购物料 on its 需求物料 page orders, of the ticked material, what the
        /// stock does not cover (MRPNEED_DOPLAN) as a material purchase; then the other one ticked, and the page
        /// shows it ordered.
        /// </summary>
        [Fact]
        public void DepositPickupIntoTheTillAndMaterialOrder()
        {
            Backstage.SignIn();
            FormBase.SetAppSet("Store", "S01");
            FormBase.SetAppSet("StoreNo", "A");
            FormBase.SetAppSet("StoreName", "南京路店");
            Exec("update tmpretail set status=1 where status=0");
            Exec("update busdepositout set status=1, retailid=null where id=1");
            Exec("delete from mrppurdt");
            Exec("delete from mrppur");
            Exec("update mrpneedmat set planqty = case id when 3 then 50 else 0 end");
            List<string> asked = new List<string>();
            PosMain pm = null;
            int bill = 0, lines = 0;
            FlexCell.Grid mats = null;
            try
            {
            UiScript ui = RunModule(728, (main, u) => u
              .Then(() => (pm = PosMain.Instance) != null && pm.B2 != null && pm.B2.DataTable != null)
              .Then(() => { bill = pm.ItemId; main.OpenModule(25008); })
              .Then(() => SelectRow(ModuleDoc(25008), "JC0001"))
              .Then(() => { AnswerYes(asked, "领取后"); Others(ModuleDoc(25008), "领取换货"); })
              .Then(() => pm.B2.DataTable != null && (lines = pm.B2.DataTable.Rows.Count) == 2)
              .Then(() => SelectRow(ModuleDoc(25008), "JC0001"))
              .Then(() => { AnswerYes(asked, "领取后"); Others(ModuleDoc(25008), "领取换货"); })
              .ThenMessage()
              .Then(() => main.OpenModule(25009))
              .Then(() => OpenDoc(25009, "XQ0001"))
              .Then(() => Doc(25009) != null && (mats = Page(Doc(25009), "需求物料")) != null && mats.Rows > 3)
              .Then(() => { ShippingTests.TickId(mats, 3); Others(Doc(25009), "订购物料"); })
              .Then(() => Scalar("select count(1) from mrppur") == "1" && (mats = Page(Doc(25009), "需求物料")) != null)
              .Then(() => { ShippingTests.TickId(mats, 1); Others(Doc(25009), "订购物料"); })
              .Then(() => Scalar("select count(1) from mrppur") == "2" && (mats = Page(Doc(25009), "需求物料")) != null
                  && Enumerable.Range(1, mats.Rows - 1).Any(r => Enumerable.Range(1, mats.Cols - 1).Any(c => mats.Cell(r, c).Text.StartsWith("180"))))
              .Then(() => Click(Tool(Doc(25009), "btClose"))));

            Assert.Equal(new[] { "领取后自动导入原单明细，请继续输入要换的商品", "领取后自动导入原单明细，请继续输入要换的商品" }, asked.ToArray());
            Assert.Equal(new[] { "寄存单JC0001已领取" }, ui.Messages.ToArray());
            Assert.Equal(2, lines);
            Assert.Equal("1:-2:89:8 3:-1:239:8", Scalar("select string_agg(skuid || ':' || qty::int || ':' || fprice::int || ':' || status, ' ' order by skuid) from tmpretaildt where masterid=:1", bill));
            Assert.Equal("2|" + bill, Scalar("select status || '|' || retailid from busdepositout where id=1"));
            Assert.Equal("CGWLXQ0001-1:3:100 CGWLXQ0001-2:1:180", Scalar("select string_agg(p.billno || ':' || d.matid || ':' || d.qty::int, ' ' order by p.billno) from mrppur p join mrppurdt d on d.masterid = p.id"));
            Assert.Equal("1:180 2:0 3:150", Scalar("select string_agg(id || ':' || planqty::int, ' ' order by id) from mrpneedmat where masterid=1"));
            }
            finally { Exec("update tmpretail set status=1 where id=:1 and status=0", bill); }
        }

        // ------------------------------------------------------------------ data exchange

        /// <summary>
        /// 数据交换 (module 25010): the user points the exchange with company 002501 at its server (this
        /// stand-in's ebossapi.ashx) and saves; 下载采购单 saves that company's submitted sales to us of the
        /// period as purchases (APIBUY_PUR, apibuy_puradd), 上传采购退货 and 上传零售单 send our return and
        /// retail sale of the period there (APIBUY_PURRET, APIBUY_RETAIL) and mark them sent; downloading
        /// again takes nothing twice and logs why.
        /// </summary>
        [Fact]
        public void DataExchangeDownloadsPurchasesAndUploadsReturnsAndSales()
        {
            Backstage.SignIn();
            Exec("update apibuy set url='', pcode=null where id=1");
            Exec("delete from buspurdt where masterid in (select id from buspur where apicode is not null)");
            Exec("delete from buspur where apicode is not null");
            Exec("delete from apibuyin");
            Exec("update buspurret set issync=0");
            Exec("update busretail set issync=0 where masterid='LS2501'");
            Exec("delete from syslog where tableid=2738");
            try
            {
            UiScript ui = RunModule(25010, (main, u) => u
              .Then(() => OpenDoc(25010, "002501"))
              .Then(() => Doc(25010) != null && EditBox(Doc(25010), "URL") != null)
              .Then(() => { EditBox(Doc(25010), "URL").Text = Backstage.Url; Click(Tool(Doc(25010), "btSave")); })
              .Then(() => Scalar("select url from apibuy where id=1") == Backstage.Url && Doc(25010) != null)
              .Then(() => Others(Doc(25010), "下载采购单"))
              .Then(() => Scalar("select count(1) from buspur where apicode is not null") == "2" && Doc(25010) != null)
              .Then(() => Others(Doc(25010), "上传采购退货"))
              .Then(() => Scalar("select issync from buspurret where id=1") == "1" && Doc(25010) != null)
              .Then(() => Others(Doc(25010), "上传零售单"))
              .Then(() => Scalar("select issync from busretail where masterid='LS2501'") == "1" && Doc(25010) != null)
              .Then(() => Others(Doc(25010), "下载采购单"))
              .Then(() => Scalar("select count(1) from syslog where tableid=2738") == "2" && Doc(25010) != null)
              .Then(() => Click(Tool(Doc(25010), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("CGFH2501:3:101:5@50,102:3@50 CGFH2502:3:101:2@48", Scalar(
                "select string_agg(x, ' ' order by x) from (select b.billno || ':' || b.storeid || ':' || string_agg(d.skuid || ':' || d.qty::int || '@' || d.fprice::int, ',' order by d.skuid) x"
                + " from buspur b join buspurdt d on d.masterid = b.id where b.apicode is not null group by b.billno, b.storeid) t"));
            Assert.Equal("8", Func.ConvertMoney(Scalar("select qty from buspur where apicode='FH2501'")).ToString("0.##"));
            Assert.Equal("PURRET:CT0001:S2601-01-S:2 RETAIL:LS2501:S2601-01-M:1 RETAIL:LS2501:S2601-01-S:2", Scalar(
                "select string_agg(kind || ':' || code || ':' || sku || ':' || qty::int, ' ' order by kind, code, sku) from apibuyin where cid=2501"));
            Assert.Equal("0", Scalar("select issync from buspurret where id=2"));
            Assert.Equal("下载采购单:采购单FH2501已下载 下载采购单:采购单FH2502已下载", Scalar(
                "select string_agg(action || ':' || regexp_replace(masterid, '^.*(采购单FH[0-9]+已下载).*$', '\\1'), ' ' order by masterid) from syslog where tableid=2738"));
            }
            finally
            {
                Exec("delete from buspurdt where masterid in (select id from buspur where apicode is not null)");
                Exec("delete from buspur where apicode is not null");
            }
        }

        // ------------------------------------------------------------------ payment check

        /// <summary>The error a window's wait overlay shows, else null.</summary>
        static string WaitError(Control form)
        {
            Control[] w = form.Controls.Find("userWait1", true);
            if (w.Length == 0 || !w[0].Visible) return null;
            Control[] close = w[0].Controls.Find("btClose", true), msg = w[0].Controls.Find("txMsg", true);
            return close.Length > 0 && close[0].Visible && msg.Length > 0 ? msg[0].Text : null;
        }

        /// <summary>Ticks or unticks (the space key on the row) the list rows showing these texts side by side.</summary>
        internal static void Tick(DataList l, params string[] cells)
        {
            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
            for (int r = 1; r < g.Rows; r++)
            {
                List<string> row = Enumerable.Range(1, g.Cols - 1).Select(c => g.Cell(r, c).Text).ToList();
                int at = row.IndexOf(cells[0]);
                if (at >= 0 && cells.Select((t, k) => at + k < row.Count && row[at + k].StartsWith(t)).All(x => x))
                {
                    g.Cell(r, at + 1).SetFocus();
                    typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { new KeyEventArgs(Keys.Space) });
                }
            }
        }

        /// <summary>
        /// 对账核实 (module 25011), 批量核实 over the ticked statement lines (BUSPAY_CHK, BUSPAY_CHKMNY): a line
        /// of 290 against the 300 received is refused; the two lines of 300 each agree with receipt SK2501
        /// and are verified, but together settle it twice, which the total check reports; a receipt not posted
        /// is refused. No receipt changes: nothing is marked received.
        /// </summary>
        [Fact]
        public void PaymentCheckComparesStatementLinesWithReceipts()
        {
            Backstage.SignIn();
            Exec("update buspaychk set chkflag=0, chktime=null");
            List<string> asked = new List<string>(), errors = new List<string>();
            Func<DataList> list = () => ModuleDoc(25011);
            Func<bool> error = () =>
            {
                DataList l = Application.OpenForms.OfType<DataList>().FirstOrDefault(f => f.ModuleId == 25011 && f.Visible);
                string e = l == null ? null : WaitError(l);
                if (e == null) return false;
                errors.Add(e);
                ((Button)l.Controls.Find("userWait1", true)[0].Controls.Find("btClose", true)[0]).PerformClick();
                return true;
            };
            UiScript ui = RunModule(25011, (main, u) => u
              .Then(() => list() != null && UiScript.Find<FlexCell.Grid>(list(), "grid1").Rows > 4)
              .Then(() => { Tick(list(), "DZ2502"); AnswerYes(asked, "确定要"); Others(list(), "批量核实"); })
              .Then(error)
              .Then(() => Click(Tool(list(), "btSearch")))
              .Then(() => list() != null && UiScript.Find<FlexCell.Grid>(list(), "grid1").Rows > 4)
              .Then(() => { Tick(list(), "DZ2501", "SK2501"); AnswerYes(asked, "确定要"); Others(list(), "批量核实"); })
              .Then(error)
              .Then(() => Click(Tool(list(), "btSearch")))
              .Then(() => list() != null && UiScript.Find<FlexCell.Grid>(list(), "grid1").Rows > 4)
              .Then(() => { Tick(list(), "DZ2501", "SK2502"); AnswerYes(asked, "确定要"); Others(list(), "批量核实"); })
              .Then(error));

            Assert.Empty(ui.Messages);
            Assert.Equal(new[] { "确定要批量核实 1 条？", "确定要批量核实 2 条？", "确定要批量核实 1 条？" }, asked.ToArray());
            Assert.Equal(3, errors.Count);
            Assert.Contains("SK2501：金额不符，收款 300.00，对账 290.00", errors[0]);
            Assert.Contains("SK2501 核实金额 600.00 大于收款金额 300.00", errors[1]);
            Assert.Contains("SK2502：收款单未记账", errors[2]);
            Assert.Equal("1:1 2:1 3:0 4:0", Scalar("select string_agg(id || ':' || chkflag, ' ' order by id) from buspaychk"));
            Assert.Equal("2501:2:300 2502:1:80", Scalar("select string_agg(id || ':' || status || ':' || amount::int, ' ' order by id) from buspay where id in (2501, 2502)"));
        }

        // ------------------------------------------------------------------ UHF RFID reader

        /// <summary>The EPC a tag carries for unique code 1A00000n (the reader window decodes it back).</summary>
        static string Epc(int n) { return "3138" + "000000001158" + n.ToString("X8"); }

        /// <summary>
        /// With the user's setting 6032 on, RFID扫描 on purchase CG0002 (module 147) asks the reader's port once
        /// (6033, kept for the user) and opens the serial-port reader window RfidBox2 (RFID_SCAN_new): the reader
        /// on COM25 (stand-in: its tag file) reports three tags, of which one is on the document already, so two
        /// are new; 导入单据 asks about the unknown code and, answered yes, books the known one onto the lines.
        /// </summary>
        [Fact]
        public void UhfReaderScanBooksTheReadTags()
        {
            Backstage.SignIn();
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uhfreader");
            System.IO.Directory.CreateDirectory(dir);
            string port = System.IO.Path.Combine(dir, "COM25.tags");
            System.IO.File.WriteAllLines(port, new[] { Epc(1), Epc(2), Epc(3) });
            Exec("delete from sysparmuser where userid=:1 and parmcode in (6032, 6033)", FormBase.User.ID);
            Exec("insert into sysparmuser(userid, parmcode, parmvalue) values (:1, 6032, '1')", FormBase.User.ID);
            Exec("delete from buspurdtms where masterid=2");
            Exec("delete from buspurdt where masterid=2");
            Exec("insert into buspurdt(id, cid, masterid, skuid, qty) values (2591, 1, 2, 102, 1)");
            Exec("insert into buspurdtms(id, cid, masterid, mastercode, skuid, dtid) values (2591, 1, 2, '1A000002', 102, 2591)");
            Func.UI.FM.OnRefresh();
            List<string> asked = new List<string>();
            RfidBox2 box = null;
            string asks = null, sum = null;
            try
            {
                UiScript ui = RunModule(147, (main, u) => u
                  .Then(() => OpenDoc(147, "CG0002"))
                  .Then(() => Doc(147) != null)
                  .Then(() => Doc(147).BeginInvoke(new Action(() => Others(Doc(147), "RFID扫描"))))
                  .Then(() =>
                  {
                      InputBox ib = Open<InputBox>();
                      if (ib == null) return false;
                      asks = ib.Label + ":" + ib.Value;
                      ib.txtInput.Text = "COM25";
                      UiScript.Find<Button>(ib, "btnOK").PerformClick();
                      return true;
                  })
                  .Then(() => (box = Open<RfidBox2>()) != null && UiScript.Find<Label>(box, "lbSum").Text == "2")
                  .Then(() =>
                  {
                      sum = UiScript.Find<Label>(box, "lbSum").Text;
                      AnswerYes(asked, "唯一码", 10);
                      box.BeginInvoke(new Action(UiScript.Find<Button>(box, "btOK").PerformClick));
                  })
                  .Then(() => Scalar("select count(1) from buspurdtms where masterid=2") == "2")
                  .Then(() => Doc(147) != null)
                  .Then(() => Click(Tool(Doc(147), "btClose"))));

                Assert.Empty(ui.Messages);
                Assert.Equal("请设置RFID新设备COM端口:COM", asks);
                Assert.Equal("2", sum);
                Assert.Equal(new[] { "唯一码 1A000003 不存在，是否继续导入其他唯一码？" }, asked.ToArray());
                Assert.Equal("COM25", Scalar("select parmvalue from sysparmuser where userid=:1 and parmcode=6033", FormBase.User.ID));
                Assert.Equal("101:1 102:1", Scalar("select string_agg(skuid || ':' || qty::int, ' ' order by skuid) from buspurdt where masterid=2"));
                Assert.Equal("1A000001:101 1A000002:102", Scalar("select string_agg(mastercode || ':' || skuid, ' ' order by mastercode) from buspurdtms where masterid=2"));
            }
            finally
            {
                Exec("delete from sysparmuser where userid=:1 and parmcode in (6032, 6033)", FormBase.User.ID);
                Func.UI.FM.OnRefresh();
                System.IO.File.Delete(port);
            }
        }

        /// <summary>
        /// With the user's setting 6032 on and the reader's port 6033 set, RFID退货 on the till's open bill (零售单,
        /// module 2291, while the till runs) reads the tags through RfidBox2 (RFID_RET): the two known codes come
        /// back onto the bill as returned pieces and the till shows them; read again, tags already returned on the
        /// bill are not booked twice.
        /// </summary>
        [Fact]
        public void UhfReaderReturnBooksTheTagsOntoTheTillsBill()
        {
            Backstage.SignIn();
            FormBase.SetAppSet("Store", "S01");
            FormBase.SetAppSet("StoreNo", "A");
            FormBase.SetAppSet("StoreName", "南京路店");
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "uhfreader");
            System.IO.Directory.CreateDirectory(dir);
            string port = System.IO.Path.Combine(dir, "COM26.tags");
            System.IO.File.WriteAllLines(port, new[] { Epc(1), Epc(2) });
            Exec("update tmpretail set status=1 where status=0");
            Exec("delete from sysparmuser where userid=:1 and parmcode in (6032, 6033)", FormBase.User.ID);
            Exec("insert into sysparmuser(userid, parmcode, parmvalue) values (:1, 6032, '1'), (:1, 6033, 'COM26')", FormBase.User.ID);
            Func.UI.FM.OnRefresh();
            PosMain pm = null;
            RfidBox2 box = null;
            int bill = 0, lines = 0;
            try
            {
                UiScript ui = RunModule(728, (main, u) => u
                  .Then(() => (pm = PosMain.Instance) != null && pm.B2 != null && pm.B2.DataTable != null)
                  .Then(() => { bill = pm.ItemId; main.OpenModule(2291); })
                  .Then(() => OpenDoc(2291, Convert.ToString(pm.MasterId)))
                  .Then(() => Doc(2291) != null)
                  .Then(() => Others(Doc(2291), "RFID退货"))
                  .Then(() => (box = Open<RfidBox2>()) != null && UiScript.Find<Label>(box, "lbSum").Text == "2")
                  .Then(() => box.BeginInvoke(new Action(UiScript.Find<Button>(box, "btOK").PerformClick)))
                  .Then(() => pm.B2.DataTable != null && (lines = pm.B2.DataTable.Rows.Count) == 2)
                  .Then(() => Doc(2291) != null)
                  .Then(() => Others(Doc(2291), "RFID退货"))
                  .Then(() => (box = Open<RfidBox2>()) != null && UiScript.Find<Label>(box, "lbSum").Text == "2")
                  .Then(() => box.BeginInvoke(new Action(UiScript.Find<Button>(box, "btOK").PerformClick)))
                  .Then(() => !box.Visible && Doc(2291) != null)
                  .Then(() => Click(Tool(Doc(2291), "btClose"))));

                Assert.Empty(ui.Messages);
                Assert.Equal(2, lines);
                Assert.Equal("101:-1:8 102:-1:8", Scalar("select string_agg(skuid || ':' || qty::int || ':' || status, ' ' order by skuid) from tmpretaildt where masterid=:1", bill));
            }
            finally
            {
                Exec("delete from sysparmuser where userid=:1 and parmcode in (6032, 6033)", FormBase.User.ID);
                Func.UI.FM.OnRefresh();
                System.IO.File.Delete(port);
                Exec("update tmpretail set status=1 where id=:1 and status=0", bill);
            }
        }
    }
}
