/*
 * Gives the card-payment dialog a coupon check: the entered code is rejected if this bill already
 * used it, otherwise it is redeemed through QKHelper.UseCard, and an empty result counts as
 * success. After any check the price is reset to zero and OK is shown. OK then closes the dialog
 * only for an amount from zero up to GetMax().
 */
using System;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosCardQK : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "面值：";
            btChk.Text = "核销";
        }

        protected override void btOK_Click(object sender, EventArgs e)
        {
            // A negative amount is rejected, while zero passes through to the upper-bound check.
            if (GetPrice() < 0)
                this.ShowWarning("面值要大于零！");
            else if (GetPrice() <= GetMax())
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
            else ShowWarning("面值要在 0 - " + Func.Round2(GetMax()) + " 之间！");
        }

        protected override void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0)
            {
                this.ShowWarning("请输入" + lbDocNo.Text);
                return;
            }
            string result = "";
            string txt = txDocNo.Text.Trim();
            try
            {
                int role = Func.ConvertInt(posPay.SelPayType.Tag);
                // Each payment already on the bill is compared with the trimmed code. A match
                // fills in the message, and the last match wins.
                foreach (Triobject lvi in posPay.ArPayed)
                    if (txt.Equals(lvi.Second))
                        result = "无效：本单已用 " + lvi.First;
                if (result == "")
                {
                    // The coupon is redeemed only when no earlier payment on this bill used the
                    // same code.
                    QKHelper qk = new QKHelper(CID,DB);
                    result = qk.UseCard(txt);
                }
            }
            catch (Exception ex)
            {
                // An exception becomes the message, so it is shown in red like any other
                // rejection.
                result = Func.GetErrMsg(ex);
            }
            if (result == "")
            {
                txDocNo.Tag = txt;
                // A redeemed coupon lifts the cap held in maxPrice, so the cashier enters its face
                // value.
                maxPrice = 9999999;
                this.AcceptButton = btOK;
                lbRst.Text ="有效："+txt + " 优惠券可用，并已核销。";
                lbRst.ForeColor = System.Drawing.Color.Black;
            }
            else
            {
                lbRst.Text = result;
                lbRst.ForeColor = System.Drawing.Color.Red;
            }
            // These steps run for both valid and invalid results, so OK is always shown and the
            // amount is reset to zero.
            btOK.Visible = true;
            this.AcceptButton = btOK;
            SetPrice(0);
            this.SelectAll(nPrice);
        }

    }
}
