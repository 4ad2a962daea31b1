/*
 * Edits one company's administrator settings in the syscompany table: the API key, a POS receipt
 * logo, the scan success and failure sounds, the PC and app login backgrounds with a draggable
 * login box, and a list of server procedures that recompute data. OnLoad blocks non-admins, fills
 * the recompute list and reads the current settings. The login sections are shown only when the
 * loginset flag is on, and the app section also needs User.MaxApps above zero. Picked images and
 * sounds are uploaded through a TransBox child form, and its FormClosed handler writes the server
 * path back to the database. The localFile and serverFile fields carry the choice from the click
 * handler to that closed handler. The PC login preview is drawn at half scale, so coordinates are
 * halved when loaded and doubled when saved.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Normetro.Frame.Common;
using System.Data;

namespace Normetro.Frame.WinUI
{
    public class UserAdmin : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private Panel panel1;
        private Button btClose;
        private Panel panel2;
        private GroupBox groupBox4;
        private Button btResetData;
        private ComboBox cmbType;
        private GroupBox groupBox1;
        private Label label1;
        private Button btReset;
        private Label txKey;
        private GroupBox gpLogin;
        private Label label4;
        private Label label3;
        private Button btResetBg;
        private Button btLogin;
        private PictureBox pbLogin;
        private PictureBox pbLoginBG;
        private GroupBox groupBox2;
        private Label label2;
        private Button btPosLogo;
        private Button btDing1;
        private Button btDing2;
        private CheckBox ckDing1;
        private CheckBox ckDing2;
        private PictureBox pbPosLogo;
        private Button btCopy;
        private GroupBox gpLoginApp;
        private Button btResetBgPad;
        private Button btLoginPad;
        private PictureBox pbLoginBGPad;
        private Button btResetBgTel;
        private Button btLoginTel;
        private PictureBox pbLoginTel;
        private PictureBox pbLoginBGTel;
        private Label label6;
        private Label label5;
        private Label lbLoc;
        private PictureBox pbLoginPad;
        private GroupBox gbMain;
        /// <summary>
        /// Mouse position inside pbLogin at the moment of the press, used as the grab offset while
        /// dragging.
        /// </summary>
        private int xPos, yPos;
        /// <summary>
        /// Set from mouse down until mouse up on pbLogin; MouseMove moves the box only while this
        /// is true.
        /// </summary>
        private bool MoveFlag = false;
        /// <summary>
        /// Keys are procedure names sent to the server and values are the labels shown in cmbType.
        /// btResetData_Click turns the combo index into ls.Keys[i], so the combo must be filled
        /// from ls.Values in the same order the keys were added.
        /// </summary>
        private FixedList ls = new FixedList();

        public UserAdmin()
        {
            // Only builds the controls; the data is loaded later in OnLoad.
            InitializeComponent();
        }

        #region --代码生成的内容--
        /// <summary> 
        /// 设计器代码
        /// </summary>
        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btResetData = new System.Windows.Forms.Button();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btCopy = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btReset = new System.Windows.Forms.Button();
            this.txKey = new System.Windows.Forms.Label();
            this.gpLoginApp = new System.Windows.Forms.GroupBox();
            this.pbLoginPad = new System.Windows.Forms.PictureBox();
            this.btResetBgTel = new System.Windows.Forms.Button();
            this.btLoginTel = new System.Windows.Forms.Button();
            this.pbLoginTel = new System.Windows.Forms.PictureBox();
            this.pbLoginBGTel = new System.Windows.Forms.PictureBox();
            this.btResetBgPad = new System.Windows.Forms.Button();
            this.btLoginPad = new System.Windows.Forms.Button();
            this.pbLoginBGPad = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.gpLogin = new System.Windows.Forms.GroupBox();
            this.lbLoc = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btResetBg = new System.Windows.Forms.Button();
            this.btLogin = new System.Windows.Forms.Button();
            this.pbLogin = new System.Windows.Forms.PictureBox();
            this.pbLoginBG = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btPosLogo = new System.Windows.Forms.Button();
            this.btDing1 = new System.Windows.Forms.Button();
            this.btDing2 = new System.Windows.Forms.Button();
            this.ckDing1 = new System.Windows.Forms.CheckBox();
            this.ckDing2 = new System.Windows.Forms.CheckBox();
            this.pbPosLogo = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btClose = new System.Windows.Forms.Button();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.gpLoginApp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginPad)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginTel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBGTel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBGPad)).BeginInit();
            this.gpLogin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBG)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosLogo)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.panel2);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(977, 819);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "管理员设置";
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Controls.Add(this.groupBox4);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.gpLoginApp);
            this.panel2.Controls.Add(this.gpLogin);
            this.panel2.Controls.Add(this.groupBox2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(8, 66);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(961, 745);
            this.panel2.TabIndex = 25;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btResetData);
            this.groupBox4.Controls.Add(this.cmbType);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox4.Location = new System.Drawing.Point(0, 885);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(944, 94);
            this.groupBox4.TabIndex = 36;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "数据重算";
            // 
            // btResetData
            // 
            this.btResetData.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btResetData.Location = new System.Drawing.Point(345, 39);
            this.btResetData.Name = "btResetData";
            this.btResetData.Size = new System.Drawing.Size(73, 31);
            this.btResetData.TabIndex = 23;
            this.btResetData.Text = "开始重算";
            this.btResetData.UseVisualStyleBackColor = true;
            this.btResetData.Click += new System.EventHandler(this.btResetData_Click);
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new System.Drawing.Point(84, 43);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(231, 27);
            this.cmbType.TabIndex = 22;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btCopy);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.btReset);
            this.groupBox1.Controls.Add(this.txKey);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 794);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(944, 91);
            this.groupBox1.TabIndex = 35;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "系统密钥";
            // 
            // btCopy
            // 
            this.btCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCopy.Location = new System.Drawing.Point(426, 42);
            this.btCopy.Name = "btCopy";
            this.btCopy.Size = new System.Drawing.Size(73, 31);
            this.btCopy.TabIndex = 23;
            this.btCopy.Text = "复制密钥";
            this.btCopy.UseVisualStyleBackColor = true;
            this.btCopy.Click += new System.EventHandler(this.btCopy_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(8, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "密钥：";
            // 
            // btReset
            // 
            this.btReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btReset.Location = new System.Drawing.Point(515, 42);
            this.btReset.Name = "btReset";
            this.btReset.Size = new System.Drawing.Size(73, 31);
            this.btReset.TabIndex = 22;
            this.btReset.Text = "重置密钥";
            this.btReset.UseVisualStyleBackColor = true;
            this.btReset.Click += new System.EventHandler(this.btReset_Click);
            // 
            // txKey
            // 
            this.txKey.AutoSize = true;
            this.txKey.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txKey.Location = new System.Drawing.Point(80, 46);
            this.txKey.Name = "txKey";
            this.txKey.Size = new System.Drawing.Size(329, 19);
            this.txKey.TabIndex = 0;
            this.txKey.Text = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            // 
            // gpLoginApp
            // 
            this.gpLoginApp.Controls.Add(this.pbLoginPad);
            this.gpLoginApp.Controls.Add(this.btResetBgTel);
            this.gpLoginApp.Controls.Add(this.btLoginTel);
            this.gpLoginApp.Controls.Add(this.pbLoginTel);
            this.gpLoginApp.Controls.Add(this.pbLoginBGTel);
            this.gpLoginApp.Controls.Add(this.btResetBgPad);
            this.gpLoginApp.Controls.Add(this.btLoginPad);
            this.gpLoginApp.Controls.Add(this.pbLoginBGPad);
            this.gpLoginApp.Controls.Add(this.label6);
            this.gpLoginApp.Controls.Add(this.label5);
            this.gpLoginApp.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpLoginApp.Location = new System.Drawing.Point(0, 459);
            this.gpLoginApp.Name = "gpLoginApp";
            this.gpLoginApp.Size = new System.Drawing.Size(944, 335);
            this.gpLoginApp.TabIndex = 37;
            this.gpLoginApp.TabStop = false;
            this.gpLoginApp.Text = "APP登录界面";
            this.gpLoginApp.Visible = false;
            // 
            // pbLoginPad
            // 
            this.pbLoginPad.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoginPad.Location = new System.Drawing.Point(541, 110);
            this.pbLoginPad.Name = "pbLoginPad";
            this.pbLoginPad.Size = new System.Drawing.Size(133, 133);
            this.pbLoginPad.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLoginPad.TabIndex = 41;
            this.pbLoginPad.TabStop = false;
            // 
            // btResetBgTel
            // 
            this.btResetBgTel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btResetBgTel.Location = new System.Drawing.Point(215, 147);
            this.btResetBgTel.Name = "btResetBgTel";
            this.btResetBgTel.Size = new System.Drawing.Size(73, 31);
            this.btResetBgTel.TabIndex = 30;
            this.btResetBgTel.Text = "恢复默认";
            this.btResetBgTel.UseVisualStyleBackColor = true;
            this.btResetBgTel.Click += new System.EventHandler(this.btResetBgTel_Click);
            // 
            // btLoginTel
            // 
            this.btLoginTel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btLoginTel.Location = new System.Drawing.Point(215, 110);
            this.btLoginTel.Name = "btLoginTel";
            this.btLoginTel.Size = new System.Drawing.Size(73, 31);
            this.btLoginTel.TabIndex = 29;
            this.btLoginTel.Text = "选择图片";
            this.btLoginTel.UseVisualStyleBackColor = true;
            this.btLoginTel.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // pbLoginTel
            // 
            this.pbLoginTel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoginTel.Location = new System.Drawing.Point(39, 125);
            this.pbLoginTel.Name = "pbLoginTel";
            this.pbLoginTel.Size = new System.Drawing.Size(133, 133);
            this.pbLoginTel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLoginTel.TabIndex = 28;
            this.pbLoginTel.TabStop = false;
            // 
            // pbLoginBGTel
            // 
            this.pbLoginBGTel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoginBGTel.Location = new System.Drawing.Point(9, 22);
            this.pbLoginBGTel.Name = "pbLoginBGTel";
            this.pbLoginBGTel.Size = new System.Drawing.Size(200, 300);
            this.pbLoginBGTel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbLoginBGTel.TabIndex = 27;
            this.pbLoginBGTel.TabStop = false;
            // 
            // btResetBgPad
            // 
            this.btResetBgPad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btResetBgPad.Location = new System.Drawing.Point(702, 158);
            this.btResetBgPad.Name = "btResetBgPad";
            this.btResetBgPad.Size = new System.Drawing.Size(73, 31);
            this.btResetBgPad.TabIndex = 25;
            this.btResetBgPad.Text = "恢复默认";
            this.btResetBgPad.UseVisualStyleBackColor = true;
            this.btResetBgPad.Click += new System.EventHandler(this.btResetBgPad_Click);
            // 
            // btLoginPad
            // 
            this.btLoginPad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btLoginPad.Location = new System.Drawing.Point(702, 110);
            this.btLoginPad.Name = "btLoginPad";
            this.btLoginPad.Size = new System.Drawing.Size(73, 31);
            this.btLoginPad.TabIndex = 25;
            this.btLoginPad.Text = "选择图片";
            this.btLoginPad.UseVisualStyleBackColor = true;
            this.btLoginPad.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // pbLoginBGPad
            // 
            this.pbLoginBGPad.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoginBGPad.Location = new System.Drawing.Point(296, 22);
            this.pbLoginBGPad.Name = "pbLoginBGPad";
            this.pbLoginBGPad.Size = new System.Drawing.Size(400, 300);
            this.pbLoginBGPad.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbLoginBGPad.TabIndex = 40;
            this.pbLoginBGPad.TabStop = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(702, 69);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(91, 28);
            this.label6.TabIndex = 26;
            this.label6.Text = "小于 1M 图片\r\n (800*500)";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(208, 69);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(91, 28);
            this.label5.TabIndex = 26;
            this.label5.Text = "小于 1M 图片\r\n (640*960)";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gpLogin
            // 
            this.gpLogin.Controls.Add(this.lbLoc);
            this.gpLogin.Controls.Add(this.label4);
            this.gpLogin.Controls.Add(this.label3);
            this.gpLogin.Controls.Add(this.btResetBg);
            this.gpLogin.Controls.Add(this.btLogin);
            this.gpLogin.Controls.Add(this.pbLogin);
            this.gpLogin.Controls.Add(this.pbLoginBG);
            this.gpLogin.Dock = System.Windows.Forms.DockStyle.Top;
            this.gpLogin.Location = new System.Drawing.Point(0, 119);
            this.gpLogin.Name = "gpLogin";
            this.gpLogin.Size = new System.Drawing.Size(944, 340);
            this.gpLogin.TabIndex = 34;
            this.gpLogin.TabStop = false;
            this.gpLogin.Text = "PC登录界面";
            this.gpLogin.Visible = false;
            // 
            // lbLoc
            // 
            this.lbLoc.AutoSize = true;
            this.lbLoc.Location = new System.Drawing.Point(436, 285);
            this.lbLoc.Name = "lbLoc";
            this.lbLoc.Size = new System.Drawing.Size(63, 28);
            this.lbLoc.TabIndex = 28;
            this.lbLoc.Text = "自定坐标\r\n500*200";
            this.lbLoc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(426, 199);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(84, 70);
            this.label4.TabIndex = 27;
            this.label4.Text = "登录框\r\n宽高265*265\r\n\r\n默认坐标\r\n500*200";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(426, 63);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(91, 28);
            this.label3.TabIndex = 26;
            this.label3.Text = "小于 1M 图片\r\n(800*600) ";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btResetBg
            // 
            this.btResetBg.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btResetBg.Location = new System.Drawing.Point(429, 145);
            this.btResetBg.Name = "btResetBg";
            this.btResetBg.Size = new System.Drawing.Size(73, 31);
            this.btResetBg.TabIndex = 25;
            this.btResetBg.Text = "恢复默认";
            this.btResetBg.UseVisualStyleBackColor = true;
            this.btResetBg.Click += new System.EventHandler(this.btResetBg_Click);
            // 
            // btLogin
            // 
            this.btLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btLogin.Location = new System.Drawing.Point(429, 108);
            this.btLogin.Name = "btLogin";
            this.btLogin.Size = new System.Drawing.Size(73, 31);
            this.btLogin.TabIndex = 25;
            this.btLogin.Text = "选择图片";
            this.btLogin.UseVisualStyleBackColor = true;
            this.btLogin.Click += new System.EventHandler(this.btLogin_Click);
            // 
            // pbLogin
            // 
            this.pbLogin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLogin.Location = new System.Drawing.Point(236, 108);
            this.pbLogin.Name = "pbLogin";
            this.pbLogin.Size = new System.Drawing.Size(133, 133);
            this.pbLogin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogin.TabIndex = 2;
            this.pbLogin.TabStop = false;
            this.pbLogin.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbLogin_MouseDown);
            this.pbLogin.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbLogin_MouseMove);
            this.pbLogin.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbLogin_MouseUp);
            // 
            // pbLoginBG
            // 
            this.pbLoginBG.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbLoginBG.Location = new System.Drawing.Point(18, 22);
            this.pbLoginBG.Name = "pbLoginBG";
            this.pbLoginBG.Size = new System.Drawing.Size(400, 300);
            this.pbLoginBG.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLoginBG.TabIndex = 1;
            this.pbLoginBG.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btDing1);
            this.groupBox2.Controls.Add(this.btDing2);
            this.groupBox2.Controls.Add(this.ckDing1);
            this.groupBox2.Controls.Add(this.ckDing2);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.btPosLogo);
            this.groupBox2.Controls.Add(this.pbPosLogo);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(944, 119);
            this.groupBox2.TabIndex = 30;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "POS小票图片";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(222, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(182, 14);
            this.label2.TabIndex = 24;
            this.label2.Text = "选择小于 100K 的 jpg 图片";
            // 
            // btPosLogo
            // 
            this.btPosLogo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPosLogo.Location = new System.Drawing.Point(222, 60);
            this.btPosLogo.Name = "btPosLogo";
            this.btPosLogo.Size = new System.Drawing.Size(73, 31);
            this.btPosLogo.TabIndex = 23;
            this.btPosLogo.Text = "选择图片";
            this.btPosLogo.UseVisualStyleBackColor = true;
            this.btPosLogo.Click += new System.EventHandler(this.btPosLogo_Click);
            // 
            // btDing1
            // 
            this.btDing1.AutoSize = true;
            this.btDing1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDing1.Location = new System.Drawing.Point(422, 40);
            this.btDing1.Name = "btDing1";
            this.btDing1.Size = new System.Drawing.Size(110, 31);
            this.btDing1.TabIndex = 43;
            this.btDing1.Text = "扫码成功音效";
            this.btDing1.UseVisualStyleBackColor = true;
            this.btDing1.Click += new System.EventHandler(this.btDing_Click);
            this.btDing1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btDing1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btDing2
            // 
            this.btDing2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDing2.Location = new System.Drawing.Point(552, 40);
            this.btDing2.Name = "btDing2";
            this.btDing2.Size = new System.Drawing.Size(110, 31);
            this.btDing2.TabIndex = 44;
            this.btDing2.Text = "扫码失败音效";
            this.btDing2.UseVisualStyleBackColor = true;
            this.btDing2.Click += new System.EventHandler(this.btDing_Click);
            this.btDing2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btDing2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ckDing1
            // 
            this.ckDing1.Text = "扫码成功禁音";
            this.ckDing1.Name = "ckDing1";
            this.ckDing1.Location = new System.Drawing.Point(432, 77);
            // 
            // ckDing2
            // 
            this.ckDing2.Text = "扫码失败禁音";
            this.ckDing2.Name = "ckDing2";
            this.ckDing2.Location = new System.Drawing.Point(562, 77);
            this.btDing2.AutoSize = true;
            // 
            // pbPosLogo
            // 
            this.pbPosLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbPosLogo.Location = new System.Drawing.Point(68, 32);
            this.pbPosLogo.Name = "pbPosLogo";
            this.pbPosLogo.Size = new System.Drawing.Size(120, 64);
            this.pbPosLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbPosLogo.TabIndex = 0;
            this.pbPosLogo.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(961, 47);
            this.panel1.TabIndex = 35;
            // 
            // btClose
            // 
            this.btClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btClose.Location = new System.Drawing.Point(14, 9);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(73, 31);
            this.btClose.TabIndex = 24;
            this.btClose.Text = "关闭";
            this.btClose.UseVisualStyleBackColor = true;
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(961, 792);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(971, 813);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // UserAdmin
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(983, 825);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "UserAdmin";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "管理员设置";
            this.gbMain.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gpLoginApp.ResumeLayout(false);
            this.gpLoginApp.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginPad)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginTel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBGTel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBGPad)).EndInit();
            this.gpLogin.ResumeLayout(false);
            this.gpLogin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoginBG)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosLogo)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        public override void OnLoad()
        {
            // Non-admins get a warning and the form closes before any query runs.
            if (!User.IsAdmin)
            {
                ShowWarning("需要管理员角色权限"); Close();
                return;
            }
            this.Icon = GetIcon("changepswd.ico");
            txKey.Text = User.AppKey;
            // Each entry pairs a server procedure with the label offered for it in the recompute
            // list.
            ls.Add("accstock_qtyOut", "重算在单");
            ls.Add("accstock_qtyin", "重算在途");
            ls.Add("accstock_reset", "重算库存");
            ls.Add("RPTBISHOP_init", "重算BI");
            ls.Add("imp_accbuyersum", "重算经销商余额");
            ls.Add("imp_accprovidesum", "重算供应商余额");
            foreach (string item in ls.Values)
                cmbType.Items.Add(item);
            LoadPosLogo();
            // One row per company (CID). A ding path is null for the default sound, holds the mute
            // marker when muted, and holds an upload path otherwise.
            DataRow dr = DB.ExecuteDataRowStr("select loginset,ding1_path,ding2_path from syscompany where id=:1", CID);
            if (!Func.IsNull(dr["ding1_path"]))
            {
                // A speaker image on a button marks a custom sound; btDing_Click reads Image ==
                // null to choose between uploading and resetting.
                if ("禁音".Equals(dr["ding1_path"])) ckDing1.Checked = true;
                else btDing1.Image = GetImage("speaker.png");
                
            }
            if (!Func.IsNull(dr["ding2_path"]))
            {
                if ("禁音".Equals(dr["ding2_path"])) ckDing2.Checked = true;
                else btDing2.Image = GetImage("speaker.png");
            }
            if (Func.ConvertFlg(dr["loginset"]))
            {
                //如果APP也启用登录界面设置
                if (User.MaxApps > 0)
                {
                    gpLoginApp.Visible = true;
                    // Reparenting puts the login image on top of the background, so its
                    // transparent back color shows the background through it.
                    pbLoginTel.Parent = pbLoginBGTel;
                    pbLoginTel.Image = Properties.Resources.loginx;
                    pbLoginTel.BackColor = System.Drawing.Color.Transparent;
                    LoadLoginSetTel();
                    pbLoginPad.Image = Properties.Resources.loginx;
                    pbLoginPad.BackColor = System.Drawing.Color.Transparent;
                    LoadLoginSetPad();
                }
                gpLogin.Visible = true;
                // Alpha 150 makes the login box preview semi-transparent over the background.
                pbLogin.BackColor=System.Drawing.Color.FromArgb(150, Const.SKIN);
                // After this, pbLogin.Location is relative to pbLoginBG, which LoadLoginSet and
                // pbLogin_MouseUp rely on.
                pbLogin.Parent = pbLoginBG;
                LoadLoginSet();
            }
            // The handlers are attached only after Checked has been set from the database, so
            // loading does not write the same values back.
            ckDing1.CheckedChanged += new EventHandler(ckDing_CheckedChanged);
            ckDing2.CheckedChanged += new EventHandler(ckDing_CheckedChanged);
        }

        private void LoadLoginSet()
        {
            // Reads the PC background, the text flag and the login box position, and applies them
            // to the preview.
            DataRow dr = DB.ExecuteDataRowStr("select loginbg_path, logintxt, loginxy from syscompany where id=:1", CID);
            // The default of 250,100 is half of the 500,200 default screen position.
            Point point = new Point(250, 100);
            string[] xy = Func.ConvertStr(dr["loginxy"]).Split(',');
            // A stored "600,240" gives a preview point of (300,120). Any value that does not split
            // into exactly two parts keeps the default.
            if (xy.Length == 2) point = new Point(Func.ConvertInt(xy[0]) / 2, Func.ConvertInt(xy[1]) / 2);
            pbLogin.Location = point;
            // Shows the raw stored string, which is empty after a reset.
            lbLoc.Text = "自定坐标\r\n" + Func.ConvertStr(dr["loginxy"]);
            if (!Func.IsNull(dr["loginbg_path"]))
            {
                string fname = dr["loginbg_path"].ToString();
                // Keeps only the file name after the last backslash. A copy in BinDir is used when
                // present; otherwise the image is downloaded asynchronously from the server.
                string name = fname.Substring(fname.LastIndexOf("\\") + 1);
                if (Func.ExistsFile(Func.BinDir + name))
                    pbLoginBG.ImageLocation = Func.BinDir + name;
                else
                    pbLoginBG.LoadAsync(DB.POSTURLServer + fname);
            }
            else pbLoginBG.Image = Properties.Resources.loginbg;
            if (!Func.ConvertFlg(dr["logintxt"])) ShowTopBtm(pbLoginBG, dr, "");
            else pbLogin.BackColor = System.Drawing.Color.FromArgb(0, Const.SKIN);
        }

        private void LoadLoginSetTel()
        {
            // Unlike the PC version, the phone background is always loaded from the server path,
            // with no local copy.
            DataRow dr = DB.ExecuteDataRowStr("select loginbgTel_path, logintxtTel from syscompany where id=:1", CID);
            if (!Func.IsNull(dr["loginbgTel_path"]))
                pbLoginBGTel.LoadAsync(DB.POSTURLServer + dr["loginbgTel_path"]);
            else pbLoginBGTel.Image = Properties.Resources.loginpage;
            if (!Func.ConvertFlg(dr["logintxtTel"])) ShowTopBtm(pbLoginBGTel, dr, "Tel");
        }
        private void LoadLoginSetPad()
        {
            // Same as the phone version, but uses the Pad columns and the HD default page.
            DataRow dr = DB.ExecuteDataRowStr("select loginbgPad_path, logintxtPad from syscompany where id=:1", CID);
            if (!Func.IsNull(dr["loginbgPad_path"]))
                pbLoginBGPad.LoadAsync(DB.POSTURLServer + dr["loginbgPad_path"]);
            else pbLoginBGPad.Image = Properties.Resources.loginpage_hd;
            if (!Func.ConvertFlg(dr["logintxtPad"])) ShowTopBtm(pbLoginBGPad, dr, "Pad");
        }

        private void ShowTopBtm(PictureBox bg, DataRow dr, string type)
        {
            PictureBox pb0 = new PictureBox();
            pb0.Top = 0;
            // For a 400-wide background, pb0 sits at left 100 and is 200 wide and 50 high.
            pb0.Left = bg.Width / 4;
            pb0.Width = bg.Width/ 2;
            pb0.Height = bg.Width / 8;
            pb0.SizeMode = PictureBoxSizeMode.Zoom;
            pb0.BackColor = System.Drawing.Color.Transparent;
            pb0.Image = User.CopyRight == 2 ? Properties.Resources.logox : Properties.Resources.logox365;
            pb0.Parent = bg;
            bg.Controls.Add(pb0);
            Label lbTxt = new Label();
            lbTxt.Top = bg.Height - 45;
            lbTxt.Left = 0;
            lbTxt.Width = bg.Width;
            lbTxt.Height = 45;
            lbTxt.ForeColor = Const.WHITE;
            lbTxt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lbTxt.Text = CheckLogin.COPYRIGHT();
            lbTxt.BackColor = System.Drawing.Color.FromArgb(0, Const.SKIN);
            bg.Controls.Add(lbTxt);
            // In the PC layout the logo is moved into a 50-pixel semi-transparent strip across the
            // top, and the label also gets the semi-transparent skin color.
            if (type == "")
            {
                pb0.Image = User.CopyRight == 2 ? Properties.Resources.logo : Properties.Resources.logo365;
                PictureBox pb = new PictureBox();
                pb.Top = 0;
                pb.Left = 0;
                pb.Width = bg.Width;
                pb.Height = 50;
                pb.BackColor = System.Drawing.Color.FromArgb(150, Const.SKIN);
                pb.Parent = bg;
                pb0.Parent = pb;
                bg.Controls.Add(pb);
                lbTxt.Font = new System.Drawing.Font("宋体", 7f, System.Drawing.FontStyle.Regular);
                lbTxt.BackColor = System.Drawing.Color.FromArgb(150, Const.SKIN);
            }
            else if (type == "Tel")
            {
                // On the 200x300 phone background the logo becomes a 100x100 square at (50,15),
                // and the label starts at top 255.
                pb0.Top = 15;
                pb0.Left = bg.Width / 4;
                pb0.Width = bg.Width/ 2;
                pb0.Height = bg.Width / 2;
                lbTxt.Font = new System.Drawing.Font("宋体", 5f, System.Drawing.FontStyle.Regular);
            }
            else if (type == "Pad")
            {
                // The tablet layout keeps the default size and only moves the logo down 10 pixels.
                pb0.Top = 10;
                lbTxt.Font = new System.Drawing.Font("宋体", 7f, System.Drawing.FontStyle.Regular);
            }
        }

        private void pbLogin_MouseDown(object sender, MouseEventArgs e)
        {
            // Records the grab point in pbLogin's own client coordinates.
            MoveFlag = true;
            xPos = e.X;
            yPos = e.Y;
        }

        private void pbLogin_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends the drag. If the box was dropped with a negative Left or Top, nothing is saved
            // and the label is not updated.
            MoveFlag = false;
            xPos = yPos = 0;
            if (pbLogin.Left < 0 || pbLogin.Top < 0) return;
            pbLoginBG.Refresh();
            // Stores full-scale coordinates: Left 130 and Top 70 become "260,140".
            string value = pbLogin.Left * 2 + "," + pbLogin.Top * 2;
            lbLoc.Text = "自定坐标\r\n" + value;
            DB.ExecuteNonQueryStr("update syscompany set loginxy=:1 where id=:2", value, CID);
            // The position is saved both to the database and to the local LoginXY setting.
            SetAppSet("LoginXY", value);
        }

        private void pbLogin_MouseMove(object sender, MouseEventArgs e)
        {
            if (MoveFlag)
            {
                // e.X is relative to pbLogin, which moves with the cursor, so e.X - xPos is the
                // offset from the grab point.
                pbLogin.Left += Convert.ToInt16(e.X - xPos);//设置X轴的移动
                pbLogin.Top += Convert.ToInt16(e.Y - yPos);//设置Y轴的移动
            }
        }

        private void btReset_Click(object sender, EventArgs e)
        {
            if (ShowQuestion("是否重置密钥？重置后所有接口都要修改。"))
            {
                // After confirmation, the new key is a GUID in N format: 32 upper-case hex digits
                // with no dashes. It is saved to the database and to User.AppKey in memory.
                txKey.Text = Guid.NewGuid().ToString("N").ToUpper();
                DB.ExecuteNonQueryStr("update syscompany set appkey=:1 where id=:2", txKey.Text, CID);
                User.AppKey = txKey.Text;
            }
        }

        private void btResetData_Click(object sender, EventArgs e)
        {
            int i = cmbType.SelectedIndex;
            // SelectedIndex is -1 when nothing is chosen.
            if (i < 0) ShowWarning("选择重算类型");
            else
            {
                if (ShowQuestion("是否" + cmbType.Text + "？"))
                {
                    // The procedure name is read before the async call, so the lambda uses the
                    // value chosen at click time.
                    string proc = ls.Keys[i].ToString();
                    // The first lambda runs the procedure on the server through userWait1. The
                    // second lambda reports success afterwards.
                    userWait1.RunAync(() =>
                    {
                        DB.PostHttp("ExecuteNonQuery", 1200, proc, CID);
                    },
                    () =>
                    {
                        ShowMessage(cmbType.Text + "成功");
                    });
                }
            }
        }

        private void btPosLogo_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            // Accepts only jpg files.
            dlg.Filter = "图片文件(*.jpg)|*.jpg";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                TransBox box = new TransBox();
                box.IsUpload = true;
                FileInfo file = new FileInfo(dlg.FileName);
                // 102400 bytes is 100 KB; larger files are refused before any upload.
                if (file.Length > 102400)
                {
                    ShowWarning("为保证小票打印流畅，图片文件请压缩成小于 100K");
                    return;
                }
                // The upload target is a fixed path per company, so each new logo replaces the
                // previous one.
                box.Files.Add("\\" + User.Company + "\\PosLogo.jpg", new SysFile(dlg.FileName));
                box.FormClosed += new FormClosedEventHandler(box_FormClosed);
                OpenChild(box);
            }
        }

        private void box_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The logo is reloaded however the upload form closed.
            LoadPosLogo();
        }

        /// <summary>
        /// Reloads the logo after a background task finishes without error; otherwise shows the
        /// error.
        /// </summary>
        private void DoCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                LoadPosLogo();
            }
            else Func.UI.ShowWarning(e.Error);
        }

        private void LoadPosLogo()
        {
            // Loads the logo asynchronously from the company folder under POSTURL.
            pbPosLogo.LoadAsync(Func.UI.DB.POSTURL + @"/" + User.Company + @"/PosLogo.jpg");
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btResetBg_Click(object sender, EventArgs e)
        {
            if (ShowQuestion("PC登录界面背景图和登录框位置是否恢复默认样式？"))
            {
                // Clears any drag state before the position is reset.
                MoveFlag = false;
                xPos = yPos = 0;
                // Nulls the background and position columns. LoadLoginSet then falls back to the
                // built-in image and the 250,100 preview point, and the local settings are cleared
                // afterwards.
                DB.ExecuteNonQueryStr("update syscompany set loginbg=null,loginbg_path=null,loginxy=null where id=:1", CID);
                LoadLoginSet();
                SetAppSet("LoginXY", "");
                SetAppSet("LoginBG", "");
            }
        }

        private void btCopy_Click(object sender, System.EventArgs e)
        {
            Clipboard.SetText(txKey.Text);
            ShowMessage("复制成功");
        }

        /// <summary>
        /// Set by btLogin_Click or btDing_Click and read by the matching FormClosed handler, so
        /// each click must set them before its upload form closes.
        /// </summary>
        FileInfo localFile = null;
        string serverFile = null;
        private void box2_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The Tag holds the button that started the upload. Tel or Pad selects the loginbgTel
            // or loginbgPad columns, and any other button uses the PC columns.
            Button button = (Button)((TransBox)sender).Tag;
            string type = "";
            if (button.Equals(btLoginTel)) type = "Tel";
            else if (button.Equals(btLoginPad)) type = "Pad";
            DB.ExecuteNonQueryStr("update syscompany set loginbg" + type + "=:1,loginbg" + type + "_path=:2 where id=:3", localFile.Name, serverFile, CID);
            if (button.Equals(btLoginTel)) LoadLoginSetTel();
            else if (button.Equals(btLoginPad)) LoadLoginSetPad();
            else
            {
                // For the PC background, the file is copied into BinDir under its server name, so
                // LoadLoginSet finds it locally next time; LoginBG records that name.
                string name = serverFile.Substring(serverFile.LastIndexOf("\\") + 1);
                localFile.CopyTo(Func.BinDir + name);
                SetAppSet("LoginBG", name);
                pbLoginBG.ImageLocation = localFile.FullName;
            }
        }

        /// <summary>
        /// Shared by the PC, phone and tablet picture buttons; the sender decides which columns
        /// box2_FormClosed updates.
        /// </summary>
        private void btLogin_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            dlg.Filter = "图片文件(*.jpg;*.gif;*.png)|*.jpg;*.gif;*.png";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                TransBox box = new TransBox();
                box.IsUpload = true;
                localFile = new FileInfo(dlg.FileName);
                // 1048576 bytes is 1 MB.
                if (localFile.Length > 1048576)
                {
                    ShowWarning("为保证加载流畅，图片文件请压缩成小于 1M");
                    return;
                }
                // The server name is built from Const.NOWEXT plus the original extension, under
                // the company's SYSCOMPANY folder.
                serverFile = "\\" + User.Company + "\\SYSCOMPANY\\" + Const.NOWEXT + localFile.Extension;
                box.Files.Add(serverFile, new SysFile(dlg.FileName));
                box.Tag = sender;
                box.FormClosed += new FormClosedEventHandler(box2_FormClosed);
                OpenChild(box);
            }
        }

        private void btResetBgTel_Click(object sender, EventArgs e)
        {
            // Nulls the phone background columns and reloads the default image.
            if (ShowQuestion("手机端登录背景图是否恢复默认样式？"))
            {
                DB.ExecuteNonQueryStr("update syscompany set loginbgtel=null,loginbgtel_path=null where id=:1", CID);
                LoadLoginSetTel();
            }
        }
        private void btResetBgPad_Click(object sender, EventArgs e)
        {
            // Nulls the tablet background columns and reloads the default image.
            if (ShowQuestion("PAD端登录背景图是否恢复默认样式？"))
            {
                DB.ExecuteNonQueryStr("update syscompany set loginbgpad=null,loginbgpad_path=null where id=:1", CID);
                LoadLoginSetPad();
            }
        }

        private void ckDing_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox b = (CheckBox)sender;
            bool ck = b.Checked;
            string streamUrl = ck? "禁音" : "";
            // The column comes from the checkbox name minus its two-character prefix: ckDing1
            // gives ding1_path. Checking stores the mute marker; unchecking stores an empty
            // string.
            DB.ExecuteNonQueryStr("update syscompany set " + b.Name.Substring(2) + "_path=:1 where id=:2",  streamUrl, CID);
            if (ck)
            {
                if (b.Equals(ckDing1)) {
                    Func.Ding1 = null;
                    btDing1.Image = null;
                }
                else{ 
                    Func.Ding2 = null;
                    btDing2.Image = null;
                }
            }
            else
            {
                // Unchecking restores the built-in default sound for that slot.
                if (b.Equals(ckDing1)) Func.Ding1 = Properties.Resources.@di;
                else Func.Ding2 = Properties.Resources.@di2;
            }
        }

        private void btDing_Click(object sender, EventArgs e)
        {
           
            Button b = (Button)sender; 
            // No image means the default sound is in use, so a click starts an upload; otherwise
            // the click previews the custom sound and offers a reset.
            if (b.Image == null)
            { 
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = false;
                dlg.Filter = "音效文件(*.wav)|*.wav";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    TransBox box = new TransBox();
                    box.IsUpload = true;
                    localFile = new FileInfo(dlg.FileName);
                    // 300 * 1024 = 307200 bytes.
                    if (localFile.Length > 300 * 1024) //300 KB
                    {
                        ShowWarning("为保证加载流畅，图片文件请压缩成小于 300K");
                        return;
                    }
                    serverFile = "\\" + User.Company + "\\SYSCOMPANY\\" + Const.NOWEXT + localFile.Extension;
                    box.Files.Add(serverFile, new SysFile(dlg.FileName));
                    box.Tag = sender;
                    box.FormClosed += new FormClosedEventHandler(btDing_FormClosed);
                    OpenChild(box);
                }
            }
            else
            {
                // Plays the current sound; the argument is true for the success button and false
                // for the failure button.
                Func.Ding(b.Equals(btDing1));
                if (ShowQuestion("是否恢复成默认音效"))
                {
                    // Uses the same naming as the checkboxes: btDing1 maps to ding1_path. Null in
                    // the database means the default sound, and the cached player is cleared
                    // before the default resource is assigned.
                    DB.ExecuteNonQueryStr("update syscompany set " + b.Name.Substring(2) + "_path=null where id=:1",  CID);
                    b.Image = null;
                    if (b.Equals(btDing1)) {
                        Func.player = null;
                        Func.Ding1 = Properties.Resources.@di;
                    }
                    else{
                        Func.player2 = null;
                        Func.Ding2 = Properties.Resources.@di2;
                    }
                }
            }
        }

        private void btDing_FormClosed(object sender, FormClosedEventArgs e)
        {
            Button b = (Button)((TransBox)sender).Tag;
            // The speaker image marks the button as custom, so the next click previews instead of
            // uploading.
            b.Image = GetImage("speaker.png");
            DB.ExecuteNonQueryStr("update syscompany set " + b.Name.Substring(2) + "_path=:1 where id=:2", serverFile, CID);
            if (b.Equals(btDing1)){
                Func.player = null;
                // The new sound is taken from the uploaded file's server URL, and the cached
                // player is cleared first.
                Func.Ding1 = Func.GetStreamUrl(DB.POSTURLServer + serverFile);
            }
            else{
                Func.player2 = null;
                Func.Ding2 = Func.GetStreamUrl(DB.POSTURLServer + serverFile);
            }
        }
    }
}
