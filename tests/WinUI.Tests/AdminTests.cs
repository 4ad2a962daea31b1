using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;
using Xunit;
using static WinUI.Tests.Gui;

namespace WinUI.Tests
{
    /// <summary>
    /// Administration and tool forms, opened as FormMain.OpenModule opens a module whose
    /// ModuleDiag names a form class, behind the licence check, against the stand-in server.
    /// </summary>
    public class AdminTests
    {
        public AdminTests() { Backstage.SignIn(); }

        static FormBase Ui { get { return (FormBase)Func.UI; } }

        /// <summary>As FormMain.OpenModule: the module row (GetSameMod), the ModuleDiag class, its ids and caption.</summary>
        static FormBase OpenModule(int modId)
        {
            DataRow btn = Ui.DB.ExecuteDataRow("GetSameMod", modId, Ui.UserId);
            string diag = btn["ModuleDiag"].ToString();
            FormBase f = (FormBase)Ui.CreateInstance(diag);
            f.ModuleId = modId;
            f.TableId = Func.ConvertInt(btn["ContentId"]);
            f.Text = Func.StrConv(btn["DispName"].ToString());
            return f;
        }

        /// <summary>
        /// Like UiScript, for jobs that ask first: steps run one by one from a UI timer (which also
        /// ticks inside the modal loops the program opens); a question box is answered 是 (Yes)
        /// and its text kept in Questions, any other message box is read into Messages and closed.
        /// </summary>
        sealed class YesScript
        {
            public readonly List<string> Questions = new List<string>(), Messages = new List<string>();
            readonly Queue<Func<bool>> _steps = new Queue<Func<bool>>();

            public YesScript Then(Func<bool> step) { _steps.Enqueue(step); return this; }
            public YesScript Then(Action step) { return Then(() => { step(); return true; }); }

