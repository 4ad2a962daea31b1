/*
 * PosCardYZQ checks a VIP's gift voucher before its value is used as payment. FillGiftList loads
 * the VIP's gifts from YZAPI into GiftList and keeps the dictionary in its Tag. Picking an entry
 * copies its number and tag into txDocNo, runs DoCheck and then the OK handler. btChk_Click first
 * checks the already-paid vouchers of the same pay type together with the new one, refuses a
 * number already paid, then asks YZAPI.CheckGift. A valid reply sets the maximum and a discount,
 * which posPay.CheckCardDis must accept before OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosCardYZQ : PosCard
    {
        public override void OnLoad()
        {
            base.OnLoad();
            lbPrice.Text = "支付：";
            btChk.Text = "查询";
            btSel.Visible = true;
        }

        /// <summary>
        /// Requires a selected VIP. Dictionary keys are later split on a comma into voucher number
        /// and tag, and the values are the texts shown in the list.
        /// </summary>
        protected override void FillGiftList(int id)
        {
            if (PosMain.Instance.VipId == 0)
                Func.ThrowExp("请选择VIP");
            Dictionary<string, string> gifts = YZAPI.GetGifts(DB, PosMain.Instance.VipMobil, null);
            foreach (string s in gifts.Values)
                GiftList.Items.Add(s);
            GiftList.Tag = gifts;
        }
        /// <summary>
        /// A right-click does the same as a double-click.
        /// </summary>
        private void GiftList_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                GiftList_MouseDoubleClick(sender, e);
            }
        }

        protected override void GiftList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            GiftList.Visible = false;
            // Index 0 is excluded. The counter below is incremented before the comparison, so list
            // index n selects the n-th key, counting from 1.
            if (GiftList.SelectedItem != null && GiftList.SelectedIndex > 0)
            {
                if (GiftList.Tag is Dictionary<string, string>)
                {
                    Dictionary<string, string> dic = (Dictionary<string, string>)GiftList.Tag;
                    if (dic.Count > 0)
                    {
                        int i = 0;
                        foreach (string sKey in dic.Keys)
                            if (++i == GiftList.SelectedIndex)
                            {
                                // Each key must contain a comma, or getKey[1] throws.
                                string[] getKey = sKey.Split(',');
                                txDocNo.Text = getKey[0];
                                txDocNo.Tag = getKey[1];
                                DoCheck();
                                btOK_Click(sender, e);
                            }
                    }
                }
            }
        }


        protected override void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0)
                ShowWarning("请输入" + lbDocNo.Text);
            else
            {
                string rst = "";
                try
                {
                    int type = Func.ConvertInt(posPay.SelPayType.Tag);
                    string priorgifts = "";
                    foreach (Triobject x in posPay.ArPayed)
                    {
                        // Entries whose Tag matches the selected pay type are joined with the new
                        // number last; paid A and B plus typed C give "A,B,C". With no earlier
                        // entries this combined check is skipped.
                        if (type.Equals(Func.ConvertInt( x.Tag)))
                            priorgifts = priorgifts + x.Second + ",";
                    }
                    if (!Func.IsNull(priorgifts))
                    {
                        priorgifts = priorgifts + txDocNo.Text;
                        YZAPI.CheckGifts(DB, PosMain.Instance.ItemId.ToString(), priorgifts, null);
                    }

                    foreach (Triobject x in posPay.ArPayed)
                        if (txDocNo.Text.Trim().Equals(x.Second))
                            rst = "无效：本单已用 " + x.First;
                    if (rst == "")
                    {
                        // A tag set by a list pick is sent with the number and then cleared, so a
                        // later manual check does not reuse it.
                        rst = YZAPI.CheckGift(DB, PosMain.Instance.ItemId.ToString(), txDocNo.Text, Func.ConvertStr(txDocNo.Tag), null);
                        txDocNo.Tag = null;
                    }
                }
                catch (Exception err)
                {
                    rst = Func.GetErrMsg(err);
                }
                if (rst.StartsWith("有效"))
                {
                    string[] x = rst.Split(',');
                    rst = x[0];
                    txDocNo.Tag = x.Length > 1 ? Func.ConvertStr(x[1]) : txDocNo.Text;
                    maxPrice = x.Length > 2 ? Func.ConvertMoney(x[2]) : 0;
                    // The fourth part is the discount passed to posPay.CheckCardDis, 100 when
                    // absent; a non-empty reply from it replaces the message and OK stays hidden.
                    decimal disPrice = x.Length > 3 ? Func.ConvertMoney(x[3]) : 100;
                    string r2 = posPay.CheckCardDis(this, disPrice);
                    if (r2 == "")
                    {
                        nPrice.Value = GetMax();
                        btOK.Visible = true;
                        btOK.Focus();
                        AcceptButton = btOK;
                        lbRst.ForeColor = Color.Black;
                    }
                    else
                    {
                        lbRst.ForeColor = Color.Red;
                        rst = r2;
                    }
                }
                else
                    lbRst.ForeColor = Color.Red;
                lbRst.Text = rst;
            }
        }

        /// <summary>
        /// The try block returns true unconditionally, so every amount and number passes this step.
        /// </summary>
        public override bool GetVerify(decimal amt, string docNo)
        {
            try
            {
                return true;
            }
            catch (Exception err)
            {
                ShowWarning(err);
                return false;
            }
        }

    }
}
