/*
 * Shows a payment dialog that takes a card or voucher number, validates it through a database
 * procedure, and lets the cashier confirm an amount capped by both the card's usable value and the
 * amount still owed. SetPosPay has to run before OnLoad, because the header text and the check
 * read posPay's selected pay type and its list of payments already made. SetPrice stores needPay
 * and bounds the spinner, a successful check stores maxPrice, and GetMax returns the smaller of
 * the two. PosCardSms adds a step after a successful check: OK stays hidden until an SMS code is
 * accepted.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
	
	public class PosCard : FormBase, IPosCard
	{
		protected Panel panel1;
		protected Button btCancel;
		protected Button btOK;
		protected Label lbDocNo;
		protected NumericUpDown  nPrice;
		protected Button btChk;
		protected TextBox txDocNo;
		protected Label lbPrice;
		protected TextBox lbRst;
		protected GroupBox gbMain;
		protected Label lbHead;
		protected Panel plMain;
        protected Button btSel;
     
        protected PosPay posPay;
	

		public PosCard()
		{
			InitializeComponent();
		}

        /// <summary>
        /// needPay comes from SetPrice and maxPrice from the last successful check; maxPrice stays
        /// 0 until a check succeeds.
        /// </summary>
        protected decimal maxPrice = 0m, needPay = 0m;
        protected ListBoxH GiftList = null;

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
            this.btSel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.plMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nPrice)).BeginInit();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(162)))));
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
            this.plMain.Controls.Add(this.btSel);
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
            this.lbRst.Text = "点击校验在线判断有效性...";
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
            this.lbHead.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(78)))), ((int)(((byte)(162)))));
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
            // btSel
            // 
            this.btSel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSel.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btSel.Location = new System.Drawing.Point(263, 169);
            this.btSel.Margin = new System.Windows.Forms.Padding(0);
            this.btSel.Name = "btSel";
            this.btSel.Size = new System.Drawing.Size(74, 35);
            this.btSel.TabIndex = 2;
            this.btSel.Text = "选择";
            this.btSel.UseVisualStyleBackColor = true;
            this.btSel.Visible = false;
            this.btSel.Click += new System.EventHandler(this.btSel_Click);
            // 
            // PosCard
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

		private void btCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		

		public override void OnLoad()
		{
			btOK.Text = "确定";
			btCancel.Text = "取消";
			// The window caption and the header label both show the selected pay type's display
			// name.
			Text = lbHead.Text = "输入" + posPay.SelPayType.First + "编号";
			txDocNo.GotFocus += new EventHandler(txDocNo_GotFocus);
			txDocNo.Focus();
			
			SetLetter(txDocNo);
            //只有消费券有赠送功能
            btSel.Visible = posPay.SelPayType.First.Equals("消费券") && PosMain.Instance.VipId > 0;
		}

		
		protected override void OnActivated(EventArgs e)
		{
			txDocNo.Focus();
			base.OnActivated (e);
		}

		private void Form_SizeChanged(object sender, EventArgs e)
		{
			// Centres the group box horizontally and raises it by a tenth of the height, e.g. an
			// 800x600 form gives Left (800-376)/2 = 212 and Top (600-436)/2 - 60 = 22.
			gbMain.Left = (Width - gbMain.Width) / 2;
			gbMain.Top = (Height - gbMain.Height) / 2 - Height / 10;
		}


		protected virtual void btOK_Click(object sender, EventArgs e)
		{
			if (btOK.Visible)
			{
				// This local shadows the field and holds the capped limit, e.g. needPay 50 and a
				// card limit of 30 give 30, so a price of 40 is rejected.
				decimal maxPrice = GetMax();
				if (maxPrice >= 0 && GetPrice() > maxPrice)
					ShowWarning("付款要在 0 - " + Func.Round2(maxPrice) + " 之间！");
				else if (maxPrice < 0 && GetPrice() < maxPrice)
					ShowWarning("付款要在 " + Func.Round2(maxPrice) + " - 0 之间！");
				else
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		

        public virtual void DoCheck()
        {
            btChk_Click(btChk, null);
        }

		protected virtual void btChk_Click(object sender, EventArgs e)
		{            
			// Without a number nothing is checked, and lbRst keeps its previous text.
			if(txDocNo.Text.Length == 0)
				ShowWarning("请输入" + lbDocNo.Text);
			else
			{
                string val = "";
                try
                {
                    int cardType = Func.ConvertInt(posPay.SelPayType.Tag);
                    // Rejects a number already used in this sale; if several entries match, the
                    // last one sets the message.
                    foreach (Triobject rec in posPay.ArPayed)
                    {
                        if (txDocNo.Text.Trim().Equals(rec.Second))
                            val = "无效：本单已用 " + rec.First;
                    }

                    if (FM.GetSysFlg(3971))//只有卡券同类才能一起用
                    {
                        foreach (Triobject rec in posPay.ArPayed)
                        {
                            // Entries with an empty number are ignored, so only card or voucher
                            // payments of another type block this one.
                            if (!cardType.Equals(Func.ConvertInt(rec.Tag)) && !rec.Second.Equals(""))
                                val = "无效：卡券同类才能一起用！";
                        }
                    }

                    // The database is queried only when no local rule has already rejected the
                    // number.
                    if (val == "")
                    {
                        //判断是否加密
                        String Encrypt = "";
                        // If the password prompt is cancelled, the password stays empty and the
                        // check still runs with it.
                        if (FM.GetSysFlg(3972) && posPay.SelPayType.First.Equals("储值卡"))
                        {
                            InputBox frn = new InputBox();
                            frn.Label = "请输入" + posPay.SelPayType.First + "密码";
                            frn.IsPassword = true;
                            if (frn.Open()) { Encrypt = frn.Value; }

                        }

                        // Uses the procedure keyed by item id when the database has it, and
                        // otherwise the one taking store and member ids.
                        if (Func.HasProc("POSCARDCHKBYID"))
                        {
                            val = DB.ExecuteScalar("PosCardChkById", UserId, txDocNo.Text.Trim(), Func.Encrypt(Encrypt), cardType, PosMain.Instance.ItemId);
                        }
                        else
                            val = DB.ExecuteScalar("PosCardChk", UserId, txDocNo.Text.Trim(), Func.Encrypt(Encrypt), cardType, PosMain.Instance.StoreId, PosMain.Instance.VipId);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure becomes the result text, so it is shown in lbRst instead of
                    // being thrown.
                    val = Func.GetErrMsg(ex);
                }
                
				// 检查订单有效状态
				// 有效+订单号+可折现金额+可折比例
				
				if (val.StartsWith("有效"))
				{
					// For example "有效,A123,30.00,80" gives Tag "A123", maxPrice 30 and ratio 80. A
					// bare "有效" keeps the typed number, maxPrice 0 and ratio 100.
					string[] iArr = val.Split(',');
					val = iArr[0];
					txDocNo.Tag = iArr.Length > 1 ? Func.ConvertStr(iArr[1]) : txDocNo.Text;
					maxPrice = iArr.Length > 2 ? Func.ConvertMoney(iArr[2]) : 0; // 储值卡可余额支付
					decimal ratio = iArr.Length > 3 ? Func.ConvertMoney(iArr[3]) : 100;
					
					// An empty string from CheckCardDis means the discount ratio is accepted for
					// this payment.
					string err = posPay.CheckCardDis(this, ratio);
					if (err == "")
					{
						// The spinner starts at the capped limit, and Enter now confirms instead
						// of checking again.
						nPrice.Value = GetMax();
						btOK.Visible = true;
						btOK.Focus();
						AcceptButton = btOK;
						lbRst.ForeColor = Color.Black;
					}
					else
					{
						lbRst.ForeColor = Color.Red;
						val = err;
					}
				}
                else
                    lbRst.ForeColor = Color.Red;

                lbRst.Text = val;
			}
		}

		protected void txDocNo_GotFocus(object sender, EventArgs e)
		{
			// With flag 3970 set, returning to the number box hides OK, so a changed number must
			// be checked again. Otherwise OK stays available.
			btOK.Visible = !FM.GetSysFlg(3970);
			AcceptButton = btChk;
		}

		
		public decimal GetPrice()
		{
			return nPrice.Value;
		}


		/// <summary>
		/// Bounds are set before Value, because NumericUpDown throws when Value is outside its
		/// range. For example -15 gives the range -15 to 0.
		/// </summary>
		public virtual void SetPrice(decimal value)
		{			
            needPay = value;
			if(value >= 0)
			{
				nPrice.Minimum = 0;
				nPrice.Maximum = value;
			}
			else
			{
				nPrice.Minimum = value;
				nPrice.Maximum = 0;
			}
			nPrice.Value = value;
		}


		/// <summary>
		/// When the box masks its text, the number saved in Tag by the check is returned instead of
		/// the typed text.
		/// </summary>
		public string GetDocNo()
		{
			return txDocNo.UseSystemPasswordChar 
				? Func.ConvertStr(txDocNo.Tag) : txDocNo.Text.Trim();
		}

		public decimal GetMax()
		{
			return maxPrice < needPay ? maxPrice : needPay;
		}


		public bool GetSubmit()
		{
			return false;
		}
		
        public void SetPassword(bool isPass)
		{

		}

	
		public void SetPosPay(PosPay pay)
		{
			posPay = pay;
		}

        public virtual bool GetVerify(decimal amt, string docNo)
        {
            return true;
        }

        public virtual bool GetVerifyRefund(decimal amt, string docNo)
        {
            return true;
        }

        private void btSel_Click(object sender, EventArgs e)
        {
            try
            {
                // The list is created once, sized to cover plMain and brought on top; later clicks
                // only show it again.
                if (GiftList == null)
                {
                    GiftList = new ListBoxH();
                    GiftList.Location = new System.Drawing.Point(0, 0);
                    GiftList.Size = plMain.Size;
                    GiftList.MouseDoubleClick += new MouseEventHandler(GiftList_MouseDoubleClick);

                    plMain.Controls.Add(GiftList);
                    GiftList.BringToFront();
                }
                else
                    GiftList.Visible = true;

                PosMain posMain = PosMain.Instance;
                GiftList.Items.Clear();
                // Row 0 is a prompt, so list index i maps to table row i-1.
                GiftList.Items.Add("双击选择可用消费券");
                FillGiftList(posMain.ItemId);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        protected virtual void FillGiftList(int id)
        {
            // Rows are listed only when exactly one table comes back; the DataSet is kept in Tag
            // either way.
            DataSet ds = DB.ExecuteTrans("PosGift_Get", id, posPay.FAmount);
            if (ds.Tables.Count == 1)
            {
                foreach (DataRow rec in ds.Tables[0].Rows)
                    GiftList.Items.Add(rec["Title"] + " 面值：" + rec["amount"]);
            }

            GiftList.Tag = ds;//保存下用于选择时候参考
        }

        protected virtual void GiftList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            GiftList.Visible = false;
            // Hides the list first; a double-click on the prompt row or on empty space selects
            // nothing.
            if (GiftList.SelectedItem != null && GiftList.SelectedIndex > 0)
            {
                if (GiftList.Tag is DataSet)
                {
                    DataSet ds = (DataSet)GiftList.Tag;
                    if (ds.Tables.Count == 1)
                    {
                        // Fills in the voucher number, runs the check, then confirms; btOK_Click
                        // does nothing unless the check showed OK.
                        txDocNo.Text = ds.Tables[0].Rows[GiftList.SelectedIndex - 1]["DOCNO"].ToString();
                        DoCheck();
                        btOK_Click(sender, e);
                    }
                }
            }
        }
	}



    /// <summary>
    /// Card payment with SMS verification: after the base check succeeds, a code goes to the card's
    /// bound mobile number, and OK appears only once that code is verified.
    /// </summary>
    public class PosCardSms : PosCard
    {
        TextBox btSms;
        Timer timer;

        public override void OnLoad()
        {
            base.OnLoad();

            this.Text = lbHead.Text = "储值卡支付";
            lbRst.Text += "并发送验证码，收到验证短信后，输入验证码即可支付";

            // The code entry box is a TextBox despite its name and is added to plMain on each
            // load.
            btSms = new TextBox();
            btSms.Visible = false;
            btSms.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (byte)134);
            btSms.Location = new System.Drawing.Point(102, 225);
            btSms.Size = new System.Drawing.Size(154, 35);
            btSms.Text = "输入验证码";
            btSms.KeyUp += new KeyEventHandler(btSms_KeyUp);

            plMain.Controls.Add(btSms);
        }

        private void btSms_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter submits only when the text is all digits. The procedure signals a wrong code
            // by throwing, so reaching the next lines means it was accepted.
            if (e.KeyCode == Keys.Return && Func.IsDigital(btSms.Text))
            {
                try
                {
                    PosMain posMain = PosMain.Instance;
                    DB.ExecuteNonQuery("PosCardChkSms", posMain.ItemId, txDocNo.Text.Trim(), btSms.Text);
                    //验证成功，允许支付
                    btOK.Visible = true;
                    lbRst.ForeColor = Color.Black;
                    lbRst.Text = "储值卡手机号验证成功";	
				}
				catch (Exception ex)
				{
                    lbRst.ForeColor = Color.Red;
                    lbRst.Text = Func.GetErrMsg(ex);
                }
            }
        }

        private void SendSms(string mobil)
        {
            try
            {
                // The procedure builds the message, which is then posted over HTTP; a non-empty
                // reply is raised as an error.
                string msg = DB.ExecuteScalar("SmsSend_vcode", CID, mobil, "储值卡验证");
                if (!Func.IsNull(msg))
                {
                    string val = DB.PostHttp("SmsSends", msg).scale;
                    if (!Func.IsNull(val))
                        Func.ThrowExp(val);
                }
                else
                    Func.ThrowExp("验证码生成失败");

                lbRst.ForeColor = Color.Black;
                lbRst.Text = "验证码已发送，如未收到，请管理员查看消息平台-消息发送";
            }
            catch (Exception ex)
            {
                lbRst.ForeColor = Color.Red;
                lbRst.Text = Func.GetErrMsg(ex);
            }
        }

        int second = 30;
        protected override void btChk_Click(object sender, EventArgs e)
        {
            try
            {
                // OK is hidden first so that seeing it visible afterwards proves the base check
                // passed; it is hidden again until the SMS code is verified.
                btOK.Visible = false;
                base.btChk_Click(sender, e);
                if (btOK.Visible)
                {
                    btOK.Visible = false;
                    string val = DB.ExecuteScalarStr("select MOBIL from defcard where cid=:1 and docno=:2", CID, txDocNo.Text.Trim());
                    // Only an 11-digit number is used. If the cashier declines to send, OK stays
                    // hidden and the card cannot be confirmed.
                    if (Func.IsDigital(val) && val.Length == 11)
                    {
                        if (ShowQuestion("需要短信验证，是否给 " + val + " 发送验证码"))
                        {
                            SendSms(val);
                            btSms.Visible = true;
                            btSms.Focus();
                            btSms.SelectAll();
                        }
                    }
                    else
                        Func.ThrowExp("储值卡绑定的手机号有误：" + val);
                }
            }
            catch (Exception ex)
            {
                lbRst.ForeColor = Color.Red;
                lbRst.Text = Func.GetErrMsg(ex);
            }
        }
    }
}
