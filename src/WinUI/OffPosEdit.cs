/*
 * Dialog for editing point-of-sale detail rows, with its mode set by the Keys value passed to the
 * constructor: F7 edits one row's quantity, F8 one row's transaction amount, and F9 a discount
 * spread over every eligible row. OnLoad sets captions, hides the fields the mode does not use,
 * and starts a 10 ms one-shot timer. The tick wires focus handlers, fills the boxes through
 * LoadData and moves focus. On OK, btOkExec turns the box that last had focus into SQL updates,
 * runs them through OffPosMain.Instance.SDF and then calls DtSave.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using Normetro.Frame.Common;
namespace Normetro.Frame.WinUI
{
    public class OffPosEdit : FormBase
    {
        private Label lbHead;
        private Panel panel1;
        private Button btCancel;
        private Button btOK;
        private Panel plMain;
        private GroupBox gbMain;
        private TextBox txDiscount;
        private Label lbDiscount;
        private TextBox txQty;
        private Label lbQty;
        private TextBox txMinus;
        private Label lbMinus;
        private TextBox txFAmount;
        private Label lbFAmount;
        /// <summary>
        /// Editing mode from the constructor; the parameterless constructor leaves it at Keys.None,
        /// which matches no case in OnLoad, LoadData or btOkExec.
        /// </summary>
        private Keys type;
        private Timer timer;
        /// <summary>
        /// _rows holds all rows of the bill; _row is the selected row used by F7 and F8.
        /// </summary>
        private DataRow[] _rows;
        private DataRow _row;

        public OffPosEdit()
        {
            InitializeComponent();

        }
        public OffPosEdit(Keys type)
            : this()
        {
            this.type = type;
        }
        /// <summary>
        /// Order is fixed: index 0 discount, 1 amount, 2 reduction; cur and btOkExec read the boxes
        /// by these indexes.
        /// </summary>
        private TextBox[] boxs;
        /// <summary>
        /// Index in boxs of the box that last got focus; it picks which field drives the F8/F9
        /// calculation.
        /// </summary>
        private int cur;
        /// <summary>
        /// Sums of DAmount and FAmount over rows accepted by CanAllDis, filled by LoadData for F8
        /// and F9.
        /// </summary>
        private decimal DAmount;
        private decimal FAmount;
        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.lbHead = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.plMain = new System.Windows.Forms.Panel();
            this.txQty = new System.Windows.Forms.TextBox();
            this.lbQty = new System.Windows.Forms.Label();
            this.txMinus = new System.Windows.Forms.TextBox();
            this.lbMinus = new System.Windows.Forms.Label();
            this.txFAmount = new System.Windows.Forms.TextBox();
            this.lbFAmount = new System.Windows.Forms.Label();
            this.txDiscount = new System.Windows.Forms.TextBox();
            this.lbDiscount = new System.Windows.Forms.Label();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panel1.SuspendLayout();
            this.plMain.SuspendLayout();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbHead
            // 
            this.lbHead.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(60)))), ((int)(((byte)(140)))));
            this.lbHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHead.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbHead.ForeColor = System.Drawing.Color.White;
            this.lbHead.Location = new System.Drawing.Point(8, 17);
            this.lbHead.Name = "lbHead";
            this.lbHead.Padding = new System.Windows.Forms.Padding(16, 0, 0, 0);
            this.lbHead.Size = new System.Drawing.Size(314, 46);
            this.lbHead.TabIndex = 0;
            this.lbHead.Text = "label1";
            this.lbHead.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(60)))), ((int)(((byte)(140)))));
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(8, 378);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(314, 54);
            this.panel1.TabIndex = 1;
            // 
            // btCancel
            // 
            this.btCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btCancel.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btCancel.Location = new System.Drawing.Point(169, 8);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(91, 35);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "button1";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(51, 8);
            this.btOK.Margin = new System.Windows.Forms.Padding(0);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(91, 35);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "button1";
            this.btOK.UseVisualStyleBackColor = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // plMain
            // 
            this.plMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.plMain.Controls.Add(this.txQty);
            this.plMain.Controls.Add(this.lbQty);
            this.plMain.Controls.Add(this.txMinus);
            this.plMain.Controls.Add(this.lbMinus);
            this.plMain.Controls.Add(this.txFAmount);
            this.plMain.Controls.Add(this.lbFAmount);
            this.plMain.Controls.Add(this.txDiscount);
            this.plMain.Controls.Add(this.lbDiscount);
            this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plMain.Location = new System.Drawing.Point(8, 63);
            this.plMain.Name = "plMain";
            this.plMain.Padding = new System.Windows.Forms.Padding(40, 30, 40, 0);
            this.plMain.Size = new System.Drawing.Size(314, 315);
            this.plMain.TabIndex = 2;
            // 
            // txQty
            // 
            this.txQty.BackColor = System.Drawing.SystemColors.Window;
            this.txQty.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txQty.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txQty.Location = new System.Drawing.Point(103, 124);
            this.txQty.Name = "txQty";
            this.txQty.Size = new System.Drawing.Size(168, 25);
            this.txQty.TabIndex = 6;
            this.txQty.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lbQty
            // 
            this.lbQty.Font = new System.Drawing.Font("宋体", 11F);
            this.lbQty.Location = new System.Drawing.Point(31, 119);
            this.lbQty.Name = "lbQty";
            this.lbQty.Size = new System.Drawing.Size(72, 30);
            this.lbQty.TabIndex = 2;
            this.lbQty.Text = Func.StrConv("数量");
            this.lbQty.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txMinus
            // 
            this.txMinus.BackColor = System.Drawing.SystemColors.Window;
            this.txMinus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txMinus.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txMinus.Location = new System.Drawing.Point(103, 157);
            this.txMinus.Name = "txMinus";
            this.txMinus.Size = new System.Drawing.Size(168, 25);
            this.txMinus.TabIndex = 5;
            this.txMinus.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbMinus
            // 
            this.lbMinus.Font = new System.Drawing.Font("宋体", 11F);
            this.lbMinus.Location = new System.Drawing.Point(21, 152);
            this.lbMinus.Name = "lbMinus";
            this.lbMinus.Size = new System.Drawing.Size(82, 30);
            this.lbMinus.TabIndex = 2;
            this.lbMinus.Text = Func.StrConv("优惠金额");
            this.lbMinus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txFAmount
            // 
            this.txFAmount.BackColor = System.Drawing.SystemColors.Window;
            this.txFAmount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txFAmount.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txFAmount.Location = new System.Drawing.Point(103, 97);
            this.txFAmount.Name = "txFAmount";
            this.txFAmount.Size = new System.Drawing.Size(168, 25);
            this.txFAmount.TabIndex = 4;
            this.txFAmount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbFAmount
            // 
            this.lbFAmount.Font = new System.Drawing.Font("宋体", 11F);
            this.lbFAmount.Location = new System.Drawing.Point(21, 92);
            this.lbFAmount.Name = "lbFAmount";
            this.lbFAmount.Size = new System.Drawing.Size(82, 30);
            this.lbFAmount.TabIndex = 2;
            this.lbFAmount.Text = Func.StrConv("成交金额");
            this.lbFAmount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txDiscount
            // 
            this.txDiscount.BackColor = System.Drawing.SystemColors.Window;
            this.txDiscount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txDiscount.Font = new System.Drawing.Font("宋体", 11.25F);
            this.txDiscount.Location = new System.Drawing.Point(103, 39);
            this.txDiscount.Name = "txDiscount";
            this.txDiscount.Size = new System.Drawing.Size(168, 25);
            this.txDiscount.TabIndex = 3;
            this.txDiscount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lbDiscount
            // 
            this.lbDiscount.Font = new System.Drawing.Font("宋体", 11F);
            this.lbDiscount.Location = new System.Drawing.Point(21, 34);
            this.lbDiscount.Name = "lbDiscount";
            this.lbDiscount.Size = new System.Drawing.Size(82, 30);
            this.lbDiscount.TabIndex = 2;
            this.lbDiscount.Text = Func.StrConv("折扣(%)");
            this.lbDiscount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plMain);
            this.gbMain.Controls.Add(this.lbHead);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Location = new System.Drawing.Point(171, 22);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(330, 440);
            this.gbMain.TabIndex = 3;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Func.StrConv("修改明细");
            // 
            // OffPosEdit
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(690, 490);
            this.Controls.Add(this.gbMain);
            this.Name = "OffPosEdit";
            this.Text = "FormBase";
            this.SizeChanged += new System.EventHandler(this.PosEdit_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.plMain.PerformLayout();
            this.gbMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        #endregion


        public override void OnLoad()
        {
            btOK.Text = Func.StrConv("确定");
            btCancel.Text = Func.StrConv("取消");
            lbHead.Text = Func.StrConv("修改");
            switch (type)
            {
                case Keys.F7:

                    txMinus.Visible = txFAmount.Visible = txDiscount.Visible = lbMinus.Visible = lbFAmount.Visible = lbDiscount.Visible = false;
                    break;
                case Keys.F8:
                case Keys.F9:
                    txQty.Visible = lbQty.Visible = false;
                    break;
            }

            // Work that needs the loaded data is deferred to the first timer tick.
            timer = new Timer(gs);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = 10;
            timer.Enabled = true;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled at once so the setup runs a single time.
            timer.Enabled = false;
            if (boxs == null) boxs = new TextBox[] { txDiscount, txFAmount, txMinus };
            foreach (var box in boxs) box.GotFocus += new EventHandler(box_GotFocus);

            // Reloads the rows that LoadData stored before boxs existed, keeping the previously
            // set _row.
            LoadData(_rows, null);
            this.OnActive();
            // Marks the amount box active, so cur becomes 1 unless the user focuses another box.
            if (type != Keys.F7) box_GotFocus(txFAmount, null);
        }

        /// <summary>
        /// Resets every box's colour, then whitens and selects the text of the sender and records
        /// its index in cur.
        /// </summary>
        private void box_GotFocus(object sender, EventArgs e)
        {
            int i = 0; ;
            foreach (var box in boxs)
            {
                box.BackColor = Const.CONTROL;
                if (box == sender)
                {
                    cur = i;
                    box.BackColor = Color.White;
                    box.Select(0, box.Text.Length);
                }
                i++;
            }
        }
        public void OnActive()
        {
            if (type == Keys.F7)
            {
                txQty.Focus(); txQty.SelectAll();
            }
            else txFAmount.Focus();
        }
        /// <summary>
        /// A null r keeps the previous _row; while boxs is still null the rows are only stored, and
        /// the timer loads them later.
        /// </summary>
        public void LoadData(DataRow[] rs, DataRow r)
        {
            _rows = rs; if (r != null) _row = r;
            if (boxs == null) return;
            switch (type)
            {
                case Keys.F7:
                    // Status 16 always shows 1; status 8 shows the stored Qty negated, so a stored
                    // -2 reads as 2.
                    if (_row["Status"].ConvertInt().Equals(16)) txQty.Text = "1";
                    else if (_row["Status"].ConvertInt().Equals(8)) txQty.Text = (-_row["Qty"].ConvertMoney()).ToString("0");
                    else txQty.Text = _row["Qty"].ConvertMoney().ToString("0");
                    break;
                case Keys.F8:
                case Keys.F9:
                    DAmount = FAmount = 0;
                    foreach (DataRow a in _rows)
                    {
                        if (CanAllDis(type, a))
                        {
                            DAmount += a["DAmount"].ConvertMoney();
                            FAmount += a["FAmount"].ConvertMoney();
                        }
                    }

                    // Example: DAmount 200 and FAmount 150 show 75.00, 150.00 and 50.00; with
                    // DAmount 0 the discount shows 100.
                    boxs[0].Text = (DAmount == 0 ? 100 : FAmount / DAmount * 100).ToString("0.00");
                    boxs[1].Text = FAmount.ToString("0.00");
                    boxs[2].Text = (DAmount - FAmount).ToString("0.00");
                    break;
            }
        }
        private void btOK_Click(object sender, EventArgs e)
        {
            if (btOkExec())
            {
                // Closes only when btOkExec returns true.
                DialogResult = DialogResult.OK; Close();
            }
        }
        private bool btOkExec()
        {
            if (boxs == null) return false;//此时Timer还未启用
            string sql = "";
            decimal dis = boxs[0].Text.ConvertMoney();
            decimal famount = boxs[1].Text.ConvertMoney();
            decimal mius = boxs[2].Text.ConvertMoney();

            switch (type)
            {
                case Keys.F7:
                    decimal qty = txQty.Text.ConvertMoney();
                    // Quantity is entered as a positive number; the sign or value stored comes
                    // from the retail type below.
                    if (qty <= 0) return ShowWarning("数量不能小于等于零！");
                    switch (Func.GetRetailType(_row["Status"]))
                    {
                        case RetailType.RetailRet:
                            // Returns are stored as negative quantities.
                            qty = -qty;
                            break;
                        case RetailType.RetailOrd:
                            if (qty != 1) return ShowWarning("客订数量必须是 1 ！");
                            // An order must be entered as 1 and is stored as 0.
                            qty = 0;
                            break;
                    }
                    sql = string.Format("update busRetailDt set Qty={0} where id={1};", qty, _row["ID"]);
                    break;
                case Keys.F8:
                    decimal famount1 = famount;
                    // Derives the amount from the active box: discount 80 on DAmount 200 gives
                    // 160; reduction 30 gives 170.
                    if (cur == 0) famount1 = DAmount * dis / 100;
                    else if (cur == 2) famount1 = DAmount - mius;
                    if (!ChkPosDis(DAmount == 0 ? 0 : famount1 / DAmount * 100)) return false;
                    // Stores a unit price of amount divided by qty, treating qty 0 as 1.
                    sql += string.Format("update busRetailDt set FPrice={0}*1.0/case qty when 0 then 1 else qty end where ID={1};", famount1, _row["ID"]);
                    break;
                case Keys.F9:
                    decimal dis1 = 100;
                    decimal amount1 = DAmount;
                    switch (cur)
                    {
                        case 0:
                            dis1 = dis;
                            amount1 = DAmount * dis / 100;
                            break;
                        case 1:
                            dis1 = DAmount == 0 ? 0 : famount / DAmount * 100;
                            amount1 = famount;
                            break;
                        case 2:
                            dis1 = DAmount == 0 ? 0 : (DAmount - mius) / DAmount * 100;
                            amount1 = DAmount - mius;
                            break;
                    }
                    // Each eligible row gets FPrice = DPrice × dis1 / 100, rounded to 4 places;
                    // status 16 rows count as quantity 1 in the total.
                    if (!ChkPosDis(dis1)) return false;
                    decimal amount2 = 0;
                    foreach (DataRow r in _rows)
                    {
                        if (CanAllDis(type, r))
                        {
                            decimal famount2 = Func.Round(dis1 * r["DPrice"].ConvertMoney() / 100, 4);
                            amount2 += famount2 * (r["Status"].ConvertInt().Equals(16) ? 1 : r["Qty"].ConvertInt());
                            sql += string.Format("update BusRetailDt set FPrice={0} where ID='{1}';", famount2, r["ID"]);
                        }
                    }
                    // Rounding gap goes to the first row with Qty 1. Example: amount 10 on one row
                    // with DPrice 10 and Qty 3 gives dis1 33.333…, FPrice 3.3333, total 9.9999, so
                    // 0.0001 is added. With no such row, the gap stays.
                    if (amount1 != amount2)
                    {
                        foreach (DataRow r in _rows)
                        {
                            if (r["Qty"].ConvertInt().Equals(1))
                            {
                                sql += string.Format("update BusRetailDt set FPrice=FPrice+({0}) where ID='{1}';", Func.Round(amount1 - amount2, 4), r["ID"]);
                                break;
                            }
                        }
                    }
                    break;
            }
            if (sql.Length > 0)
            {
                OffPosMain.Instance.SDF.ExecuteNonQuery (sql);
                // F9 passes 0 to DtSave; other modes pass the edited row's ID.
                if (type == Keys.F9) OffPosMain.Instance.DtSave ("",0);
                else OffPosMain.Instance.DtSave ("",_row["ID"]);
            }

            return true;
        }

        private bool ChkPosDis(decimal dis)
        {
            // Prices above the standard are refused only when system flag 3988 is set.
            if (FM.GetSysFlg(3988) && dis > 100)
                return ShowWarning("成交价不能高于标准价");
            return true;
        }

        /// <summary>
        /// F8 accepts only the selected row itself; F9 accepts rows with status 1 or 16; any other
        /// mode accepts none.
        /// </summary>
        private bool CanAllDis(Keys type, DataRow row)
        {
            int status = row["Status"].ConvertInt();
            return (type.Equals(Keys.F8) && row.Equals(_row)
                || type.Equals(Keys.F9) && (status.Equals(1) || status.Equals(16)));
        }
        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel; Close();
        }
        private void PosEdit_SizeChanged(object sender, EventArgs e)
        {
            // Centres the group box horizontally and lifts it above the vertical centre by a tenth
            // of the form height.
            gbMain.Left = (Width - gbMain.Width) / 2;
            gbMain.Top = (Height - gbMain.Height) / 2 - Height / 10;
        }
    }
}
