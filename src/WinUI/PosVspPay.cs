/*
 * A dialog that takes a payment or a refund for one document through a remote payment service
 * called via DB.PostHttpMT on the "EPAY" channel. OnLoad picks the mode from the sign of FAMOUNT:
 * a negative amount keeps only the refund tab, anything else keeps only the pay tab. A payment
 * sends Micropay in the background; if the reply asks for polling, a one-second timer queries the
 * order until the paid amount matches or a failure comes back. A refund sends one Refund call, or
 * one per entry of ORIGS. Each success ends in OKClose, which runs the optional business procedure
 * and closes with DialogResult.OK.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using Normetro.Frame.Common;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Aop.Api.Util;
namespace Normetro.Frame.WinUI
{
	public class PosVspPay : FormBase
	{
		private Panel plChild;
		private UserWait userWait1;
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
		protected Button btRefundChk;
		private System.Drawing.Printing.PrintDocument printDocument1;
		private Label lbMemo;
		private PictureBox pictureBox1;
		protected Button btCheck;
		private GroupBox gbMain;
		public string BusType;
		public string BusProc;
		private System.Windows.Forms.Timer timer;
		/// <summary>
		/// Counts poll-timer ticks; a query is sent whenever it is a multiple of 3.
		/// </summary>
		private int waits;
		public int ItemId;
		public int STOREID;
		public string MASTERID;
		public string ORIGDOC;
		public decimal FAMOUNT;
		public decimal ORIGAMT;
		public string COUPON;
		public string[] ORIG;
		/// <summary>
		/// Comma-separated "doc|paid" entries, refunded in listed order; when empty, the single
		/// ORIGDOC/ORIGAMT pair is refunded.
		/// </summary>
		public string ORIGS;
		public bool IsWSC;
		/// <summary>
		/// Static, so it is loaded on the first OnLoad and reused by every later instance.
		/// </summary>
		private static string MEMO;

		public PosVspPay()
		{
			InitializeComponent();
		}
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PosVspPay));
			this.gbMain = new System.Windows.Forms.GroupBox();
			this.plMain = new System.Windows.Forms.Panel();
			this.lbMemo = new System.Windows.Forms.Label();
			this.tabMain = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.btCheck = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.txCode = new System.Windows.Forms.TextBox();
			this.lbPompt = new System.Windows.Forms.Label();
			this.btPay = new System.Windows.Forms.Button();
			this.btOK = new System.Windows.Forms.Button();
			this.tabRefund = new System.Windows.Forms.TabPage();
			this.btCancel2 = new System.Windows.Forms.Button();
			this.lbOrig = new System.Windows.Forms.Label();
			this.btRefund = new System.Windows.Forms.Button();
			this.btRefundChk = new System.Windows.Forms.Button();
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
			this.tabRefund.SuspendLayout();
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
			this.gbMain.Text = "通联支付";
			// 
			// plMain
			// 
			this.plMain.Controls.Add(this.lbMemo);
			this.plMain.Controls.Add(this.tabMain);
			this.plMain.Controls.Add(this.panel2);
			this.plMain.Controls.Add(this.pictureBox1);
			this.plMain.Location = new System.Drawing.Point(33, 34);
			this.plMain.Name = "plMain";
			this.plMain.Size = new System.Drawing.Size(663, 394);
			this.plMain.TabIndex = 2;
			// 
			// lbMemo
			// 
			this.lbMemo.AutoSize = true;
			this.lbMemo.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lbMemo.Location = new System.Drawing.Point(187, 36);
			this.lbMemo.Name = "lbMemo";
			this.lbMemo.Size = new System.Drawing.Size(0, 19);
			this.lbMemo.TabIndex = 4;
			// 
			// tabMain
			// 
			this.tabMain.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabMain.Controls.Add(this.tabPage1);
			this.tabMain.Controls.Add(this.tabRefund);
			this.tabMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabMain.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.tabMain.Location = new System.Drawing.Point(0, 125);
			this.tabMain.Name = "tabMain";
			this.tabMain.SelectedIndex = 0;
			this.tabMain.Size = new System.Drawing.Size(663, 269);
			this.tabMain.TabIndex = 2;
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.SystemColors.Window;
			this.tabPage1.Controls.Add(this.btCheck);
			this.tabPage1.Controls.Add(this.btCancel);
			this.tabPage1.Controls.Add(this.txCode);
			this.tabPage1.Controls.Add(this.lbPompt);
			this.tabPage1.Controls.Add(this.btPay);
			this.tabPage1.Controls.Add(this.btOK);
			this.tabPage1.Location = new System.Drawing.Point(4, 33);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(655, 232);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "刷卡支付";
			// 
			// btCheck
			// 
			this.btCheck.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btCheck.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btCheck.Location = new System.Drawing.Point(408, 119);
			this.btCheck.Name = "btCheck";
			this.btCheck.Size = new System.Drawing.Size(135, 31);
			this.btCheck.TabIndex = 5;
			this.btCheck.Text = "二次确认(&G)";
			this.btCheck.UseVisualStyleBackColor = true;
			this.btCheck.Click += new System.EventHandler(this.btCheck_Click);
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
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
			this.txCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txCode_KeyDown);
			// 
			// lbPompt
			// 
			this.lbPompt.AutoSize = true;
			this.lbPompt.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lbPompt.Location = new System.Drawing.Point(101, 35);
			this.lbPompt.Name = "lbPompt";
			this.lbPompt.Size = new System.Drawing.Size(123, 19);
			this.lbPompt.TabIndex = 0;
			this.lbPompt.Text = "输入支付码：";
			// 
			// btPay
			// 
			this.btPay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btPay.Location = new System.Drawing.Point(105, 119);
			this.btPay.Name = "btPay";
			this.btPay.Size = new System.Drawing.Size(98, 31);
			this.btPay.TabIndex = 4;
			this.btPay.Text = "支付(&F)";
			this.btPay.UseVisualStyleBackColor = true;
			this.btPay.Click += new System.EventHandler(this.btPay_Click);
			// 
			// btOK
			// 
			this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btOK.Location = new System.Drawing.Point(105, 119);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(98, 31);
			this.btOK.TabIndex = 4;
			this.btOK.Text = "确认(&F)";
			this.btOK.UseVisualStyleBackColor = true;
			this.btOK.Visible = false;
			this.btOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// tabRefund
			// 
			this.tabRefund.BackColor = System.Drawing.SystemColors.Window;
			this.tabRefund.Controls.Add(this.btCancel2);
			this.tabRefund.Controls.Add(this.lbOrig);
			this.tabRefund.Controls.Add(this.btRefund);
			this.tabRefund.Controls.Add(this.btRefundChk);
			this.tabRefund.Location = new System.Drawing.Point(4, 33);
			this.tabRefund.Name = "tabRefund";
			this.tabRefund.Size = new System.Drawing.Size(655, 232);
			this.tabRefund.TabIndex = 2;
			this.tabRefund.Text = "退款";
			// 
			// btCancel2
			// 
			this.btCancel2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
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
			this.lbOrig.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lbOrig.Location = new System.Drawing.Point(109, 52);
			this.lbOrig.Name = "lbOrig";
			this.lbOrig.Size = new System.Drawing.Size(66, 19);
			this.lbOrig.TabIndex = 6;
			this.lbOrig.Text = "原单：";
			// 
			// btRefund
			// 
			this.btRefund.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btRefund.Location = new System.Drawing.Point(113, 124);
			this.btRefund.Name = "btRefund";
			this.btRefund.Size = new System.Drawing.Size(98, 31);
			this.btRefund.TabIndex = 7;
			this.btRefund.Text = "退款(&F)";
			this.btRefund.UseVisualStyleBackColor = true;
			this.btRefund.Click += new System.EventHandler(this.btRefund_Click);
			// 
			// btRefundChk
			// 
			this.btRefundChk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btRefundChk.Location = new System.Drawing.Point(363, 124);
			this.btRefundChk.Name = "btRefundChk";
			this.btRefundChk.Size = new System.Drawing.Size(135, 31);
			this.btRefundChk.TabIndex = 7;
			this.btRefundChk.Text = "已退检测(&G)";
			this.btRefundChk.UseVisualStyleBackColor = true;
			this.btRefundChk.Click += new System.EventHandler(this.btRefundChk_Click);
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
			this.lbAmt.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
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
			this.lbDoc.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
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
			// PosVspPay
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(752, 468);
			this.Controls.Add(this.gbMain);
			this.Controls.Add(this.userWait1);
			this.Controls.Add(this.plChild);
			this.Font = new System.Drawing.Font("宋体", 10F);
			this.Name = "PosVspPay";
			this.Padding = new System.Windows.Forms.Padding(3);
			this.Text = "eBoss";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(PosWxPay_FormClosing);
			this.SizeChanged += new System.EventHandler(Form_SizeChanged);
			this.gbMain.ResumeLayout(false);
			this.plMain.ResumeLayout(false);
			this.plMain.PerformLayout();
			this.tabMain.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabRefund.ResumeLayout(false);
			this.tabRefund.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		public override void OnLoad()
		{
			try
			{
				if (MEMO == null)
					MEMO = new VspPayConfig(DB, STOREID, IsWSC, true).MEMO;
				lbMemo.Text = MEMO;
				// MASTERID must be set before loading; a null value throws here, and the catch
				// shows the error and closes the form.
				MASTERID = MASTERID.Replace('.', '_');

				if (FAMOUNT < 0M)
				{
					tabMain.TabPages.Remove(tabPage1);
					tabMain.SelectedIndex = -1; tabMain.SelectedIndex = 0; // Mono shows no page once the selected one is removed
					string[] orig;
					if (ItemId <= 0)
						orig = ORIG;
					else
					{
						string origitem = DB.ExecuteScalar("TmpRetail_GetOrig", ItemId);
						orig = origitem.Split(',');
					}
					// At least four fields are needed: field 0 is the original document and field
					// 3 its amount.
					if (orig.Length > 3)
					{
						ORIGDOC = orig[0].Replace('.', '_');
						ORIGAMT = Func.ConvertMoney(orig[3]);
						// Caps the refund at the original amount, e.g. FAMOUNT -120 with ORIGAMT
						// 100 becomes -100.
						if (ORIGAMT < Math.Abs(FAMOUNT))
							FAMOUNT = -ORIGAMT;
						lbOrig.Text = "原单：" + ORIGDOC + "　　　原单金额：" + Func.ToRMB(ORIGAMT);
					}
					else
					{
						btRefund.Enabled = false;
						ShowWarning("请先升级 TmpRetail_GetOrig");
					}
					// This 100 ms timer fires once, only to move focus to the refund button after
					// the form appears.
					timer = new System.Windows.Forms.Timer(components);
					timer.Tick += new EventHandler(timer2_Tick);
					timer.Interval = 100;
					timer.Enabled = true;
					this.CancelButton = btCancel2;
				}
				else
				{
					tabMain.TabPages.Remove(tabRefund);
					txCode.Focus();
					// Created disabled; btPay_Click enables it only when Micropay answers with
					// scale "Timer".
					timer = new System.Windows.Forms.Timer(components);
					timer.Tick += new EventHandler(timer_Tick);
					timer.Interval = 1000;
					this.CancelButton = btCancel;
				}

				lbDoc.Text = "单据编号：" + MASTERID;
				lbAmt.Text = "金额：" + Func.ToRMB(FAMOUNT);

				tabMain.SelectedIndexChanged += new EventHandler(tabMain_SelectedIndexChanged);
				// Called once directly so the code box gets focus for the initially shown tab.
				tabMain_SelectedIndexChanged(tabMain, null);
			}
			catch (Exception exp)
			{
				ShowWarning(exp);
				Close();
			}
		}

		private void timer2_Tick(object sender, EventArgs e)
		{
			timer.Enabled = false;
			btRefund.Focus();
		}

		private void PosWxPay_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (timer != null && timer.Enabled)
				timer.Enabled = false;
		}

		private void Form_SizeChanged(object sender, EventArgs e)
		{
			plMain.Left = (Width - plMain.Width) / 2;
			// Centers the panel horizontally and raises it by a tenth of the form height.
			plMain.Top = (Height - plMain.Height) / 2 - Height / 10;
		}

		private void tabMain_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabMain.SelectedTab == tabPage1)
			{
				txCode.SelectAll();
				txCode.Focus();
			}
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private string GetRetailInfo()
		{
			if (ItemId > 0)
				return DB.ExecuteScalar("TmpRetail_GetInfo", ItemId);
			else
				return "商品";
		}

		private void btPay_Click(object sender, EventArgs e)
		{
			try
			{
				if (txCode.Text == "")
					Func.ThrowExp("请输入支付码！");

				// Hiding btPay also blocks txCode_KeyDown, so a second Enter cannot resend the
				// payment.
				btPay.Visible = false;
				btOK.Visible = true;
				btOK.Focus();
				string code = txCode.Text.Trim();
				JsonOut jsout = null;
				// The first delegate makes the call; the second reads jsout and reacts to its
				// result.
				userWait1.RunAync(delegate() {
					jsout = EPAY("Micropay", MASTERID, FAMOUNT, code, GetRetailInfo());
				}, () => {
					if ("Timer".Equals(jsout.scale))
					{
						waits = 0;
						timer.Enabled = true;
					}
					else
					{
						if (jsout.success)
						{
							OKClose(jsout);
						}
						else
						{
							ShowWarning(jsout.error);
							// btPay is shown again so the cashier can retry with the same or a new
							// code.
							btPay.Visible = true;
						}
					}
				});
			}
			catch (Exception exp)
			{
				ShowWarning(exp);
			}
		}

		/// <summary>
		/// Appends STOREID and an IsWSC flag (1 or 0) after the caller's arguments, e.g.
		/// EPAY("Query", "A_1") sends ["A_1", STOREID, 0].
		/// </summary>
		private JsonOut EPAY(string query, params object[] args)
		{
			object[] objs = new object[args.Length + 2];
			args.CopyTo(objs, 0);
			objs[objs.Length - 2] = STOREID;
			objs[objs.Length - 1] = IsWSC ? 1 : 0;

			return DB.PostHttpMT("EPAY", "通联支付." + query, UserId, objs);
		}

		private void OKClose(JsonOut jsout)
		{
			// The first field of scale becomes the confirmed amount and the second is kept as
			// COUPON.
			var cs = Func.Split(jsout.scale);
			timer.Enabled = false;
			FAMOUNT = Func.ConvertMoney(cs[0]);
			COUPON = cs[1];
			OKClose();
		}

		private void OKClose()
		{
			// The extra procedure runs only for WsReturn_Pay when BusProc is set.
			if (BusType == "WsReturn_Pay" && !Func.IsNull(BusProc))
				DB.ExecuteNonQuery(BusProc, Query, UserId);
			DialogResult = DialogResult.OK;
			Close();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			waits++;
			lbPompt.Text = "正在交易中，等待客户输入密码";
			// With a 1000 ms interval, a query goes out every third second.
			if (waits % 3 == 0)
				btOK_Click(btOK, e);
		}

		private void btOK_Click(object sender, EventArgs e)
		{
			JsonOut jsout = null;
			try
			{
				jsout = EPAY("Query", MASTERID);
			}
			catch (Exception exp)
			{
				jsout = new JsonOut();
				jsout.error = Func.GetErrMsg(exp);
			}
			if (jsout.success)
			{
				var s = Func.Split(jsout.scale, ",")[0];
				// A mismatch leaves the timer running, so polling continues.
				if (Func.ConvertMoney(s) != FAMOUNT)
					lbPompt.Text = "已支付金额 " + s + " 和本单金额 " + FAMOUNT + "不符，请检查";
				else
					OKClose(jsout);
			}
			else
			{
				lbPompt.Text = jsout.error;
				// Only a message containing this text stops polling; any other error is shown and
				// polling continues.
				if (jsout.error.Contains("支付失败")) //失败
				{
					timer.Enabled = false;
				}
			}
		}

		private void OKClose(Dictionary<string, string> rsp)
		{
			timer.Enabled = false;
			// trxamt arrives in cents, e.g. "1250" becomes 12.50.
			FAMOUNT = Func.ConvertMoney(rsp["trxamt"]) / 100;
			COUPON = rsp["trxid"];
			OKClose();
		}

		private void txCode_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && btPay.Visible)
			{
				btPay_Click(btPay, e);
			}
		}
		private void btRefundChk_Click(object sender, EventArgs e)
		{
			JsonOut jsout = null;
			try
			{
				jsout = EPAY("Query", MASTERID);
			}
			catch (Exception exp)
			{
				jsout = new JsonOut();
				jsout.error = Func.GetErrMsg(exp);
			}
			if (jsout.success)
			{
				var s = Func.Split(jsout.scale, ",")[0];
				// FAMOUNT is negative in refund mode, so it is negated before comparing with the
				// queried amount.
				if (Func.ConvertMoney(s) != -FAMOUNT)
					ShowWarning("已支付金额 " + s + " 和本单金额 " + FAMOUNT + "不符，请检查");
				else
				{
					OKClose();
				}
			}
			else
			{
				ShowWarning(jsout.error);
			}
		}

		private void btRefund_Click(object sender, EventArgs e)
		{
			try
			{
				if (!ShowQuestion("确定要退款 " + Func.ToRMB(FAMOUNT) + "？"))
					return;

				JsonOut jsout = new JsonOut();
				btRefund.Visible = false;
				userWait1.RunAync(delegate() {
					// Remaining amount still to refund across the ORIGS entries.
					decimal left = -FAMOUNT;
					if (Func.IsNull(ORIGS))
					{
						jsout = EPAY("Refund", ORIGDOC, ORIGAMT, MASTERID, -FAMOUNT);
					}
					else
					{
						foreach (var entry in ORIGS.Split(','))
						{
							string[] parts = entry.Split('|');
							// Keeps an "X" suffix from the original document on the refund's
							// document id.
							string suffix = parts[0].EndsWith("X") ? "X" : "";
							decimal paid = Func.ConvertMoney(parts[1]);
							// Example: left 150 with entries A|100 and B|80 refunds 100 from A,
							// leaves 50, then refunds 50 from B and stops.
							decimal refund = left > paid ? paid : left;
							jsout = EPAY("Refund", parts[0], paid, MASTERID + suffix, refund);
							if (!jsout.success)
								break;
							if (left > paid)
								left -= paid;
							else
								break;
						}
					}
				}, () => {
					// The loop stops at the first failed refund call, so the last result decides success.
					if (jsout.success)
					{
						OKClose();
					}
					else
						ShowWarning("退款失败：" + jsout.error);
				});
			}
			catch (Exception exp)
			{
				ShowWarning(exp);
			}
		}

		/// <summary>
		/// Setting waits to -1 makes the first tick raise it to 0, so the first query goes out at
		/// once.
		/// </summary>
		private void btOK2_Click(object sender, EventArgs e)
		{
			waits = -1;
			timer.Enabled = true;
		}

		private void btCheck_Click(object sender, EventArgs e)
		{
			try
			{
				if (ShowQuestion("如移动已支付，零售单未提交，请使用二次确认，保证双方金额相同。"))
				{
					JsonOut jsout = EPAY("Query", MASTERID);
					if (jsout.success)
					{
						var s = Func.Split(jsout.scale, ",")[0];
						if (Func.ConvertMoney(s) != FAMOUNT)
							lbPompt.Text = "已支付金额 " + s + " 和本单金额 " + FAMOUNT + "不符，请检查";
						else
							OKClose(jsout);
					}
					else
						ShowWarning("移动支付里没有该订单");
				}
			}
			catch (Exception exp)
			{
				// Any failure during the check also stops background polling.
				timer.Enabled = false;
				ShowWarning("二次确认失败：" + exp.Message);
			}
		}
	} //end of class
} //end of namespace
