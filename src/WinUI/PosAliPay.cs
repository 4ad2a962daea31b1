/*
 * Runs a payment dialog through a remote EPAY service. A positive amount is collected either from
 * a typed payment code or from a QR code shown to the customer, and a negative amount is refunded
 * against an original document. Callers set the public fields before OnLoad runs. OnLoad decides
 * which tab pages stay and creates the shared timer, so every handler that touches the timer
 * depends on OnLoad having run. Both payment modes can hand off to the timer, which calls Query
 * until a result with the matching amount lets OKClose store the paid amount and coupon and close
 * with OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosAliPay : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        private PictureBox pictureBox1;
        private Panel plMain;
        private GroupBox gbMain;
        private Panel panel2;
        private Label lbAmt;
        private Label lbDoc;
        private TabControl tabMain;
        private TabPage tabPage1;
        protected TextBox txCode;
        private Label lbPompt;
        protected Button btPay;
        protected Button btCancel;
        protected Button btVoid;
        protected Button btOK;
        private TabPage tabPage2;
        protected Button btOK2;
        protected Button btCancel1;
        private Label lbPompt2;
        protected Button btPrint;
        private TabPage tabRefund;
        protected Button btCancel2;
        private Label lbOrig;
        protected Button btRefund;
        private PictureBox pbQR;
        private PrintDocument printDocument1;
        private Label lbMemo;
        protected Button btCheck;
        private Timer timer;
        /// <summary>
        /// Tick counter for polling. timer_Tick sends a Query whenever it is a multiple of 3, so
        /// its start value sets when the first query happens.
        /// </summary>
        private int waits;
        public int ItemId;
        public int STOREID;
        public string MASTERID;
        public string ORIGDOC;
        /// <summary>
        /// Amount for this dialog, where a negative value means refund. OnLoad may cap it to the
        /// original amount, and OKClose overwrites it with the amount the service reports as paid.
        /// </summary>
        public decimal FAMOUNT;
        public decimal ORIGAMT;
        public string COUPON;
        /// <summary>
        /// Used only when ItemId &lt;= 0. It is read as comma-separated fields: the original
        /// document at index 0 and its amount at index 2.
        /// </summary>
        public string[] ORIG;
        public object PayType;
        public PosAliPay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager res = new System.ComponentModel.ComponentResourceManager(typeof(PosAliPay));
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
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(746, 462);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "支付宝支付";
            this.plMain.Controls.Add(this.lbMemo);
            this.plMain.Controls.Add(this.tabMain);
            this.plMain.Controls.Add(this.panel2);
            this.plMain.Controls.Add(this.pictureBox1);
            this.plMain.Location = new System.Drawing.Point(33, 34);
            this.plMain.Name = "plMain";
            this.plMain.Size = new System.Drawing.Size(663, 394);
            this.plMain.TabIndex = 2;
            this.lbMemo.AutoSize = true;
            this.lbMemo.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMemo.Location = new System.Drawing.Point(137, 36);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new System.Drawing.Size(0, 19);
            this.lbMemo.TabIndex = 5;
            // 
            // tabMain
            // 
            this.tabMain.Appearance = TabAppearance.FlatButtons;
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
            this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
            this.tabPage1.Controls.Add(this.btCheck);
            this.tabPage1.Controls.Add(this.btVoid);
            this.tabPage1.Controls.Add(this.btCancel);
            this.tabPage1.Controls.Add(this.txCode);
            this.tabPage1.Controls.Add(this.lbPompt);
            this.tabPage1.Controls.Add(this.btPay);
            this.tabPage1.Controls.Add(this.btOK);
            this.tabPage1.Location = new System.Drawing.Point(4, 33);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(655, 232);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "刷卡支付";
            this.btVoid.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btVoid.FlatStyle = FlatStyle.Flat;
            this.btVoid.Location = new System.Drawing.Point(208, 119);
            this.btVoid.Name = "btVoid";
            this.btVoid.Size = new System.Drawing.Size(78, 31);
            this.btVoid.TabIndex = 5;
            this.btVoid.Text = "撤单";
            this.btVoid.UseVisualStyleBackColor = true;
            this.btVoid.Visible = false;
            this.btVoid.Click += new EventHandler(this.btVoid_Click);
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = FlatStyle.Flat;
            this.btCancel.Location = new System.Drawing.Point(306, 119);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(78, 31);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            this.txCode.BorderStyle = BorderStyle.FixedSingle;
            this.txCode.CharacterCasing = CharacterCasing.Upper;
            this.txCode.Location = new System.Drawing.Point(105, 70);
            this.txCode.Name = "txCode";
            this.txCode.Size = new System.Drawing.Size(325, 30);
            this.txCode.TabIndex = 1;
            this.txCode.KeyDown += new KeyEventHandler(this.txCode_KeyDown);
            this.lbPompt.AutoSize = true;
            this.lbPompt.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPompt.Location = new System.Drawing.Point(101, 35);
            this.lbPompt.Name = "lbPompt";
            this.lbPompt.Size = new System.Drawing.Size(123, 19);
            this.lbPompt.TabIndex = 0;
            this.lbPompt.Text = "输入支付码：";
            this.btPay.FlatStyle = FlatStyle.Flat;
            this.btPay.Location = new System.Drawing.Point(105, 119);
            this.btPay.Name = "btPay";
            this.btPay.Size = new System.Drawing.Size(98, 31);
            this.btPay.TabIndex = 4;
            this.btPay.Text = "支付(&F)";
            this.btPay.UseVisualStyleBackColor = true;
            this.btPay.Click += new EventHandler(this.btPay_Click);
            this.btOK.FlatStyle = FlatStyle.Flat;
            this.btOK.Location = new System.Drawing.Point(105, 119);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(98, 31);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "确认(&F)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Visible = false;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            this.tabPage2.BackColor = SystemColors.Window;
            this.tabPage2.Controls.Add(this.pbQR);
            this.tabPage2.Controls.Add(this.btOK2);
            this.tabPage2.Controls.Add(this.btCancel1);
            this.tabPage2.Controls.Add(this.lbPompt2);
            this.tabPage2.Controls.Add(this.btPrint);
            this.tabPage2.Location = new System.Drawing.Point(4, 33);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(655, 232);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "扫码支付";
            this.pbQR.Location = new System.Drawing.Point(43, 55);
            this.pbQR.Name = "pbQR";
            this.pbQR.Size = new System.Drawing.Size(120, 120);
            this.pbQR.SizeMode = PictureBoxSizeMode.Zoom;
            this.pbQR.TabIndex = 10;
            this.pbQR.TabStop = false;
            this.btOK2.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btOK2.FlatStyle = FlatStyle.Flat;
            this.btOK2.Location = new System.Drawing.Point(311, 98);
            this.btOK2.Name = "btOK2";
            this.btOK2.Size = new System.Drawing.Size(98, 31);
            this.btOK2.TabIndex = 8;
            this.btOK2.Text = "确认(&F)";
            this.btOK2.UseVisualStyleBackColor = true;
            this.btOK2.Click += new EventHandler(this.btOK2_Click);
            this.btCancel1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel1.FlatStyle = FlatStyle.Flat;
            this.btCancel1.Location = new System.Drawing.Point(409, 98);
            this.btCancel1.Name = "btCancel1";
            this.btCancel1.Size = new System.Drawing.Size(78, 31);
            this.btCancel1.TabIndex = 9;
            this.btCancel1.Text = "取消";
            this.btCancel1.UseVisualStyleBackColor = true;
            this.btCancel1.Click += new EventHandler(this.btCancel_Click);
            this.lbPompt2.AutoSize = true;
            this.lbPompt2.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPompt2.Location = new System.Drawing.Point(204, 55);
            this.lbPompt2.Name = "lbPompt2";
            this.lbPompt2.Size = new System.Drawing.Size(142, 19);
            this.lbPompt2.TabIndex = 6;
            this.lbPompt2.Text = "请用户扫码付款";
            this.btPrint.FlatStyle = FlatStyle.Flat;
            this.btPrint.Location = new System.Drawing.Point(208, 98);
            this.btPrint.Name = "btPrint";
            this.btPrint.Size = new System.Drawing.Size(84, 31);
            this.btPrint.TabIndex = 7;
            this.btPrint.Text = "打印";
            this.btPrint.UseVisualStyleBackColor = true;
            this.btPrint.Click += new EventHandler(this.btPrint_Click);
            this.tabRefund.BackColor = SystemColors.Window;
            this.tabRefund.Controls.Add(this.btCancel2);
            this.tabRefund.Controls.Add(this.lbOrig);
            this.tabRefund.Controls.Add(this.btRefund);
            this.tabRefund.Location = new System.Drawing.Point(4, 33);
            this.tabRefund.Name = "tabRefund";
            this.tabRefund.Size = new System.Drawing.Size(655, 232);
            this.tabRefund.TabIndex = 2;
            this.tabRefund.Text = "支付宝退款";
            this.btCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel2.FlatStyle = FlatStyle.Flat;
            this.btCancel2.Location = new System.Drawing.Point(244, 124);
            this.btCancel2.Name = "btCancel2";
            this.btCancel2.Size = new System.Drawing.Size(78, 31);
            this.btCancel2.TabIndex = 8;
            this.btCancel2.Text = "取消";
            this.btCancel2.UseVisualStyleBackColor = true;
            this.btCancel2.Click += new EventHandler(this.btCancel_Click);
            this.lbOrig.AutoSize = true;
            this.lbOrig.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbOrig.Location = new System.Drawing.Point(109, 52);
            this.lbOrig.Name = "lbOrig";
            this.lbOrig.Size = new System.Drawing.Size(66, 19);
            this.lbOrig.TabIndex = 6;
            this.lbOrig.Text = "原单：";
            this.btRefund.FlatStyle = FlatStyle.Flat;
            this.btRefund.Location = new System.Drawing.Point(113, 124);
            this.btRefund.Name = "btRefund";
            this.btRefund.Size = new System.Drawing.Size(98, 31);
            this.btRefund.TabIndex = 7;
            this.btRefund.Text = "退款(&F)";
            this.btRefund.UseVisualStyleBackColor = true;
            this.btRefund.Click += new EventHandler(this.btRefund_Click);
            this.panel2.Controls.Add(this.lbAmt);
            this.panel2.Controls.Add(this.lbDoc);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 58);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(663, 67);
            this.panel2.TabIndex = 3;
            this.lbAmt.AutoSize = true;
            this.lbAmt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbAmt.ForeColor = System.Drawing.Color.Red;
            this.lbAmt.Location = new System.Drawing.Point(25, 24);
            this.lbAmt.Name = "lbAmt";
            this.lbAmt.Size = new System.Drawing.Size(83, 20);
            this.lbAmt.TabIndex = 0;
            this.lbAmt.Text = "金额：1";
            this.lbDoc.AutoSize = true;
            this.lbDoc.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbDoc.Location = new System.Drawing.Point(244, 24);
            this.lbDoc.Name = "lbDoc";
            this.lbDoc.Size = new System.Drawing.Size(134, 19);
            this.lbDoc.TabIndex = 0;
            this.lbDoc.Text = "单据编号：001";
            this.pictureBox1.Dock = DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(res.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(663, 58);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.plChild.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(730, 435);
            this.plChild.TabIndex = 11;
            this.userWait1.Anchor = ((AnchorStyles)(((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)
                        | AnchorStyles.Right))));
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new Padding(25);
            this.userWait1.Size = new Size(740, 456);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            this.printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
            this.btCheck.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btCheck.FlatStyle = FlatStyle.Flat;
            this.btCheck.Location = new System.Drawing.Point(412, 119);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new System.Drawing.Size(135, 31);
            this.btCheck.TabIndex = 6;
            this.btCheck.Text = "二次确认(&G)";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new EventHandler(this.btCheck_Click);
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            base.ClientSize = new System.Drawing.Size(752, 468);
            base.Controls.Add(this.gbMain);
            base.Controls.Add(this.userWait1);
            base.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            base.Name = "PosAliPay";
            base.Padding = new Padding(3);
            base.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Unknown;
            this.Text = "eBoss";
            this.FormClosing += new FormClosingEventHandler(this.PosWxPay_FormClosing);
            this.SizeChanged += new EventHandler(this.Form_SizeChanged);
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
            base.ResumeLayout(false);

        }

        public override void OnLoad()
        {
            try
            {
                // The memo is shown only if the returned row has that column. Any failure here
                // reaches the catch, which closes the form.
                DataRow row = Func.UI.DB.ExecuteDataRow("GetEPayAli2", Func.UI.UserId, STOREID);
                if (row.Table.Columns.Contains("MEMO"))
                    lbMemo.Text = Func.ConvertStr(row["MEMO"]);

                MASTERID = MASTERID.Replace(".", "_");
                if (FAMOUNT < 0)
                {
                    tabMain.TabPages.Remove(tabPage1);
                    tabMain.TabPages.Remove(tabPage2);
                    // Selected again: Mono shows no page once the selected tabs are removed.
                    tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0;
                    // Either source must give at least three fields, or the refund button stays
                    // disabled.
                    string[] orig = ItemId <= 0 ? ORIG : DB.ExecuteScalar("TmpRetail_GetOrig", ItemId).Split(',');
                    if (orig.Length >= 3)
                    {
                        ORIGDOC = orig[0].Replace(".", "_");
                        ORIGAMT = Func.ConvertMoney(orig[2]);
                        // Refunds are capped at the original amount. For example, ORIGAMT 50 with
                        // FAMOUNT -80 makes FAMOUNT -50.
                        if (ORIGAMT < Math.Abs(FAMOUNT))
                            FAMOUNT = -ORIGAMT;
                        lbOrig.Text = "原单：" + ORIGDOC + "\u3000\u3000\u3000原单金额：" + Func.ToRMB(ORIGAMT);
                    }
                    else
                        btRefund.Enabled = false;
                    // One-shot timer at 100 ms; timer2_Tick disables it on its first tick after
                    // moving focus to the refund button.
                    timer = new Timer(gs);
                    timer.Tick += new EventHandler(this.timer2_Tick);
                    timer.Interval = 100;
                    timer.Enabled = true;
                }
                else
                {
                    // Two system flags decide which payment tabs stay, and the refund tab is
                    // always removed in payment mode.
                    if (!FM.GetSysFlg(3695))
                        tabMain.TabPages.Remove(tabPage1);
                    if (!FM.GetSysFlg(3696))
                        tabMain.TabPages.Remove(tabPage2);
                    tabMain.TabPages.Remove(tabRefund);
                    txCode.Focus();
                    timer = new Timer(gs);
                    timer.Tick += new EventHandler(this.timer_Tick);
                    // Created disabled; it is enabled only by btPay_Click (for a pending result)
                    // or btOK2_Click.
                    timer.Interval = 1000;
                }
                lbDoc.Text = "单据编号：" + MASTERID;
                lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);
                tabMain.SelectedIndexChanged += new EventHandler(this.tabMain_SelectedIndexChanged);
                // The handler is attached after the tabs were removed, so it is called once by
                // hand to set up whichever tab is now selected.
                tabMain_SelectedIndexChanged(tabMain, null);
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
                base.Close();
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            btRefund.Focus();
        }

        private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops any further Query polling once the form starts closing.
            if (timer != null && timer.Enabled)
                timer.Enabled = false;
        }

        private void Form_SizeChanged(object sender, EventArgs e)
        {
            // Centers the panel horizontally and raises it by a tenth of the form height. For
            // example, Height 500 with a panel height of 394 gives (106)/2 - 50 = 3.
            plMain.Left = (Width - plMain.Width) / 2;
            plMain.Top = (Height - plMain.Height) / 2 - Height / 10;
        }

        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabMain.SelectedTab == tabPage1)
            {
                txCode.SelectAll();
                txCode.Focus();
            }
            else if (tabMain.SelectedTab == tabPage2)
            {
                // An order is requested only while no QR image is set, so returning to this tab
                // does not create a second order.
                if (pbQR.Image == null)
                {
                    JsonOut jsout = null;
                    userWait1.RunAync(() =>
                    {
                        jsout = EPAY("UnifiedOrder", MASTERID, FAMOUNT, GetRetailInfo());
                    }, () =>
                    {
                        if (jsout.success)
                        {
                            // The QR image comes from the post URL joined with the returned scale
                            // field, and polling then starts at once through btOK2_Click.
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

        private JsonOut EPAY(string query, params object[] args)
        {
            // Two extra slots are added: the second to last holds STOREID and the last stays null.
            // For example, 3 args give an array of length 5 with [3]=STOREID and [4]=null.
            object[] args0 = new object[args.Length + 2];
            args.CopyTo(args0, 0);
            args0[args0.Length - 2] = STOREID;
            return DB.PostHttpMT("EPAY", "支付宝." + query, UserId, args0);
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private string GetRetailInfo()
        {
            // Without a retail item, a fixed description is sent.
            return ItemId > 0 ? DB.ExecuteScalar("TmpRetail_GetInfo", ItemId) : "商品";
        }

        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                if (txCode.Text == "")
                    Func.ThrowExp("请输入支付码！");
                // The buttons are swapped before the request, and txCode_KeyDown checks
                // btPay.Visible, so pressing Enter cannot submit a second Micropay.
                btPay.Visible = false;
                btOK.Visible = true;
                btOK.Focus();
                string code = txCode.Text.Trim();
                JsonOut jsout = null;
                userWait1.RunAync(() =>
                {
                    jsout = EPAY("Micropay", MASTERID, FAMOUNT, code, GetRetailInfo());
                }, () =>
                {
                    // A scale of "Timer" marks a pending payment. Polling starts from 0, so the
                    // first Query comes on the third tick.
                    if ("Timer".Equals(jsout.scale))
                    {
                        waits = 0;
                        timer.Enabled = true;
                    }
                    else if (jsout.success)
                    {
                        OKClose(jsout);
                    }
                    else
                    {
                        ShowWarning(jsout.error);
                        btPay.Visible = true;
                    }
                });
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }

        /// <summary>
        /// Prefers SubMsg over Msg for error responses. A non-error response with code 40004 shows
        /// its body.
        /// </summary>
        private void ShowErrMsg(Aop.Api.AopResponse response)
        {
            if (response.IsError)
            {
                if (!string.IsNullOrEmpty(response.SubMsg))
                    ShowWarning(response.SubMsg);
                else if (!string.IsNullOrEmpty(response.Msg))
                    ShowWarning(response.Msg);
            }
            else if (response.Code == "40004")
                ShowWarning(response.Body);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            waits += 1;
            lbPompt.Text = lbPompt2.Text = "正在交易中，等待客户输入密码";
            // With the 1000 ms interval, this queries roughly every three seconds.
            if (waits % 3 == 0)
                btOK_Click(btOK, e);
        }

        private void btVoid_Click(object sender, EventArgs e)
        {
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                JsonOut jsout = null;
                try
                {
                    // A failed Query becomes an error result, so one network failure does not stop
                    // polling through the outer catch.
                    jsout = EPAY("Query", MASTERID);
                }
                catch (Exception ex)
                {
                    jsout = new JsonOut();
                    jsout.error = Func.GetErrMsg(ex);
                }
                if (jsout.success)
                {
                    // The first comma field is the paid amount. If it differs from FAMOUNT, the
                    // form stays open and the timer keeps running.
                    string amt = Func.Split(jsout.scale, ",")[0];
                    if (Func.ConvertMoney(amt) != FAMOUNT)
                        lbPompt.Text = "已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查";
                    else
                        OKClose(jsout);
                }
                else
                {
                    lbPompt.Text = lbPompt2.Text = jsout.error;
                    // Only an error containing this text stops polling; any other error is shown
                    // and polling continues.
                    if (jsout.error.Contains("支付失败"))
                        timer.Enabled = false;
                }
            }
            catch (Exception exp)
            {
                timer.Enabled = false;
                ShowWarning("支付失败，请重试或撤单：" + exp.Message);
            }
        }

        private void OKClose(JsonOut jsout)
        {
            // The first field becomes the paid amount and the second the coupon, and the timer is
            // stopped before closing.
            string[] rts = Func.Split(jsout.scale);
            timer.Enabled = false;
            FAMOUNT = Func.ConvertMoney(rts[0]);
            COUPON = rts[1];
            DialogResult = DialogResult.OK;
            Close();
        }

        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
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
                    JsonOut jsout = new JsonOut();
                    // Hidden so the refund cannot be sent twice. It stays hidden if the refund
                    // fails.
                    btRefund.Visible = false;
                    userWait1.RunAync(() =>
                    {
                        // Sends the original document and amount, this document, and the positive
                        // refund amount (FAMOUNT is negative here).
                        jsout = EPAY("Refund", ORIGDOC, ORIGAMT, MASTERID, -FAMOUNT);
                    }, () =>
                    {
                        if (jsout.success)
                        {
                            ShowMessage("退款成功");
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                            ShowWarning(jsout.error);
                    });
                }
            }
            catch (Exception exp)
            {
                ShowWarning(exp);
            }
        }

        private void btOK2_Click(object sender, EventArgs e)
        {
            // Starting at -1 makes the first tick reach 0, which is a multiple of 3, so the first
            // Query runs on the first tick.
            waits = -1;
            timer.Enabled = true;
        }

        private void btPrint_Click(object sender, EventArgs e)
        {
            printDocument1.PrintController = new StandardPrintController();
            // The printer name comes from a system setting. If it is not valid, the user picks one
            // in a print dialog.
            printDocument1.PrinterSettings.PrinterName = FM.GetSysVar(3900);
            bool ok = printDocument1.PrinterSettings.IsValid;
            if (!ok)
            {
                ok = new PrintDialog { Document = printDocument1 }.ShowDialog() == DialogResult.OK;
            }
            if (ok)
            {
                try
                {
                    printDocument1.Print();
                }
                catch
                {
                    // If printing throws, the controller's end-print step is still called and no
                    // error is shown.
                    printDocument1.PrintController.OnEndPrint(printDocument1, new PrintEventArgs());
                }
            }
        }

        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Draws the QR image at offset 20,20, so the image must have finished loading before
            // printing.
            e.Graphics.DrawImage(pbQR.Image, 20, 20);
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            try
            {
                if (ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。"))
                {
                    // Runs synchronously on the UI thread, unlike the payment paths, and it
                    // applies the same amount check as btOK_Click.
                    JsonOut jsout = EPAY("Query", MASTERID);
                    if (jsout.success)
                    {
                        string amt = Func.Split(jsout.scale, ",")[0];
                        if (Func.ConvertMoney(amt) != FAMOUNT)
                            lbPompt.Text = "已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查";
                        else
                            OKClose(jsout);
                    }
                    else
                        ShowWarning("移动支付里没有该订单");
                }
            }
            catch (Exception exp)
            {
                timer.Enabled = false;
                ShowWarning("二次确认失败：" + exp.Message);
            }
        }
    }
}
