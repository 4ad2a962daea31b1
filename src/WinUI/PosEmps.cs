/*
 * Lets the user split a percentage share among the rows selected in the list box of a PosInput or
 * OffPosInput. Callers set InEmp or InEmpOff, and Init builds one label and one digits-only text
 * box per selected row. Init may pre-fill each box with an even split. On OK, btOK_Click reads the
 * boxes back in pairs and collects positive values in Emps, keyed by row ID, with names joined in
 * EmpsName. The dialog closes with OK only when the total rounds to 100.
 */
using Normetro.Frame.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI
{
    public class PosEmps : FormBase
    {
        public Dictionary<string, decimal> Emps;
        public string EmpsName;
        public PosInput InEmp;
        public OffPosInput InEmpOff;
        private GroupBox gbMain;
        private Panel plMain;
        private TableLayoutPanel pl;
        private Panel panel1;
        private Button btCancel;
        private Button btOK;
        private Label lbHead;
        private ArrayList txs;

        public PosEmps()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.plMain = new System.Windows.Forms.Panel();
            this.pl = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOK = new System.Windows.Forms.Button();
            this.lbHead = new System.Windows.Forms.Label();
            this.gbMain.SuspendLayout();
            this.plMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.plMain);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Controls.Add(this.lbHead);
            this.gbMain.Location = new System.Drawing.Point(130, 8);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(330, 440);
            this.gbMain.TabIndex = 11;
            this.gbMain.TabStop = false;
            this.gbMain.Text = Normetro.Frame.Common.Const.Search;
            // 
            // plMain
            // 
            this.plMain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(181)))), ((int)(((byte)(199)))), ((int)(((byte)(222)))));
            this.plMain.Controls.Add(this.pl);
            this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plMain.Location = new System.Drawing.Point(8, 57);
            this.plMain.Name = "plMain";
            this.plMain.Padding = new System.Windows.Forms.Padding(10, 8, 10, 8);
            this.plMain.Size = new System.Drawing.Size(314, 325);
            this.plMain.TabIndex = 3;
            // 
            // pl
            // 
            this.pl.AutoScroll = true;
            this.pl.ColumnCount = 2;
            this.pl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pl.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.pl.Location = new System.Drawing.Point(9, 3);
            this.pl.Name = "pl";
            this.pl.RowCount = 2;
            this.pl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pl.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.pl.Size = new System.Drawing.Size(292, 311);
            this.pl.TabIndex = 2;
            // 
            // panel1
            // 
            this.panel1.BackColor = Const.SKIN;
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(8, 382);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(314, 50);
            this.panel1.TabIndex = 2;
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
            this.btCancel.Size = new System.Drawing.Size(87, 36);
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
            this.btOK.Location = new System.Drawing.Point(57, 8);
            this.btOK.Margin = new System.Windows.Forms.Padding(0);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(87, 36);
            this.btOK.TabIndex = 0;
            this.btOK.Text = "button1";
            this.btOK.UseVisualStyleBackColor = false;
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // lbHead
            // 
            this.lbHead.BackColor = Const.SKIN;
            this.lbHead.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbHead.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbHead.ForeColor = System.Drawing.Color.White;
            this.lbHead.Location = new System.Drawing.Point(8, 17);
            this.lbHead.Name = "lbHead";
            this.lbHead.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.lbHead.Size = new System.Drawing.Size(314, 40);
            this.lbHead.TabIndex = 1;
            this.lbHead.Text = "label1";
            this.lbHead.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PosEmps
            // 
            this.AcceptButton = this.btOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(592, 473);
            this.Controls.Add(this.gbMain);
            this.Name = "PosEmps";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.SizeChanged += new System.EventHandler(this.Pos_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region 方法-----------------------------------------------------
        public override void OnLoad()
        {
            this.btOK.BackColor = this.btCancel.BackColor = this.plMain.BackColor = Const.POSFORM;
            this.btOK.Text = "确定";
            this.btCancel.Text = "取消";
            this.lbHead.Text = "请输入分摊比例";
        }
        public void Init()
        {
            txs = new ArrayList();
            int index = 0;
            this.pl.Controls.Clear();

            // When InEmp is null, InEmpOff must be set, or reading lsInput throws.
            ListBox across = InEmp != null ? InEmp.lsInput : InEmpOff.lsInput;
            int singleAcross = FM.GetSysInt(3915);
            // When system setting 3915 is positive, every box starts at an even split rounded to
            // two places, e.g. three rows give 33.33 each; otherwise the boxes start empty.
            decimal outValue = singleAcross > 0 ? Func.Round(100m / across.SelectedItems.Count, 2) : 0;

            foreach (DataRowView dr in across.SelectedItems)
            {
                // Each label and its box are added back to back, so the label sits at an even
                // index and its box at the next odd one; btOK_Click relies on this pairing.
                pl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                Label lb = new System.Windows.Forms.Label();
                lb.Text = dr["NAME"].ToString();
                lb.Tag = dr["ID"];
                lb.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                pl.Controls.Add(lb);
                TextBox tx = new TextBox();
                tx.TextAlign = HorizontalAlignment.Center;
                tx.GotFocus += new EventHandler(box_GotFocus);
                tx.KeyPress += new KeyPressEventHandler(tx_KeyPress);
                tx.TabIndex = index++;
                pl.Controls.Add(tx);
                txs.Add(tx);
                if (outValue > 0)
                {
                    tx.Text = Func.DFormat(outValue);
                }
            }
            ((Control)txs[0]).Focus();
        }
        private void tx_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits, the decimal point, backspace (8) and tab get through; every other key
            // is swallowed.
            if (!Char.IsNumber(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != 8 && e.KeyChar != '\t')
                e.Handled = true;
        }
        public void btOK_Click(object sender, EventArgs e)
        {
            Emps = new Dictionary<string, decimal>();
            EmpsName = ""; decimal total = 0;
            for (int i = 0; i < pl.Controls.Count; i += 2)
            {
                Label lb = (Label)pl.Controls[i];
                TextBox tx = (TextBox)(pl.Controls[i + 1]);
                // Zero or negative entries are left out of Emps but still count toward the total.
                decimal value = Func.Round(Func.ConvertMoney(tx.Text), 2);
                if (value > 0)
                {
                    // Dictionary.Add throws on a repeated key, so row IDs must be distinct.
                    this.Emps.Add(Func.ConvertStr(lb.Tag), value);
                    EmpsName += EmpsName.Length > 0 ? ","+lb.Text : lb.Text;
                }
                total += value;
            }
            // The total is rounded to one place, so an even split of 33.33 times three (99.99)
            // passes as 100.
            if (Func.Round(total, 1) != 100){
                  ShowWarning("分摊合计必须100%！");
            }else{
                 DialogResult = DialogResult.OK;
                 Close();
            }
            
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        /// <summary>
        /// Greys every box, then whitens the one gaining focus and selects its text so typing
        /// replaces it.
        /// </summary>
        private void box_GotFocus(object sender, EventArgs e)
        {
            int index = 0;
            foreach (Control c in txs)
            {
                c.BackColor = Const.CONTROL;
                if (c == sender)
                {
                    c.BackColor = Color.White;
                    if (sender is TextBox)
                        ((TextBox)c).Select(0, c.Text.Length);
                    else ((NumericUpDown)c).Select(0, c.Text.Length);
                }
                index++;
            }
        }
        #endregion

        private void Pos_SizeChanged(object sender, EventArgs e)
        {
            gbMain.Left = (this.Width - gbMain.Width) / 2;
            // Sits a tenth of the form height above true vertical centre.
            gbMain.Top = (this.Height - gbMain.Height) / 2 - (this.Height / 10);
        }

    }
}
