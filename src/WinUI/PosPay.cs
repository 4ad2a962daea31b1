/*
 * Runs the networked POS checkout dialog, where a cashier splits one bill's amount FAmount across
 * several payment types. OnLoad loads the payment types from GetPosPayType into three parallel
 * lists built in the same order: arPayType, the combo box rows and the shortcut buttons, so one
 * index means the same type in all three. AddPay records each payment in arPayed, keyed by type
 * ID, and keeps the running total in Payed. A type can first open a card form that implements
 * IPosCard, or a gateway or device payment form. btOK_Click verifies the collected cards, then
 * saves all rows as XML through PosPay_Save and submits the bill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 联网 POS 付款：布局和按键同单机的 OffPosPay。付款方式来自服务器（GetPosPayType），
    /// 卡券类付款方式（Third 为卡券窗体类名，实现 IPosCard）先打开卡券窗体校验，确定后核销并保存付款明细（PosPay_Save）；
    /// 移动支付和刷卡类（Third 为支付窗体类名）打开支付窗体向网关或设备收款，窗体确定才记付款。
    /// ArPayed 的键是付款方式 ID（long），First 金额，Second 卡券号（没有时为 ""），Tag 付款方式 ID。
    /// </summary>
    public class PosPay : FormBase
    {
        /// <summary>
        /// Bill ID, master number and amount due; the caller may set them before showing the form,
        /// and OnLoad fills ItemId and MasterId from PosMain only when they are still 0 and null.
        /// </summary>
        public int ItemId;
        public string MasterId;
        public decimal FAmount;
        /// <summary>
        /// Running sum of every value accepted by AddPay; LoadPayed(true) sets it back to zero.
        /// </summary>
        private decimal Payed;

        private Triobjects arPayType = new Triobjects();
        private Triobjects arPayed = new Triobjects();
        /// <summary>
        /// Each card form paired with the arPayed entry it produced, so btOK_Click can verify that
        /// exact amount and card number before saving; payment-window types never go here.
        /// </summary>
        private List<KeyValuePair<IPosCard, Triobject>> cards = new List<KeyValuePair<IPosCard, Triobject>>();
        /// <summary>
        /// Maps a shortcut key text such as "F3" to its payment-type button; PosPay_KeyDown looks
        /// it up by KeyCode.ToString().
        /// </summary>
        private Dictionary<string, Button> shortcut = new Dictionary<string, Button>();

        private GroupBox gbMain;
        private Panel panel1;
        private Button btPayReset;
        private Button btCancel;
        private Button btOK;
        private Panel panel2;
        private GroupBox groupBox1;
        private NumericUpDown txPay;
        private ComboBox cbPayType;
        private Label lbMemo;
        private Label lbPayback, lbPayLeft, lbPayed, lbPay, lbPayType, lbSum;
        private Label txPayback, txPayLeft, txPayed, txSum;
        private ListBox lsPayed;
        private Panel plChild;
        private FlowLayoutPanel panelPay;
        private Normetro.Frame.Common.UserWait userWait1;

        public PosPay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds both kinds of row label: captions (value false) sit at x 12 in white, value boxes
        /// at x 145 with a border and start at "0". txSum and txPayback get a 15pt bold font and a
        /// 30px height, all others 10.5pt and 23px; every value box is red except txPayLeft.
        /// </summary>
        private static Label NewLabel(string name, int top, bool value)
        {
            Label lb = new Label();
            lb.Name = name;
            lb.Font = new Font("宋体", value && (name == "txSum" || name == "txPayback") ? 15F : 10.5F,
                value && (name == "txSum" || name == "txPayback") ? FontStyle.Bold : FontStyle.Regular);
            if (value)
            {
                lb.BorderStyle = BorderStyle.FixedSingle;
                lb.ForeColor = name == "txPayLeft" ? Color.Black : Color.Red;
                lb.Location = new Point(145, top);
                lb.Size = new Size(204, name == "txSum" || name == "txPayback" ? 30 : 23);
                lb.TextAlign = ContentAlignment.MiddleLeft;
                lb.Text = "0";
            }
            else
            {
                lb.AutoSize = true;
                lb.ForeColor = Color.White;
                lb.Location = new Point(12, top);
            }
            return lb;
        }

        private void InitializeComponent()
        {
            this.gbMain = new GroupBox();
            this.panel1 = new Panel();
            this.btPayReset = new Button();
            this.btCancel = new Button();
            this.btOK = new Button();
            this.panel2 = new Panel();
            this.groupBox1 = new GroupBox();
            this.txPay = new NumericUpDown();
            this.cbPayType = new ComboBox();
            this.lbMemo = new Label();
            this.lbSum = NewLabel("lbSum", 28, false);
            this.lbPayType = NewLabel("lbPayType", 60, false);
            this.lbPay = NewLabel("lbPay", 89, false);
            this.lbPayed = NewLabel("lbPayed", 118, false);
            this.lbPayLeft = NewLabel("lbPayLeft", 147, false);
            this.lbPayback = NewLabel("lbPayback", 183, false);
            this.txSum = NewLabel("txSum", 20, true);
            this.txPayed = NewLabel("txPayed", 116, true);
            this.txPayLeft = NewLabel("txPayLeft", 145, true);
            this.txPayback = NewLabel("txPayback", 174, true);
            this.lsPayed = new ListBox();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.plChild = new Panel();
            this.panelPay = new FlowLayoutPanel();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txPay)).BeginInit();
            this.SuspendLayout();
            // gbMain
            this.gbMain.BackColor = Color.Transparent;
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Controls.Add(this.panel2);
            this.gbMain.Controls.Add(this.panelPay);
            this.gbMain.Controls.Add(this.userWait1);
            this.gbMain.Dock = DockStyle.Fill;
            this.gbMain.Font = new Font("宋体", 9F);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new Size(800, 620);
            this.gbMain.TabStop = false;
            this.gbMain.Text = "付款";
            this.gbMain.SizeChanged += new EventHandler(this.gbMain_SizeChanged);
            // panel1: 按钮
            Color bar = Color.FromArgb(74, 60, 140), btn = Color.FromArgb(181, 199, 222);
            this.panel1.BackColor = bar;
            this.panel1.Controls.Add(this.btPayReset);
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Location = new Point(98, 348);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(607, 57);
            Button[] bts = { btOK, btPayReset, btCancel };
            string[] names = { "btOK", "btPayReset", "btCancel" };
            for (int i = 0; i < bts.Length; i++)
            {
                bts[i].BackColor = btn;
                bts[i].FlatStyle = FlatStyle.Flat;
                bts[i].Font = new Font("宋体", 10.5F);
                bts[i].Location = new Point(359 + i * 81, 12);
                bts[i].Name = names[i];
                bts[i].Size = new Size(69, 35);
                bts[i].UseVisualStyleBackColor = false;
            }
            this.btOK.Click += new EventHandler(this.btOK_Click);
            this.btPayReset.Click += new EventHandler(this.btPayReset_Click);
            this.btCancel.DialogResult = DialogResult.Cancel;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // panel2
            this.panel2.BackColor = bar;
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.lsPayed);
            this.panel2.Location = new Point(98, 76);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(607, 275);
            // groupBox1
            this.groupBox1.Controls.AddRange(new Control[] { txPay, cbPayType, lbMemo, lbPayback, lbPayLeft, lbPayed, lbPay,
                lbPayType, lbSum, txPayback, txPayLeft, txPayed, txSum });
            this.groupBox1.Dock = DockStyle.Left;
            this.groupBox1.Font = new Font("宋体", 10.5F);
            this.groupBox1.ForeColor = Color.White;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(365, 275);
            this.groupBox1.TabStop = false;
            // txPay
            this.txPay.BorderStyle = BorderStyle.FixedSingle;
            this.txPay.DecimalPlaces = 2;
            this.txPay.Font = new Font("宋体", 10.5F);
            this.txPay.InterceptArrowKeys = false;
            this.txPay.Location = new Point(145, 87);
            this.txPay.Name = "txPay";
            this.txPay.Size = new Size(204, 23);
            this.txPay.TabIndex = 3;
            this.txPay.TextAlign = HorizontalAlignment.Right;
            // cbPayType
            this.cbPayType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbPayType.Font = new Font("宋体", 10.5F);
            this.cbPayType.Location = new Point(144, 58);
            this.cbPayType.Name = "cbPayType";
            this.cbPayType.Size = new Size(205, 22);
            this.cbPayType.TabStop = false;
            // lbMemo
            this.lbMemo.BorderStyle = BorderStyle.FixedSingle;
            this.lbMemo.Font = new Font("宋体", 10.5F);
            this.lbMemo.ForeColor = Color.Red;
            this.lbMemo.Location = new Point(12, 213);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new Size(337, 56);
            this.lbMemo.TextAlign = ContentAlignment.MiddleLeft;
            // lsPayed
            this.lsPayed.BorderStyle = BorderStyle.FixedSingle;
            this.lsPayed.Font = new Font("宋体", 12F, FontStyle.Bold);
            this.lsPayed.ForeColor = Color.Red;
            this.lsPayed.ItemHeight = 16;
            this.lsPayed.Location = new Point(383, 16);
            this.lsPayed.Name = "lsPayed";
            this.lsPayed.Size = new Size(214, 242);
            this.lsPayed.TabStop = false;
            // panelPay：付款方式快捷按钮
            this.panelPay.Location = new Point(98, 415);
            this.panelPay.Name = "panelPay";
            this.panelPay.Padding = new Padding(5);
            this.panelPay.Size = new Size(607, 200);
            // userWait1
            this.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.userWait1.BackColor = Color.Transparent;
            this.userWait1.Location = new Point(6, 12);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new Padding(25);
            this.userWait1.Size = new Size(788, 600);
            this.userWait1.Visible = false;
            // plChild
            this.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.plChild.Location = new Point(6, 12);
            this.plChild.Name = "plChild";
            this.plChild.Size = new Size(788, 600);
            this.plChild.Visible = false;
            // PosPay
            this.AutoScaleBaseSize = new Size(6, 14);
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new Size(800, 620);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Name = "PosPay";
            this.Text = "付款";
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.PosPay_KeyDown);
            this.gbMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txPay)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sets captions, loads payment types and shortcut buttons, then resets the payment state;
        /// any exception is shown as a warning and leaves the form half filled.
        /// </summary>
        public override void OnLoad()
        {
            try
            {
                btOK.BackColor = btPayReset.BackColor = btCancel.BackColor = Const.POSFORM;
                btOK.Text = Func.StrConv("确定") + "(&O)";
                btPayReset.Text = Func.StrConv("重付") + "(&R)";
                btCancel.Text = Func.StrConv("取消") + "(&C)";
                groupBox1.Text = lbPay.Text = Func.StrConv("付款") + "：";
                lbSum.Text = Func.StrConv("应付总额") + "：";
                lbPayType.Text = Func.StrConv("付款方式") + "：";
                lbPayed.Text = Func.StrConv("已付款总额") + "：";
                lbPayLeft.Text = Func.StrConv("未付款总额") + "：";
                lbPayback.Text = Func.StrConv("找零") + "：";
                lsPayed.BackColor = lbMemo.BackColor = Const.POSFORM;
                txSum.BackColor = txPayback.BackColor = txPayLeft.BackColor = txPayed.BackColor = Const.POSFORM;
                // Opening both bounds lets txPay hold negative amounts, which LoadPayed puts there
                // when FAmount is negative.
                txPay.Maximum = decimal.MaxValue;
                txPay.Minimum = decimal.MinValue;

                if (PosMain.Instance != null)
                {
                    if (ItemId == 0) ItemId = PosMain.Instance.ItemId;
                    if (MasterId == null) MasterId = Func.ConvertStr(PosMain.Instance.MasterId);
                }

                // 付款方式：ID, NAME, AB(快捷键), PROCESS(卡券窗体类名或其它处理)
                DataTable src = DB.ExecuteDataSet("GetPosPayType", CID, ItemId).Tables[0];
                // The combo box is bound to this two-column copy while arPayType keeps AB and
                // PROCESS; rows are added in the same loop, so combo index i is arPayType[i].
                DataTable dt = new DataTable();
                dt.Columns.Add("ID", typeof(long));
                dt.Columns.Add("NAME", typeof(string));
                arPayType.Clear();
                foreach (DataRow dr in src.Rows)
                {
                    long id = Func.ConvertInt(dr["ID"]);
                    dt.Rows.Add(id, Func.ConvertStr(dr["NAME"]).StrConv());
                    // AB and PROCESS are optional columns; when missing the type gets "" and so
                    // has no shortcut and no form.
                    arPayType.Add(id, Func.ConvertStr(dr["NAME"]).StrConv(),
                        src.Columns.Contains("AB") ? Func.ConvertStr(dr["AB"]) : "",
                        src.Columns.Contains("PROCESS") ? Func.ConvertStr(dr["PROCESS"]) : "");
                }
                cbPayType.ValueMember = "ID";
                cbPayType.DisplayMember = "NAME";
                cbPayType.DataSource = dt;

                panelPay.Controls.Clear();
                shortcut.Clear();
                for (int i = 0; i < arPayType.Count; i++)
                {
                    Triobject t = arPayType[i];
                    string ab = Func.ConvertStr(t.Second);
                    Button b = new Button();
                    b.Text = (ab == "" ? "" : ab + ":") + t.First;
                    // With duplicate shortcut texts, only the first type gets the key; the later
                    // button still works by clicking.
                    if (ab != "" && !shortcut.ContainsKey(ab)) shortcut.Add(ab, b);
                    b.BackColor = Color.FromArgb(224, 255, 255);
                    b.FlatStyle = FlatStyle.Flat;
                    b.FlatAppearance.BorderColor = b.BackColor;
                    b.Size = new Size(100, 40);
                    b.Font = new Font("宋体", 11, FontStyle.Bold);
                    // Every button shares one handler, which finds its type by the button's
                    // position in panelPay.
                    b.Click += new EventHandler(btShort_Click);
                    panelPay.Controls.Add(b);
                }
                // Selects the first type, empties payments and shows the full amount as the
                // default payment.
                LoadPayed(true);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        private void btShort_Click(object sender, EventArgs e)
        {
            // Relies on panelPay holding only the type buttons in arPayType order, so the button
            // index is also the combo index.
            cbPayType.SelectedIndex = panelPay.Controls.IndexOf((Control)sender);
            OnPaint(null);
        }

        private void PosPay_KeyDown(object sender, KeyEventArgs e)
        {
            // F-keys only trigger shortcuts; a key with no entry in shortcut does nothing.
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
            {
                string key = e.KeyCode.ToString();
                if (shortcut.ContainsKey(key)) shortcut[key].PerformClick();
                return;
            }
            if (e.Modifiers == Keys.Alt)
            {
                if (e.KeyCode == Keys.C) Close();
                else if (e.KeyCode == Keys.O) btOK_Click(null, null);
                else if (e.KeyCode == Keys.R) btPayReset_Click(null, null);
                return;
            }
            // Enter in the payment list is ignored; Enter in txPay adds the typed amount, and
            // Enter on the combo box just moves focus back to txPay.
            if (e.KeyCode != Keys.Return || lsPayed.Focused) return;
            if (txPay.Focused) AddPay(txPay.Value);
            else if (cbPayType.Focused) OnPaint(null);
            e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>加一笔付款：卡券类先打开卡券窗体校验金额和卡号</summary>
        private bool AddPay(decimal value)
        {
            // A zero amount adds nothing and moves focus to OK, so pressing Enter twice on a
            // settled bill reaches the confirm button.
            if (value == 0)
            {
                btOK.Focus();
                return false;
            }
            // Limits apply only to a non-negative bill. Without flag 3911 the total may not pass
            // FAmount; with it, change must stay under 100. Example: FAmount 50, Payed 0, value
            // 150 gives 150 - 100 = 50 >= 50 and is rejected, while 149.99 is accepted.
            if (FAmount >= 0)
            {
                if (!FM.GetSysFlg(3911) && Payed + value > FAmount) return Err("付款金额不能超过未付金额！");
                if (FM.GetSysFlg(3911) && Payed + value - 100 >= FAmount) return Err("找零金额不能超过 100 元！");
            }
            Triobject type = SelPayType;
            // SelPayType returns an empty Triobject with a null Tag when nothing is selected.
            if (type.Tag == null) return Err("请选择付款方式！");
            string docNo = "";
            string process = Func.ConvertStr(type.Third);
            // 券类（PosPay1）的处理为“PosPay1:校验过程”，窗体类名是冒号前的部分
            if (process.IndexOf(':') > 0) process = process.Substring(0, process.IndexOf(':'));
            // CreateInstanceNull builds the form named in PROCESS; the type tests below pick its
            // flow, and any other object falls through as a plain payment with no form.
            object card = Func.IsNull(process) ? null : CreateInstanceNull(process);
            if (card is IPosCard)
            {
                IPosCard pc = (IPosCard)card;
                pc.SetPosPay(this);
                pc.SetPrice(value);
                if (((Form)card).ShowDialog(this) != DialogResult.OK) return false;
                // The card form may change the amount; its final price and card number are what
                // get recorded, and a zero price drops the payment.
                value = pc.GetPrice();
                docNo = Func.ConvertStr(pc.GetDocNo());
                if (value == 0) return false;
            }
            else if (card is PosWxPay || card is PosAliPay)
            {
                // 移动支付：支付窗体按本单号向网关收款，收到的金额为准
                int storeId = PosMain.Instance == null ? 0 : PosMain.Instance.StoreId;
                if (card is PosWxPay)
                {
                    PosWxPay wx = (PosWxPay)card;
                    wx.ItemId = ItemId; wx.STOREID = storeId; wx.MASTERID = MasterId; wx.FAMOUNT = value; wx.PayType = type.Tag;
                }
                else
                {
                    PosAliPay ali = (PosAliPay)card;
                    ali.ItemId = ItemId; ali.STOREID = storeId; ali.MASTERID = MasterId; ali.FAMOUNT = value; ali.PayType = type.Tag;
                }
                if (((Form)card).ShowDialog(this) != DialogResult.OK) return false;
                // The amount recorded is the one the payment window reports, not the one asked
                // for.
                value = card is PosWxPay ? ((PosWxPay)card).FAMOUNT : ((PosAliPay)card).FAMOUNT;
                docNo = MasterId;
                // Clearing card keeps gateway payments out of cards, so they are not verified
                // again at OK.
                card = null;
            }
            else if (card is PosUmsPay || card is PosSqbPay || card is PosNXPay || card is PosGHPay || card is PosVspPay
                || card is PosVsp2Pay || card is PosBmpPay || card is PosMisPay)
            {
                // 其它支付窗体（银联商务、收钱吧、农信、工行、通联、农行扫码、银行卡）：按本单号、门店和金额打开，
                // 窗体确定（已收款）时才记付款，金额以窗体报告的为准
                if (!PayWin((Form)card, type, ref value)) return false;
                // Payment-window entries carry MasterId as their document number, so a second
                // payment of the same type is rejected below.
                docNo = MasterId;
                card = null;
            }
            Triobject pay;
            // Plain cash-like payments of one type merge: paying 30 then 20 by the same type with
            // no card number leaves one row of 50. Any type already used with a number, or reused
            // with one, is refused.
            if (arPayed.ContainsKey(type.Tag) && docNo == "" && Func.ConvertStr(arPayed.GetByKey(type.Tag).Second) == "")
            {
                Triobject old = arPayed.GetByKey(type.Tag);
                pay = arPayed.Update(type.Tag, Func.ConvertMoney(old.First) + value, "");
            }
            else if (arPayed.ContainsKey(type.Tag))
                return Err("本单已用 " + type.First);
            else
                pay = arPayed.Add(type.Tag, value, docNo);
            // card is still the IPosCard form only in the card branch, since the other branches
            // cleared it.
            if (card is IPosCard) cards.Add(new KeyValuePair<IPosCard, Triobject>((IPosCard)card, pay));
            Payed += value;
            LoadPayed(false);
            Func.POSShow(3, Payed);
            return true;
        }

        /// <summary>打开支付窗体收本单的 value；窗体返回 OK 时 value 为它报告已收的金额</summary>
        private bool PayWin(Form win, Triobject type, ref decimal value)
        {
            PosMain pm = PosMain.Instance;
            int storeId = pm == null ? 0 : pm.StoreId;
            string store = pm == null ? GetAppSet("Store") : pm.Store, storeNo = pm == null ? GetAppSet("StoreNo") : pm.StoreNo;
            string typeName = Func.ConvertStr(type.First);
            if (win is PosUmsPay)
            {
                PosUmsPay ums = (PosUmsPay)win;
                ums.STORE = store; ums.TableId = 0; ums.ItemId = ItemId; ums.TYPENAME = typeName; ums.MASTERID = MasterId; ums.FAMOUNT = value;
            }
            else if (win is PosSqbPay)
            {
                PosSqbPay sqb = (PosSqbPay)win;
                sqb.TableId = PosMain.TMPRETAIL; sqb.TYPENAME = typeName; sqb.STOREID = storeId; sqb.STORENO = storeNo;
                sqb.ItemId = ItemId; sqb.MASTERID = MasterId; sqb.FAMOUNT = value;
            }
            else if (win is PosNXPay)
            {
                PosNXPay nx = (PosNXPay)win;
                nx.TableId = PosMain.TMPRETAIL; nx.STOREID = storeId; nx.STORENO = storeNo; nx.ItemId = ItemId; nx.MASTERID = MasterId; nx.FAMOUNT = value;
            }
            else if (win is PosGHPay)
            {
                PosGHPay gh = (PosGHPay)win;
                gh.TableId = PosMain.TMPRETAIL; gh.STOREID = storeId; gh.STORENO = storeNo; gh.ItemId = ItemId; gh.TYPENAME = typeName;
                gh.MASTERID = MasterId; gh.FAMOUNT = value;
            }
            else if (win is PosVspPay)
            {
                PosVspPay vsp = (PosVspPay)win;
                vsp.TableId = PosMain.TMPRETAIL; vsp.STOREID = storeId; vsp.ItemId = ItemId; vsp.MASTERID = MasterId; vsp.FAMOUNT = value;
            }
            else if (win is PosVsp2Pay)
            {
                PosVsp2Pay vsp2 = (PosVsp2Pay)win;
                vsp2.TableId = PosMain.TMPRETAIL; vsp2.STOREID = storeId; vsp2.ItemId = ItemId; vsp2.MASTERID = MasterId; vsp2.FAMOUNT = value;
            }
            else if (win is PosBmpPay)
            {
                PosBmpPay bmp = (PosBmpPay)win;
                bmp.STORE = store; bmp.ItemId = ItemId; bmp.MASTERID = MasterId; bmp.FAMOUNT = value;
            }
            else
            {
                PosMisPay mis = (PosMisPay)win;
                mis.STORE = store; mis.TYPENAME = typeName; mis.ItemId = ItemId; mis.MASTERID = MasterId; mis.FAMOUNT = value;
            }
            if (win.ShowDialog(this) != DialogResult.OK) return false;
            // Only these window types report back an amount; for PosUmsPay, PosSqbPay and
            // PosMisPay the requested value stays as it was.
            if (win is PosNXPay) value = ((PosNXPay)win).FAMOUNT;
            else if (win is PosGHPay) value = ((PosGHPay)win).FAMOUNT;
            else if (win is PosVspPay) value = ((PosVspPay)win).FAMOUNT;
            else if (win is PosVsp2Pay) value = ((PosVsp2Pay)win).FAMOUNT;
            else if (win is PosBmpPay) value = ((PosBmpPay)win).FAMOUNT;
            // A window that confirms with a zero amount counts as not paid.
            return value != 0;
        }

        /// <summary>
        /// With isReset true it clears all payments and the card list before redrawing; with false
        /// it only refreshes the totals and the list from arPayed and Payed.
        /// </summary>
        private void LoadPayed(bool isReset)
        {
            if (isReset)
            {
                if (cbPayType.Items.Count > 0) cbPayType.SelectedIndex = 0;
                arPayed.Clear();
                cards.Clear();
                Payed = 0;
                Func.POSShow(2, FAmount);
            }
            txSum.Text = Func.ToRMB(FAmount);
            // Suggests the amount still open: FAmount 100 and Payed 30 give 70, overpayment gives
            // 0, and a negative bill of -20 with nothing paid gives -20.
            txPay.Value = FAmount > 0 ? (FAmount > Payed ? FAmount - Payed : 0) : FAmount - Payed;
            txPayed.Text = Func.ToRMB(Payed);
            txPayLeft.Text = Func.ToRMB(FAmount > Payed ? FAmount - Payed : 0);
            txPayback.Text = Func.ToRMB(Payed > FAmount ? Payed - FAmount : 0);
            lsPayed.Items.Clear();
            lsPayed.Items.Add(Func.RPad(Func.StrConv("付款方式"), 14) + Func.StrConv("金额"));
            foreach (Triobject pay in arPayed)
            {
                string name = Func.ConvertStr(arPayType.GetFirst(pay.Tag));
                string doc = Func.ConvertStr(pay.Second);
                string amt = Func.ConvertMoney(pay.First).ToString("0.00");
                // 卡券显示其券号；支付窗体的付款记在本单号下，显示付款方式
                lsPayed.Items.Add(Func.RPad(doc == "" || doc == MasterId ? name : doc, 18 - amt.Length) + amt);
            }
            lbMemo.Text = "";
            OnPaint(null);
        }

        /// <summary>
        /// AddPay, Err and the key and button handlers call this with null just to put focus back
        /// in txPay with its text selected; only a real paint event reaches the base class.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            txPay.Focus();
            txPay.Select(0, txPay.Text.Length);
            if (e != null) base.OnPaint(e);
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // A bill must be fully paid; without flag 3911 it must also match exactly, so no
            // change is allowed.
            if (Payed < FAmount) { Err("付款金额小于总金额，请继续付款！"); return; }
            if (!FM.GetSysFlg(3911) && FAmount != Payed) { Err("付款金额不等于总金额，请检查付款！"); return; }
            try
            {
                // 卡券核销
                foreach (KeyValuePair<IPosCard, Triobject> kv in cards)
                {
                    if (!kv.Key.GetVerify(Func.ConvertMoney(kv.Value.First), Func.ConvertStr(kv.Value.Second)))
                    {
                        Err(kv.Value.Second + " 核销失败！");
                        return;
                    }
                }
                // Each arPayed row becomes <R> with P the type ID, A the amount and D the escaped
                // document number.
                StringBuilder xml = new StringBuilder("<T>");
                foreach (Triobject pay in arPayed)
                    xml.AppendFormat("<R><P>{0}</P><A>{1}</A><D>{2}</D></R>", pay.Tag, Func.ConvertMoney(pay.First),
                        System.Security.SecurityElement.Escape(Func.ConvertStr(pay.Second)));
                xml.Append("</T>");
                // The change passed is Payed - FAmount rounded to 2 places, e.g. 100 paid on 88.50
                // gives 11.50; the bill is submitted only after the save succeeds.
                DB.ExecuteNonQuery("PosPay_Save", ItemId, Func.Round(Payed - FAmount, 2), xml.ToString());
                DB.ExecuteNonQuery("tmpretail_submit", ItemId, "");
                Func.POSShow(4, FAmount - Payed);
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Err(Func.GetErrMsg(ex));
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btPayReset_Click(object sender, EventArgs e)
        {
            LoadPayed(true);
            // Keeps the dialog open after the reset.
            DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Shows the message in lbMemo, refocuses txPay and returns ShowWarning's result, which
        /// AddPay uses as its failure value.
        /// </summary>
        private bool Err(string err)
        {
            lbMemo.Text = err;
            OnPaint(null);
            return ShowWarning(err);
        }

        /// <summary>
        /// 卡券折扣限制：ratio 为卡券要求的最低折扣（百分比，100 为不限），本单折扣（成交额/零售额）低于它时不能用。
        /// 返回 "" 表示可以使用，否则为“无效：…”提示。
        /// </summary>
        public string CheckCardDis(IPosCard card, decimal ratio)
        {
            // A ratio of 100 or more, or 0 or less, means no limit.
            if (ratio >= 100 || ratio <= 0) return "";
            // The bill's discount is its sold total over its retail total as a percent, taken as
            // 100 when the retail total is zero. Example: 80 sold on 100 retail gives 80, so a
            // card needing 85 is invalid.
            decimal dis = Func.ConvertMoney(DB.ExecuteScalarStr(
                "select decode(sum(rprice*qty),0,100,sum(famount)/sum(rprice*qty)*100) from tmpretaildt where masterid=:1", ItemId), 100);
            if (Func.Round(dis, 2) < ratio)
                return string.Format("无效：本单折扣 {0:0.##}% 低于该卡券要求的 {1:0.##}%", dis, ratio);
            return "";
        }

        /// <summary>已付款项：键为付款方式 ID</summary>
        public Triobjects ArPayed
        {
            get { return arPayed; }
        }

        /// <summary>全部付款方式：键为付款方式 ID，First 名称，Second 快捷键，Third 处理窗体</summary>
        public Triobjects ArPayType
        {
            get { return arPayType; }
        }

        /// <summary>当前付款方式（Tag 为付款方式 ID）</summary>
        public Triobject SelPayType
        {
            get
            {
                // Indexes arPayType with the combo index, which lines up because OnLoad builds
                // both from the same rows in the same order.
                if (cbPayType.SelectedIndex > -1 && cbPayType.SelectedIndex < arPayType.Count)
                    return arPayType[cbPayType.SelectedIndex];
                return new Triobject();
            }
        }

        /// <summary>当前付款方式 ID（long）</summary>
        public object SelectType
        {
            get { return SelPayType.Tag; }
        }

        private void gbMain_SizeChanged(object sender, EventArgs e)
        {
            // Centres the three panels across the form width, using panel1's width for all of them
            // since they share one width.
            panelPay.Left = panel1.Left = panel2.Left = (Width - panel1.Width) / 2;
        }
    }
}
