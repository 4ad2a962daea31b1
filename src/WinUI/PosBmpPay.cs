/*
 * Dialog that takes a payment or a refund for one document through a native Abmcs call, or through
 * the EPAY service for split refunds. OnLoad reads STORE, MASTERID, FAMOUNT and, for refunds,
 * ItemId, ORIG or ORIGS, so these must be set first. A negative FAMOUNT keeps only the refund tab;
 * otherwise only the pay tab remains. Native calls send a pipe-separated command and split the
 * reply on pipes. On success the dialog closes with OK, and payments also rewrite FAMOUNT and
 * COUPON.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Normetro.Frame.Common;
using System.Runtime.InteropServices;

namespace Normetro.Frame.WinUI
{
    public class PosBmpPay : FormBase
    {
        private Panel plChild;
        private UserWait userWait1;
        public string BusType, BusProc;
        public int ItemId;
        /// <summary>
        /// OnLoad replaces dots with underscores in MASTERID and in ORIGDOC.
        /// </summary>
        public string STORE, MASTERID, ORIGDOC;
        /// <summary>
        /// FAMOUNT is negative for refunds. OnLoad may cap it at ORIGAMT, and a successful payment
        /// overwrites it with the reported amount.
        /// </summary>
        public decimal FAMOUNT, ORIGAMT;
        public string COUPON;
        /// <summary>
        /// Comma-split original-sale record, used only when ItemId is not positive.
        /// </summary>
        public string[] ORIG;
        /// <summary>
        /// Comma-separated id|amount pairs. When this is set, refunds go through EPAY once per
        /// pair.
        /// </summary>
        public string ORIGS;
        public string ORIGPLAT;

        public PosBmpPay()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosBmpPay));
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
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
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
            this.gbMain.Text = "通联支付";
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
            this.tabMain.Location = new System.Drawing.Point(0, 125);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(663, 269);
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
            this.tabPage1.Size = new System.Drawing.Size(655, 232);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "刷卡支付";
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
            this.btRefund.Size = new System.Drawing.Size(84, 31);
            this.btRefund.TabIndex = 7;
            this.btRefund.Text = "退款";
            this.btRefund.UseVisualStyleBackColor = true;
            this.btRefund.Click += new System.EventHandler(this.btRefund_Click);
            // 
            // btRefundChk
            // 
            this.btRefundChk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRefundChk.Location = new System.Drawing.Point(363, 124);
            this.btRefundChk.Name = "btRefundChk";
            this.btRefundChk.Size = new System.Drawing.Size(104, 31);
            this.btRefundChk.TabIndex = 7;
            this.btRefundChk.Text = "已退检测";
            this.btRefundChk.UseVisualStyleBackColor = true;
            this.btRefundChk.Visible = false;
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
            // PosBmpPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(752, 468);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosBmpPay";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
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

        /// <summary>
        /// Any exception raised during setup shows a warning and closes the form.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                MASTERID = MASTERID.Replace(".", "_");
                if (FAMOUNT < 0)
                {
                    tabMain.TabPages.Remove(tabPage1);
                    tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
                    string[] vals;
                    // The original-sale record comes from ORIG unless ItemId is positive. In that
                    // case the TmpRetail_GetOrig scalar is split on commas.
                    if (ItemId <= 0)
                        vals = ORIG;
                    else
                    {
                        string orig = DB.ExecuteScalar("TmpRetail_GetOrig", ItemId);
                        vals = orig.Split(',');
                    }
                    // Fields 0, 4 and 5 give the original document, amount and platform tag. A
                    // record of three or fewer fields disables refunding.
                    if (vals.Length > 3)
                    {
                        ORIGDOC = vals[0].Replace(".", "_");
                        ORIGAMT = Func.ConvertMoney(vals[4]);
                        ORIGPLAT = vals[5];
                        // Caps the refund at the original amount: FAMOUNT -150 with ORIGAMT 100
                        // becomes -100.
                        if (ORIGAMT < Math.Abs(FAMOUNT)) FAMOUNT = -ORIGAMT;
                        lbOrig.Text = "原单：" + ORIGDOC + "　　　原单金额：" + Func.ToRMB(ORIGAMT);
                    }
                    else
                    {
                        btRefund.Enabled = false;
                        ShowWarning("请先升级 TmpRetail_GetOrig");
                    }
                }
                else
                {
                    tabMain.TabPages.Remove(tabRefund);
                    txCode.Focus();
                }
                lbDoc.Text = "单据编号：" + MASTERID;
                lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);
                // The handler is attached after the tab removal and then called once by hand, so
                // the starting tab gets the same focus treatment.
                tabMain.SelectedIndexChanged += tabMain_SelectedIndexChanged;
                tabMain_SelectedIndexChanged(tabMain, null);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                Close();
            }
        }

        /// <summary>
        /// Centres plMain horizontally and raises it a tenth of the form height above centre. At
        /// Height 800 the top is (800 - 394) / 2 - 80 = 123.
        /// </summary>
        private void Form_SizeChanged(object sender, EventArgs e)
        {
            plMain.Left = (Width - plMain.Width) / 2;
            plMain.Top = (Height - plMain.Height) / 2 - Height / 10;
        }

        /// <summary>
        /// Selecting all the text lets a new scan overwrite an old code.
        /// </summary>
        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabMain.SelectedTab == tabPage1)
            {
                txCode.SelectAll();
                txCode.Focus();
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Returns the TmpRetail_GetInfo scalar for ItemId, or the fixed word 商品 when ItemId is not
        /// positive.
        /// </summary>
        private string GetRetailInfo()
        {
            if (ItemId > 0)
                return DB.ExecuteScalar("TmpRetail_GetInfo", ItemId);
            else
                return "商品";
        }

        /// <summary>
        /// The native call runs inside userWait1. jsout is captured by both callbacks, so the
        /// second callback reads what the first set.
        /// </summary>
        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                if (txCode.Text == "") Func.ThrowExp("请输入支付码！");
                string code = txCode.Text.Trim();
                JsonOut jsout = new JsonOut();
                userWait1.RunAync(() =>
                {
                    // The amount goes in hundredths, padded by D12, so 1234 becomes 000000001234.
                    // MASTERID, STORE and the scanned code sit at fixed pipe positions.
                    string cmd = $"1|{Func.ConvertInt(FAMOUNT * 100):D12}||{MASTERID}|||{STORE}|{code}|||";
                    StringBuilder strOut = new StringBuilder(1000);
                    // A DLLMsdi is made per call, Abmcs is fetched from it, and UnLoad is called
                    // once strOut holds the reply.
                    var ban1 = new DLLMsdi("chaseinterfaceqr.dll");
                    var dele = (Abmcs)ban1.Invoke("Abmcs", typeof(Abmcs));
                    dele(cmd, strOut);
                    ban1.UnLoad();
                    var regu = strOut.ToString().Split('|');
                    // Field 1 equal to 00 counts as success. Field 4 divided by 100 and field 5
                    // are joined by a comma into scale for OKClose. On failure, field 9 becomes
                    // the error.
                    if (regu[1].Equals("00"))
                    {
                        jsout.success = true;
                        jsout.scale = Func.ConvertMoney(regu[4]) / 100 + "," + regu[5];
                    }
                    else
                        jsout.error = regu[9];
                }, () =>
                {
                    if (jsout.success)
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
            catch (Exception ex) { ShowWarning(ex); }
        }

        /// <summary>
        /// Posts to the EPAY service with the query under a fixed prefix, passing UserId and the
        /// arguments along.
        /// </summary>
        private JsonOut EPAY(string query, params object[] args)
        {
            return DB.PostHttpMT("EPAY", "农行扫码." + query, UserId, args);
        }

        /// <summary>
        /// The first part of scale overwrites FAMOUNT and the second becomes COUPON.
        /// </summary>
        private void OKClose(JsonOut jsout)
        {
            var vals = Func.Split(jsout.scale);
            FAMOUNT = Func.ConvertMoney(vals[0]);
            COUPON = vals[1];
            OKClose();
        }

        /// <summary>
        /// Closes with OK and leaves FAMOUNT and COUPON untouched. Refunds use this path.
        /// </summary>
        private void OKClose()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Takes the request string and fills the buffer with the pipe-separated reply. Callers
        /// ignore the int result.
        /// </summary>
        private delegate int Abmcs(string ret_str, System.Text.StringBuilder strOut);

        /// <summary>
        /// Enter in the code box runs the same path as the pay button.
        /// </summary>
        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btPay_Click(btPay, e);
            }
        }

        private void btRefund_Click(object sender, EventArgs e)
        {
            try
            {
                if (ShowQuestion($"确定要退款 {Func.ToRMB(FAMOUNT)}？"))
                {
                    JsonOut jsout = new JsonOut();
                    btRefund.Visible = false;
                    userWait1.RunAync(() =>
                    {
                        string cmd;
                        if (Func.IsNull(ORIGS))
                        {
                            // Single refund: sends -FAMOUNT in hundredths padded to 12 digits,
                            // with MASTERID and ORIGPLAT. On success, scale keeps only reply field
                            // 5.
                            cmd = $"5|{-Func.ConvertInt(FAMOUNT * 100):D12}||{MASTERID}|{ORIGPLAT}||{STORE}||||";
                            StringBuilder strOut = new StringBuilder(1000);
                            var ban1 = new DLLMsdi("chaseinterfaceqr.dll");
                            var dele = (Abmcs)ban1.Invoke("Abmcs", typeof(Abmcs));
                            dele(cmd, strOut);
                            ban1.UnLoad();
                            var regu = strOut.ToString().Split('|');
                            if (regu[1].Equals("00"))
                            {
                                jsout.success = true;
                                jsout.scale = regu[5];
                            }
                            else
                                jsout.error = regu[9];
                        }
                        else
                        {
                            // Spreads the positive total over the pairs in order. With remain 30
                            // and amounts 20 and 50, the first pair refunds 20, the second 10, and
                            // then the loop ends.
                            var remain = -FAMOUNT;
                            foreach (string org in ORIGS.Split(','))
                            {
                                var para = org.Split('|');
                                // An id ending in X appends X to the document number sent with
                                // that refund.
                                string x = para[0].EndsWith("X") ? "X" : "";
                                var amt = Func.ConvertMoney(para[1]);
                                var val = remain > amt ? amt : remain;
                                jsout = EPAY("Refund", para[0], amt, $"{MASTERID}{x}", val);
                                // Stops at the first failure, leaving that result in jsout for the
                                // warning.
                                if (!jsout.success) break;
                                if (remain > amt) remain -= amt;
                                else break;
                            }
                        }
                    }, () =>
                    {
                        if (jsout.success)
                        {
                            OKClose();
                        }
                        else ShowWarning("退款失败：" + jsout.error);
                    });
                }
            }
            catch (Exception ex) { ShowWarning(ex); }
        }

        /// <summary>
        /// Runs the native query on the UI thread, outside userWait1. An order whose field 9 reads
        /// 已退款 is rejected.
        /// </summary>
        private void btCheck_Click(object sender, EventArgs e)
        {
            try
            {
                InputBox inputBox = new InputBox();
                inputBox.Label = "请扫描客户移动支付后生成的订单号";
                if (inputBox.Open())
                {
                    if (Func.IsNull(inputBox.Value))
                        Func.ThrowExp("请输入订单号");
                    //判斷是否訂單
                    JsonOut jsout = new JsonOut();
                    var cmd = $"9||||{inputBox.Value}||||||";
                    StringBuilder strOut = new StringBuilder(1000);
                    var ban1 = new DLLMsdi("chaseinterfaceqr.dll");
                    var dele = (Abmcs)ban1.Invoke("Abmcs", typeof(Abmcs));
                    dele(cmd, strOut);
                    ban1.UnLoad();
                    var regu = strOut.ToString().Split('|');
                    if (regu[1].Equals("00") && !regu[9].Equals("已退款"))
                    {
                        jsout.success = true;
                        jsout.scale = Func.ConvertMoney(regu[4]) / 100 + "," + regu[5];
                    }
                    else
                        jsout.error = regu[9];
                    if (jsout.success)
                    {
                        string amt = Func.Split(jsout.scale, ",")[0];
                        // A mismatch, for example 50 paid against 60, is shown in lbPompt and the
                        // dialog stays open.
                        if (Func.ConvertMoney(amt) != FAMOUNT) lbPompt.Text = $"已支付金额 {amt} 和本单金额 {FAMOUNT}不符，请检查";
                        else OKClose(jsout);
                    }
                    else ShowWarning("移动支付里没有该订单：" + jsout.error);
                }
            }
            catch (Exception ex) { ShowWarning("二次确认失败：" + ex.Message); }
        }
    }

    /// <summary>
    /// On load, this form adds a single-border TextBoxEx at (100,100) and a plain TextBox at
    /// (200,200).
    /// </summary>
    public class Form2 : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;

        public Form2()
        {
            InitializeComponent();
        }

        private void Form2_Load(object sender, EventArgs e)
        {
            TextBoxEx textBoxEx = new TextBoxEx();
            textBoxEx.Location = new System.Drawing.Point(100, 100);
            textBoxEx.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(textBoxEx);

            TextBox textBox = new TextBox();
            textBox.Location = new System.Drawing.Point(200, 200);
            textBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(textBox);
        }

        /// <summary>
        /// Disposes the components container, if there is one, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(659, 476);
            this.Name = "Form2";
            this.Text = "Form2";
            this.Load += new System.EventHandler(this.Form2_Load);
            this.ResumeLayout(false);
        }
    }
}
