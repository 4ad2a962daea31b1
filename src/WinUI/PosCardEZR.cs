/*
 * Checks a coupon code typed into txDocNo against a remote HTTP service and records it for later
 * redemption. btChk_Click rejects codes already used on this sale, posts the code with the amount
 * still owed, and checks that the coupon's member number matches the sale's and that the sale
 * meets its price threshold. It then sets maxPrice and shows btOK. GetVerify posts the actual use
 * request for a positive amount and reports success as a bool.
 */
using System;
using System.Linq;
using Normetro.Frame.Common;
using LitJson;

namespace Normetro.Frame.WinUI
{
    public class PosCardEZR : PosCard
    {
        #region 消费卡支持
        /// <summary>
        /// base.OnLoad runs first, so these texts replace whatever labels it sets.
        /// </summary>
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "面值：";
            btChk.Text = "核销";
        }

        protected override void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0)
                ShowWarning("请输入" + lbDocNo.Text);
            else
            {
                try
                {
                    // Each existing payment pairs its payment name (First) with the code it used
                    // (Second), so a code already on this sale is refused by name.
                    foreach (Triobject triple in posPay.ArPayed)
                        if (txDocNo.Text.Trim().Equals(triple.Second))
                            Func.ThrowExp("无效：本单已用 " + triple.First);

                    // Only the exact string "False" in Status counts as a refusal; its Msg is
                    // thrown and ends up red in lbRst through the catch below.
                    string json = DB.PostHttp("EZRHttp", "EzrCoupScan", CID.ToString(), GetDocNo(), needPay.ToString()).scale;
                    JsonData jsonData = JsonMapper.ToObject(json);
                    if ("False".Equals(jsonData["Status"].ToString()))
                        Func.ThrowExp(jsonData["Msg"].ToString());

                    PosMain posMain = PosMain.Instance;
                    JsonData Result = jsonData["Result"];
                    // The coupon must belong to the member on the current sale, compared as
                    // strings.
                    if (posMain.VipNo != Func.ConvertStr(Result["OldCode"]))
                    {
                        Func.ThrowExp("此消费卷和本单会员不匹配");
                    }
                    double PriceLimit = double.Parse(Result["PriceLimit"].ToString());
                    if ((double)posMain.FAmount < PriceLimit)
                    {
                        Func.ThrowExp("本单消费金额未满足消费卷使用门槛");
                    }
                    decimal value = Func.ConvertMoney(Result["CouponValue"].ToString());
                    lbRst.Text = "有效：面额【" + value + "】";
                    // For "ZK" the value is a fraction, and the cap is the part of the sale's line
                    // total it takes off. For example, amt 200 and value 0.8 give 200 - 160 = 40,
                    // and the label shows 80%.
                    if (Result["CouponType"].ToString() == "ZK")
                    {
                        decimal amt = Func.ConvertMoney(DB.ExecuteScalarStr("select nvl(sum(famount),0) from tmpretaildt where masterid=:1", posMain.ItemId));

                        maxPrice = Math.Round(amt - (amt * value), 2);
                        lbRst.Text = "有效：折扣【" + (value * 100) + "%】本单金额：" + amt;
                    }
                    else
                        maxPrice = value;

                    nPrice.Value = GetMax();
                    // btOK becomes visible and the Enter key target only after every check above
                    // has passed.
                    btOK.Visible = true;
                    btOK.Focus();
                    AcceptButton = btOK;
                    lbRst.ForeColor = System.Drawing.Color.Black;
                }
                catch (Exception ex)
                {
                    lbRst.ForeColor = System.Drawing.Color.Red;
                    lbRst.Text = Func.GetErrMsg(ex);
                }
            }
        }

        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                // A zero or negative amount skips the remote call and still counts as verified.
                if (amt > 0)
                {
                    PosMain posMain = PosMain.Instance;
                    // The request carries the store, sale id, sale total, operator code and coupon
                    // code; a refusal is shown as a warning and returns false.
                    string json= DB.PostHttp("EZRHttp", "EzrCoupUse", CID.ToString(), posMain.Store, posMain.MasterId, posMain.FAmount.ToString(), FormBase.User.UserCode, docNo).scale;
                    JsonData jsonData = JsonMapper.ToObject(json);
                    if ("False".Equals(jsonData["Status"].ToString()))
                        Func.ThrowExp(jsonData["Msg"].ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }

        }
        #endregion

    }


}
