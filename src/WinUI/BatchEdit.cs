/*
 * Applies one value to a chosen column across the rows of a Builder's data table, either
 * overwriting it or adjusting numbers with +, -, * or /. OnLoad fills the field list from columns
 * with ListEdit permission and restores two checkbox settings from static Const flags. Choosing a
 * field switches the value editor between a text box, a status combo box and a PanelEx editor.
 * BatchOperate reads whichever editor is visible, walks B._rows alongside a grid row index, writes
 * each value and refreshes the grid. B must be set before OnLoad runs.
 */
using Normetro.Frame.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace Normetro.Frame.WinUI
{
    public class BatchEdit : FormBase
    {
        private TextBox txValue;
        private ComboBoxFlat cbField;
        private ComboBoxFlat cbValue;
        private Panel plValue;
        private ToolStrip toolAct;
        private ToolStripButton btUpdate;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private Label label1;
        private Label lbPass;
        private ToolStripButton btOperate;
        private ToolStripSeparator toolStripSeparator1;
        private GroupBox gbMain;
        private CheckBox ckSel;
        private CheckBox ckFloat;

        /// <summary>
        /// B supplies the columns, DataTable, row list and grid; plEx holds the editor built for
        /// single foreign-key columns, read by BatchOperate when neither txValue nor cbValue is
        /// visible.
        /// </summary>
        public Builder B; PanelEx plEx = null;
        public BatchEdit()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchEdit));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbPass = new System.Windows.Forms.Label();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btUpdate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btOperate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.txValue = new System.Windows.Forms.TextBox();
            this.cbField = new Normetro.Frame.Common.ComboBoxFlat();
            this.ckSel = new System.Windows.Forms.CheckBox();
            this.ckFloat = new System.Windows.Forms.CheckBox();
            this.cbValue = new Normetro.Frame.Common.ComboBoxFlat();
            this.plValue = new System.Windows.Forms.Panel();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plValue);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.lbPass);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.txValue);
            this.gbMain.Controls.Add(this.cbField);
            this.gbMain.Controls.Add(this.ckSel);
            this.gbMain.Controls.Add(this.ckFloat);
            this.gbMain.Controls.Add(this.cbValue);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(329, 152);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "批量设置";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(34, 63);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 14);
            this.label1.TabIndex = 18;
            this.label1.Text = "修改值：";
            // 
            // lbPass
            // 
            this.lbPass.AutoSize = true;
            this.lbPass.Location = new System.Drawing.Point(20, 34);
            this.lbPass.Name = "lbPass";
            this.lbPass.Size = new System.Drawing.Size(77, 14);
            this.lbPass.TabIndex = 18;
            this.lbPass.Text = "修改字段：";
            // 
            // toolAct
            // 
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Dock = System.Windows.Forms.DockStyle.None;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btUpdate,
            this.toolStripSeparator5,
            this.btOperate,
            this.toolStripSeparator1,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(58, 116);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(240, 30);
            this.toolAct.TabIndex = 17;
            this.toolAct.Text = "tools";
            // 
            // btUpdate
            // 
            this.btUpdate.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btUpdate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btUpdate.Name = "btUpdate";
            this.btUpdate.Size = new System.Drawing.Size(83, 27);
            this.btUpdate.Text = "统一修改";
            this.btUpdate.Click += new System.EventHandler(this.btUpdate_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // btOperate
            // 
            this.btOperate.Image = global::Normetro.Frame.WinUI.Properties.Resources.insert;
            this.btOperate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOperate.Name = "btOperate";
            this.btOperate.Size = new System.Drawing.Size(83, 27);
            this.btOperate.Text = "统一增减";
            this.btOperate.Click += new System.EventHandler(this.btOperate_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // txValue
            // 
            this.txValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txValue.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txValue.Location = new System.Drawing.Point(101, 58);
            this.txValue.Name = "txValue";
            this.txValue.Size = new System.Drawing.Size(149, 26);
            this.txValue.TabIndex = 1;
            // 
            // cbField
            // 
            this.cbField.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbField.FormattingEnabled = true;
            this.cbField.ItemHeight = 18;
            this.cbField.Location = new System.Drawing.Point(101, 28);
            this.cbField.MaxDropDownItems = 10;
            this.cbField.Name = "cbField";
            this.cbField.Size = new System.Drawing.Size(152, 24);
            this.cbField.TabIndex = 0;
            // 
            // ckSel
            // 
            this.ckSel.Location = new System.Drawing.Point(101, 88);
            this.ckSel.Name = "ckSel";
            this.ckSel.AutoSize = true;
            this.ckSel.TabIndex = 2;
            this.ckSel.Text = "只修改选中行";
            this.ckSel.CheckedChanged += new System.EventHandler(this.ckSel_CheckedChanged);
            // 
            // ckFloat
            // 
            this.ckFloat.Location = new System.Drawing.Point(215, 88);
            this.ckFloat.Name = "ckFloat";
            this.ckFloat.AutoSize = true;
            this.ckFloat.TabIndex = 2;
            this.ckFloat.Text = "悬浮";
            this.ckFloat.CheckedChanged += new System.EventHandler(this.ckFloat_CheckedChanged);
            // 
            // cbValue
            // 
            this.cbValue.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cbValue.FormattingEnabled = true;
            this.cbValue.ItemHeight = 18;
            this.cbValue.Location = new System.Drawing.Point(101, 58);
            this.cbValue.MaxDropDownItems = 10;
            this.cbValue.Name = "cbValue";
            this.cbValue.Size = new System.Drawing.Size(149, 26);
            this.cbValue.TabIndex = 0;
            this.cbValue.Visible = false;
            // 
            // plValue
            // 
            this.plValue.Location = new System.Drawing.Point(29, 58);
            this.plValue.Name = "plValue";
            this.plValue.Size = new System.Drawing.Size(240, 26);
            this.plValue.Visible = false;
            // 
            // BatchEdit
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(335, 158);
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataBatch";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "批量设置";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }


        /// <summary>
        /// The choice is kept in a static Const flag, so OnLoad of the next BatchEdit restores it.
        /// </summary>
        private void ckSel_CheckedChanged(object sender, EventArgs e)
        {
            Const.BATCHEDITSEL = ckSel.Checked;
        }
        private void ckFloat_CheckedChanged(object sender, EventArgs e)
        {
            Const.BATCHEDITFLOAT = ckFloat.Checked;
        }

        public override void OnLoad()
        {
            foreach (Column C in B.T.Columns)
                if (C.HasPermis(PermisType.ListEdit)) cbField.Items.Add(C.DispName);

            // With no editable column both action buttons are disabled.
            if (cbField.Items.Count > 0) cbField.SelectedIndex = 0;
            else this.btUpdate.Enabled = this.btOperate.Enabled = false;

            this.ckSel.Checked = Const.BATCHEDITSEL;
            this.ckFloat.Checked = Const.BATCHEDITFLOAT;

            
            // Called once by hand for the initial field and only then subscribed, so setting
            // SelectedIndex above does not run the handler early.
            cbField_SelectedIndexChanged(cbValue, null);
            cbField.SelectedIndexChanged += cbField_SelectedIndexChanged;
            // KeyPreview lets the form see Enter and Escape before the focused control, so Enter
            // triggers btUpdate and Escape closes from any field.
            this.KeyDown += new KeyEventHandler(BatchEdit_KeyDown);
            this.KeyPreview = true;
        }

        void BatchEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) 
            {
                this.btUpdate.PerformClick();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Exactly one of txValue, cbValue and plValue ends up visible, and BatchOperate relies on
        /// that to choose its input.
        /// </summary>
        void cbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Func.IsNull(cbField.Text)) return;
            Column C = B.GetColByDisp(cbField.Text);

            if (C == null) return;
            if (C.DataType == DataType.Status)
            {
                txValue.Visible = plValue.Visible = false;
                cbValue.Visible = true;
                cbValue.Items.Clear();

                foreach (string val in C.Status.DVS.Values)
                    cbValue.Items.Add(val);
            }
            else if (C.IsFKSingle)
            {
                cbValue.Visible = txValue.Visible = false;
                plValue.Visible = true;
                plValue.Controls.Clear();

                // A new PanelEx is made on each field change; Controls.Clear above takes the
                // previous one out of plValue.
                plEx = new PanelEx(B, C);
                plEx.GetEdit("");
                plEx.Dock = DockStyle.Left;
                plValue.Controls.Add(plEx);
            }
            else
            {
                plValue.Visible = cbValue.Visible = false;
                txValue.Visible = true;
            }
        }



        /// <summary>
        /// Nothing is written when the selected display name resolves to an empty field name.
        /// </summary>
        bool BatchOperate(object sender)
        {
            string fk = B.GetFxByDisp(cbField.Text);
            if (fk.Length > 0)
            {
                decimal delta = 0;
                DataColumn fkcol = B.DataTable.Columns[fk];
                // batron is true only for btOperate; btUpdate and the Enter key overwrite values
                // instead.
                bool batron = (sender == btOperate);
                string val = txValue.Visible ? txValue.Text :
                            cbValue.Visible ? cbValue.Text :
                            plEx.GetEditVal();
                // op is the first character of the input, or a space when it is empty, which
                // reaches the default addition case.
                char op = val.Length > 0 ? val[0] : ' ';
                // rowindex starts at 1 and advances on every path, skips included, so
                // Grid.Row(rowindex) stays matched to the current DataRow.
                int rowindex = 1;

                //批量复制某一列的值
                string fk2 = B.GetFxByDisp(val);
                // When the input is itself the display name of another column, each row copies
                // that column's value instead of a literal.
                if (fk2.Length > 0)
                {

                    foreach (DataRow r in B._rows)
                    {
                        // With the checkbox on, only rows already in the Modified state are
                        // touched, as below.
                        if (ckSel.Checked && r.RowState != DataRowState.Modified) { rowindex++; continue; }
                        // Read-only columns go through SetExprValue; writable ones are assigned
                        // directly unless the matching grid row is locked.
                        if (fkcol.ReadOnly)
                            B.SetExprValue(r, fk, r[fk2]);
                        else if (!B.Grid.Row(rowindex).Locked)
                            r[fk] = r[fk2];
                        rowindex++;
                    }
                }
                else
                {
                    if (batron)
                    {
                        if ((fkcol.DataType != typeof(Double) &&
                            fkcol.DataType != typeof(Decimal) &&
                            fkcol.DataType != typeof(Int64) &&
                            fkcol.DataType != typeof(int)) || val.Length == 0)
                            return ShowWarning("请选择数字字段，并输入增减量进行统一增减！");

                        // For "*2" op is '*' and delta comes from "2", so a row holding 10 becomes
                        // 20; for "5" op is a digit, the whole text is parsed and the default case
                        // adds 5.
                        if ("+-*/".IndexOf(op) > -1) delta = Func.ToMoney(val.Substring(1)); //去掉前缀符号
                        else if (Func.IsDecimal(op.ToString())) delta = Func.ToMoney(val, 0);
                        else return ShowWarning("请输入数字");
                    }
                    foreach (DataRow r in B._rows)
                    {
                        if (ckSel.Checked && r.RowState != DataRowState.Modified) { rowindex++; continue; }
                        if (batron)
                        {
                            decimal ov = Func.ToMoney(r[fk]), nv = 0;
                            switch (op)
                            {
                                case '-':
                                    nv = ov - delta;
                                    break;
                                case '*':
                                    nv = ov * delta;
                                    break;
                                case '/':
                                    // A delta of zero makes decimal division throw
                                    // DivideByZeroException, which the button handler shows as a
                                    // warning.
                                    nv = ov / delta;
                                    break;
                                default:
                                    nv = ov + delta;
                                    break;
                            }
                            // val is replaced per row, so each row's result comes from its own old
                            // value ov.
                            val = nv.ToString();
                        }
                        if (fkcol.ReadOnly)
                            B.SetExprValue(r, fk, val);
                        else if (!B.Grid.Row(rowindex).Locked)
                        {
                            //若非数字，则不能赋值，可能取值文本（状态类）里的key值
                            if (!Func.IsDecimal(val))
                            {
                                // A non-numeric value for a status column is turned into its
                                // stored key through FM.Statuses before assignment.
                                var C = this.B.GetByTag(fk);
                                if (C != null && C.IsStatus)
                                {
                                    val = FM.Statuses[C.StatusId].GetValue(val).ToString();
                                }
                            }

                            r[fk] = val;
                        }
                        rowindex++;
                    }
                }
                // The grid is refreshed once, after all rows are written.
                this.B.Grid.Refresh();
            }
            return true;
        }

        /// <summary>
        /// Exceptions from BatchOperate are shown as warnings and the dialog stays open.
        /// </summary>
        private void btUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                this.BatchOperate(sender);
            }
            catch (System.Exception ex)
            {
                this.ShowWarning(ex);
            }
        }

        private void btOperate_Click(object sender, EventArgs e)
        {
            try
            {
                this.BatchOperate(sender);
            }
            catch (System.Exception ex)
            {
                this.ShowWarning(ex);
            }
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
