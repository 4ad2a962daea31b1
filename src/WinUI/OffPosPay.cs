/*
 * A retail checkout dialog that takes one or more payments against the amount due in FAmount,
 * keeps a running paid sum, and on confirmation writes the payment rows for the sale in MasterId
 * to the local store. OnLoad loads the payment types, builds function-key shortcut buttons and
 * resets state through LoadPayed. Pressing Enter in the amount box runs POSPay, which checks the
 * amount, appends it to arPayed and calls LoadPayed to redraw the totals and the list. btOK_Click
 * checks the paid sum against the total, replaces the BusRetailDtPay rows in one batched call and
 * closes with OK. FAmount and MasterId must be set before OnLoad runs, because it reads FAmount.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 零售结算.
    /// </summary>
    public class OffPosPay : FormBase
    {
        /// <summary>
        /// Sale key used in the delete and insert statements; SqlText doubles its quotes before
        /// they are built.
        /// </summary>
        public string MasterId;
        /// <summary>
        /// Amount due; it may be zero or negative, in which case txPay is prefilled with FAmount -
        /// Payed and no overpay check is made.
        /// </summary>
        public decimal FAmount;
        /// <summary>
        /// Running sum of the amounts in arPayed; it is added to with each entry and zeroed
        /// together with arPayed on reset.
        /// </summary>
        private decimal Payed;
        public DataTable DtExp;

        /// <summary>
        /// Payment types keyed by ID, holding the name and IsInn; entries are in the same order as
        /// the combo rows because both come from the same table.
        /// </summary>
        private Triobjects arPayType;
        /// <summary>
        /// Recorded payments keyed by type ID, with the amount as First and a remark as Second.
        /// </summary>
        private Triobjects arPayed;
        /// <summary>
        /// arPayRet and arPayGift are only cleared after a save and exposed through properties
        /// here.
        /// </summary>
        private Triobjects arPayRet;
        private Triobjects arPayGift;

        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btPayReset;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown txPay;
        private System.Windows.Forms.ComboBox cbPayType;
        private System.Windows.Forms.Label lbMemo;

        private System.Windows.Forms.Label lbPayback;
        private System.Windows.Forms.Label lbPayLeft;
        private System.Windows.Forms.Label lbPayed;
        private System.Windows.Forms.Label lbPay;
        private System.Windows.Forms.Label lbPayType;
        private System.Windows.Forms.Label lbSum;
        private System.Windows.Forms.Label txPayback;
        private System.Windows.Forms.Label txPayLeft;
        private System.Windows.Forms.Label txPayed;
        private System.Windows.Forms.Label txSum;
        private System.Windows.Forms.ListBoxEx lsPayed;
        private System.Windows.Forms.Panel plChild;
        /// <summary>
        /// Built in code rather than in InitializeComponent; OnLoad fills it with one shortcut
        /// button per payment type.
        /// </summary>
        private FlowLayoutPanel panelPay = new FlowLayoutPanel();
        private Normetro.Frame.Common.UserWait userWait1;

        public OffPosPay()
        {
            InitializeComponent();
            arPayType = new Triobjects();
            arPayed = new Triobjects();
            arPayRet = new Triobjects();
            arPayGift = new Triobjects();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btPayReset = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txPay = new System.Windows.Forms.NumericUpDown();
            this.cbPayType = new System.Windows.Forms.ComboBox();
            this.lbMemo = new System.Windows.Forms.Label();
            this.lbPayback = new System.Windows.Forms.Label();
            this.lbPayLeft = new System.Windows.Forms.Label();
            this.lbPayed = new System.Windows.Forms.Label();
            this.lbPay = new System.Windows.Forms.Label();
            this.lbPayType = new System.Windows.Forms.Label();
            this.lbSum = new System.Windows.Forms.Label();
            this.txPayback = new System.Windows.Forms.Label();
            this.txPayLeft = new System.Windows.Forms.Label();
            this.txPayed = new System.Windows.Forms.Label();
            this.txSum = new System.Windows.Forms.Label();
            this.lsPayed = new System.Windows.Forms.ListBoxEx();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.plChild = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txPay)).BeginInit();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.BackColor = System.Drawing.Color.Transparent;
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Controls.Add(this.panel2);
            this.gbMain.Controls.Add(this.userWait1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Font = new System.Drawing.Font("宋体", 9F);
            this.gbMain.Location = new System.Drawing.Point(0, 0);
            this.gbMain.Name = "gbMain";
            this.gbMain.Size = new System.Drawing.Size(800, 472);
            this.gbMain.TabIndex = 3;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "付款";
            this.gbMain.SizeChanged += new System.EventHandler(this.gbMain_SizeChanged);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(60)))), ((int)(((byte)(140)))));
            this.panel1.Controls.Add(this.btPayReset);
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Location = new System.Drawing.Point(98, 348);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(12, 0, 0, 0);
            this.panel1.Size = new System.Drawing.Size(607, 57);
            this.panel1.TabIndex = 4;
            // 
            // btPayReset
            // 
            this.btPayReset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btPayReset.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btPayReset.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btPayReset.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btPayReset.Location = new System.Drawing.Point(440, 12);
            this.btPayReset.Margin = new System.Windows.Forms.Padding(0);
            this.btPayReset.Name = "btPayReset";
            this.btPayReset.Size = new System.Drawing.Size(69, 35);
            this.btPayReset.TabIndex = 5;
            this.btPayReset.Text = "button1";
            this.btPayReset.UseVisualStyleBackColor = false;
            this.btPayReset.Click += new System.EventHandler(this.btPayReset_Click);
            // 
            // btCancel
            // 
            this.btCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCancel.Location = new System.Drawing.Point(521, 12);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(69, 35);
            this.btCancel.TabIndex = 6;
            this.btCancel.Text = "button1";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(359, 12);
            this.btOK.Margin = new System.Windows.Forms.Padding(0);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(69, 35);
            this.btOK.TabIndex = 4;
            this.btOK.Text = "button1";
            this.btOK.UseVisualStyleBackColor = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(60)))), ((int)(((byte)(140)))));
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.lsPayed);
            this.panel2.Location = new System.Drawing.Point(98, 76);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(607, 275);
            this.panel2.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txPay);
            this.groupBox1.Controls.Add(this.cbPayType);
            this.groupBox1.Controls.Add(this.lbMemo);
            this.groupBox1.Controls.Add(this.lbPayback);
            this.groupBox1.Controls.Add(this.lbPayLeft);
            this.groupBox1.Controls.Add(this.lbPayed);
            this.groupBox1.Controls.Add(this.lbPay);
            this.groupBox1.Controls.Add(this.lbPayType);
            this.groupBox1.Controls.Add(this.lbSum);
            this.groupBox1.Controls.Add(this.txPayback);
            this.groupBox1.Controls.Add(this.txPayLeft);
            this.groupBox1.Controls.Add(this.txPayed);
            this.groupBox1.Controls.Add(this.txSum);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.groupBox1.ForeColor = System.Drawing.Color.White;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(365, 275);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "groupBox1";
            // 
            // txPay
            // 
            this.txPay.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txPay.DecimalPlaces = 2;
            this.txPay.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txPay.InterceptArrowKeys = false;
            this.txPay.Location = new System.Drawing.Point(145, 87);
            this.txPay.Name = "txPay";
            this.txPay.Size = new System.Drawing.Size(204, 23);
            this.txPay.TabIndex = 3;
            this.txPay.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // cbPayType
            // 
            this.cbPayType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbPayType.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbPayType.FormattingEnabled = true;
            this.cbPayType.Location = new System.Drawing.Point(144, 58);
            this.cbPayType.Name = "cbPayType";
            this.cbPayType.Size = new System.Drawing.Size(205, 22);
            this.cbPayType.TabIndex = 2;
            this.cbPayType.TabStop = false;
            // 
            // lbMemo
            // 
            this.lbMemo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbMemo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lbMemo.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbMemo.ForeColor = System.Drawing.Color.Red;
            this.lbMemo.Location = new System.Drawing.Point(12, 213);
            this.lbMemo.Name = "lbMemo";
            this.lbMemo.Size = new System.Drawing.Size(337, 56);
            this.lbMemo.TabIndex = 1;
            this.lbMemo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbPayback
            // 
            this.lbPayback.AutoSize = true;
            this.lbPayback.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPayback.ForeColor = System.Drawing.Color.White;
            this.lbPayback.Location = new System.Drawing.Point(12, 183);
            this.lbPayback.Name = "lbPayback";
            this.lbPayback.Size = new System.Drawing.Size(35, 14);
            this.lbPayback.TabIndex = 1;
            this.lbPayback.Text = "当前";
            // 
            // lbPayLeft
            // 
            this.lbPayLeft.AutoSize = true;
            this.lbPayLeft.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPayLeft.ForeColor = System.Drawing.Color.White;
            this.lbPayLeft.Location = new System.Drawing.Point(12, 147);
            this.lbPayLeft.Name = "lbPayLeft";
            this.lbPayLeft.Size = new System.Drawing.Size(35, 14);
            this.lbPayLeft.TabIndex = 1;
            this.lbPayLeft.Text = "当前";
            // 
            // lbPayed
            // 
            this.lbPayed.AutoSize = true;
            this.lbPayed.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPayed.ForeColor = System.Drawing.Color.White;
            this.lbPayed.Location = new System.Drawing.Point(12, 118);
            this.lbPayed.Name = "lbPayed";
            this.lbPayed.Size = new System.Drawing.Size(35, 14);
            this.lbPayed.TabIndex = 1;
            this.lbPayed.Text = "当前";
            // 
            // lbPay
            // 
            this.lbPay.AutoSize = true;
            this.lbPay.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPay.ForeColor = System.Drawing.Color.White;
            this.lbPay.Location = new System.Drawing.Point(12, 89);
            this.lbPay.Name = "lbPay";
            this.lbPay.Size = new System.Drawing.Size(35, 14);
            this.lbPay.TabIndex = 1;
            this.lbPay.Text = "当前";
            // 
            // lbPayType
            // 
            this.lbPayType.AutoSize = true;
            this.lbPayType.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbPayType.ForeColor = System.Drawing.Color.White;
            this.lbPayType.Location = new System.Drawing.Point(12, 60);
            this.lbPayType.Name = "lbPayType";
            this.lbPayType.Size = new System.Drawing.Size(35, 14);
            this.lbPayType.TabIndex = 1;
            this.lbPayType.Text = "当前";
            // 
            // lbSum
            // 
            this.lbSum.AutoSize = true;
            this.lbSum.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbSum.ForeColor = System.Drawing.Color.White;
            this.lbSum.Location = new System.Drawing.Point(12, 28);
            this.lbSum.Name = "lbSum";
            this.lbSum.Size = new System.Drawing.Size(35, 14);
            this.lbSum.TabIndex = 1;
            this.lbSum.Text = "当前";
            // 
            // txPayback
            // 
            this.txPayback.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txPayback.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txPayback.ForeColor = System.Drawing.Color.Red;
            this.txPayback.Location = new System.Drawing.Point(145, 174);
            this.txPayback.Name = "txPayback";
            this.txPayback.Size = new System.Drawing.Size(204, 30);
            this.txPayback.TabIndex = 0;
            this.txPayback.Text = "0";
            this.txPayback.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txPayLeft
            // 
            this.txPayLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txPayLeft.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txPayLeft.ForeColor = System.Drawing.Color.Black;
            this.txPayLeft.Location = new System.Drawing.Point(145, 145);
            this.txPayLeft.Name = "txPayLeft";
            this.txPayLeft.Size = new System.Drawing.Size(204, 23);
            this.txPayLeft.TabIndex = 0;
            this.txPayLeft.Text = "0";
            this.txPayLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txPayed
            // 
            this.txPayed.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txPayed.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txPayed.ForeColor = System.Drawing.Color.Red;
            this.txPayed.Location = new System.Drawing.Point(145, 116);
            this.txPayed.Name = "txPayed";
            this.txPayed.Size = new System.Drawing.Size(204, 23);
            this.txPayed.TabIndex = 0;
            this.txPayed.Text = "000";
            this.txPayed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txSum
            // 
            this.txSum.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txSum.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txSum.ForeColor = System.Drawing.Color.Red;
            this.txSum.Location = new System.Drawing.Point(145, 20);
            this.txSum.Name = "txSum";
            this.txSum.Size = new System.Drawing.Size(204, 30);
            this.txSum.TabIndex = 0;
            this.txSum.Text = "000";
            this.txSum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lsPayed
            // 
            this.lsPayed.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lsPayed.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.lsPayed.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lsPayed.ForeColor = System.Drawing.Color.Red;
            this.lsPayed.FormattingEnabled = true;
            this.lsPayed.ItemHeight = 24;
            this.lsPayed.Location = new System.Drawing.Point(383, 16);
            this.lsPayed.Name = "lsPayed";
            this.lsPayed.RowBackColor1 = System.Drawing.Color.White;
            this.lsPayed.RowBackColor2 = System.Drawing.Color.LightGray;
            this.lsPayed.SelectedColor = System.Drawing.Color.Blue;
            this.lsPayed.Size = new System.Drawing.Size(214, 242);
            this.lsPayed.TabIndex = 7;
            this.lsPayed.TabStop = false;
            this.lsPayed.VerticalScrollbar = false;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 12);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(788, 451);
            this.userWait1.TabIndex = 13;
            this.userWait1.Visible = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(6, 12);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(788, 454);
            this.plChild.TabIndex = 12;
            // 
            // OffPosPay
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(800, 472);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.plChild);
            this.Name = "OffPosPay";
            this.Text = "eBoss";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.POSPay_KeyDown);
            this.gbMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txPay)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Maps a key name such as "F1" to its shortcut button; Dictionary.Add throws if two types
        /// share the same AB value.
        /// </summary>
        private Dictionary<string, Button> shortcut = new Dictionary<string, Button>();

        public override void OnLoad()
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

            // Widened so that LoadPayed can assign negative or large amounts, since the
            // NumericUpDown Value setter throws outside Minimum and Maximum.
            txPay.Maximum = decimal.MaxValue;
            txPay.Minimum = decimal.MinValue;

            // Fixed two-row type list: IDs 0 and 1, IsInn 0, with AB holding the shortcut key
            // names F1 and F2.
            DataSet ds = OffPosMain.Instance.SDF.ExecuteDataSet("select 0 ID, '现金' Name, 0 IsInn, 'F1' AB UNION ALL select 1 ID, '信用卡' Name, 0 IsInn, 'F2' AB");
            arPayType.Clear();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                arPayType.Add(dr[0], dr[1], dr[2]);
            }

            cbPayType.ValueMember = "ID";
            cbPayType.DisplayMember = "Name";
            // DataSource is set after ValueMember and DisplayMember so that SelectedValue yields
            // the ID column.
            cbPayType.DataSource = ds.Tables[0];

            // Needs the combo to be filled first; LoadPayed returns at once when it has no items.
            LoadPayed(true);

            panelPay.Location = new System.Drawing.Point(98, 395);
            panelPay.Padding = new Padding(5, 5, 5, 5);
            panelPay.Size = new System.Drawing.Size(607, 200);
            this.gbMain.Controls.Add(panelPay);

            this.gbMain.Controls.Add(panel1);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                Button btn = new Button();
                // Shows the key and the name, for example "F1:现金".
                btn.Text = dr["AB"] + ":" + dr[1];
                shortcut.Add(dr["AB"].ToString(), btn);
                btn.BackColor = Color.FromArgb(224, 255, 255);
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderColor = btn.BackColor;
                btn.Size = new Size(100, 40);
                btn.Font = new Font("宋体", 11, FontStyle.Bold);
                btn.Click += new EventHandler(btShort_Click);
                // Buttons are added in row order, so a button's index in panelPay equals its combo
                // row, which btShort_Click relies on.
                panelPay.Controls.Add(btn);
            }

            // When system flag 3981 is set, the panels move up 50 pixels, are recoloured, and
            // labels get larger black fonts.
            if (FM.GetSysFlg(3981))
            {
                // 特殊界面需求，调整主界面布局。
                panelPay.Top -= 50;
                panel1.Top -= 50;
                panel2.Top -= 50;
                panel1.BackColor = panel2.BackColor = Color.FromArgb(255, 255, 225);
                groupBox1.Text = "";

                txSum.Top -= 4;
                cbPayType.Top -= 6;
                txPay.Top -= 3;
                lbSum.Top -= 4;
                lbPayType.Top -= 6;
                lbPay.Top -= 3;

                lbSum.Font = lbPayType.Font = lbPayed.Font = lbPayLeft.Font = lbPayback.Font
                    = cbPayType.Font = txPay.Font = new Font("宋体", 14, FontStyle.Bold);
                lbSum.ForeColor = lbPayType.ForeColor = lbPayed.ForeColor = lbPayLeft.ForeColor
                    = lbPayback.ForeColor = Color.Black;
                txPayLeft.Font = txPayed.Font = new Font("宋体", 13, FontStyle.Bold);
            }

            // KeyPreview lets the form see keys before the focused control does, so the F-keys
            // work anywhere; this handler runs alongside POSPay_KeyDown, which InitializeComponent
            // wires.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(this.PosPay_KeyDown);
        }

        private void btShort_Click(object sender, EventArgs e)
        {
            // panelPay holds only the shortcut buttons, so the sender's index selects the matching
            // payment type.
            cbPayType.SelectedIndex = panelPay.Controls.IndexOf((Control)sender);
        }

        void PosPay_KeyDown(object sender, KeyEventArgs e)
        {
            // F1到F12
            if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
            {
                // A key name like "F1" matches an AB string; F-keys with no loaded type do
                // nothing.
                string key = e.KeyCode.ToString();
                if (shortcut.ContainsKey(key))
                    shortcut[key].PerformClick();
            }
        }

        private void POSPay_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            POSPay(sender, e);
        }

        /// <summary>
        /// Returns true once an Enter press is handled, and false for other keys or while the list
        /// has focus; on a rejected amount it returns what Err returns.
        /// </summary>
        private bool POSPay(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (lsPayed.Focused)
                return false;
            if (e.Modifiers == Keys.Alt)
            {
                switch (e.KeyCode)
                {
                    case Keys.C:
                        this.Close();
                        break;
                    case Keys.O:
                        btOK_Click(null, null);
                        break;
                    case Keys.R:
                        btPayReset_Click(null, null);
                        break;
                    // Wraps around: with two items, Up from index 0 goes to 1 and Down from 1 goes
                    // to 0.
                    case Keys.Up:
                    case Keys.Down:
                        // 不出现焦点切换现象，个人觉得切换焦点还是不好处理，直接提供完全控制
                        int idx = cbPayType.SelectedIndex;
                        if (e.KeyCode == Keys.Up)
                        {
                            if (idx == 0)
                                idx = cbPayType.Items.Count - 1;
                            else
                                idx--;
                        }
                        else
                        {
                            if (idx == cbPayType.Items.Count - 1)
                                idx = 0;
                            else
                                idx++;
                        }
                        cbPayType.SelectedIndex = idx;
                        // OnPaint is called directly to put focus back in txPay and select its
                        // text.
                        OnPaint(null);
                        break;
                }
            }

            // After the Alt handling, only Enter goes on.
            if (e.KeyCode != Keys.Return)
                return false;


            // Comparing with sender lets LoadPayed submit an amount by passing txPay even when it
            // does not have focus.
            if (txPay.Focused || txPay.Equals(sender)) // 输入金额
            {
                decimal value = txPay.Value;

                // 输入金额为0，处理OK按钮
                if (value == 0)
                {
                    this.btOK.Focus();
                    return false;
                }

                // 输入金额 <= 未付金额
                if (FAmount >= 0)
                {
                    if (!FM.GetSysFlg(3911))
                    {
                        if (Payed + value > FAmount)
                            return Err("付款金额不能超过未付金额！");
                    }
                    else
                    {
                        if (Payed + value - 100 >= FAmount)
                        {
                            return Err("找零金额不能超过 100 元！");
                        }
                    }
                }

                // The remark comes from the sender's Tag; when it is not empty, it replaces the
                // type name in the list row.
                string remark = Func.ConvertStr(((Control)sender).Tag);

                arPayed.Add(cbPayType.SelectedValue, value, remark);
                Payed += value;

                // btPayReset is passed as sender so that LoadPayed's auto-submit step does not
                // call POSPay again.
                LoadPayed(this.btPayReset, false);
                OnPaint(null);

                Func.POSShow(3, Payed);
            }
            else if (cbPayType.Focused)//换付款方式
            {
                OnPaint(null);
            }

            // Only a successful Enter clears the memo; rejected amounts return earlier and keep
            // their message.
            lbMemo.Text = "";
            return true;
        }

        public void LoadPayed()
        {
            LoadPayed(false);
        }

        public void LoadPayed(bool isRest)
        {
            LoadPayed(null, isRest);
        }

        /// <summary>
        /// Rebuilds every figure from FAmount, Payed and arPayed. For example, due 100 and paid 120
        /// gives a prefill of 0, 0 left and 20 change; due -30 and paid 0 gives a prefill of -30.
        /// </summary>
        public void LoadPayed(object sender, bool isRest)
        {
            if (cbPayType.Items.Count == 0)
                return;

            if (isRest)
            {
                cbPayType.SelectedIndex = 0;
                // 重置付款统计状态
                arPayed.Clear();
                Payed = 0;
            }

            txSum.Text = Func.ToRMB(FAmount);
            if (FAmount > 0)
                txPay.Value = FAmount > Payed ? FAmount - Payed : 0;
            else
                txPay.Value = FAmount - Payed;
            txPayed.Text = Func.ToRMB(Payed);
            txPayLeft.Text = Func.ToRMB(FAmount > Payed ? FAmount - Payed : 0);
            txPayback.Text = Func.ToRMB(Payed > FAmount ? Payed - FAmount : 0);

            lsPayed.clear();
            // Header row with the label padded to 19 characters before the amount caption.
            AddPayItem(Func.RPad(Func.StrConv("付款方式"), 19) + Func.StrConv("金额"), true);

            for (int i = 0; i < arPayed.Count; i++)
            {
                AddPayItem(arPayed.GetKey(i), arPayed[i]);
            }

            lbMemo.Text = "";
            if (isRest)
            {
                Func.POSShow(2, FAmount);
            }
            // When flag 3992 is set and the total is positive, the prefilled remaining amount is
            // submitted as if Enter were pressed. It is skipped when btPayReset is the sender, so
            // the first load pays everything with the first type but the reset button does not.
            if (FM.GetSysFlg(3992) && FAmount > 0 && sender != this.btPayReset)
            {
                POSPay(txPay, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Return));
            }
        }

        private void AddPayItem(object id, Triobject pay)
        {
            AddPayItem(id, pay, true);
        }

        /// <summary>
        /// Pads the type name so the amount ends at column 23; for an amount of "12.50", the name
        /// is padded to 18.
        /// </summary>
        private void AddPayItem(object id, Triobject pay, bool main)
        {
            // GetFirst looks up the type name by ID.
            String tp = arPayType.GetFirst(id).ToString();
            String p = ((decimal)pay.First).ToString("0.00");
            int k = 23 - p.Length;
            if (!"".Equals(pay.Second))
            {
                tp = Func.ConvertStr(pay.Second);
                if (main)// 扣除标记占位符两个长度
                    k--;
            }

            AddPayItem(Func.RPad(tp, k) + p, main);
        }

        private void AddPayItem(object item, bool main)
        {
            // Items and Fonts are kept parallel, one font per item, where null means the list's
            // own bold font.
            this.lsPayed.Items.Add(item);
            if (main)
                this.lsPayed.Fonts.Add(null);// 主要部分显示加粗
            else
                this.lsPayed.Fonts.Add(new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular,
                    System.Drawing.GraphicsUnit.Point, ((byte)(134))));
        }

        /// <summary>
        /// Every repaint puts focus back in the amount box and selects its text; other methods call
        /// it with null just for that effect.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            txPay.Focus();
            txPay.Select(0, txPay.Text.Length);
            base.OnPaint(e);
        }

        private int pay99;

        /// <summary>
        /// Looked up once per form for the current CID; a result of 0 is not cached, so the query
        /// runs again on the next read.
        /// </summary>
        public int Pay99
        {
            get
            {
                if (pay99 == 0)
                    pay99 = Func.ConvertInt(DB.ExecuteScalarStr(
                        "select id from defpaytype where paytype='99' and cid=:1", CID));
                return pay99;
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal; null becomes an
        /// empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        private void btOK_Click(object sender, System.EventArgs e)
        {
            // With flag 3911 off the paid sum must equal the total exactly; with it on, paying
            // more is accepted.
            if (Payed < FAmount)
            {
                Err("付款金额小于总金额，请继续付款！");
            }
            else if (!FM.GetSysFlg(3911) && FAmount != Payed)
            {
                Err("付款金额不等于总金额，请检查付款！");
            }
            else
            {
                List<string> sqls = new List<string>();
                // The old rows are deleted first so a repeat save replaces them; all statements
                // are joined and run in one call.
                sqls.Add("delete BusRetailDtPay where MasterId='" + SqlText(MasterId) + "';");

                for (int i = 0; i < arPayed.Count; i++)
                {
                    sqls.Add(string.Format("insert into BusRetailDtPay(MasterId, PayTypeName, Amount) values('{0}','{1}','{2}');",
                        SqlText(MasterId), SqlText(arPayType.GetFirst(arPayed.GetKey(i))), arPayed[i].First));
                }

                // The change row is stored as the negative FAmount - Payed: paying 120 on 100
                // stores -20.
                if (Payed > FAmount)
                {
                    sqls.Add(string.Format("insert into BusRetailDtPay(MasterId, PayTypeName, Amount) values('{0}','{1}','{2}');",
                        SqlText(MasterId), "找零", FAmount - Payed));
                }

                OffPosMain.Instance.SDF.ExecuteNonQuery(Func.Join(sqls, ""));

                arPayed.Clear();
                arPayRet.Clear();
                arPayGift.Clear();
                Func.POSShow(4, FAmount - Payed);
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        private void btCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        public Triobject SelPayType
        {
            get
            {
                // Relies on arPayType and the combo sharing row order; an out-of-range index
                // yields an empty Triobject.
                if (cbPayType.SelectedIndex > -1 && cbPayType.SelectedIndex < arPayType.Count)
                    return arPayType[cbPayType.SelectedIndex];
                else
                    return new Triobject();
            }
        }

        //重付事件
        private void btPayReset_Click(object sender, System.EventArgs e)
        {
            LoadPayed(sender, true);
            OnPaint(null);
            // The designer gives btPayReset DialogResult.Cancel, which would close the form;
            // setting None keeps it open after a reset.
            this.DialogResult = System.Windows.Forms.DialogResult.None;
        }

        /// <summary>
        /// 显示错误信息
        /// </summary>
        /// <param name="err">信息</param>
        private bool Err(string err)
        {
            // The message stays in lbMemo, focus returns to txPay, and ShowWarning's result
            // becomes POSPay's return value.
            lbMemo.Text = err;
            OnPaint(null);
            return ShowWarning(err);
        }

        public Triobjects ArPayed
        {
            get
            {
                return arPayed;
            }
        }
        public Triobjects ArPayRet
        {
            get
            {
                return arPayRet;
            }
        }
        public Triobjects ArPayGift
        {
            get
            {
                return arPayGift;
            }
            set
            {
                // Replaces the gift list that the form will clear after a save.
                arPayGift = value;
            }
        }
        public Triobjects ArPayType
        {
            get
            {
                return arPayType;
            }
        }

        public object SelectType
        {
            get
            {
                return cbPayType.SelectedValue;
            }
        }

        private void gbMain_SizeChanged(object sender, EventArgs e)
        {
            // Centres all three panels on the form width: 800 wide with 607-wide panels gives a
            // Left of 96.
            panelPay.Left = panel1.Left = panel2.Left = (this.Width - panel1.Width) / 2;
        }
    }
}
