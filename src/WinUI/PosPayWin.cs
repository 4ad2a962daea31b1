/*
 * Two card-payment dialogs built on PosCard look up how much a card number typed into txDocNo can
 * pay, then charge it once the amount is confirmed. btChk_Click rejects a number already used on
 * this bill, queries the available value into maxPrice, fills nPrice from GetMax and shows btOK.
 * GetVerify is the later charging step and returns false after showing a warning if the call
 * fails. PosCardBC talks to "CentCard" through Builder.Invoke, while PosCardYZ posts to "YZHttp"
 * and treats success == false as an error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosCardBC : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "卡号：";
            btChk.Text = "查询";
        }
        protected override void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0) ShowWarning("请输入" + lbDocNo.Text);
            else
            {
                try
                {
                    // Strips leading and trailing ';' and '?' characters, so ';12345?' becomes
                    // '12345' before the duplicate check and the query.
                    txDocNo.Text = txDocNo.Text.Trim(';').Trim('?');
                    // Each earlier payment keeps its number in Second and its label in First; a
                    // match throws, so the catch shows the message in red and btOK is never made
                    // visible.
                    foreach (Triobject j in posPay.ArPayed) if (txDocNo.Text.Trim().Equals(j.Second)) Func.ThrowExp("无效：本单已用 " + j.First);

                    // The converted query result becomes maxPrice, which is also the balance shown
                    // below; nPrice then takes whatever GetMax derives from it.
                    maxPrice = Func.ConvertMoney(Builder.Invoke("CentCard", "Query", PosMain.Instance.Store, User.UserCode, GetDocNo(), ""));
                    nPrice.Value = GetMax();
                    btOK.Visible = true;
                    btOK.Focus();
                    // Making btOK the AcceptButton lets Enter confirm the amount once the check
                    // has passed.
                    this.AcceptButton = btOK;
                    lbRst.Text = "余额：" + maxPrice.ToString();
                    lbRst.ForeColor = Color.Black;
                }
                catch (Exception z1)
                {
                    lbRst.ForeColor = Color.Red;
                    lbRst.Text = Func.GetErrMsg(z1);
                }
            }

        }


        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                // A zero or negative amount skips the Pay call and still counts as verified; a
                // positive one sends MasterId and the amount as text.
                if (amt > 0) Builder.Invoke("CentCard", "Pay", PosMain.Instance.Store, User.UserCode, docNo, "", PosMain.Instance.MasterId, amt.ToString());
                return true;
            }
            catch (Exception z1)
            {
                ShowWarning(z1);
                return false;
            }
        }
    }

    public class PosCardYZ : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "面值：";
            btChk.Text = "核销";
        }
        protected override void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0) ShowWarning("请输入" + lbDocNo.Text);
            else
            {
                try
                {
                    // Unlike PosCardBC, the ';' and '?' characters are not stripped here before
                    // the comparison.
                    foreach (Triobject j in posPay.ArPayed) if (txDocNo.Text.Trim().Equals(j.Second)) Func.ThrowExp("无效：本单已用 " + j.First);

                    // needPay is sent with the code, so the returned scale is the value the
                    // service allows against this bill.
                    JsonOut p = DB.PostHttp("YZHttp", "GetGift", CID, GetDocNo(), needPay.ToString());
                    if (p.success == false) Func.ThrowExp(p.error);
                    maxPrice = Func.ConvertMoney(p.scale);
                    nPrice.Value = GetMax();
                    btOK.Visible = true;
                    btOK.Focus();
                    this.AcceptButton = btOK;
                    lbRst.Text = "可以使用";
                    lbRst.ForeColor = Color.Black;
                }
                catch (Exception z1)
                {
                    lbRst.ForeColor = Color.Red;
                    lbRst.Text = Func.GetErrMsg(z1);
                }
            }

        }

        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                if (amt > 0)
                {
                    // SetGift receives the store id rather than the amount; amt only decides
                    // whether the call is made.
                    JsonOut p = DB.PostHttp("YZHttp", "SetGift", CID, docNo, PosMain.Instance.StoreId.ToString());
                    if (p.success == false) Func.ThrowExp(p.error);
                }
                return true;
            }
            catch (Exception z1)
            {
                ShowWarning(z1);
                return false;
            }
        }
    }
}
