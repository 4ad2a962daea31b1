/*
 * This form takes a payment code for a positive FAMOUNT, or refunds a negative FAMOUNT, through
 * the remote "EPAY" service, and closes with DialogResult.OK once the service confirms a matching
 * amount. OnLoad picks the mode by removing one of the two tabs and wiring the timer to either
 * polling or a one-shot focus step. Every service call goes through EPAY, which appends the store
 * id and the IsWSC flag. When Pay answers "Timer", the timer re-runs the query every third tick
 * until the amounts match or the error reports failure. The OKClose overloads copy the confirmed
 * amount and transaction id into FAMOUNT and COUPON, run BusProc when required, and close.
 */
namespace Normetro.Frame.WinUI
{
    using Normetro.Frame.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Windows.Forms;

    public class PosVsp2Pay : FormBase
    {
        /// <summary>
        /// OKClose runs BusProc with Query and UserId only when BusType is "WsReturn_Pay" and
        /// BusProc is set.
        /// </summary>
        public string BusType = null;
        public string BusProc = null;
        protected Button btCancel;
        protected Button btCancel2;
        protected Button btCheck;
        protected Button btOK;
        protected Button btPay;
        protected Button btRefund;
        protected Button btRefundChk;
        public string COUPON;
        /// <summary>
        /// Used when ItemId is 0: element 0 is the original document and element 1 its amount. With
        /// fewer than two elements, refunding is disabled.
        /// </summary>
        public string[] ORIG;
        /// <summary>
        /// Comma-separated "document|amount" entries. When set, a refund is spread across them in
        /// order instead of using ORIGDOC.
        /// </summary>
        public string ORIGS;
        /// <summary>
        /// The sign selects the mode: negative means refund. On success it is overwritten with the
        /// amount the service confirmed.
        /// </summary>
        public decimal FAMOUNT;
        public decimal ORIGAMT;
        public string ORIGDOC;
        /// <summary>
        /// Counts polling ticks. A query runs when the count is a multiple of 3.
        /// </summary>
        private int waits = 0;
        public int ItemId = 0;
        public int STOREID;
        public string MASTERID;
        public bool IsWSC = false;
        private GroupBox gbMain;
        /// <summary>
        /// Static, so the config memo is loaded once and then shared by every later instance,
        /// whatever store it is for.
        /// </summary>
        private static string MEMO;
        private Panel panel2;
        private PictureBox pictureBox1;
        private Panel plChild;
        private Panel plMain;
        private PrintDocument printDocument1;
        private Label lbAmt;
        private Label lbDoc;
        private Label lbPompt;
        private Label lbMemo;
        private Label lbOrig;
        private TabControl tabMain;
        private TabPage tabPage1;
        private TabPage tabRefund;
        protected TextBox txCode;
        private Timer timer;
        private UserWait userWait1;

        public PosVsp2Pay()
        {
            this.InitializeComponent();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }

