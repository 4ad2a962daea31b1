namespace Normetro.Frame.WinUI
{
    partial class SysExport
    {
        private System.Windows.Forms.Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip toolAct;
        private System.Windows.Forms.ToolStripButton btExpxlsx;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btExpcsv;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btExptxt;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btDir;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btWSE;
        private System.Windows.Forms.ToolStripButton btClose;
        private System.Windows.Forms.GroupBox gbMain;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton btAsync;
        private System.Windows.Forms.ToolStripSeparator spPrint;
        private System.Windows.Forms.ToolStripButton btPrint;
        private System.Windows.Forms.TabControl tabSubItem;
        private System.Windows.Forms.TextBox txSqlx;

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btAsync = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btPrint = new System.Windows.Forms.ToolStripButton();
            this.spPrint = new System.Windows.Forms.ToolStripSeparator();
            this.btExpxlsx = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btExpcsv = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btExptxt = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btDir = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btWSE = new System.Windows.Forms.ToolStripButton();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.txSqlx = new System.Windows.Forms.TextBox();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.tabSubItem = new System.Windows.Forms.TabControl();
            this.gbMain.SuspendLayout();
            this.panel1.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.tabSubItem);
            this.gbMain.Controls.Add(this.panel1);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "导出";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.toolAct);
            this.panel1.Controls.Add(this.txSqlx);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(8, 19);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(30, 15, 0, 0);
            this.panel1.Size = new System.Drawing.Size(570, 114);
            this.panel1.TabIndex = 1;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btAsync,
            this.toolStripSeparator5,
            this.btPrint,
            this.spPrint,
            this.btExpxlsx,
            this.toolStripSeparator1,
            this.btExpcsv,
            this.toolStripSeparator2,
            this.btExptxt,
            this.toolStripSeparator3,
            this.btDir,
            this.toolStripSeparator4,
            this.btWSE,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(30, 32);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(540, 65);
            this.toolAct.TabIndex = 3;
            this.toolAct.Text = "tools";
            this.toolAct.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolAct_ItemClicked);
            // 
            // btAsync
            // 
            this.btAsync.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked32;
            this.btAsync.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btAsync.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btAsync.Name = "btAsync";
            this.btAsync.Size = new System.Drawing.Size(78, 52);
            this.btAsync.Text = "后台执行";
            this.btAsync.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btAsync.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 55);
            // 
            // btPrint
            // 
            this.btPrint.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btPrint.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btPrint.Name = "btPrint";
            this.btPrint.Size = new System.Drawing.Size(78, 52);
            this.btPrint.Text = "条码打印";
            this.btPrint.Visible = false;
            // 
            // spPrint
            // 
            this.spPrint.Name = "toolStripSeparator5";
            this.spPrint.Size = new System.Drawing.Size(6, 55);
            this.spPrint.Visible = false;
            // 
            // btExpxlsx
            // 
            this.btExpxlsx.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttoexcel32;
            this.btExpxlsx.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btExpxlsx.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btExpxlsx.Name = "btExpxlsx";
            this.btExpxlsx.Size = new System.Drawing.Size(74, 52);
            this.btExpxlsx.Text = "导出Excel";
            this.btExpxlsx.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btExpxlsx.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 55);
            // 
            // btExpcsv
            // 
            this.btExpcsv.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttodata32;
            this.btExpcsv.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btExpcsv.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btExpcsv.Name = "btExpcsv";
            this.btExpcsv.Size = new System.Drawing.Size(60, 52);
            this.btExpcsv.Text = "导出CSV";
            this.btExpcsv.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btExpcsv.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 55);
            // 
            // btExptxt
            // 
            this.btExptxt.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttohtml32;
            this.btExptxt.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btExptxt.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btExptxt.Name = "btExptxt";
            this.btExptxt.Size = new System.Drawing.Size(60, 52);
            this.btExptxt.Text = "导出TXT";
            this.btExptxt.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btExptxt.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 55);
            // 
            // btDir
            // 
            this.btDir.Image = global::Normetro.Frame.WinUI.Properties.Resources.file32;
            this.btDir.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btDir.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btDir.Name = "btDir";
            this.btDir.Size = new System.Drawing.Size(81, 52);
            this.btDir.Text = "本地文件夹";
            this.btDir.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btDir.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 55);
            // 
            // btWSE
            // 
            this.btWSE.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btWSE.Image = global::Normetro.Frame.WinUI.Properties.Resources.upgrade32;
            this.btWSE.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btWSE.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btWSE.Name = "btWSE";
            this.btWSE.Size = new System.Drawing.Size(67, 52);
            this.btWSE.Text = "传输控件";
            this.btWSE.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btWSE.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // btClose
            // 
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close32;
            this.btClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(53, 52);
            this.btClose.Text = " 关闭 ";
            this.btClose.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // txSqlx
            // 
            this.txSqlx.BackColor = System.Drawing.SystemColors.Window;
            this.txSqlx.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txSqlx.Dock = System.Windows.Forms.DockStyle.Top;
            this.txSqlx.Font = new System.Drawing.Font("宋体", 11F);
            this.txSqlx.Location = new System.Drawing.Point(30, 15);
            this.txSqlx.Name = "txSqlx";
            this.txSqlx.ReadOnly = true;
            this.txSqlx.Size = new System.Drawing.Size(540, 17);
            this.txSqlx.TabIndex = 9;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(11, 22);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(567, 337);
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
            this.userWait1.Size = new System.Drawing.Size(580, 361);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // tabSubItem
            // 
            this.tabSubItem.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabSubItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabSubItem.ItemSize = new System.Drawing.Size(68, 24);
            this.tabSubItem.Location = new System.Drawing.Point(8, 133);
            this.tabSubItem.Multiline = true;
            this.tabSubItem.Name = "tabSubItem";
            this.tabSubItem.SelectedIndex = 0;
            this.tabSubItem.Size = new System.Drawing.Size(570, 226);
            this.tabSubItem.TabIndex = 3;
            this.tabSubItem.Visible = false;
            // 
            // SysExport
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "SysExport";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "eBoss";
            this.gbMain.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
