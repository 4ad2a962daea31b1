/*
 * Checks a VIP password for the selected payment type in the POS payment dialog and, when the
 * database accepts it, suggests an amount and lets the cashier confirm. OnLoad relabels the
 * inherited card form for password entry, and btChk_Click builds a result string from local
 * checks, a stored procedure or an exception, then colours and shows it.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// PosVipPay 的摘要说明
    /// </summary>
    public class PosVipPay : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            Text = lbHead.Text = posPay.SelPayType.First + "：输入VIP密码";
            lbPrice.Text = "支付金额：";
            lbDocNo.Text = "VIP 密码：";
            txDocNo.UseSystemPasswordChar = true;
            txDocNo.CharacterCasing = CharacterCasing.Normal;
        }

        protected override void btChk_Click(object sender, EventArgs e)
        {
            string rs = "";
            try
            {
                PosMain Pos = PosMain.Instance;
                // Rejects a payment type already used on this bill; the VIP check below runs after
                // it, so a missing VIP overwrites this message.
                foreach (long id in posPay.ArPayed.Keys) if (posPay.SelectType.Equals(id)) rs = "无效：本单已用 " + posPay.ArPayType.GetByKey(id).First;
                if (Pos.VipId == 0) rs = "无效：请选择VIP！";
                if (rs == "")
                {
                    DataSet s;
                    // Calls PosVipChk2 when Func.HasProc reports it, otherwise PosVipChk with
                    // store and bill date; both receive the trimmed password passed through
                    // Func.Encrypt.
                    if (Func.HasProc("POSVIPCHK2")) s = DB.ExecuteTransMT("PosVipChk2", 2, Pos.ItemId, Func.Encrypt(txDocNo.Text.Trim()), posPay.SelectType);
                    else s = DB.ExecuteTransMT("PosVipChk", 2, Pos.VipId, Func.Encrypt(txDocNo.Text.Trim()), posPay.SelectType, Pos.StoreId, Pos.BillDate);
                    rs = s.Tables[0].Rows[0][0].ToString();
                }
            }
            catch (Exception err) { rs = Func.GetErrMsg(err); }
            // A valid reply may carry a limit after a comma: for "有效,50" the amount becomes 50
            // when needPay is 80, or 30 when needPay is 30; a negative needPay is used as is.
            if (rs.StartsWith("有效"))
            {
                string[] t = rs.Split(',');
                rs = t[0];
                maxPrice = t.Length > 1 ? Func.ConvertMoney(t[1]) : 0;
                if (maxPrice > 0 && needPay > 0) nPrice.Value = maxPrice < needPay ? maxPrice : needPay;
                else if (needPay < 0) nPrice.Value = needPay;
                else nPrice.Value = 0;
                SelectAll(nPrice);
                btOK.Visible = true;
                AcceptButton = btOK;
                lbRst.ForeColor = Color.Black;
            }
            else lbRst.ForeColor = Color.Red;
            lbRst.Text = rs;
        }
    }
}
