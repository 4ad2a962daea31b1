/*
 * Runs a card or scan-code payment for one retail document through a native terminal library, and
 * reverses it when the amount is negative. The caller fills the public fields first. OnLoad then
 * picks the payment or refund tab from the sign of FAMOUNT and, for a refund, loads the original
 * sale into ORIG. Each button builds a fixed-width request text with GetStrIn or GetStrIn4O2O,
 * passes it to CreditTrans and hands the reply to DealReturn. DealReturn parses the reply with
 * ReturnInfo, writes the outcome to the tmpretail row ItemId, prints the receipt file through
 * TextFilePrinter and closes with OK. The o2o flag, derived from TYPENAME, chooses between
 * card-style and scan-code requests on every path.
 */
namespace Normetro.Frame.WinUI {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Text;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Web;
    using System.Web.Security;
    using Normetro.Frame.Common;

    /// <summary>
    /// A modal form whose DialogResult tells the caller the outcome: OK only after DealReturn sees
    /// a successful reply, Cancel from either cancel button.
    /// </summary>
    public class PosMisPay : FormBase {
        private System.Windows.Forms.Panel plChild;

        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.PictureBox pictureBox1;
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
        protected System.Windows.Forms.Button btRePrint;
        protected System.Windows.Forms.Button btOK;
        private System.Windows.Forms.TabPage tabRefund;
        protected System.Windows.Forms.Button btCancel2;
        private System.Windows.Forms.Label lbOrig;
        protected System.Windows.Forms.Button btRefund;

        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.TextBox lbQR;
        /// <summary>
        /// 原单主单据编号
        /// </summary>
        private string ORIGDOC;
        /// <summary>
        /// 原单实际支付金额
        /// </summary>
        private decimal ORIGAMT;
        /// <summary>
        /// Id of the tmpretail row that DealReturn updates. For a refund, a positive value also
        /// makes OnLoad fetch ORIG from the database instead of using the ORIG the caller passed.
        /// </summary>
        public int ItemId;
        /// <summary>
        /// Copied into POS_NO by OnLoad and sent as the first 10-character field of every request.
        /// </summary>
        public string STORE;
        public string MASTERID;
        /// <summary>
        /// Its sign selects the mode: below zero is a refund, zero or above is a payment. AMT and
        /// AMTRET turn it into whole hundredths for the request.
        /// </summary>
        public Decimal FAMOUNT;
        public Decimal COUPON;
        /// <summary>
        /// The original sale as seven comma-separated parts. The code reads index 0 (document), 1
        /// or 2 (amount), 4, 5 and 6, so OnLoad accepts exactly seven.
        /// </summary>
        public string[] ORIG;
        /// <summary>
        /// Shown as the button and group caption. If it contains "扫码", the form works in scan-code
        /// (o2o) mode.
        /// </summary>
        public string TYPENAME;
        public bool o2o;
        private string POS_NO = "";
        /// <summary>
        /// Taken from the logged-in user when the form is constructed, and sent as the 10-character
        /// operator field of every request.
        /// </summary>
        private string TELLER_NO = FormBase.User.UserCode;

        /// <summary>
        /// The native call takes the request text in strin and writes the reply into strout.
        /// Callers give strout a capacity of 2048 and judge the outcome from the reply's response
        /// code, not from the returned int.
        /// </summary>
        [DllImport("bankpos\\BankPos.dll", EntryPoint = "CreditTrans")]
        private static extern int CreditTrans(StringBuilder strin, StringBuilder strout);

