/*
 * Dialog for changing a bill date, kept as yyyyMMdd text that both the calendar and the text box
 * edit. LoadDate fills the dialog and limits the calendar to a window ending today; OK validates
 * the text and writes it either to the offline bill table or through the online SetPosDate call,
 * then closes with DialogResult.OK.
 */
using Normetro.Frame.Common;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Normetro.Frame.WinUI
{
    public class PosDate : FormBase
    {
        private TextBox txDate;
        private MonthCalendar dtDate;
        private ToolStrip toolAct;
        private ToolStripButton btOK;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btClose;
        private Label label1;
        private GroupBox gbMain;
        public PosDate()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.txDate = new System.Windows.Forms.TextBox();
            this.dtDate = new System.Windows.Forms.MonthCalendar();
            this.label1 = new System.Windows.Forms.Label();
            this.gbMain.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.txDate);
            this.gbMain.Controls.Add(this.label1);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.dtDate);
            this.gbMain.Location = new System.Drawing.Point(26, 22);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(543, 450);
            this.gbMain.TabIndex = 9;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "修改日期";
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Dock = System.Windows.Forms.DockStyle.None;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btOK,
            this.toolStripSeparator5,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(57, 380);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(437, 50);
            this.toolAct.TabIndex = 18;
            this.toolAct.Text = "tools";
            // 
            // btOK
            // 
            this.btOK.AutoSize = false;
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(80, 47);
            this.btOK.Text = "确定";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 50);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(80, 47);
            this.btClose.Text = "关闭";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // txDate
            // 
            this.txDate.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txDate.Font = new System.Drawing.Font("宋体", 15F);
            this.txDate.Location = new System.Drawing.Point(170, 27);
            this.txDate.Name = "txDate";
            this.txDate.Size = new System.Drawing.Size(184, 30);
            this.txDate.TabIndex = 1;
            this.txDate.Text = "20001001";
            // 
            // dtDate
            // 
            this.dtDate.FirstDayOfWeek = System.Windows.Forms.Day.Monday;
            this.dtDate.Font = new System.Drawing.Font("宋体", 15F);
            this.dtDate.Location = new System.Drawing.Point(57, 66);
            this.dtDate.Name = "dtDate";
            this.dtDate.TabIndex = 2;
            this.dtDate.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.dtDate_DateChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 18F);
            this.label1.Location = new System.Drawing.Point(53, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 24);
            this.label1.TabIndex = 19;
            this.label1.Text = "单据日期：";
            // 
            // PosDate
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 426);
            this.Controls.Add(this.gbMain);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "PosDate";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.SizeChanged += new System.EventHandler(this.pos_SizeChanged);
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

        }

        public override void OnLoad()
        {
        }

        public void LoadDate(string date)
        {
            try
            {
                IFormatProvider mdt = new System.Globalization.CultureInfo("zh-CN", true);
                dtDate.Font = new Font("宋体", (float)21.75);
                // Throws on text that is not a valid yyyyMMdd date; ShowWarning reports it and the
                // lines after this one are skipped.
                dtDate.SelectionStart = DateTime.ParseExact(date, "yyyyMMdd", mdt);
                dtDate.TodayDate = System.DateTime.Today;
                // Earliest selectable day is today minus the number of days read from system
                // setting 3905.
                dtDate.MinDate = System.DateTime.Today.AddDays(-FM.GetSysInt(3905));
                dtDate.MaxDate = System.DateTime.Today;
                txDate.Text = date;
                txDate.Focus();
                txDate.SelectAll();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }
        private void btClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The parsed value is discarded; the call only rejects bad text such as 20001301
                // before anything is saved.
                DateTime b = DateTime.ParseExact(txDate.Text, "yyyyMMdd", Const.Culture);
                if (User.OffPos)
                {
                    OffPosMain mo = OffPosMain.Instance;
                    mo.SDF.ExecuteNonQuery("update busretail set billdate='{0}' where masterid='{1}'", txDate.Text, mo.MasterId);
                    mo.BillDate = txDate.Text;
                }
                else
                {
                    PosMain m = PosMain.Instance;
                    // The date goes to the database as an integer, e.g. the text 20001001 becomes
                    // 20001001.
                    DB.ExecuteNonQuery("SetPosDate", m.ItemId, Func.ConvertInt(txDate.Text));
                    m.ShowDate(txDate.Text);
                }
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        public string SelDate
        {
            get { return txDate.Text; }
        }

        private void dtDate_DateChanged(object sender, DateRangeEventArgs e)
        {
            // Collapses any dragged range to its first day so only one date is kept.
            dtDate.SelectionEnd = dtDate.SelectionStart;
            txDate.Text = dtDate.SelectionStart.ToString("yyyyMMdd");
        }

        private void pos_SizeChanged(object sender, EventArgs e)
        {
            // Centers the group box and lifts it by a tenth of the form height; e.g. width 800,
            // height 600 and a 543 by 450 box give Left 128 and Top 15.
            gbMain.Left = (this.Width - gbMain.Width) / 2;
            gbMain.Top = (this.Height - gbMain.Height) / 2 - this.Height / 10;
        }
    }
}
