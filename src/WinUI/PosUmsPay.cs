/*
 * A payment dialog that either takes a code-scan payment or refunds or voids an earlier one,
 * chosen by the sign of FAMOUNT. The caller fills the public fields before OnLoad runs, and OnLoad
 * removes the tab that is not needed. In payment mode a QR image is loaded from a URL, and a
 * one-second timer calls OKCheck on every third tick. Pressing pay sends the code through
 * UmsPayB2C.Pay in the background and then checks once. OKCheck counts finished payment records
 * and closes with OK when exactly one exists; refund mode passes the original payment parts to
 * UmsPayB2C.Refund.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using LitJson;
using System.Drawing.Printing;

namespace Normetro.Frame.WinUI {
	public class PosUmsPay : FormBase  {

		private Panel plChild;
		private UserWait userWait1;
		private PictureBox pictureBox1;
		private Panel plMain;
		private Panel panel2;
		private TabControl tabMain;
		private TabPage tabPage1;
		private Label lbAmt;
		private Label lbDoc;
		private Label lbPompt;
		protected TextBox txCode;
		protected Button btPay;
		protected Button btCancel;

		protected Button btOK;
		private TabPage tabRefund;
		protected Button btCancel2;
		private Label lbOrig;
		protected Button btRefund;
		private PictureBox pbQR;
		private TextBox lbQR;
		private System.Drawing.Printing.PrintDocument printDocument1;

		public PosUmsPay() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosUmsPay));
			this.gbMain = new System.Windows.Forms.GroupBox();
			this.plMain = new System.Windows.Forms.Panel();
			this.tabMain = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.btCancel = new System.Windows.Forms.Button();
			this.txCode = new System.Windows.Forms.TextBox();
			this.lbPompt = new System.Windows.Forms.Label();
			this.btPay = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.tabRefund = new System.Windows.Forms.TabPage();
			this.btCancel2 = new System.Windows.Forms.Button();
			this.pbQR = new System.Windows.Forms.PictureBox();
			this.lbQR = new System.Windows.Forms.TextBox();
			this.lbOrig = new System.Windows.Forms.Label();
			this.btRefund = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.lbAmt = new System.Windows.Forms.Label();
			this.lbDoc = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.plChild = new System.Windows.Forms.Panel();
			this.userWait1 = new Normetro.Frame.Common.UserWait();
			this.printDocument1 = new System.Drawing.Printing.PrintDocument();
			this.gbMain.SuspendLayout();
			this.plMain.SuspendLayout();
			this.tabMain.SuspendLayout();
			this.tabPage1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbQR)).BeginInit();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// gbMain
			// 
			this.gbMain.Controls.Add(this.plMain);
			this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbMain.Location = new System.Drawing.Point(3, 3);
			this.gbMain.Name = "gbMain";
			this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
			this.gbMain.Size = new System.Drawing.Size(746, 462);
			this.gbMain.TabIndex = 8;
			this.gbMain.TabStop = false;
			this.gbMain.Text = "支付";
			// 
			// plMain
			// 
			this.plMain.Controls.Add(this.tabMain);
			this.plMain.Controls.Add(this.panel2);
			this.plMain.Controls.Add(this.pictureBox1);
			this.plMain.Location = new System.Drawing.Point(33, 34);
			this.plMain.Name = "plMain";
			this.plMain.Size = new System.Drawing.Size(663, 394);
			this.plMain.TabIndex = 2;
			// 
			// tabMain
			// 
			this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabMain.Controls.Add(this.tabPage1);
			this.tabMain.Controls.Add(this.tabRefund);
			this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabMain.Font = new System.Drawing.Font("宋体", 15F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(134)));
			this.tabMain.Location = new System.Drawing.Point(0, 125);
			this.tabMain.Name = "tabMain";
			this.tabMain.SelectedIndex = 0;
			this.tabMain.Size = new System.Drawing.Size(663, 269);
			this.tabMain.TabIndex = 2;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
			this.tabPage1.Controls.Add(this.btCancel);
			this.tabPage1.Controls.Add(this.txCode);
			this.tabPage1.Controls.Add(this.lbPompt);
			this.tabPage1.Controls.Add(this.btPay);
			this.tabPage1.Controls.Add(this.btOK);
			this.tabPage1.Controls.Add(this.pbQR);
			this.tabPage1.Controls.Add(this.lbQR);
			this.tabPage1.Location = new System.Drawing.Point(4, 32);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(655, 233);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "扫码支付";
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.FlatStyle = FlatStyle.Flat;
			this.btCancel.Location = new System.Drawing.Point(306, 119);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(78, 31);
			this.btCancel.TabIndex = 5;
			this.btCancel.Text = "取消";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// txCode
			// 
			this.txCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txCode.Location = new System.Drawing.Point(105, 70);
			this.txCode.Name = "txCode";
			this.txCode.Size = new System.Drawing.Size(325, 30);
			this.txCode.TabIndex = 1;
			this.txCode.KeyDown += new KeyEventHandler(txCode_KeyDown);
			// 
			// lbPompt
			// 
			this.lbPompt.AutoSize = true;
			this.lbPompt.Font = new System.Drawing.Font("宋体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(134)));
			this.lbPompt.Location = new System.Drawing.Point(101, 35);
			this.lbPompt.Name = "lbPompt";
			this.lbPompt.Size = new System.Drawing.Size(123, 19);
			this.lbPompt.TabIndex = 0;
			this.lbPompt.Text = "输入支付码：";
			// 
			// btPay
			// 
			this.btPay.FlatStyle = FlatStyle.Flat;
			this.btPay.Location = new System.Drawing.Point(105, 119);
			this.btPay.Name = "btPay";
			this.btPay.Size = new System.Drawing.Size(100, 50);
			this.btPay.TabIndex = 4;
			this.btPay.Text = "扫码支付";
			this.btPay.UseVisualStyleBackColor = true;
			this.btPay.Click += new System.EventHandler(this.btPay_Click);
			// 
			// btOK
			// 
			this.btOK.FlatStyle = FlatStyle.Flat;
			this.btOK.Location = new System.Drawing.Point(215, 119);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(84, 31);
			this.btOK.TabIndex = 4;
			this.btOK.Text = "查询";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// pbQR
			// 
			this.pbQR.Location = new System.Drawing.Point(480, 40);
			this.pbQR.Name = "pbQR";
			this.pbQR.Size = new System.Drawing.Size(120, 120);
			this.pbQR.TabIndex = 10;
			this.pbQR.TabStop = false;
			this.pbQR.SizeMode = PictureBoxSizeMode.Zoom;
			// 
			// lbQR
			// 
			this.lbQR.Font = new System.Drawing.Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(134)));
			this.lbQR.Location = new System.Drawing.Point(450, 170);
			this.lbQR.BorderStyle = BorderStyle.None;
			this.lbQR.Name = "lbQR";
			this.lbQR.Size = new System.Drawing.Size(300, 19);
			this.lbQR.TabIndex = 0;
			this.lbQR.Text = "";
			// 
			// tabRefund
			// 
			this.tabRefund.BackColor = System.Drawing.SystemColors.Window;
			this.tabRefund.Controls.Add(this.btCancel2);
			this.tabRefund.Controls.Add(this.lbOrig);
			this.tabRefund.Controls.Add(this.btRefund);
			this.tabRefund.Location = new System.Drawing.Point(4, 32);
			this.tabRefund.Name = "tabRefund";
			this.tabRefund.Size = new System.Drawing.Size(655, 233);
			this.tabRefund.TabIndex = 2;
			this.tabRefund.Text = "退货";
			// 
			// btCancel2
			// 
			this.btCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel2.FlatStyle = FlatStyle.Flat;
			this.btCancel2.Location = new System.Drawing.Point(244, 124);
			this.btCancel2.Name = "btCancel2";
			this.btCancel2.Size = new System.Drawing.Size(78, 31);
			this.btCancel2.TabIndex = 8;
			this.btCancel2.Text = "取消";
			this.btCancel2.UseVisualStyleBackColor = true;
			this.btCancel2.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// lbOrig
			// 
			this.lbOrig.AutoSize = true;
			this.lbOrig.Font = new System.Drawing.Font("宋体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(134)));
			this.lbOrig.Location = new System.Drawing.Point(109, 52);
			this.lbOrig.Name = "lbOrig";
			this.lbOrig.Size = new System.Drawing.Size(66, 19);
			this.lbOrig.TabIndex = 6;
			this.lbOrig.Text = "原单：";
			// 
			// btRefund
			// 
			this.btRefund.FlatStyle = FlatStyle.Flat;
			this.btRefund.Location = new System.Drawing.Point(113, 124);
			this.btRefund.Name = "btRefund";
			this.btRefund.Size = new System.Drawing.Size(84, 31);
			this.btRefund.TabIndex = 7;
			this.btRefund.Text = "退款";
			this.btRefund.UseVisualStyleBackColor = true;
			this.btRefund.Click += new System.EventHandler(this.btRefund_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.lbAmt);
			this.panel2.Controls.Add(this.lbDoc);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 58);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(663, 67);
			this.panel2.TabIndex = 3;
			// 
			// lbAmt
			// 
			this.lbAmt.AutoSize = true;
			this.lbAmt.Font = new System.Drawing.Font("宋体", 15F, FontStyle.Bold, GraphicsUnit.Point, ((System.Byte)(134)));
			this.lbAmt.ForeColor = System.Drawing.Color.Red;
			this.lbAmt.Location = new System.Drawing.Point(25, 24);
			this.lbAmt.Name = "lbAmt";
			this.lbAmt.Size = new System.Drawing.Size(83, 20);
			this.lbAmt.TabIndex = 0;
			this.lbAmt.Text = "金额：1";
			// 
			// lbDoc
			// 
			this.lbDoc.AutoSize = true;
			this.lbDoc.Font = new System.Drawing.Font("宋体", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(134)));
			this.lbDoc.Location = new System.Drawing.Point(244, 24);
			this.lbDoc.Name = "lbDoc";
			this.lbDoc.Size = new System.Drawing.Size(134, 19);
			this.lbDoc.TabIndex = 0;
			this.lbDoc.Text = "单据编号：001";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(663, 58);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// plChild
			// 
			this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.plChild.Location = new System.Drawing.Point(11, 22);
			this.plChild.Name = "plChild";
			this.plChild.Size = new System.Drawing.Size(730, 435);
			this.plChild.TabIndex = 11;
			// 
			// userWait1
			// 
			this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.userWait1.BackColor = System.Drawing.Color.Transparent;
			this.userWait1.Location = new System.Drawing.Point(6, 6);
			this.userWait1.Name = "userWait1";
			this.userWait1.Padding = new System.Windows.Forms.Padding(25);
			this.userWait1.Size = new System.Drawing.Size(740, 456);
			this.userWait1.TabIndex = 12;
			this.userWait1.Visible = false;
			// 
			// printDocument1
			// 
			this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
			// 
			// PosUmsPay
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(752, 468);
			this.Controls.Add(this.gbMain);
			this.Controls.Add(this.userWait1);
			this.Controls.Add(this.plChild);
			this.Font = new System.Drawing.Font("宋体", 10F);
			this.Name = "PosWxPay";
			this.Padding = new System.Windows.Forms.Padding(3);
			this.Text = "eBoss";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PosUmsPay_FormClosing);
			this.SizeChanged += new System.EventHandler(this.Form_SizeChanged);
			this.gbMain.ResumeLayout(false);
			this.plMain.ResumeLayout(false);
			this.tabMain.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbQR)).EndInit();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}

		public int ItemId; //SALE_FLOW_ID 单据分录ID 
		public string STORE; //STORE 店铺编号
		public string MASTERID; //支付单据Masterid
		public decimal FAMOUNT; //实付金额
		public decimal COUPON;  // 全额优惠券
		/// <summary>
		/// OnLoad accepts original info only when it splits into six parts: part 0 is the master
		/// id, part 1 the amount, and part 5 equal to "1" turns the action into a void.
		/// </summary>
		public string[] ORIG; //原支付信息, 格式：masterid,amt,authcode,chk,prefix
		public string TYPENAME; //支付方式名称
		private GroupBox gbMain;
		private Timer timer;
		/// <summary>
		/// Ticks counted by timer_Tick for the prompt; reset to 0 after a Pay call completes.
		/// </summary>
		private int waits = 0;

		public override void OnLoad() {
			// Dots become underscores, and this form is used both in the QR text and in OKCheck's
			// query.
			MASTERID = MASTERID.Replace(".", "_");
			if (FAMOUNT < 0) {
				tabMain.TabPages.Remove(tabPage1);
				tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
				try {
					string[] orig = null;
					// The caller's ORIG is used only when both TableId and ItemId are zero or
					// less; otherwise the original comes from a database lookup split on commas,
					// and any failure shows a warning and closes the form.
					if (TableId == 0) orig = ItemId <= 0 ? ORIG : DB.ExecuteScalar("TmpRetail_GetOrigUMS", ItemId).Split(',');
					else orig = DB.ExecuteScalar("GetBusPay_Orig", TableId, ItemId).Split(',');
					// Any other part count leaves the refund button disabled.
					if (orig.Length == 6) {
						orig[0] = orig[0].Replace(".", "_");
						lbOrig.Text = "原单：" + orig[0] + "　　　原单金额：" + Func.ToRMB(Func.ConvertMoney(orig[1]));
						// Kept for btRefund_Click, which reads part 5 again.
						lbOrig.Tag = orig;
						tabRefund.Text = btRefund.Text = orig[5].Equals("1") ? "撤销" : "退货";
						AcceptButton = btRefund;
					} else btRefund.Enabled = false;
				} catch (Exception ex) {
					ShowWarning(ex);
					this.Close(); return;
				}
			} else {
				tabMain.TabPages.Remove(tabRefund);
				tabPage1.Text = TYPENAME;
				gbMain.Text = TYPENAME;
				// The digit is 1 only for the exact name "POS 通". For example, company "C1" with
				// master "A_01" gives QR text "C11A_01".
				var tp = TYPENAME == "POS 通" ? 1 : 0;
				lbQR.Text = User.Company + tp + MASTERID;
				pbQR.LoadAsync(string.Format("{0}/GetBarQR.aspx?data={1}", DB.POSTURL, lbQR.Text));
				if (tp == 1) txCode.Focus();
				else btRefund.Visible = btOK.Visible = btPay.Visible = txCode.Visible = false;
				// The timer exists only in payment mode, which is why FormClosing checks it for
				// null.
				timer = new Timer(components) { Interval = 1000, Enabled = true };
				timer.Tick += timer_Tick;
			}
			lbDoc.Text = "单据编号：" + MASTERID;
			lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);
			tabMain.SelectedIndexChanged += tabMain_SelectedIndexChanged;
			tabMain_SelectedIndexChanged(tabMain, null);
		}
		void timer2_Tick(object sender, EventArgs e) {
			timer.Enabled = false;
			btRefund.Focus();
		}
		void PosUmsPay_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			if (timer != null && timer.Enabled) timer.Enabled = false;
		}
		void Form_SizeChanged(object sender, EventArgs e) {
			// Centres the panel horizontally: a width of 752 and a panel of 663 give Left 44;
			// vertically it is raised by a tenth of the form height.
			plMain.Left = (this.Width - plMain.Width) / 2;
			plMain.Top = (this.Height - plMain.Height) / 2 - this.Height / 10;
		}
		void tabMain_SelectedIndexChanged(object sender, EventArgs e) {
			if (tabMain.SelectedTab == tabPage1) { txCode.SelectAll(); txCode.Focus(); }
		}
		void btCancel_Click(object sender, EventArgs e) {
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
		/// <summary>获取商品信息 </summary>
		private string GetRetailInfo() {
			return ItemId > 0 && TableId == 0 ? DB.ExecuteScalar("TmpRetail_GetInfo", ItemId) : "商品";
		}
		//扫码支付
		void btPay_Click(object sender, EventArgs e) {
			try {
				// An empty code throws before the timer is stopped, and the catch shows it as a
				// warning.
				if (txCode.Text == "") Func.ThrowExp("请输入支付码！");
				// Polling stops here; after Pay, OKCheck runs once from the success callback.
				timer.Enabled = false;
				btPay.Visible = false;
				// Captured into a local, so the work delegate reads the local rather than the
				// control.
				string code = txCode.Text;
				userWait1.RunAync(() =>
					UmsPayB2C.Pay(DB, TableId, ItemId, STORE, code, FAMOUNT, GetRetailInfo()),
					() => { waits = 0; OKCheck(); btPay.Visible = true; },
					msg => btPay.Visible = true
				);
			} catch (Exception ex) { ShowWarning(ex); }
		}
		/// <summary>检查支付完成 </summary>
		private void timer_Tick(object sender, EventArgs e) {
			waits++;
			lbPompt.Text = "等待确认..." + waits;
			// Every third tick, that is about every three seconds at a 1000 ms interval.
			if (waits % 3 == 0) OKCheck();
		}
		//查询扫码状态
		void btOK_Click(object sender, EventArgs e) {
			try {
				var success = false;
				userWait1.RunAync(
					() => success = UmsPayB2C.Query(DB, TableId, ItemId),
					() => { if (success) OKCheck(); else ShowWarning("交易未成功"); }
				);
			} catch (Exception ex) {
				ShowWarning(ex);
			}
		}
		/// <summary>检查支付完成 </summary>
		private void OKCheck() {
			try {
				var cnt = 0;
				// Count 0 keeps waiting, 1 closes with OK, and a higher count leaves the form
				// unchanged.
				if (TableId == 0) cnt = Func.ConvertInt(DB.ExecuteScalarStr("select count(1) from tmpretail where cid=:1 and masterid=:2 and umstype>1", CID, MASTERID));
				else cnt = Func.ConvertInt(DB.ExecuteScalar("GetBusPayCnt", TableId, ItemId));
				if (cnt == 0) {
					lbPompt.Text = "支付未完成，请等待或撤单...";
				} else if (cnt == 1) {
					OKClose();
				}
			} catch (Exception ex) { ShowWarning(ex); }
		}
		//扫码支付成功关闭
		private void OKClose() {
			timer.Enabled = false;
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		private void txCode_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return) {
				btPay_Click(btPay, e);
			}
		}
		//退款
		void btRefund_Click(object sender, EventArgs e) {
			var ss = (string[])lbOrig.Tag;
			var txt = ss[5].Equals("1") ? "撤销" : "退货";
			if (ShowQuestion("确定要{0}？", txt)) {
				var rst = false;
				btRefund.Visible = false;
				userWait1.RunAync(
					() => { UmsPayB2C.Refund(DB, TableId, ItemId, ss, FAMOUNT); rst = true; },
					() => { if (rst) { ShowMessage(txt + "成功"); DialogResult = System.Windows.Forms.DialogResult.OK; Close(); } else ShowWarning(txt + "失败，请与管理员联系！"); }
				);
			}
		}
		//打印二维码
		private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
			e.Graphics.DrawImage(pbQR.Image, 20, 20);
		}
	}
}
