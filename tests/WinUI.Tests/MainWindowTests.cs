using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>
    /// The online main window against the stand-in application server (stubs/AppServer, seed.sql):
    /// the login that the licence check refuses, and behind it FormMain with its module bar, menu
    /// tree and favourites.
    /// </summary>
    public class MainWindowTests
    {
        /// <summary>
        /// The login window with the stand-in's address: the connection test shows 连接成功, the
        /// seeded user's login goes to CheckLogin, and its licence refusal is shown; no login passes.
        /// </summary>
        [Fact]
        public void LoginAgainstStandInConnectsThenShowsLicenceRefusal()
        {
            string url = FormBase.GetAppSet("Url"), company = FormBase.GetAppSet("Company");
            FormBase.SetAppSet("Url", Backstage.Url);
            FormBase.SetAppSet("Company", "000001");
            try
            {
                CheckLogin login = new CheckLogin();
                login.Tag = new string[0];
                UiScript ui = new UiScript();
                ui.Then(() => login.Visible && UiScript.Find<Label>(login, "lbConn").Text == "连接成功")
                  .Then(() =>
                  {
                      UiScript.Find<TextBox>(login, "txUser").Text = "000";
                      UiScript.Find<TextBox>(login, "txPass").Text = "123456";
                      UiScript.Find<Button>(login, "btLogin").PerformClick();
                  })
                  .ThenMessage()
                  .Then(() => login.Close());
                ui.Run(() => login.Open());

                Assert.Equal(new[] { "许可服务器不可用，拒绝登录" }, ui.Messages.ToArray());
                Assert.NotEqual(DialogResult.OK, login.DialogResult);
            }
            finally
            {
                FormBase.SetAppSet("Url", url);
                FormBase.SetAppSet("Company", company);
            }
        }

        /// <summary>
        /// FormMain behind the check: the logo drop-down lists the top modules, the bar shows the
        /// children of the first one and the tree its groups and items; a tree item opens its list;
        /// another top module swaps the bar and the tree. Closing it, answered no, leaves it open.
        /// </summary>
        [Fact]
        public void MainWindowBuildsModuleBarAndMenuTreeFromSeed()
        {
            Backstage.SignIn();
            FormMain main = NewMain();
            string[] logo = null, logoShown = null, bar = null, bar2 = null, favs = null;
            string[][] tree = null, tree2 = null;
            DataList list = null;
            List<string> declined = new List<string>();
            bool stayed = false;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible && Tree() != null)
              .Then(() =>
              {
                  ToolStripDropDownButton btLogo = (ToolStripDropDownButton)main.toolStrip1.Items["btLogo"];
                  logo = btLogo.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
                  logoShown = btLogo.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text).ToArray();
                  bar = ModuleBar(main);
                  tree = TreeTexts();
                  favs = Favourites();
                  Click(TreeLabel("客户列表"));
              })
              .Then(() => (list = main.dockPanel().Documents.OfType<DataList>().FirstOrDefault()) != null)
              .Then(() =>
              {
                  ToolStripDropDownButton btLogo = (ToolStripDropDownButton)main.toolStrip1.Items["btLogo"];
                  btLogo.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "业务管理").PerformClick();
                  bar2 = ModuleBar(main);
                  tree2 = TreeTexts();
                  Gui.Answer(declined, DialogResult.No, UiScript.ExitQuestion);
                  main.Close();
              })
              .Then(() => { stayed = main.Visible; main.Close(); });
            RunMain(ui, main);

            Assert.Equal(new[] { "基础资料", "业务管理" }, logo.Take(2).ToArray());
            Assert.DoesNotContain("基础资料", logoShown);
            Assert.Equal(new[] { "客户管理", "系统设置" }, bar);
            Assert.Equal(new[] { "客户资料", "客户查询" }, tree[0]);
            Assert.Equal(new[] { "客户列表", "客户查询" }, tree[1]);
            Assert.Contains("客户列表", favs);
            Assert.Equal(1001, list.TableId);
            Assert.Equal(10111, list.ModuleId);
            Assert.Equal("销售管理", bar2[0]);
            Assert.Equal("销售资料", tree2[0][0]);
            Assert.Equal("销售客户", tree2[1][0]);
            Assert.Empty(ui.Messages.Where(m => m != "是否要退出系统？"));
            Assert.Equal(new[] { UiScript.ExitQuestion }, declined.ToArray());
            Assert.True(stayed);
        }

        /// <summary>
        /// A user who must give a password for guarded modules (UserPara 1024) clicks 系统设置, whose module is
        /// marked PASSWORD: his own password is refused, the administrator's opens it.
        /// </summary>
        [Fact]
        public void GuardedModuleOpensWithTheAdministratorsPasswordOnly()
        {
            Backstage.SignIn();
            Func.UI.DB.ExecuteNonQueryStr("update sysuser set userpara=1024, loginpswd=:1 where id=19", Func.Encrypt("654321"));
            Func.UI.DB.ExecuteNonQueryStr("update sysmodule set modulememo='PASSWORD' where id=102");
            bool ownOpened = true, adminOpened = false;
            Func<ToolStripButton> setup = () => FormMain.Instance.toolStrip1.Items.OfType<ToolStripButton>().First(b => b.Text == "系统设置");
            try
            {
                Backstage.SignIn(19);
                FormMain main = NewMain();
                UiScript ui = new UiScript();
                ui.Then(() => main.Visible && Tree() != null)
                  .Then(() => main.BeginInvoke(new Action(() => Gui.Click(setup()))))
                  .Then(() => PayWindowTests.Answer("654321"))
                  .ThenMessage()
                  .Then(() => { ownOpened = setup().Checked; main.BeginInvoke(new Action(() => Gui.Click(setup()))); })
                  .Then(() => PayWindowTests.Answer("123456"))
                  .Then(() => setup().Checked)
                  .Then(() => { adminOpened = true; main.Close(); });
                RunMain(ui, main);

                Assert.Equal(new[] { "用户密码不匹配", UiScript.ExitQuestion }, ui.Messages.ToArray());
                Assert.False(ownOpened);
                Assert.True(adminOpened);
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("update sysmodule set modulememo='' where id=102");
                Func.UI.DB.ExecuteNonQueryStr("update sysuser set userpara=0, loginpswd=(select loginpswd from sysuser where id=1) where id=19");
            }
        }

        /// <summary>
        /// A module opened from the tree is added to the favourites through its list's 收藏 menu; after
        /// 设置 - 刷新 (answered yes) the favourites list it again; 取消收藏 takes it away.
        /// </summary>
        [Fact]
        public void FavouriteAddedFromListMenuIsListedAfterRefresh()
        {
            Backstage.SignIn();
            FormMain main = NewMain();
            string[] before = null, after = null, removed = null;
            UiScript ui = new UiScript();
            try
            {
                ui.Then(() => main.Visible && Tree() != null)
                  .Then(() =>
                  {
                      before = Favourites();
                      Click(TreeLabel("客户查询", true));
                      Click(TreeLabel("客户查询", false));
                  })
                  .Then(() => main.dockPanel().Documents.OfType<DataList>().Any(d => d.ModuleId == 10121))
                  .Then(() =>
                  {
                      DataList list = main.dockPanel().Documents.OfType<DataList>().First(d => d.ModuleId == 10121);
                      ToolStripDropDownButton others = (ToolStripDropDownButton)Item(list, "btOthers");
                      others.DropDownItems["btFavs"].PerformClick();
                  })
                  .ThenMessage()
                  .Then(() =>
                  {
                      // 刷新 asks first; a yes closes every window and loads the main window again.
                      Gui.AnswerYes(new List<string>());
                      Settings(main, "刷新").PerformClick();
                      after = Favourites();
                      return after.Contains("客户查询") && !main.dockPanel().Documents.OfType<DataList>().Any();
                  })
                  .Then(() =>
                  {
                      Control tile = MemuFavor.Instance.Controls.Find("plFavor", true)[0].Controls.Cast<Control>()
                          .First(p => p.Controls.OfType<Label>().Any(l => l.Text == "客户查询"));
                      Invoke(tile, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
                      Gui.AnswerYes(new List<string>());
                      ((ToolStripMenuItem)typeof(MemuFavor).GetField("btCancel", BindingFlags.Instance | BindingFlags.NonPublic)
                          .GetValue(MemuFavor.Instance)).PerformClick();
                      removed = Favourites();
                      return !removed.Contains("客户查询");
                  })
                  .Then(() => main.Close());
                RunMain(ui, main);
            }
            finally
            {
                Func.UI.DB.ExecuteNonQueryStr("delete from sysfavor where userid=:1 and moduleid=:2", 1, 10121);
            }

            Assert.DoesNotContain("客户查询", before);
            Assert.Equal("已加入我的收藏！", ui.Messages[0]);
            Assert.Contains("客户查询", after);
            Assert.Contains("客户列表", after);
            Assert.DoesNotContain("客户查询", removed);
            Assert.Contains("客户列表", removed);
        }

        /// <summary>
        /// An unread message pops up when the main window opens (GetSysMsg2); 设置 - 消息 then lists the user's
        /// own messages (table 536, not another user's); 设置 - 用户设置 lists the
        /// parameters a user may personalise (none is the user's own yet), and a ticked one saved (保存) is the user's
        /// own value from then on, alone; unticked and saved again, it is not.
        /// </summary>
        [Fact]
        public void MessagesListTheUsersOwnAndUserSetupSavesAPersonalValue()
        {
            Backstage.SignIn();
            IDataProvider db = Func.UI.DB;
            db.ExecuteNonQueryStr("delete from sysparmuser where userid=1");       // own values earlier tests left (the RFID reader's 6030)
            db.ExecuteNonQueryStr("insert into sysmsg(cid, userid, title, content, sender, isread) values (1, 19, '他人', '别的用户的消息', '系统管理员', 1)");
            db.ExecuteNonQueryStr("insert into sysmsg(cid, userid, title, content, sender, isread) values (1, 1, '到货通知', '进货单已到货', '仓库', 0)");
            FormMain main = NewMain();
            string[] titles = null, codes = null;
            string saved = null, popup = null, ticks = null, ticked = null, unticked = null, own = null;
            UiScript ui = new UiScript();
            try
            {
                ui.Then(() => main.Visible && Tree() != null && Application.OpenForms.OfType<UserMsg>().Any(m => m.Visible))
                  .Then(() =>
                  {
                      UserMsg m = Application.OpenForms.OfType<UserMsg>().First(x => x.Visible);
                      popup = Gui.All<Label>(m)[0].Text;
                      m.Close();
                  })
                  .Then(() => Settings(main, "消息").PerformClick())
                  .Then(() =>
                  {
                      DataList l = main.dockPanel().Documents.OfType<DataList>().FirstOrDefault(d => d.TableId == 536);
                      if (l == null || l.B == null || UiScript.Find<UserWait>(l, "userWait1").Visible) return false;
                      FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(l, "grid1");
                      titles = Enumerable.Range(1, g.Rows - 2).Select(r => g.Cell(r, 4).Text).ToArray();
                      return true;
                  })
                  .Then(() => Settings(main, "用户设置").PerformClick())
                  .Then(() => UserSetup.Instance.Visible && !UiScript.Find<UserWait>(UserSetup.Instance, "userWait1").Visible
                      && UiScript.Find<FlexCell.Grid>(UserSetup.Instance, "grid").Rows > 1)
                  .Then(() =>
                  {
                      FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(UserSetup.Instance, "grid");
                      codes = Enumerable.Range(1, g.Rows - 1).Select(r => g.Cell(r, 1).Text).ToArray();
                      ticks = string.Concat(Enumerable.Range(1, g.Rows - 1).Select(r => g.Cell(r, 4).Text));
                      int row = Array.IndexOf(codes, "3151") + 1;
                      g.Cell(row, 4).Text = "1";
                      g.Cell(row, 3).Text = "10";
                      Gui.Click(UiScript.Find<ToolStrip>(UserSetup.Instance, "toolParm").Items["btOK"]);
                  })
                  .Then(() => (saved = db.ExecuteScalarStr("select parmvalue from sysparmuser where userid=1 and parmcode=3151")) != null
                      && !UiScript.Find<UserWait>(UserSetup.Instance, "userWait1").Visible)
                  .Then(() =>
                  {
                      // Reloaded: 3151 alone is the user's own; unticked and saved, it is no longer.
                      FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(UserSetup.Instance, "grid");
                      own = db.ExecuteScalarStr("select count(*) from sysparmuser where userid=1 and parmvalue is not null");
                      ticked = string.Concat(Enumerable.Range(1, g.Rows - 1).Select(r => g.Cell(r, 4).Text));
                      g.Cell(Array.IndexOf(codes, "3151") + 1, 4).Text = "0";
                      Gui.Click(UiScript.Find<ToolStrip>(UserSetup.Instance, "toolParm").Items["btOK"]);
                  })
                  .Then(() => db.ExecuteScalarStr("select count(*) from sysparmuser where userid=1 and parmvalue is not null") == "0"
                      && !UiScript.Find<UserWait>(UserSetup.Instance, "userWait1").Visible)
                  .Then(() => unticked = string.Concat(Enumerable.Range(1, UiScript.Find<FlexCell.Grid>(UserSetup.Instance, "grid").Rows - 1)
                      .Select(r => UiScript.Find<FlexCell.Grid>(UserSetup.Instance, "grid").Cell(r, 4).Text)))
                  .Then(() => main.Close());
                RunMain(ui, main);
            }
            finally
            {
                db.ExecuteNonQueryStr("delete from sysmsg where userid=19 or title='到货通知'");
                db.ExecuteNonQueryStr("delete from sysparmuser where userid=1 and parmcode=3151");
            }

            Assert.Equal("到货通知", popup);
            Assert.Equal(new[] { "到货通知", "欢迎" }, titles);
            Assert.Contains("3151", codes);
            Assert.DoesNotContain("3004", codes);
            Assert.Equal("10", saved);
            string none = new string('0', codes.Length), only3151 = none.Remove(Array.IndexOf(codes, "3151"), 1).Insert(Array.IndexOf(codes, "3151"), "1");
            Assert.Equal(none, ticks);
            Assert.Equal("1", own);
            Assert.Equal(only3151, ticked);
            Assert.Equal(none, unticked);
        }

        /// <summary>
        /// With a transfer document open in the main window, Ctrl+Q, Alt+Q and Alt+W open the image list,
        /// the style image and the item info floating at system parameter 3135; Alt+P asks for a second
        /// screen; a style picked in the document's transfer matrix shows its stored picture (GetStyleImage,
        /// loaded from the server's files) and its info; Alt+F1 hides and shows the tool bar; Ctrl+Q and
        /// Alt+Q again hide their windows.
        /// </summary>
        [Fact]
        public void PosSideWindowsFollowTheStylePickedInADocument()
        {
            Backstage.SignIn();
            IDataProvider db = Func.UI.DB;
            string file = "\\" + FormBase.User.Company + "\\DEFSTYLE\\S2601.png";
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(40, 30))
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // The client's file service (MTOMRef; its SOAP base type is not referenced here).
                Type mtom = typeof(FormMain).Assembly.GetType("Normetro.Frame.WinUI.MTOMRef");
                mtom.GetMethod("AppendChunk").Invoke(Activator.CreateInstance(mtom), new object[] { file, ms.ToArray(), 0L });
            }
            db.ExecuteNonQueryStr("update defstyle set image1='S2601.png', image1_path=:1 where id=11", file);
            string rect = FormBase.GetAppSet("PosImages_Rect");
            FormMain main = NewMain();
            DataEdit de = new DataEdit { TableId = 9003, ItemId = 1 };
            FlexCell.Grid styles = null;
            PosImage image = null;
            PosImages images = null;
            PosInfo info = null;
            System.Drawing.Rectangle at = System.Drawing.Rectangle.Empty;
            string[] infoRows = null;
            string shown = null;
            bool barHidden = false, barShown = false, hidden = false;
            UiScript ui = new UiScript();
            try
            {
                ui.Then(() => main.Visible && Tree() != null)
                  .Then(() => main.OpenMdi(de))
                  .Then(() => All(de).OfType<BusTranEx>().Any())
                  .Then(() => (styles = (FlexCell.Grid)typeof(BusTranEx).GetField("gridStyle2", BindingFlags.Instance | BindingFlags.NonPublic)
                      .GetValue(All(de).OfType<BusTranEx>().First())).Rows == 4)
                  .Then(() =>
                  {
                      Key(main, Keys.Control | Keys.Q);
                      Key(main, Keys.Alt | Keys.Q);
                      Key(main, Keys.Alt | Keys.W);
                      Key(main, Keys.Alt | Keys.P);
                  })
                  .ThenMessage()
                  .Then(() =>
                  {
                      images = Application.OpenForms.OfType<PosImages>().FirstOrDefault(f => f.Visible);
                      image = Application.OpenForms.OfType<PosImage>().FirstOrDefault(f => f.Visible);
                      info = Application.OpenForms.OfType<PosInfo>().FirstOrDefault(f => f.Visible);
                      if (images == null || image == null || info == null) return false;
                      at = image.FloatPane.FloatWindow.Bounds;
                      styles.Cell(2, 1).SetFocus();
                      return true;
                  })
                  .Then(() => UiScript.Find<PictureBox>(image, "picImage").Image != null)
                  .Then(() =>
                  {
                      shown = UiScript.Find<Label>(image, "lbName").Text + " " + UiScript.Find<PictureBox>(image, "picImage").Image.Size;
                      infoRows = UiScript.Find<ListView>(info, "lvInfo").Items.Cast<ListViewItem>()
                          .Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
                      Key(main, Keys.Alt | Keys.F1);
                      barHidden = !main.toolStrip1.Visible;
                      Key(main, Keys.Alt | Keys.F1);
                      barShown = main.toolStrip1.Visible;
                      Key(main, Keys.Control | Keys.Q);
                      Key(main, Keys.Alt | Keys.Q);
                      hidden = images.IsHidden && image.IsHidden && !info.IsHidden;
                  })
                  .Then(() => main.Close());
                RunMain(ui, main);
            }
            finally
            {
                db.ExecuteNonQueryStr("update defstyle set image1=null, image1_path=null where id=11");
                FormBase.SetAppSet("PosImages_Rect", rect ?? "");
            }

            Assert.Equal("找不到第二个显示器，请先扩展多显示器", ui.Messages[0]);
            Assert.Equal(new System.Drawing.Rectangle(120, 80, 360, 320), at);
            Assert.Equal("S2601 " + new System.Drawing.Size(40, 30), shown);
            Assert.Equal(new[] { "款号=S2601", "品名=圆领T恤" }, infoRows);
            Assert.True(barHidden && barShown);
            Assert.True(hidden);
        }

        /// <summary>
        /// With 自动升级 (3004) = 2, a main window whose server has a newer client version than the local
        /// Version (GetNewVer) says so (a notice) and opens 系统升级 with both versions; 升级 needs the upgrade
        /// program next to the client, which is missing here, and says so.
        /// </summary>
        [Fact]
        public void NewerVersionOnTheServerOpensTheUpgradeWindow()
        {
            Backstage.SignIn();
            IDataProvider db = Func.UI.DB;
            db.ExecuteNonQueryStr("insert into sysclientver(ver) values (2100)");
            db.ExecuteNonQueryStr("update sysparm set parmvalue='2' where cid=1 and parmcode=3004");
            Func.UI.FM.Parms.Clear();
            FormMain main = NewMain();
            string info = null;
            UiScript ui = new UiScript();
            try
            {
                ui.Then(() => main.Visible && main.dockPanel().Documents.OfType<UpgradeForm>().Any())
                  .Then(() =>
                  {
                      UpgradeForm up = main.dockPanel().Documents.OfType<UpgradeForm>().First();
                      info = Gui.All<Label>(up)[0].Text;
                      Gui.All<Button>(up).First(b => b.Text == "升级").PerformClick();
                  })
                  .ThenMessage()
                  .Then(() => main.Close());
                RunMain(ui, main);
            }
            finally
            {
                db.ExecuteNonQueryStr("delete from sysclientver");
                db.ExecuteNonQueryStr("update sysparm set parmvalue='0' where cid=1 and parmcode=3004");
                Func.UI.FM.Parms.Clear();
            }

            Assert.Contains("当前版本：2000", info);
            Assert.Contains("最新版本：2100", info);
            Assert.Contains(ui.Messages, m => m.StartsWith("找不到升级程序："));
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>A key pressed while the main window has focus (KeyPreview hands it to FormMain_KeyDown).</summary>
        static void Key(Form form, Keys keys)
        {
            Invoke(form, "OnKeyDown", new KeyEventArgs(keys));
        }

        /// <summary>
        /// Runs the main window modally with the script. Mono's ToolStripTextBox paints its border
        /// through Parent as ToolStrip and throws when that parent is not one (the list window's page
        /// box); without a handler that ends the modal loop. Only that fault is let through.
        /// </summary>
        static void RunMain(UiScript ui, FormMain main)
        {
            List<Exception> errors = new List<Exception>();
            System.Threading.ThreadExceptionEventHandler h = (o, e) => errors.Add(e.Exception);
            Application.ThreadException += h;
            try { ui.Run(() => main.ShowDialog()); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; " + string.Join("; ", errors.Select(x => x.ToString()).Distinct())); }
            finally { Application.ThreadException -= h; }
            Assert.Empty(errors.Where(e => !(e is NullReferenceException && e.StackTrace.Contains("ToolStripTextBoxControl.OnPaintInternal"))));
        }

        /// <summary>A fresh main window: the previous test's one is closed, and its tree and favourites go with it.</summary>
        internal static FormMain NewMain()
        {
            FieldInfo f = typeof(FormMain).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FormMain old = (FormMain)f.GetValue(null);
            if (old != null && !old.IsDisposed) old.Dispose();
            f.SetValue(null, null);
            FormMain main = FormMain.Instance;
            main.StartPosition = FormStartPosition.Manual;
            main.Bounds = Screen.PrimaryScreen.WorkingArea;
            return main;
        }

        static MenuTree Tree()
        {
            return Application.OpenForms.OfType<MenuTree>().FirstOrDefault(t => t.Visible);
        }

        /// <summary>Texts of the module buttons on the bar (ToolStripButtons after the logo).</summary>
        static string[] ModuleBar(FormMain main)
        {
            return main.toolStrip1.Items.OfType<ToolStripButton>().Select(b => b.Text).ToArray();
        }

        /// <summary>The shown module's tree: [0] group headers, [1] items, top to bottom.</summary>
        static string[][] TreeTexts()
        {
            List<Label> labels = TreeLabels();
            Func<Label, bool> isGroup = l => ((DataRow)l.Tag)["AllLevel"].ToString().Length == 7;
            return new[]
            {
                labels.Where(isGroup).Select(l => l.Text).ToArray(),
                labels.Where(l => !isGroup(l)).Select(l => l.Text).ToArray()
            };
        }

        internal static List<Label> TreeLabels()
        {
            Panel shown = Tree().Controls.OfType<Panel>().First(p => p.Visible);
            List<Label> all = new List<Label>();
            Walk(shown, all);
            // Top-docked panels are laid out from the last child up; each group's items follow it.
            return all.OrderBy(l => Order(l, shown)).ToList();
        }

        /// <summary>Top-docked controls stack from the last child down: a higher index is higher up.</summary>
        static int Order(Control c, Control root)
        {
            int y = 0;
            for (Control x = c; x != root; x = x.Parent)
                y -= x.Parent.Controls.GetChildIndex(x) * (x.Parent == root ? 1000 : 1);
            return y;
        }

        static void Walk(Control c, List<Label> into)
        {
            foreach (Control k in c.Controls)
            {
                if (k is Label && k.Tag is DataRow) into.Add((Label)k);
                Walk(k, into);
            }
        }

        internal static Label TreeLabel(string text, bool group = false)
        {
            return TreeLabels().First(l => l.Text == text && (((DataRow)l.Tag)["AllLevel"].ToString().Length == 7) == group);
        }

        static string[] Favourites()
        {
            return MemuFavor.Instance.Controls.Find("plFavor", true)[0].Controls.Cast<Control>()
                .SelectMany(p => p.Controls.OfType<Label>()).Select(l => l.Text).ToArray();
        }

        static ToolStripItem Settings(FormMain main, string text)
        {
            ToolStripDropDownButton drop = main.toolStrip1.Items.OfType<ToolStripDropDownButton>().First(d => d.Text == "设置");
            return drop.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        static ToolStripItem Item(Control root, string name)
        {
            foreach (ToolStrip ts in All(root).OfType<ToolStrip>())
                if (ts.Items.ContainsKey(name)) return ts.Items[name];
            return null;
        }

        static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control k in All(c)) yield return k;
            }
        }

        /// <summary>A user's click on a control (labels and panels have no PerformClick).</summary>
        internal static void Click(Control c)
        {
            Invoke(c, "OnClick", EventArgs.Empty);
        }

        static void Invoke(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }
    }

    static class MainWindowExt
    {
        public static WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel(this FormMain main)
        {
            return (WeifenLuo.WinFormsUI.Docking.DockPanel)typeof(FormMain)
                .GetField("dockPanel1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
        }
    }
}
