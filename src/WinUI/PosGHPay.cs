/*
 * Runs a payment or refund dialog through EPAY HTTP requests, with the mode chosen by the sign of
 * FAMOUNT, which the caller sets along with MASTERID, ItemId, ORIG and the store fields. For a
 * payment, btPay_Click posts a Pay request and then hands off to btOK_Click. btOK_Click polls
 * Query up to a set number of times and closes with OK only when the reported amount equals
 * FAMOUNT, writing the settled amount and coupon back into the public fields. A refund posts a
 * Refund against the original order and then goes through the same polling path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Printing;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary> 农信支付 </summary>
    public partial class PosGHPay : FormBase
    {
        public PosGHPay()
        {
            InitializeComponent();
        }

        public override void OnLoad()
        {
            try
            {
                // Dots in the document number are turned into underscores before it is shown or
                // sent.
                MASTERID = MASTERID.Replace(".", "_");
                if (FAMOUNT < 0)//退款
                {
                    tabMain.TabPages.Remove(tabPage1);
                    tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
                    string[] item;
                    // Without an ItemId the original-sale fields come from ORIG. Otherwise the
                    // stored procedure returns them as one comma-separated string: document,
                    // amount, order number.
                    if (ItemId <= 0)
                        item = ORIG;
                    else
                    {
                        string re = DB.ExecuteScalar("busRetail_GetOrigGH", TableId, ItemId);
                        item = re.Split(',');
                    }
                    if (item.Length > 1)
                    {
                        ORIGDOC = item[0].Replace(".", "_");
                        ORIGAMT = Func.ConvertMoney(item[1]);
                        OrigOrder = item[2];
                        // The first two characters of the original order become TranType, which
                        // later Query calls send and GetTypeName displays.
                        TranType = OrigOrder.Substring(0, 2);
                        // A refund is capped at the original amount. For example, FAMOUNT -150
                        // against ORIGAMT 100 becomes -100.
                        if (ORIGAMT < Math.Abs(FAMOUNT)) FAMOUNT = -ORIGAMT;
                        lbOrig.Text = "原单：" + ORIGDOC + "　　　原单金额：" + Func.ToRMB(ORIGAMT) + "  " + GHPay.GetTypeName(TranType);
                    }
                    else
                    {
                        btRefund.Enabled = false;
                        ShowWarning("请先创建存储过程 busRetail_GetOrigGH");
                    }
                    // This timer fires once after 100 ms, turns itself off and moves focus to
                    // btRefund. The payment-mode timer below is created but not enabled.
                    timer = new Timer(gs);
                    timer.Tick += timer2_Tick;
                    timer.Interval = 100;
                    timer.Enabled = true;
                    CancelButton = btCancel2;
                }
                else
                {
                    tabMain.TabPages.Remove(tabRefund);
                    txCode.Focus();
                    timer = new Timer(gs);
                    timer.Tick += timer_Tick;
                    timer.Interval = 1000;
                    CancelButton = btCancel;
                }
                lbDoc.Text = "单据编号：" + MASTERID;
                lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);
                tabMain.SelectedIndexChanged += tabMain_SelectedIndexChanged;
                // Called once directly so the payment tab puts focus in txCode at load.
                tabMain_SelectedIndexChanged(tabMain, null);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                Close();
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            timer.Enabled = false;
            btRefund.Focus();
        }

        private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (timer != null && timer.Enabled)
                timer.Enabled = false;
        }

        private void Form_SizeChanged(object sender, EventArgs e)
        {
            // Centres the panel horizontally and raises it above centre by a tenth of the form
            // height.
            plMain.Left = (Width - plMain.Width) / 2;
            plMain.Top = (Height - plMain.Height) / 2 - Height / 10;
        }

        void tabMain_SelectedIndexChanged(object sender, EventArgs e)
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

        private void btPay_Click(object sender, EventArgs e)
        {
            try
            {
                // "15" is used when a code is entered. An empty code, once the user confirms,
                // switches to "00". Later Query calls send this value.
                TranType = "15";
                if (txCode.Text == "")
                {
                    if (!ShowQuestion("是否要刷卡支付？"))
                        return;
                    TranType = "00";
                }
                // Hiding btPay stops a second Pay while the result is pending; it reappears only
                // if the request is refused.
                btPay.Visible = false;
                btOK.Visible = true; btOK.Focus();
                string code = txCode.Text.Trim();
                JsonOut jr = null;
                jr = EPAY("Pay", MASTERID, FAMOUNT, code);
                if (jr.success)
                    btOK_Click(2, null);
                else
                {
                    ShowWarning(jr.error);
                    btPay.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        void OKClose(JsonOut jsout)
        {
            // The reply's scale holds the settled amount first and the coupon second; for a refund
            // the amount is negated to keep FAMOUNT's sign.
            string[] re = Func.Split(jsout.scale);
            timer.Enabled = false;
            decimal amt = Func.ConvertMoney(re[0]);
            if (FAMOUNT < 0) amt = -amt;
            FAMOUNT = amt;
            COUPON = re[1];
            Query2 = COUPON;
            OKClose();
        }

        void OKClose()
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        void timer_Tick(object sender, EventArgs e)
        {

        }

        public string BusType;
        public string BusProc;
        private Timer timer;
        private int waits;
        public int ItemId;
        public int STOREID;
        public string STORENO;
        public string MASTERID;
        public string ORIGDOC;
        public decimal FAMOUNT;
        public decimal ORIGAMT;
        public string COUPON;
        public string[] ORIG;
        public string TYPENAME;
        public string TranType;
        public string OrigOrder;//原单编号
        private int times = 2;

        private void btOK_Click(object sender, EventArgs e)
        {
            // An int sender sets the number of Query attempts; a real button click allows one
            // attempt with no wait.
            if (sender is int) times = (int)sender;
            else times = 1;
            JsonOut jsout = new JsonOut();
            userWait1.RunAync(delegate
            {
                // The loop stops on the first success or once times reaches zero. With times 2 it
                // sleeps 5 s, queries, then on failure queries once more without sleeping.
                while (jsout.success == false)
                {
                    if (times > 1)
                        Func.Sleep(5000);
                    if (times-- <= 0) break;
                    try
                    {
                        jsout = EPAY("Query", MASTERID, TranType, FAMOUNT < 0);
                    }
                    catch (Exception ee)
                    {
                        // A thrown request leaves success false, so the loop tries again while
                        // attempts remain and shows the message in userWait1.
                        jsout.error = ee.Message;
                        userWait1.ShowMessage(jsout.error);
                    }
                }
                times = 1;
            }, delegate
            {
                // The second delegate acts on the jsout left by the polling delegate.
                if (jsout.success)
                {
                    decimal amt = Func.ConvertMoney(Func.Split(jsout.scale, ",")[0]);
                    if (FAMOUNT < 0) amt = -amt;
                    // A mismatch such as 99.50 paid against 100 only writes a message, and the
                    // dialog stays open.
                    if (amt != FAMOUNT)//金额不符
                    {
                        string emsg = "已支付金额 " + amt + " 和本单金额 " + FAMOUNT + "不符，请检查";
                        if (FAMOUNT < 0)
                            lbOrig.Text = emsg;
                        else
                            lbPompt.Text = emsg;
                    }
                    else
                        OKClose(jsout);
                }
                else
                {
                    if (FAMOUNT < 0)
                        lbOrig.Text = jsout.error;
                    else
                        lbPompt.Text = jsout.error;
                }
            });
        }

        private void txCode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && btPay.Visible)
            {
                btPay_Click(btPay, e);
            }
        }

        /// <summary>
        /// Appends STOREID and STORENO as the last two arguments. For example, ("Pay", M, 100, "X")
        /// sends [M, 100, "X", STOREID, STORENO] under the method name with query appended.
        /// </summary>
        JsonOut EPAY(string query, params object[] args)
        {
            object[] para = new object[args.Length + 2];
            args.CopyTo(para, 0);
            para[para.Length - 2] = STOREID;
            para[para.Length - 1] = STORENO;
            return DB.PostHttpMT("EPAY", "工行支付." + query, UserId, para);
        }

        private void btRefundChk_Click(object sender, EventArgs e)
        {
            // A single Query with no wait checks whether the refund has already gone through.
            btOK_Click(1, null);
        }

        private void btRefund_Click(object sender, EventArgs e)
        {
            try
            {
                if (ShowQuestion("确定要退款 " + Func.ToRMB(FAMOUNT) + "？"))
                {
                    JsonOut jr = new JsonOut();
                    btRefund.Visible = false;
                    // FAMOUNT is negative here, so the refund is sent as a positive amount with
                    // the original order and the current document.
                    jr = EPAY("Refund", OrigOrder, MASTERID, -FAMOUNT);
                    if (jr.success)
                        btOK_Click(2, null);
                    else
                        ShowWarning("退款失败：" + jr.error);
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btOK2_Click(object sender, EventArgs e)
        {
            waits = -1;
            timer.Enabled = true;
        }

        private void btCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // After the user confirms, a single Query with no wait settles a payment that
                // succeeded remotely but was not recorded.
                if (ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。"))
                {
                    btOK_Click(1, null);
                }
            }
            catch (Exception ex)
            {
                // Turns the timer off when the confirmation fails.
                timer.Enabled = false;
                ShowWarning("二次确认失败：" + ex.Message);
            }
        }
    }
}