        /// <summary>
        /// Asks the operator first, then queries the order and closes only if the paid amount
        /// equals FAMOUNT. Any exception also stops polling.
        /// </summary>
        private void btCheck_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。", new object[0]))
                {
                    Vsp2PayConfig config = new Vsp2PayConfig(this.DB, this.STOREID, false, true);
                    string name = "";
                    string code = config.query(this.MASTERID, ref name);
                    JsonOut out2 = this.EPAY("Query", new object[] { this.MASTERID });
                    if (out2.success)
                    {
                        // scale is comma-separated and its first field is the amount paid; for
                        // example "12.50,..." is compared as 12.50 against FAMOUNT.
                        string scale = Func.Split(out2.scale, ",")[0];
                        if (Func.ConvertMoney(scale) != this.FAMOUNT)
                        {
                            this.lbPompt.Text = "已支付金额 " + scale + " 和本单金额 " + this.FAMOUNT + "不符，请检查";
                        }
                        else
                        {
                            this.OKClose(out2);
                        }
                    }
                    else
                    {
                        this.ShowWarning("移动支付里没有该订单", new object[0]);
                    }
                }
            }
            catch (Exception exception)
            {
                this.timer.Enabled = false;
                this.ShowWarning("二次确认失败：" + exception.Message, new object[0]);
            }
        }

        /// <summary>
        /// Runs from the OK button and from timer_Tick. Exceptions become a JsonOut carrying only
        /// an error, so both cases share the branches below.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            JsonOut jsout = null;
            try
            {
                jsout = this.EPAY("Query", new object[] { this.MASTERID });
            }
            catch (Exception exception)
            {
                jsout = new JsonOut
                {
                    error = Func.GetErrMsg(exception)
                };
            }
            if (jsout.success)
            {
                string str = Func.Split(jsout.scale, ",")[0];
                if (Func.ConvertMoney(str) != this.FAMOUNT)
                {
                    this.lbPompt.Text = "已支付金额 " + str + " 和本单金额 " + this.FAMOUNT + "不符，请检查";
                }
                else
                {
                    this.OKClose(jsout);
                }
            }
            else
            {
                this.lbPompt.Text = jsout.error;
                // Only an error containing the failure text stops polling. Other errors leave the
                // timer running, so the next third tick retries.
                if (jsout.error.Contains("支付失败"))
                {
                    this.timer.Enabled = false;
                }
            }
        }

        private void btOK2_Click(object sender, EventArgs e)
        {
            // Starting at -1 makes the first tick raise waits to 0, and 0 % 3 == 0, so the query
            // runs on that first tick.
            this.waits = -1;
            this.timer.Enabled = true;
        }

        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                // ThrowExp is caught below and shown as a warning, so nothing is sent and the
                // buttons stay as they were.
                if (this.txCode.Text == "")
                {
                    Func.ThrowExp("请输入支付码！", new object[0]);
                }
                // Hiding Pay before the call keeps Enter in txCode from submitting the code again,
                // since txCode_KeyDown checks btPay.Visible.
                this.btPay.Visible = false;
                this.btOK.Visible = true;
                this.btOK.Focus();
                string code = this.txCode.Text.Trim();
                JsonOut jsout = null;
                this.userWait1.RunAync(delegate
                {
                    jsout = this.EPAY("Pay", new object[] { this.FAMOUNT.ToString(), this.MASTERID, code, this.GetRetailInfo() });
                }, delegate
                {
                    // "Timer" marks a pending payment. waits restarts at 0, so with the 1000 ms
                    // interval the first query comes on the third tick, about 3 seconds later.
                    if ("Timer".Equals(jsout.scale))
                    {
                        this.waits = 0;
                        this.timer.Enabled = true;
                    }
                    else if (jsout.success)
                    {
                        this.OKClose(jsout);
                    }
                    else
                    {
                        this.ShowWarning(jsout.error, new object[0]);
                        this.btPay.Visible = true;
                    }
                });
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// The refunded amount is -FAMOUNT, which OnLoad has already capped at the original amount.
        /// </summary>
        private void btRefund_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.ShowQuestion("确定要退款 " + Func.ToRMB(this.FAMOUNT) + "？", new object[0]))
                {
                    JsonOut jsout = new JsonOut();
                    this.btRefund.Visible = false;
                    this.userWait1.RunAync(delegate
                    {
                        if (Func.IsNull(this.ORIGS))
                        {
                            jsout = this.EPAY("Refund", new object[] { this.ORIGDOC, this.ORIGAMT, this.MASTERID, (-this.FAMOUNT).ToString() });
                        }
                        else
                        {
                            // Example: FAMOUNT -30 with ORIGS "A|20,BX|50". A is refunded 20,
                            // leaving 10. BX is refunded 10 under MASTERID+"X", and because 10 is
                            // not above 50 the loop stops.
                            decimal left = -this.FAMOUNT;
                            foreach (string entry in this.ORIGS.Split(new char[] { ',' }))
                            {
                                string[] parts = entry.Split(new char[] { '|' });
                                string suffix = parts[0].EndsWith("X") ? "X" : "";
                                decimal paid = Func.ConvertMoney(parts[1]);
                                decimal refund = (left > paid) ? paid : left;
                                jsout = this.EPAY("Refund", new object[] { parts[0].Replace(".", "_"), paid, this.MASTERID + suffix, refund });
                                // The first failure ends the loop and its jsout is reported.
                                // Refunds already made in earlier iterations are not reversed
                                // here.
                                if (!jsout.success)
                                {
                                    break;
                                }
                                if (left > paid)
                                {
                                    left -= paid;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }, delegate
                    {
                        if (jsout.success)
                        {
                            this.OKClose();
                        }
                        else
                        {
                            this.ShowWarning("退款失败：" + jsout.error, new object[0]);
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                this.ShowWarning(exception);
            }
        }

        /// <summary>
        /// Passes only if the first field of the refund query equals -FAMOUNT; for FAMOUNT -30 the
        /// service must report 30.
        /// </summary>
        private void btRefundChk_Click(object sender, EventArgs e)
        {
            JsonOut out2 = null;
            try
            {
                out2 = this.EPAY("RefundQuery", new object[] { this.MASTERID });
            }
            catch (Exception exception)
            {
                out2 = new JsonOut
                {
                    error = Func.GetErrMsg(exception)
                };
            }
            if (out2.success)
            {
                string scale = Func.Split(out2.scale, ",")[0];
                if (Func.ConvertMoney(scale) != -this.FAMOUNT)
                {
                    this.ShowWarning("已支付金额 " + scale + " 和本单金额 " + this.FAMOUNT + "不符，请检查", new object[0]);
                }
                else
                {
                    this.OKClose();
                }
            }
            else
            {
                this.ShowWarning(out2.error, new object[0]);
            }
        }

        /// <summary>
        /// Without an item id a fixed label is sent as the goods description.
        /// </summary>
        private string GetRetailInfo()
        {
            if (this.ItemId > 0)
            {
                return this.DB.ExecuteScalar("TmpRetail_GetInfo", new object[] { this.ItemId });
            }
            return "商品";
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(PosVspPay));
            this.gbMain = new GroupBox();
            this.plMain = new Panel();
            this.lbMemo = new Label();
            this.tabMain = new TabControl();
            this.tabPage1 = new TabPage();
            this.btCheck = new Button();
            this.btCancel = new Button();
            this.txCode = new TextBox();
            this.lbPompt = new Label();
            this.btPay = new Button();
            this.btOK = new Button();
            this.tabRefund = new TabPage();
            this.btCancel2 = new Button();
            this.lbOrig = new Label();
            this.btRefund = new Button();
            this.btRefundChk = new Button();
            this.panel2 = new Panel();
            this.lbAmt = new Label();
            this.lbDoc = new Label();
            this.pictureBox1 = new PictureBox();
            this.plChild = new Panel();
            this.userWait1 = new UserWait();
            this.printDocument1 = new PrintDocument();
            this.gbMain.SuspendLayout();
            this.plMain.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabRefund.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            base.SuspendLayout();
            this.gbMain.Controls.Add(this.plMain);
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Location = new Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new Padding(8, 3, 8, 8);
            this.gbMain.Size = new Size(0x2e8, 0x1ce);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "通联分账";
            this.plMain.Controls.Add(this.lbMemo);
            this.plMain.Controls.Add(this.tabMain);
            this.plMain.Controls.Add(this.panel2);
            this.plMain.Controls.Add(this.pictureBox1);
            this.plMain.Location = new Point(0x21, 0x22);
            this.plMain.Name = "plMain";
            this.plMain.Size = new Size(0x29b, 0x18a);
            this.plMain.TabIndex = 2;
            this.lbMemo.AutoSize = true;
            this.lbMemo.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.lbMemo.Location = new Point(0xbb, 0x24);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new Size(0, 0x13);
            this.lbMemo.TabIndex = 4;
            this.tabMain.Appearance = TabAppearance.FlatButtons;
            this.tabMain.Controls.Add(this.tabPage1);
            this.tabMain.Controls.Add(this.tabRefund);
            this.tabMain.Dock = DockStyle.Fill;
            this.tabMain.Font = new Font("宋体", 15f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.tabMain.Location = new Point(0, 0x7d);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new Size(0x29b, 0x10d);
            this.tabMain.TabIndex = 2;
            this.tabPage1.BackColor = SystemColors.Window;
            this.tabPage1.Controls.Add(this.btCheck);
            this.tabPage1.Controls.Add(this.btCancel);
            this.tabPage1.Controls.Add(this.txCode);
            this.tabPage1.Controls.Add(this.lbPompt);
            this.tabPage1.Controls.Add(this.btPay);
            this.tabPage1.Controls.Add(this.btOK);
            this.tabPage1.Location = new Point(4, 0x21);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(0x28b, 0xe8);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "刷卡支付";
            this.btCheck.DialogResult = DialogResult.None;
            this.btCheck.FlatStyle = FlatStyle.Flat;
            this.btCheck.Location = new Point(0x198, 0x77);
            this.btCheck.Name = "btCheck";
            this.btCheck.Size = new Size(0x87, 0x1f);
            this.btCheck.TabIndex = 5;
            this.btCheck.Text = "二次确认(&G)";
            this.btCheck.UseVisualStyleBackColor = true;
            this.btCheck.Click += new EventHandler(this.btCheck_Click);
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.FlatStyle = FlatStyle.Flat;
            this.btCancel.Location = new Point(0x132, 0x77);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(0x4e, 0x1f);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            this.txCode.BorderStyle = BorderStyle.FixedSingle;
            this.txCode.CharacterCasing = CharacterCasing.Upper;
            this.txCode.Location = new Point(0x69, 70);
            this.txCode.Name = "txCode";
            this.txCode.Size = new Size(0x145, 30);
            this.txCode.TabIndex = 1;
            this.txCode.KeyDown += new KeyEventHandler(this.txCode_KeyDown);
            this.lbPompt.AutoSize = true;
            this.lbPompt.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.lbPompt.Location = new Point(0x65, 0x23);
            this.lbPompt.Name = "lbPompt";
            this.lbPompt.Size = new Size(0x7b, 0x13);
            this.lbPompt.TabIndex = 0;
            this.lbPompt.Text = "输入支付码：";
            this.btPay.FlatStyle = FlatStyle.Flat;
            this.btPay.Location = new Point(0x69, 0x77);
            this.btPay.Name = "btPay";
            this.btPay.Size = new Size(0x62, 0x1f);
            this.btPay.TabIndex = 4;
            this.btPay.Text = "支付(&F)";
            this.btPay.UseVisualStyleBackColor = true;
            this.btPay.Click += new EventHandler(this.btPay_Click);
            this.btOK.FlatStyle = FlatStyle.Flat;
            this.btOK.Location = new Point(0x69, 0x77);
            this.btOK.Name = "btOK";
            this.btOK.Size = new Size(0x62, 0x1f);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "确认(&F)";
            this.btOK.UseVisualStyleBackColor = true;
            this.btOK.Visible = false;
            this.btOK.Click += new EventHandler(this.btOK_Click);
            this.tabRefund.BackColor = SystemColors.Window;
            this.tabRefund.Controls.Add(this.btCancel2);
            this.tabRefund.Controls.Add(this.lbOrig);
            this.tabRefund.Controls.Add(this.btRefund);
            this.tabRefund.Controls.Add(this.btRefundChk);
            this.tabRefund.Location = new Point(4, 0x21);
            this.tabRefund.Name = "tabRefund";
            this.tabRefund.Size = new Size(0x28b, 0xe8);
            this.tabRefund.TabIndex = 2;
            this.tabRefund.Text = "退款";
            this.btCancel2.DialogResult = DialogResult.Cancel;
            this.btCancel2.FlatStyle = FlatStyle.Flat;
            this.btCancel2.Location = new Point(0xf4, 0x7c);
            this.btCancel2.Name = "btCancel2";
            this.btCancel2.Size = new Size(0x4e, 0x1f);
            this.btCancel2.TabIndex = 8;
            this.btCancel2.Text = "取消";
            this.btCancel2.UseVisualStyleBackColor = true;
            this.btCancel2.Click += new EventHandler(this.btCancel_Click);
            this.lbOrig.AutoSize = true;
            this.lbOrig.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.lbOrig.Location = new Point(0x6d, 0x34);
            this.lbOrig.Name = "lbOrig";
            this.lbOrig.Size = new Size(0x42, 0x13);
            this.lbOrig.TabIndex = 6;
            this.lbOrig.Text = "原单：";
            this.btRefund.FlatStyle = FlatStyle.Flat;
            this.btRefund.Location = new Point(0x71, 0x7c);
            this.btRefund.Name = "btRefund";
            this.btRefund.Size = new Size(0x62, 0x1f);
            this.btRefund.TabIndex = 7;
            this.btRefund.Text = "退款(&F)";
            this.btRefund.UseVisualStyleBackColor = true;
            this.btRefund.Click += new EventHandler(this.btRefund_Click);
            this.btRefundChk.FlatStyle = FlatStyle.Flat;
            this.btRefundChk.Location = new Point(0x16b, 0x7c);
            this.btRefundChk.Name = "btRefundChk";
            this.btRefundChk.Size = new Size(0x87, 0x1f);
            this.btRefundChk.TabIndex = 7;
            this.btRefundChk.Text = "已退检测(&G)";
            this.btRefundChk.UseVisualStyleBackColor = true;
            this.btRefundChk.Click += new EventHandler(this.btRefundChk_Click);
            this.panel2.Controls.Add(this.lbAmt);
            this.panel2.Controls.Add(this.lbDoc);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 0x3a);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(0x29b, 0x43);
            this.panel2.TabIndex = 3;
            this.lbAmt.AutoSize = true;
            this.lbAmt.Font = new Font("宋体", 15f, FontStyle.Bold, GraphicsUnit.Point, 0x86);
            this.lbAmt.ForeColor = Color.Red;
            this.lbAmt.Location = new Point(0x19, 0x18);
            this.lbAmt.Name = "lbAmt";
            this.lbAmt.Size = new Size(0x53, 20);
            this.lbAmt.TabIndex = 0;
            this.lbAmt.Text = "金额：1";
            this.lbDoc.AutoSize = true;
            this.lbDoc.Font = new Font("宋体", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0x86);
            this.lbDoc.Location = new Point(0xf4, 0x18);
            this.lbDoc.Name = "lbDoc";
            this.lbDoc.Size = new Size(0x86, 0x13);
            this.lbDoc.TabIndex = 0;
            this.lbDoc.Text = "单据编号：001";
            this.pictureBox1.Dock = DockStyle.Top;
            this.pictureBox1.Image = (Image) manager.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(0x29b, 0x3a);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plChild.Location = new Point(11, 0x16);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(730, 0x1b3);
            this.plChild.TabIndex = 11;
            this.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new Padding(0x19);
            this.userWait1.Size = new Size(0x2e4, 0x1c8);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            this.AutoScaleBaseSize = new Size(7, 0x10);
            this.BackColor = SystemColors.Window;
            base.ClientSize = new Size(0x2f0, 0x1d4);
            base.Controls.Add(this.gbMain);
            base.Controls.Add(this.userWait1);
            base.Controls.Add(this.plChild);
            this.Font = new Font("宋体", 10f);
            base.Name = "PosVspPay";
            base.Padding = new Padding(3);
            this.Text = "eBoss";
            base.FormClosing += new FormClosingEventHandler(this.PosWxPay_FormClosing);
            base.SizeChanged += new EventHandler(this.Form_SizeChanged);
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
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Example: EPAY("Query", id) posts [id, STOREID, 0 or 1] to a method named with the fixed
        /// prefix followed by "Query".
        /// </summary>
        private JsonOut EPAY(string query, params object[] args)
        {
            object[] objArray = new object[args.Length + 2];
            args.CopyTo(objArray, 0);
            objArray[objArray.Length - 2] = this.STOREID;
            objArray[objArray.Length - 1] = this.IsWSC ? 1 : 0;
            return this.DB.PostHttpMT("EPAY", "通联分账." + query, this.UserId, objArray);
        }

        /// <summary>
        /// Centres plMain horizontally and lifts it a tenth of the form height above centre. For a
        /// height of 500 and a panel height of 394, Top = 53 - 50 = 3.
        /// </summary>
        private void Form_SizeChanged(object sender, EventArgs e)
        {
            this.plMain.Left = (base.Width - this.plMain.Width) / 2;
            this.plMain.Top = ((base.Height - this.plMain.Height) / 2) - (base.Height / 10);
        }

        /// <summary>
        /// scale must have at least two fields: the amount first, then the value stored in COUPON.
        /// Polling is stopped before closing.
        /// </summary>
        private void OKClose(JsonOut jsout)
        {
            string[] strArray = Func.Split(jsout.scale);
            this.timer.Enabled = false;
            this.FAMOUNT = Func.ConvertMoney(strArray[0]);
            this.COUPON = strArray[1];
            this.OKClose();
        }

        /// <summary>
        /// The two OKClose overloads that take a response call this one last, after FAMOUNT and
        /// COUPON are set.
        /// </summary>
        private void OKClose()
        {
            if ((this.BusType == "WsReturn_Pay") && !Func.IsNull(this.BusProc))
            {
                this.DB.ExecuteNonQuery(this.BusProc, new object[] { this.Query, this.UserId });
            }
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        /// <summary>
        /// trxamt is read in hundredths, so "1250" becomes 12.50.
        /// </summary>
        private void OKClose(Dictionary<string, string> rsp)
        {
            this.timer.Enabled = false;
            this.FAMOUNT = Func.ConvertMoney(rsp["trxamt"]) / ((decimal) 100);
            this.COUPON = rsp["trxid"];
            this.OKClose();
        }

        public override void OnLoad()
        {
            try
            {
                if (MEMO == null)
                {
                    MEMO = new Vsp2PayConfig(this.DB, this.STOREID, this.IsWSC, true).MEMO;
                }
                this.lbMemo.Text = MEMO;
                // MASTERID gets the same dot-to-underscore change as ORIGDOC and the ORIGS entries
                // before any service call.
                this.MASTERID = this.MASTERID.Replace(".", "_");
                if (this.FAMOUNT < 0M)
                {
                    this.tabMain.TabPages.Remove(this.tabPage1);
                    this.tabMain.SelectedIndex = -1; this.tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
                    string[] strArray = null;
                    if (this.ItemId > 0)
                    {
                        // The database returns "document,amount" for this table and item.
                        string str = this.DB.ExecuteScalar("TmpRetail_GetOrigVsp2", new object[] { this.TableId, this.ItemId });
                        strArray = str.Split(new char[] { ',' });
                    }
                    else
                    {
                        strArray = this.ORIG;
                    }
                    if (strArray.Length > 1)
                    {
                        this.ORIGDOC = strArray[0].Replace(".", "_");
                        this.ORIGAMT = Func.ConvertMoney(strArray[1]);
                        // Caps the refund at the original amount. With ORIGAMT 20 and FAMOUNT -30,
                        // FAMOUNT becomes -20.
                        if (this.ORIGAMT < Math.Abs(this.FAMOUNT))
                        {
                            this.FAMOUNT = -this.ORIGAMT;
                        }
                        this.lbOrig.Text = "原单：" + this.ORIGDOC + "　　　原单金额：" + Func.ToRMB(this.ORIGAMT);
                    }
                    else
                    {
                        this.btRefund.Enabled = false;
                        this.ShowWarning("请先升级 TmpRetail_GetOrigVsp2", new object[0]);
                    }
                    // In refund mode the timer fires once after 100 ms, only to move focus to the
                    // refund button.
                    this.timer = new Timer(this.gs);
                    this.timer.Tick += new EventHandler(this.timer2_Tick);
                    this.timer.Interval = 100;
                    this.timer.Enabled = true;
                    base.CancelButton = this.btCancel2;
                }
                else
                {
                    this.tabMain.TabPages.Remove(this.tabRefund);
                    this.txCode.Focus();
                    // In pay mode the timer is created but stays off until Pay answers "Timer" or
                    // btOK2_Click starts it.
                    this.timer = new Timer(this.gs);
                    this.timer.Tick += new EventHandler(this.timer_Tick);
                    this.timer.Interval = 0x3e8;
                    base.CancelButton = this.btCancel;
                }
                this.lbDoc.Text = "单据编号：" + this.MASTERID;
                this.lbAmt.Text = "金额：" + Func.ToRMB(this.FAMOUNT);
                this.tabMain.SelectedIndexChanged += new EventHandler(this.tabMain_SelectedIndexChanged);
                // Called once by hand so the code box gets focus without waiting for a tab change.
                this.tabMain_SelectedIndexChanged(this.tabMain, null);
            }
            catch (Exception exception)
            {
                // A load failure closes the form before any payment or refund has been attempted.
                this.ShowWarning(exception);
                base.Close();
            }
        }

        /// <summary>
        /// Stops polling so no query runs after the form has closed.
        /// </summary>
        private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            if ((this.timer != null) && this.timer.Enabled)
            {
                this.timer.Enabled = false;
            }
        }

        private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabMain.SelectedTab == this.tabPage1)
            {
                this.txCode.SelectAll();
                this.txCode.Focus();
            }
        }

        /// <summary>
        /// Shows the waiting prompt on every tick but calls the query only on every third tick.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            this.waits++;
            this.lbPompt.Text = "正在交易中，等待客户输入密码";
            if ((this.waits % 3) == 0)
            {
                this.btOK_Click(this.btOK, e);
            }
        }

        /// <summary>
        /// Turns itself off at once, so this runs one time only.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            this.timer.Enabled = false;
            this.btRefund.Focus();
        }

        /// <summary>
        /// Enter submits only while Pay is visible, which stops a second submission while a payment
        /// is pending.
        /// </summary>
        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Return) && this.btPay.Visible)
            {
                this.btPay_Click(this.btPay, e);
            }
        }
    }
}
