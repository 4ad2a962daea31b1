/*
 * Shows a web page in a dockable window, either by handing the URL to an external browser or by
 * embedding a Chromium control obtained through Builder.Invoke. On load, when docked as a tabbed
 * document, it adds two tab context-menu items: one opens the page externally, the other is a
 * check item that flips the DEFOUTWEB app setting. If the embedded browser library is missing,
 * ExistsCefSharp starts a TransBox download, and DoCompleted later extracts the zip on the UI
 * thread and closes the window. The static Open methods keep one cached window per purpose and
 * show it through the main form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Normetro.Frame.Common;
using WeifenLuo.WinFormsUI.Docking;

namespace Normetro.Frame.WinUI
{
    public class DataWeb : FormBase
    {
        private Panel plChild;
        private GroupBox gbMain;
        private ToolStripMenuItem tsmiWeb2;

        public DataWeb() { InitializeComponent(); }
        /// <summary>
        /// OnLoad reads WebUrl, so the URL must be set here before the form is shown.
        /// </summary>
        public DataWeb(string title, string icon, string url)
        {
            InitializeComponent();
            this.Text = title;
            this.Icon = GetIcon(icon);
            this.WebUrl = url;
        }

        #region 控件定义

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 400);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "";
            this.gbMain.Visible = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(570, 376);
            this.plChild.TabIndex = 11;
            // 
            //DataWeb
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "DataWeb";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.ResumeLayout(false);
        }
        #endregion


        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                // External browsing is the default: the setting counts as on when it is "1" or
                // when Func.IsNull reports it unset, so only an explicit other value such as "0"
                // selects the embedded browser.
                bool isOut = FormBase.GetAppSet("DEFOUTWEB") == "1" || Func.IsNull(FormBase.GetAppSet("DEFOUTWEB"));
                // Menu items are added only for tabbed document windows; other dock states get
                // none, but the isOut choice below still applies.
                if (DockState == DockState.Document)
                {
                    // Reuses an existing tab menu or creates one and stores it back on the
                    // property, so these items are appended rather than replacing earlier entries.
                    ContextMenuStrip menu = TabPageContextMenuStrip ?? (TabPageContextMenuStrip = new ContextMenuStrip());
                    ToolStripMenuItem tsmiWeb = new ToolStripMenuItem();
                    tsmiWeb.Name = "tsmiWeb";
                    tsmiWeb.Size = new System.Drawing.Size(98, 22);
                    tsmiWeb.Text = "外部浏览器打开";
                    tsmiWeb.Image = GetImage("web.ico");
                    tsmiWeb.Click += new System.EventHandler(this.tsmiWeb_Click);
                    menu.Items.Add(tsmiWeb);

                    this.tsmiWeb2 = new ToolStripMenuItem();
                    this.tsmiWeb2.Name = "tsmiWeb";
                    this.tsmiWeb2.Size = new System.Drawing.Size(98, 22);
                    this.tsmiWeb2.Text = "默认外部浏览器";
                    this.tsmiWeb2.Click += new System.EventHandler(this.tsmiWeb2_Click);
                    // The check mark mirrors the setting that decided this load, so the first
                    // toggle in tsmiWeb2_Click starts from that value.
                    this.tsmiWeb2.Checked = isOut;

                    menu.Items.Add(tsmiWeb2);
                }
                if (isOut)
                {
                    // When external browsing wins, this form stays open but empty and no embedded
                    // control is created.
                    ProcessStart(WebUrl);
                    return;
                }
                // A false result means a download was just started; nothing is embedded now, and
                // box_Completed finishes the work later.
                if (ExistsCefSharp(this, new EventCompleted(box_Completed)))
                {
                    plChild.Visible = false;
                    // The control comes from a late-bound call, so a result that is not a Control
                    // is raised as an exception, caught below and shown as a warning.
                    object web = Builder.Invoke("WapFunc", "ChromiumWeb", new object[] { WebUrl });
                    if (web is Control) base.Controls.Add(web as Control);
                    else Func.ThrowExp("使用最新的WapUI.dll");
                }
            }
            catch (Exception ex) { ShowWarning(ex.GetInner()); }
        }
        /// <summary>
        /// When the library file is missing next to the application, opens a TransBox child that
        /// downloads the zip into ..\bin, wires the caller's callback to its Completed event and
        /// returns false.
        /// </summary>
        public static bool ExistsCefSharp(FormBase frm, EventCompleted e)
        {
            if (!Func.ExistsFile(Func.GetFullPath("CefSharp.dll")))
            {
                frm.ShowWarning("未安装内嵌浏览器组件，会自动下载");
                TransBox box = new TransBox();
                box.LocalSaveFolder = "..\\bin\\CefSharp.zip";
                box.AddFile(@"\CefSharp.zip");
                box.Completed += new RunWorkerCompletedEventHandler(e.Invoke);
                frm.OpenChild(box);
                return false;
            }
            else return true;
        }

        /// <summary>
        /// The transfer's Completed event may arrive on a worker thread, so the work is marshalled
        /// onto this form's thread with Invoke before any UI is touched.
        /// </summary>
        void box_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Invoke(new DoEventCompleted(DoCompleted), sender, e, this);
        }
        public static void DoCompleted(object sender, RunWorkerCompletedEventArgs e, FormBase frm)
        {
            // A transfer that ended with an error is dropped without any message; only a
            // successful download is extracted.
            if (e.Error == null)
            {
                try
                {
                    string zip = ((Transfer.FileTransferBase)sender).LocalFilePath;
                    // Leading dots are trimmed, so a relative path such as ..\bin\CefSharp.zip
                    // becomes \bin\CefSharp.zip before RootDir is prefixed.
                    string fm = Func.RootDir + zip.TrimStart('.');
                    string ret = UIFunc.ExtractZip(fm, false);
                    // ExtractZip reports success with an empty string; the two specific messages
                    // below mean the archive was truncated or absent, and the user is sent to
                    // fetch it by hand.
                    if (ret != "")
                    {
                        if (ret == "Unexpected EOF" || ret == "解压文件不存在")
                        {
                            frm.ShowMessage("本服务器不存在CefSharp.zip，手动下载并解压到 eboss\\bin 目录下");
                            frm.ProcessStart("http://downloads.example/server/CefSharp.zip");
                        }
                        else frm.ShowWarning(ret);
                    }
                    else
                    {
                        frm.ShowMessage("下载安装成功，重新打开本页面。");
                        // Closing makes the user reopen the page, so OnLoad runs again and this
                        // time finds the library.
                        frm.Close();
                    }
                }
                catch (Exception ex) { frm.ShowWarning(ex); }
            }
        }
        private void tsmiWeb_Click(object sender, System.EventArgs e)
        {
            ProcessStart(WebUrl);
        }
        private void tsmiWeb2_Click(object sender, System.EventArgs e)
        {
            // Only the saved preference changes; the page already open stays as it is until a
            // later load reads DEFOUTWEB.
            this.tsmiWeb2.Checked = !this.tsmiWeb2.Checked;
            FormBase.SetAppSet("DEFOUTWEB", this.tsmiWeb2.Checked ? "1" : "0");
        }

        private static DataWeb _about;
        public static void OpenAbout()
        {
            if (_about == null || _about.IsDisposed) _about = new DataWeb("联系我们", "web.icon", CheckLogin.SYSWeb);
            OpenMdi(_about);
        }

        private static DataWeb _order;
        public static void OpenOrder(string url)
        {
            // A cached window that is still alive is reused as is, so a later call with a
            // different url keeps showing the first URL.
            if (_order == null || _order.IsDisposed) _order = new DataWeb("订货会", "exporttohtml.icon", url);
            OpenMdi(_order);
        }

        private static DataWeb _bi;
        public static void OpenBI(string url)
        {
            if (_bi == null || _bi.IsDisposed) _bi = new DataWeb("BI报表", "exporttohtml.icon", url);
            OpenMdi(_bi);
        }

        private static DataWeb _qr;
        public static void OpenQR(string url)
        {
            if (_qr == null || _qr.IsDisposed) _qr = new DataWeb("APP账套", "upgrade.icon", url);
            OpenMdi(_qr);
        }

        private static DataWeb _traffic;
        public static void OpenTraffic(string url)
        {
            if (_traffic == null || _traffic.IsDisposed) _traffic = new DataWeb("物流信息", "graph_point.icon", url);
            OpenMdi(_traffic);
        }
        
        private static DataWeb _help;
        public static void OpenHelp(string url)
        {
            if (_help == null || _help.IsDisposed) _help = new DataWeb("帮助", "help.icon", url);
            OpenMdi(_help);
        }

        private static void OpenMdi(DataWeb web)
        {
            FormMain.Instance.OpenMdi(web);
        }
    }
}
