namespace Normetro.Frame.WinUI
{
    partial class PosGHPay
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosGHPay));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plMain = new System.Windows.Forms.Panel();
            this.lbMemo = new System.Windows.Forms.Label();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btCheck = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.txCode = new System.Windows.Forms.TextBox();
            this.lbPompt = new System.Windows.Forms.Label();
            this.btPay = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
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
            this.gbMain.SuspendLayout();
            this.plMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabPage1.SuspendLayout();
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
            this.gbMain.Text = "农信支付";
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
            this.lbMemo.Location = new System.Drawing.Point(187, 36);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new System.Drawing.Size(0, 19);
            this.lbMemo.TabIndex = 4;
            // 
            // tabMain
            // 
            this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabMain.Controls.Add(this.tabPage1);
            this.tabMain.Controls.Add(this.tabRefund);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabMain.Location = new System.Drawing.Point(0, 150);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(663, 244);
            this.tabMain.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
            this.tabPage1.Controls.Add(this.btCheck);
            this.tabPage1.Controls.Add(this.btCancel);
            this.tabPage1.Controls.Add(this.txCode);
            this.tabPage1.Controls.Add(this.lbPompt);
            this.tabPage1.Controls.Add(this.btPay);
            this.tabPage1.Controls.Add(this.btOK);
            this.tabPage1.Location = new System.Drawing.Point(4, 33);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(655, 207);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "刷卡支付";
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
            this.lbPompt.Size = new System.Drawing.Size(294, 19);
            this.lbPompt.TabIndex = 0;
            this.lbPompt.Text = "输入支付码，如需刷卡直接回车";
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
            this.tabRefund.Text = "退款";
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
            this.panel2.Location = new System.Drawing.Point(0, 83);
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
            this.pictureBox1.Size = new System.Drawing.Size(663, 83);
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
            // PosGHPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 468);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosGHPay";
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
            this.tabRefund.ResumeLayout(false);
            this.tabRefund.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label lbAmt;
        private System.Windows.Forms.Label lbDoc;
        private System.Windows.Forms.Label lbPompt;
        protected System.Windows.Forms.TextBox txCode;
        protected System.Windows.Forms.Button btPay;
        protected System.Windows.Forms.Button btCancel;
        protected System.Windows.Forms.Button btOK;
        private System.Windows.Forms.TabPage tabRefund;
        protected System.Windows.Forms.Button btCancel2;
        private System.Windows.Forms.Label lbOrig;
        protected System.Windows.Forms.Button btRefund;
        protected System.Windows.Forms.Button btRefundChk;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.Label lbMemo;
        private System.Windows.Forms.PictureBox pictureBox1;
        protected System.Windows.Forms.Button btCheck;
        private System.Windows.Forms.GroupBox gbMain;
    }
}
