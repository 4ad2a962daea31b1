/*
 * Turns the card-payment dialog into a VIP password check that offers spending campaigns. It adds
 * a campaign drop-down in place of the price row and moves the price row down. The check button
 * verifies the encrypted password with a stored procedure. That returns a status text and a
 * campaign table. Picking a campaign caps the amount at that campaign's Amount and stores its
 * DocNo in txDocNo.Tag. The handler uses the DataSet `ds` kept from the last successful check.
 */
using System;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosVipAct : PosCard
    {
        private System.Windows.Forms.Label lbAct = new System.Windows.Forms.Label();
        private System.Windows.Forms.ComboBox cbAct = new System.Windows.Forms.ComboBox();

        System.Data.DataSet ds = null;

        public override void OnLoad()
        {
            base.OnLoad();
            this.Text = lbHead.Text = "输入VIP密码";
            lbPrice.Text = "支付金额：";
            lbDocNo.Text = "VIP 密码：";
            txDocNo.UseSystemPasswordChar = true;
            txDocNo.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
            // The drop-down takes the price box's position and size, then widens by 65 and rises
            // by 10. The price box and its label each move down 30 to make room.
            cbAct.Location = nPrice.Location;
            cbAct.Name = "lbAct";
            cbAct.Size = nPrice.Size;
            cbAct.Width += 65;
            cbAct.Top -= 10;
            cbAct.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            cbAct.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            plMain.Controls.Add(cbAct);
            cbAct.ValueMember = "DocNo";
            cbAct.DisplayMember = "ActName";
            cbAct.SelectedIndexChanged += new EventHandler(cbAct_SelectedIndexChanged);
            nPrice.Top += 30;
            lbAct.Location = lbPrice.Location;
            lbAct.Name = "lbAct";
            lbAct.Size = lbPrice.Size;
            lbAct.Text = "消费活动：";
            lbAct.Font = lbPrice.Font;
            lbAct.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            plMain.Controls.Add(lbAct);
            lbPrice.Top += 30;
        }

        protected override void btChk_Click(object sender, EventArgs e)
        {
            string result = "";
            PosMain pm;
            try
            {
                pm = PosMain.Instance;
                // If the selected payment type is already among this bill's payments, the check is
                // refused, naming that type.
                foreach (long key in posPay.ArPayed.Keys)
                    if (posPay.SelectType.Equals((object)key))
                        result = "无效：本单已用 " + posPay.ArPayType.GetByKey(key).First;
                // A missing VIP takes precedence over the earlier message.
                if (pm.VipId==0) result = "无效：请选择VIP！";
                if(result=="")
                {
                    // If the procedure POSVIPCHK2 exists it is called with the item id only.
                    // Otherwise PosVipChk also gets the store and bill date. Both receive the
                    // encrypted password.
                    if (Func.HasProc("POSVIPCHK2"))
                        ds = DB.ExecuteTransMT("PosVipChk2", 2, pm.ItemId,Func.Encrypt(txDocNo.Text.Trim()), posPay.SelectType);
                    else
                        ds = DB.ExecuteTransMT("PosVipChk", 2, pm.VipId,Func.Encrypt(txDocNo.Text.Trim()),posPay.SelectType,pm.StoreId,pm.BillDate);
                    // The first cell of the first returned table holds the status text that the
                    // "有效" prefix test below reads.
                    result = ds.Tables[0].Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                result = Func.GetErrMsg(ex);
            }
            //启用支付活动
            if (result.StartsWith("有效")) 
            {
                System.Data.DataTable tbAct = ds.Tables[1];
                // With system flag 3969 set, only the first campaign row is kept. The loop runs
                // from the end, so removals never shift rows it has yet to visit.
                if (FM.GetSysFlg(3969))
                {
                    for (int k = tbAct.Rows.Count - 1; k > 0; k--) tbAct.Rows.RemoveAt(k);
                }
                // An empty campaign table clears the previous list and hides the OK button.
                cbAct.DataSource = tbAct;
                if (tbAct.Rows.Count == 0)
                    btOK.Visible = false;
                // Selecting the first campaign lets the selection handler fill in the cap and
                // amount.
                if (cbAct.Items.Count > 0)
                    cbAct.SelectedIndex = 0;
                lbRst.ForeColor = System.Drawing.Color.Black;
            }
            else lbRst.ForeColor = System.Drawing.Color.Red;
            lbRst.Text = result;
        }

        private void cbAct_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbAct.SelectedIndex < 0) return;
            // The chosen campaign's row is looked up again in the kept table by its DocNo, and the
            // first match is used.
            System.Data.DataRow working = ds.Tables[1].Select(string.Format("DocNo='{0}'", cbAct.SelectedValue))[0];            

            maxPrice = Func.ConvertMoney(working["Amount"]);
            txDocNo.Tag = working["DocNo"].ToString();

            // The amount is the smaller of the campaign cap and the amount due. For example,
            // Amount 50 with needPay 80 gives 50.
            nPrice.Value = maxPrice < needPay ? maxPrice : needPay;
            this.SelectAll(nPrice);

            btOK.Visible = true;
            this.AcceptButton = btOK;
        }
    }
}
