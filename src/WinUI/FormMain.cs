/*
 * The application's main window is a borderless, maximized MDI host built on a DockPanel. It has
 * its own title bar, a tool strip of systems and modules, and a status strip. OnLoad reads the
 * user's module tree into dsMod and lists the top-level systems under the logo button. Choosing a
 * system (system_Click) rebuilds the module buttons and clicks the first one, which opens the
 * shared MenuTree for that module. OpenModule turns a module row into a form, a web page or an
 * external program, and reuses any open document with the same ModuleId. Closing records the
 * logout before exiting, and a separate region manages the floating POS windows and a
 * second-screen form through keyboard shortcuts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Normetro.Frame;
using Normetro.Frame.Common;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// Instance creates one FormMain on first read and returns that same object afterwards.
    /// </summary>
    public class FormMain : FormBase
    {
        /// <summary>
        /// Item 0 is btLogo and item 1 is toolStripSeparator1. Module buttons and the settings
        /// drop-down are appended after them, and the removal loops in system_Click and OnRefresh
        /// depend on those two fixed leading items.
        /// </summary>
        public ToolStrip toolStrip1;
        private  ToolStripSeparator toolStripSeparator1;
        private  StatusStrip statusStrip1;  
        private DockPanel dockPanel1;
        private ToolStripDropDownButton btLogo;
        private ToolStripStatusLabel statusUser;
        private ToolStripStatusLabel statusMonth;
        private ToolStripStatusLabel statusInfo;
        /// <summary>
        /// Shared navigation tree. toolStrip1_ItemClicked recreates it only when it is null or no
        /// longer attached to a DockPanel, which is the case after FrmMaxMin closes it.
        /// </summary>
        private MenuTree tree;

        private Panel plTop;
        private PictureBox imgExit;
        private PictureBox imgMin;
        private PictureBox imgMax;
        private Label lbTitle;
        private Timer timerMsg;
        /// <summary>
        /// Result of SysModule_Get2. Table 0 holds the top-level systems and table 1 holds their
        /// modules, linked through Parentid. OnLoad assigns it, and ModulePass adds a cache column
        /// to its tables.
        /// </summary>
        private DataSet dsMod;
        /// <summary>
        /// Settings drop-down created by AddOther. It stays null until OnLoad has found at least
        /// one system, and SetSkin expects it to exist.
        /// </summary>
        private ToolStripDropDownButton drop;

        /// <summary>
        /// Static cache of module rows keyed by module id and filled through GetSameMod. Entries
        /// are only ever added here, so a row stays as first fetched for as long as the process
        /// runs.
        /// </summary>
        private static Dictionary<int, DataRow> ModIds = new Dictionary<int, DataRow>();


        #region

        /// <summary>
        /// Renderer that OnLoad installs on toolStrip1. It makes every item's text white as the
        /// item is initialised, after the base renderer's own setup.
        /// </summary>
        public class ToolStripRendererEx : ToolStripRenderer
        {
            protected override void InitializeItem(ToolStripItem item)
            {
                base.InitializeItem(item);
                item.ForeColor = Color.White;
            }
        }

        #endregion

        /// <summary>
        /// Only builds the controls. User data, menus, the message timer and the upgrade check all
        /// start later in OnLoad.
        /// </summary>
        public FormMain()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Builds the controls by hand. They are added in the order dockPanel1 (Fill),
        /// statusStrip1, toolStrip1, plTop. WinForms docks the last-added control first, so plTop
        /// takes the very top, toolStrip1 goes below it, the status strip takes the bottom, and the
        /// dock panel fills what is left. The window starts borderless and maximized within the
        /// primary screen's working area, and KeyPreview lets FormMain_KeyDown see keys before the
        /// focused child does.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.btLogo = new ToolStripDropDownButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.statusStrip1 = new StatusStrip();
            this.statusUser = new ToolStripStatusLabel();
            this.statusMonth = new ToolStripStatusLabel();
            this.statusInfo = new ToolStripStatusLabel();
            this.dockPanel1 = new DockPanel();

            this.timerMsg = new Timer(this.components);
            this.timerMsg.Tick += new EventHandler(timerMsg_Tick);
                
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();

            //
            //plTop
            this.plTop = new Panel();
            this.plTop.Dock = DockStyle.Top;
            this.plTop.Height = 26;
            this.plTop.BackColor = Const.SKIN;
            this.plTop.Padding = new Padding(8, 1, 0, 1);
            this.lbTitle = new Label();
            this.lbTitle.ForeColor = Const.WHITE;
            this.lbTitle.Dock = DockStyle.Fill;
            this.lbTitle.TextAlign = ContentAlignment.MiddleLeft;
            this.plTop.Controls.Add(this.lbTitle);
            //
            this.imgMin = new PictureBox();
            this.imgMin.Image = Properties.Resources.min1;
            this.imgMin.Dock = DockStyle.Right;
            this.imgMin.Size = new Size(50, 24);
            this.imgMin.Click += new EventHandler(imgMin_Click);
            this.plTop.Controls.Add(this.imgMin);
            this.imgMax = new PictureBox();
            this.imgMax.Image = Properties.Resources.max1;
            this.imgMax.Dock = DockStyle.Right;
            this.imgMax.Size = new Size(50, 24);
            this.imgMax.Click += new EventHandler(imgMax_Click);
            this.plTop.Controls.Add(this.imgMax);
            this.imgExit = new PictureBox();
            this.imgExit.Image = Properties.Resources.exit2;
            this.imgExit.Dock = DockStyle.Right;
            this.imgExit.Size = new Size(29, 24);
            this.imgExit.Click += new EventHandler(imgExit_Click);
            this.plTop.Controls.Add(this.imgExit);
            this.lbTitle.DoubleClick += new EventHandler(this.plTop_DoubleClick);

            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = Const.SKIN;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btLogo,
            this.toolStripSeparator1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(792, 62);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // btLogo
            // 
            this.btLogo.AutoSize = false;
            this.btLogo.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btLogo.ImageScaling = ToolStripItemImageScaling.None;
            this.btLogo.ImageTransparentColor = Color.Magenta;
            this.btLogo.Name = "btLogo";
            this.btLogo.ShowDropDownArrow = false;
            this.btLogo.Size = new System.Drawing.Size(194, 59);
            this.btLogo.DropDown.BackColor = Const.SKIN;
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 62);

            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusUser, this.statusMonth, this.statusInfo });
            this.statusStrip1.Location = new System.Drawing.Point(0, 548);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(792, 30);
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            //
            //statusUser
            this.statusUser.BorderSides = ToolStripStatusLabelBorderSides.None;
            this.statusUser.BorderStyle = Border3DStyle.Flat;
            this.statusUser.Image = Properties.Resources.login;
            this.statusUser.Name = "statusUser";
            this.statusUser.Size = new System.Drawing.Size(85, 20);
            this.statusUser.Text = "statusUser";
            this.statusUser.TextAlign = ContentAlignment.MiddleLeft;
            //
            //statusMonth
            this.statusMonth.AutoSize = false;
            this.statusMonth.BorderSides = ToolStripStatusLabelBorderSides.None;
            this.statusMonth.BorderStyle = Border3DStyle.Flat;
            this.statusMonth.Image = Properties.Resources.calendar;
            this.statusMonth.TextAlign = ContentAlignment.MiddleCenter;
            this.statusMonth.ImageAlign = ContentAlignment.MiddleCenter;
            this.statusMonth.Name = "statusMonth";
            this.statusMonth.Size = new System.Drawing.Size(150, 20);
            this.statusMonth.Text = "statusMonth";
            //
            //statusInfo
            this.statusInfo.BorderSides = ToolStripStatusLabelBorderSides.None;
            this.statusInfo.BorderStyle = Border3DStyle.Flat;
            this.statusInfo.Image = Properties.Resources.about;
            this.statusInfo.ImageAlign = ContentAlignment.MiddleLeft;
            this.statusInfo.Name = "statusInfo";
            this.statusInfo.Size = new System.Drawing.Size(541, 20);
            this.statusInfo.Spring = true;
            this.statusInfo.TextAlign = ContentAlignment.MiddleLeft;
            //
            // dockPanel1
            // 
            this.dockPanel1.ActiveAutoHideContent = null;
            this.dockPanel1.AllowEndUserNestedDocking = false;
            this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel1.DockBackColor = System.Drawing.SystemColors.AppWorkspace;
            this.dockPanel1.DockLeftPortion = 200;
            this.dockPanel1.Location = new System.Drawing.Point(0, 62);
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.ShowDocumentIcon = true;
            this.dockPanel1.Size = new System.Drawing.Size(792, 486);

            this.dockPanel1.Theme = new SkinTheme(CreateTheme());

            this.dockPanel1.TabIndex = 4;

            //
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(792, 573);
            this.Controls.Add(this.dockPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.plTop);
            this.IsMdiContainer = true;
            this.Name = "FormMain";
            this.ShowInTaskbar = true;
            this.Text = CheckLogin.SYSName;


            this.FormBorderStyle = FormBorderStyle.None;

            this.MaximizedBounds = Screen.PrimaryScreen.WorkingArea;
            this.WindowState = FormWindowState.Maximized;

            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMain_KeyDown);

            statusStrip1.SizingGrip = false;
        }

        /// <summary>
        /// Keeps the border in step with the window state. A normal window gets a sizable
        /// tool-window frame so it can be resized. A maximized window goes borderless because plTop
        /// supplies the title and buttons. Each style check stops the same value from being
        /// assigned again.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal && this.FormBorderStyle != FormBorderStyle.SizableToolWindow)
                this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            else if (this.WindowState == FormWindowState.Maximized && this.FormBorderStyle != FormBorderStyle.None)
                this.FormBorderStyle = FormBorderStyle.None;

            base.OnResize(e);
        }

        /// <summary>
        /// Toggles only between Normal and Maximized, and leaves a minimized window as it is.
        /// Double-clicking the title label and the imgMax button both come here.
        /// </summary>
        private void plTop_DoubleClick(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Normal)
                this.WindowState = FormWindowState.Maximized;
            else if (this.WindowState == FormWindowState.Maximized)
                this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Close goes through OnClosing, which asks for confirmation and can cancel the close.
        /// </summary>
        private void imgExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void imgMin_Click(object sender, EventArgs e)
        {
            if (this.WindowState != FormWindowState.Minimized)
                this.WindowState = FormWindowState.Minimized;
        }

        private void imgMax_Click(object sender, EventArgs e)
        {
            // Passes a null sender and null arguments, which plTop_DoubleClick never reads.
            this.plTop_DoubleClick(null, null);
        }

        private void test()
        {
            string one = DB.ExecuteScalarStr("select 1 from dual");
            DataSet ds = DB.ExecuteDataSetSqlMT(" declare \r\n                v_p1 number(10);\r\n         begin    \r\n             v_p1:=        :p1;\r\n             OPEN :p_out1 FOR SELECT * FROM systable where rownum<v_p1;\r\n             OPEN :p_out2 FOR SELECT * FROM systable where rownum<v_p1;\r\n         end;", 2, 10);
        }

        /// <summary>
        /// Returns the image system_Click last placed on btLogo. It is null until a system has been
        /// selected.
        /// </summary>
        public Image LogoImage()
        {
            return btLogo.Image;
        }

        /// <summary>
        /// Runs at startup and again from OnRefresh. It fills the captions, reloads dsMod, rebuilds
        /// the systems list, selects the first system, adds the settings drop-down and favourites,
        /// then shows pending messages, starts the message timer and checks for upgrades. One catch
        /// covers the whole body, so any exception skips every later step and only shows a warning.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                this.Text = lbTitle.Text = User.CompanyFName + " - " + CheckLogin.SYSName;
                statusUser.Text = User.UserName + " - " + User.CompanyFName;
                // The status bar shows the user's accounting month after a month label.
                statusMonth.Text = "库存月：" + User.AccMonth;

                // Loaded before any menu is built. system_Click reads tables 0 and 1 of this set.
                // ModulePass caches per-row results on its rows, so reloading here clears those
                // cached password checks.
                dsMod = DB.ExecuteDataSetMT("SysModule_Get2", 2, User.ID);

                toolStrip1.Renderer = new ToolStripRendererEx() as ToolStripRenderer;
                ToolStripMenuItem item1 = null;
                // Cleared first so that a refresh rebuilds the list instead of adding duplicate
                // systems.
                btLogo.DropDown.Items.Clear();
                foreach (DataRow dr in dsMod.Tables[0].Rows)
                {
                    // The Tag keeps the whole DataRow. system_Click reads its first column as the
                    // system id and its Icon value to choose the logo.
                    ToolStripMenuItem item = new ToolStripMenuItem(Normetro.Frame.Common.Func.StrConv(dr["DispName"].ToString()), GetImage(dr["Icon"] + ".ico", true), new EventHandler(system_Click));
                    item.AutoSize = false;
                    item.Size = new Size(300, 45);
                    item.ImageScaling = ToolStripItemImageScaling.None;
                    item.Font = new System.Drawing.Font("宋体", 18);
                    item.Tag = dr;
                    btLogo.DropDown.Items.Add(item);
                    // The first system in table order becomes the default selection.
                    if (item1 == null) item1 = item;
                } //foreach

                if (item1 != null)
                {
                    // Selecting the first system builds its module buttons and opens its tree.
                    // AddOther runs afterwards, so the settings drop-down is appended after those
                    // buttons on the right side.
                    system_Click(item1, null);
                    // Two parallel comma lists in which the i-th label pairs with the i-th icon
                    // name. Each label becomes the item's Tag, and others_Click matches its cases
                    // on that text, so a label must equal a case exactly to do anything.
                    AddOther("用户设置,消息,刷新,我的收藏,重新登录,帮助,退出", "others,message,refresh,favs,unsubmit,about,exit");
                    this.OpenMdi(MemuFavor.Instance);
                }
                else
                {
                    // A user with no systems gets a warning, and the application restarts instead
                    // of showing an empty window.
                    ShowWarning("当前用户没有任何菜单权限，请联系管理员！");
                    Application.Restart();
                }

                // The first check passes a span of 0. Later timer ticks pass the interval in
                // minutes.
                GetSysMsg2(UserId, 0);

                //定时消息
                int span = FM.GetSysInt(3151);
                if (span > 0)
                {
                    // The setting is in minutes, so 5 gives 300000 ms. A value of zero or less
                    // leaves the timer off.
                    timerMsg.Interval = span * 60000;
                    timerMsg.Enabled = true;
                }

                //升级
                Upgrade();
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
            }
        }

        /// <summary>
        /// A system setting picks the mode. A value of 1 asks before upgrading, 2 upgrades after a
        /// notice, any other positive value checks without upgrading, and zero or less skips the
        /// check. The local version comes from the "Version" app setting with 2000 passed as the
        /// fallback, and the remote version comes from the GetNewVer request for the user's
        /// company.
        /// </summary>
        private void Upgrade()
        {
            int val = FM.GetSysInt(3004);

            if (val > 0)
            {
                int local = Func.ConvertInt(FormBase.GetAppSet("Version"),2000);
                int remote = Func.ConvertInt(DB.PostHttp("GetNewVer", User.Company).scale);
                // Only a strictly newer remote version acts. A local 2000 and a remote 2001 offer
                // an upgrade, while equal versions do nothing.
                if (remote > local)
                {
                    bool up = false;
                    if (val == 1 && ShowQuestion("发现新版本 " + remote + "，是否升级？"))
                        up = true;
                    else if (val == 2)
                    {
                        ShowMessage("发现新版本 " + remote + "，将自动升级！");
                        up = true;
                    }

                    if (up)
                    {
                        // The upgrade runs inside an UpgradeForm docked in the panel and marked
                        // IsAuto.
                        UpgradeForm uf = new UpgradeForm();
                        uf.IsAuto = true;
                        this.OpenMdi(uf);
                    }
                }
            }
        }

        /// <summary>
        /// The logout is recorded before Application.Exit. If recording fails with a message
        /// containing the continue-exit phrase, the user can confirm and the call is retried with a
        /// non-empty last argument. Declining to exit, any other failure, or declining that retry,
        /// cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // Every close path asks here, including imgExit and the exit menu item. Answering
                // no only cancels the close.
                if (ShowQuestion("是否要退出系统？"))
                {
                    DB.ExecuteNonQuery("CheckLogout", User.ID, Func.IPHost, User.SourceType, "");

                    // The flag is set after the logout call succeeds and before the application
                    // exits.
                    Func.EXIT = true;
                    Application.Exit();
                }
                else
                    e.Cancel = true;
            }
            catch (Exception ex)
            {
                // The retry is chosen by matching the failure's message text, and that same
                // message is shown as the question.
                if (ex.Message.Contains("继续退出"))
                {
                    if (ShowQuestion(ex.Message))
                    {
                        try
                        {
                            DB.ExecuteNonQuery("CheckLogout", User.ID, Func.IPHost, User.SourceType, "392");

                            Func.EXIT = true;
                            Application.Exit();
                        }
                        catch (Exception ex2)
                        {
                            ShowWarning(ex2);
                            e.Cancel = true;
                        }
                    }
                    else
                        e.Cancel = true;
                }
                else
                {
                    ShowWarning(ex);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Fetches at most one message row and shows it in a topmost UserMsg popup. Nothing is
        /// shown when the row is null. On any failure the error goes to the status bar and the
        /// timer stops, so a failing query is not repeated on every tick. Only a later OnLoad turns
        /// the timer back on.
        /// </summary>
        private void GetSysMsg2(int UserId, int span)
        {
            try
            {
                DataRow dr = DB.ExecuteDataRow("GetSysMsg2", UserId, span);
                if (dr != null)
                {
                    UserMsg userMsg = new UserMsg();
                    userMsg.ROW = dr;
                    userMsg.TopMost = true;
                    userMsg.Show();
                }
            }
            catch (Exception ex)
            {
                StatusInfo = Func.GetErrMsg(ex);
                timerMsg.Enabled = false;
            }
        }

        private void timerMsg_Tick(object sender, EventArgs e)
        {
            // The interval is converted back to minutes, so 300000 ms becomes 5, and passed as the
            // span.
            GetSysMsg2(UserId, this.timerMsg.Interval / 60000);
        }

        /// <summary>
        /// Called from the logo drop-down and directly from OnLoad. It hides the chosen system so
        /// the drop-down lists only the others, picks the logo, replaces the module buttons with
        /// the chosen system's modules, and clicks the first one.
        /// </summary>
        void system_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem btn = (ToolStripMenuItem)sender;
            DataRow dr = (DataRow)btn.Tag;
            foreach (ToolStripMenuItem mi in btLogo.DropDown.Items) mi.Visible = mi != btn;
                
            if (Func.IsNull(FormBase.User.Logo_path))
            {
                if (FormBase.User.XE && Func.ConvertInt(dr[0]) == 752)
                    btLogo.Image = GetImage48("logoxe.png");
                else
                {
                    if (User.CopyRight == 2)
                            btLogo.Image = GetImage48(dr["Icon"] + "2.png");
                    else
                        btLogo.Image = GetImage48("logo365.png");
                }
            }
            else
            {
                string url = DB.POSTURLServer + FormBase.User.Logo_path;
                btLogo.Image = Normetro.Frame.Common.Func.GetImageUrl(url);
            }

            // Walks backwards down to index 1 so that removals do not shift items that are still
            // to be visited. Only ToolStripButtons are removed, which keeps btLogo, the separator
            // and the settings drop-down, since that drop-down is not a ToolStripButton.
            for (int i = this.toolStrip1.Items.Count - 1; i >= 1; i--)
                if (this.toolStrip1.Items[i] is ToolStripButton)
                    this.toolStrip1.Items.RemoveAt(i);

            ToolStripButton ts1 = null;
            // The DataTable.Select filter is built from the system id, so id 12 gives
            // "Parentid=12". One button is made per matching module row.
            foreach (DataRow dr1 in dsMod.Tables[1].Select("Parentid=" + dr[0]))
            {
                ToolStripButton btn1 = new ToolStripButton();
                btn1.Text = Normetro.Frame.Common.Func.StrConv(dr1["DispName"].ToString());
                btn1.ForeColor = Const.WHITE;
                btn1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                btn1.TextImageRelation = TextImageRelation.ImageAboveText;
                btn1.Image = GetImage48(dr1["Icon"]);
                btn1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                btn1.Tag = dr1;
                btn1.AutoSize = false;
                btn1.Size = new Size(80, 64);
                this.toolStrip1.Items.Add(btn1);
                if (ts1 == null) ts1 = btn1;
            }

            // The first module is opened through the same handler a user click uses, so the
            // checked state, password gate and tree follow the same path.
            if (ts1 != null)
                toolStrip1_ItemClicked(null, new ToolStripItemClickedEventArgs(ts1));
        }

        /// <summary>
        /// Reapplies Const.SKIN to every coloured surface and forwards the call to the tree and the
        /// favourites form. It expects OnLoad to have created drop and a system click to have
        /// created tree.
        /// </summary>
        public void SetSkin()
        {
            drop.DropDown.BackColor = Const.SKIN;
            this.plTop.BackColor = Const.SKIN;
            this.toolStrip1.BackColor = Const.SKIN;
            this.btLogo.DropDown.BackColor = Const.SKIN;
            tree.SetSkin();
            MemuFavor.Instance.SetSkin();
        }



        #region Form

        /// <summary>
        /// Creates the right-aligned settings drop-down with one menu item per label. The icon list
        /// must have at least as many parts as the text list. Each call adds a new drop-down, so
        /// OnRefresh removes the old one before OnLoad calls this again.
        /// </summary>
        private void AddOther(string text, string icon)
        {
            //设置
            drop = new ToolStripDropDownButton();
            drop.DropDown.BackColor = Const.SKIN;
            drop.Text = "设置";
            drop.ForeColor = Const.WHITE;
            drop.Alignment = ToolStripItemAlignment.Right;
            drop.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            drop.TextImageRelation = TextImageRelation.ImageAboveText;
            drop.Image = GetImage48("others.png");
            drop.ImageScaling = ToolStripItemImageScaling.None;
            drop.AutoSize = false;
            drop.ShowDropDownArrow = false;
            drop.Size = new Size(80, 64);
            this.toolStrip1.Items.Add(drop);

            string[] menus = text.Split(',');
            string[] icons = icon.Split(',');
            for (int i = 0; i < menus.Length; i++)
            {
                ToolStripMenuItem system = new ToolStripMenuItem(menus[i], GetImage(icons[i] + ".ico"), new EventHandler(others_Click));
                system.Tag = menus[i];
                system.AutoSize = false;
                system.Size = new Size(152, 30);
                system.ImageScaling = ToolStripItemImageScaling.None;
                system.Font = new System.Drawing.Font("宋体", 12);
                drop.DropDown.Items.Add(system);
            }
        }

        /// <summary>
        /// Dispatches on the label that AddOther stored in the Tag, and an unmatched label does
        /// nothing. Refresh and re-login both ask first because they close every window.
        /// </summary>
        private void others_Click(object sender, EventArgs e)
        {
            switch (Func.ConvertStr(((ToolStripMenuItem)sender).Tag))
            {
                case "用户设置":
                    this.OpenMdi(UserSetup.Instance);
                    break;
                case "消息":
                    this.OpenMdi(536);
                    break;
                case "刷新":
                    if (ShowQuestion("该操作将关闭所有的窗口，是否继续？"))
                        OnRefresh();
                    break;
                case "我的收藏":
                    this.OpenMdi(MemuFavor.Instance);
                    break;
                case "重新登录":
                    if (ShowQuestion("该操作将关闭所有的窗口，是否继续？"))
                        Application.Restart();
                    break;
                case "帮助":
                    // The help page receives the user's company and session token as query
                    // parameters.
                    string url = "http://help.example:7001/erphelp?id=" + FormBase.User.Company + "&token=" + FormBase.User.Token;
                    DataWeb.OpenHelp(url);
                    break;
                case "退出":
                    this.Close();
                    break;
            } //switch
        }

        /// <summary>
        /// Closes every docked content except the POS image windows, which are only hidden so the
        /// fields that ShowPosImage and ShowPosImages reuse stay valid. It then drops every toolbar
        /// item after the separator and reruns OnLoad. That rebuilds the systems, the settings
        /// drop-down and dsMod, which also clears ModulePass's cache.
        /// </summary>
        private void OnRefresh()
        {
            // Loops backwards because closing a content removes it from Contents.
            for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                DockContentHandler dch = dockPanel1.Contents[i].DockHandler;

                if (dch.Content is PosImage || dch.Content is PosImages)
                    dch.IsHidden = true;
                else
                    dch.Close();
            }

            FM.OnRefresh();
            // 我的收藏 refuses to close (MemuFavor.OnClosing), so it reloads its tiles here.
            MemuFavor.Instance.OnLoad();

            // The condition i > 1 keeps btLogo at index 0 and the separator at index 1, and
            // removes module buttons and the settings drop-down.
            for (int i = this.toolStrip1.Items.Count - 1; i > 1; i--)
                this.toolStrip1.Items.RemoveAt(i);
            
            OnLoad();
        }

        #endregion

        #region tree
        /// <summary>
        /// Works like the loop in OnRefresh but also spares the MenuTree and the content passed as
        /// me. POS image windows are hidden rather than closed.
        /// </summary>
        public void CloseMdi(DockContent me)
        {
            for (int i = dockPanel1.Contents.Count - 1; i >= 0; i--)
            {
                DockContentHandler dch = dockPanel1.Contents[i].DockHandler;

                if (dch.Content is PosImage || dch.Content is PosImages)
                    dch.IsHidden = true;
                else if (!(dch.Content is MenuTree) && dch.Content != me)
                    dch.Close();
            }
        }

        /// <summary>
        /// Re-clicks the module button that is currently checked. FrmMaxMin uses it when the
        /// toolbar becomes visible again. If several buttons were checked, the last one in toolbar
        /// order wins.
        /// </summary>
        private void toolStrip1_ItemClicked()
        {
            ToolStripItem selTS = null;
            foreach (ToolStripItem ts in this.toolStrip1.Items)
            {
                if (ts is ToolStripButton && ((ToolStripButton)ts).Checked) 
                    selTS = ts;
            }

            this.toolStrip1_ItemClicked(this.toolStrip1, new ToolStripItemClickedEventArgs(selTS));
        }

        /// <summary>
        /// The password result is cached per row in an added HasPass column, where 1 means passed.
        /// The column lives on the shared table, so it resets only when OnLoad reloads dsMod. A
        /// cancelled prompt leaves DBNull, so the next click asks again. The password is compared
        /// in its encrypted form with those of the company's administrators (user 000 or IsAdmin).
        /// </summary>
        bool ModulePass(DataRow dr, int modid)
        {
            // Only users for whom User.ModulePass() is true are checked, and every other user
            // passes every module.
            if (FormBase.User.ModulePass())
            {
                if (!dr.Table.Columns.Contains("HasPass"))
                    dr.Table.Columns.Add("HasPass", typeof(int));

                if (dr["HasPass"].Equals(DBNull.Value))
                {
                    // The module's memo is read from the database for each row without a cached
                    // result. The text PASSWORD anywhere in it triggers the prompt, and any other
                    // memo marks the row as passed at once.
                    if (DB.ExecuteScalarStr("select modulememo from sysmodule where id=:1", modid).Contains("PASSWORD"))
                    {
                        InputBox ib = new InputBox();
                        ib.IsPassword = true;
                        ib.Label = dr["DispName"] + "，无权查看，请输入管理员密码";
                        if (ib.Open())
                        {
                            // Counts administrator rows in the same company whose stored password
                            // equals the encrypted input. A count of zero means no match.
                            if (Func.ConvertInt(DB.ExecuteScalarStr("select count(1) from sysuser a, sysuser b where b.id=:1 and a.cid=b.cid and (a.usercode='000' or a.isadmin=1) and a.loginpswd=:2",
                                FormBase.User.ID, Func.Encrypt(ib.Value))) == 0)
                                return ShowWarning("用户密码不匹配");

                            dr["HasPass"] = 1;
                        }
                    }
                    else
                        dr["HasPass"] = 1;
                }

                // True only for a cached 1. A cancelled prompt leaves DBNull, so the module stays
                // closed this time.
                return dr["HasPass"].Equals(1);
            }
            else
                return true;
        }

        /// <summary>
        /// Acts only on items whose Tag is a DataRow with a positive ID. btLogo, the separator and
        /// the settings drop-down carry no such Tag and are ignored. Past the password gate it
        /// checks only the clicked button, reuses or recreates the tree, docks it and loads the
        /// module's children.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                if (e.ClickedItem.Tag is DataRow)
                {
                    DataRow dr = (DataRow)e.ClickedItem.Tag;

                    int moduleid = Func.ConvertInt(dr["ID"]);
                    if (moduleid > 0)
                    {
                        if (!ModulePass(dr, moduleid))
                            return;

                        foreach (ToolStripItem ts in this.toolStrip1.Items)
                        {
                            if (ts is ToolStripButton)
                                ((ToolStripButton)ts).Checked = ts.Equals(e.ClickedItem);
                        }

                        // A closed tree has no DockPanel, so a new one is made instead of
                        // reshowing the old one.
                        if (tree == null || tree.DockPanel == null)
                            tree = new MenuTree();

                        this.OpenMdi(tree);
                        tree.GetSub(moduleid);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        #endregion

        #region MDI

        private static FormMain instance;
        public static FormMain Instance
        {
            get
            {
                if (instance == null)
                    instance = new FormMain();
                return instance;
            }
        }

        /// <summary>
        /// Matches open documents by exact runtime type. When one exists it is shown and child is
        /// not used. The foreach casts every document to FormBase.
        /// </summary>
        public void OpenMdiSingle(FormBase child)
        {
            FormBase fb = null;

            foreach (FormBase document in dockPanel1.Documents)
                if (document.GetType() == child.GetType())
                {
                    fb = document;
                    break;
                }

            if (fb == null)
                fb = child;

            OpenMdi(fb);
        }

        /// <summary>
        /// Every child must be a FormBase at runtime, or the cast throws. It is then shown inside
        /// dockPanel1.
        /// </summary>
        public void OpenMdi(UIBase child)
        {
            FormBase form = (FormBase)child;
            form.Show(dockPanel1);
        }

        /// <summary>
        /// Reuses a document with the same TableId, or else creates a DataList for that table.
        /// Table 536, the one the message menu opens, also gets the message icon.
        /// </summary>
        public void OpenMdi(int tableId)
        {
            FormBase fb = null;

            foreach (FormBase document in dockPanel1.Documents)
                if (document.TableId == tableId)
                {
                    fb = document;
                    break;
                }

            if (fb == null)
            {
                fb = new DataList();
                fb.TableId = tableId;

                if (tableId == 536)
                    fb.Icon = GetIcon("message.ico");
            }

            OpenMdi(fb);
        }


        #endregion

        #region

        public bool OpenModule(int modId)
        {
            return OpenModule(modId, null);
        }

        /// <summary>
        /// Fetches the row through GetSameMod once per id and caches it in ModIds. A missing row
        /// throws through Func.ThrowExp, with a no-permission message, before the cache is touched.
        /// </summary>
        public bool OpenModule(int modId, string cascade)
        {
            if (!ModIds.ContainsKey(modId))
            {
                DataRow dr = DB.ExecuteDataRow("GetSameMod", modId, UserId);
                if (dr == null)
                    Func.ThrowExp("没有该模块权限");
                ModIds.Add(modId, dr);
            }

            return OpenModule(ModIds[modId], cascade);
        }

        public bool OpenModule(DataRow sender)
        {
            return OpenModule(sender, null);
        }

        /// <summary>
        /// Resolves a module row in this order. ContentType selects DataList or DataCube, and
        /// otherwise ModuleDiag names the class; an empty class name returns false. A ModuleDiag
        /// starting with $FILE launches an external program. An http address switches to a web
        /// form. A ModuleDiag that names an existing file is launched. Otherwise an open document
        /// with the same ModuleId is reused, or a new instance is created, configured and docked.
        /// Any exception is replaced by a warning that suggests logging in again.
        /// </summary>
        public bool OpenModule(DataRow sender, string cascade)
        {
            try
            {
                DataRow btn = sender;
                int modId = Func.ConvertInt(btn["ID"]);
                string disp = btn["DispName"].ToString();
                string diag = btn["ModuleDiag"].ToString();

                ContentType contentType = (ContentType)Func.ConvertInt(btn["ContentType"]);
                string classFullName;
                if (contentType == ContentType.List)
                    classFullName = typeof(DataList).FullName;
                else if (contentType == ContentType.Cube)
                    classFullName = typeof(DataCube).FullName;
                else
                    classFullName = diag;
                if (Func.IsNull(classFullName))
                    return false;

                // The program line is remembered per MODULENAME under the app setting
                // "FILE_<name>". Otherwise it is taken from ModuleDiag, so "$FILE$ prog.exe -x"
                // becomes "prog.exe -x", and only "prog.exe" is checked as a file. If that file is
                // missing, the user picks an exe and optional arguments, which are saved for next
                // time. A cancelled dialog leaves the text from ModuleDiag and still starts it.
                if (diag.StartsWith("$FILE"))
                {
                    string mn = btn["MODULENAME"].ToString();
                    string path = FormBase.GetAppSet("FILE_" + mn);

                    if (Func.IsNull(path))
                    {
                        path = diag.Replace("$FILE$", "").Trim();
                        string[] ss = path.Split(' ');

                        if (!Func.ExistsFile(ss[0]))
                        {
                            OpenFileDialog openFileDialog1 = new OpenFileDialog();

                            openFileDialog1.Multiselect = false;
                            openFileDialog1.Filter = disp + "(*.exe)|*.exe";
                            if (openFileDialog1.ShowDialog() == DialogResult.OK)
                            {
                                path = openFileDialog1.FileName;
                                InputBox ibox = new InputBox();
                                ibox.Label = "输入程序的启动参数";
                                if (ibox.Open())
                                    path+=" "+ibox.Value;

                                FormBase.SetAppSet("FILE_" + mn, path);
                            }
                        }
                    }

                    ProcessStart(path);

                    return true;
                }

                string url = diag;
                if (diag.Contains("$"))
                {
                    // Placeholders are replaced with the server addresses held by DB, and only
                    // when the text contains a dollar sign.
                    url = diag.Replace("$URLHOST$", DB.POSTURLHost)
                              .Replace("$URL$", DB.POSTURL);
                }

                // The http test ignores case. A Cube module opens as DataWebRpt and anything else
                // opens as DataWeb. A url "…/page" becomes "…/page?token=<token>&modid=15" for
                // module 15.
                if (url.ToLower().StartsWith("http"))
                {
                    if (contentType == ContentType.Cube)
                        classFullName = typeof(DataWebRpt).FullName;
                    else
                        classFullName = typeof(DataWeb).FullName;

                    if (!url.Contains("?"))
                        url += "?";
                    url = url + "token=" + DB.TOKEN + "&modid=" + modId;
                }

                // Checks ModuleDiag itself, not the rewritten url. If it resolves to an existing
                // file, that file is started instead of opening a form.
                string path2 = Func.GetFullPath(diag);
                if (Func.ExistsFile(path2))
                {

                    ProcessStart(path2);
                    return true;
                }

                FormBase frmbase = null;

                // A reused DataList reruns its search. Other settings such as Cascade and WebUrl
                // keep the values from when the document was first opened.
                foreach (FormBase document in dockPanel1.Documents)
                    if (document.ModuleId == modId)
                    {
                        frmbase = document;
                        if (frmbase is DataList)
                            ((DataList)frmbase).B.DoSearch();
                        break;
                    }

                if (frmbase == null)
                {
                    // The new form is created from the resolved class name.
                    frmbase = (FormBase)CreateInstance(classFullName);

                    // Allows only one visible POS till at a time. A new till is refused when a
                    // different one, judged by its caption, is visible. Otherwise the new instance
                    // becomes PosMain.Instance.
                    if (classFullName.StartsWith("PosMain"))
                    {
                        string disp2 = Func.StrConv(disp);
                        if (PosMain.Instance != null &&
                            PosMain.Instance.Visible && PosMain.Instance.Text != disp2)
                            return ShowWarning("多个POS收银不能同时使用，请先关闭当前的POS收银");

                        PosMain.Instance = (PosMain)frmbase;
                    }


                    if (frmbase != null)
                    {
                        frmbase.ModuleId = modId;
                        // TableId comes from ContentId. A DataEdit also gets the edit item id
                        // returned by the dataeditid lookup for this module and user.
                        frmbase.TableId = Func.ConvertInt(btn["ContentId"]);
                        frmbase.Icon = GetIcon(btn["Icon"].ToString());

                        frmbase.Text = Func.StrConv(disp);
                        frmbase.Cascade = cascade;
                        frmbase.WebUrl = url;

                        if (frmbase is DataEdit)
                        {
                            //设置全局跳转的编辑界面
                            DataEdit de = (DataEdit)frmbase;
                            de.ItemId = Func.ConvertInt(DB.ExecuteScalar("dataeditid", btn["ID"], UserId));
                        }
                    }
                }

                if (frmbase != null)
                {
                    this.OpenMdi(frmbase);

                    // The form becomes the active control only if it is visible after being shown.
                    if(frmbase.Visible)
                        this.ActiveControl = frmbase;
                }
            }
            catch
            {
                return ShowWarning("打开模块失败，尝试重新登录");
            }

            return true;
        }

        /// <summary>
        /// Opens a form whose type is known in code. It reuses a document with the same ModuleId,
        /// or else creates the type, which must derive from FormBase and have a parameterless
        /// constructor. If the icon lookup fails, the error is ignored and the form keeps its
        /// default icon.
        /// </summary>
        public void OpenModule(int modid, string disp, Type type)
        {
            FormBase fb = null;

            foreach (FormBase document in dockPanel1.Documents)
                if (document.ModuleId == modid)
                {
                    fb = document;
                    break;
                }

            if (fb == null)
            {
                fb = (FormBase)Activator.CreateInstance(type);
                fb.ModuleId = modid;
                try
                {
                    string icon = DB.ExecuteScalarStr("select icon from sysmodule where id=:1", modid);
                    fb.Icon = GetIcon(icon);
                }
                catch
                {
                }
                fb.Text = Func.StrConv(disp);
            }

            if (fb != null)
            {
                this.OpenMdi(fb);

                if (fb.Visible)
                    this.ActiveControl = fb;
            }
        }

        #endregion

        /// <summary>
        /// Toggles the toolbar. Showing it re-clicks the checked module so the tree comes back.
        /// Hiding it closes an attached tree and re-shows the active child, taken from
        /// ActiveMdiChild or else the panel's active document, so that child stays in front.
        /// </summary>
        public void FrmMaxMin()
        {
            toolStrip1.Visible = !toolStrip1.Visible;
            if (toolStrip1.Visible)
                toolStrip1_ItemClicked();
            else if (tree!=null && tree.DockPanel!=null)
            {
                FormBase ac = (FormBase)(this.ActiveMdiChild ?? dockPanel1.ActiveDocument as Form);
                tree.Close();
                if (ac != null) ac.Show(dockPanel1);                    
            }
        }

        /// <summary>
        /// Acts only while the toolbar is visible, so repeated calls do not toggle it back.
        /// </summary>
        public void FrmMax()
        {
            if (toolStrip1.Visible)
                FrmMaxMin();
        }

        /// <summary>
        /// Acts only while the toolbar is hidden.
        /// </summary>
        public void FrmMin()
        {
            if (!toolStrip1.Visible)
                FrmMaxMin();
        }

        #region POS
        /// <summary>
        /// Shortcuts: Ctrl+Q toggles the multi-image window, Alt+Q the single-image window, Alt+W
        /// the info window, Alt+F1 the toolbar, and Alt+P the second-screen form. Ctrl and Alt are
        /// tested separately, so Ctrl+Alt+Q toggles both image windows.
        /// </summary>
        private void FormMain_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Control && e.KeyCode == Keys.Q)
            {
                if (posImages == null || posImages.IsHidden)
                {
                    this.ShowPosImages();
                    this.Focus();
                }
                else
                    posImages.Close();
            }

            if (e.Alt)
            {
                if (e.KeyCode == Keys.Q)
                {
                    if (posImage == null || posImage.IsHidden)
                    {
                        this.ShowPosImage();
                        this.Focus();
                    }
                    else
                        posImage.Close();
                }
                else if (e.KeyCode == Keys.W)
                {
                    if (posInfo == null || posInfo.IsHidden)
                        this.ShowPosInfo();
                    else
                        posInfo.Close();
                }
                else if (e.KeyCode == Keys.F1)
                {
                    FrmMaxMin();
                }
                else if (e.KeyCode == Keys.P)
                {
                    // posBack is cleared after closing, so the next Alt+P creates a new form.
                    if (posBack == null)
                    {
                        this.ShowPosBack();
                        this.Focus();
                    }
                    else
                    {
                        posBack.Close();
                        posBack = null;
                    }
                }

            }

        }

        /// <summary>
        /// Passes the id as text, together with the type, to the second-screen form, which must
        /// implement IPosBack. Returns an empty string when no such form is open.
        /// </summary>
        public string PosBackInvoke(int id, string type)
        {
            if (posBack != null)
                return ((IPosBack)posBack).Invoke(id.ToString(), type);
            else
                return "";
        }

        PosImage posImage;
        /// <summary>
        /// The last row passed to SetImage. It is replayed whenever the image or info window is
        /// shown.
        /// </summary>
        DataRow posImageRow;
        public bool IsShowPosImage
        {
            get
            {
                return posImage != null && !posImage.IsHidden;
            }
        }

        /// <summary>
        /// The first call creates the window. DockAreas is widened so OpenMdi can dock it, then the
        /// window is floated and restricted to Float so it cannot be redocked, at the position from
        /// ShowRectangle(). Later calls only unhide it. Any error drops the reference so the next
        /// call starts over.
        /// </summary>
        public void ShowPosImage()
        {
            try
            {
                if (posImage == null)
                {
                    posImage = new PosImage();
                    posImage.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
                    OpenMdi(posImage);
                    posImage.DockState = DockState.Float;
                    posImage.DockAreas = DockAreas.Float;
                    posImage.FloatAt(ShowRectangle());
                }
                else
                    posImage.IsHidden = false;

                SetImage(posImageRow);
            }
            catch { posImage = null; }
        }

        /// <summary>
        /// Floats the batch editor centred on the main window when Const.BATCHEDITFLOAT is set, and
        /// otherwise opens it as a modal dialog. The rectangle is computed from the editor's size
        /// before it is shown.
        /// </summary>
        public void ShowBatchEdit(Builder b)
        {
            BatchEdit be = new BatchEdit();
            be.B = b;
            
            if (Const.BATCHEDITFLOAT)
            {
                be.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
                System.Drawing.Rectangle rect= ShowRectangle(be);
                OpenMdi(be);
                be.DockState = DockState.Float;
                be.DockAreas = DockAreas.Float;
                be.FloatAt(rect);
            }
            else
                be.ShowDialog();
        }

        /// <summary>
        /// Centres using the two window sizes. A 1280×800 main window and a 400×300 form give left
        /// 440 and top 250. A form larger than the main window gets negative offsets.
        /// </summary>
        System.Drawing.Rectangle ShowRectangle(Form frm)
        {
            int left = (this.Width - frm.Width) / 2;
            int top = (this.Height - frm.Height) / 2;
            return new System.Drawing.Rectangle(left, top, frm.Width, frm.Height);
        }

        PosImages posImages;
        /// <summary>
        /// The last styles and type passed to SetImages, replayed when the multi-image window is
        /// shown.
        /// </summary>
        string posImageRows, posImageRowsType;
        public bool IsShowPosImages
        {
            get
            {
                return posImages != null && !posImages.IsHidden;
            }
        }

        /// <summary>
        /// Created like ShowPosImage, but it is placed at the saved app setting "PosImages_Rect"
        /// only when that setting exists. Otherwise the dock library's default float position
        /// applies.
        /// </summary>
        public void ShowPosImages()
        {
            try
            {
                if (posImages == null)
                {
                    posImages = new PosImages();
                    posImages.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
                    OpenMdi(posImages);
                    posImages.DockState = DockState.Float;
                    posImages.DockAreas = DockAreas.Float;
                    string rect = GetAppSet("PosImages_Rect");
                    if (!Func.IsNull(rect))
                        posImages.FloatAt(ShowRectangle(rect));
                }
                else
                    posImages.IsHidden = false;

                SetImages(posImageRows, posImageRowsType);
            }
            catch { posImages = null; }
        }

        FormBase posBack;
        /// <summary>
        /// Needs at least two screens, or it throws, and the catch shows the message. It first
        /// tries a form type named by an assembly-qualified string and falls back to the built-in
        /// PosBack when the result is not a FormBase. The form fills the second screen's working
        /// area.
        /// </summary>
        public void ShowPosBack()
        {
            try
            {
                Screen[] screens = Screen.AllScreens;
                if (screens.Length < 2)
                    Func.ThrowExp("找不到第二个显示器，请先扩展多显示器");

                if (posBack == null)
                {
                    object posBack1 = CreateInstanceNull("eBossBJ.PosBack,eBossBJ");
                    if (posBack1 is FormBase)
                        posBack = (FormBase)posBack1;
                    else
                        posBack = new PosBack();

                    posBack.StartPosition = FormStartPosition.Manual;
                    posBack.Location = new Point(screens[1].WorkingArea.Left, screens[1].WorkingArea.Top);
                    posBack.Size = screens[1].WorkingArea.Size;
                    posBack.Show();
                }
                else
                    posBack = null;
            }
            catch (Exception ep)
            {
                posBack = null; ShowWarning(ep);
            }
        }

        PosInfo posInfo;
        /// <summary>
        /// Created and floated like ShowPosImage. It also replays posImageRow so the info window
        /// shows the last row at once.
        /// </summary>
        public void ShowPosInfo()
        {
            try
            {
                if (posInfo == null)
                {
                    posInfo = new PosInfo();
                    posInfo.DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockTop | DockAreas.DockBottom | DockAreas.Document;
                    OpenMdi(posInfo);
                    posInfo.DockState = DockState.Float;
                    posInfo.DockAreas = DockAreas.Float;
                    posInfo.FloatAt(ShowRectangle());
                }
                else
                    posInfo.IsHidden = false;

                SetImage(posImageRow);
            }
            catch { posInfo = null; }
        }

        /// <summary>
        /// Empty styles are ignored completely, so nothing is forwarded or stored. Otherwise the
        /// styles go to a visible multi-image window and are stored for the next show.
        /// </summary>
        public void SetImages(string styles, string type)
        {
            if (!Func.IsNull(styles))
            {
                if (posImages != null && !posImages.IsHidden)
                    posImages.SetImage(styles, type);
                posImageRows = styles;
                posImageRowsType = type;
            }
        }

        /// <summary>
        /// A null row is not forwarded but is still stored, which clears posImageRow. The info
        /// window receives the row with a Builder: the active document's B, or B2 for a PosMain,
        /// replaced by the ActiveForm's B when that builder has an ActiveForm.
        /// </summary>
        public void SetImage(DataRow dr)
        {
            if (dr != null)
            {
                if (posImage != null && !posImage.IsHidden)
                    posImage.SetImage(dr);

                if (posInfo != null && !posInfo.IsHidden)
                {
                    Builder b = null;
                    if (dockPanel1.ActiveDocument is FormBase)
                    {
                        // The till's rows are its lines (B2), not its bill (B).
                        Builder tmp = dockPanel1.ActiveDocument is PosMain ? ((PosMain)dockPanel1.ActiveDocument).B2 : ((FormBase)dockPanel1.ActiveDocument).B;
                        if (tmp != null && tmp.ActiveForm != null)
                            b = tmp.ActiveForm.B;
                        else
                            b = tmp;
                    }

                    if(b!=null)
                        posInfo.SetInfo(dr, b);

                    // Focus returns to the main window after the info window updates.
                    this.Focus();
                }
            }

            posImageRow = dr;
        }

        /// <summary>
        /// Wraps the style in an element named by type, so type "Code" with style "A1" gives
        /// "&lt;DS&gt;&lt;DT&gt;&lt;Code&gt;A1&lt;/Code&gt;&lt;/DT&gt;&lt;/DS&gt;". The first row
        /// of the first table returned by XML2DS is passed on.
        /// </summary>
        public void SetImage(string style, string type)
        {
            DataSet ds = Func.XML2DS("<DS><DT><" + type + ">" + style + "</" + type + "></DT></DS>");
            this.SetImage(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// Reads the float position from a system variable as "x,y,w,h", with "0,0,300,300" as the
        /// default.
        /// </summary>
        private System.Drawing.Rectangle ShowRectangle()
        {
            string rect = FM.GetSysVar(3135);
            if (Func.IsNull(rect))
                rect = "0,0,300,300";

            return ShowRectangle(rect);
        }

        /// <summary>
        /// x and y are kept only when below the screen width and height, and negative values are
        /// raised to 0. w and h are kept only when above 300, and otherwise stay 300. Missing parts
        /// keep their defaults. For example, "-20,100,250,500" gives x 0, y 100, w 300 and h 500.
        /// </summary>
        private System.Drawing.Rectangle ShowRectangle(string rect)
        {
            int x = 0, y = 0, w = 300, h = 300;
            string[] ss = rect.Split(',');
            if (ss.Length > 0 && Func.ConvertInt(ss[0])<UIFunc.SCREENW)
                x = Func.ConvertInt(ss[0]);
            if (ss.Length > 1 && Func.ConvertInt(ss[1])<UIFunc.SCREENH)
                y = Func.ConvertInt(ss[1]);
            if (ss.Length > 2 && Func.ConvertInt(ss[2]) > 300)
                w = Func.ConvertInt(ss[2]);
            if (ss.Length > 3 && Func.ConvertInt(ss[3]) > 300)
                h = Func.ConvertInt(ss[3]);

            if (x < 0) x = 0;
            if (y < 0) y = 0;

            return new System.Drawing.Rectangle(x, y, w, h);
        }
        #endregion

        /// <summary>
        /// Status-bar text. GetSysMsg2 also writes its error messages here.
        /// </summary>
        public string StatusInfo
        {
            get
            {
                return this.statusInfo.Text;
            }
            set
            {
                this.statusInfo.Text = value;
            }
        }

        /// <summary>
        /// Builds the dock skin from system colours, and InitializeComponent wraps it in a
        /// SkinTheme. Inactive tool-window tabs are drawn with transparent gradients.
        /// </summary>
        DockPanelSkin CreateTheme()
        {
            DockPanelSkin theme = new DockPanelSkin();
            theme.AutoHideStripSkin.DockStripGradient.EndColor = System.Drawing.SystemColors.ControlLight;
            theme.AutoHideStripSkin.DockStripGradient.StartColor = System.Drawing.SystemColors.ControlLight;
            theme.AutoHideStripSkin.TabGradient.EndColor = System.Drawing.SystemColors.Control;
            theme.AutoHideStripSkin.TabGradient.StartColor = System.Drawing.SystemColors.Control;
            theme.AutoHideStripSkin.TabGradient.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            theme.DockPaneStripSkin.DocumentGradient.ActiveTabGradient.EndColor = System.Drawing.SystemColors.ControlLightLight;
            theme.DockPaneStripSkin.DocumentGradient.ActiveTabGradient.StartColor = System.Drawing.SystemColors.ControlLightLight;
            theme.DockPaneStripSkin.DocumentGradient.ActiveTabGradient.TextColor = System.Drawing.SystemColors.ControlText;
            theme.DockPaneStripSkin.DocumentGradient.DockStripGradient.EndColor = System.Drawing.SystemColors.Control;
            theme.DockPaneStripSkin.DocumentGradient.DockStripGradient.StartColor = System.Drawing.SystemColors.Control;
            theme.DockPaneStripSkin.DocumentGradient.InactiveTabGradient.EndColor = System.Drawing.SystemColors.ControlLight;
            theme.DockPaneStripSkin.DocumentGradient.InactiveTabGradient.StartColor = System.Drawing.SystemColors.ControlLight;
            theme.DockPaneStripSkin.DocumentGradient.InactiveTabGradient.TextColor = System.Drawing.SystemColors.ControlText;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveCaptionGradient.EndColor = System.Drawing.SystemColors.ActiveCaption;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveCaptionGradient.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveCaptionGradient.StartColor = System.Drawing.SystemColors.GradientActiveCaption;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveCaptionGradient.TextColor = System.Drawing.SystemColors.ActiveCaptionText;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveTabGradient.EndColor = System.Drawing.SystemColors.Control;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveTabGradient.StartColor = System.Drawing.SystemColors.Control;
            theme.DockPaneStripSkin.ToolWindowGradient.ActiveTabGradient.TextColor = System.Drawing.SystemColors.ControlText;
            theme.DockPaneStripSkin.ToolWindowGradient.DockStripGradient.EndColor = System.Drawing.SystemColors.ControlLight;
            theme.DockPaneStripSkin.ToolWindowGradient.DockStripGradient.StartColor = System.Drawing.SystemColors.ControlLight;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveCaptionGradient.EndColor = System.Drawing.SystemColors.GradientInactiveCaption;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveCaptionGradient.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveCaptionGradient.StartColor = System.Drawing.SystemColors.GradientInactiveCaption;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveCaptionGradient.TextColor = System.Drawing.SystemColors.ControlText;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveTabGradient.EndColor = System.Drawing.Color.Transparent;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveTabGradient.StartColor = System.Drawing.Color.Transparent;
            theme.DockPaneStripSkin.ToolWindowGradient.InactiveTabGradient.TextColor = System.Drawing.SystemColors.ControlDarkDark;
            return theme;
        }

    }
}
