/*
 * Runs a WeChat payment or refund for one retail document, chosen in OnLoad by the sign of
 * FAMOUNT: a negative amount leaves only the refund page, otherwise the barcode and QR pages stay
 * subject to flags. Every remote call goes through EPAY, which appends STOREID and the IsWSC flag.
 * A pending Micropay reply or a new QR order starts the one-second timer, which queries the order
 * on some ticks until the paid amount matches. A match calls OKClose, which can copy the paid
 * amount and coupon back into FAMOUNT and COUPON before closing with OK. Callers must set MASTERID
 * and FAMOUNT before load, since OnLoad reads them at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Normetro.Frame.Common;
using WeifenLuo.WinFormsUI.Docking;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 微信付款码支付
    /// </summary>
    public class PosWxPay : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private Panel plMain;
        private Panel panel2;
        private TabControl tabMain;
        private TabPage tabPage1;
        private Label lbAmt;
        private Label lbDoc;
        private TabPage tabPage2;
        private Label lbPompt;
        protected TextBox txCode;
        protected Button btPay;
        protected Button btCancel;
        protected Button btVoid;
        protected Button btOK;
        private TabPage tabRefund;
        protected Button btCancel2;
        private Label lbOrig;
        protected Button btRefund;
        protected Button btRefundChk;
        private PictureBox pbQR;
        protected Button btOK2;
        protected Button btCancel1;
        private Label lbPompt2;
        protected Button btPrint;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private Label lbMemo;
        private PictureBox pictureBox1;
        protected Button btCheck;
        private GroupBox gbMain;
        /// <summary>
        /// Compared in OKClose: only the value "WsReturn_Pay" makes a successful close run BusProc
        /// first.
        /// </summary>
        public string BusType;
        public string BusProc;
        /// <summary>
        /// Stays null until OnLoad creates it. In refund mode it ticks to timer2_Tick, otherwise to
        /// timer_Tick.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// 交易等待计数器
        /// </summary>
        int waits;
        /// <summary>
        /// 零售单的ID（INT）
        /// </summary>
        public int ItemId;
        /// <summary>
        /// 店仓码
        /// </summary>
        public int STOREID;
        /// <summary>
        /// 零售单号
        /// </summary>
        public string MASTERID;
        /// <summary>
        /// 退货原单号
        /// </summary>
        public string ORIGDOC;
        /// <summary>
        /// 单据金额，负表示退货
        /// </summary>
        public decimal FAMOUNT;
        /// <summary>
        /// 退货原单金额
        /// </summary>
        public decimal ORIGAMT;
        /// <summary>
        /// 优惠券支付款号
        /// </summary>
        public string COUPON;
        /// <summary>
        /// 逗号分隔的退货原单及面额集合
        /// </summary>
        public string[] ORIG;
        /// <summary>
        /// 退货单关联的原单集合 " '50812052549|12','50812050003X|12'"
        /// </summary>
        public string ORIGS;
        /// <summary>
        /// 是否微商城订单
        /// </summary>
        public bool IsWSC;
        /// <summary>
        /// 备注信息静态变量
        /// </summary>
        static string MEMO;
        /// <summary>
        /// 付款码的类型
        /// </summary>
        public object PayType;

        public PosWxPay()
        {
            InitializeComponent();
        }

        #region 设计器代码
        /// <summary>
        /// btPay and btOK share one position and size on the first page, and btPay_Click swaps
        /// their visibility, so the same spot becomes the query button once a code is sent. All
        /// three cancel buttons share btCancel_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosWxPay));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plMain = new System.Windows.Forms.Panel();
            this.lbMemo = new System.Windows.Forms.Label();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btVoid = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.txCode = new System.Windows.Forms.TextBox();
            this.lbPompt = new System.Windows.Forms.Label();
            this.btPay = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.pbQR = new System.Windows.Forms.PictureBox();
            this.btOK2 = new System.Windows.Forms.Button();
            this.btCancel1 = new System.Windows.Forms.Button();
            this.lbPompt2 = new System.Windows.Forms.Label();
            this.btPrint = new System.Windows.Forms.Button();
            this.tabRefund = new System.Windows.Forms.TabPage();
            this.btCancel2 = new System.Windows.Forms.Button();
            this.lbOrig = new System.Windows.Forms.Label();
            this.btRefund = new System.Windows.Forms.Button();
            this.btRefundChk = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbAmt = new System.Windows.Forms.Label();
            this.lbDoc = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.btCheck = new System.Windows.Forms.Button();
            this.gbMain.SuspendLayout();
            this.plMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbQR)).BeginInit();
            this.tabRefund.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plMain);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(746, 462);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "微信支付";
            // 
            // plMain
            // 
            this.plMain.Controls.Add(this.lbMemo);
            this.plMain.Controls.Add(this.tabMain);
            this.plMain.Controls.Add(this.panel2);
            this.plMain.Controls.Add(this.pictureBox1);
            this.plMain.Location = new System.Drawing.Point(33, 34);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(663, 394);
            this.plMain.TabIndex = 2;
            // 
            // lbMemo
            // 
            this.lbMemo.AutoSize = true;
            this.lbMemo.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMemo.Location = new System.Drawing.Point(137, 36);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new System.Drawing.Size(0, 19);
            this.lbMemo.TabIndex = 4;
            // 
            // tabMain
            // 
            this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabMain.Controls.Add(this.tabPage1);
            this.tabMain.Controls.Add(this.tabPage2);
            this.tabMain.Controls.Add(this.tabRefund);
            this.tabMain.Dock = DockStyle.Fill;
            this.tabMain.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabMain.Location = new System.Drawing.Point(0, 125);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(663, 269);
            this.tabMain.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
            this.tabPage1.Controls.Add(this.btVoid);
            this.tabPage1.Controls.Add(this.btCheck);
            this.tabPage1.Controls.Add(this.btCancel);
            this.tabPage1.Controls.Add(this.txCode);
            this.tabPage1.Controls.Add(this.lbPompt);
            this.tabPage1.Controls.Add(this.btPay);
            this.tabPage1.Controls.Add(this.btOK);
            this.tabPage1.Location = new System.Drawing.Point(4, 33);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(655, 232);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "刷卡支付";
            // 
            // btVoid
            // 
            this.btVoid.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btVoid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btVoid.Location = new System.Drawing.Point(208, 119);
            this.btVoid.Name = "btVoid";
            this.btVoid.Size = new System.Drawing.Size(78, 31);
            this.btVoid.TabIndex = 5;
            this.btVoid.Text = "撤单";
            this.btVoid.UseVisualStyleBackColor = true;
            this.btVoid.Click += new System.EventHandler(this.btVoid_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Location = new System.Drawing.Point(306, 119);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(78, 31);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // txCode
            // 
            this.txCode.BorderStyle = BorderStyle.FixedSingle;
            this.txCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txCode.Location = new System.Drawing.Point(105, 70);
            this.txCode.Name = "txCode";
            this.txCode.Size = new System.Drawing.Size(325, 30);
            this.txCode.TabIndex = 1;
            this.txCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txCode_KeyDown);
            // 
            // lbPompt
            // 
            this.lbPompt.AutoSize = true;
            this.lbPompt.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPompt.Location = new System.Drawing.Point(101, 35);
            this.lbPompt.Name = "lbPompt";
            this.lbPompt.Size = new System.Drawing.Size(123, 19);
            this.lbPompt.TabIndex = 0;
            this.lbPompt.Text = "输入支付码：";
            // 
            // btPay
            // 
            this.btPay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPay.Location = new System.Drawing.Point(105, 119);
            this.btPay.Name = "btPay";
            this.btPay.Size = new System.Drawing.Size(98, 31);
            this.btPay.TabIndex = 4;
            this.btPay.Text = "支付(&F)";
            this.btPay.UseVisualStyleBackColor = true;
            this.btPay.Click += new System.EventHandler(this.btPay_Click);
            // 
            // btOK
            // 
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(105, 119);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(98, 31);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "确认(&F)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Visible = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.Window;
            this.tabPage2.Controls.Add(this.pbQR);
            this.tabPage2.Controls.Add(this.btOK2);
            this.tabPage2.Controls.Add(this.btCancel1);
            this.tabPage2.Controls.Add(this.lbPompt2);
            this.tabPage2.Controls.Add(this.btPrint);
            this.tabPage2.Location = new System.Drawing.Point(4, 33);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(655, 232);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "扫码支付";
            // 
            // pbQR
            // 
            this.pbQR.Location = new System.Drawing.Point(43, 55);
            this.pbQR.Name = "pbQR";
            this.pbQR.Size = new System.Drawing.Size(120, 120);
            this.pbQR.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbQR.TabIndex = 10;
            this.pbQR.TabStop = false;
            // 
            // btOK2
            // 
            this.btOK2.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btOK2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK2.Location = new System.Drawing.Point(311, 98);
            this.btOK2.Name = "btOK2";
            this.btOK2.Size = new System.Drawing.Size(98, 31);
            this.btOK2.TabIndex = 8;
            this.btOK2.Text = "确认(&F)";
            this.btOK2.UseVisualStyleBackColor = true;
            this.btOK2.Click += new System.EventHandler(this.btOK2_Click);
            // 
            // btCancel1
            // 
            this.btCancel1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel1.Location = new System.Drawing.Point(409, 98);
            this.btCancel1.Name = "btCancel1";
            this.btCancel1.Size = new System.Drawing.Size(78, 31);
            this.btCancel1.TabIndex = 9;
            this.btCancel1.Text = "取消";
            this.btCancel1.UseVisualStyleBackColor = true;
            this.btCancel1.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lbPompt2
            // 
            this.lbPompt2.AutoSize = true;
            this.lbPompt2.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPompt2.Location = new System.Drawing.Point(204, 55);
            this.lbPompt2.Name = "lbPompt2";
            this.lbPompt2.Size = new System.Drawing.Size(142, 19);
            this.lbPompt2.TabIndex = 6;
            this.lbPompt2.Text = "请用户扫码付款";
            // 
            // btPrint
            // 
            this.btPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPrint.Location = new System.Drawing.Point(208, 98);
            this.btPrint.Name = "btPrint";
            this.btPrint.Size = new System.Drawing.Size(84, 31);
            this.btPrint.TabIndex = 7;
            this.btPrint.Text = "打印";
            this.btPrint.UseVisualStyleBackColor = true;
            this.btPrint.Click += new System.EventHandler(this.btPrint_Click);
            // 
            // tabRefund
            // 
            this.tabRefund.BackColor = System.Drawing.SystemColors.Window;
            this.tabRefund.Controls.Add(this.btCancel2);
            this.tabRefund.Controls.Add(this.lbOrig);
            this.tabRefund.Controls.Add(this.btRefund);
            this.tabRefund.Controls.Add(this.btRefundChk);
            this.tabRefund.Location = new System.Drawing.Point(4, 33);
            this.tabRefund.Name = "tabRefund";
            this.tabRefund.Size = new System.Drawing.Size(655, 232);
            this.tabRefund.TabIndex = 2;
            this.tabRefund.Text = "微信退款";
            // 
            // btCancel2
            // 
            this.btCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel2.Location = new System.Drawing.Point(244, 124);
            this.btCancel2.Name = "btCancel2";
            this.btCancel2.Size = new System.Drawing.Size(78, 31);
            this.btCancel2.TabIndex = 8;
            this.btCancel2.Text = "取消";
            this.btCancel2.UseVisualStyleBackColor = true;
            this.btCancel2.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lbOrig
            // 
            this.lbOrig.AutoSize = true;
            this.lbOrig.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbOrig.Location = new System.Drawing.Point(109, 52);
            this.lbOrig.Name = "lbOrig";
            this.lbOrig.Size = new System.Drawing.Size(66, 19);
            this.lbOrig.TabIndex = 6;
            this.lbOrig.Text = "原单：";
            // 
            // btRefund
            // 
            this.btRefund.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefund.Location = new System.Drawing.Point(113, 124);
            this.btRefund.Name = "btRefund";
            this.btRefund.Size = new System.Drawing.Size(98, 31);
            this.btRefund.TabIndex = 7;
            this.btRefund.Text = "退款(&F)";
            this.btRefund.UseVisualStyleBackColor = true;
            this.btRefund.Click += new System.EventHandler(this.btRefund_Click);
            // 
            // btRefundChk
            // 
            this.btRefundChk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefundChk.Location = new System.Drawing.Point(363, 124);
            this.btRefundChk.Name = "btRefundChk";
            this.btRefundChk.Size = new System.Drawing.Size(135, 31);
            this.btRefundChk.TabIndex = 7;
            this.btRefundChk.Text = "已退检测(&G)";
            this.btRefundChk.UseVisualStyleBackColor = true;
            this.btRefundChk.Click += new System.EventHandler(this.btRefundChk_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lbAmt);
            this.panel2.Controls.Add(this.lbDoc);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 58);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(663, 67);
            this.panel2.TabIndex = 3;
            // 
            // lbAmt
            // 
            this.lbAmt.AutoSize = true;
            this.lbAmt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbAmt.ForeColor = System.Drawing.Color.Red;
            this.lbAmt.Location = new System.Drawing.Point(25, 24);
            this.lbAmt.Name = "lbAmt";
            this.lbAmt.Size = new System.Drawing.Size(83, 20);
            this.lbAmt.TabIndex = 0;
            this.lbAmt.Text = "金额：1";
            // 
            // lbDoc
            // 
            this.lbDoc.AutoSize = true;
            this.lbDoc.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbDoc.Location = new System.Drawing.Point(244, 24);
            this.lbDoc.Name = "lbDoc";
            this.lbDoc.Size = new System.Drawing.Size(134, 19);
            this.lbDoc.TabIndex = 0;
            this.lbDoc.Text = "单据编号：001";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(663, 58);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(730, 435);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(740, 456);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            // 
            // btCheck
            // 
            this.btCheck.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btCheck.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCheck.Location = new System.Drawing.Point(408, 119);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(135, 31);
            this.btCheck.TabIndex = 5;
            this.btCheck.Text = "二次确认(&G)";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
            // 
            // PosWxPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 468);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosWxPay";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Unknown;
            this.Text = "eBoss";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PosWxPay_FormClosing);
            this.SizeChanged += new System.EventHandler(this.Form_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.plMain.PerformLayout();
            this.tabMain.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbQR)).EndInit();
            this.tabRefund.ResumeLayout(false);
            this.tabRefund.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds the dialog's mode from the fields the caller set. Any exception here is shown and
        /// the dialog closes.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                btVoid.Visible = FM.GetSysFlg(3939);//微支付撤单
                // MEMO is static, so the text loaded for the first dialog's STOREID and IsWSC is
                // reused by every later dialog in the process.
                if (MEMO == null)
                    MEMO = new WxPayConfig(DB, STOREID, IsWSC, false, true).MEMO;
                lbMemo.Text = MEMO;

                MASTERID = MASTERID.Replace(".", "_");
                if (FAMOUNT < 0)
                {
                    tabMain.TabPages.Remove(tabPage1);
                    tabMain.TabPages.Remove(tabPage2);
                    // Selected again: Mono shows no page once the selected tabs are removed.
                    tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0;

                    string[] origs;
                    // Without a positive ItemId the caller's ORIG array is used. Otherwise the
                    // comma-separated string from TmpRetail_GetOrig is split the same way:
                    // document first, amount second.
                    if (ItemId <= 0)
                        origs = ORIG;
                    else
                    {
                        var origstr = DB.ExecuteScalar("TmpRetail_GetOrig", new object[] { ItemId });
                        origs = origstr.Split(',');
                    }
                    // With fewer than two parts the refund button is disabled, and ORIGDOC and
                    // ORIGAMT keep whatever the caller set.
                    if (origs.Length < 2)
                        btRefund.Enabled = false;
                    else
                    {
                        ORIGDOC = origs[0].Replace(".", "_");
                        ORIGAMT = Func.ConvertMoney(origs[1]);
                        // The refund is capped at the original amount. For example, FAMOUNT -150
                        // with ORIGAMT 100 becomes FAMOUNT -100.
                        if (ORIGAMT < Math.Abs(FAMOUNT))
                            FAMOUNT = -ORIGAMT;
                        lbOrig.Text = "原单："+ORIGDOC+"　　　原单金额：" + Func.ToRMB(ORIGAMT);
                    }

                    // Fires once after 100 ms, because timer2_Tick disables it, to put focus on
                    // btRefund.
                    timer = new System.Windows.Forms.Timer(components);
                    timer.Tick += new System.EventHandler(this.timer2_Tick);
                    timer.Interval = 100;
                    timer.Enabled = true;
                }
                else
                {
                    // Payment mode. The two payment pages depend on flags, and the refund page is
                    // always removed.
                    if (!FM.GetSysFlg(3661))//获取权限
                        tabMain.TabPages.Remove(tabPage1);
                    if (!FM.GetSysFlg(3662))//获取权限
                        tabMain.TabPages.Remove(tabPage2);
                    tabMain.TabPages.Remove(tabRefund);

                    txCode.Focus();
                    // Created disabled with a 1 s interval. It starts only from btPay_Click on a
                    // pending reply or from btOK2_Click.
                    timer = new System.Windows.Forms.Timer(components);
                    timer.Tick += new System.EventHandler(this.timer_Tick);
                    timer.Interval = 1000;
                }
                lbDoc.Text = "单据编号：" + MASTERID;
                lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);

                // The handler is attached only after pages are removed, then run once by hand so
                // the page now showing gets set up. If only the QR page is left, its order is
                // requested here.
                tabMain.SelectedIndexChanged += new EventHandler(tabMain_SelectedIndexChanged);
                tabMain_SelectedIndexChanged(tabMain, null);
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
                Close();
            }
        }
        private void timer2_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            btRefund.Focus();
        }

        /// <summary>
        /// Stops polling so no query fires on a closed form.
        /// </summary>
        private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (timer != null && timer.Enabled)
                timer.Enabled = false;
        }

        private void Form_SizeChanged(object sender, EventArgs e)
        {
            // Centres plMain and lifts it by a tenth of the height. For example, Width 752 and
            // plMain.Width 663 give Left 44.
            plMain.Left = (Width - plMain.Width) / 2;
            plMain.Top = (Height - plMain.Height) / 2 - Height / 10;
        }

        /// <summary>
        /// The code page only refocuses the input. The QR page requests a UnifiedOrder only while
        /// pbQR has no image.
        /// </summary>
        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabMain.SelectedTab == tabPage1)
            {
                txCode.SelectAll();
                txCode.Focus();
            }
            else if (tabMain.SelectedTab == tabPage2)
            {
                if (pbQR.Image == null)
                {
                    JsonOut jsout = null;
                    userWait1.RunAync(() =>
                    {
                        jsout = EPAY("UnifiedOrder", MASTERID, FAMOUNT, GetRetailInfo());
                    }, () =>
                    {
                        // On success the QR image is loaded from DB.POSTURL plus the returned
                        // scale, and btOK2_Click starts polling at once.
                        if (jsout.success)
                        {
                            pbQR.LoadAsync(DB.POSTURL + jsout.scale);
                            btOK2_Click(btOK2, null);
                        }
                        else
                        {
                            ShowWarning(jsout.error);
                        }
                    });
                }
                btPrint.Focus();
            }

        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Returns the TmpRetail_GetInfo text for a saved document, otherwise the fixed text "商品".
        /// The result is passed to UnifiedOrder and Micropay.
        /// </summary>
        private string GetRetailInfo()
        {
            if (ItemId > 0)
                return DB.ExecuteScalar("TmpRetail_GetInfo", new object[] { ItemId });
            else
                return "商品";
        }

        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                if (txCode.Text == "")
                    Func.ThrowExp("请输入支付码！");
                // The buttons are swapped before the request, so txCode_KeyDown, which checks
                // btPay.Visible, cannot send the same code twice with Enter.
                btPay.Visible = false;
                btOK.Visible = true;
                btOK.Focus();

                var code = txCode.Text.Trim();
                JsonOut jsout = null;
                userWait1.RunAync(() =>
                {
                    jsout = EPAY("Micropay", MASTERID, FAMOUNT, code, GetRetailInfo());
                }, () =>
                {
                    // A scale of "Timer" marks a payment still waiting on the customer. waits is
                    // reset and the timer polls through btOK_Click.
                    if ("Timer".Equals(jsout.scale))
                    {
                        waits = 0;
                        timer.Enabled = true;
                    }
                    else
                    {
                        if (jsout.success)
                            OKClose(jsout);
                        else
                        {
                            ShowWarning(jsout.error);
                            // Only btPay is made visible again. btOK is not hidden here.
                            btPay.Visible = true;
                        }
                    }
                });
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
            }
        }

        /// <summary>
        /// Appends two fixed trailing arguments and prefixes the operation name. For example,
        /// EPAY("Query", "A1") posts "微信.Query" with ["A1", STOREID, 1 or 0].
        /// </summary>
        JsonOut EPAY(string query, params object[] args)
        {
            object[] arg2 = new object[args.Length + 2];
            args.CopyTo(arg2, 0);
            arg2[arg2.Length - 2] = STOREID;
            arg2[arg2.Length - 1] = IsWSC ? 1 : 0;
            return DB.PostHttpMT("EPAY", "微信." + query, UserId, arg2);
        }

        /// <summary>
        /// 已经交易成功关闭对话框
        /// </summary>
        /// <param name="jsout"></param>
        void OKClose(JsonOut jsout)
        {
            // The first field of scale becomes FAMOUNT and the second COUPON. The timer is stopped
            // first so no later tick queries again.
            var scales = Func.Split(jsout.scale);
            timer.Enabled = false;
            FAMOUNT = Func.ConvertMoney(scales[0]);
            COUPON = scales[1];
            OKClose();
        }

        void OKClose()
        {
            // Only for "WsReturn_Pay" does it run BusProc with Query and UserId before setting OK.
            if (BusType == "WsReturn_Pay")
                DB.ExecuteNonQuery(BusProc, Query, UserId);
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Queries on every third tick. Starting from waits 0 (btPay_Click), the first query comes
        /// on tick 3, about 3 s. Starting from -1 (btOK2_Click), it comes on tick 1, then on ticks
        /// 4, 7 and so on.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            waits++;
            lbPompt.Text = lbPompt2.Text = "正在交易中，等待客户输入密码";
            if (waits % 3 == 0)
                btOK_Click(btOK, e);
        }

        private void btVoid_Click(object sender, EventArgs e)
        {
            // On success the form closes without setting DialogResult to OK. On failure it stays
            // open.
            if (ShowQuestion("确定要撤销本次支付，撤销后当前单号作废，需要跳号。"))
            {
                var jsout = new JsonOut();
                userWait1.RunAync(() =>
                {
                    jsout = EPAY("Void", MASTERID);
                }, () =>
                {
                    if (jsout.success)
                    {
                        ShowMessage("撤单成功，还要微信支付请先跳号！");
                        this.Close();
                    }
                    else
                        ShowWarning("撤单失败，请与管理员联系！");
                });
            }
        }

        /// <summary>
        /// Runs the query directly on the calling thread and turns an exception into an error
        /// JsonOut. It serves both the button and timer_Tick.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            JsonOut jsout = null;
            try
            {
                jsout = EPAY("Query", MASTERID);
            }
            catch (Exception err)
            {
                jsout = new JsonOut();
                jsout.error = Func.GetErrMsg(err);
            }
            if (jsout.success)
            {
                var amt = Func.Split(jsout.scale, ",")[0];
                // A mismatch only updates the prompts and leaves the timer running, so the next
                // poll checks again.
                if (Func.ConvertMoney(amt) != FAMOUNT)
                    lbPompt.Text = lbPompt2.Text = "已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查";
                else
                    OKClose(jsout);
            }
            else
            {
                lbPompt.Text = lbPompt2.Text = jsout.error;
                // Only an error containing "支付失败" stops polling. Any other error is shown and
                // polling goes on.
                if (jsout.error.Contains("支付失败"))
                    timer.Enabled = false;
            }
        }

        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && btPay.Visible)
            {
                btPay_Click(btPay, e);
            }
        }

        /// <summary>
        /// Refund check. FAMOUNT is negative here, so the queried amount is compared with -FAMOUNT:
        /// FAMOUNT -20 matches a reply of 20. A match calls the no-argument OKClose, so FAMOUNT is
        /// kept.
        /// </summary>
        private void btRefundChk_Click(object sender, EventArgs e)
        {
            JsonOut jsout = null;
            try
            {
                jsout = EPAY("Query", MASTERID);
            }
            catch (Exception err)
            {
                jsout = new JsonOut();
                jsout.error = Func.GetErrMsg(err);
            }
            if (jsout.success)
            {
                var amt = Func.Split(jsout.scale, ",")[0];
                if (Func.ConvertMoney(amt) != -FAMOUNT)
                    ShowWarning("已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查");
                else
                {
                    OKClose();
                }
            }
            else
            {
                ShowWarning(jsout.error);
            }
        }

        private void btRefund_Click(object sender, EventArgs e)
        {
            try
            {
                // The prompt shows the negative FAMOUNT as held. btRefund is hidden before the
                // request and is not shown again on failure.
                if (ShowQuestion("确定要退款 " + Func.ToRMB(FAMOUNT) + "？"))
                {
                    JsonOut jsout = new JsonOut();
                    btRefund.Visible = false;
                    userWait1.RunAync(() =>
                    {
                        // With no ORIGS list, a single refund of -FAMOUNT is sent against ORIGDOC,
                        // with ORIGAMT as the original total.
                        if (Func.IsNull(ORIGS))
                            jsout = EPAY("Refund", ORIGDOC, ORIGAMT, MASTERID, -FAMOUNT);
                        else
                        {
                            // Each entry is "doc|amount" and is drawn down in order until the
                            // refund is covered. For example, FAMOUNT -20 with "A|12,BX|12"
                            // refunds 12 against A, then 8 against BX under MASTERID+"X". jsout
                            // keeps the first failed refund if any, else the last refund sent.
                            decimal famt = -FAMOUNT;
                            var oris = ORIGS.Split(',');
                            JsonOut failed = null;
                            foreach (var ori in oris)
                            {
                                var o = ori.Split('|');
                                var x = o[0].EndsWith("X") ? "X" : "";
                                decimal oamt = Func.ConvertMoney(o[1]);
                                decimal thisamt = famt > oamt ? oamt : famt;
                                jsout = EPAY("Refund", o[0], oamt, MASTERID + x, thisamt);
                                if (!jsout.success && failed == null)
                                    failed = jsout;
                                if (famt > oamt)
                                    famt -= oamt;
                                else
                                    break;
                            }
                            if (failed != null)
                                jsout = failed;
                        }
                    }, () =>
                    {
                        // Success closes through the no-argument OKClose, so FAMOUNT and COUPON
                        // are left unchanged.
                        if (jsout.success)
                            OKClose();
                        else
                            ShowWarning("退款失败：" + jsout.error);
                    });
                }
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
            }
        }


        private void btOK2_Click(object sender, EventArgs e)
        {
            // Setting -1 makes the very next tick, after 1 s, send a query.
            waits = -1;
            timer.Enabled = true;
        }

        private void btPrint_Click(object sender, EventArgs e)
        {
            // StandardPrintController prints without the default progress dialog. The printer name
            // comes from the system variable read on the next line.
            printDocument1.PrintController = new System.Drawing.Printing.StandardPrintController();
            printDocument1.PrinterSettings.PrinterName = FM.GetSysVar(3900);
            bool Valid = printDocument1.PrinterSettings.IsValid;
            // If the named printer is invalid, a print dialog is offered, and cancelling it prints
            // nothing.
            if (!Valid)  //默认打印机无效时
            {
                System.Windows.Forms.PrintDialog dialog = new System.Windows.Forms.PrintDialog();
                dialog.Document = printDocument1;
                Valid = (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK);
            }
            if (Valid)
            {
                try
                {
                    printDocument1.Print();
                }
                catch
                {
                    // A failed print is ended through the controller and the exception is not
                    // reported.
                    printDocument1.PrintController.OnEndPrint(printDocument1,
                        new System.Drawing.Printing.PrintEventArgs());
                }
            }
        }

        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            // Draws the loaded QR image unscaled at (20, 20) on the page.
            e.Graphics.DrawImage(pbQR.Image, 20, 20);
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // A manual check with a confirm prompt. Unlike btOK_Click, a mismatch updates only
                // lbPompt and a failed query warns without stopping the timer. Only an exception
                // stops it.
                if (ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。"))
                {
                    var jsout = EPAY("Query", MASTERID);
                    if (jsout.success)
                    {
                        var amt = Func.Split(jsout.scale, ",")[0];
                        if (Func.ConvertMoney(amt) != FAMOUNT)
                            lbPompt.Text = "已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查";
                        else
                            OKClose(jsout);
                    }
                    else
                        ShowWarning("移动支付里没有该订单");
                }
            }
            catch (Exception exc)
            {
                timer.Enabled = false;
                ShowWarning("二次确认失败：" + exc.Message);
            }
        }
    }
}
