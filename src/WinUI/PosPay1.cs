/*
 * A borderless dialog collects a document number and amount for the pay type selected in the
 * PosPay passed to SetPosPay, which must be set before the form loads or checks. The check button
 * rejects numbers already in the paid list, then runs the pay type's stored query and shows its
 * MSG column. A result starting with 有效 stores the AMT limit, fills the amount and reveals OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    public class PosPay1 : FormBase, IPosCard
    {
        protected Panel panel1;
        protected Button btCancel;
        protected Button btOK;
        protected Label lbDocNo;
        protected NumericUpDown nPrice;
        protected Button btChk;
        protected TextBox txDocNo;
        protected Label lbPrice;
        protected TextBox lbRst;
        protected GroupBox gbMain;
        protected Label lbHead;
        protected Panel plMain;

        protected bool IsPass;
        /// <summary>
        /// Limit from the last query that returned a row; it is 0 until then, so OK refuses any
        /// positive amount before a successful check.
        /// </summary>
        protected decimal maxPrice = 0;
        protected decimal needPay = 0;
        protected PosPay posPay;

        public PosPay1()
        {
            InitializeComponent();
        }

        public void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.plMain = new System.Windows.Forms.Panel();
            this.lbRst = new System.Windows.Forms.TextBox();
            this.txDocNo = new System.Windows.Forms.TextBox();
            this.nPrice = new System.Windows.Forms.NumericUpDown();
            this.btChk = new System.Windows.Forms.Button();
            this.lbPrice = new System.Windows.Forms.Label();
            this.lbDocNo = new System.Windows.Forms.Label();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.lbHead = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.plMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nPrice)).BeginInit();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = Normetro.Frame.Common.Const.SKIN;
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(8, 370);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 58);
            this.panel1.TabIndex = 1;
            // 
            // btCancel
            // 
            this.btCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCancel.Location = new System.Drawing.Point(210, 12);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(79, 36);
            this.btCancel.TabIndex = 5;
            this.btCancel.Text = "button1";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(83, 12);
            this.btOK.Margin = new System.Windows.Forms.Padding(0);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(79, 36);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "button1";
            this.btOK.UseVisualStyleBackColor = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // plMain
            // 
            this.plMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.plMain.Controls.Add(this.lbRst);
            this.plMain.Controls.Add(this.txDocNo);
            this.plMain.Controls.Add(this.nPrice);
            this.plMain.Controls.Add(this.btChk);
            this.plMain.Controls.Add(this.lbPrice);
            this.plMain.Controls.Add(this.lbDocNo);
            this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plMain.Location = new System.Drawing.Point(8, 66);
            this.plMain.Name = "plMain";
            this.plMain.Padding = new System.Windows.Forms.Padding(40, 30, 40, 0);
            this.plMain.Size = new System.Drawing.Size(360, 304);
            this.plMain.TabIndex = 2;
            // 
            // lbRst
            // 
            this.lbRst.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.lbRst.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lbRst.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbRst.Location = new System.Drawing.Point(27, 33);
            this.lbRst.Multiline = true;
            this.lbRst.Name = "lbRst";
            this.lbRst.ReadOnly = true;
            this.lbRst.Size = new System.Drawing.Size(283, 71);
            this.lbRst.TabIndex = 4;
            this.lbRst.Text = "点击校验在线判断编号有效性...";
            // 
            // txDocNo
            // 
            this.txDocNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txDocNo.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txDocNo.Font = new System.Drawing.Font("宋体", 12F);
            this.txDocNo.Location = new System.Drawing.Point(102, 121);
            this.txDocNo.Name = "txDocNo";
            this.txDocNo.Size = new System.Drawing.Size(154, 26);
            this.txDocNo.TabIndex = 1;
            this.txDocNo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // nPrice
            // 
            this.nPrice.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nPrice.DecimalPlaces = 2;
            this.nPrice.Font = new System.Drawing.Font("宋体", 12F);
            this.nPrice.Location = new System.Drawing.Point(102, 175);
            this.nPrice.Maximum = new decimal(new int[] {
            -1,
            -1,
            -1,
            0});
            this.nPrice.Minimum = new decimal(new int[] {
            -1,
            -1,
            -1,
            -2147483648});
            this.nPrice.Name = "nPrice";
            this.nPrice.Size = new System.Drawing.Size(154, 26);
            this.nPrice.TabIndex = 3;
            this.nPrice.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btChk
            // 
            this.btChk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btChk.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btChk.Location = new System.Drawing.Point(263, 115);
            this.btChk.Margin = new System.Windows.Forms.Padding(0);
            this.btChk.Name = "btChk";
            this.btChk.Size = new System.Drawing.Size(74, 35);
            this.btChk.TabIndex = 2;
            this.btChk.Text = "校验";
            this.btChk.UseVisualStyleBackColor = true;
            this.btChk.Click += new System.EventHandler(this.btChk_Click);
            // 
            // lbPrice
            // 
            this.lbPrice.Font = new System.Drawing.Font("宋体", 11F);
            this.lbPrice.Location = new System.Drawing.Point(3, 161);
            this.lbPrice.Name = "lbPrice";
            this.lbPrice.Size = new System.Drawing.Size(93, 48);
            this.lbPrice.TabIndex = 0;
            this.lbPrice.Text = "付款：";
            this.lbPrice.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbDocNo
            // 
            this.lbDocNo.Font = new System.Drawing.Font("宋体", 11F);
            this.lbDocNo.Location = new System.Drawing.Point(3, 107);
            this.lbDocNo.Name = "lbDocNo";
            this.lbDocNo.Size = new System.Drawing.Size(93, 48);
            this.lbDocNo.TabIndex = 0;
            this.lbDocNo.Text = "编号：";
            this.lbDocNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plMain);
            this.gbMain.Controls.Add(this.lbHead);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Location = new System.Drawing.Point(2, 2);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 0, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(376, 436);
            this.gbMain.TabIndex = 3;
            this.gbMain.TabStop = false;
            // 
            // lbHead
            // 
            this.lbHead.BackColor = Normetro.Frame.Common.Const.SKIN;
            this.lbHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHead.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbHead.ForeColor = System.Drawing.Color.White;
            this.lbHead.Location = new System.Drawing.Point(8, 14);
            this.lbHead.Name = "lbHead";
            this.lbHead.Padding = new System.Windows.Forms.Padding(16, 0, 0, 0);
            this.lbHead.Size = new System.Drawing.Size(360, 52);
            this.lbHead.TabIndex = 1;
            this.lbHead.Text = "label1";
            this.lbHead.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PosPay1
            // 
            this.AcceptButton = this.btChk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(380, 440);
            this.Controls.Add(this.gbMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PosCard";
            this.Padding = new System.Windows.Forms.Padding(2);
            this.Text = "FormBase";
            this.SizeChanged += new System.EventHandler(this.Form_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.plMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nPrice)).EndInit();
            this.gbMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        public override void OnLoad()
        {
            btOK.Text = "确定";
            btCancel.Text = "取消";

            this.Text = lbHead.Text ="输入" + posPay.SelPayType.First + "编号";

            txDocNo.GotFocus += new System.EventHandler(txDocNo_GotFocus);
            this.txDocNo.Focus();

            SetLetter(txDocNo);
        }

        protected override void OnActivated(EventArgs e)
        {
            this.txDocNo.Focus();
            base.OnActivated(e);
        }

        private void Form_SizeChanged(object sender, EventArgs e)
        {
            gbMain.Left = (this.Width - gbMain.Width) / 2;
            // Centers the group box horizontally and lifts it a tenth of the form height; with
            // Height 600 and box height 436, Top is 164/2 - 60 = 22.
            gbMain.Top = (this.Height - gbMain.Height) / 2 - Height / 10;
        }

        protected virtual void btOK_Click(object sender, EventArgs e)
        {
            decimal max = GetMax();
            // An empty number is reported first; otherwise any amount above GetMax is refused.
            if (Func.IsNull(GetDocNo()))
                ShowWarning("请输入" + lbDocNo.Text);
            else if (GetPrice() > max)
                ShowWarning("付款要在 " + "0" + " - " + Func.Round2(max) + " 之间！");
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// 供程序模拟校验
        /// </summary>
        public void DoCheck()
        {
            btChk_Click(btChk, null);
        }

        protected virtual void btChk_Click(object sender, EventArgs e)
        {
            if (txDocNo.Text.Length == 0)
                ShowWarning("请输入" + lbDocNo.Text);
            else
            {
                string rst = "";

                try
                {
                    // A number equal, after trimming, to the Second of any recorded payment raises
                    // an error naming that entry's First, which the catch shows.
                    foreach (Triobject stri in posPay.ArPayed)
                        if (this.txDocNo.Text.Trim().Equals(Func.ConvertStr(stri.Second).Trim()))
                            Func.ThrowExp("无效：本单已用 " + stri.First);


                    int type = Func.ConvertInt(posPay.SelPayType.Tag);
                    // The first eight characters of Third are dropped and the rest runs as the
                    // query, with item id, type, trimmed number and current amount as parameters.
                    string sql = Func.ConvertStr(posPay.SelPayType.Third).Substring(8);
                    DataTable dt = DB.ExecuteDataTable(sql, PosMain.Instance.ItemId, type,
                        txDocNo.Text.Trim(), nPrice.Value);

                    rst = dt.Rows[0]["MSG"].ToString();
                    this.maxPrice = Func.ConvertMoney(dt.Rows[0]["AMT"]);
                }
                catch (Exception er)
                {
                    // Any failure, such as no returned row or query text under eight characters,
                    // becomes the shown message and leaves maxPrice unchanged.
                    rst = Func.GetErrMsg(er);
                }

                // Only a 有效 prefix enables OK and moves Enter from check to OK.
                if (rst.StartsWith("有效"))
                {
                    nPrice.Value = GetMax();
                    btOK.Visible = true;
                    btOK.Focus();
                    this.AcceptButton = btOK;
                    lbRst.ForeColor = Color.Black;
                }
                else
                    lbRst.ForeColor = Color.Red;

                lbRst.Text = rst;
            }
        }

        protected void txDocNo_GotFocus(object sender, EventArgs e)
        {
            // Returning to the number field hides OK again, so a changed number must be rechecked.
            btOK.Visible = false;
            this.AcceptButton = btChk;
        }

        public decimal GetPrice()
        {
            return nPrice.Value;
        }

        public virtual void SetPrice(decimal value)
        {
            needPay = value;
            nPrice.Value = value;
            // needPay also bounds the spinner to 0 through the required payment.
            nPrice.Minimum = 0;
            nPrice.Maximum = value;
        }

        public string GetDocNo()
        {
            return txDocNo.Text;
        }

        public decimal GetMax()
        {
            // Smaller of query limit and required payment: limit 50, required 80 gives 50.
            return maxPrice < needPay ? maxPrice : needPay;
        }

        public bool GetSubmit()
        {
            return false;
        }

        public void SetPassword(bool isPass)
        {
            IsPass = isPass;
        }

        public void SetPosPay(PosPay pay)
        {
            this.posPay = pay;
        }

        public bool GetVerify(decimal amt, string docNo)
        {
            return true;
        }

        /// <summary>
        /// 确认是否可以退货
        /// </summary>
        /// <param name="amt"></param>
        /// <param name="docNo"></param>
        /// <returns></returns>
        public bool GetVerifyRefund(decimal amt, string docNo)
        {
            return true;
        }

    }

}