        public PosMisPay() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Designer-built layout with both a payment tab and a refund tab. OnLoad removes whichever
        /// one the current amount does not need.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosMisPay));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plMain = new System.Windows.Forms.Panel();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btCancel = new System.Windows.Forms.Button();
            this.btRePrint = new System.Windows.Forms.Button();
            this.txCode = new System.Windows.Forms.TextBox();
            this.lbPompt = new System.Windows.Forms.Label();
            this.btPay = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.lbQR = new System.Windows.Forms.TextBox();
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
            this.gbMain.Text = "支付";
            // 
            // plMain
            // 
            this.plMain.Controls.Add(this.tabMain);
            this.plMain.Controls.Add(this.panel2);
            this.plMain.Controls.Add(this.pictureBox1);
            this.plMain.Location = new System.Drawing.Point(33, 34);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(663, 394);
            this.plMain.TabIndex = 2;
            // 
            // tabMain
            // 
            this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabMain.Controls.Add(this.tabPage1);
            this.tabMain.Controls.Add(this.tabRefund);
            this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabMain.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabMain.Location = new System.Drawing.Point(0, 146);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(663, 248);
            this.tabMain.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
            this.tabPage1.Controls.Add(this.btCancel);
            this.tabPage1.Controls.Add(this.btRePrint);
            this.tabPage1.Controls.Add(this.txCode);
            this.tabPage1.Controls.Add(this.lbPompt);
            this.tabPage1.Controls.Add(this.btPay);
            this.tabPage1.Controls.Add(this.btOK);
            this.tabPage1.Controls.Add(this.lbQR);
            this.tabPage1.Location = new System.Drawing.Point(4, 33);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(655, 211);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "扫码支付";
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
            // btRePrint
            // 
            this.btRePrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRePrint.Location = new System.Drawing.Point(406, 119);
            this.btRePrint.Name = "btRePrint";
            this.btRePrint.Size = new System.Drawing.Size(78, 31);
            this.btRePrint.TabIndex = 6;
            this.btRePrint.Text = "补打签购单";
            this.btRePrint.UseVisualStyleBackColor = true;
            this.btRePrint.Click += new System.EventHandler(this.btRePrint_Click);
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
            this.btPay.Size = new System.Drawing.Size(100, 50);
            this.btPay.TabIndex = 4;
            this.btPay.Text = "扫码支付";
            this.btPay.UseVisualStyleBackColor = true;
            this.btPay.Click += new System.EventHandler(this.btPay_Click);
            // 
            // btOK
            // 
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(215, 119);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(84, 31);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "查询";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // lbQR
            // 
            this.lbQR.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lbQR.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbQR.Location = new System.Drawing.Point(450, 170);
            this.lbQR.Name = "lbQR";
            this.lbQR.Size = new System.Drawing.Size(300, 16);
            this.lbQR.TabIndex = 0;
            // 
            // tabRefund
            // 
            this.tabRefund.BackColor = System.Drawing.SystemColors.Window;
            this.tabRefund.Controls.Add(this.btCancel2);
            this.tabRefund.Controls.Add(this.lbOrig);
            this.tabRefund.Controls.Add(this.btRefund);
            this.tabRefund.Location = new System.Drawing.Point(4, 33);
            this.tabRefund.Name = "tabRefund";
            this.tabRefund.Size = new System.Drawing.Size(655, 232);
            this.tabRefund.TabIndex = 2;
            this.tabRefund.Text = "退货";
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
            this.panel2.Location = new System.Drawing.Point(0, 79);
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
            this.pictureBox1.Size = new System.Drawing.Size(663, 79);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(730, 435);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(740, 456);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // PosMisPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 468);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosMisPay";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.SizeChanged += new System.EventHandler(this.Form_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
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

        /// <summary>
        /// Must run after the caller has set STORE, TYPENAME, MASTERID, FAMOUNT and, for refunds,
        /// ItemId or ORIG. A null TYPENAME or MASTERID throws here before any tab is chosen.
        /// </summary>
        public override void OnLoad() {
            POS_NO = STORE;
            this.o2o = this.TYPENAME.Contains("扫码");
            this.btPay.Text = this.TYPENAME;
            this.gbMain.Text = this.TYPENAME;
            // Dots in the document number become underscores, and ORIG[0] gets the same treatment
            // below, so both show in one consistent form.
            this.MASTERID = MASTERID.Replace(".", "_");
            if (this.FAMOUNT < 0) {
                this.tabMain.TabPages.Remove(this.tabPage1);
                this.tabMain.SelectedIndex = -1; this.tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
                try {
                    // With ItemId at zero or below, the caller's ORIG is used as is. Otherwise the
                    // stored procedure's single string is split on commas.
                    this.ORIG = ItemId <= 0 ? ORIG : DB.ExecuteScalar("TmpRetail_GetOrigMIS", ItemId).Split(',');
                    if (this.ORIG.Length == 7) {
                        this.ORIG[0] = this.ORIG[0].Replace(".", "_");
                        this.ORIGDOC = this.ORIG[0];
                        // Scan-code refunds take the amount from ORIG[2] and card refunds from
                        // ORIG[1]. This is only the displayed original amount; the refund request
                        // itself sends AMTRET.
                        this.ORIGAMT = o2o ? this.ORIG[2].ConvertMoney() : this.ORIG[1].ConvertMoney();
                        this.lbOrig.Text = "原单：" + ORIG[0] + "\r\n\r\n原单金额：" + this.ORIGAMT.ToRMB();
                        this.tabRefund.Text = this.btRefund.Text = "退货";
                        this.AcceptButton = this.btRefund;
                    } else {
                        Func.ThrowExp("未获取原单信息！");
                        this.btRefund.Enabled = false;
                    }
                }
                catch (Exception e) {
                    // Any failure while loading the original sale, including a wrong part count,
                    // shows the message and closes the form, so no refund can start without
                    // ORIGDOC and ORIGAMT.
                    this.ShowWarning(e);
                    this.Close();
                    return;
                }
            } else {
                this.tabMain.TabPages.Remove(this.tabRefund);
                this.tabPage1.Text = TYPENAME;
                if (o2o) {
                    this.txCode.Focus();
                } else {
                    // In card mode the payment tab keeps only the pay, cancel and reprint buttons.
                    // The code box and the query button apply only to scan-code payment.
                    this.lbPompt.Visible = this.txCode.Visible = this.btOK.Visible = this.btRefund.Visible = false;
                }
            }
            this.lbDoc.Text = "单据编号：" + MASTERID;
            this.lbAmt.Text = "金额：" + FAMOUNT.ToRMB();
            // The handler is attached only after the tabs have been removed, then called once by
            // hand so the code box gets focus when the payment tab is the one left.
            this.tabMain.SelectedIndexChanged += new EventHandler(this.tabMain_SelectedIndexChanged);
            tabMain_SelectedIndexChanged(this.tabMain, null);
        }

