using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using RfidReader;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// Unique-code scans, the RFID readers and the matrix/distribution panels, against the
    /// stand-in application server (seed: stubs/AppServer/sql/90_matrix.sql) and the stand-in reader.
    /// </summary>
    public class MatrixTests
    {
        /// <summary>A private field of a window (tool strip items are no child controls).</summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Types text into a tool strip box and presses Enter.</summary>
        static void Enter(ToolStripTextBox box, string text)
        {
            box.Text = text;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box.TextBox, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        /// <summary>
        /// 唯一码扫描 in the 其他 menu of a line of purchase CG0001 (a double click on the line of S2601-01-S on its
        /// 采购明细 page opens it; MSSCAN): each scanned unique code finds its linked code on the server
        /// (GetMasterCode2, flag 4135) and joins the list; a code already scanned and a linked code
        /// already scanned are refused with a warning and not listed twice; 加入单据 adds the codes to the
        /// line with their linked codes.
        /// </summary>
        [Fact]
        public void MsScanListsUniqueCodesAndRefusesRepeats()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) values (94201, 1, 1, 101, 1)");
            FlexCell.Grid page = null, grid = null;
            MsScan scan = null;
            string sku = null, widths = null;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null && page.Rows > 2)
              .Then(() => OpenFirstLine(page))
              .Then(() => LineForm() != null)
              .Then(() => ToolText(LineForm(), "唯一码扫描").PerformClick())
              .Then(() => (scan = Application.OpenForms.OfType<MsScan>().FirstOrDefault(f => f.Visible) ?? All<MsScan>(ModuleDoc(147)).FirstOrDefault()) != null && scan.Visible)
              .Then(() =>
              {
                  ToolStripTextBox code = Field<ToolStripTextBox>(scan, "txCode");
                  grid = Field<FlexCell.Grid>(scan, "grid1");
                  Enter(code, "U0001");
                  Enter(code, "U0002");
                  Enter(code, "U0001");
              })
              .ThenMessage()
              .Then(() =>
              {
                  // U0101 belongs to another SKU: no linked code is found, so it is typed in.
                  Enter(Field<ToolStripTextBox>(scan, "txCode"), "U0101");
                  Enter(Field<ToolStripTextBox>(scan, "txCode2"), "L0002");
              })
              .ThenMessage()
              .Then(() => Enter(Field<ToolStripTextBox>(scan, "txCode2"), "L9001"))
              .Then(() =>
              {
                  widths = Field<ToolStripTextBox>(scan, "txCode").TextBox.Width + "," + Field<ToolStripTextBox>(scan, "txCode2").TextBox.Width;
                  sku = Field<ToolStripLabel>(scan, "lbSku").Text + "|" + grid.Rows + "|" + grid.Cell(1, 1).Text + ":" + grid.Cell(1, 2).Text
                      + "|" + grid.Cell(2, 1).Text + ":" + grid.Cell(2, 2).Text + "|" + grid.Cell(3, 1).Text + ":" + grid.Cell(3, 2).Text;
                  Click(Field<ToolStripButton>(scan, "btImport"));
              })
              .Then(() => scan.IsDisposed || !scan.Visible)
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Equal("S2601-01-S  圆领T恤 白色 S|4|U0001:L0001|U0002:L0002|U0101:L9001", sku);
            Assert.Equal(new[] { "唯一码已扫入", "关联码已扫入" }, ui.Messages.ToArray());
            Assert.Equal("160,160", widths);     // the code boxes' designed width, which Mono's tool strip layout doesn't give by itself
            Assert.Equal("101:4", Lines(1));
            Assert.Equal("U0001:L0001 U0002:L0002 U0101:L9001", Func.UI.DB.ExecuteScalarStr("select string_agg(mastercode || ':' || mastercode2, ' ' order by mastercode) from buspurdtms where masterid=1 and dtid=94201"));
        }

        /// <summary>
        /// RFID扫描 in the 其他 menu of purchase CG0001 opened from its module (RFID_SCAN, the HTTP reader):
        /// the reader address is asked once and kept as the user's setting 6030; the window reads the
        /// stand-in reader, counts only tags the document does not have (E0002 is on it), and 导入单据
        /// books the new codes onto the lines (RFID_Check, RFID_Scan); the page shows them.
        /// </summary>
        [Fact]
        public void RfidScanBooksTheReadersNewTagsOntoTheDocument()
        {
            using (RfidReaderHost reader = new RfidReaderHost("E0001", "E0002", "E0003"))
            {
                Backstage.SignIn();
                Func.UI.DB.ExecuteNonQueryStr("delete from sysparmuser where userid=:1 and parmcode=6030", FormBase.User.ID);
                Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
                Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
                Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) values (94101, 1, 1, 102, 1)");
                Func.UI.DB.ExecuteNonQueryStr("insert into buspurdtms(id, cid, masterid, mastercode, skuid, dtid) values (94101, 1, 1, 'E0002', 102, 94101)");
                FlexCell.Grid page = null;
                RfidBox box = null;
                int rows = 0;
                string sum = null;
                UiScript ui = RunModule(147, (main, u) => u
                  .Then(() => OpenDoc(main, 147, "CG0001"))
                  .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null && page.Rows > 2)
                  .Then(() => { rows = page.Rows; Later(main, ToolText(Doc(147), "RFID扫描").PerformClick); })
                  .Then(() =>
                  {
                      InputBox ib = Open<InputBox>();
                      if (ib == null) return false;
                      ib.txtInput.Text = reader.Address;
                      UiScript.Find<Button>(ib, "btnOK").PerformClick();
                      return true;
                  })
                  .Then(() => (box = Open<RfidBox>()) != null && UiScript.Find<Label>(box, "lbSum").Text == "2")
                  .Then(() => { sum = UiScript.Find<Label>(box, "lbSum").Text; UiScript.Find<Button>(box, "btOK").PerformClick(); })
                  .Then(() => page.Rows == rows + 2)
                  .Then(() => Click(Tool(Doc(147), "btClose"))));

                Assert.Empty(ui.Messages);
                Assert.Equal("2", sum);
                Assert.True(reader.Reads > 0);
                Assert.Equal(reader.Address, Func.UI.DB.ExecuteScalarStr("select parmvalue from sysparmuser where userid=:1 and parmcode=6030", FormBase.User.ID));
                Assert.Equal("101:1 102:1 104:1", Lines(1));
                Assert.Equal("E0001:101 E0002:102 E0003:104", Func.UI.DB.ExecuteScalarStr("select string_agg(mastercode || ':' || skuid, ' ' order by mastercode) from buspurdtms where masterid=1"));
                Assert.Equal("3", Func.ConvertMoney(Func.UI.DB.ExecuteScalarStr("select qty from buspur where id=1")).ToString("0.##"));
            }
        }

        /// <summary>
        /// RFID扫描(WS) on CG0001 (RFID_SCANWS, the WebSocket reader at the set address): each tag arrives
        /// once and is counted once, and 导入单据 books each code once.
        /// </summary>
        [Fact]
        public void RfidScanWSBooksEachTagOnce()
        {
            using (RfidReaderHost reader = new RfidReaderHost("E0001", "E0003", "E0001"))
            {
                Backstage.SignIn();
                Func.UI.DB.ExecuteNonQueryStr("delete from sysparmuser where userid=:1 and parmcode=6030", FormBase.User.ID);
                Func.UI.DB.ExecuteNonQueryStr("insert into sysparmuser(userid, parmcode, parmvalue) values (:1, 6030, :2)", FormBase.User.ID, reader.WsAddress);
                Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
                Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
                RfidBoxWS box = null;
                string sum = null;
                UiScript ui = RunModule(147, (main, u) => u
                  .Then(() => OpenDoc(main, 147, "CG0001"))
                  .Then(() => Doc(147) != null)
                  .Then(() => Later(main, ToolText(Doc(147), "RFID扫描(WS)").PerformClick))
                  .Then(() => (box = Open<RfidBoxWS>()) != null && Field<Label>(box, "lbSum").Text == "2")
                  .Then(() => { sum = Field<Label>(box, "lbSum").Text; Later(main, UiScript.Find<Button>(box, "btOK").PerformClick); })
                  .Then(() => Lines(1) != "")
                  .Then(() => Click(Tool(Doc(147), "btClose"))));

                Assert.Equal("2", sum);
                Assert.Empty(ui.Messages);
                Assert.Equal("101:1 104:1", Lines(1));
            }
        }
            /// <summary>Raises a key press of the given key on a control (KeyDown and KeyUp).</summary>
        static void Key(Control c, Keys key)
        {
            foreach (string m in new[] { "OnKeyDown", "OnKeyUp" })
                typeof(Control).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>The visible window of type T, or null.</summary>
        static T Open<T>() where T : Form
        {
            foreach (Form f in Application.OpenForms)
                if (f is T && f.Visible) return (T)f;
            return null;
        }

        /// <summary>The text of a window's wait overlay when it shows an error, else null.</summary>
        static string WaitError(Form form)
        {
            Control[] w = form.Controls.Find("userWait1", true);
            if (w.Length == 0 || !w[0].Visible) return null;
            Control[] close = w[0].Controls.Find("btClose", true), msg = w[0].Controls.Find("txMsg", true);
            return close.Length > 0 && close[0].Visible && msg.Length > 0 ? msg[0].Text : null;
        }

        /// <summary>The SKU lines of purchase p as "sku:qty@price", by SKU.</summary>
        static string Lines(int p)
        {
            List<string> l = new List<string>();
            foreach (System.Data.DataRow r in Func.UI.DB.ExecuteDataTableStr("select skuid, qty, fprice from buspurdt where masterid=:1 order by skuid", p).Rows)
                l.Add(r[0] + ":" + Func.ConvertMoney(r[1]).ToString("0.##") + (r[2] is DBNull ? "" : "@" + Func.ConvertMoney(r[2]).ToString("0.##")));
            return string.Join(" ", l.ToArray());
        }

        /// <summary>
        /// Signs in, shows a fresh main window, opens module mod as its menu tree does (FormMain.OpenModule)
        /// and plays the steps; message boxes are read into the script, but for the main window's closing.
        /// </summary>
        static UiScript RunModule(int mod, Action<FormMain, UiScript> steps)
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
            ui.Run(() => main.ShowDialog(), 30000);
            ui.Messages.Remove("是否要退出系统？"); // the question on closing the main window
            return ui;
        }

        /// <summary>The module's list, once loaded, selects the row of the bill and opens it with 修改; true once done.</summary>
        static bool OpenDoc(FormMain main, int mod, string billNo)
        {
            DataList l = ModuleDoc(mod);
            if (l == null || l.B == null || UiScript.Find<UserWait>(l, "userWait1").Visible) return false;
            FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
            for (int r = 1; r < g.Rows; r++)
                for (int c = 1; c < g.Cols; c++)
                    if (g.Cell(r, c).Text == billNo)
                    {
                        g.Cell(r, c).SetFocus();
                        Click(Tool(l, "btUpdate"));
                        return true;
                    }
            return false;
        }

        /// <summary>The open edit form of the module's list once it has loaded, else null.</summary>
        static DataEdit Doc(int mod)
        {
            DataList l = ModuleDoc(mod);
            DataEdit e = l == null ? null : All<DataEdit>(l).FirstOrDefault(x => !x.IsDisposed && x.Visible);
            return e != null && e.B != null && !UiScript.Find<UserWait>(e, "userWait1").Visible ? e : null;
        }

        /// <summary>The grid of the edit form's sub-table page of that name once it has loaded, else null.</summary>
        static FlexCell.Grid Page(DataEdit e, string name)
        {
            TabPage p = All<TabPage>(e).FirstOrDefault(x => x.Text == name);
            if (p == null) return null;
            ((TabControl)p.Parent).SelectedTab = p;
            SubTable sub = p.Tag as SubTable;
            return sub != null && sub.B != null && sub.B.DataTable != null ? p.Controls.OfType<FlexCell.Grid>().FirstOrDefault() : null;
        }

        /// <summary>Double-clicks the first line of a document's lines page, as a user opens the line's edit form.</summary>
        static void OpenFirstLine(FlexCell.Grid page)
        {
            page.Cell(1, 3).SetFocus();
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(page, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 10, 30, 0) });
        }

        /// <summary>The loaded edit form of a purchase line (table 9002), else null.</summary>
        static DataEdit LineForm()
        {
            return All<DataEdit>(ModuleDoc(147)).Concat(Application.OpenForms.OfType<DataEdit>())
                .FirstOrDefault(e => e.Visible && e.TableId == 9002 && e.B != null && !UiScript.Find<UserWait>(e, "userWait1").Visible);
        }

        /// <summary>Runs act after the current step, so the script goes on inside the modal windows it opens.</summary>
        static void Later(Control c, Action act)
        {
            c.BeginInvoke(act);
        }

        /// <summary>The item of that text in a tool strip under root, drop-downs included (action items have no name).</summary>
        static ToolStripItem ToolText(Control root, string text)
        {
            foreach (ToolStrip ts in All<ToolStrip>(root))
                foreach (ToolStripItem it in ts.Items)
                {
                    if (it.Text == text) return it;
                    ToolStripDropDownItem dd = it as ToolStripDropDownItem;
                    if (dd != null)
                        foreach (ToolStripItem sub in dd.DropDownItems)
                            if (sub.Text == text) return sub;
                }
            return null;
        }

        /// <summary>
        /// 批量扫描 in the 其他 menu of purchase CG0001 opened from its module (BATCH_SCAN) books the typed
        /// codes — one a line, "code,qty" for more, a code typed twice adds up — onto its lines, and the
        /// 采购明细 page shows them once the window closes; 急速扫描 on the page opens the same window,
        /// whose codes add to the lines already there.
        /// </summary>
        [Fact]
        public void BatchScanBooksTheTypedCodesOntoTheLines()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            FlexCell.Grid page = null;
            BatchScan scan = null;
            int rows = 0;
            string first = null;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
              .Then(() => { rows = page.Rows; ToolText(Doc(147), "批量扫描").PerformClick(); })
              .Then(() => (scan = Child<BatchScan>(ModuleDoc(147))) != null && scan.Visible)
              .Then(() =>
              {
                  UiScript.Find<TextBox>(scan, "txSkus").Text = "S2601-01-S\r\ns2601-01-s,2\r\nS2601-02-M";
                  Button ok = All<Button>(scan).First(b => b.Text == "确定");
                  ok.PerformClick();
              })
              .Then(() => { Console.WriteLine("DBG " + scan.IsDisposed + " " + scan.Visible + " " + page.Rows + " " + rows + " " + Lines(1) + " "); return true; }).Then(() => (scan.IsDisposed || !scan.Visible) && page.Rows == rows + 2)
              .Then(() =>
              {
                  first = Lines(1);
                  rows = page.Rows;
                  ToolText(page.Parent, "急速扫描").PerformClick();
              })
              .Then(() => (scan = Child<BatchScan>(ModuleDoc(147))) != null && scan.Visible)
              .Then(() =>
              {
                  UiScript.Find<TextBox>(scan, "txSkus").Text = "S2601-01-S\r\nS2601-02-L,2";
                  All<Button>(scan).First(b => b.Text == "确定").PerformClick();
              })
              .Then(() => (scan.IsDisposed || !scan.Visible) && page.Rows == rows + 1)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("101:3 105:1", first);
            Assert.Equal("101:4 105:1 106:2", Lines(1));
        }

        /// <summary>
        /// 采购单 - 新增, a click on the arrow of the 入库仓 box: its list opens with the 3 stores the server gives, a
        /// click on the first row picks it and closes the list. A name typed narrows the list: a click on its first row
        /// picks it, and Return takes it and closes the list. Opened again and left open, the list goes with the form.
        /// </summary>
        [Fact]
        public void StoreListOpensWithItsRowsAndGoesWithTheForm()
        {
            DataEdit doc = null;
            ComboList cb = null;
            Control list = null, left = null;
            int height = 0, rows = 0;
            string picked = null, typedClick = null, typedReturn = null;
            Func<Control> drop = () => (Control)typeof(ComboBox).GetField("listbox_ctrl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cb);
            RunModule(147, (main, ui) => ui
              .Then(() => { DataList l = ModuleDoc(147); if (l == null || l.B == null) return false; Click(Tool(l, "btInsert")); return true; })
              .Then(() => (doc = Doc(147)) != null)
              .Then(() => { cb = All<ComboList>(doc).First(x => x.C.DispName == "入库仓"); Press(cb, cb.Width - 4, cb.Height / 2); })
              .Then(() =>
              {
                  list = drop();
                  rows = cb.Items.Count;
                  if (list == null || !list.Visible) return;
                  height = list.Height;
                  Press(list, 10, cb.ItemHeight / 2);
              })
              .Then(() => { picked = cb.Text + (cb.DroppedDown ? " (open)" : ""); cb.SelectAll(); Type(cb, "淮"); })
              .Then(() => cb.DroppedDown && cb.Items.Count == 1 && cb.GetItemText(cb.Items[0]) == "淮海路店")
              .Then(() => Press(drop(), 10, cb.ItemHeight / 2))
              .Then(() => { typedClick = cb.Text + (cb.DroppedDown ? " (open)" : ""); cb.SelectAll(); Type(cb, "南"); })
              .Then(() => cb.DroppedDown && cb.Items.Count == 1 && cb.GetItemText(cb.Items[0]) == "南京路店")
              .Then(() => Type(cb, "\r"))
              .Then(() => { typedReturn = cb.Text + (cb.DroppedDown ? " (open)" : ""); Press(cb, cb.Width - 4, cb.Height / 2); })
              .Then(() => { left = drop(); Click(Tool(doc, "btClose")); })
              .Then(() => doc.IsDisposed));

            Assert.Equal(3, rows);
            Assert.True(height >= 3 * cb.ItemHeight, "list of " + (list == null ? "none" : list.Size.ToString()));
            Assert.Equal("南京路店", picked);
            Assert.Equal("淮海路店", typedClick);
            Assert.Equal("南京路店", typedReturn);
            Assert.True(left != null && left.IsDisposed);
        }

        /// <summary>Keys typed into a drop-down box as its window receives them; "\r" is Return (down, its character, up).</summary>
        static void Type(ComboBox c, string keys)
        {
            MethodInfo wnd = typeof(ComboBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char ch in keys)
                foreach (int msg in ch == '\r' ? new[] { 0x100, 0x102, 0x101 } : new[] { 0x102 })
                    wnd.Invoke(c, new object[] { Message.Create(c.Handle, msg, (IntPtr)(msg == 0x102 ? ch : (int)Keys.Return), IntPtr.Zero) });
        }

        /// <summary>A click (press and release) at (x, y) of a control, as its mouse events report it.</summary>
        static void Press(Control c, int x, int y)
        {
            foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(Control).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>
        /// 采购单 CG0002 opened from its module: 新增 on its 采购明细 page opens the colour/size matrix; the
        /// style is looked up (GetMatrixGrid3 in the block), quantities are typed by colour and size — a
        /// number in a colour's 输入量 cell fills all its sizes — and 确定 books them as SKU lines with the
        /// document's one purchase price (GETMATRIXPRICE), whatever the window's width, and the
        /// document's total is updated.
        /// </summary>
        [Fact]
        public void MatrixEntrySavesQuantitiesByColourAndSize()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=2");
            Func.UI.DB.ExecuteNonQueryStr("update buspur set qty=0 where id=2");
            MatrixGrid m = null;
            FlexCell.Grid g = null, page = null;
            string totals = null;
            bool shown = false;
            RunModule(147, (main, ui) => ui
              .Then(() => OpenDoc(main, 147, "CG0002"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
              .Then(() => Click(Tool(page.Parent, "toolInsert")))
              .Then(() => (m = Open<MatrixGrid>()) != null)
              .Then(() =>
              {
                  PanelEx style = Field<PanelEx>(m, "plStyle");
                  style.Control.Text = "S2601";
                  Key(style.Control, Keys.Return);
              })
              .Then(() => { g = Field<FlexCell.Grid>(m, "grid1"); return WaitError(m) != null || g.Rows == 12 && Field<ToolStripTextBox>(m, "txFPrice").Available; })
              .Then(() =>
              {
                  Assert.Null(WaitError(m));
                  shown = Field<ToolStripTextBox>(m, "txFPrice").Text == "45.00";
                  g.Cell(10, 2).Text = "3";
                  g.Cell(5, 3).Text = "2";
                  g.Cell(5, 4).Text = "1";
                  totals = g.Cell(5, 6).Text + "|" + g.Cell(10, 6).Text + "|" + g.Cell(11, 3).Text + "|" + g.Cell(11, 5).Text + "|" + g.Cell(11, 6).Text;
                  Click(Field<ToolStripButton>(m, "btOK"));
              })
              .Then(() => WaitError(m) != null || !m.Visible)
              .Then(() => page.Rows >= 6)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Equal("白色|黑色|S|M|L", g.Cell(1, 1).Text + "|" + g.Cell(6, 1).Text + "|" + g.Cell(0, 3).Text + "|" + g.Cell(0, 4).Text + "|" + g.Cell(0, 5).Text);
            Assert.True(shown);
            Assert.Equal("3|9|5|3|12", totals);
            Assert.Equal(DialogResult.OK, m.DialogResult);
            Assert.Equal("101:2@45 102:1@45 104:3@45 105:3@45 106:3@45", Lines(2));
            Assert.Equal("12", Func.ConvertMoney(Func.UI.DB.ExecuteScalarStr("select qty from buspur where id=2")).ToString("0.##"));
        }

        /// <summary>
        /// 连续编辑 in the matrix of purchase CG0002: after 确定 the matrix stays open for the next style. A style
        /// searched once the document has no price (GETMATRIXPRICE empty) shows no price box, and its lines do
        /// not take the price of the style entered before.
        /// </summary>
        [Fact]
        public void MatrixInContinueModeTakesNoPriceForAStyleWithoutOne()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=2");
            Func.UI.DB.ExecuteNonQueryStr("update buspur set qty=0 where id=2");
            MatrixGrid m = null;
            FlexCell.Grid g = null, page = null;
            bool priceBox = true;
            Action<string> style = text =>
            {
                PanelEx p = Field<PanelEx>(m, "plStyle");
                p.Control.Text = text;
                Key(p.Control, Keys.Return);
            };
            try
            {
                RunModule(147, (main, ui) => ui
                  .Then(() => OpenDoc(main, 147, "CG0002"))
                  .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
                  .Then(() => Click(Tool(page.Parent, "toolInsert")))
                  .Then(() => (m = Open<MatrixGrid>()) != null)
                  .Then(() => { Click(Field<ToolStripButton>(m, "btContinue")); style("S2601"); })
                  .Then(() => (g = Field<FlexCell.Grid>(m, "grid1")).Rows == 12 && Field<ToolStripTextBox>(m, "txFPrice").Available)
                  .Then(() => { g.Cell(5, 3).Text = "2"; Click(Field<ToolStripButton>(m, "btOK")); })
                  .Then(() => g.Rows == 1)
                  .Then(() =>
                  {
                      Func.UI.DB.ExecuteNonQueryStr("update buspur set fprice=null where id=2");
                      style("S2602");
                  })
                  .Then(() => g.Rows == 12)
                  .Then(() =>
                  {
                      priceBox = Field<ToolStripTextBox>(m, "txFPrice").Available;
                      g.Cell(5, 3).Text = "1";
                      Click(Field<ToolStripButton>(m, "btOK"));
                  })
                  .Then(() => g.Rows == 1)
                  .Then(() => { Click(Field<ToolStripButton>(m, "btContinue")); Click(Field<ToolStripButton>(m, "btClose")); })
                  .Then(() => !m.Visible)
                  .Then(() => Click(Tool(Doc(147), "btClose"))));
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("update buspur set fprice=45 where id=2");
                Const.CONTINUE = false;
            }

            Assert.Equal("101:2@45 107:1", Lines(2));
            Assert.False(priceBox);
        }
            /// <summary>Clicks cell (r, c) of a grid: it becomes the active cell, then the grid reports the click.</summary>
        /// <summary>The row of a distribution grid whose store/style/colour cell carries the tag ("store,style,colour"), else -1.</summary>
        static int RowOfTag(FlexCell.Grid g, string tag)
        {
            for (int r = 1; r < g.Rows; r++) if (Convert.ToString(g.Cell(r, 4).Tag) == tag) return r;
            return -1;
        }

        static void ClickCell(FlexCell.Grid g, int r, int c)
        {
            g.Cell(r, c).SetFocus();
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { EventArgs.Empty });
        }

        /// <summary>The first control of type T inside root.</summary>
        static T Child<T>(Control root) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T) return (T)c;
                T t = Child<T>(c);
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>Types a quantity into cell (r, c) of a grid.</summary>
        static void Type(FlexCell.Grid g, int r, int c, string text)
        {
            g.Cell(r, c).SetFocus();
            g.Cell(r, c).Text = text;
        }

        /// <summary>
        /// The transfer DB0001 opened from 调拨单 (module 4211, table 9003) shows its transfer matrix BusTranEx:
        /// the styles and colours other stores hold are listed; a click loads the sending stores by size
        /// with what each can give; quantities typed into a store's 调出 row add up by row and size, a
        /// quantity over what the store can give is refused with a warning (setting 4002 = 2), and the
        /// edit form's 保存 saves the entered lines of the transfer. A quantity typed before 重新查询 is saved
        /// first, and shows again when the style is clicked back in edit mode.
        /// </summary>
        [Fact]
        public void TransferTakesQuantitiesFromTheSendingStores()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from bustrandt where masterid=1");
            BusTranEx tran = null;
            FlexCell.Grid styles = null, g = null;
            Button search = null;
            string list = null, matrix = null, totals = null, requeried = null, again = null;
            UiScript ui = RunModule(4211, (main, u) => u
              .Then(() => OpenDoc(main, 4211, "DB0001"))
              .Then(() => Doc(4211) != null && (tran = Child<BusTranEx>(Doc(4211))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(tran, "gridStyle2")).Rows == 4)
              .Then(() =>
              {
                  list = styles.Cell(1, 1).Text + " " + styles.Cell(1, 2).Text + "|" + styles.Cell(2, 1).Text + " " + styles.Cell(2, 2).Text + "|" + styles.Cell(3, 1).Text;
                  ClickCell(styles, 1, 1);
              })
              .Then(() => (g = Field<FlexCell.Grid>(tran, "grid")).Rows == 8)
              .Then(() =>
              {
                  matrix = g.Cell(1, 1).Text + ":" + g.Cell(1, 3).Text + "," + g.Cell(1, 4).Text + "|" + g.Cell(4, 1).Text + ":" + g.Cell(4, 3).Text + "," + g.Cell(4, 4).Text
                      + "|" + g.Cell(0, 3).Text + g.Cell(0, 4).Text + g.Cell(0, 5).Text + "|" + g.Cell(3, 2).Text;
                  Type(g, 6, 3, "5");
                  search = Field<Button>(tran, "btSearch");
                  search.PerformClick();
              })
              .Then(() =>
              {
                  requeried = search.Text + ":" + Func.UI.DB.ExecuteScalarStr("select string_agg(storeid || ':' || skuid || ':' || qty::int, ' ' order by skuid) from bustrandt where masterid=1");
                  search.PerformClick();
              })
              .Then(() => styles.Rows == 4 && Doc(4211) != null)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => g.Rows == 8)
              .Then(() =>
              {
                  again = g.Cell(6, 3).Text;
                  Type(g, 6, 4, "4");
                  Type(g, 3, 3, "3");
              })
              .ThenMessage()
              .Then(() =>
              {
                  totals = g.Cell(3, 3).Text + "|" + g.Cell(6, 6).Text + "|" + g.Cell(7, 3).Text + "|" + g.Cell(7, 6).Text;
                  Click(Tool(Doc(4211), "btSave"));
              })
              .Then(() => Doc(4211) != null)
              .Then(() => Click(Tool(Doc(4211), "btClose"))));

            Assert.Equal("S2601 白色|S2601 黑色|合计：2", list);
            Assert.Equal("S01 南京路店:2,0|W01 总仓:20,15|SML|调出", matrix);
            Assert.Equal("查询:3:101:5", requeried);
            Assert.Equal("5", again);
            Assert.Equal(new[] { "调出量 3 大于可配量 2" }, ui.Messages.ToArray());
            Assert.Equal("0|9|5|9", totals);
            Assert.Equal("3:101:5 3:102:4", Func.UI.DB.ExecuteScalarStr("select string_agg(storeid || ':' || skuid || ':' || qty::int, ' ' order by skuid) from bustrandt where masterid=1"));
        }
        /// <summary>
        /// The distribution document (table 9004) opens with its sub-item BusRation over purchase CG0003
        /// and the stores S01/S02: a click on the style loads per colour what the purchase brings (可配量)
        /// and one 配货 row per store; the quantities typed in for the two stores are saved by 保存 as the
        /// document's lines. Giving a SKU out beyond what the purchase brings over all stores is refused
        /// with a warning (setting 4002 = 2) and the cell keeps its quantity.
        /// </summary>
        [Fact]
        public void RationDistributesAPurchaseOverTwoStores()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null;
            string list = null, stock = null, refused = null;
            List<string> asked = new List<string>();
            Func<string, int> row = tag => RowOfTag(g, tag);
            UiScript ui = RunModule(149, (main, u) => u
              .Then(() => OpenDoc(main, 149, "PH0001"))
              .Then(() => Doc(149) != null && (ration = Child<BusRation>(Doc(149))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
              .Then(() =>
              {
                  list = styles.Cell(1, 1).Text + " " + styles.Cell(1, 2).Text + "|" + styles.Cell(2, 1).Text;
                  ClickCell(styles, 1, 1);
              })
              .Then(() => (g = Field<FlexCell.Grid>(ration, "grid")).Rows > 5 && row("1,S2601,黑色") > 0)
              .Then(() =>
              {
                  int white = row("1,S2601,白色") - 3;
                  stock = g.Cell(white, 1).Text + ":" + g.Cell(white, 4).Text + ":" + g.Cell(white, 5).Text + "," + g.Cell(white, 6).Text
                      + "|" + g.Cell(0, 5).Text + g.Cell(0, 6).Text;
                  Type(g, row("1,S2601,白色"), 5, "6");
                  Type(g, row("2,S2601,白色"), 5, "4");
                  Type(g, row("2,S2601,白色"), 6, "6");
                  Type(g, row("1,S2601,黑色"), 5, "3");
                  Type(g, row("1,S2601,白色"), 6, "1");
              })
              .ThenMessage()
              .Then(() =>
              {
                  refused = g.Cell(row("1,S2601,白色"), 6).Text;
                  AnswerYes(asked);
                  Click(Tool(Doc(149), "btSave"));
              })
              .Then(() => asked.Count == 1)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Equal("S2601 圆领T恤|合计：1", list);
            Assert.Equal("白色:可配量:10,6|SM", stock);
            Assert.Equal(new[] { "总配货量 7 大于可配量 6" }, ui.Messages.ToArray());
            Assert.Equal("0", refused);
            Assert.Equal(new[] { "是否保存配货量？" }, asked.ToArray());
            Assert.Equal("1:101:6 1:104:3 2:101:4 2:102:6", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ' order by bespeakid, skuid) from busrationdt where masterid=1"));
            Assert.Equal("19", Func.ConvertMoney(Func.UI.DB.ExecuteScalarStr("select qty from busration where id=1")).ToString("0.##"));
        }

        /// <summary>
        /// The distribution PH0001 on its list tab: a double-click there before any style is opened does
        /// nothing; once S2601 is loaded, a quantity typed into the first line of the list is taken and
        /// saved, as in any other line.
        /// </summary>
        [Fact]
        public void RationListTabTakesItsFirstLine()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
            BusRation ration = null;
            FlexCell.Grid styles = null, list = null;
            string ids = null;
            List<string> asked = new List<string>();
            UiScript ui = RunModule(149, (main, u) => u
              .Then(() => OpenDoc(main, 149, "PH0001"))
              .Then(() => Doc(149) != null && (ration = Child<BusRation>(Doc(149))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
              .Then(() =>
              {
                  Field<TabControl>(ration, "tabControl1").SelectedIndex = 1;
                  list = Field<FlexCell.Grid>(ration, "grid2");
                  typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                  Field<TabControl>(ration, "tabControl1").SelectedIndex = 0;
                  ClickCell(styles, 1, 1);
              })
              .Then(() => Field<FlexCell.Grid>(ration, "grid").Rows > 5)
              .Then(() =>
              {
                  Field<TabControl>(ration, "tabControl1").SelectedIndex = 1;
                  ids = list.Cell(1, 10).Tag;
                  Type(list, 1, 10, "2");
              })
              .Then(() => { AnswerYes(asked); Click(Tool(Doc(149), "btSave")); })
              .Then(() => asked.Count == 1)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal(new[] { "是否保存配货量？" }, asked.ToArray());
            string[] key = ids.Split(',');
            Assert.Equal(key[1] + ":" + key[0] + ":2", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ') from busrationdt where masterid=1"));
        }

        /// <summary>
        /// S2602-03-M scanned into purchase CG0003 on its 采购明细 page takes the document's price (50); in
        /// distribution PH0001 of CG0003 a quantity typed for S2602 is then counted into the store's amount and saved.
        /// </summary>
        [Fact]
        public void ScannedPurchaseLineIsPricedAndDistributed()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null, page = null;
            List<string> asked = new List<string>();
            string priced = null;
            try
            {
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0003"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
              .Then(() => Enter((ToolStripTextBox)All<ToolStrip>(Doc(147)).First(t => t.Name == "toolSku").Items[1], "S2602-03-M"))
              .Then(() => (priced = Lines(3)).Contains("111:"))
              .Then(() => Click(Tool(Doc(147), "btClose")))
              .Then(() => main.OpenModule(149))
              .Then(() => OpenDoc(main, 149, "PH0001"))
              .Then(() => Doc(149) != null && (ration = Child<BusRation>(Doc(149))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 4)
              .Then(() => ClickCell(styles, 2, 1))
              .Then(() => (g = Field<FlexCell.Grid>(ration, "grid")).Rows > 3 && RowOfTag(g, "1,S2602,灰色") > 0)
              .Then(() => Type(g, RowOfTag(g, "1,S2602,灰色"), 5, "1"))
              .Then(() => { AnswerYes(asked); Click(Tool(Doc(149), "btSave")); })
              .Then(() => asked.Count == 1)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("1:111:1", Func.UI.DB.ExecuteScalarStr("select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ') from busrationdt where masterid=1"));
            Assert.Equal("101:10@50 102:6@50 104:4@50 111:1@50", priced);
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
                Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=3 and skuid=111");
            }
        }

        /// <summary>
        /// 智能配货 on the distribution of CG0003: store by store (the one with more money first) each empty
        /// cell (SKU by SKU in code order) gets what is left for the store, but no more than the purchase
        /// still has of the SKU after the stores before it, and no more than the store's money (可用金额 at
        /// the purchase price) still pays for: S01 (600) takes all 6 white M and, with the rest of its
        /// money, 6 white S; S02 (400) the other 4 white S and the 4 black S. 清除配货 empties the cells
        /// again, and saving the filled distribution stores it.
        /// </summary>
        [Fact]
        public void RationAutoFillKeepsToWhatIsLeftAndToTheStoresMoney()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null;
            string cleared = null;
            List<string> asked = new List<string>();
            Func<string, int> row = tag => RowOfTag(g, tag);
            Func<string> cells = () => g.Cell(row("1,S2601,白色"), 5).Text + "," + g.Cell(row("1,S2601,白色"), 6).Text + "," + g.Cell(row("1,S2601,黑色"), 5).Text
                + "|" + g.Cell(row("2,S2601,白色"), 5).Text + "," + g.Cell(row("2,S2601,白色"), 6).Text + "," + g.Cell(row("2,S2601,黑色"), 5).Text;
            UiScript ui = RunModule(149, (main, u) => u
              .Then(() => OpenDoc(main, 149, "PH0001"))
              .Then(() => Doc(149) != null && (ration = Child<BusRation>(Doc(149))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => (g = Field<FlexCell.Grid>(ration, "grid")).Rows > 5 && row("2,S2601,黑色") > 0)
              .Then(() => { AnswerYes(asked); Field<Button>(ration, "btAuto").PerformClick(); })
              .Then(() => asked.Count >= 1)
              .Then(() => { AnswerYes(asked); Field<Button>(ration, "btClear").PerformClick(); })
              .Then(() => asked.Count >= 2)
              .Then(() => { cleared = cells(); AnswerYes(asked); Field<Button>(ration, "btAuto").PerformClick(); })
              .Then(() => asked.Count >= 3)
              .Then(() => { AnswerYes(asked); Click(Tool(Doc(149), "btSave")); })
              .Then(() => asked.Count >= 4)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Equal(new[] { "是否对 S2601 进行智能配货？", "是否对 S2601 进行清除配货？", "是否对 S2601 进行智能配货？", "是否保存配货量？" }, asked.ToArray());
            Assert.Equal(",,|,,", cleared);
            Assert.Empty(ui.Messages);
            Assert.Equal("1:101:6 1:102:6 2:101:4 2:104:4", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ' order by bespeakid, skuid) from busrationdt where masterid=1"));
        }

        /// <summary>
        /// 清除配货 then 智能配货 on PH0001 whose distribution was saved before (S01 4 white S, S02 3 white M):
        /// the clear frees what the saved lines took, for the stores' labels and the fill alike, so the fill
        /// gives what it gives on an empty distribution.
        /// </summary>
        [Fact]
        public void RationClearThenAutoFillFreesTheSavedDistribution()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("insert into busrationdt(id, cid, masterid, bespeakid, skuid, qty) values (94501, 1, 1, 1, 101, 4), (94502, 1, 1, 2, 102, 3)");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null;
            List<string> asked = new List<string>();
            int saved = -1, cleared = -1;
            UiScript ui = RunModule(149, (main, u) => u
              .Then(() => OpenDoc(main, 149, "PH0001"))
              .Then(() => Doc(149) != null && (ration = Child<BusRation>(Doc(149))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => (g = Field<FlexCell.Grid>(ration, "grid")).Rows > 5 && RowOfTag(g, "2,S2601,黑色") > 0)
              .Then(() => { saved = Taken(g); AnswerYes(asked); Field<Button>(ration, "btClear").PerformClick(); })
              .Then(() => asked.Count >= 1)
              .Then(() => { cleared = Taken(g); AnswerYes(asked); Field<Button>(ration, "btAuto").PerformClick(); })
              .Then(() => asked.Count >= 2)
              .Then(() => { AnswerYes(asked); Click(Tool(Doc(149), "btSave")); })
              .Then(() => asked.Count >= 3)
              .Then(() => Click(Tool(Doc(149), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.True(saved > 0);
            Assert.Equal(0, cleared);
            // All of the purchase is given out again, each store as far as its money goes (S01 600, S02 400).
            Assert.Equal("1:12 2:8", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(bespeakid || ':' || q, ' ' order by bespeakid) from (select bespeakid, sum(qty)::int q from busrationdt where masterid=1 group by bespeakid) t"));
            Assert.Equal("101:10 102:6 104:4", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(skuid || ':' || q, ' ' order by skuid) from (select skuid, sum(qty)::int q from busrationdt where masterid=1 group by skuid) t"));
        }

        /// <summary>How many of the distribution grid's cells show a store's 已配 amount.</summary>
        static int Taken(FlexCell.Grid g)
        {
            int n = 0;
            for (int r = 0; r < g.Rows; r++)
                for (int c = 0; c < g.Cols; c++)
                    if (g.Cell(r, c).Text.Contains("已配：")) n++;
            return n;
        }

        /// <summary>
        /// Deleting lines of purchase CG0001 opened from its module: the ticked line goes with 删除 on the
        /// 采购明细 page (one dynamic delete of the chosen ids), and another with 删除 on its own edit form
        /// (opened by a double click), each after the question; the purchase's quantity follows.
        /// </summary>
        [Fact]
        public void PurchaseLinesAreDeletedFromThePageAndFromTheirEditForm()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) values (94601, 1, 1, 101, 1), (94602, 1, 1, 102, 2), (94603, 1, 1, 105, 3)");
            FlexCell.Grid page = null;
            DataEdit line = null;
            List<string> asked = new List<string>();
            string afterPage = null;
            int rows = 0;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null && page.Rows > 3)
              .Then(() => { rows = page.Rows; page.Cell(1, 3).SetFocus(); AnswerYes(asked); Click(Tool(page.Parent, "toolDelete")); })
              .Then(() => Func.UI.DB.ExecuteScalarStr("select count(*) from buspurdt where masterid=1") == "2")
              .Then(() => page.Rows == rows - 1)
              .Then(() =>
              {
                  afterPage = Lines(1);
                  OpenFirstLine(page);
              })
              .Then(() => (line = LineForm()) != null)
              .Then(() => { AnswerYes(asked); Click(Tool(line, "btDelete") ?? Tool(line, "btRecycle")); })
              .Then(() => Func.UI.DB.ExecuteScalarStr("select count(*) from buspurdt where masterid=1") == "1")
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal(2, asked.Count);
            Assert.Equal(2, afterPage.Split(' ').Length);
            Assert.Single(Lines(1).Split(' '));
        }

        /// <summary>
        /// Saving purchase headers opened from the module with 修改: CG0002 (no 引用订单, its empty reference
        /// sent as NULL) and CG0004 (whose saved procedure sums its lines) save without an error.
        /// </summary>
        [Fact]
        public void PurchaseHeadersSave()
        {
            Backstage.SignIn();
            List<string> errors = new List<string>();
            Func<DataEdit> edit = () => All<DataEdit>(ModuleDoc(147)).FirstOrDefault(x => !x.IsDisposed && x.Visible);
            Func<bool> saved = () =>
            {
                DataEdit e = edit();
                if (e == null || UiScript.Find<UserWait>(e, "userWait1").Visible && WaitError(e) == null) return false;
                errors.Add(WaitError(e));
                Click(Tool(e, "btClose"));
                return true;
            };
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0002"))
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btSave")))
              .Then(saved)
              .Then(() => edit() == null)
              .Then(() => OpenDoc(main, 147, "CG0004"))
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btSave")))
              .Then(saved));

            Assert.Empty(ui.Messages);
            Assert.Equal(new string[] { null, null }, errors.ToArray());
        }

        /// <summary>
        /// A purchase line's edit form (double click on the 采购明细 page of CG0001) refuses to save an emptied
        /// 数量 with the form's own check, and the line keeps its quantity.
        /// </summary>
        [Fact]
        public void PurchaseLineRefusesAnEmptyQuantity()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) values (94801, 1, 1, 101, 2)");
            FlexCell.Grid page = null;
            DataEdit line = null;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null && page.Rows > 2)
              .Then(() => OpenFirstLine(page))
              .Then(() => (line = LineForm()) != null)
              .Then(() =>
              {
                  All<PanelEx>(line).First(p => p.C.ColumnName == "QTY").Control.Text = "";
                  Click(Tool(line, "btSave"));
              })
              .ThenMessage()
              .Then(() => Click(Tool(line, "btClose")))
              .Then(() => Doc(147) != null)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Equal(new[] { "数量不能为空！" }, ui.Messages.ToArray());
            Assert.Equal("101:2", Lines(1));
        }

        /// <summary>
        /// 铺货单 PH0002 (module 150, table 9006, BusRation0) gives the main warehouse's stock out to S01/S02: per
        /// store it shows the store's own stock under 库存 and what it sold under 销售 (BusRation_Get by the
        /// table), and 保存 stores the typed quantities (BusRation0_Save).
        /// </summary>
        [Fact]
        public void StockDistributionShowsTheStoresStockAndSales()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=2");
            Func.UI.DB.ExecuteNonQueryStr("insert into tmpretail(id, cid, storeid, status) values (94301, 1, 1, 2)");
            Func.UI.DB.ExecuteNonQueryStr("insert into tmpretaildt(id, masterid, skuid, qty) values (94301, 94301, 101, 3)");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null;
            string shown = null;
            List<string> asked = new List<string>();
            Func<string, int> row = tag => RowOfTag(g, tag);
            UiScript ui = null;
            try
            {
                ui = RunModule(150, (main, u) => u
                  .Then(() => OpenDoc(main, 150, "PH0002"))
                  .Then(() => Doc(150) != null && (ration = Child<BusRation>(Doc(150))) != null)
                  .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
                  .Then(() => ClickCell(styles, 1, 1))
                  .Then(() => (g = Field<FlexCell.Grid>(ration, "grid")).Rows > 5 && row("1,S2601,白色") > 0)
                  .Then(() =>
                  {
                      int r = row("1,S2601,白色");
                      shown = string.Join(",", new[] { g.Cell(r - 2, 4), g.Cell(r - 2, 5), g.Cell(r - 1, 4), g.Cell(r - 1, 5), g.Cell(r, 4) }.Select(c => c.Text).ToArray());
                      Type(g, r, 5, "5");
                      AnswerYes(asked);
                      Click(Tool(Doc(150), "btSave"));
                  })
                  .Then(() => asked.Count >= 1)
                  .Then(() => Click(Tool(Doc(150), "btClose"))));
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from tmpretaildt where id=94301");
                Func.UI.DB.ExecuteNonQueryStr("delete from tmpretail where id=94301");
            }

            Assert.Equal("库存,2,销售,3,铺货", shown);
            Assert.Equal(new[] { "是否保存铺货量？" }, asked.ToArray());
            Assert.Empty(ui.Messages);
            Assert.Equal("1:101:5", Func.UI.DB.ExecuteScalarStr("select string_agg(bespeakid || ':' || skuid || ':' || qty::int, ' ') from busrationdt where masterid=2"));
            Assert.Equal("5", Func.ConvertMoney(Func.UI.DB.ExecuteScalarStr("select qty from busration where id=2")).ToString("0.##"));
        }

            /// <summary>
        /// The navigation pages of 业务管理 - 业务导航 open in the main window from their groups in the menu
        /// tree — purchase (NavPur), stock (NavStock) and sales (NavSale, its tiles from the user's modules
        /// of the group) — and a tile opens its module: 采购单 (module 147) from NavPur, 调拨单 (4211) from NavSale.
        /// </summary>
        [Fact]
        public void NavigationPagesOpenAndTheirTilesOpenModules()
        {
            Backstage.SignIn();
            FormMain main = MainWindowTests.NewMain();
            NavPur pur = null;
            NavStock stock = null;
            NavSale sale = null;
            DataList purList = null, tranList = null;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible)
              .Then(() => main.toolStrip1.Items.OfType<ToolStripDropDownButton>().First(d => d.Name == "btLogo").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "业务管理").PerformClick())
              .Then(() => Gui.Click(main.toolStrip1.Items.OfType<ToolStripButton>().First(b => b.Text == "业务导航")))
              .Then(() => MainWindowTests.TreeLabels().Any(l => l.Text == "销售导航"))
              .Then(() =>
              {
                  foreach (string nav in new[] { "库存导航", "销售导航", "采购导航" }) MainWindowTests.Click(MainWindowTests.TreeLabel(nav, true));
                  pur = main.dockPanel().Documents.OfType<NavPur>().FirstOrDefault();
                  stock = main.dockPanel().Documents.OfType<NavStock>().FirstOrDefault();
                  sale = main.dockPanel().Documents.OfType<NavSale>().FirstOrDefault();
              })
              .Then(() => sale.Controls.Find("p4211", false).Length == 1)
              .Then(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pur.Controls.Find("p147", true)[0], new object[] { EventArgs.Empty }))
              .Then(() => (purList = ModuleDoc(147)) != null && purList.B != null && Cells(UiScript.Find<FlexCell.Grid>(purList, "grid1")).Contains("CG0002"))
              .Then(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sale.Controls.Find("p4211", false)[0], new object[] { EventArgs.Empty }))
              .Then(() => (tranList = ModuleDoc(4211)) != null && tranList.B != null && Cells(UiScript.Find<FlexCell.Grid>(tranList, "grid1")).Contains("DB0001"))
              .Then(() => main.Close());
            ui.Run(() => main.ShowDialog());

            Assert.Equal("采购导航|库存导航|销售导航", pur.Text + "|" + stock.Text + "|" + sale.Text);
            Assert.True(stock.Controls.Find("p147", true).Length == 1);
            Assert.Equal("采购单|9001|调拨单|9003", purList.Text + "|" + purList.TableId + "|" + tranList.Text + "|" + tranList.TableId);
            Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray()); // only the question on closing the main window
        }

        /// <summary>All texts of a grid's cells, separated by "|".</summary>
        static string Cells(FlexCell.Grid g)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int r = 0; r < g.Rows; r++)
                for (int c = 0; c < g.Cols; c++) sb.Append(g.Cell(r, c).Text).Append('|');
            return sb.ToString();
        }

        /// <summary>The visible list window of module modId, or null.</summary>
        static DataList ModuleDoc(int modId)
        {
            foreach (Form f in Application.OpenForms)
                if (f is DataList && ((DataList)f).ModuleId == modId && f.Visible) return (DataList)f;
            return null;
        }
        /// <summary>The ratio lines of purchase p as "style,colour,ratio:packs", in that order.</summary>
        static string RatLines(int p)
        {
            return Func.ConvertStr(Func.UI.DB.ExecuteScalarStr("select string_agg(styleid || ',' || clrid || ',' || ratid || ':' || qty::int, ' ' order by styleid, clrid, ratid) from buspurdtrat where masterid=:1", p));
        }

        /// <summary>
        /// 新增 on the 配码明细 page (BUSPURDTRAT) of purchase CG0001 opened from its module opens the ratio matrix MatrixRat: the style
        /// typed in is looked up (GetMatrixRat in the block) and shows per colour the ratios whose sizes
        /// the style has; packs typed by colour and ratio — a number in a colour's 输入量 cell fills all
        /// its ratios — are saved by 确定 as the style's ratio lines (RATSTYLEADD).
        /// </summary>
        [Fact]
        public void RatioEntrySavesPacksByColourAndRatio()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtrat where masterid=1");
            MatrixRat m = null;
            FlexCell.Grid g = null, page = null;
            string shown = null;
            RunModule(147, (main, ui) => ui
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "配码明细")) != null)
              .Then(() => Click(Tool(page.Parent, "toolInsert")))
              .Then(() => (m = Open<MatrixRat>()) != null)
              .Then(() =>
              {
                  PanelEx style = Field<PanelEx>(m, "plStyle");
                  style.Control.Text = "S2601";
                  Key(style.Control, Keys.Return);
              })
              .Then(() => { g = Field<FlexCell.Grid>(m, "grid1"); return WaitError(m) != null || g.Rows == 11; })
              .Then(() =>
              {
                  Assert.Null(WaitError(m));
                  shown = g.Cell(5, 1).Text + "|" + g.Cell(10, 1).Text + "|" + g.Cell(0, 3).Text.Replace("\r\n", "") + "|" + g.Cell(0, 4).Text.Replace("\r\n", "");
                  g.Cell(5, 3).Text = "2";
                  g.Cell(10, 2).Text = "1";
                  Click(Field<ToolStripButton>(m, "btOK"));
              })
              .Then(() => WaitError(m) != null || !m.Visible)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Null(WaitError(m));
            Assert.Equal("白色|黑色|[A]S1M2L1|[B]S1M1L1", shown);
            Assert.Equal("11,1,1:2 11,2,1:1 11,2,2:1", RatLines(1));
        }

        /// <summary>
        /// 引用订单 in the 其他 menu of purchase CG0004 (by ratio, referencing order DD0001) opens the
        /// order reference BusDtRefRat (builder action BUSDTREF, GetBusDtRef): it lists the order's ratio
        /// lines (订单, 款号, 颜色, 配码, 订货套数, 未到套数, then the input column 数量 and the packs the purchase's
        /// store holds, 收货方: GetRatQty, and the 单价 in yuan and fen); the packs typed into 数量 are added by 确定
        /// to the purchase's ratio lines (RATADD), onto a line the purchase already has.
        /// </summary>
        [Fact]
        public void OrderReferenceAddsTheEnteredPacksToTheRatioLines()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtrat where masterid=4");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdtrat(id, cid, masterid, styleid, clrid, ratid, qty) values (94001, 1, 4, 11, 1, 1, 1)");
            // Store 3 holds 20 S and 15 M of white S2601; with 4 L it holds 4 packs of S1M2L1.
            Func.UI.DB.ExecuteNonQueryStr("insert into defstock(storeid, skuid, qty) values (3, 103, 4)");
            BusDtRefRat r = null;
            FlexCell.Grid g = null;
            string list = null;
            DataEdit de = null;
            UiScript ui = null;
            try
            {
                ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0004"))
              .Then(() => (de = Doc(147)) != null)
              .Then(() =>
              {
                  ToolStripDropDownButton others = (ToolStripDropDownButton)Field<ToolStrip>(de, "toolAct").Items["btOthers"];
                  foreach (ToolStripItem it in others.DropDownItems) if (it.Text == "引用订单") it.PerformClick();
              })
              .Then(() => (r = Open<BusDtRefRat>() ?? Child<BusDtRefRat>(de)) != null && r.B2 != null && r.B2.DataTable != null && (g = Field<FlexCell.Grid>(r, "grid1")).Rows > 3)
              .Then(() =>
              {
                  Func<string, int> row = id => { for (int i = 1; i < g.Rows; i++) if (g.Cell(i, 2).Text == id) return i; return -1; };
                  list = g.Cell(0, 10).Text + "," + g.Cell(0, 11).Text + "|" + string.Join(",", new[] { 4, 5, 6, 7, 8, 9, 11 }.Select(c => g.Cell(row("9311"), c).Text).ToArray());
                  list += "|" + g.Cell(0, 12).Text + ":" + typeof(FlexCell.Grid).GetMethod("DisplayText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { row("9311"), 12 });
                  foreach (string id in new[] { "9311", "9313" })
                  {
                      // typed as a user types: a key opens the cell's editor, Enter ends it
                      g.Cell(row(id), 10).SetFocus();
                      typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { new KeyPressEventArgs('2') });
                      typeof(FlexCell.Grid).GetMethod("EndEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, new object[] { true });
                  }
                  Click(Field<ToolStripButton>(r, "btOK"));
              })
              .Then(() => WaitError(r) != null || !r.Visible)
              .Then(() => Click(Tool(de, "btClose"))));
            }
            finally { Func.UI.DB.ExecuteNonQueryStr("delete from defstock where storeid=3 and skuid=103"); }

            Assert.Equal("数量,收货方|DD0001,S2601,白色,S1M2L1,5,4,4|单价:180.00", list);
            Assert.Empty(ui.Messages);
            Assert.Null(WaitError(r));
            Assert.Equal("11,1,1:3 12,2,1:2", RatLines(4));
        }

        /// <summary>
        /// The matrix's rules: an unknown style, typed after a click into its box, is refused by the style lookup (款号(..)不存在或已作废)
        /// and leaves no matrix; 确定 without any quantity warns 请输入数量！ and saves nothing; a
        /// document without its own price shows no price box; entering a SKU that is already on the
        /// document adds to its line instead of adding a second one; a style narrowed by typing is taken by Return.
        /// </summary>
        [Fact]
        public void MatrixRefusesUnknownStylesAndEmptyEntriesAndAddsToExistingLines()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("update buspur set qty=0 where id=1");
            MatrixGrid m = null;
            ComboList box = null;
            FlexCell.Grid g = null, page = null;
            string unknown = null, first = null;
            bool priceBox = true;
            Action<string> style = text =>
            {
                PanelEx p = Field<PanelEx>(m, "plStyle");
                p.Control.Text = text;
                Key(p.Control, Keys.Return);
            };
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
              .Then(() => Click(Tool(page.Parent, "toolInsert")))
              .Then(() => (m = Open<MatrixGrid>()) != null)
              .Then(() => { PanelEx p = Field<PanelEx>(m, "plStyle"); Press(p.Control, 10, p.Control.Height / 2); style("NOSUCH"); })
              .Then(() => (unknown = WaitError(m)) != null)
              .Then(() =>
              {
                  Assert.Equal(1, Field<FlexCell.Grid>(m, "grid1").Rows);
                  style("S2601");
              })
              .Then(() => (g = Field<FlexCell.Grid>(m, "grid1")).Rows == 12)
              .Then(() =>
              {
                  priceBox = Field<ToolStripTextBox>(m, "txFPrice").Available;
                  Click(Field<ToolStripButton>(m, "btOK"));
              })
              .ThenMessage()
              .Then(() => { g.Cell(5, 3).Text = "2"; Click(Field<ToolStripButton>(m, "btOK")); })
              .Then(() => !m.Visible)
              .Then(() => { first = Lines(1); Click(Tool(page.Parent, "toolInsert")); })
              .Then(() => (m = Open<MatrixGrid>()) != null)
              .Then(() => { box = (ComboList)Field<PanelEx>(m, "plStyle").Control; box.SelectAll(); Type(box, "s26"); })
              .Then(() => box.Items.Count > 0)
              .Then(() => Type(box, "\r"))
              .Then(() => (g = Field<FlexCell.Grid>(m, "grid1")).Rows == 12)
              .Then(() =>
              {
                  g.Cell(5, 3).Text = "3";
                  g.Cell(10, 5).Text = "1";
                  Click(Field<ToolStripButton>(m, "btOK"));
              })
              .Then(() => !m.Visible)
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Contains("款号(NOSUCH)不存在或已作废", unknown);
            Assert.False(priceBox);
            Assert.Equal(new[] { "请输入数量！" }, ui.Messages.ToArray());
            Assert.Equal("101:2", first);
            Assert.Equal("101:5 106:1", Lines(1));
            Assert.Equal("6", Func.ConvertMoney(Func.UI.DB.ExecuteScalarStr("select qty from buspur where id=1")).ToString("0.##"));
        }

        /// <summary>
        /// 全矩阵 on the 采购明细 page of purchase CG0005 (referencing order DH0001) opens MatrixRef: a row
        /// per style and colour of the order shows by size what is left (未配), ordered (订货), in the order's
        /// store (可配) and taken (已配), the purchase's own lines under 分配; the sizes typed there are saved
        /// by 保存 as the purchase's lines, and the sums show order, purchase and the customer's credit.
        /// </summary>
        [Fact]
        public void FullMatrixShowsTheOrderAndSavesTheAllocation()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=5");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) select coalesce(max(id), 0) + 1, 1, 5, 101, 1 from buspurdt");
            MatrixRef m = null;
            FlexCell.Grid page = null, g = null;
            string shown = null, sum = null;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0005"))
              .Then(() => Doc(147) != null && (page = Page(Doc(147), "采购明细")) != null)
              .Then(() => ToolText(page.Parent, "全矩阵").PerformClick())
              .Then(() => (m = Child<MatrixRef>(ModuleDoc(147))) != null && m.Visible && (g = Field<FlexCell.Grid>(m, "grid")) != null && g.Rows > 4)
              .Then(() =>
              {
                  shown = string.Join("|", Enumerable.Range(4, g.Rows - 4).Select(r => string.Join(",", Enumerable.Range(1, g.Cols - 1).Select(c => g.Cell(r, c).Text).ToArray())).ToArray());
                  Type(g, 4, 7, "3");
                  Type(g, 6, 8, "2");
                  Click(Field<ToolStripButton>(m, "btSave"));
                  sum = Field<ToolStripLabel>(m, "lbSum").Text;
                  Click(Field<ToolStripButton>(m, "btClose"));
              })
              .Then(() => Click(Tool(Doc(147), "btClose"))));

            Assert.Empty(ui.Messages);
            Assert.Equal("S2601,圆领T恤,白色,99,50,服装码,1,,,,1,8,5,,,13,10,5,,,15,20,15,,,35,2,0,,,2"
                + "|S2601,圆领T恤,黑色,99,50,服装码,,,,,0,5,,,,5,6,,,,6,8,,,,8,1,,,,1"
                + "|S2602,休闲长裤,灰色,199,120,服装码,,,,,0,,4,,,4,,4,,,4,,,,,0,,0,,,0", shown);
            Assert.Equal("订单:25(1530.00),未配:22(1380.00),本单:5.00(),可用:3620.00", sum);
            Assert.Equal("101:3 111:2", Func.UI.DB.ExecuteScalarStr("select string_agg(skuid || ':' || qty::int, ' ' order by skuid) from buspurdt where masterid=5"));
        }

        /// <summary>
        /// The 图片 page of purchase CG0001 opened from its module (the sub-table /*Images*/, Images_Get): 添加
        /// uploads the picked picture with its thumbnail and shows it last (Images_Insert); 前移 moves the
        /// selected one before its neighbour (Images_Move), 绑定颜色 binds it to a colour of the styles on the
        /// lines (Images_GetClr, Images_SetClr) and 删除 removes one after the question (Images_Delete). An
        /// upload that the server refuses, its transfer window closed, adds nothing.
        /// </summary>
        [Fact]
        public void ImagesPageAddsMovesColoursAndDeletesPictures()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurimg where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdtms where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("delete from buspurdt where masterid=1");
            Func.UI.DB.ExecuteNonQueryStr("insert into buspurdt(id, cid, masterid, skuid, qty) values (94401, 1, 1, 101, 1)");
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "images-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            foreach (string n in new[] { "front", "back" })
                using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(300, 200))
                    bmp.Save(System.IO.Path.Combine(dir, n + ".jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            Images page = null;
            FlowLayoutPanel flow = null;
            List<string> asked = new List<string>();
            string colours = null, shown = null;
            Action<int> pick = i => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(flow.Controls[i], new object[] { EventArgs.Empty });
            // The stand-in server's files (stubs/AppServer/bin/Release/Server): a folder where the next upload's file
            // goes (named by the second) makes the server refuse it.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.Directory.Exists(System.IO.Path.Combine(root, "stubs/AppServer/bin/Release"))) root = System.IO.Path.GetDirectoryName(root);
            List<string> taken = Enumerable.Range(0, 30).Select(s => System.IO.Path.Combine(root, "stubs/AppServer/bin/Release/Server/000001/BUSPURIMG",
                DateTime.Now.AddSeconds(s).ToString("yyyyMMddHHmmss") + ".jpg")).ToList();
            taken.ForEach(d => System.IO.Directory.CreateDirectory(d));
            int refused = -1;
            UiScript ui = RunModule(147, (main, u) => u
              .Then(() => OpenDoc(main, 147, "CG0001"))
              .Then(() =>
              {
                  TabPage p = Doc(147) == null ? null : All<TabPage>(Doc(147)).FirstOrDefault(x => x.Text == "图片");
                  if (p != null) ((TabControl)p.Parent).SelectedTab = p;
                  return p != null && (page = Child<Images>(p)) != null;
              })
              .Then(() => { flow = UiScript.Find<FlowLayoutPanel>(page, "flow1"); Later(main, UiScript.Find<Button>(page, "btInsert").PerformClick); })
              .Then(() => AdminTests.PickFile(System.IO.Path.Combine(dir, "front.jpg")))
              .Then(() => Application.OpenForms.OfType<TransBox>().Any(b => All<Label>(b).Any(l => l.Name == "lblStatus" && l.Text.Length > 0 && l.Text != "Complete")))
              .Then(() => { Application.OpenForms.OfType<TransBox>().First().Close(); taken.ForEach(d => System.IO.Directory.Delete(d)); })
              .Then(() =>
              {
                  UiScript.Find<Button>(page, "btRefresh").PerformClick();
                  refused = flow.Controls.Count + Func.ConvertInt(Func.UI.DB.ExecuteScalarStr("select count(1) from buspurimg where masterid=1"));
              })
              .Then(() => Later(main, UiScript.Find<Button>(page, "btInsert").PerformClick))
              .Then(() => AdminTests.PickFile(System.IO.Path.Combine(dir, "front.jpg")))
              .Then(() => flow.Controls.Count == 1)
              .Then(() => Later(main, UiScript.Find<Button>(page, "btInsert").PerformClick))
              .Then(() => AdminTests.PickFile(System.IO.Path.Combine(dir, "back.jpg")))
              .Then(() => flow.Controls.Count == 2 && flow.Controls.Cast<PictureBox>().All(b => b.Image != null))
              .Then(() =>
              {
                  pick(1);
                  UiScript.Find<Button>(page, "btPrev").PerformClick();
                  ComboBox clr = UiScript.Find<ComboBox>(page, "ddlClr");
                  colours = string.Join(",", clr.Items.Cast<System.Data.DataRowView>().Select(r => r["CLRNAME"].ToString()).ToArray());
                  clr.SelectedIndex = 1;
                  UiScript.Find<Button>(page, "btClr").PerformClick();
              })
              .Then(() =>
              {
                  // a step of its own: the script's next tick, due while the server is asked, would close the question
                  pick(1);
                  AnswerYes(asked);
                  UiScript.Find<Button>(page, "btDelete").PerformClick();
                  UiScript.Find<Button>(page, "btRefresh").PerformClick();
              })
              .Then(() => flow.Controls.Count == 1)
              .Then(() =>
              {
                  System.Data.DataRow r = (System.Data.DataRow)flow.Controls[0].Tag;
                  shown = r["IMAGE1"] + ":" + r["CLRNAME"];
                  Click(Tool(Doc(147), "btClose"));
              }));
            System.IO.Directory.Delete(dir, true);

            Assert.Empty(ui.Messages);
            Assert.Equal(new[] { "是否删除? 注意删除后不可恢复！" }, asked.ToArray());
            Assert.Equal("白色,黑色", colours);
            Assert.Equal("back.jpg:黑色", shown);
            Assert.Equal("back.jpg:2:1", Func.UI.DB.ExecuteScalarStr("select string_agg(image1 || ':' || clrid || ':' || sortid, ' ') from buspurimg where masterid=1"));
            Assert.Equal(0, refused);
        }

        /// <summary>
        /// 配货单(称重) PH0003 (module 151, table 9007, BusRationW) over purchase CG0003: a store's 配货 row takes
        /// gross weight, tare and count (毛重/皮重/数量) and its last size gets gross less tare times count;
        /// 保存 stores the quantity with the weights (BusRationW_Get, BusRationW_Save).
        /// </summary>
        [Fact]
        public void WeighedRationTakesTheQuantityFromTheWeights()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from busrationdt where masterid=3");
            BusRation ration = null;
            FlexCell.Grid styles = null, g = null;
            string heads = null, qty = null;
            List<string> asked = new List<string>();
            int r = 0;
            UiScript ui = RunModule(151, (main, u) => u
              .Then(() => OpenDoc(main, 151, "PH0003"))
              .Then(() => Doc(151) != null && (ration = Child<BusRationW>(Doc(151))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(ration, "gridStyle2")).Rows == 3)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => (r = RowOfTag(g = Field<FlexCell.Grid>(ration, "grid"), "1,S2601,白色")) > 0)
              .Then(() =>
              {
                  heads = g.Cell(0, g.Cols - 3).Text + g.Cell(0, g.Cols - 2).Text + g.Cell(0, g.Cols - 1).Text;
                  Type(g, r, g.Cols - 3, "5");
                  Type(g, r, g.Cols - 2, "0.5");
                  Type(g, r, g.Cols - 1, "2");
                  qty = g.Cell(0, g.Cols - 7).Text + ":" + g.Cell(r, g.Cols - 7).Text;
              })
              .Then(() => { AnswerYes(asked); Click(Tool(Doc(151), "btSave")); })
              .Then(() => asked.Count >= 1)
              .Then(() => Click(Tool(Doc(151), "btClose"))));

            Assert.Equal("毛重皮重数量", heads);
            Assert.Equal("M:4", qty);
            Assert.Equal(new[] { "是否保存配货量？" }, asked.ToArray());
            Assert.Empty(ui.Messages);
            Assert.Equal("1:102:4:5:0.5:2", Func.UI.DB.ExecuteScalarStr(
                "select string_agg(bespeakid || ':' || skuid || ':' || qty::int || ':' || trim_scale(w1) || ':' || trim_scale(w2) || ':' || trim_scale(q1), ' ') from busrationdt where masterid=3"));
        }

        /// <summary>
        /// 总部调拨单 DB0002 (module 4212, table 9008, BusTranZZ): a click on a style/colour lists by size per
        /// giving store what it can give, sold, still gets and gives, with the store's share of the stock;
        /// the quantities typed into a store's 调出 row are saved by 保存 as the transfer's lines (BusTranZZ_Set).
        /// A quantity typed before 重新查询 is saved first, and shows again when the style is clicked back in edit mode.
        /// </summary>
        [Fact]
        public void HeadOfficeTransferTakesQuantitiesByStore()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("delete from bustrandt where masterid=2");
            BusTranZZ tran = null;
            FlexCell.Grid styles = null, g = null;
            Button search = null;
            string shown = null, requeried = null, again = null;
            UiScript ui = RunModule(4212, (main, u) => u
              .Then(() => OpenDoc(main, 4212, "DB0002"))
              .Then(() => Doc(4212) != null && (tran = Child<BusTranZZ>(Doc(4212))) != null)
              .Then(() => (styles = Field<FlexCell.Grid>(tran, "gridStyle2")).Rows == 4)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => (g = Field<FlexCell.Grid>(tran, "grid")).Rows == 10)
              .Then(() =>
              {
                  shown = string.Join(",", new[] { g.Cell(1, 1), g.Cell(1, 2), g.Cell(1, 3), g.Cell(4, 2), g.Cell(5, 1), g.Cell(5, 3), g.Cell(0, 7), g.Cell(5, 7) }.Select(c => c.Text).ToArray());
                  Type(g, 8, 3, "5");
                  search = Field<Button>(tran, "btSearch");
                  search.PerformClick();
              })
              .Then(() =>
              {
                  requeried = search.Text + ":" + Func.UI.DB.ExecuteScalarStr("select string_agg(storeid || ':' || skuid || ':' || qty::int, ' ' order by skuid) from bustrandt where masterid=2");
                  search.PerformClick();
              })
              .Then(() => styles.Rows == 4 && Doc(4212) != null)
              .Then(() => ClickCell(styles, 1, 1))
              .Then(() => g.Rows == 10)
              .Then(() =>
              {
                  again = g.Cell(8, 3).Text;
                  Type(g, 8, 4, "4");
                  Click(Tool(Doc(4212), "btSave"));
              })
              .Then(() => Click(Tool(Doc(4212), "btClose"))));

            Assert.Equal("S01 南京路店,可配,2,调出,W01 总仓,20,品类库存占比,94.6", shown);
            Assert.Equal("查询:3:101:5", requeried);
            Assert.Equal("5", again);
            Assert.Empty(ui.Messages);
            Assert.Equal("3:101:5 3:102:4", Func.UI.DB.ExecuteScalarStr("select string_agg(storeid || ':' || skuid || ':' || qty::int, ' ' order by skuid) from bustrandt where masterid=2"));
        }

        /// <summary>
        /// RFID退货 in the 其他 menu of the till's open bill, opened from 零售单 (module 2291) while the till
        /// (module 728) runs: the reader's known tags are each booked on the bill as one returned piece
        /// (RFID_RET) and the till shows the bill with the return lines.
        /// </summary>
        [Fact]
        public void RfidReturnBooksTheTagsOntoTheTillsBill()
        {
            using (RfidReaderHost reader = new RfidReaderHost("E0001", "E0002", "X9999"))
            {
                Backstage.SignIn();
                FormBase.SetAppSet("Store", "S01");
                FormBase.SetAppSet("StoreNo", "A");
                FormBase.SetAppSet("StoreName", "南京路店");
                Func.UI.DB.ExecuteNonQueryStr("update tmpretail set status=1 where status=0");
                Func.UI.DB.ExecuteNonQueryStr("delete from sysparmuser where userid=:1 and parmcode=6030", FormBase.User.ID);
                PosMain pm = null;
                int bill = 0, lines = 0;
                UiScript ui = RunModule(728, (main, u) => u
                  .Then(() => (pm = PosMain.Instance) != null && pm.B2 != null && pm.B2.DataTable != null)
                  .Then(() => { bill = pm.ItemId; main.OpenModule(2291); })
                  .Then(() => OpenDoc(main, 2291, Convert.ToString(pm.MasterId)))
                  .Then(() => Doc(2291) != null)
                  .Then(() => Later(main, ToolText(Doc(2291), "RFID退货").PerformClick))
                  .Then(() =>
                  {
                      InputBox ib = Open<InputBox>();
                      if (ib == null) return false;
                      ib.txtInput.Text = reader.Address;
                      UiScript.Find<Button>(ib, "btnOK").PerformClick();
                      return true;
                  })
                  .Then(() => pm.B2.DataTable != null && (lines = pm.B2.DataTable.Rows.Count) == 2)
                  .Then(() => Click(Tool(Doc(2291), "btClose"))));

                Assert.Equal(2, lines);
                Assert.Empty(ui.Messages);
                Assert.Equal("101:-1:8 102:-1:8", Func.UI.DB.ExecuteScalarStr("select string_agg(skuid || ':' || qty::int || ':' || status, ' ' order by skuid) from tmpretaildt where masterid=:1", bill));
            }
        }
    }
}
