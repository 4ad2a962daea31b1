/*
 * Runs a payment or refund through a remote payment service as a dialog, choosing the mode in
 * OnLoad from the sign of FAMOUNT and removing the tabs that mode does not use. A payment posts
 * "Pay" through userWait1. A success closes the dialog with OK, while a "Timer" reply starts the
 * shared timer, whose ticks re-run btOK_Click to post "Query" until the amounts match or an error
 * stops it. A refund reads the original order from the database or from ORIG, keeps it in
 * lbOrig.Tag, and later posts "Refund" with it. The caller must set the public fields before
 * OnLoad runs, and reads payway_name after an OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{

	public class PosSqbPay : FormBase
	{
        /// <summary>
        /// Set by the caller before OnLoad. Every service call sends STOREID and STORENO, and a
        /// positive ItemId switches on the database lookups for the original order and the retail
        /// description.
        /// </summary>
        public int ItemId, STOREID;
        public string STORENO, MASTERID;
        /// <summary>
        /// The sign chooses the mode, and a negative value means refund. The service receives the
        /// amount in cents, so 12.34 is sent as 1234. OnLoad may shrink a refund to the original
        /// order's amount.
        /// </summary>
        public decimal FAMOUNT;
        public string SN;
        /// <summary>
        /// Fallback original-order fields, used when ItemId is not positive. Index 0 is the order
        /// number, and index 1 or 2 holds the amount, depending on isScan.
        /// </summary>
        public string[] ORIG;
        /// <summary>
        /// Becomes the prefix of every service route ("TYPENAME.Pay" and so on) and the text of the
        /// tab and prompts. A value ending in "扫码" sets isScan.
        /// </summary>
        public string TYPENAME;
        /// <summary>
        /// Filled by OKClose from the error field of the successful reply.
        /// </summary>
        public string payway_name;

        /// <summary>
        /// True means the operator enters a payment code. False means an order is only placed, and
        /// the amount is read from the third field of the original order rather than the second.
        /// </summary>
        private bool isScan;

		private Panel plChild;
        private Common.UserWait userWait1;
        private Panel plMain;
        private Panel panel2;
        private Label lbMemo;
        private TabControl tabMain;
        private TabPage tabPage1;
        private Label lbAmt;
        private Label lbDoc;
        private PictureBox pictureBox1;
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
        private PictureBox pbQR;
        protected Button btOK2;
        protected Button btCancel1;
        private Label lbPompt2;
        protected Button btPrint;
        private System.Drawing.Printing.PrintDocument printDocument1;
        protected Button btCheck;
        protected Button btRefundOK;
        private GroupBox gbMain;
        /// <summary>
        /// Created in OnLoad and shared by the pay polling, the refund polling and OKClose.
        /// </summary>
        private System.Windows.Forms.Timer timer;

		public PosSqbPay()
		{
			// 该调用是 Windows 窗体设计器所必需的。
			//
			InitializeComponent();
		}

		#region Windows 窗体设计器生成的代码
		
		// 注意: 以下过程是 Windows 窗体设计器所必需的
		// 可以使用 Windows 窗体设计器修改此过程。
		// 不要使用代码编辑器修改它。
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosSqbPay));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plMain = new System.Windows.Forms.Panel();
            this.lbMemo = new System.Windows.Forms.Label();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btVoid = new System.Windows.Forms.Button();
            this.btCheck = new System.Windows.Forms.Button();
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
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbAmt = new System.Windows.Forms.Label();
            this.lbDoc = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.btRefundOK = new System.Windows.Forms.Button();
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
            this.gbMain.Text = "收钱吧";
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
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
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
            this.tabPage1.Text = "扫支付码";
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
            // btCheck
            // 
            this.btCheck.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btCheck.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCheck.Location = new System.Drawing.Point(408, 119);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(107, 31);
            this.btCheck.TabIndex = 5;
            this.btCheck.Text = "二次确认";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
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
            this.txCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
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
            this.btPay.Size = new System.Drawing.Size(84, 31);
            this.btPay.TabIndex = 4;
            this.btPay.Text = "支付";
            this.btPay.UseVisualStyleBackColor = true;
            this.btPay.Click += new System.EventHandler(this.btPay_Click);
            // 
            // btOK
            // 
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(105, 119);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(84, 31);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "确认";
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
            this.tabPage2.Text = "顾客扫码";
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
            this.btOK2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btOK2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK2.Location = new System.Drawing.Point(311, 98);
            this.btOK2.Name = "btOK2";
            this.btOK2.Size = new System.Drawing.Size(78, 31);
            this.btOK2.TabIndex = 8;
            this.btOK2.Text = "确认";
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
            this.tabRefund.Controls.Add(this.btRefundOK);
            this.tabRefund.Controls.Add(this.btCancel2);
            this.tabRefund.Controls.Add(this.lbOrig);
            this.tabRefund.Controls.Add(this.btRefund);
            this.tabRefund.Location = new System.Drawing.Point(4, 33);
            this.tabRefund.Name = "tabRefund";
            this.tabRefund.Size = new System.Drawing.Size(655, 232);
            this.tabRefund.TabIndex = 2;
            this.tabRefund.Text = "收钱吧退款";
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
            this.lbOrig.Location = new System.Drawing.Point(109, 60);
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
            this.btRefund.Size = new System.Drawing.Size(84, 31);
            this.btRefund.TabIndex = 7;
            this.btRefund.Text = "退款";
            this.btRefund.UseVisualStyleBackColor = true;
            this.btRefund.Click += new System.EventHandler(this.btRefund_Click);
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
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(730, 435);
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
            this.userWait1.Size = new System.Drawing.Size(740, 456);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            // 
            // btRefundOK
            // 
            this.btRefundOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefundOK.Location = new System.Drawing.Point(378, 124);
            this.btRefundOK.Name = "btRefundOK";
            this.btRefundOK.Size = new System.Drawing.Size(84, 31);
            this.btRefundOK.TabIndex = 9;
            this.btRefundOK.Text = "二次确认";
            this.btRefundOK.UseVisualStyleBackColor = true;
            this.btRefundOK.Visible = false;
            this.btRefundOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // PosSqbPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 468);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosSqbPay";
            this.Padding = new System.Windows.Forms.Padding(3);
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
		/// Only the branch chosen by the sign of FAMOUNT builds the timer, so the rest of the form
		/// relies on OnLoad having run first.
		/// </summary>
		public override void OnLoad()
		{
			try
			{
                // The void button appears only when the system flag is set.
                btVoid.Visible =FM.GetSysFlg(3939);
                DataRow dr = DB.ExecuteDataRow("GetSqbPayLite", STOREID, STORENO, UserId);
                lbMemo.Text = Func.ConvertStr(dr["MEMO"]);

                // Dots become underscores before the number is shown or sent anywhere.
                MASTERID = MASTERID.Replace(".", "_");
                isScan = TYPENAME.EndsWith("扫码");

                if (FAMOUNT < 0)
                {
                    // Refund mode keeps only the refund tab.
                    tabMain.TabPages.Remove(tabPage1);
                    tabMain.TabPages.Remove(tabPage2);
                    // Selected again: Mono shows no page once the selected tabs are removed.
                    tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0;
                    tabRefund.Text = TYPENAME + "退款";
                    btRefundOK.Visible = true;

                    // timer_Tick writes its progress into lbPompt, so moving the label onto the
                    // refund tab makes that progress visible there.
                    if (!isScan)
                    {
                        lbPompt.Text = "";
                        tabRefund.Controls.Add(lbPompt);
                    }

                    // For example, "A.1,50.00,48.00" gives sa[0] = "A_1". When isScan is set, d is
                    // 50.00, and with FAMOUNT at -60 the refund is capped at -50. With two fields
                    // or fewer, the refund button is disabled.
                    string[] sa = ItemId > 0 ? DB.ExecuteScalar("GetOrigSqb", TableId, ItemId).Split(',') : ORIG;
                    if (sa.Length > 2)
                    {
                        sa[0] = sa[0].Replace(".", "_");
                        decimal d = Func.ConvertMoney(sa[isScan ? 1 : 2]);
                        if (d < Math.Abs(FAMOUNT)) FAMOUNT = -d;
                        lbOrig.Text = "原单：" + sa[0] + "　　　原单金额：" + Func.ToRMB(d);
                        lbOrig.Tag = sa;
                    }
                    else btRefund.Enabled = false;

                    // The 100 ms interval marks this first tick as the one-off focus pass handled
                    // by timer2_Tick.
                    timer = new System.Windows.Forms.Timer(components);
                    timer.Tick += new EventHandler(timer2_Tick);
                    timer.Interval = 100;
                    timer.Enabled = true;
                }
                else
                {
                    tabPage1.Text = TYPENAME;
                    if (!isScan)
                    {
                        txCode.Visible = false;
                        btPay.Text = "下单";
                        lbPompt.Text = "下单后请使用收钱吧机器收款";
                    }
                    tabMain.TabPages.Remove(tabPage2);
                    tabMain.TabPages.Remove(tabRefund);
                    txCode.Focus();

                    // The timer is created disabled and is enabled only after a "Timer" reply, or
                    // when btOK2 is clicked.
                    timer = new System.Windows.Forms.Timer(components);
                    timer.Tick += new EventHandler(timer_Tick);
                    timer.Interval = 1000;
                }

                lbDoc.Text = "单据编号：" + MASTERID;
                lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);
                // The handler is called once by hand so that the tab shown first gets its focus
                // setup.
                tabMain.SelectedIndexChanged += new EventHandler(tabMain_SelectedIndexChanged);
                tabMain_SelectedIndexChanged(tabMain, null);
			}
			catch(Exception exc)
			{
				// Any failure while loading warns and closes the dialog.
				ShowWarning(exc);
                Close();
			}
		}

        private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stopping the timer keeps ticks from querying after the form has closed.
            if (timer != null && timer.Enabled) timer.Enabled = false;
        }

        private void Form_SizeChanged(object sender, EventArgs e)
        {
            // Centers plMain and lifts it by a tenth of the form height. For example, a form 800
            // wide gives a left edge of (800 - 663) / 2 = 68.
            plMain.Left = (this.Width - plMain.Width) / 2;
            plMain.Top = (this.Height - plMain.Height) / 2 - this.Height / 10;
        } 
        
        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabMain.SelectedTab == tabPage1)
            {
                txCode.SelectAll(); txCode.Focus();
            }
            else if (tabMain.SelectedTab == tabPage2)
            {
            } 
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Uses the temporary-retail description only for that table with a positive ItemId, and
        /// otherwise the fixed text "商品".
        /// </summary>
        private string GetRetailInfo()
        {
            if (TableId == PosMain.TMPRETAIL && ItemId > 0)
                return DB.ExecuteScalar("TmpRetail_GetInfo", ItemId);
            else
                return "商品";
        }

        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                if (isScan && txCode.Text == "") Func.ThrowExp("请输入支付码！");
                // btOK sits at the same spot as btPay and takes its place. Because txCode_KeyDown
                // acts only while btPay is visible, a second Enter cannot submit the payment
                // twice.
                btPay.Visible = false; btOK.Visible = true; 
                btOK.Focus();
                

                JsonOut result = new JsonOut();
                // The first delegate makes the service call, and the second acts on the result it
                // stored.
                userWait1.RunAync(delegate
                {
                    object[] objs = new object[] { MASTERID, Func.ConvertInt(FAMOUNT * 100), txCode.Text, GetRetailInfo(), STOREID, STORENO, UserId };
                    result = PAYSQB("Pay", objs);
                }, ()=>
                {
                    if (result.success)
                    {
                        OKClose(result);
                    }
                    else
                    {
                        // A "Timer" scale means the payment is still pending, so waits is reset
                        // and polling starts.
                        if ("Timer".Equals(result.scale))
                        {
                            waits = 0; timer.Enabled = true;
                        }
                        else
                            ShowWarning(result.error);
                    }
                });
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
            }
        }

        private JsonOut PAYSQB(string query, params object[] args)
        {
            // Turns every exception into a reply that carries only an error, so callers need only
            // check success and the error field.
            try {
                return DB.PostHttp("PAYSQB", TYPENAME + "." + query, args);
            }
            catch (Exception exc)
            {
                return new JsonOut() { error = Func.GetErrMsg(exc) };
            }
        }

        private int waits;
        /// <summary>
        /// Every third tick queries the service, which at 1000 ms is every 3 seconds. btOK2 sets
        /// waits to -1, so its first tick reaches 0 and queries at once.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            waits++;
            lbPompt2.Text = lbPompt.Text = "等待" + TYPENAME + "确认..." + waits;
            if (waits % 3 == 0) btOK_Click(btOK, e);
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // An interval of 100 ms can only be the initial refund pass. After btRefund_Click sets
            // the interval to 1000, ticks go on to the ordinary polling.
            if (timer.Interval == 100)
            {
                timer.Enabled = false;
                btRefund.Focus();
            }
            else
            {
                timer_Tick(sender, e);
            }
        }

        private void btVoid_Click(object sender, EventArgs e)
        {
            // The confirmation text depends on whether this is a code-scan payment or an
            // order-only one.
            string msg = isScan ? "确定要撤销本次支付，撤销后当前单号作废，需要跳号。" : "POS机中未支付的订单可以取消，撤销后当前单号作废，需要跳号。"  ;
            if (ShowQuestion(msg))
            {
                JsonOut rst = new JsonOut();
                userWait1.RunAync(delegate
                {
                    rst = PAYSQB("Void",MASTERID, STOREID, STORENO, UserId);
                }, ()=>
                {
                    if (rst.success)
                    {
                        // The timer is stopped before closing, so a poll that is still pending
                        // cannot report afterwards.
                        timer.Enabled = false;
                        ShowMessage("撤单成功，还要支付请先跳号！");
                        Close();
                    }
                    else
                        ShowWarning("撤单失败，可以使用跳号：" + rst.error);
                });
            }
        }

        /// <summary>
        /// Called by the polling ticks, by btCheck and by btRefundOK, and it makes the query
        /// directly rather than through userWait1.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                JsonOut result = new JsonOut();
                object[] objs = new object[] { MASTERID, STOREID, STORENO,  UserId };
                result = PAYSQB("Query",objs);

                string s;
                if (result.success)
                {
                    // The paid amount in cents must equal the amount of this sale. A mismatch only
                    // shows a message, and polling goes on.
                    if (Func.ConvertInt(result.scale) != Func.ConvertInt(FAMOUNT * 100))
                        lbPompt2.Text = lbPompt.Text = s = "已支付金额和本单金额不符，请检查";
                    else
                        OKClose(result);
                }
                else if (!Func.IsNull(result.scale))
                {
                    lbPompt2.Text = lbPompt.Text = s = result.scale;
                }
                else if (!Func.IsNull(result.error))
                {
                    // An error stops polling and warns.
                    timer.Enabled = false;
                    lbPompt2.Text = lbPompt.Text = s = result.error;
                    ShowWarning("订单异常：" + result.error);
                }
                else
                {
                    lbPompt.Text = lbPompt2.Text = s = "订单操作中";
                }
            }
            catch (Exception exc)
            {
                ShowWarning(exc);
            }
        }

        /// <summary>
        /// Stops polling, keeps the reply's error text as payway_name, and ends the dialog with OK.
        /// </summary>
        private void OKClose(JsonOut result)
        {
            timer.Enabled = false;
            payway_name = result.error;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter submits only while btPay is visible, which blocks a second submit after a
            // payment has started.
            if (e.KeyCode == Keys.Return && btPay.Visible)
            {
                btPay_Click(btPay, e);
            }
        }

        private void btRefund_Click(object sender, EventArgs e)
        {
            try
            {
                if (ShowQuestion("确定要退款 " + Func.ToRMB(FAMOUNT) + "？"))
                {
                    JsonOut result = new JsonOut();
                    userWait1.RunAync(delegate
                    {
                        string[] sa = (string[])lbOrig.Tag;
                        // Sends the original order number and the refund as positive cents. A
                        // FAMOUNT of -50 is sent as 5000.
                        object[] objs = new object[] { sa[0], MASTERID, Func.ConvertInt(-FAMOUNT * 100), STOREID, STORENO, UserId };
                        result = PAYSQB("Refund", objs);
                    }, () =>
                    {
                        if (result.success)
                        {
                            btRefund.Visible = false;
                            ShowMessage("退款成功！");
                            this.DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            if ("Timer".Equals(result.scale))
                            {
                                // The 1000 ms interval makes timer2_Tick pass every tick on to
                                // timer_Tick polling. Hiding the refund button blocks a second
                                // refund.
                                waits = 0; timer.Enabled = true;
                                timer.Interval = 1000;
                                timer.Enabled = true;
                                btRefund.Visible = false;
                            }
                            else
                                ShowWarning("退款失败，" + Func.ConvertStr(result.error));
                        }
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
            // Because of -1, the first tick brings waits to 0, which is divisible by 3, so the
            // first tick queries at once.
            waits = -1;
            timer.Enabled = true;
        }

        private void btPrint_Click(object sender, EventArgs e)
        {
            // StandardPrintController prints without showing a progress dialog.
            printDocument1.PrintController = new System.Drawing.Printing.StandardPrintController();
            // The configured printer is used when its name is valid, and otherwise the user picks
            // one in a print dialog.
            printDocument1.PrinterSettings.PrinterName = FM.GetSysVar(3900);
            bool valid = printDocument1.PrinterSettings.IsValid;
            if (!valid)
            {
                System.Windows.Forms.PrintDialog pd = new System.Windows.Forms.PrintDialog();
                pd.Document = printDocument1;
                valid = pd.ShowDialog() == DialogResult.OK;
            }

            if (valid)
            {
                try
                {
                    printDocument1.Print();
                }
                catch(Exception )
                {
                    printDocument1.PrintController.OnEndPrint(printDocument1, new System.Drawing.Printing.PrintEventArgs());
                }
            }
        }

        private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
           // Prints the QR image at (20, 20) on a single page.
           e.Graphics.DrawImage(pbQR.Image, 20, 20);
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            // A manual query, offered after confirmation, for when the payment went through but
            // the sale was not submitted.
            if (ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。"))
            {
                btOK_Click(sender, e);
            }
        }
	}
}
