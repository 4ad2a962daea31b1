/*
 * Validates a VIP payment type on the card payment dialog. The password box is hidden, and the
 * check runs on load with the VIP's stored password. The check rejects the type if this order
 * already used it or no VIP is selected. Otherwise the database procedure PosVipChk2 returns the
 * verdict. A verdict starting with 有效 may carry a limit that caps the amount and reveals the OK
 * button; anything else is shown in red.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Normetro.Frame.Common;
using System.Drawing;

namespace Normetro.Frame.WinUI {
    public class PosCardYZJF : PosCard {

        public override void OnLoad() {
            base.OnLoad();
            this.Text = lbHead.Text = posPay.SelPayType.First.ToString();
            lbPrice.Text = "支付金额：";
            lbDocNo.Text = "VIP 密码：";
            this.txDocNo.UseSystemPasswordChar = true;
            this.txDocNo.CharacterCasing = CharacterCasing.Normal;
            txDocNo.Visible = lbDocNo.Visible = false;
            // Runs the check at once with no sender, since no password is typed; the stored one is
            // read instead.
            btChk_Click(null, null);
        }

        protected override void btChk_Click(object sender, EventArgs e) {
            string rst = "";
            try {
                var posm = PosMain.Instance;
                // A match marks the type as already used, but a missing VIP below overwrites that
                // message.
                foreach (long id in posPay.ArPayed.Keys)
                    if (posPay.SelectType.Equals(id))    
                        rst = "无效：本单已用 " + posPay.ArPayType.GetByKey(id).First;
                if (posm.VipId == 0) {
                    rst = "无效：请选择VIP！";
                }
                if (rst == "") {
                    string pswd = DB.ExecuteScalarStr("select vippswd from defvip where id=:1", posm.VipId);
                    DataSet ds = DB.ExecuteTransMT("PosVipChk2", 2, posm.ItemId, pswd, posPay.SelectType);
                    rst = ds.Tables[0].Rows[0][0].ToString();
                }
            } catch (Exception exp) {
                rst = exp.GetErrMsg();
            }
            if (rst.StartsWith("有效")) {
                string[] vs = rst.Split(',');
                rst = vs[0];
                // With reply 有效,300 and needPay 500, maxPrice is 300 and the amount becomes 300;
                // with no limit part maxPrice is 0, so the amount becomes 0.
                maxPrice = vs.Length > 1 ? vs[1].ConvertMoney() : 0;
                nPrice.Value = Math.Abs(maxPrice) < Math.Abs(needPay) ? maxPrice : needPay;
                SelectAll(nPrice);
                btOK.Visible = true;
                this.AcceptButton = btOK;
                lbRst.ForeColor = Color.Black;
            } else lbRst.ForeColor = Color.Red;
            lbRst.Text = rst;
        }
    }

}
