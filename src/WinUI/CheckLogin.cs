using System;
using System.Windows.Forms;
using Normetro.Frame.Common;
using FlexCell;
using System.Runtime.InteropServices;
using System.Data;
using System.Xml;
using System.Drawing;

namespace Normetro.Frame.WinUI
{
    public class CheckLogin : FormBase
    {
        private Panel panel1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private Button btLogin;
        private TextBox txUrl;
        private TextBox txCompany;
        private TextBox txUser;
        private Label lbUser;
        private Label lbPass;
        private TextBox txPass;
        private Label lbConn;
        private Label lbVer;
        private Button btExit;
        private Label label1;
        private PictureBox pbExit;
        private PictureBox pbMin;
        private CheckBox ckOff;
        private CheckBox ckRem;
        private Label label2;
        public static string SYSWeb = "www.vendor.example";
        public static string SYSName = "亿博士";
        private PictureBox pbTop;
        private PictureBox pbBtm;
        private PictureBox pbLogo;
        private Label lbBtm;
        private Label label3;
        private Button btSys;

        private const int CS_DropSHADOW = 0x20000;
        private const int GCL_STYLE = (-26);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetClassLong(IntPtr hwnd, int nIndex, int dwNewLong);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassLong(IntPtr hwnd, int nIndex);

