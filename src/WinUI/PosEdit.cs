/*
 * Shows a POS dialog that edits sale lines held in TmpRetailDt, in a mode picked by the function
 * key passed to the constructor: F6 edits a line's price, F7 its quantity, F8 the amount or
 * discount of the current and checked lines, and F9 spreads a total discount over the eligible
 * lines. OnLoad builds PanelEx editors and adds only those the mode needs. A 10 ms one-shot timer
 * then gathers their text boxes and calls LoadData, which fills the boxes and the totals. btOkExec
 * checks the input against those totals and the minimum discount, then runs all updates in one
 * PL/SQL block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using Normetro.Frame.Common;
using System.Data;

namespace Normetro.Frame.WinUI
{
    public class PosEdit : FormBase
    {
        private System.Windows.Forms.Label lbHead;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Button btOK;
        private System.Windows.Forms.Panel plMain;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelD;
        private PanelEx edit2;
        private PanelEx edit1;
        private PanelEx edit0;
        private PanelEx editD;
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.Button btDis;
        /// <summary>
        /// Function key that picks the editing mode. Only F6 to F9 have branches; any other key
        /// leaves the boxes unfilled and nothing is written.
        /// </summary>
        private System.Windows.Forms.Keys type;
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// boxs is ordered edit0, edit1, edit2, editD, so index 0 holds quantity or discount, 1 the
        /// deal amount, 2 the saving and 3 the price. cur is the index of the last focused box, and
        /// F8/F9 use it to decide which input drives the result. _posdis is the lowest allowed
        /// discount percent.
        /// </summary>
        private DataRow[] _rows; private DataRow _row; private PanelEx[] edits; private TextBox[] boxs; private int cur; private decimal _posdis; private CheckBox ckDis;
        /// <summary>
        /// Totals over the eligible rows, set by LoadData and read by btOkExec and ChkPosDis, so
        /// LoadData must run after the boxes exist and before OK.
        /// </summary>
        private Builder B; private FX FX; private decimal RAmount, FAmount, QTY;
        public PosEdit() { InitializeComponent(); }
        public PosEdit(System.Windows.Forms.Keys type) : this() { this.type = type; }
        private void InitializeComponent()
        {
            this.lbHead = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.plMain = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.labelD = new System.Windows.Forms.Label();
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.btDis = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.gbMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbHead
            // 
            this.lbHead.BackColor = Normetro.Frame.Common.Const.SKIN;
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
            this.panel1.BackColor = Normetro.Frame.Common.Const.SKIN;
            this.panel1.Controls.Add(this.btDis);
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
            this.btCancel.Location = new System.Drawing.Point(145, 8);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(91, 35);
            this.btCancel.TabIndex = 0;
            this.btCancel.Text = "button1";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOK
            // 
            this.btOK.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOK.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btOK.Location = new System.Drawing.Point(39, 8);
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
            this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plMain.Location = new System.Drawing.Point(8, 63);
            this.plMain.Name = "plMain";
            this.plMain.Padding = new System.Windows.Forms.Padding(40, 30, 40, 0);
            this.plMain.Size = new System.Drawing.Size(314, 315);
            this.plMain.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.Dock = System.Windows.Forms.DockStyle.Top;
            this.label3.Location = new System.Drawing.Point(40, 160);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(184, 26);
            this.label3.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Location = new System.Drawing.Point(40, 108);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(184, 26);
            this.label2.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(40, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(184, 26);
            this.label1.TabIndex = 5;
            // 
            // labelD
            // 
            this.labelD.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelD.Location = new System.Drawing.Point(40, 56);
            this.labelD.Name = "labelD";
            this.labelD.Size = new System.Drawing.Size(184, 26);
            this.labelD.TabIndex = 5;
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
            this.gbMain.Text = "修改明细";
            // 
            // btDis
            // 
            this.btDis.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.btDis.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btDis.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btDis.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btDis.Location = new System.Drawing.Point(251, 8);
            this.btDis.Margin = new System.Windows.Forms.Padding(0);
            this.btDis.Name = "btDis";
            this.btDis.Size = new System.Drawing.Size(55, 35);
            this.btDis.TabIndex = 1;
            this.btDis.Text = "折扣";
            this.btDis.UseVisualStyleBackColor = false;
            this.btDis.Visible = false;
            this.btDis.Click += new System.EventHandler(this.btDis_Click);
            // 
            // PosEdit
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(690, 490);
            this.Controls.Add(this.gbMain);
            this.Name = "PosEdit";
            this.Text = "FormBase";
            this.SizeChanged += new System.EventHandler(this.PosEdit_SizeChanged);
            this.panel1.ResumeLayout(false);
            this.gbMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public override void OnLoad()
        {
            btOK.Text = "确定";
            btCancel.Text = "取消";
            lbHead.Text = "修改";

            // The header depends on whether system setting 3912 is above 1, the same test that
            // picks the FPrice or RPrice column below.
            if (type == Keys.F6) lbHead.Text = FM.GetSysInt(3912) > 1 ? "修改成交价" : "修改零售价";
            else if (type == Keys.F7) lbHead.Text = "修改数量";

            PosMain M = PosMain.Instance; FX = M.FX;
            B = new Builder(this, TSQL.TMPRETAILDT);
            // All four editors are built for every mode because the timer casts each one's control
            // to a TextBox. The switch below replaces some of them and adds to plMain only those
            // the mode shows.
            edit0 = new PanelEx(B,B.T["Qty"]); edit0.GetEdit(""); edit0.Dock = DockStyle.Top;
            editD = new PanelEx(B,B.T["RPrice"]); editD.GetEdit(""); editD.Dock = DockStyle.Top;
            edit1 = new PanelEx(B,B.T["FAmount"]); edit1.GetEdit(""); edit1.Dock = DockStyle.Top;
            edit2 = new PanelEx(B,B.T["YAmount"]); edit2.GetEdit(""); edit2.Dock = DockStyle.Top;

            switch (type)
            {
                case Keys.F6: string t = FM.GetSysInt(3912) > 1 ? "FPrice" : "RPrice";
                    editD = new PanelEx(B, B.T[t]); editD.GetEdit(""); editD.Dock = DockStyle.Top;
                    plMain.Padding = new System.Windows.Forms.Padding(40, 80, 40, 0);
                    plMain.Controls.Add(editD); break;
                case Keys.F7: 
                    edit0 = new PanelEx(B,B.T["Qty"]); edit0.GetEdit(""); edit0.Dock = DockStyle.Top;
                    plMain.Padding = new System.Windows.Forms.Padding(40, 80, 40, 0);
                    plMain.Controls.Add(edit0); break;
                case Keys.F8: case Keys.F9:
                    edit0 = new PanelEx(B, B.T["Discount"]); edit0.GetEdit(""); edit0.Dock = DockStyle.Top;
                    if (type == Keys.F9)
                    {
                        ckDis = new CheckBox(); ckDis.Dock = DockStyle.Top;
                        ckDis.Checked = Normetro.Frame.Common.Const.POSCKDIS; ckDis.Text = "优惠后所有商品折扣一样";
                        ckDis.CheckedChanged += new EventHandler(ckDis_CheckedChanged);
                        plMain.Controls.Add(ckDis);
                    }
                    // With top docking, the last control added sits highest, so edit0 appears at
                    // the top and label3 at the bottom. For F9 the check box added earlier ends up
                    // below them all.
                    plMain.Controls.AddRange(new Control[] { label3, edit2, label2, edit1, label1, edit0 }); break;
            }

            // The boxes and data load are deferred to the timer tick, after the form's load
            // handling has finished.
            timer = new Timer(components);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = 10; timer.Enabled = true;
        }

        void ckDis_CheckedChanged(object sender, EventArgs e)
        {
            // Kept in a static so the next dialog opens with the same choice.
            Normetro.Frame.Common.Const.POSCKDIS = ckDis.Checked;
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so the setup runs once.
            timer.Enabled = false;

            if (edits == null)
            {
                edits = new PanelEx[] { edit0, edit1, edit2, editD };
                boxs = new TextBox[] { (TextBox)edit0.Control, (TextBox)edit1.Control, (TextBox)edit2.Control, (TextBox)editD.Control };
            }

            editD.TabIndex = 10; edit0.TabIndex = 11;
            edit1.TabIndex = 12; edit2.TabIndex = 13;

            foreach (TextBox r in boxs)
            {
                r.TextAlign = HorizontalAlignment.Right; r.GotFocus += new EventHandler(box_GotFocus);
                // In F7 the loop breaks after the quantity box, so only that box is centred and
                // gets the focus handler.
                if (type == Keys.F7) { r.TextAlign = HorizontalAlignment.Center; break; }
            }

            // Goes through the two-argument overload, so _posdis is reset from the logged-in
            // user's value.
            LoadData(_rows, _row); OnActive();
        }

        void box_GotFocus(object sender, EventArgs e)
        { int i = 0; foreach (TextBox r in boxs)
            {
                 r.BackColor = Normetro.Frame.Common.Const.CONTROL;
                 // Grays every box, highlights the focused one, selects its text and records its
                 // position in boxs as cur.
                 if (r == sender) { cur = i; r.BackColor = System.Drawing.Color.White; r.Select(0, r.Text.Length); }
                 i++;
            } }
        /// <summary>
        /// Does nothing until the timer has built the editors. F7 focuses quantity, F6 the price
        /// box (the only mode that adds editD), and F8/F9 the amount box.
        /// </summary>
        public void OnActive()
        { if (edits == null)return; if (type == Keys.F7) edit0.Control.Focus(); else
            { if (plMain.Controls.Contains(editD)) editD.Control.Focus(); else edit1.Control.Focus(); } }

        public void LoadData(DataRow[] rs, DataRow r) { LoadData(rs, r, FormBase.User.PosDis); }
        public void LoadData(DataRow[] rs, DataRow r, decimal posdis)
        {
            if (type == Keys.F8 || type == Keys.F9) btDis.Visible = true;

            _posdis = posdis;
            // If the database has a POSCUSTOMDIS procedure, its result for the current item
            // replaces the minimum discount.
            if (Func.HasProc("POSCUSTOMDIS")) _posdis = Func.ConvertMoney(DB.ExecuteScalar("POSCUSTOMDIS", PosMain.Instance.ItemId, _posdis));
            // A null row keeps the previous current line. Before the timer has run this only
            // stores the rows.
            _rows = rs; if (r != null) _row = r; if (boxs == null) return;
            switch (type)
            {
                // With setting 3912 above 1 the price shown is fprice read fresh from the
                // database; otherwise it is the row's RPrice.
                case Keys.F6: boxs[3].Text = Func.ConvertMoney(FM.GetSysInt(3912) > 1 ? DB.ExecuteScalarStr("select fprice from TmpRetailDt where ID=:1", _row["ID"]) : _row[FX.RPrice]).ToString("0.00"); break;
                // Rows whose status matches "8,64" show the negated quantity, so a stored -3
                // appears as 3.
                case Keys.F7: if (Func.GetStatus("8,64", _row[FX.Status])) boxs[0].Text = (-Func.ConvertMoney(_row[FX.Qty])).ToString("0"); else boxs[0].Text = Func.ConvertMoney(_row[FX.Qty]).ToString("0"); break;
                case Keys.F8: case Keys.F9:
                    if (type == Keys.F8) { lbHead.Text = "修改金额";
                    try
                    {
                        // When flag 3918 is on, the minimum discount is capped at the line's
                        // SYSPrice/RPrice percent (100 when RPrice is 0). A failure here only
                        // shows a warning, and loading goes on.
                        if (r != null && FM.GetSysFlg(3918))
                        {
                            decimal ulsdis = Func.ConvertMoney(DB.ExecuteScalarStr("select decode(RPrice,0,100,SYSPrice/RPrice*100) from tmpretaildt where id=:1", r[0]));
                            if (_posdis > ulsdis) _posdis = ulsdis;
                        }
                    }
                    catch (Exception ex) { ShowWarning(ex); } } else 
                        lbHead.Text = "修改总额折扣";

                    QTY = RAmount = FAmount = new decimal(0);
                    foreach (DataRow c in _rows)
                        if (CanAllDis(type, c))
                        {
                            RAmount += Func.ConvertMoney(c[FX.RAmount]);
                            FAmount += Func.ConvertMoney(c[FX.FAmount]);
                            // A row with LargessLog status counts as one unit whatever its Qty.
                            QTY += Func.ConvertInt(c[FX.Status]).Equals((int)StatusType.LargessLog) ? 1 : Func.ConvertInt(c[FX.Qty]);
                        }
                    // Worked example: RAmount 200 and FAmount 150 give discount 75.00, amount
                    // 150.00 and saving 50.00. With _posdis 60 the labels show a minimum amount of
                    // 120 and a maximum saving of 80. A zero RAmount shows 100.
                    boxs[0].Text = (RAmount == new decimal(0) ? new decimal(100) : (FAmount / RAmount * new decimal(100))).ToString("0.00");
                    boxs[1].Text = FAmount.ToString("0.00");
                    boxs[2].Text = (RAmount - FAmount).ToString("0.00");
                    label1.Text = string.Format("最低折扣：{0:0.##}%", _posdis);
                    label2.Text = string.Format("最低成交金额：{0:C}", (RAmount * _posdis / 100));
                    label3.Text = string.Format("最高优惠金额：{0:C}", (RAmount - (RAmount * _posdis / 100))); break;
            }
        }
        private void btOK_Click(object sender, EventArgs e)
        {
            // The dialog closes with OK only when btOkExec returns true; exceptions become
            // warnings and leave it open.
            try { if (btOkExec()) { DialogResult = DialogResult.OK; Close(); } }
            catch (Exception ex) { ShowWarning(ex); }
        }
        private bool btOkExec()
        {
            // Returns false if OK is pressed before the timer has built the boxes.
            if (boxs == null) return false;

            String cmds = "";
            decimal value0 = Func.ConvertMoney(boxs[0].Text), value1 = Func.ConvertMoney(boxs[1].Text),
                    value2 = Func.ConvertMoney(boxs[2].Text), value3 = Func.ConvertMoney(boxs[3].Text),
                value5;

            #region 明细修改
            switch (type)
            {
                #region F6 修改零售价
                case Keys.F6: if (value3 < 0) return ShowWarning("价格不能小于零！");
                    // With setting 3912 above 1 only fprice changes; otherwise dprice, rprice and
                    // fprice all take the new price.
                    if (FM.GetSysInt(3912) > 1) 
                        cmds = string.Format("update TmpRetailDt set fprice={0} where ID={1};", value3, _row["ID"]);
                    else 
                        cmds = string.Format("update TmpRetailDt set dprice={0}, rprice={0}, fprice={0} where ID={1};", value3, _row["ID"]);
                    break;
                #endregion
                #region F7 修改数量
                case Keys.F7: if (value0 <= 0) return ShowWarning("数量不能小于等于零！");
                    RetailType s = Func.GetRetailType(_row[FX.Status]); value5 = value0;
                    switch (s)
                    {
                        // Return lines are stored with negative Qty. Example: with Qty -3,
                        // entering 2 stores -2, and entering 4 is rejected. Lines with a non-zero
                        // DisId cannot change.
                        case RetailType.RetailRet:
                            if (Func.ConvertInt(_row[FX.DisId]) != 0) return ShowWarning("退货条码属于促销策略，不能修改退货数量！");
                            if (value5 > -(Func.ConvertMoney(_row[FX.Qty]))) return ShowWarning("退货数量不能超过当前数量！");
                            value5 = -value5; break;
                        // Order lines must have quantity 1; a rejected order stores -1.
                        case RetailType.RetailOrd:
                        case RetailType.RetailOrdAcp:
                        case RetailType.RetailOrdRej:
                            if(value5 != 1) return ShowWarning(FM.Statuses[64].GetText((int)s, false) + "数量必须是 1 ！");
                            if (s == RetailType.RetailOrdRej) value5 = -value5;
                            break;
                    }
                    cmds = string.Format("update TmpRetailDt set Qty={0} where ID={1};", value5, _row["ID"]);
                    break;
                #endregion
                #region F8 修改折扣
                case Keys.F8: value5 = value1;
                    // The target amount comes from the box last focused. Example: RAmount 200 and
                    // discount 80 give 160 (cur 0), and a saving of 40 also gives 160 (cur 2).
                    // value0 is then recomputed from that amount as 80.
                    if (cur == 0 || cur == 3) value5 = RAmount * value0 / 100;
                    else if (cur == 2) value5 = RAmount - value2;

                    value0 = RAmount == new decimal(0) ? new decimal(0) : (value5 / RAmount * new decimal(100));

                    if (!ChkPosDis(value0)) return false;

                    DataRow[] rows = PosMain.Instance.B2.SelectCheck();
                    // With several checked grid rows, each eligible row's FPrice becomes its
                    // RPrice times the percent, rounded to 4 places. Otherwise the current line's
                    // unit price is the amount divided by its quantity, with a quantity of 0
                    // treated as 1.
                    if (rows.Length > 1)
                    {
                        foreach (DataRow r in rows)
                            if (CanAllDis(type, r))
                            {
                                decimal price = Func.Round(value0 * Func.ConvertMoney(r[FX.RPrice]) / 100, 4);
                                cmds += string.Format("update TmpRetailDt set FPrice={0} where ID='{1}';", price, r["ID"]);
                            }
                    }
                    else cmds += string.Format("update TmpRetailDt set FPrice={0}*1.0/case qty when 0 then 1 else qty end where ID={1};", value5, _row["ID"]);
                    break; 
                #endregion
                #region F9 折扣平摊
                case Keys.F9: decimal dis = 100, famount = RAmount; value5 = new decimal(0);
                    switch (cur)
                    {
                        // Discount input scales every price. Amount or saving input also gives a
                        // per-unit change value5 = (target − FAmount) / QTY, used when the check
                        // box is off.
                        case 0: dis = value0; famount = RAmount * value0 / 100; break;
                        case 1: dis = RAmount == new decimal(0) ? new decimal(0) : (value1 / RAmount * new decimal(100)); famount = value1;
                            value5 = Func.Round((famount - FAmount) / QTY, 4); break;
                        case 2: dis = RAmount == new decimal(0) ? new decimal(0) : (RAmount - value2) / RAmount * new decimal(100); famount = RAmount - value2;
                            value5 = Func.Round((famount - FAmount) / QTY, 4); break;
                    }

                    if (!ChkPosDis(dis)) return false; 
                    decimal amounttmp = new decimal(0);

                    foreach (DataRow r in _rows)
                        if (CanAllDis(type, r))
                        {
                            // Scaled prices are queued into cmds. The per-unit change path instead
                            // writes to the database at once, outside the final block, and reads
                            // back each row's famount.
                            if (cur == 0 || ckDis.Checked)
                            {
                                decimal price = Func.Round(dis * Func.ConvertMoney(r[FX.RPrice]) / 100, 4); 
                                amounttmp += price * (Func.ConvertInt(r[FX.Status]).Equals((int)StatusType.LargessLog)?1:Func.ConvertInt(r[FX.Qty]));
                                cmds += string.Format("update TmpRetailDt set FPrice={0} where ID='{1}';", price, r["ID"]);
                            }
                            else
                            {
                                DB.ExecuteNonQueryStr("update TmpRetailDt set FPrice=FPrice+:1 where ID=:2", value5, r["ID"]);
                                amounttmp += Func.ConvertMoney(DB.ExecuteScalarStr("select famount from TmpRetailDt where ID=:1",r["ID"]));
                            }
                        }
                    // Rounding remainder goes to the first eligible row with Qty 1; if there is
                    // none it stays. Example: three qty-1 rows at 100, target 250, box checked:
                    // each price is 83.3333, the total is 249.9999, and 0.0001 is added to the
                    // first row.
                    if (famount != amounttmp) foreach (DataRow r in _rows)
                            if (CanAllDis(type, r) && Func.ConvertInt(r[FX.Qty]).Equals(1))
                            {
                                cmds += string.Format("update TmpRetailDt set FPrice=FPrice+({0}) where ID='{1}';", Func.Round(famount - amounttmp, 4), r["ID"]);
                                break;
                            }
                    break;
                #endregion
            }
            #endregion

            // All queued updates, followed by the main form's ExecSaved(0) script, run as one
            // anonymous block that declares v_id. Nothing runs when no update was queued.
            if (cmds.Length > 0) DB.ExecuteScalarStr(string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;",
                                                                    "v_id number(10);", cmds + PosMain.Instance.B.ExecSaved(0)));
            return true;
        }

        private bool ChkPosDis(decimal dis)
        {
            // The floor applies only when RAmount is positive. When the saving box drives the
            // input, the message says the saving is too high rather than the discount too low.
            // Either way, ShowWarning's result is returned.
            if (dis < _posdis && RAmount > 0)
            {
                string s = cur == 2 ? "不能高于最高" : "不能低于最低";
                return ShowWarning(edits[cur].C.DispName + s + edits[cur].C.DispName);
            }
            else if (FM.GetSysFlg(3988) && dis > 100) return ShowWarning("成交价不能高于标准价");
            return true;
        }

        /// <summary>
        /// A row is eligible if its status is SALE or LargessLog, or STORE when flag 3929 is on.
        /// For F8 it must also be the current line or a checked grid row, and for F9 it must have
        /// no DisId. Any other mode returns false.
        /// </summary>
        private bool CanAllDis(Keys type, DataRow row)
        {
            int status = Func.ConvertInt(row[FX.Status]);
            if (status.Equals((int)StatusType.SALE) || status.Equals((int)StatusType.LargessLog)
                || (status.Equals((int)StatusType.STORE) && FM.GetSysFlg(3929)))
            {
                if (type.Equals(Keys.F8))
                {
                    if (row.Equals(_row)) return true;
                    foreach (DataRow r in PosMain.Instance.B2.SelectCheck())
                        if (row.Equals(r)) return true;
                }
                else if(type.Equals(Keys.F9)) return Func.IsNull(row[FX.DisId]);
            }
            return false;
        }

        private void btCancel_Click(object sender, EventArgs e)
        { DialogResult = DialogResult.Cancel; Close(); }


        private void PosEdit_SizeChanged(object sender, EventArgs e)
        {
            gbMain.Left = (this.Width - gbMain.Width) / 2;
            // Centres the group box horizontally and lifts it by a tenth of the form height.
            // Example: height 600 and box height 440 give a top of 80 − 60 = 20.
            gbMain.Top = (this.Height - gbMain.Height) / 2 - (this.Height / 10);
        }

        private void btDis_Click(object sender, EventArgs e)
        {
            try
            {
                InputBox box = new InputBox(); box.Label = "请输入本店其他用户密码，获取该用户折扣";
                box.IsPassword = true;
                if (box.Open())
                {
                    DataRow r = null;
                    // Looks up another user by encrypted password, with POSUSERDIS2 keyed by item
                    // when that procedure exists, otherwise PosUserDis keyed by current user and
                    // store. The limits are then reloaded with that user's discount.
                    if (Func.HasProc("POSUSERDIS2"))
                        r = DB.ExecuteDataRow("PosUserDis2", PosMain.Instance.ItemId, Func.Encrypt(box.Value));
                    else r = DB.ExecuteDataRow("PosUserDis", UserId, PosMain.Instance.StoreId, Func.Encrypt(box.Value));
                    LoadData(_rows, _row, Func.ConvertMoney(r["posdis"]));
                    lbHead.Text += "：" + r["UserName"];
                }
            }
            catch (Exception ex) { ShowWarning(ex); }
        }
    }
}
