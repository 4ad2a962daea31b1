/*
 * PosCardQZY checks a coupon number for a VIP before its value is used as payment. btChk_Click
 * refuses numbers already in the payment list and requires the VIP mobile from PosMain. It then
 * asks QZYHelper and, for a reply starting with 有效, runs a database check. It then takes the tag
 * and maximum value from the comma-separated reply and enables OK. btOK_Click accepts the entered
 * amount only within the range set by that maximum.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
        public class PosCardQZY : PosCard
        {
            public override void OnLoad()
            {
                base.OnLoad();
                lbPrice.Text = "面值：";
                btChk.Text = "检测";
            }
            protected override void btOK_Click(object sender, EventArgs e)
            {
                // Negative values are refused and anything from 0 up to GetMax is accepted; with a
                // maximum of 50, 50 closes with OK and 50.01 shows the range warning.
                if (GetPrice() < 0)
                    ShowWarning("面值要大于零！");
                else if (GetPrice() <= GetMax())
                {
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                    ShowWarning("面值要在 0 - " + Normetro.Frame.Common.Func.Round2(GetMax()) + " 之间！");
            }
            protected override void btChk_Click(object sender, EventArgs e)
            {
                if (txDocNo.Text.Length == 0)
                    ShowWarning("请输入" + lbDocNo.Text);
                else
                {
                    string rst = "";
                    string docno = txDocNo.Text.Trim();
                    try
                    {
                        int zfb_qzy = Func.ConvertInt(posPay.SelPayType.Tag);
                        // Each entry's Second is compared with the typed number; a match gives a
                        // refusal naming that entry's First, and a later match overwrites an
                        // earlier one.
                        foreach (Triobject x in posPay.ArPayed)
                            if (docno.Equals(x.Second))
                                rst = "无效：本单已用 " + x.First;
                        if (rst == "")
                        {
                            QZYHelper Qzy = new QZYHelper(CID);
                            PosMain pos = PosMain.Instance;
                            string vipMobil = pos.VipMobil;
                            // Without a VIP mobile no remote lookup is made.
                            if (Func.IsNull(vipMobil))
                                rst = "无效：请输入VIP手机号";
                            else
                                rst = Qzy.getCouponInfo(docno, vipMobil);
                        }
                    }
                    catch (Exception err)
                    {
                        rst = Func.GetErrMsg(err);
                    }
                    if (rst.StartsWith("有效"))
                    {
                        // A valid coupon is still checked in the database by CID, coupon type and
                        // number; any message returns early, before the OK button is enabled.
                        string errMsg = DB.ExecuteScalar("PosCardNoChk", CID, "齐著云优惠券", docno);
                        if (!Func.IsNull(errMsg))
                        {
                            lbRst.ForeColor = Color.Red;
                            lbRst.Text =errMsg;
                            return;
                        }

                        // Reply "有效,A1,30" shows 有效, stores A1 in txDocNo.Tag and sets maxPrice to
                        // 30; missing parts fall back to the typed number and 0.
                        string[] x = rst.Split(',');
                        rst = x[0];
                        txDocNo.Tag = x.Length > 1 ? Func.ConvertStr(x[1]) : txDocNo.Text;
                        maxPrice = x.Length > 2 ? Func.ConvertMoney(x[2]) : 0;
                            nPrice.Value = GetMax();
                            btOK.Visible = true;
                            AcceptButton = btOK;
                            SelectAll(nPrice);
                            lbRst.ForeColor = Color.Black;
                    }
                    else
                        lbRst.ForeColor = Color.Red;
                    lbRst.Text = rst;
                }
            }
        }
}
