namespace Normetro.Frame.WinUI
{
    partial class OffUserSetup
    {
        private System.Windows.Forms.Panel plChild;
        private Normetro.Frame.Common.UserWait userWait1;
        private System.Windows.Forms.Panel plSearch;
        private FlexCell.Grid grid;
        private System.Windows.Forms.ToolStrip toolParm;
        private System.Windows.Forms.ToolStripButton btOK;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton btCancel;
        private System.Windows.Forms.GroupBox gbMain;

        private void InitializeComponent()
        {
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid = new FlexCell.Grid();
            this.toolParm = new System.Windows.Forms.ToolStrip();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btCancel = new System.Windows.Forms.ToolStripButton();
            this.plSearch = new System.Windows.Forms.Panel();
            this.plChild = new System.Windows.Forms.Panel();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.gbMain.SuspendLayout();
            this.toolParm.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid);
            this.gbMain.Controls.Add(this.toolParm);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(586, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "用户设置";
            // 
            // grid
            // 
            this.grid.CheckedImage = Properties.Resources._checked;
            this.grid.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Font = new System.Drawing.Font("宋体", 10F);
            this.grid.GridColor = System.Drawing.Color.FromArgb(192, 192, 192);
            this.grid.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid.Location = new System.Drawing.Point(8, 49);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(570, 310);
            this.grid.TabIndex = 4;
            this.grid.UncheckedImage = Properties.Resources._unchecked;
            // 
            // toolParm
            // 
            this.toolParm.AutoSize = false;
            this.toolParm.BackColor = System.Drawing.SystemColors.Window;
            this.toolParm.Font = new System.Drawing.Font("宋体", 10F);
            this.toolParm.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolParm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btOK,
            this.toolStripSeparator6,
            this.btCancel});
            this.toolParm.Location = new System.Drawing.Point(8, 19);
            this.toolParm.Name = "toolParm";
            this.toolParm.Size = new System.Drawing.Size(570, 30);
            this.toolParm.TabIndex = 3;
            this.toolParm.Text = "tools";
            this.toolParm.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolParm_ItemClicked);
            // 
            // btOK
            // 
            this.btOK.Image = Properties.Resources.save;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(55, 27);
            this.btOK.Text = Normetro.Frame.Common.Const.Save;
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 30);
            // 
            // btCancel
            // 
            this.btCancel.AutoSize = false;
            this.btCancel.Image = Properties.Resources.close;
            this.btCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(59, 27);
            this.btCancel.Text = "关闭";
            // 
            // plSearch
            // 
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSearch.Location = new System.Drawing.Point(8, 19);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new System.Drawing.Size(570, 0);
            this.plSearch.TabIndex = 1;
            // 
            // plChild
            // 
            this.plChild.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.plChild.Location = new System.Drawing.Point(8, 19);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(573, 343);
            this.plChild.TabIndex = 11;
            // 
            // userWait1
            // 
            this.userWait1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(6, 6);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(580, 361);
            this.userWait1.TabIndex = 12;
            this.userWait1.Visible = false;
            // 
            // OffUserSetup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(592, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "OffUserSetup";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "用户设置";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            this.toolParm.ResumeLayout(false);
            this.toolParm.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