        public CheckLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the control tree. txUser and txUrl share one position, and txPass and txCompany
        /// share another, so IsLogin can swap which pair is visible without moving anything. pbTop
        /// (120 px) and pbBtm (60 px) are docked and painted as gradients. Both pbTop and the form
        /// carry the drag handlers because the window has no border or title bar. btExit has
        /// DialogResult Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckLogin));
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btSys = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ckRem = new System.Windows.Forms.CheckBox();
            this.ckOff = new System.Windows.Forms.CheckBox();
            this.btLogin = new System.Windows.Forms.Button();
            this.txUrl = new System.Windows.Forms.TextBox();
            this.txCompany = new System.Windows.Forms.TextBox();
            this.txUser = new System.Windows.Forms.TextBox();
            this.lbUser = new System.Windows.Forms.Label();
            this.lbPass = new System.Windows.Forms.Label();
            this.txPass = new System.Windows.Forms.TextBox();
            this.lbConn = new System.Windows.Forms.Label();
            this.lbVer = new System.Windows.Forms.Label();
            this.btExit = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.pbExit = new System.Windows.Forms.PictureBox();
            this.pbMin = new System.Windows.Forms.PictureBox();
            this.pbTop = new System.Windows.Forms.PictureBox();
            this.pbBtm = new System.Windows.Forms.PictureBox();
            this.lbBtm = new System.Windows.Forms.Label();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBtm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.btSys);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.ckRem);
            this.panel1.Controls.Add(this.ckOff);
            this.panel1.Controls.Add(this.btLogin);
            this.panel1.Controls.Add(this.txUrl);
            this.panel1.Controls.Add(this.txCompany);
            this.panel1.Controls.Add(this.txUser);
            this.panel1.Controls.Add(this.lbUser);
            this.panel1.Controls.Add(this.lbPass);
            this.panel1.Controls.Add(this.txPass);
            this.panel1.Controls.Add(this.lbConn);
            this.panel1.Controls.Add(this.lbVer);
            this.panel1.Controls.Add(this.btExit);
            this.panel1.Location = new System.Drawing.Point(500, 200);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(265, 265);
            this.panel1.TabIndex = 1;
            // 
            // btSys
            // 
            this.btSys.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.btSys.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSys.Location = new System.Drawing.Point(178, 39);
            this.btSys.Name = "btSys";
            this.btSys.Size = new System.Drawing.Size(60, 22);
            this.btSys.TabIndex = 21;
            this.btSys.Text = "账套";
            this.btSys.UseVisualStyleBackColor = false;
            this.btSys.Click += new System.EventHandler(this.btSys_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 11.5F);
            this.label3.Location = new System.Drawing.Point(66, 234);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(136, 16);
            this.label3.TabIndex = 20;
            this.label3.Text = "科技推动管理进步";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("黑体", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(104, 12);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 21);
            this.label2.TabIndex = 19;
            this.label2.Text = "登录";
            // 
            // ckRem
            // 
            this.ckRem.AutoSize = true;
            this.ckRem.Font = new System.Drawing.Font("宋体", 10F);
            this.ckRem.Location = new System.Drawing.Point(89, 195);
            this.ckRem.Name = "ckRem";
            this.ckRem.Size = new System.Drawing.Size(82, 18);
            this.ckRem.TabIndex = 17;
            this.ckRem.Text = "记住密码";
            this.ckRem.UseVisualStyleBackColor = true;
            // 
            // ckOff
            // 
            this.ckOff.AutoSize = true;
            this.ckOff.Font = new System.Drawing.Font("宋体", 10F);
            this.ckOff.Location = new System.Drawing.Point(15, 195);
            this.ckOff.Name = "ckOff";
            this.ckOff.Size = new System.Drawing.Size(75, 18);
            this.ckOff.TabIndex = 16;
            this.ckOff.Text = "离线POS";
            this.ckOff.UseVisualStyleBackColor = true;
            this.ckOff.Visible = false;
            // 
            // btLogin
            // 
            this.btLogin.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.btLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btLogin.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btLogin.Location = new System.Drawing.Point(85, 153);
            this.btLogin.Name = "btLogin";
            this.btLogin.Size = new System.Drawing.Size(75, 30);
            this.btLogin.TabIndex = 11;
            this.btLogin.Text = "登录";
            this.btLogin.UseVisualStyleBackColor = false;
            this.btLogin.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // txUrl
            // 
            this.txUrl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txUrl.Font = new System.Drawing.Font("宋体", 11F);
            this.txUrl.Location = new System.Drawing.Point(85, 73);
            this.txUrl.Name = "txUrl";
            this.txUrl.Size = new System.Drawing.Size(153, 24);
            this.txUrl.TabIndex = 14;
            this.txUrl.Visible = false;
            // 
            // txCompany
            // 
            this.txCompany.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txCompany.Font = new System.Drawing.Font("宋体", 11F);
            this.txCompany.Location = new System.Drawing.Point(85, 113);
            this.txCompany.Name = "txCompany";
            this.txCompany.Size = new System.Drawing.Size(153, 24);
            this.txCompany.TabIndex = 14;
            this.txCompany.Visible = false;
            // 
            // txUser
            // 
            this.txUser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txUser.Font = new System.Drawing.Font("宋体", 11F);
            this.txUser.Location = new System.Drawing.Point(85, 73);
            this.txUser.Name = "txUser";
            this.txUser.Size = new System.Drawing.Size(153, 24);
            this.txUser.TabIndex = 14;
            this.txUser.Text = "000";
            // 
            // lbUser
            // 
            this.lbUser.AutoSize = true;
            this.lbUser.BackColor = System.Drawing.Color.Transparent;
            this.lbUser.Font = new System.Drawing.Font("宋体", 11F);
            this.lbUser.ForeColor = System.Drawing.SystemColors.Window;
            this.lbUser.Location = new System.Drawing.Point(25, 78);
            this.lbUser.Name = "lbUser";
            this.lbUser.Size = new System.Drawing.Size(52, 15);
            this.lbUser.TabIndex = 9;
            this.lbUser.Text = "账号：";
            this.lbUser.DoubleClick += new System.EventHandler(lbUser_DoubleClick);
            // 
            // lbPass
            // 
            this.lbPass.AutoSize = true;
            this.lbPass.BackColor = System.Drawing.Color.Transparent;
            this.lbPass.Font = new System.Drawing.Font("宋体", 11F);
            this.lbPass.ForeColor = System.Drawing.SystemColors.Window;
            this.lbPass.Location = new System.Drawing.Point(25, 113);
            this.lbPass.Name = "lbPass";
            this.lbPass.Size = new System.Drawing.Size(52, 15);
            this.lbPass.TabIndex = 7;
            this.lbPass.Text = "密码：";
            // 
            // txPass
            // 
            this.txPass.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txPass.Font = new System.Drawing.Font("宋体", 11F);
            this.txPass.Location = new System.Drawing.Point(85, 113);
            this.txPass.Name = "txPass";
            this.txPass.PasswordChar = '*';
            this.txPass.Size = new System.Drawing.Size(153, 24);
            this.txPass.TabIndex = 10;
            // 
            // lbConn
            // 
            this.lbConn.AutoSize = true;
            this.lbConn.BackColor = System.Drawing.Color.Transparent;
            this.lbConn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lbConn.ForeColor = System.Drawing.SystemColors.Window;
            this.lbConn.Location = new System.Drawing.Point(193, 196);
            this.lbConn.Name = "lbConn";
            this.lbConn.Size = new System.Drawing.Size(40, 13);
            this.lbConn.TabIndex = 8;
            this.lbConn.Text = "连接...";
            // 
            // lbVer
            // 
            this.lbVer.AutoSize = true;
            this.lbVer.BackColor = System.Drawing.Color.Transparent;
            this.lbVer.Font = new System.Drawing.Font("宋体", 9F);
            this.lbVer.ForeColor = System.Drawing.SystemColors.Window;
            this.lbVer.Location = new System.Drawing.Point(24, 45);
            this.lbVer.Name = "lbVer";
            this.lbVer.Size = new System.Drawing.Size(65, 12);
            this.lbVer.TabIndex = 18;
            this.lbVer.Text = "版本：2000";
            // 
            // btExit
            // 
            this.btExit.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.btExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btExit.Font = new System.Drawing.Font("宋体", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btExit.Location = new System.Drawing.Point(166, 153);
            this.btExit.Name = "btExit";
            this.btExit.Size = new System.Drawing.Size(72, 30);
            this.btExit.TabIndex = 12;
            this.btExit.Text = "退出";
            this.btExit.UseVisualStyleBackColor = false;
            this.btExit.Click += new System.EventHandler(this.btExit_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 0;
            // 
            // pbExit
            // 
            this.pbExit.BackColor = System.Drawing.Color.Transparent;
            this.pbExit.Image = global::Normetro.Frame.WinUI.Properties.Resources.exit1;
            this.pbExit.Location = new System.Drawing.Point(771, 0);
            this.pbExit.Name = "pbExit";
            this.pbExit.Size = new System.Drawing.Size(29, 24);
            this.pbExit.TabIndex = 7;
            this.pbExit.TabStop = false;
            this.pbExit.Click += new System.EventHandler(this.btExit_Click);
            this.pbExit.MouseLeave += new System.EventHandler(this.pbExit_MouseLeave);
            this.pbExit.MouseHover += new System.EventHandler(this.pbExit_MouseHover);
            // 
            // pbMin
            // 
            this.pbMin.BackColor = System.Drawing.Color.Transparent;
            this.pbMin.Image = global::Normetro.Frame.WinUI.Properties.Resources.min1;
            this.pbMin.Location = new System.Drawing.Point(743, 0);
            this.pbMin.Name = "pbMin";
            this.pbMin.Size = new System.Drawing.Size(29, 24);
            this.pbMin.TabIndex = 7;
            this.pbMin.TabStop = false;
            this.pbMin.Click += new System.EventHandler(this.pbMin_Click);
            this.pbMin.MouseLeave += new System.EventHandler(this.pbMin_MouseLeave);
            this.pbMin.MouseHover += new System.EventHandler(this.pbMin_MouseHover);
            // 
            // pbTop
            // 
            this.pbTop.BackColor = System.Drawing.Color.Transparent;
            this.pbTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbTop.Location = new System.Drawing.Point(0, 0);
            this.pbTop.Name = "pbTop";
            this.pbTop.Size = new System.Drawing.Size(800, 120);
            this.pbTop.TabIndex = 10;
            this.pbTop.TabStop = false;
            this.pbTop.Paint += new System.Windows.Forms.PaintEventHandler(this.pbTop_Paint);
            this.pbTop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CheckLogin_MouseDown);
            this.pbTop.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CheckLogin_MouseMove);
            this.pbTop.MouseHover += new System.EventHandler(this.CheckLogin_MouseHover);
            // 
            // pbBtm
            // 
            this.pbBtm.BackColor = System.Drawing.Color.Transparent;
            this.pbBtm.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pbBtm.Location = new System.Drawing.Point(0, 540);
            this.pbBtm.Name = "pbBtm";
            this.pbBtm.Size = new System.Drawing.Size(800, 60);
            this.pbBtm.TabIndex = 11;
            this.pbBtm.TabStop = false;
            this.pbBtm.Paint += new System.Windows.Forms.PaintEventHandler(this.pbBtm_Paint);
            // 
            // lbBtm
            // 
            this.lbBtm.BackColor = System.Drawing.Color.Transparent;
            this.lbBtm.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lbBtm.Location = new System.Drawing.Point(247, 555);
            this.lbBtm.Name = "lbBtm";
            this.lbBtm.Size = new System.Drawing.Size(305, 42);
            this.lbBtm.TabIndex = 13;
            this.lbBtm.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbBtm.Click += new System.EventHandler(this.lbBtm_Click);
            // 
            // pbLogo
            // 
            this.pbLogo.BackColor = System.Drawing.Color.Transparent;
            this.pbLogo.Location = new System.Drawing.Point(245, 30);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(310, 49);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbLogo.TabIndex = 12;
            this.pbLogo.TabStop = false;
            // 
            // CheckLogin
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.lbBtm);
            this.Controls.Add(this.pbLogo);
            this.Controls.Add(this.pbBtm);
            this.Controls.Add(this.pbMin);
            this.Controls.Add(this.pbExit);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pbTop);
            this.ForeColor = System.Drawing.SystemColors.Window;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckLogin";
            this.ShowInTaskbar = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "eBoss";
            this.TopMost = true;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CheckLogin_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CheckLogin_MouseMove);
            this.MouseHover += new System.EventHandler(this.CheckLogin_MouseHover);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbExit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBtm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        /// <summary>
        /// Fills fixed connection values only when Func.Release() returns false. The server text
        /// depends on whether Func.BinDir ends with "bin2\". Focus then moves to the password box.
        /// </summary>
        private void lbUser_DoubleClick(object sender, EventArgs e)
        {
            if (!Func.Release())
            {
                if (Func.BinDir.EndsWith(@"bin2\")) txUrl.Text = "yun.vendor.example";
                else txUrl.Text = "hz.vendor.example";
                txCompany.Text = "160101";
                txUser.Text = "000";
                txPass.Focus();
            }
        }

        /// <summary>
        /// Func.UI must be assigned first, because an argument-driven auto-login below calls
        /// btLogin_Click and then the static Login, and Login reaches the form only through
        /// Func.UI.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                Func.UI = this;
                bool byArgs = false;
                if (Tag is string[])
                {
                    string[] ss = (string[])Tag;
                    // Expects the argument layout "-c company -w url -u user" with an optional "-p
                    // pass". At least 7 entries are required, and exactly 8 with "-p" triggers
                    // auto-login. For example, {-c, C1, -w, host, -u, U1, -p, pw} fills all four
                    // fields and logs in. Seven entries only prefill the fields.
                    if (ss.Length > 6 && ss[0] == "-c" && ss[2] == "-w" && ss[4] == "-u")
                    {
                        byArgs = true;
                        txCompany.Text = ss[1];
                        txUrl.Text = ss[3];
                        txUser.Text = ss[5];
                        if (ss.Length == 8 && ss[6] == "-p")
                        {
                            txPass.Text = ss[7];
                            // Runs before the remember and offline checkboxes are loaded from
                            // settings. The checkboxes still hold their designer defaults (offline
                            // unchecked), so the online branch of btLogin_Click is taken.
                            btLogin_Click(btLogin, null);
                        }
                    }
                }
                string cp = FormBase.GetAppSet("CopyRight");
                if (Func.IsNull(cp)) cp = "2";
                if (cp == "2")
                {
                    pbLogo.Image = global::Normetro.Frame.WinUI.Properties.Resources.logo;
                }
                else
                {
                    pbLogo.Image = global::Normetro.Frame.WinUI.Properties.Resources.logo365;
                    SYSWeb = "www.vendor.example";
                    SYSName = "示例云";
                }
                this.Text = SYSName;
                // Command-line values take priority: the stored Url, Company and User are loaded
                // only when no arguments were applied.
                if (!byArgs) txUrl.Text = FormBase.GetAppSet("Url");
                if (!byArgs) txCompany.Text = FormBase.GetAppSet("Company");
                txUser.CharacterCasing = CharacterCasing.Upper;
                // Limits the company box to digits, '.', backspace and tab (see tx_KeyPress).
                txCompany.KeyPress += new KeyPressEventHandler(tx_KeyPress);
                if (!byArgs) txUser.Text = FormBase.GetAppSet("User");
                ckOff.Visible = FormBase.GetAppSet("CanOffPos") == "1";
                ckRem.Checked = FormBase.GetAppSet("Flag").ConvertFlg();
                ckOff.Checked = FormBase.GetAppSet("FlagOff").ConvertFlg();
                if (ckRem.Checked) txPass.Text = FormBase.GetAppSet("Pass");
                DB.SetPostUrl(txUrl.Text);
                IsLogin = true;
                AcceptButton = btLogin;
                CancelButton = btExit;
                lbVer.Text = "版本：" + FormBase.GetAppSet("Version");
                // When LoginTXT is set, the decorative top and bottom strips and the logo are
                // hidden and the panel keeps its plain background. Otherwise panel1_Paint draws a
                // translucent skin-coloured block behind the fields.
                if (FormBase.GetAppSet("LoginTXT").ConvertFlg())
                {
                    pbTop.Visible = lbBtm.Visible = pbBtm.Visible = pbLogo.Visible = false;
                }
                else
                {
                    panel1.Paint += new PaintEventHandler(panel1_Paint);
                }
                string skin = FormBase.GetAppSet("Skin");
                // Skin is read as a decimal ARGB integer. A non-numeric value leaves Const.SKIN as
                // it was.
                if (skin.IsDecimal()) Const.SKIN = Color.FromArgb(skin.ConvertInt());
                // Re-parenting onto pbTop and pbBtm lets these transparent controls show the
                // painted gradient beneath them instead of the form background. lbBtm.Top is then
                // relative to pbBtm.
                pbLogo.Parent = pbMin.Parent = pbExit.Parent = pbTop;
                lbBtm.Parent = pbBtm;
                lbBtm.Top = 15;
                btLogin.BackColor = btExit.BackColor = btSys.BackColor = Color.Transparent;
                lbBtm.Text = COPYRIGHT();
                panel1.Location = Const.LOGINXY;
                // LoginXY is "x,y". Anything other than exactly two parts keeps the previous
                // Const.LOGINXY. For example, "500,200" places the panel at (500, 200).
                String[] xy = FormBase.GetAppSet("LoginXY").ConvertStr().Split(new char[] { ',' });
                if (xy.Length == 2) Const.LOGINXY = new Point(xy[0].ConvertInt(), xy[1].ConvertInt());
                panel1.Location = Const.LOGINXY;

                string bg = FormBase.GetAppSet("LoginBG");
                // The background file name is resolved against Func.BinDir. If it is missing or
                // absent on disk, the built-in image is used.
                if (!bg.IsNull() && Func.ExistsFile(Func.BinDir + bg)) this.BackgroundImage = Image.FromFile(Func.BinDir + bg);
                else this.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.loginbg;
                this.BackgroundImageLayout = ImageLayout.Zoom;
                // The IsBusy check keeps a repeated OnLoad from starting the worker twice, since a
                // second RunWorkerAsync on a busy BackgroundWorker throws.
                if (!backgroundWorker1.IsBusy) backgroundWorker1.RunWorkerAsync();
                // Runs last because it may restart the application.
                CheckNetVer();

            }
            catch (Exception err)
            {
                ShowWarning(err);
            }
        }
        //强制.Net版本4.0
        private void CheckNetVer()
        {
            // Reads the running application's config file. If a supportedRuntime node exists with
            // a version other than "v4.0", it rewrites the version, saves the file, tells the user
            // and restarts. A config without that node is left alone.
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode node = doc.SelectSingleNode("/configuration/startup/supportedRuntime");
            if (node != null && node.Attributes["version"].Value != "v4.0")
            {
                string netVer = "v4.0";
                XmlAttribute attribute = node.Attributes["version"];
                attribute.Value = netVer;
                doc.Save(file);
                ShowMessage("配置.Net版本升级到4.0，将重启程序");
                Application.Restart();
            }
        }

        /// <summary>
        /// Multi-line footer text. The end year comes from today's date, and the site comes from
        /// the current SYSWeb.
        /// </summary>
        public static string COPYRIGHT()
        {
            return "(C)2012-" + DateTime.Today.Year + "年 示例软件科技有限公司 版权所有" + "\r\n网址：" + SYSWeb + "\r\n全国咨询服务热线：400-000-0000";
        }
        /// <summary>
        /// Rejects every key except digits, '.', backspace (8) and tab (9) by marking it handled.
        /// </summary>
        private void tx_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsNumber(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != 8 && e.KeyChar != 9)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It waits 500 ms, then runs the "CheckLoginTest" command. Any
        /// exception becomes a false result rather than a failed worker, so the completed handler
        /// always sees a bool.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                Func.Sleep(500);
                DB.ExecuteNonQuery("CheckLoginTest");
                e.Result = true;
            }
            catch
            {
                e.Result = false;
            }

        }
        /// <summary>
        /// Runs back on the UI thread. It shows success or failure in lbConn.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            bool success = e.Result.Equals(true);
            lbConn.Text = "连接" + (success ? "成功" : "失败");
        }

        /// <summary>
        /// Static so it can run without this form instance. It reaches UI and DB through Func.UI
        /// and expects FormBase.User to already hold the company, user, encrypted password and
        /// source type set by btLogin_Click. It returns true only after all server, time and
        /// licence checks pass and the user settings are applied. A null row from "CheckLogin"
        /// returns false.
        /// </summary>
        public static bool Login()
        {
            DataRow dr = Func.UI.DB.ExecuteDataRow("CheckLogin", FormBase.User.Company, FormBase.User.UserCode, FormBase.User.LoginPswd, Func.IPHostv4, FormBase.User.SourceType);
            if (dr != null)
            {
                string url = dr["Url"].ConvertStr().ToLower();
                // Compares the server-reported Url case-insensitively with the stored one. On a
                // difference, login always fails. If the user accepts, the setting is updated and
                // the application restarts.
                if (url.Length > 0 && FormBase.GetAppSet("Url").ToLower() != url)
                {
                    if (Func.UI.ShowQuestion("服务器地址有变化，是否更新？"))
                    {
                        FormBase.SetAppSet("Url", url);
                        Func.UI.ShowMessage("更新成功，将重新登录。");
                        Application.Restart();
                    }
                    return false;
                }
                //1服务器时间
                DateTime svr = Convert.ToDateTime(dr["svr"]);
                DateTime now = System.DateTime.Now;
                // Allows up to 120 minutes of drift in either direction. For example, a local
                // clock 121 minutes ahead stops the login with the result of ShowWarning.
                if (Math.Abs(now.Subtract(svr).TotalMinutes) > 120) return Func.UI.ShowWarning("本地时间与服务器时间相差超过两小时，请先调整！");
                //2账套
                string reg = dr["regcode"].ConvertStr();
                int curUsers = dr["curUsers"].ConvertInt();
                bool continued = dr["continued"].ConvertFlg();
                //0账套,1最大用户，2日期, 3POS, 4移动, 5机器码
                string[] w = Func.DeserializeLic(reg).Split(',');
                if (FormBase.User.Company != w[0]) return Func.UI.ShowWarning("注册码和公司编号不匹配，请联系软件供应商 400-000-0000");
                if (curUsers > w[1].ConvertInt()) return Func.UI.ShowWarning("用户数超过最大许可 " + w[1] + "，请联系软件供应商 400-000-0000");
                // A past end date always warns, but blocks login only when the server's continued
                // flag is false. A date 0–14 days ahead only warns. For example, 10 days left
                // shows the notice and continues.
                if (System.DateTime.Today > w[2].ConvertDate())
                {
                    Func.UI.ShowWarning("已过系统服务截止日期 " + w[2] + "，请联系软件供应商 400-000-0000");
                    if (!continued) return false;
                }
                else if (w[2].ConvertDate().Subtract(System.DateTime.Today).Days <= 14) Func.UI.ShowWarning("系统服务截止日期 " + w[2] + " 将至，请联系软件供应商 400-000-0000");
                //3扩展系统
                if (dr.Table.Columns.Contains("MAXSYS1"))
                {
                    String code2 = dr["regcode2"].ConvertStr();
                    // With no second registration code, five zeros are assumed, so every
                    // MAXSYS1..MAXSYS5 column must also be 0 for the loop to pass. MAXSYSn is
                    // compared with entry n-1.
                    String[] maxsys1 = (code2.IsNull() ? new String[] { "0", "0", "0", "0", "0" } : Func.DeserializeLic(code2).Split(','));
                    if (maxsys1.Length < 5) return Func.UI.ShowWarning("扩展系统许可未注册，请注册！");
                    String[] name = new string[] { "订货会", "e鲸鱼", "B2B订货", "备用2", "备用3" };
                    for (int i = 1; i <= 5; i++)
                        if (Func.ConvertInt(dr["MAXSYS" + i]) != Func.ConvertInt(maxsys1[i - 1])) return Func.UI.ShowWarning(name[i - 1] + "许可有变动，请重新注册！");
                }
                //4POS
                try
                {
                    // Mismatches here are raised with Func.ThrowExp, so they all end in the catch
                    // below. The catch shows the message and returns false. The machine code check
                    // is skipped only in a non-release build whose POSTURL contains the loopback
                    // address.
                    if (w.Length == 6)
                    {
                        if (Func.ConvertInt(dr["MAXPOSS"]) != Func.ConvertInt(w[3])) Func.ThrowExp("POS许可有变动，请重新注册！");
                        if (Func.ConvertInt(dr["MAXAPPS"]) != Func.ConvertInt(w[4])) Func.ThrowExp("移动端许可有变动，请重新注册！");
                        String mac = Func.UI.DB.PostHttp("MacCodeGet", "CheckLogin", "").scale;
                        if (mac != w[5])
                            //非发布版本机回环时不验证机器码
                            if (Func.Release() || !Func.UI.DB.POSTURL.Contains("127.0.0.1")) Func.ThrowExp("机器码有变动 " + mac + "，请重新注册！");
                    }
                    else
                    {
                        Func.ThrowExp("注册码版本太旧，请重新注册！");
                    }
                }
                catch (Exception err)
                {
                    Func.UI.ShowWarning(err.Message);
                    // In a non-release build, when the row's ID is 1, the form drops TopMost so
                    // the input box can appear above it. The entered key is posted to
                    // "MacCodeReset". An empty reply is reported as failure. Otherwise the
                    // returned count is shown with the result of ShowMessage.
                    if (!Func.Release() && dr["ID"].ConvertInt() == 1)
                    {
                        ((Form)Func.UI).TopMost = false;
                        InputBox inputBox = new InputBox();
                        inputBox.Label = "服务端需要升级，请输入密钥";
                        inputBox.IsPassword = true;
                        if (inputBox.Open())
                        {
                            String ret = Func.UI.DB.PostHttp("MacCodeReset", "CheckLogin", inputBox.Value).scale;
                            if (ret.IsNull()) return Func.UI.ShowWarning("升级失败，请先升级服务端！");
                            return Func.UI.ShowMessage(ret + " 个账套升级完成，请重新登陆！");
                        }
                    }
                    return false;
                }
                // Replaces the partially filled User with one built from the login row. The token
                // is copied to the DB provider so later calls carry it.
                FormBase.User = new Normetro.Frame.Common.User(dr);
                if (!FormBase.GetAppSet("ShowStocks").IsNull()) FormBase.User.ShowStocks = FormBase.GetAppSet("ShowStocks").ConvertInt(15);
                Func.UI.DB.TOKEN = FormBase.User.Token;
                FormBase.User.Url = FormBase.GetAppSet("Url");
                Func.InitTradition(FormBase.User);
                try
                {
                    // The per-user day and month settings are optional. Any failure, including a
                    // missing row or column, is swallowed and leaves the values from the User
                    // constructor.
                    DataRow dr31 = Func.UI.DB.ExecuteDataRowStr("select * from sysuser where id=:1", FormBase.User.ID);
                    FormBase.User.ListDay = dr31["ListDay"].ConvertInt();
                    FormBase.User.RptDay = dr31["RptDay"].ConvertInt();
                    FormBase.User.RptMon = dr31["RptMon"].ConvertInt();
                }
                catch { }
                FormBase.SetAppSet("CopyRight", FormBase.User.CopyRight.ConvertStr());
                FormBase.SetAppSet("CanOffPos", dr["CanOffPos"].ConvertStr());
                //登陆背景
                if (dr.Table.Columns.Contains("LoginXY"))
                {
                    FormBase.SetAppSet("LoginTXT", dr["LoginTXT"].ConvertStr());
                    String xy = dr["LoginXY"].ConvertStr();
                    if (!xy.IsNull())
                    {
                        if (xy != FormBase.GetAppSet("LoginXY")) FormBase.SetAppSet("LoginXY", xy);
                    }
                    else FormBase.SetAppSet("LoginXY", "");
                    String path = dr["loginbg_path"].ConvertStr();
                    if (!path.IsNull())
                    {
                        String p = System.IO.Path.GetFileName(path);
                        // Only the file-name part of the server path is used for the local copy,
                        // and ".." is rejected. The file is downloaded only when the name differs
                        // from the stored LoginBG, so an unchanged background is not fetched
                        // again.
                        if (!p.IsNull() && p != ".." && p != FormBase.GetAppSet("LoginBG"))
                        {
                            System.Net.WebClient wc = new System.Net.WebClient();
                            wc.DownloadFile(Func.UI.DB.POSTURLServer + path, Func.BinDir + p);
                            FormBase.SetAppSet("LoginBG", p);
                        }
                    }
                    else FormBase.SetAppSet("LoginBG", "");
                }
                //单据声音
                if (dr.Table.Columns.Contains("Ding1_path"))
                {
                    String Ding1_path = dr["Ding1_path"].ConvertStr();
                    if (!Ding1_path.IsNull())
                    {
                        // A fixed marker value clears the sound. Otherwise the sound is loaded
                        // only if the URL under "/Server" exists, so a missing file leaves the
                        // previous sound in place.
                        if (Ding1_path.Equals("禁音")) Func.Ding1 = null;
                        else if (Func.IsExistUrl(Func.UI.DB.POSTURL + "/Server" + Ding1_path)) Func.Ding1 = Func.GetStreamUrl(Func.UI.DB.POSTURL + "/Server" + Ding1_path);
                    }
                    String Ding2_path = dr["Ding2_path"].ConvertStr();
                    if (!Ding2_path.IsNull())
                    {
                        if (Ding2_path.Equals("禁音")) Func.Ding2 = null;
                        else if (Func.IsExistUrl(Func.UI.DB.POSTURL + "/Server" + Ding2_path)) Func.Ding2 = Func.GetStreamUrl(Func.UI.DB.POSTURL + "/Server" + Ding2_path);
                    }
                }
                //触屏
                if (Func.UI.FM.GetSysFlg(2002))
                {
                    Func.IsPad = true;
                    Application.VisualStyleState = System.Windows.Forms.VisualStyles.VisualStyleState.NoneEnabled;
                }
                return true;
            }
            return false;
        }
        private void btLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // Normalises the server text through ToDBC, strips spaces and turns ';' into ':'.
                // The cleaned value is written back to the box.
                txUrl.Text = txUrl.Text.ToDBC().Replace(" ", "").Replace(";", ":");
                // An 11-digit server entry is resolved through a fixed lookup service into a
                // server address and company code. The handler then returns without logging in, so
                // a second click is needed.
                if (txUrl.Text.IsMatch(@"^[0-9]{11}$"))
                {
                    HttpProvider hp = new HttpProvider();
                    hp.POSTURL = "http://yun.vendor.example/eboss_yun";
                    DataRow drHP = hp.ExecuteDataRow("CheckLogMobil", txUrl.Text);
                    txUrl.Text = drHP["URL"].ToString();
                    txCompany.Text = drHP["COMPANYCODE"].ToString();
                    return;
                }
                else if (txUrl.Text == "" || txCompany.Text == "")
                {
                    // Switches to the server/company view so the empty field is visible before
                    // focusing it. The empty-user case switches back to the account view.
                    IsLogin = false;
                    if (txUrl.Text == "") txUrl.Focus();
                    else if (txCompany.Text == "") txCompany.Focus();
                    ShowWarning("请先填写服务器和公司！");
                    return;
                }
                else if (txUser.Text == "")
                {
                    IsLogin = true;
                    txUser.Focus();
                    ShowWarning("请先填写用户！");
                    return;
                }
                DB.SetPostUrl(txUrl.Text);
                FormBase.User = new Normetro.Frame.Common.User();
                FormBase.User.Company = txCompany.Text;
                FormBase.User.UserCode = txUser.Text;
                FormBase.User.LoginPswd = txPass.Text.Encrypt();
                // Typing the value of Const.MD52 as the password sets SourceType "SUP". This
                // exempts the offline password comparison below and is sent to the server in
                // Login.
                if (txPass.Text == Const.MD52) FormBase.User.SourceType = "SUP";
                // The offline path never contacts the server. It requires a registered Store
                // setting, the same user code as stored, and a matching stored encrypted password
                // unless the source type is SUP. Success is signalled with DialogResult.Yes rather
                // than OK.
                if (ckOff.Enabled && ckOff.Checked)
                {
                    if (String.IsNullOrEmpty(FormBase.GetAppSet("Store"))) Func.ThrowExp("没有注册店铺！");
                    else if (FormBase.GetAppSet("User") != FormBase.User.UserCode) Func.ThrowExp("请使用 " + FormBase.GetAppSet("User") + " 账号登陆！");
                    else if (FormBase.User.SourceType != "SUP" && FormBase.GetAppSet("Pass") != FormBase.User.LoginPswd) Func.ThrowExp("密码不匹配！");
                    FormBase.User.OffPos = true;
                    FormBase.SetAppSet("Flag", ckRem.Checked ? "1" : "0");
                    FormBase.SetAppSet("FlagOff", "1");
                    this.DialogResult = System.Windows.Forms.DialogResult.Yes;
                }
                else
                {
                    // Settings are saved before Login runs, so the server, company and user are
                    // remembered even when the login fails.
                    FormBase.SetAppSet("Url", txUrl.Text);
                    FormBase.SetAppSet("Company", txCompany.Text);
                    FormBase.SetAppSet("User", txUser.Text);
                    // A typed password shorter than 32 characters is stored in its encrypted form.
                    // Longer text is stored as typed.
                    if (txPass.Text.Length < 32) FormBase.SetAppSet("Pass", FormBase.User.LoginPswd);
                    else FormBase.SetAppSet("Pass", txPass.Text);
                    FormBase.SetAppSet("Flag", ckRem.Checked ? "1" : "0");
                    FormBase.SetAppSet("FlagOff", "0");
                    if (Login()) this.DialogResult = System.Windows.Forms.DialogResult.OK;
                }
            }
            catch (Exception err)
            {
                ShowWarning(err);
            }
        }
        private void btExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void btSys_Click(object sender, EventArgs e)
        {
            // Toggles between the account/password view and the server/company view.
            IsLogin = !IsLogin;
        }
        /// <summary>
        /// The visibility of txUser is the state itself. Setting it shows one pair of boxes, hides
        /// the other pair in the same positions, and relabels the two labels to match.
        /// </summary>
        private bool IsLogin
        {
            get
            {
                return txUser.Visible;
            }
            set
            {
                txUser.Visible = txPass.Visible = value;
                txUrl.Visible = txCompany.Visible = !value;
                if (value)
                {
                    lbUser.Text = "账号：";
                    lbPass.Text = "密码：";
                }
                else
                {
                    lbUser.Text = "服务器：";
                    lbPass.Text = "公司ID：";
                }
            }
        }


        private void pbExit_MouseHover(object sender, EventArgs e)
        {
            pbExit.Image = global::Normetro.Frame.WinUI.Properties.Resources.exit2;
        }

        private void pbExit_MouseLeave(object sender, EventArgs e)
        {
            pbExit.Image = global::Normetro.Frame.WinUI.Properties.Resources.exit1;
        }

        private void pbMin_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void pbMin_MouseHover(object sender, EventArgs e)
        {
            pbMin.Image = global::Normetro.Frame.WinUI.Properties.Resources.min2;
        }

        private void pbMin_MouseLeave(object sender, EventArgs e)
        {
            pbMin.Image = global::Normetro.Frame.WinUI.Properties.Resources.min1;
        }

        private Point mouse_offset;
        private void CheckLogin_MouseDown(object sender, MouseEventArgs e)
        {
            // Stores the negated press position. MouseMove adds it to the screen cursor so the
            // grab point stays under the pointer. For example, pressing at (10,5) with the cursor
            // at (300,200) moves the form to (290,195). This relies on pbTop sitting at the form's
            // origin and on the form having no border.
            mouse_offset = new Point(-e.X, -e.Y);
        }

        /// <summary>
        /// Moves only while the left button is held, so plain hovering never shifts the window.
        /// </summary>
        private void CheckLogin_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point mousePos = Control.MousePosition;
                mousePos.Offset(mouse_offset.X, mouse_offset.Y);
                Location = mousePos;
            }
        }

        /// <summary>
        /// Restores the normal exit and minimise images whenever the pointer rests on the form or
        /// the top strip. This covers cases where MouseLeave did not fire on the icons.
        /// </summary>
        private void CheckLogin_MouseHover(object sender, EventArgs e)
        {
            pbExit.Image = global::Normetro.Frame.WinUI.Properties.Resources.exit1;
            pbMin.Image = global::Normetro.Frame.WinUI.Properties.Resources.min1;
        }

        /// <summary>
        /// Draws one-pixel rows upward from y=60, fading the skin colour. There are 31 rows with
        /// alpha 240 down to 150 in steps of 3, then 29 rows with alpha 145 down to 5 in steps of
        /// 5. The strip is most opaque at the bottom and nearly clear at the top.
        /// </summary>
        private void pbBtm_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int l = 60;
            for (int i = 240; i >= 150; i -= 3)
            {
                SolidBrush sd = new SolidBrush(Color.FromArgb(i, Const.SKIN));
                g.FillRectangle(sd, 0, l, pbBtm.Width, 1);
                l--;
            }
            for (int i = 145; i >= 5; i -= 5)
            {
                SolidBrush sd = new SolidBrush(Color.FromArgb(i, Const.SKIN));
                g.FillRectangle(sd, 0, l, pbBtm.Width, 1);
                l--;
            }
        }

        /// <summary>
        /// Draws 2-pixel bands downward from y=0 with the same alpha steps as pbBtm_Paint. There
        /// are 31 bands (62 px) and then 29 bands (58 px), filling exactly the 120 px height of
        /// pbTop, opaque at the top.
        /// </summary>
        private void pbTop_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int l = 0;
            for (int i = 240; i >= 150; i -= 3)
            {
                SolidBrush sd = new SolidBrush(Color.FromArgb(i, Const.SKIN));
                g.FillRectangle(sd, 0, l, pbTop.Width, 2);
                l += 2;
            }
            for (int i = 145; i >= 5; i -= 5)
            {
                SolidBrush sd = new SolidBrush(Color.FromArgb(i, Const.SKIN));
                g.FillRectangle(sd, 0, l, pbTop.Width, 2);
                l += 2;
            }
        }

        private void lbBtm_Click(object sender, EventArgs e)
        {
            ProcessStart(SYSWeb);
        }

        /// <summary>
        /// Alpha 150 covers the first 220 px of the panel and alpha 200 the rest. This is hooked
        /// only when LoginTXT is off.
        /// </summary>
        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.FillRectangle(new SolidBrush(Color.FromArgb(150, Const.SKIN)), 0, 0, panel1.Width, 220);
            g.FillRectangle(new SolidBrush(Color.FromArgb(200, Const.SKIN)), 0, 220, panel1.Width, 50);
        }
    }
}
