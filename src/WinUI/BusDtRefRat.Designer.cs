using Normetro.Frame.Common;
using Normetro.Frame.WinUI.Properties;
namespace Normetro.Frame.WinUI
{
	partial class BusDtRefRat
	{
		/// <summary>
		/// 设计器所需的字段。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixSku));
            this.gbMain = new System.Windows.Forms.GroupBox();
            this.grid1 = new FlexCell.Grid();
            this.txSqlx = new System.Windows.Forms.TextBox();
            this.toolNavi = new System.Windows.Forms.BindingNavigator(this.components);
            this.toolSelAll = new System.Windows.Forms.ToolStripButton();
            this.toolFirst = new System.Windows.Forms.ToolStripButton();
            this.toolPrev = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolPage = new System.Windows.Forms.ToolStripTextBox();
            this.bindingNavigatorSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolNext = new System.Windows.Forms.ToolStripButton();
            this.toolLast = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolPageSize = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolSum = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolAct = new System.Windows.Forms.ToolStrip();
            this.btSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripSeparator();
            this.btContinue = new System.Windows.Forms.ToolStripButton();
            this.btOK = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btClose = new System.Windows.Forms.ToolStripButton();
            this.plSearch = new System.Windows.Forms.Panel();
            this.grid2 = new FlexCell.Grid();
            this.userWait1 = new Normetro.Frame.Common.UserWait();
            this.plChild = new System.Windows.Forms.Panel();
            this.txQty = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btQty = new System.Windows.Forms.ToolStripButton();
            this.btBatch = new System.Windows.Forms.ToolStripButton();
            this.gbMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).BeginInit();
            this.toolNavi.SuspendLayout();
            this.toolAct.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbMain
            // 
            this.gbMain.Controls.Add(this.grid1);
            this.gbMain.Controls.Add(this.txSqlx);
            this.gbMain.Controls.Add(this.toolNavi);
            this.gbMain.Controls.Add(this.toolAct);
            this.gbMain.Controls.Add(this.plSearch);
            this.gbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbMain.Location = new System.Drawing.Point(3, 3);
            this.gbMain.Name = "gbMain";
            this.gbMain.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
            this.gbMain.Size = new System.Drawing.Size(686, 367);
            this.gbMain.TabIndex = 8;
            this.gbMain.TabStop = false;
            this.gbMain.Text = "选择";
            // 
            // grid1
            // 
            this.grid1.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.CheckedImage")));
            this.grid1.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid1.Font = new System.Drawing.Font("宋体", 10F);
            this.grid1.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid1.Location = new System.Drawing.Point(8, 74);
            this.grid1.Name = "grid1";
            this.grid1.Rows = 2;
            this.grid1.Size = new System.Drawing.Size(670, 268);
            this.grid1.TabIndex = 9;
            this.grid1.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid1.UncheckedImage")));
            // 
            // txSqlx
            // 
            this.txSqlx.BackColor = System.Drawing.SystemColors.Window;
            this.txSqlx.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txSqlx.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txSqlx.Font = new System.Drawing.Font("宋体", 11F);
            this.txSqlx.Location = new System.Drawing.Point(8, 342);
            this.txSqlx.Name = "txSqlx";
            this.txSqlx.ReadOnly = true;
            this.txSqlx.Size = new System.Drawing.Size(670, 17);
            this.txSqlx.TabIndex = 8;
            // 
            // toolNavi
            // 
            this.toolNavi.AddNewItem = null;
            this.toolNavi.AutoSize = false;
            this.toolNavi.BackgroundImage = global::Normetro.Frame.WinUI.Properties.Resources.white;
            this.toolNavi.CountItem = null;
            this.toolNavi.DeleteItem = null;
            this.toolNavi.Font = new System.Drawing.Font("宋体", 10F);
            this.toolNavi.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolNavi.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolSelAll,
            this.toolFirst,
            this.toolPrev,
            this.bindingNavigatorSeparator,
            this.toolPage,
            this.bindingNavigatorSeparator1,
            this.toolNext,
            this.toolLast,
            this.bindingNavigatorSeparator2,
            this.toolPageSize,
            this.toolStripSeparator1,
            this.toolSum,
            this.toolStripSeparator2,
            this.toolRefresh,
            this.toolStripSeparator3,
            this.txQty,
            this.btQty,
            new System.Windows.Forms.ToolStripSeparator(),
            this.btBatch});
            this.toolNavi.Location = new System.Drawing.Point(8, 49);
            this.toolNavi.MoveFirstItem = this.toolFirst;
            this.toolNavi.MoveLastItem = this.toolLast;
            this.toolNavi.MoveNextItem = this.toolNext;
            this.toolNavi.MovePreviousItem = this.toolPrev;
            this.toolNavi.Name = "toolNavi";
            this.toolNavi.PositionItem = this.toolPage;
            this.toolNavi.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolNavi.Size = new System.Drawing.Size(670, 25);
            this.toolNavi.TabIndex = 7;
            this.toolNavi.Text = "bindingNavigator1";
            // 
            // toolSelAll
            // 
            this.toolSelAll.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.toolSelAll.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolSelAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolSelAll.Name = "toolSelAll";
            this.toolSelAll.Size = new System.Drawing.Size(50, 22);
            this.toolSelAll.Text = Func.StrConv("全选");
            // 
            // toolFirst
            // 
            this.toolFirst.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolFirst.Image = ((System.Drawing.Image)(resources.GetObject("toolFirst.Image")));
            this.toolFirst.Name = "toolFirst";
            this.toolFirst.RightToLeftAutoMirrorImage = true;
            this.toolFirst.Size = new System.Drawing.Size(23, 22);
            this.toolFirst.Text = "移到第一条记录";
            // 
            // toolPrev
            // 
            this.toolPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolPrev.Image = ((System.Drawing.Image)(resources.GetObject("toolPrev.Image")));
            this.toolPrev.Name = "toolPrev";
            this.toolPrev.RightToLeftAutoMirrorImage = true;
            this.toolPrev.Size = new System.Drawing.Size(23, 22);
            this.toolPrev.Text = "移到上一条记录";
            // 
            // bindingNavigatorSeparator
            // 
            this.bindingNavigatorSeparator.Name = "bindingNavigatorSeparator";
            this.bindingNavigatorSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // toolPage
            // 
            this.toolPage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.toolPage.AccessibleName = "位置";
            this.toolPage.AutoSize = false;
            this.toolPage.Name = "toolPage";
            this.toolPage.Size = new System.Drawing.Size(30, 21);
            this.toolPage.Text = "0";
            this.toolPage.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolPage.ToolTipText = "当前位置";
            // 
            // bindingNavigatorSeparator1
            // 
            this.bindingNavigatorSeparator1.Name = "bindingNavigatorSeparator1";
            this.bindingNavigatorSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolNext
            // 
            this.toolNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolNext.Image = ((System.Drawing.Image)(resources.GetObject("toolNext.Image")));
            this.toolNext.Name = "toolNext";
            this.toolNext.RightToLeftAutoMirrorImage = true;
            this.toolNext.Size = new System.Drawing.Size(23, 22);
            this.toolNext.Text = "移到下一条记录";
            // 
            // toolLast
            // 
            this.toolLast.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolLast.Image = ((System.Drawing.Image)(resources.GetObject("toolLast.Image")));
            this.toolLast.Name = "toolLast";
            this.toolLast.RightToLeftAutoMirrorImage = true;
            this.toolLast.Size = new System.Drawing.Size(23, 22);
            this.toolLast.Text = "移到最后一条记录";
            // 
            // bindingNavigatorSeparator2
            // 
            this.bindingNavigatorSeparator2.Name = "bindingNavigatorSeparator2";
            this.bindingNavigatorSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolPageSize
            // 
            this.toolPageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolPageSize.Name = "toolPageSize";
            this.toolPageSize.Size = new System.Drawing.Size(75, 25);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolSum
            // 
            this.toolSum.BackColor = System.Drawing.SystemColors.Window;
            this.toolSum.Name = "toolSum";
            this.toolSum.Size = new System.Drawing.Size(189, 22);
            this.toolSum.Text = "共有 0 条信息，当前 0/0 页";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolRefresh
            // 
            this.toolRefresh.Image = global::Normetro.Frame.WinUI.Properties.Resources.refresh;
            this.toolRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolRefresh.Name = "toolRefresh";
            this.toolRefresh.Size = new System.Drawing.Size(55, 22);
            this.toolRefresh.Text = Const.Refresh;
            // 
            // toolAct
            // 
            this.toolAct.AutoSize = false;
            this.toolAct.BackColor = System.Drawing.SystemColors.Window;
            this.toolAct.Font = new System.Drawing.Font("宋体", 10F);
            this.toolAct.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolAct.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btSearch,
            this.toolStripButton3,
            this.btContinue,
            this.btOK,
            this.toolStripSeparator5,
            this.btClose});
            this.toolAct.Location = new System.Drawing.Point(8, 19);
            this.toolAct.Name = "toolAct";
            this.toolAct.Size = new System.Drawing.Size(670, 30);
            this.toolAct.TabIndex = 2;
            this.toolAct.Text = "tools";
            // 
            // btSearch
            // 
            this.btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            this.btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(55, 27);
            this.btSearch.Text = Const.Search;
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Size = new System.Drawing.Size(6, 30);
            // 
            // btContinue
            // 
            this.btContinue.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btContinue.Image = global::Normetro.Frame.WinUI.Properties.Resources._unchecked;
            this.btContinue.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btContinue.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btContinue.Name = "btContinue";
            this.btContinue.Size = new System.Drawing.Size(78, 27);
            this.btContinue.Text = Const.Continue;
            // 
            // btOK
            // 
            this.btOK.Image = global::Normetro.Frame.WinUI.Properties.Resources.ok;
            this.btOK.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(55, 27);
            this.btOK.Text = "确定";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 30);
            // 
            // btClose
            // 
            this.btClose.AutoSize = false;
            this.btClose.Image = global::Normetro.Frame.WinUI.Properties.Resources.close;
            this.btClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(59, 27);
            this.btClose.Text = "关闭";
            // 
            // plSearch
            // 
            this.plSearch.AutoSize = true;
            this.plSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.plSearch.Location = new System.Drawing.Point(8, 19);
            this.plSearch.Name = "plSearch";
            this.plSearch.Size = new System.Drawing.Size(670, 0);
            this.plSearch.TabIndex = 0;
            // 
            // grid2
            // 
            this.grid2.CheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid2.CheckedImage")));
            this.grid2.Cols = 3;
            this.grid2.DefaultFont = new System.Drawing.Font("宋体", 9F);
            this.grid2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid2.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.grid2.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.grid2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.grid2.Location = new System.Drawing.Point(0, 30);
            this.grid2.Name = "grid2";
            this.grid2.Rows = 2;
            this.grid2.Size = new System.Drawing.Size(167, 310);
            this.grid2.TabIndex = 10;
            this.grid2.UncheckedImage = ((System.Drawing.Bitmap)(resources.GetObject("grid2.UncheckedImage")));
            // 
            // userWait1
            // 
            this.userWait1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.userWait1.BackColor = System.Drawing.Color.Transparent;
            this.userWait1.Location = new System.Drawing.Point(0, 0);
            this.userWait1.Name = "userWait1";
            this.userWait1.Padding = new System.Windows.Forms.Padding(25);
            this.userWait1.Size = new System.Drawing.Size(689, 370);
            this.userWait1.TabIndex = 9;
            this.userWait1.Visible = false;
            // 
            // plChild
            // 
            this.plChild.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plChild.Location = new System.Drawing.Point(8, 19);
            this.plChild.Name = "plChild";
            this.plChild.Size = new System.Drawing.Size(673, 343);
            this.plChild.TabIndex = 11;
            // 
            // txQty
            // 
            this.txQty.AccessibleName = "数量";
            this.txQty.AutoSize = false;
            this.txQty.Name = "txQty";
            this.txQty.Size = new System.Drawing.Size(30, 21);
            this.txQty.Text = "1";
            this.txQty.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txQty.ToolTipText = "数量";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // btQty
            // 
            this.btQty.Image = global::Normetro.Frame.WinUI.Properties.Resources.equalizer;
            this.btQty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btQty.Name = "btQty";
            this.btQty.Size = new System.Drawing.Size(83, 22);
            this.btQty.Text = "统一设置";
            this.btQty.Click += new System.EventHandler(this.btQty_Click);
            // 
            // btBatch
            // 
            this.btBatch.Image = global::Normetro.Frame.WinUI.Properties.Resources.equalizer;
            this.btBatch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btBatch.Name = "btBatch";
            this.btBatch.Size = new System.Drawing.Size(22, 22);
            this.btBatch.Text = Func.StrConv("批量设置");
            this.btBatch.Click += new System.EventHandler(this.btBatch_Click);
            // 
            // BusDtRef
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(7, 16);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(692, 373);
            this.Controls.Add(this.gbMain);
            this.Controls.Add(this.userWait1);
            this.Controls.Add(this.plChild);
            this.Font = new System.Drawing.Font("宋体", 10F);
            this.Name = "BusDtRef";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Text = "配码明细引用";
            this.gbMain.ResumeLayout(false);
            this.gbMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.toolNavi)).EndInit();
            this.toolNavi.ResumeLayout(false);
            this.toolNavi.PerformLayout();
            this.toolAct.ResumeLayout(false);
            this.toolAct.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private System.Windows.Forms.GroupBox gbMain;
        private FlexCell.Grid grid1;
        private System.Windows.Forms.TextBox txSqlx;
        private System.Windows.Forms.BindingNavigator toolNavi;
        private System.Windows.Forms.ToolStripButton toolFirst;
        private System.Windows.Forms.ToolStripButton toolPrev;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator;
        private System.Windows.Forms.ToolStripTextBox toolPage;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator1;
        private System.Windows.Forms.ToolStripButton toolNext;
        private System.Windows.Forms.ToolStripButton toolLast;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator2;
        private System.Windows.Forms.ToolStripComboBox toolPageSize;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel toolSum;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolRefresh;
        private System.Windows.Forms.ToolStrip toolAct;
        private System.Windows.Forms.ToolStripButton btSearch;
        private System.Windows.Forms.ToolStripSeparator toolStripButton3;
        private System.Windows.Forms.ToolStripButton btClose;
        private System.Windows.Forms.ToolStripButton btContinue;
        private System.Windows.Forms.ToolStripButton btOK;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private UserWait userWait1;
        private FlexCell.Grid grid2;
        private System.Windows.Forms.ToolStripButton toolSelAll;
        private System.Windows.Forms.Panel plChild;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripTextBox txQty;
        private System.Windows.Forms.ToolStripButton btQty;
        private System.Windows.Forms.ToolStripButton btBatch;
        private System.Windows.Forms.Panel plSearch;
    }
}