        /// <summary>
        /// Centres plMain horizontally and raises it by a tenth of the form height. Example: form
        /// 752×800 with panel 663×394 gives Left (752-663)/2 = 44 and Top (800-394)/2 - 80 = 123.
        /// </summary>
        private void Form_SizeChanged(object sender, EventArgs e) {
            this.plMain.Left = (this.Width - this.plMain.Width) / 2;
            this.plMain.Top = (this.Height - this.plMain.Height) / 2 - this.Height / 10;
        }

        /// <summary>
        /// Only the payment tab needs focus handling: returning to it selects any code already
        /// typed, so a new scan replaces it.
        /// </summary>
        private void tabMain_SelectedIndexChanged(object sender, EventArgs e) {
            if (this.tabMain.SelectedTab == this.tabPage1) {
                this.txCode.SelectAll();
                this.txCode.Focus();
            }
        }

        private void btCancel_Click(object sender, EventArgs e) {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btPay_Click(object sender, EventArgs e) {
            try {
                // The button is hidden while the blocking terminal call runs, so a second click
                // cannot send a second charge. It reappears after DealReturn returns or the attempt fails.
                this.btPay.Visible = false;
                // Stays empty only if neither branch below runs. Each branch replaces it with a
                // fresh request text.
                StringBuilder strInput = new StringBuilder();
                if (this.o2o) {
                    // With no code typed, an "X" request in active mode asks the terminal for a
                    // temporary order number. That number is put in the code box and then used for
                    // the "C" request below.
                    if (this.txCode.Text == "") {
                        StringBuilder strin = GetStrIn4O2O(POS_NO, this.TELLER_NO, "X", AMT, "001", string.Empty, true);
                        StringBuilder strout = new StringBuilder(2048);
                        CreditTrans(strin, strout);

                        ReturnInfo ri = new ReturnInfo(strout.ToString());
                        this.txCode.Text = ri.TEMPORDERNO;
                    }
                    string orderNo = this.txCode.Text;
                    // Reached when neither the operator nor the terminal supplied an order number.
                    // The throw lands in the catch below, which shows the message and restores the
                    // button.
                    if (orderNo == "") Func.ThrowExp("请输入支付码");
                    strInput = GetStrIn4O2O(POS_NO, this.TELLER_NO, "C", AMT, "005", orderNo, false);
                } else {
                    // A card payment sends only the 39-character base record, with payment method
                    // "001".
                    strInput = GetStrIn(POS_NO, this.TELLER_NO, "C", AMT, "001");
                }
                System.Text.StringBuilder strOutput = new StringBuilder(2048);
                PosMisPay.CreditTrans(strInput, strOutput);

                // DealReturn catches its own errors, so a parse failure or a database error there
                // is shown from inside it and does not reach the catch below.
                this.DealReturn(strOutput.ToString());
                this.btPay.Visible = true;
            }
            catch (Exception ex) {
                this.ShowWarning(ex);
                this.btPay.Visible = true;
            }
        }

        /// <summary>
        /// Amount in hundredths as digits, which the request builders left-pad with zeros to 12.
        /// Example: FAMOUNT 12.34 gives 1234, sent as "000000001234".
        /// </summary>
        private string AMT {
            get {
                return Func.ConvertInt(FAMOUNT * 100).ToString();
            }
        }
        /// <summary>
        /// Refund amount: FAMOUNT is negative in refund mode, so negating it gives a positive
        /// count. Example: -12.34 gives "1234".
        /// </summary>
        private string AMTRET {
            get {
                return Func.ConvertInt(-FAMOUNT * 100).ToString();
            }
        }

        /// <summary>
        /// Shared by pay, query and refund. A reply shorter than the slices ReturnInfo reads throws
        /// here and is shown as a warning, with nothing saved or printed.
        /// </summary>
        private void DealReturn(string s) {
            try {
                ReturnInfo ri = new ReturnInfo(s);
                string RESPONECODE = ri.RESPONECODE;
                string CARDNO = ri.CARDNO;
                string DEALTYPE = ri.DEALTYPE;
                string AMOUNT = ri.AMOUNT;
                string BANKCODE = ri.BANKCODE;
                string PAYurType = ri.DEALTYPE;
                string PAYTYPE = ri.PAYTYPE;
                string BILLNO = ri.BILLNO;
                string AUTHNO = ri.AUTHNO;
                string DOCNO = ri.DOCNO;
                string BATCHNO = ri.BATCHNO;
                string ODEALDATE = ri.ODEALDATE;
                string REFNO = ri.REFNO;
                string MISORDERNO = ri.MISORDERNO;
                string ORDERNO = ri.ORDERNO;
                string MID = ri.MID;
                string TID = ri.TID;

                // The reply amount is in hundredths. If ConvertMoney yields 1234, amt is "12.34",
                // which is the form stored inside authInfo.
                string amt = (AMOUNT.ConvertMoney() / 100).ToString("0.00");
                // Only response code "00" counts as success. Any other code leaves the form open,
                // so the operator can retry or cancel.
                if (RESPONECODE == "00") {
                    string authInfo;
                    if (this.o2o) {
                        // Scan-code record: merchant, terminal, deal type, amount, date, order
                        // numbers, POS and operator, joined with "|". mistype 2 marks this kind of
                        // row.
                        authInfo = MID + "|" + TID + "|" + DEALTYPE + "|" + amt + "|" + ODEALDATE + "|" + ORDERNO + "|" + MISORDERNO + "|" + POS_NO + "|" + TELLER_NO;
                        DB.ExecuteScalarStr("update tmpretail set refno=:1,traceNo=:2,orderno=:3,misout=:4,mistype=2 where id=:5",ODEALDATE, DOCNO, ORDERNO, authInfo, ItemId);
                    } else {
                        authInfo = MID + "|" + TID + "|" + CARDNO + "|" + DEALTYPE + "|" + amt + "|" + ODEALDATE + "|" + REFNO + "|" + POS_NO + "|" + TELLER_NO;
                        // mistype 1 marks a card payment. orderno stores
                        // BILLNO|AUTHNO|DOCNO|BATCHNO|REFNO, the pipe-joined string the refund
                        // path later reads back from ORIG[6].
                        DB.ExecuteScalarStr("update tmpretail set refno=:1,traceNo=:2,orderno=:3,misout=:4,mistype=1 where id=:5", ODEALDATE, DOCNO, BILLNO + "|" + AUTHNO + "|" + DOCNO + "|" + BATCHNO + "|" + REFNO, authInfo, ItemId);
                    }
                    // Printing comes after the database update, so the sale is recorded even if
                    // the receipt file is missing. The dialog then closes with OK whatever the
                    // printer did.
                    DoPrint();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                } else {
                    this.ShowWarning("交易失败");
                }
            }
            catch (Exception ex) {
                this.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Asks the terminal for a reprint ("P" with a zero amount) and then prints the same
        /// receipt file that DoPrint uses after a sale. If the native call throws, nothing is
        /// printed.
        /// </summary>
        private void btRePrint_Click(object sender, EventArgs e) {
            StringBuilder strInput = GetStrIn(POS_NO, this.TELLER_NO, "P", "000000000000", "001");
            System.Text.StringBuilder strOutput = new StringBuilder(2048);
            try { PosMisPay.CreditTrans(strInput, strOutput); } catch (Exception ex) { this.ShowWarning(ex); return; }
            DoPrint();
        }
        /// <summary>
        /// Reads bankpos\toprint.txt under the process's current directory, not under the
        /// executable's folder, so the working directory decides which file is used.
        /// </summary>
        private void DoPrint() {
            string path = System.Environment.CurrentDirectory;
            string filename = path + "\\bankpos\\toprint.txt";
            if (File.Exists(filename)) {
                if (System.IO.File.Exists(filename)) {
                    TextFilePrinter printer = new TextFilePrinter(filename);
                    printer.Print();
                } else {
                    this.ShowWarning("最后一笔交易小票不存在");
                }
            } else {
                this.ShowWarning("消费小票不存在");
            }
        }

        /// <summary>
        /// Refund path, reachable only when OnLoad has loaded ORIG. The button is hidden while the
        /// blocking call runs and is shown again in the catch if anything throws.
        /// </summary>
        private void btRefund_Click(object sender, EventArgs e) {
            try {
            if (this.ShowQuestion("确定要退货？")) {
                this.btRefund.Visible = false;
                System.Text.StringBuilder strInput = new StringBuilder();
                string BATCHNO = "";
                string CARNO = "";
                string REFNO = "";
                string BILLNO = "";
                string AUTHNO = "";
                string DOCNO = "";
                string urpay = "";
                string orderNo = "";
                if (!this.o2o) {
                    CARNO = this.ORIG[5];
                    // ORIG[6] must split into at least five pipe-separated parts, or the indexing
                    // below throws; the warning below shows it.
                    string[] parts = Func.Split(this.ORIG[6], "|");
                    BILLNO = parts[0];
                    AUTHNO = parts[1];
                    DOCNO = parts[2];
                    BATCHNO = parts[3];
                    REFNO = parts[4];
                    // Card refunds append the original identifiers straight after the 39-character
                    // base record with no separators. CARNO (ORIG[5]) sits between AUTHNO and
                    // DOCNO, which differs from the order they are stored in.
                    strInput = GetStrIn(POS_NO, TELLER_NO, "R", AMTRET, "001");
                    strInput.Append(BILLNO + AUTHNO + CARNO + DOCNO + BATCHNO + REFNO);
                } else {
                    orderNo = this.ORIG[4];
                    urpay = this.ORIG[6];
                    // Scan-code refunds pass ORIG[6] as the order number, which fills the 30- and
                    // 40-character order fields of the O2O request.
                    strInput = GetStrIn4O2O(POS_NO, TELLER_NO, "R", AMTRET, "005", urpay, false);
                }
                System.Text.StringBuilder strOutput = new StringBuilder(2048);
                PosMisPay.CreditTrans(strInput, strOutput);
                this.DealReturn(strOutput.ToString());
            }
            }
            catch (Exception ex) {
                // A missing terminal library (bankpos\BankPos.dll) ends here too.
                this.btRefund.Visible = true;
                this.ShowWarning(ex);
            }
        }
        /// <summary>
        /// Looks up a scan payment that has already been made. An empty scan falls back to the same
        /// "X" temporary-order request used by btPay_Click before querying with "Q".
        /// </summary>
        private void btOK_Click(object sender, EventArgs e) {
            try {
                InputBox ib = new InputBox();
                ib.Label = "请扫描已支付的商户编号条形码";
                if (ib.Open()) {
                    string MISORDERNO = ib.Value;
                    if (MISORDERNO == "") {
                        StringBuilder strin = GetStrIn4O2O(POS_NO, this.TELLER_NO, "X", AMT, "001", string.Empty, true);
                        StringBuilder strout = new StringBuilder(2048);
                        PosMisPay.CreditTrans(strin, strout);

                        ReturnInfo ri = new ReturnInfo(strout.ToString());
                        MISORDERNO = ib.Value = ri.TEMPORDERNO;
                    }
                    if (MISORDERNO == "") Func.ThrowExp("请输入支付码");

                    // Refuses an order number that a completed retail document (status 2) of this
                    // company already holds, so one payment cannot settle two documents.
                    string _masterid =  DB.ExecuteScalarStr("select max(masterid) from busretail where cid=:1 and orderNo=:2 and status=2", CID, MISORDERNO);
                    if (!_masterid.IsNull()) Func.ThrowExp("商户单号已用于零售单 " + _masterid);
                    StringBuilder strInput = GetStrIn4O2O(POS_NO, this.TELLER_NO, "Q", AMT, "005", MISORDERNO, false);
                    System.Text.StringBuilder strOutput = new StringBuilder(2048);
                    PosMisPay.CreditTrans(strInput, strOutput);
                    this.DealReturn(strOutput.ToString());
                }
            }
            catch (Exception ex) {
                this.ShowWarning(ex);
            }
        }

        /// <summary>
        /// Closes with OK after a success message, without printing or saving anything itself.
        /// </summary>
        private void OKClose() {
            ShowMessage("支付成功");
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Enter in the code box acts as the pay button, so a barcode scanner that ends with Enter
        /// starts the payment straight after the scan.
        /// </summary>
        private void txCode_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Return) {
                btPay_Click(btPay, e);
            }
        }

        #region 接口
        /// <summary>
        /// O2O返回信息
        /// </summary>
        public class ReturnInfo {
            private string responecode;
            private string cardno;
            private string dealtype;
            private string amount;
            private string bankcode;
            private string paytype;
            private string billno;
            private string authno;
            private string docno;
            private string batchno;
            private string odealdate;
            private string refno;
            private string temporderno;
            private string orderno;
            private string misorderno;
            private string mid;
            private string tid;

            /// <summary>
            /// 解析返回值对象
            /// </summary>
            public ReturnInfo(string strOutput) {
                // The reply is fixed-width: code 0–1, card 2–20, deal type 21, amount 22–33, bank
                // 34–37, pay type 38–43, bill 44–49, auth 50–55, doc 56–61, batch 62–67, date
                // 68–81, reference 82–93, merchant 130–144, terminal 145–152, order 153–192 and
                // 193–232. A reply under 233 characters throws ArgumentOutOfRangeException.
                this.responecode = strOutput.Substring(0, 2).Trim();//应答码
                this.cardno = strOutput.Substring(2, 19).Trim();
                this.dealtype = strOutput.Substring(21, 1).Trim();//交易类型
                this.amount = strOutput.Substring(22, 12).Trim();
                this.bankcode = strOutput.Substring(34, 4).Trim();
                this.paytype = strOutput.Substring(38, 6).Trim();
                this.billno = strOutput.Substring(44, 6).Trim();
                this.authno = strOutput.Substring(50, 6).Trim();
                this.docno = strOutput.Substring(56, 6).Trim();
                this.batchno = strOutput.Substring(62, 6).Trim();
                this.odealdate = strOutput.Substring(68, 14).Trim();

                this.refno = strOutput.Substring(82, 12).Trim();
                this.temporderno = strOutput.Substring(153, 40).Trim();
                this.orderno = strOutput.Substring(193, 40).Trim();
                // Reads the same 153–192 slice as temporderno, so TEMPORDERNO and MISORDERNO
                // always hold equal values.
                this.misorderno = strOutput.Substring(153, 40).Trim();
                this.mid = strOutput.Substring(130, 15).Trim();
                this.tid = strOutput.Substring(145, 8).Trim();
            }

            public string RESPONECODE {
                get {
                    return responecode;
                }
                set {
                    this.responecode = value;
                }
            }
            public string CARDNO {
                get {
                    return cardno;
                }
                set {
                    this.cardno = value;
                }
            }
            public string DEALTYPE {
                get {
                    return dealtype;
                }
                set {
                    this.dealtype = value;
                }
            }
            public string AMOUNT {
                get {
                    return amount;
                }
                set {
                    this.amount = value;
                }
            }
            public string BANKCODE {
                get {
                    return bankcode;
                }
                set {
                    this.bankcode = value;
                }
            }
            public string PAYTYPE {
                get {
                    return paytype;
                }
                set {
                    this.paytype = value;
                }
            }
            public string BILLNO {
                get {
                    return billno;
                }
                set {
                    this.billno = value;
                }
            }
            public string AUTHNO {
                get {
                    return authno;
                }
                set {
                    this.authno = value;
                }
            }
            public string DOCNO {
                get {
                    return docno;
                }
                set {
                    this.docno = value;
                }
            }
            public string BATCHNO {
                get {
                    return batchno;
                }
                set {
                    this.batchno = value;
                }
            }

            public string ODEALDATE {
                get {
                    return odealdate;
                }
                set {
                    this.odealdate = value;
                }
            }
            public string REFNO {
                get {
                    return refno;
                }
                set {
                    this.refno = value;
                }
            }
            public string TEMPORDERNO {
                get {
                    return temporderno;
                }
                set {
                    this.temporderno = value;
                }
            }
            public string ORDERNO {
                get {
                    return orderno;
                }
                set {
                    this.orderno = value;
                }
            }
            public string MISORDERNO {
                get {
                    return misorderno;
                }
                set {
                    this.misorderno = value;
                }
            }
            public string MID {
                get {
                    return mid;
                }
                set {
                    this.mid = value;
                }
            }
            public string TID {
                get {
                    return tid;
                }
                set {
                    this.tid = value;
                }
            }
        }
        #endregion

        #region O2O

        /// <summary>
        /// Builds the scan-code request: the 39-character base record, then 50 blank characters,
        /// then a 30-character and a 40-character order field, then 40 more blanks. With an order
        /// number of 30 characters or fewer the text is 199 characters long.
        /// </summary>
        private static StringBuilder GetStrIn4O2O(string strKTH, string strCZYH, string strDealType, string strFamount, string strPayMethod, string orderNo, bool isO2OActive) {
            StringBuilder strIn = new System.Text.StringBuilder();
            // Example: POS "S01" becomes "S01" followed by 7 spaces. All short fields are
            // right-padded with spaces, except the amount, which is left-padded with zeros.
            if (!(strKTH.Length > 10))
                strIn.Append(strKTH)
                        .Append(' ', 10 - strKTH.Length);                   //前10位，不足的填充空格

            if (!(strCZYH.Length > 10))
                strIn.Append(strCZYH)
                    .Append(' ', 10 - strCZYH.Length);
            strIn.Append(strDealType);

            if (!(strFamount.Length > 12))
                strIn.Append('0', 12 - strFamount.Length)
                    .Append(strFamount);           //金额使用统一12位，前面0填充

            if (!(strPayMethod.Length > 6))
                strIn.Append(strPayMethod)
                    .Append(' ', 6 - strPayMethod.Length);
            #region
            // These blanks have the same widths as the bill, auth, doc, batch, date and reference
            // slices that ReturnInfo reads from replies (6, 6, 6, 6, 14, 12).
            strIn.Append(' ', 6);
            strIn.Append(' ', 6);
            strIn.Append(' ', 6);
            strIn.Append(' ', 6);
            strIn.Append(' ', 14);
            strIn.Append(' ', 12);
            #endregion
            // Active mode (isO2OActive) leaves both order fields blank. Otherwise the same order
            // number fills the 30-character field and then again the 40-character field.
            if (isO2OActive) {
                strIn.Append(' ', 30);
            } else {
                if (!string.IsNullOrEmpty(orderNo)) {
                    if (!(orderNo.Length > 30)) {
                        strIn.Append(orderNo).Append(' ', 30 - orderNo.Length);
                    } else {
                        strIn.Append(orderNo);
                    }
                } else {
                    strIn.Append(' ', 30);
                }
            }
            #region
            if (isO2OActive)
                strIn.Append(' ', 40);
            else {
                if (!(orderNo.Length > 40))
                    strIn.Append(orderNo).Append(' ', 40 - orderNo.Length);
                else
                    strIn.Append(orderNo);
            }
            strIn.Append(' ', 40);
            #endregion

            return strIn;
        }

        #endregion
        #region 公共
        /// <summary>
        /// 基础传参信息
        /// </summary>
        /// <param name="strKTH">机台号（长度不足10字符则右补空格）</param>
        /// <param name="strCZYH">操作员号</param>
        /// <param name="strDealType">操作类型（消费、查询等）</param>
        /// <param name="strFamount">传参金额</param>
        /// <param name="strPayMethod">支付方式（支付宝 微信 银行卡等）</param>
        private static StringBuilder GetStrIn(string strKTH, string strCZYH, string strDealType, string strFamount, string strPayMethod) {
            // Base record of 39 characters: POS 10, operator 10, one deal-type letter, amount 12,
            // payment method 6. Example: "S01", "T1", "C", "1234", "001" give "S01" + 7 spaces,
            // "T1" + 8 spaces, "C", "000000001234", "001" + 3 spaces.
            StringBuilder strIn = new System.Text.StringBuilder();
            if (!(strKTH.Length > 10))
                strIn.Append(strKTH)
                        .Append(' ', 10 - strKTH.Length);                   //前10位，不足的填充空格

            if (!(strCZYH.Length > 10))
                strIn.Append(strCZYH)
                    .Append(' ', 10 - strCZYH.Length);
            strIn.Append(strDealType);

            if (!(strFamount.Length > 12))
                strIn.Append('0', 12 - strFamount.Length)
                    .Append(strFamount);           //金额使用统一12位，前面0填充

            if (!(strPayMethod.Length > 6))
                strIn.Append(strPayMethod)
                    .Append(' ', 6 - strPayMethod.Length);
            return strIn;
        }
        #endregion
        /// <summary>
        /// Prints a plain text file line by line with one font, splitting it into pages by how many
        /// lines fit inside the margins.
        /// </summary>
        private sealed class TextFilePrinter {
            string fileName;
            Encoding theEncode;
            Font theFont;

            /// <summary>
            /// Reads the receipt as GB18030 text and draws it in an 8-point font.
            /// </summary>
            public TextFilePrinter(string fileName) :
                this(fileName, Encoding.GetEncoding("GB18030"), new Font("新宋体", 8f)) {
            }
            public TextFilePrinter(string fileName, Encoding theEncode, Font theFont) {
                this.fileName = fileName;
                this.theEncode = theEncode;
                this.theFont = theFont;
            }

            /// <summary>
            /// The reader stays open only inside this using block, and PrintPageEvent reads from
            /// it, so pages are drawn during pd.Print() before the reader is disposed. currPage
            /// restarts at 1 for each call.
            /// </summary>
            public void Print() {
                using ((this.srToPrint = new StreamReader(this.fileName, this.theEncode))) {
                    this.currPage = 1;

                    PrintDocument pd = new PrintDocument();
                    // StandardPrintController prints without the page-progress window that the
                    // default controller shows.
                    pd.PrintController = new StandardPrintController(); //explicitly set standard print controller
                    Margins margins = new Margins(5, 5, 5, 5);
                    pd.DefaultPageSettings.Margins = margins;
                    pd.DocumentName = this.fileName;
                    pd.PrintPage += new PrintPageEventHandler(this.PrintPageEvent);
                    // The target printer comes from a system setting. If that name is not a valid
                    // printer, a print dialog lets the operator choose one, and cancelling it
                    // prints nothing.
                    pd.PrinterSettings.PrinterName = Func.UI.FM.GetSysVar(3900);
                    bool printerFound = pd.PrinterSettings.IsValid;
                    if (!printerFound) {
                        PrintDialog printDlg = new PrintDialog();
                        printDlg.Document = pd;
                        printerFound = (printDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK);
                    }
                    if (printerFound) {
                        try {
                            pd.Print();
                        }
                        catch {
                            // A printing error is swallowed after telling the controller the job
                            // has ended, so a receipt failure never reaches the payment form.
                            pd.PrintController.OnEndPrint(pd, new PrintEventArgs());
                        }
                    }
                }
            }

            /// <summary>
            /// Shows the file in a print preview instead of printing it, using the same page
            /// handler and the same reader lifetime as Print.
            /// </summary>
            public void View() {
                using ((this.srToPrint = new StreamReader(this.fileName, this.theEncode))) {
                    PrintPreviewDialog printPrvDlg = new PrintPreviewDialog();
                    PrintDocument pd = this.GetPrintDocument();
                    printPrvDlg.Document = pd;
                    printPrvDlg.ShowDialog();
                }
            }
            /// <summary>
            /// Same document setup as Print, without the printer name or the print controller. It
            /// also resets currPage, so each preview starts at page 1.
            /// </summary>
            private PrintDocument GetPrintDocument() {
                this.currPage = 1;
                PrintDocument pd = new PrintDocument();
                Margins margins = new Margins(5, 5, 5, 5);
                pd.DefaultPageSettings.Margins = margins;
                pd.DocumentName = this.fileName;
                pd.PrintPage += new PrintPageEventHandler(this.PrintPageEvent);
                return pd;
            }

            /// <summary>
            /// Shared between Print or View and the page handler. One reader is consumed across all
            /// PrintPage events of a job, which is why pages must be drawn in order.
            /// </summary>
            StreamReader srToPrint;
            int currPage;

            /// <summary>
            /// Called once per page. Example: margin height 1000 with a font height of 12.5 gives
            /// 80 lines per page. HasMorePages is set only while the last read returned a line.
            /// </summary>
            private void PrintPageEvent(object sender, PrintPageEventArgs ev) {
                string lineToPrint = null;
                float linesPerPage = ev.MarginBounds.Height / this.theFont.GetHeight(ev.Graphics);

                // For a page range, whole pages of lines are read and thrown away until currPage
                // reaches FromPage. If the file ends first, the job stops, and nothing past ToPage
                // is drawn.
                if (ev.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages) {
                    while (this.currPage < ev.PageSettings.PrinterSettings.FromPage) {
                        //skip  (fromPage - currPage) pages
                        for (int i = 0; i < linesPerPage; i++) {
                            lineToPrint = this.srToPrint.ReadLine();
                            if (lineToPrint == null) {
                                break;
                            }
                        }
                        if (lineToPrint == null)
                            return;

                        this.currPage++;
                    }
                    if (this.currPage > ev.PageSettings.PrinterSettings.ToPage) return;
                }
                for (int i = 0; i < linesPerPage; i++) {
                    lineToPrint = this.srToPrint.ReadLine();
                    if (lineToPrint == null) {
                        break;
                    }
                    // Each line is placed i font-heights below the top margin, so the vertical
                    // spacing matches the lines-per-page count above.
                    ev.Graphics.DrawString(lineToPrint, this.theFont
                                            , Brushes.Black
                                            , ev.MarginBounds.Left
                                            , ev.MarginBounds.Top + i * this.theFont.GetHeight(ev.Graphics)
                                            , new StringFormat());
                }
                this.currPage++;
                if (PrintRange.SomePages == ev.PageSettings.PrinterSettings.PrintRange && this.currPage > ev.PageSettings.PrinterSettings.ToPage) return;
                if (lineToPrint != null)
                    ev.HasMorePages = true;
            }
        }
    }
}