            public void Run(Action open, int timeoutMs = 20000)
            {
                DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
                bool busy = false, late = false;
                string opened = "";
                Timer t = new Timer { Interval = 50 };
                t.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!f.Visible || f.GetType().Name != "MessageBoxForm") continue;
                        BindingFlags nf = BindingFlags.NonPublic | BindingFlags.Instance;
                        string text = (string)f.GetType().GetField("msgbox_text", nf).GetValue(f);
                        MessageBoxButtons kind = (MessageBoxButtons)f.GetType().GetField("msgbox_buttons", nf).GetValue(f);
                        if (kind == MessageBoxButtons.YesNo || kind == MessageBoxButtons.YesNoCancel)
                        {
                            Questions.Add(text);
                            f.GetType().GetMethod("YesClick", nf).Invoke(f, new object[] { f, EventArgs.Empty });   // the box's 是 button
                        }
                        else
                        {
                            Messages.Add(text);
                            f.Close();
                        }
                    }
                    if (busy || late) return;
                    if (DateTime.Now > end)
                    {
                        late = true;
                        opened = string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Visible ? "+" : "-")));
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
                        return;
                    }
                    busy = true;
                    try { if (_steps.Count > 0 && _steps.Peek()()) _steps.Dequeue(); }
                    finally { busy = false; }
                };
                t.Start();
                try { open(); }
                finally { t.Stop(); t.Dispose(); }
                if (late) throw new TimeoutException("script timed out with " + _steps.Count + " steps left; questions: " + string.Join(" | ", Questions) + "; messages: " + string.Join(" | ", Messages) + "; forms: " + opened);
            }
        }

        static string Scalar(string sql, params object[] args)
        {
            return Func.ConvertStr(Ui.DB.ExecuteScalarStr(sql, args));
        }

        /// <summary>
        /// 修改密码 (ChangePswd): the confirmation must match, a wrong old password gives the
        /// code's warning and nothing is stored; the right one stores the new password encrypted.
        /// </summary>
        [Fact]
        public void ChangePasswordChecksConfirmAndOldPasswordThenStoresIt()
        {
            string orig = Scalar("select loginpswd from sysuser where id=:1", 1);
            FormBase f = OpenModule(10211);
            UiScript ui = new UiScript();
            ToolStripButton ok = null;
            try
            {
                ui.Then(() => f.Visible)
                  .Then(() =>
                  {
                      ok = (ToolStripButton)UiScript.Find<ToolStrip>(f, "toolAct").Items["btOK"];
                      UiScript.Find<TextBox>(f, "txPass").Text = "123456";
                      UiScript.Find<TextBox>(f, "txChange").Text = "654321";
                      UiScript.Find<TextBox>(f, "txConfirm").Text = "654320";
                      ok.PerformClick();
                  })
                  .ThenMessage()
                  .Then(() =>
                  {
                      UiScript.Find<TextBox>(f, "txPass").Text = "111111";
                      UiScript.Find<TextBox>(f, "txConfirm").Text = "654321";
                      ok.PerformClick();
                  })
                  .ThenMessage()
                  .Then(() => Assert.Equal(orig, Scalar("select loginpswd from sysuser where id=:1", 1)))
                  .Then(() =>
                  {
                      UiScript.Find<TextBox>(f, "txPass").Text = "123456";
                      ok.PerformClick();
                  })
                  .Then(() => !f.Visible);
                ui.Run(() => f.Open(), 30000);

                Assert.Equal(new[] { "登录密码和确认密码不一致，请输入两遍相同密码", "密码验证错误，请重试" }, ui.Messages.ToArray());
                Assert.Equal(DialogResult.OK, f.DialogResult);
                Assert.Equal(Func.Encrypt("654321"), Scalar("select loginpswd from sysuser where id=:1", 1));
                Assert.Equal(Func.Encrypt("654321"), FormBase.User.LoginPswd);
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update sysuser set loginpswd=:1 where id=:2", orig, 1);
                FormBase.User.LoginPswd = orig;
            }
        }

        /// <summary>
        /// 公司设置 (UserAdmin): resetting the interface key asks first and then stores a new
        /// 32-digit key for the company and the signed-in user.
        /// </summary>
        [Fact]
        public void CompanyAdminResetsTheAppKey()
        {
            FormBase f = OpenModule(10212);
            YesScript ui = new YesScript();
            string shown = null;
            ui.Then(() => f.Visible)
              .Then(() => f.BeginInvoke(new Action(UiScript.Find<Button>(f, "btReset").PerformClick)))
              .Then(() => !string.IsNullOrEmpty(UiScript.Find<Label>(f, "txKey").Text))
              .Then(() => { shown = UiScript.Find<Label>(f, "txKey").Text; f.Close(); });
            ui.Run(() => f.Open());

            Assert.Equal(new[] { "是否重置密钥？重置后所有接口都要修改。" }, ui.Questions.ToArray());
            Assert.Matches("^[0-9A-F]{32}$", shown);
            Assert.Equal(shown, Scalar("select appkey from syscompany where id=:1", 1));
            Assert.Equal(shown, FormBase.User.AppKey);
            Ui.DB.ExecuteNonQueryStr("update syscompany set appkey='' where id=:1", 1);
            FormBase.User.AppKey = "";
        }

        /// <summary>
        /// 公司设置 - 数据重算 with 重算在途 chosen: after the question the company's submitted transfers are what
        /// is on the way to their store (a store with none has none).
        /// </summary>
        [Fact]
        public void CompanyAdminRecalculatesStockOnTheWay()
        {
            Ui.DB.ExecuteNonQueryStr("insert into bustran(id, cid, billno, storeid, status) values (97, 1, 'DB0097', 1, 2)");
            Ui.DB.ExecuteNonQueryStr("insert into bustrandt(id, cid, masterid, storeid, skuid, qty) values (9701, 1, 97, 3, 101, 4)");
            try
            {
                FormBase f = OpenModule(10212);
                YesScript ui = new YesScript();
                ui.Then(() => f.Visible)
                  .Then(() =>
                  {
                      UiScript.Find<ComboBox>(f, "cmbType").SelectedItem = "重算在途";
                      f.BeginInvoke(new Action(UiScript.Find<Button>(f, "btResetData").PerformClick));
                  })
                  .Then(() => ui.Messages.Count > 0)
                  .Then(() => f.Close());
                ui.Run(() => f.Open());

                Assert.Equal(new[] { "是否重算在途？" }, ui.Questions.ToArray());
                Assert.Equal(new[] { "重算在途成功" }, ui.Messages.ToArray());
                Assert.Equal("4.00", Scalar("select wayqty from defstock where storeid=1 and skuid=101"));
                Assert.Equal("0.00", Scalar("select wayqty from defstock where storeid=3 and skuid=102"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from bustrandt where masterid=97");
                Ui.DB.ExecuteNonQueryStr("delete from bustran where id=97");
                Ui.DB.ExecuteNonQueryStr("update defstock set wayqty=case when storeid=3 and skuid=102 then 5 else 0 end");
            }
        }

        /// <summary>Picks a file in the open-file dialog that is showing (Mono's dialog form: its file-name box, then its 打开 button's handler).</summary>
        internal static bool PickFile(params string[] paths)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible) continue;
                FieldInfo owner = null;
                for (Type t = f.GetType(); t != null && owner == null; t = t.BaseType)
                    owner = t.GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                FileDialog dlg = owner == null ? null : owner.GetValue(f) as FileDialog;
                if (dlg == null) continue;
                // The dialog opens on the folder Mono remembers (~/.mono/mwf_config), which may be gone: go to the file's own first.
                // Its view makes the pictures' thumbnails on a thread that calls into this one holding a lock, and a change of
                // folder (or the dialog's close) waits on that lock: the thread is told to stop, a tick later the lock is taken
                // here first, and the folder changes, then the file is picked, each under it.
                object view = typeof(FileDialog).GetField("mwfFileView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                object thumbs = view.GetType().GetField("thumbCreator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                FieldInfo stopped = thumbs == null ? null : thumbs.GetType().GetField("stopped", BindingFlags.NonPublic | BindingFlags.Instance);
                if (thumbs != null && !(bool)stopped.GetValue(thumbs)) { stopped.SetValue(thumbs, true); return false; }
                object lockobject = thumbs == null ? new object() : thumbs.GetType().GetField("lockobject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(thumbs);
                if (!System.Threading.Monitor.TryEnter(lockobject)) return false;
                try
                {
                    string folder = Path.GetDirectoryName(paths[0]);
                    string shown = (string)view.GetType().GetField("currentRealFolder", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                    if ((shown ?? "").TrimEnd('/') != folder)
                    {
                        view.GetType().GetMethod("ChangeDirectory", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(object), typeof(string) }, null)
                            .Invoke(view, new object[] { null, folder });
                        return false;
                    }
                    ComboBox name = (ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                    name.Text = paths.Length == 1 ? paths[0] : "\"" + string.Join("\" \"", paths) + "\"";
                    typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { dlg, EventArgs.Empty });
                }
                finally { System.Threading.Monitor.Exit(lockobject); }
                return true;
            }
            return false;
        }

        /// <summary>The bytes the server serves for a stored file, none while it has none.</summary>
        static byte[] Served(string path)
        {
            try { return new WebClient().DownloadData(((HttpProvider)Ui.DB).POSTURL + "/" + path); }
            catch (WebException) { return new byte[0]; }
        }

        /// <summary>
        /// POS logo upload (UserAdmin 小票LOGO): an image over 100K is refused with the code's
        /// warning; a picked image goes through TransBox and the MTOM file service to
        /// &lt;company&gt;\\PosLogo.jpg on the server, the box closes, and the form loads the logo
        /// back from there (the server serves the same bytes).
        /// </summary>
        [Fact]
        public void CompanyAdminUploadsThePosLogoAndRefusesLargeImages()
        {
            string dir = Path.Combine(Path.GetTempPath(), "i8-upload-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string small = Path.Combine(dir, "logo.jpg"), big = Path.Combine(dir, "big.jpg");
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(300, 200))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp)) g.Clear(System.Drawing.Color.FromArgb(255, new Random().Next(256), 0, 0));
                bmp.Save(small, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            File.WriteAllBytes(big, new byte[102401]);
            FormBase f = OpenModule(10212);
            UiScript ui = new UiScript();
            Button bt = null;
            ui.Then(() => f.Visible)
              .Then(() => { bt = UiScript.Find<Button>(f, "btPosLogo"); f.BeginInvoke(new Action(bt.PerformClick)); })
              .Then(() => PickFile(big))
              .ThenMessage()
              .Then(() => f.BeginInvoke(new Action(bt.PerformClick)))
              .Then(() => PickFile(small))
              // The box may open and close between two ticks: the server serving this run's image tells the upload is done.
              .Then(() => Served(FormBase.User.Company + "/PosLogo.jpg").SequenceEqual(File.ReadAllBytes(small)))
              .Then(() => !Application.OpenForms.OfType<TransBox>().Any())
              .Then(() => UiScript.Find<PictureBox>(f, "pbPosLogo").Image != null)
              .Then(() => f.Close());
            ui.Run(() => f.Open(), 30000);

            Assert.Equal(new[] { "为保证小票打印流畅，图片文件请压缩成小于 100K" }, ui.Messages.ToArray());
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// TransBox error path: an upload whose local file is missing ends its row as failed with
        /// the error text, the box stays open (only a clean finish closes it with OK) and nothing
        /// reaches the server.
        /// </summary>
        [Fact]
        public void TransBoxKeepsAFailedUploadOpenWithItsError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "i8-upload-" + Guid.NewGuid().ToString("N"));
            TransBox bad = new TransBox();
            bad.IsUpload = true;
            bad.Files.Add("\\" + FormBase.User.Company + "\\Missing.jpg", new SysFile(Path.Combine(dir, "missing.jpg")));
            UiScript ui = new UiScript();
            Normetro.Frame.WinUI.Transfer.TaskPanelItem row = null;
            ui.Then(() => bad.Visible)
              .Then(() =>
              {
                  row = UiScript.Find<Normetro.Frame.WinUI.Transfer.TaskPanel>(bad, "taskPanel1").List.FirstOrDefault();
                  return row != null && row.op.Status == Normetro.Frame.WinUI.Transfer.TaskStatus.Failed;
              })
              .Then(() => bad.Close());
            ui.Run(() => bad.Open());
            Assert.Contains("missing.jpg", row.lblStatus.Text);
            Assert.NotEqual(DialogResult.OK, bad.DialogResult);
            Assert.Empty(Served(FormBase.User.Company + "/Missing.jpg"));
        }

        /// <summary>系统工具 (UserTool): the SQL in the source box runs statement by statement on the server; an error is shown in the result box.</summary>
        [Fact]
        public void UserToolRunsSqlStatements()
        {
            FormBase f = OpenModule(10213);
            UiScript ui = new UiScript();
            string ok = null, bad = null;
            try
            {
                ui.Then(() => f.Visible)
                  .Then(() =>
                  {
                      ToolStripItem sql = UiScript.Find<ToolStrip>(f, "toolStrip1").Items["btSql"];
                      // Release builds (Func.Release()) hide the SQL buttons; shown as a developer build shows them.
                      Assert.False(sql.Visible);
                      sql.Visible = true;
                      UiScript.Find<TextBox>(f, "txOrig").Text = "update defcustom set name='工具改名' where id=4;update defcustom set status=0 where id=4";
                      Click(sql);
                      ok = UiScript.Find<TextBox>(f, "txDest").Text;
                      UiScript.Find<TextBox>(f, "txOrig").Text = "update nosuchtable set x=1";
                      Click(sql);
                      bad = UiScript.Find<TextBox>(f, "txDest").Text;
                      f.Close();
                  });
                ui.Run(() => f.Open());

                Assert.EndsWith("执行成功。", ok);
                Assert.Equal("工具改名", Scalar("select name from defcustom where id=:1", 4));
                Assert.Equal("0", Scalar("select status from defcustom where id=:1", 4));
                Assert.Contains("nosuchtable", bad);
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update defcustom set name='西部连锁店', status=1 where id=4");
            }
        }

        /// <summary>接口测试 (APITest): lists systableapi by code; picking one fills its sample request with the company and key; 调用接口 posts it to the server.</summary>
        [Fact]
        public void ApiTestListsTheApiTableAndCallsIt()
        {
            FormBase f = OpenModule(10214);
            UiScript ui = new UiScript();
            string[] items = null;
            string first = null, second = null, answer = null;
            ui.Then(() => f.Visible)
              .Then(() => UiScript.Find<ComboBox>(f, "cbApi").Items.Count > 0)
              .Then(() =>
              {
                  ComboBox cb = UiScript.Find<ComboBox>(f, "cbApi");
                  items = cb.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                  first = UiScript.Find<TextBox>(f, "txIn").Text;
                  cb.SelectedIndex = 1;
                  second = UiScript.Find<TextBox>(f, "txIn").Text;
                  UiScript.Find<TextBox>(f, "txIn").Text = second.Replace("\"store\":\"\"", "\"store\":\"W\"");
                  UiScript.Find<Button>(f, "btApi").PerformClick();
              })
              .Then(() => (answer = UiScript.Find<TextBox>(f, "txOut").Text) != "")
              .Then(() => f.Close());
            ui.Run(() => f.Open());

            Assert.Equal(new[] { "eboss.goods.get 商品查询", "eboss.stock.get 库存查询", "wscapi 微商城接口" }, items);
            Assert.Contains("\"appid\":\"" + FormBase.User.Company + "\"", first);
            Assert.Contains("\"method\":\"eboss.goods.get\"", first);
            Assert.Contains("eboss.stock.get", second);
            Assert.DoesNotContain("APPID", second);
            // 调用接口 posts it to the server's ebossapi.ashx: the stock of the stores whose code starts with W.
            JObject got = JObject.Parse(answer);
            Assert.True((bool)got["success"]);
            Assert.Equal(new[] { "W01|S2601-01-M|15", "W01|S2601-01-S|20", "W01|S2601-02-S|8" }, ((JArray)got["data"]).Select(r => r["store"] + "|" + r["sku"] + "|" + (int)(decimal)r["qty"]).ToArray());
        }

        /// <summary>
        /// As a user opens a module from the menu tree: a fresh main window, FormMain.OpenModule, then the
        /// steps (message boxes are read into the script).
        /// </summary>
        internal static UiScript RunMain(int modId, Action<FormMain, UiScript> steps)
        {
            FieldInfo inst = typeof(FormMain).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            FormMain old = (FormMain)inst.GetValue(null);
            if (old != null && !old.IsDisposed) old.Dispose();
            inst.SetValue(null, null);
            FormMain main = FormMain.Instance;
            UiScript ui = new UiScript();
            ui.Then(() => main.Visible).Then(() => modId == 0 || main.OpenModule(modId));
            steps(main, ui);
            ui.Then(() => main.Close());
            try { ui.Run(() => main.ShowDialog(), 30000); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; messages: " + string.Join(" | ", ui.Messages)); }
            return ui;
        }

        /// <summary>The open list of a module in the main window's document area, once loaded (its wait overlay down), else null.</summary>
        internal static DataList LoadedList(FormMain main, int modId)
        {
            WeifenLuo.WinFormsUI.Docking.DockPanel dock = (WeifenLuo.WinFormsUI.Docking.DockPanel)typeof(FormMain).GetField("dockPanel1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main);
            DataList l = dock.Documents.OfType<DataList>().FirstOrDefault(d => d.ModuleId == modId);
            if (l == null || l.B == null || l.B.T == null || UiScript.Find<UserWait>(l, "userWait1").Visible) return null;
            return l;
        }

        /// <summary>
        /// A super user's double-click on a list opens its table's definition (table 550, the list's own
        /// SYSTABLE row); a name saved there is the list's name once the definition is closed, as the
        /// program drops its cached definition and loads it again.
        /// </summary>
        [Fact]
        public void SuperUserEditsTheListsTableDefinitionFromTheList()
        {
            DataEdit def = null;
            string shown = null;
            try
            {
                RunMain(10111, (main, u) => u
                    .Then(() => LoadedList(main, 10111) != null)
                    .Then(() => typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(LoadedList(main, 10111), new object[] { EventArgs.Empty }))
                    .Then(() => (def = All<DataEdit>(main).FirstOrDefault(e => e.Visible && e.B != null && e.B.T != null && e.B.T.ID == 550 && !UiScript.Find<UserWait>(e, "userWait1").Visible)) != null
                        && All<PanelEx>(def).Any(p => p.C.ColumnName == "DISPNAME" && p.Control.Text == "客户"))
                    .Then(() =>
                    {
                        All<PanelEx>(def).First(p => p.C.ColumnName == "DISPNAME").Control.Text = "客户资料";
                        Click(Tool(def, "btSave"));
                    })
                    .Then(() => Scalar("select dispname from systable where id=1001") == "客户资料")
                    .Then(() => def.Close())
                    .Then(() => { shown = Ui.FM.Tables[1001].DispName; }));
            }
            finally { Ui.DB.ExecuteNonQueryStr("update systable set dispname='客户' where id=1001"); Ui.FM.Tables.Remove(1001); }

            Assert.Equal("客户资料", shown);
        }

        /// <summary>
        /// A module whose ModuleDiag is a web address on the application server ($URL$) is listed in the menu
        /// tree (系统设置 - 系统 - 网页) and opens DataWeb with the address, the session's token and the module id;
        /// with DEFOUTWEB unset the page goes to the system browser (with no browser here that ends in the
        /// code's warning with the address).
        /// </summary>
        [Fact]
        public void WebModuleOpensItsPageWithTokenInTheSystemBrowser()
        {
            UiScript ui = RunMain(0, (main, u) => u
                .Then(() => Click(main.toolStrip1.Items.OfType<ToolStripButton>().First(b => b.Text == "系统设置")))
                .Then(() => MainWindowTests.TreeLabels().Any(l => l.Text == "网页"))
                .Then(() => MainWindowTests.Click(MainWindowTests.TreeLabel("网页")))
                .ThenMessage());

            Assert.StartsWith(Ui.DB.POSTURL + "/page.html?token=" + Ui.DB.TOKEN + "&modid=10220", ui.Messages[0]);
        }

        /// <summary>
        /// 导出 on the customer list (module 10111 opened from the main window, searched for two codes):
        /// Builder.DoExport opens SysExport in the list with the list's table, export SQL, field info and
        /// filter text; 导出Excel has the server write the workbook from that SQL, TransBox downloads it into the
        /// Local folder, the export is recorded (sysexport, the form's list of table 602) and the file is
        /// then handed to the system to open.
        /// </summary>
        [Fact]
        public void ExportWritesTheListToAFileAndDownloadsIt()
        {
            foreach (string old in Directory.GetFiles(Func.Local, "DEFCUSTOM_*.xlsx")) File.Delete(old);
            string before = Scalar("select count(1) from sysexport");
            string[] local = null;
            string memo = null;
            SysExport exp = null;
            UiScript ui = RunMain(10111, (main, u) => u
                .Then(() => LoadedList(main, 10111) != null)
                .Then(() =>
                {
                    DataList l = LoadedList(main, 10111);
                    UiScript.Find<Panel>(l, "plSearch").Controls.OfType<PanelEx>().First(p => p.C.ColumnName == "CODE").Control.Text = "C001 C002";
                    Click(Tool(l, "btSearch"));
                })
                .Then(() => LoadedList(main, 10111) != null && UiScript.Find<FlexCell.Grid>(LoadedList(main, 10111), "grid1").Rows == 4)
                .Then(() => Click(Tool(LoadedList(main, 10111), "btExport")))
                .Then(() => (exp = All<SysExport>(LoadedList(main, 10111)).FirstOrDefault(x => x.Visible)) != null && exp.B != null && !UiScript.Find<UserWait>(exp, "userWait1").Visible)
                .Then(() => { memo = exp.FileMemo; Click(Tool(exp, "btExpxlsx")); })
                .ThenMessage()
                .Then(() => (local = Directory.GetFiles(Func.Local, "DEFCUSTOM_*.xlsx")).Length > 0)
                .Then(() => exp.Close()));

            List<string> lines = new List<string>();
            using (FileStream fs = File.OpenRead(local[0]))
            {
                NPOI.SS.UserModel.ISheet sheet = new NPOI.XSSF.UserModel.XSSFWorkbook(fs).GetSheetAt(0);
                for (int r = 0; r <= sheet.LastRowNum; r++) lines.Add(string.Join("\t", sheet.GetRow(r).Cells.Select(c => c.ToString())));
            }
            Assert.Equal(3, lines.Count);
            Assert.Contains(lines.Skip(1), l => l.Contains("C001") && l.Contains("华东贸易公司"));
            Assert.Contains(lines.Skip(1), l => l.Contains("C002") && l.Contains("南方百货"));
            Assert.Contains("客户编码 匹配 C001 或者 客户编码 匹配 C002", memo);
            Assert.Equal((Func.ConvertInt(before) + 1).ToString(), Scalar("select count(1) from sysexport"));
            Assert.Equal("2|1001", Scalar("select rowsnum || '|' || tableid from sysexport order by id desc limit 1"));
            // The file is handed to the system to open; with no opener here that ends in the code's warning with the path.
            Assert.Contains(local[0], ui.Messages[0]);
            foreach (string f in local) File.Delete(f);
        }

        /// <summary>
        /// Workflow steps as FlowConsole loads them (FlowEngine.LoadFlowData on run 1 of customer 1):
        /// the user's new step becomes todo; each next link's condition is checked on the document
        /// (active customer: 主管审批 fits, 经理审批 not); with SyncType Must two next nodes of the
        /// current node go together, the end (0) never; back types are bits; the next node's
        /// handlers come from its filter. FlowRun_Done sends the step on, and only once.
        /// </summary>
        [Fact]
        public void FlowEngineLoadsTheStepAndChecksItsNextNodes()
        {
            try
            {
                FlowEngine.FlowDefs = null;
                FlowEngine fe = new FlowEngine();
                fe.LoadFlowData(1);
                Assert.Equal(StepType.Todo, fe.StepType);
                Assert.Equal("申请", fe.CurNode.NodeName);
                Assert.Equal(1001, fe.FlowRun.TableId);
                Assert.Equal("DEFCUSTOM", fe.FlowRun.RealTable);
                Dictionary<int, FlowLink> next = fe.CurNode.Nexts.Cast<FlowLink>().ToDictionary(l => l.NextId);
                Assert.Equal(new[] { 12, 13 }, next.Keys.OrderBy(k => k).ToArray());
                Assert.Equal("主管审批（条件符合）", next[12].Next + next[12].CondStr);
                Assert.Equal("经理审批（条件不符）", next[13].Next + next[13].CondStr);

                Assert.True(fe.SetCheck(12, 13, false));
                Assert.False(fe.SetCheck(0, 13, true));
                Assert.False(fe.SetCheck(12, 11, true));

                FlowNode boss = fe.FlowDef[12];
                Assert.True(boss.ContainBack(BackType.Prevs));
                Assert.False(boss.ContainBack(BackType.First));
                Assert.True(boss.ContainBack(BackType.Every));
                Assert.Equal("系统管理员", boss.TopName);
                Assert.Equal("1", boss.All);

                Assert.False(Func.ConvertFlg(Ui.DB.ExecuteScalar("FlowRun_IsMerg", fe.StepId, 12)));
                Ui.DB.ExecuteNonQuery("FlowRun_Done", fe.StepId, "同意");
                FlowEngine again = new FlowEngine();
                again.LoadFlowData(1);
                Assert.Equal(StepType.Next, again.StepType);
                Exception twice = Assert.ThrowsAny<Exception>(() => Ui.DB.ExecuteNonQuery("FlowRun_Done", fe.StepId, "再次"));
                Assert.Contains("流程步骤已办理", twice.Message);
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("update flowrunstep set steptype=1, dateend=null, memo='' where id=1");
            }
        }

        static int Row(FlexCell.Grid g, int moduleId)
        {
            for (int r = 1; r < g.Rows; r++)
                if (g.Cell(r, 1).Tag == moduleId.ToString()) return r;
            return -1;
        }

        static int Col(ActionType act) { return Array.IndexOf(Enums.ActionTypes, act) + 3; }

        /// <summary>The grid row (1-based) of the loaded record whose column has the value.</summary>
        static int RowOf(Builder b, string column, string value)
        {
            DataTable dt = b.DataTable;
            string fx = b.GetFx(column);
            for (int i = 0; i < dt.Rows.Count; i++)
                if (Func.ConvertStr(dt.Rows[i][dt.Columns.Contains(fx) ? fx : column]) == value) return i + 1;
            throw new ArgumentException(value);
        }

        /// <summary>
        /// 授权 (Permis) for the role 店长, as a user opens it: the role list (module 10219), 修改 on 店长,
        /// then 其他 - 授权 in its edit form. Ticking 查询 and 导出 of 客户列表 and 保存 stores the module's
        /// mask (513); a module's actions it doesn't offer stay locked. 复制给 opens the selector of users
        /// and roles (table 538); ticking 收银员 and 确定 hands the grants on to that role (SysPermis_Copy).
        /// </summary>
        [Fact]
        public void PermisSetsARolesPermissionsAndCopiesThem()
        {
            const int mod = 10219;
            try
            {
                Ui.DB.ExecuteNonQueryStr("update syspermis set actiontype=1 where organid=1002 and organtype=2 and moduleid=10111");
                bool deleteLocked = false;
                DataEdit edit = null;
                Permis p = null;
                Selector sel = null;
                RunMain(mod, (main, ui) => ui
                    .Then(() => LoadedList(main, mod) != null && LoadedList(main, mod).B.DataTable != null)
                    .Then(() =>
                    {
                        DataList l = LoadedList(main, mod);
                        UiScript.Find<FlexCell.Grid>(l, "grid1").Cell(RowOf(l.B, "CODE", "R01"), 4).SetFocus();
                        Click(Tool(l, "btUpdate"));
                    })
                    .Then(() => (edit = All<DataEdit>(LoadedList(main, mod)).FirstOrDefault(e => e.Visible && e.B != null && e.B._ItemId == 1001)) != null
                                && !UiScript.Find<UserWait>(edit, "userWait1").Visible)
                    .Then(() =>
                    {
                        ToolStripDropDownButton others = (ToolStripDropDownButton)Tool(edit, "btOthers");
                        Assert.True(others.Visible);
                        others.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "授权").PerformClick();
                    })
                    .Then(() => (p = All<Permis>(edit).FirstOrDefault(x => x.Visible)) != null
                                && !UiScript.Find<UserWait>(p, "userWait1").Visible && UiScript.Find<FlexCell.Grid>(p, "grid1").Rows > 2)
                    .Then(() =>
                    {
                        FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(p, "grid1");
                        int r = Row(g, 10111);
                        g.Cell(r, Col(ActionType.Search)).SetFocus();
                        g.Cell(r, Col(ActionType.Search)).Text = "1";
                        g.Cell(r, Col(ActionType.Export)).SetFocus();
                        g.Cell(r, Col(ActionType.Export)).Text = "1";
                        deleteLocked = g.Cell(Row(g, 10211), Col(ActionType.Delete)).Locked;
                        Click(Tool(p, "btSave"));
                    })
                    .Then(() => Scalar("select actiontype from syspermis where organid=:1 and organtype=:2 and moduleid=:3", 1001, 2, 10111) == "513")
                    .Then(() => !UiScript.Find<UserWait>(p, "userWait1").Visible)
                    .Then(() => Click(Tool(p, "btCopyTo")))
                    .Then(() => (sel = All<Selector>(main).FirstOrDefault(x => x.Visible)) != null && sel.B != null && sel.B.DataTable != null
                                && !UiScript.Find<UserWait>(sel, "userWait1").Visible)
                    .Then(() =>
                    {
                        FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(sel, "grid1");
                        int r = RowOf(sel.B, "NAME", "收银员");
                        g.Cell(r, 2).SetFocus();
                        g.Cell(r, 1).Text = "1";
                        UiScript.Find<Button>(sel, "btOK").PerformClick();
                    })
                    .Then(() => Scalar("select actiontype from syspermis where organid=:1 and organtype=:2 and moduleid=:3", 1002, 2, 10111) == "513")
                    .Then(() => !UiScript.Find<UserWait>(p, "userWait1").Visible));

                Assert.True(deleteLocked);
                Assert.Equal("513", Scalar("select actiontype from syspermis where organid=:1 and organtype=:2 and moduleid=:3", 1002, 2, 10111));
                // Only the ticked role got them.
                Assert.Equal("0", Scalar("select count(1) from syspermis where organtype=1 and organid=1"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from syspermis where organid=1001 and organtype=2");
                Ui.DB.ExecuteNonQueryStr("update syspermis set actiontype=513 where organid=1002 and organtype=2 and moduleid=10111");
            }
        }

        /// <summary>
        /// Permission bits for a user, as a user opens them: the user list (module 10221), 修改 on user 000,
        /// then 其他 - 授权 (user 1 is in role 收银员, which has 查询+导出 of 客户列表): the role's bits show
        /// ticked and locked, the module's other actions stay open for the user's own grants, and actions
        /// the module doesn't offer are locked.
        /// </summary>
        [Fact]
        public void PermisShowsRoleGrantsLockedForAUser()
        {
            const int mod = 10221;
            DataEdit edit = null;
            Permis p = null;
            FlexCell.Cell search = null, export = null, insert = null, submit = null;
            RunMain(mod, (main, ui) => ui
                .Then(() => LoadedList(main, mod) != null && LoadedList(main, mod).B.DataTable != null)
                .Then(() =>
                {
                    DataList l = LoadedList(main, mod);
                    UiScript.Find<FlexCell.Grid>(l, "grid1").Cell(RowOf(l.B, "USERCODE", "000"), 3).SetFocus();
                    Click(Tool(l, "btUpdate"));
                })
                .Then(() => (edit = All<DataEdit>(LoadedList(main, mod)).FirstOrDefault(e => e.Visible && e.B != null && e.B._ItemId == 1)) != null
                            && !UiScript.Find<UserWait>(edit, "userWait1").Visible)
                .Then(() => ((ToolStripDropDownButton)Tool(edit, "btOthers")).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "授权").PerformClick())
                .Then(() => (p = All<Permis>(edit).FirstOrDefault(x => x.Visible)) != null
                            && !UiScript.Find<UserWait>(p, "userWait1").Visible && UiScript.Find<FlexCell.Grid>(p, "grid1").Rows > 2)
                .Then(() =>
                {
                    FlexCell.Grid g = UiScript.Find<FlexCell.Grid>(p, "grid1");
                    int r = Row(g, 10111);
                    search = g.Cell(r, Col(ActionType.Search));
                    export = g.Cell(r, Col(ActionType.Export));
                    insert = g.Cell(r, Col(ActionType.Insert));
                    submit = g.Cell(r, Col(ActionType.Submit));
                }));
            Assert.True(search.Locked && search.Text == "1");
            Assert.True(export.Locked && export.Text == "1");
            Assert.False(insert.Locked);
            Assert.NotEqual("1", insert.Text);
            Assert.True(submit.Locked);
        }

        /// <summary>
        /// 工作流 console (FlowConsole, the sub-item of the workflow form, table 371, as the Flow
        /// button opens it on run 1 of customer 1): the todo step shows its next nodes, the one whose
        /// condition fails disabled; 提交 asks, then the step is sent on to the checked node's
        /// handler, the form closes, and the next step waits for that handler.
        /// </summary>
        [Fact]
        public void FlowConsoleSendsTheStepOnToTheNextNode()
        {
            try
            {
                DataEdit de = new DataEdit();
                de.TableId = 371;
                de.ItemId = 1;
                YesScript ui = new YesScript();
                FlowConsole fc = null;
                Dictionary<string, bool> next = null;
                ui.Then(() => de.Visible)
                  .Then(() => (fc = All<FlowConsole>(de).FirstOrDefault()) != null && UiScript.Find<Button>(fc, "btNext").Visible)
                  .Then(() =>
                  {
                      next = All<ButtonEx>(fc).ToDictionary(b => b.Text, b => b.Enabled);
                      fc.BeginInvoke(new Action(UiScript.Find<Button>(fc, "btNext").PerformClick));
                  })
                  .Then(() => !de.Visible);
                ui.Run(() => de.Open());

                Assert.Equal(2, next.Count);
                Assert.True(next["主管审批（条件符合）"]);
                Assert.False(next["经理审批（条件不符）"]);
                Assert.Equal(new[] { "确定要提交本流程？" }, ui.Questions.ToArray());
                Assert.Empty(ui.Messages);
                Assert.Equal("8", Scalar("select steptype from flowrunstep where id=1"));
                Assert.Equal("12|1|1", Scalar("select nodeid || '|' || userid || '|' || steptype from flowrunstep where masterid=1 and stepno=2"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from flowrunstep where masterid=1 and id<>1");
                Ui.DB.ExecuteNonQueryStr("update flowrunstep set steptype=1, dateend=null, memo='', loaded=0 where id=1");
            }
        }

        /// <summary>
        /// 流程办理 on the 费用单 list (module 20141, table 9130 under the flow while sysparm 2014 is on): FY0001 gets
        /// its run and 申请 is sent on to 审批员, which 撤销上次提交 takes back while they haven't opened it; the
        /// finished FY0002 is opened again by the administrator (撤销结束, the document unsubmitted); FY0003's
        /// 审批 is sent back (回退) to the previous step's handler.
        /// </summary>
        [Fact]
        public void FlowRunsFromTheListSendOnFetchUnsubmitAndBack()
        {
            const int mod = 20141;
            List<string> asked = new List<string>();
            DataEdit edit = null;
            FlowConsole fc = null;
            bool unsubmitShown = false, fetchShown = false;
            string todoTitle = null;
            Func<FormMain, bool> console = main => (edit = All<DataEdit>(LoadedList(main, mod)).FirstOrDefault(e => e.Visible && e.B != null)) != null
                && (fc = All<FlowConsole>(edit).FirstOrDefault()) != null && !UiScript.Find<UserWait>(edit, "userWait1").Visible;
            Action<FormMain, string> flow = (main, billno) =>
            {
                DataList l = LoadedList(main, mod);
                UiScript.Find<FlexCell.Grid>(l, "grid1").Cell(RowOf(l.B, "BILLNO", billno), 3).SetFocus();
                Click(Tool(l, "btFlow"));
            };
            Action<string> press = name => fc.BeginInvoke(new Action(UiScript.Find<Button>(fc, name).PerformClick));
            try
            {
                UiScript ui = RunMain(mod, (main, u) => u
                    .Then(() => LoadedList(main, mod) != null && LoadedList(main, mod).B.DataTable != null)
                    .Then(() => flow(main, "FY0001"))
                    .Then(() => console(main) && UiScript.Find<Button>(fc, "btNext").Visible)
                    .Then(() => { AnswerYes(asked, "确定要提交", 5); press("btNext"); })
                    .Then(() => !edit.Visible)
                    .Then(() => flow(main, "FY0001"))
                    .Then(() => console(main) && (fetchShown = UiScript.Find<Button>(fc, "btFetch").Visible))
                    .Then(() => { AnswerYes(asked, "确定要撤销", 5); press("btFetch"); })
                    .Then(() => Scalar("select string_agg(steptype::text, ',' order by stepno) from flowrunstep s join flowrun r on r.id = s.masterid where r.tableid=9130 and r.docid=1") == "2")
                    .Then(() => edit.Close())
                    .Then(() => { UiScript.Find<FlexCell.Grid>(LoadedList(main, mod), "grid1").Cell(RowOf(LoadedList(main, mod).B, "BILLNO", "FY0001"), 3).SetFocus(); Click(Tool(LoadedList(main, mod), "btUpdate")); })
                    .Then(() => (edit = All<DataEdit>(LoadedList(main, mod)).FirstOrDefault(e => e.Visible && e.B != null && e.B._ItemId == 1)) != null && !UiScript.Find<UserWait>(edit, "userWait1").Visible)
                    .Then(() => { todoTitle = UiScript.Find<GroupBox>(edit, "gbMain").Text; edit.Close(); })
                    .Then(() => flow(main, "FY0002"))
                    .Then(() => console(main) && UiScript.Find<Button>(fc, "btUnsubmit").Parent != null)
                    .Then(() => { unsubmitShown = UiScript.Find<Button>(fc, "btUnsubmit").Visible; AnswerYes(asked, "确定要撤销", 5); press("btUnsubmit"); })
                    .Then(() => Scalar("select status from busfee where id=2") == "1")
                    .Then(() => edit.Close())
                    .Then(() => flow(main, "FY0003"))
                    .Then(() => console(main) && UiScript.Find<Button>(fc, "btBack").Visible)
                    .Then(() => press("btBack"))
                    .Then(() => { UiScript.Find<ComboBox>(fc, "cbBack").SelectedIndex = 0; press("btGoBack"); })
                    .Then(() => !edit.Visible));

                Assert.Equal(new[] { "确定要提交本流程？", "确定要撤销上次提交？", "确定要撤销上次提交？" }, asked.ToArray());
                Assert.Equal(new[] { "是否要退出系统？" }, ui.Messages.ToArray());
                // The document's own form while its step is the user's to do (FlowRun_GetColPers) may be saved.
                Assert.Equal("费用单 - 修改", todoTitle);
                Assert.True(fetchShown);
                Assert.True(unsubmitShown);
                Assert.Equal("1|1|2", Scalar("select status || '|' || (select status from busfee where id=2) || '|' || (select steptype from flowrunstep where id=3) from flowrun where id=2"));
                Assert.Equal("16|21:1:1", Scalar("select (select steptype from flowrunstep where id=5) || '|' || nodeid || ':' || userid || ':' || steptype from flowrunstep where masterid=3 and stepno=3"));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from flowrunstep where masterid in (select id from flowrun where tableid=9130 and docid=1) or (masterid=3 and stepno>2)");
                Ui.DB.ExecuteNonQueryStr("delete from flowrun where tableid=9130 and docid=1");
                Ui.DB.ExecuteNonQueryStr("update flowrun set status=2, dateend=localtimestamp(0) where id=2");
                Ui.DB.ExecuteNonQueryStr("update flowrunstep set steptype=8, dateend=localtimestamp(0) where id=3");
                Ui.DB.ExecuteNonQueryStr("update flowrunstep set steptype=1, dateend=null, memo='', loaded=0 where id=5");
                Ui.DB.ExecuteNonQueryStr("update busfee set status=2 where id=2");
            }
        }

        /// <summary>
        /// 系统工具 - 数据导入 (IMPTest, module 10222) from the old system's database, reached as Oracle (here the
        /// stand-in server's database through the Oracle stand-in): 旧系统供应商 counts the source's suppliers, asks,
        /// then imports each one (IMP_DEFSUPPLY); one the company has is refused as already there, one that doesn't
        /// fit is logged (implog), and the summary lists it.
        /// </summary>
        [Fact]
        public void ImportCopiesTheOldSystemsSuppliers()
        {
            // The stand-in server's own connection (AppServer.exe.config Conn), already in the form's host,port,service,user,password.
            string dir = AppDomain.CurrentDomain.BaseDirectory, cfg = null;
            for (; cfg == null && dir != null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "stubs/AppServer/bin/Release/net48/AppServer.exe.config"))) cfg = Path.Combine(dir, "stubs/AppServer/bin/Release/net48/AppServer.exe.config");
            string conn = System.Xml.Linq.XDocument.Load(cfg).Descendants("add").First(a => (string)a.Attribute("key") == "Conn").Attribute("value").Value;
            string log = Scalar("select coalesce(max(id), 0) from implog");
            try
            {
                FormBase f = OpenModule(10222);
                YesScript ui = new YesScript();
                string shown = null;
                ui.Then(() => f.Visible)
                  .Then(() =>
                  {
                      UiScript.Find<ComboBox>(f, "cbConnType").SelectedItem = "Oracle";
                      UiScript.Find<TextBox>(f, "txOrig").Text = conn;
                      All<ComboBoxFlat>(f)[0].SelectedItem = "旧进销存";
                  })
                  .Then(() => All<ComboList>(f)[0].Items.Count > 0)
                  .Then(() =>
                  {
                      All<ComboList>(f)[0].SelectedIndex = 0;
                      f.BeginInvoke(new Action(UiScript.Find<Button>(f, "btImp").PerformClick));
                  })
                  .Then(() => (shown = UiScript.Find<TextBox>(f, "txErr").Text).Contains("结束于"))
                  .Then(() => f.Close());
                ui.Run(() => f.Open(), 30000);

                Assert.Equal(new[] { "是否要导入 【旧系统供应商】 4 条数据？" }, ui.Questions.ToArray());
                Assert.Contains("共有 4 条，成功 2 条，失败 2 条\r\nand masterid in ('无锡布厂')", shown);
                Assert.Contains("单据已存在", shown);
                Assert.Equal("杭州丝绸厂:0571-5555|苏州绣品厂:0512-6666", Scalar("select string_agg(name || ':' || tel, '|' order by code) from defsupply where code in ('S101', 'S102', 'S103')"));
                Assert.Contains("无锡布厂", Scalar("select remark from implog where id > :1", Func.ConvertInt(log)));
            }
            finally
            {
                Ui.DB.ExecuteNonQueryStr("delete from defsupply where code in ('S101', 'S102', 'S103')");
            }
        }
    }
}
