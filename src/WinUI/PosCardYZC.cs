/*
 * Card payment panel variant that pays from a VIP's stored balance: on load it relabels the panel,
 * hides the document number box and immediately runs the balance lookup, and its verification step
 * accepts every amount without checking.
 */
using Normetro.Frame.Common;
using System;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.WinUI
{
    public class PosCardYZC : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "支付：";
            btChk.Text = "查询";
            txDocNo.Visible = false;
            btChk_Click(null, null);
        }
        protected override void btChk_Click(object sender, EventArgs e)
        {
            try
            {
                if (PosMain.Instance.VipId == 0) Func.ThrowExp("请选择VIP");
                maxPrice = Func.ConvertMoney(DB.ExecuteScalarStr("Select TOTLEAMOUNT from defvip where id=:1", PosMain.Instance.VipId));
                // GetMax runs after maxPrice has been refreshed from the VIP's TOTLEAMOUNT.
                nPrice.Value = GetMax();
                btOK.Visible = true;
                btOK.Focus();
                AcceptButton = btOK;
                lbRst.Text = "余额：" + maxPrice.ToString();
                lbRst.ForeColor = Color.Black;
            }
            catch (Exception ex)
            {
                // Any failure is shown in red in place of the balance.
                lbRst.ForeColor = Color.Red;
                lbRst.Text = Func.GetErrMsg(ex);
            }
        }
        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                // No check is made here, so verification always succeeds.
                return true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }
    }
}
