/*
 * Edits one document's per-store transfer quantities, one style at a time: the left list shows
 * styles from dtStyle, and a click loads that style's detail lines into the cached dtTable and
 * dtTable2 and draws them on the matrix tab. btSearch.Tag switches between condition mode (header
 * panels unlocked, caches cleared) and data mode (style list loaded, matrix editable). Edits in
 * the matrix go straight into dtTable through grid_CellChange, and OnSave sends the current
 * style's lines to the server before the selection or the mode changes. The other two tabs show
 * read-only report grids. CreateGrid has to run before ShowItems, and OnSave has to succeed before
 * selGuid changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Normetro.Frame.Common;
using FlexCell;
using Column = FlexCell.Column;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 总部配货分配
    /// </summary>
    public class BusTranZZ : UserBase, ISubItem
    {
        protected TabControl tabControl1;
        protected TabPage tabPage1;
        protected Panel panel1;
        protected Grid gridStyle2;
		protected Button btSearch;
        protected TabPage tabPage2;
        protected Grid grid;
        protected Cell cell;
        protected Column column;
        protected Range range;
        protected DataTable dtStyle;
        protected DataTable dtTable;
		protected DataTable dtTable2;
        /// <summary>
        /// ID of the style whose detail is in the matrix. 0 means none: FillData then shows an
        /// empty grid and OnSave has nothing to send.
        /// </summary>
        protected int selGuid = 0;
        /// <summary>
        /// Count of four-row store blocks written so far by FillData. CurRow works out the first
        /// row of the next block from it.
        /// </summary>
        protected int iStore;
        /// <summary>
        /// Size IDs mapped to display names in size-column order, so index i is grid column i + 3.
        /// FillData rebuilds it, and CountRow, CountCol and grid_DoubleClick read it.
        /// </summary>
        protected FixedList sizes;
        protected String sorts;
        /// <summary>
        /// Background colours for the 可配, 销量, 订剩 and 调出 rows, in that order, filled by OnLoad from
        /// a status list.
        /// </summary>
        protected Color[] clrs = new Color[4];
        protected String theme, qtyPre, qtyLeft, qtyDest;
        protected bool rationType;
        /// <summary>
        /// Tells ShowInfo how to handle a quantity above 可配: 1 asks, 2 warns, any other value
        /// allows it. OnLoad replaces the default with a system setting.
        /// </summary>
        protected int sysStock = 1;
        protected Panel plStyle;
        protected TextBox txStyle;
        protected CheckBox chkQty;
        private Splitter splitter1;
        private TabPage tabPage3;
        protected Button btExport;
        protected Label txBatchQty;
        protected CheckBox chCond;
        protected CheckBox chkLeft;
        protected CheckBox chkStock;

        public BusTranZZ()
        {
            InitializeComponent();
        }

        protected void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkQty = new System.Windows.Forms.CheckBox();
            this.chkStock = new System.Windows.Forms.CheckBox();
			this.btSearch = new System.Windows.Forms.Button();
            this.plStyle = new System.Windows.Forms.Panel();
            this.txStyle = new System.Windows.Forms.TextBox();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.chkLeft = new System.Windows.Forms.CheckBox();
            this.chCond = new System.Windows.Forms.CheckBox();
            this.btExport = new System.Windows.Forms.Button();
            this.txBatchQty = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.plStyle.SuspendLayout();
            this.SuspendLayout();
            this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Font = new System.Drawing.Font("宋体", 11F);
            this.tabControl1.Location = new System.Drawing.Point(170, 4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(767, 496);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 28);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(759, 464);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "按条码";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 28);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(759, 464);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "按店仓";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.panel1.Controls.Add(this.txBatchQty);
			this.panel1.Controls.Add(this.btExport);
            this.panel1.Controls.Add(this.chCond);
            this.panel1.Controls.Add(this.chkLeft);
            this.panel1.Controls.Add(this.chkQty);
            this.panel1.Controls.Add(this.chkStock);
			this.panel1.Controls.Add(this.btSearch);
            this.panel1.Location = new System.Drawing.Point(397, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(415, 24);
            this.panel1.TabIndex = 2;
            // 
            // chkQty
            // 
            this.chkQty.AutoSize = true;
            this.chkQty.Checked = true;
            this.chkQty.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkQty.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkQty.Location = new System.Drawing.Point(142, 0);
            this.chkQty.Name = "chkQty";
            this.chkQty.Size = new System.Drawing.Size(72, 24);
            this.chkQty.TabIndex = 4;
            this.chkQty.Text = "显示销量";
            this.chkQty.UseVisualStyleBackColor = true;
            this.chkQty.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chkStock
            // 
            this.chkStock.AutoSize = true;
            this.chkStock.Checked = true;
            this.chkStock.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStock.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkStock.Location = new System.Drawing.Point(70, 0);
            this.chkStock.Name = "chkStock";
            this.chkStock.Size = new System.Drawing.Size(72, 24);
            this.chkStock.TabIndex = 3;
            this.chkStock.Text = "显示可配";
            this.chkStock.UseVisualStyleBackColor = true;
            this.chkStock.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // btSearch
            // 
            this.btSearch.Dock = System.Windows.Forms.DockStyle.Left;
            this.btSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btSearch.Location = new System.Drawing.Point(0, 0);
            this.btSearch.Name = "btSearch";
            this.btSearch.Size = new System.Drawing.Size(70, 24);
            this.btSearch.TabIndex = 0;
            this.btSearch.Text = "btSearch";
            this.btSearch.UseVisualStyleBackColor = true;
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
            // 
            // plStyle
            // 
            this.plStyle.Controls.Add(this.txStyle);
            this.plStyle.Dock = System.Windows.Forms.DockStyle.Left;
            this.plStyle.Location = new System.Drawing.Point(0, 4);
            this.plStyle.Name = "plStyle";
            this.plStyle.Size = new System.Drawing.Size(170, 496);
            this.plStyle.TabIndex = 3;
            // 
            // txStyle
            // 
            this.txStyle.Dock = System.Windows.Forms.DockStyle.Top;
            this.txStyle.Location = new System.Drawing.Point(0, 0);
            this.txStyle.Name = "txStyle";
            this.txStyle.Size = new System.Drawing.Size(170, 21);
            this.txStyle.TabIndex = 0;
            this.txStyle.TextChanged += new System.EventHandler(this.txStyle_TextChanged);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(170, 4);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 496);
            this.splitter1.TabIndex = 5;
            this.splitter1.TabStop = false;
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(4, 28);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(759, 464);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "按类别";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // chkLeft
            // 
            this.chkLeft.AutoSize = true;
            this.chkLeft.Checked = true;
            this.chkLeft.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.chkLeft.Location = new System.Drawing.Point(214, 0);
            this.chkLeft.Name = "chkLeft";
            this.chkLeft.Size = new System.Drawing.Size(72, 24);
            this.chkLeft.TabIndex = 9;
            this.chkLeft.Text = "显示订剩";
            this.chkLeft.UseVisualStyleBackColor = true;
            this.chkLeft.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // chCond
            // 
            this.chCond.AutoSize = true;
            this.chCond.Checked = true;
            this.chCond.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chCond.Dock = System.Windows.Forms.DockStyle.Left;
            this.chCond.Location = new System.Drawing.Point(286, 0);
            this.chCond.Name = "chCond";
            this.chCond.Size = new System.Drawing.Size(72, 24);
            this.chCond.TabIndex = 10;
            this.chCond.Text = "显示条件";
            this.chCond.UseVisualStyleBackColor = true;
            this.chCond.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
            // 
            // btExport
            // 
            this.btExport.Dock = System.Windows.Forms.DockStyle.Left;
            this.btExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btExport.Location = new System.Drawing.Point(358, 0);
            this.btExport.Name = "btExport";
            this.btExport.Size = new System.Drawing.Size(45, 24);
            this.btExport.TabIndex = 11;
            this.btExport.Text = "btExport";
            this.btExport.UseVisualStyleBackColor = true;
            this.btExport.Click += new System.EventHandler(this.btExport_Click);
            // 
            // txBatchQty
            // 
            this.txBatchQty.Dock = System.Windows.Forms.DockStyle.Left;
            this.txBatchQty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.txBatchQty.Location = new System.Drawing.Point(403, 0);
            this.txBatchQty.Name = "txBatchQty";
            this.txBatchQty.Size = new System.Drawing.Size(45, 24);
            this.txBatchQty.AutoSize = true;
            this.txBatchQty.TabIndex = 12;
            this.txBatchQty.Text = "";
            this.txBatchQty.ForeColor = Color.Red;
            this.txBatchQty.DoubleClick += new System.EventHandler(this.txBatchQty_DoubleClick); 

            // 
            // BusTranZZ
            // 
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.plStyle);
            this.Name = "BusTranZZ";
            this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.Size = new System.Drawing.Size(937, 500);
            this.tabControl1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.plStyle.ResumeLayout(false);
            this.plStyle.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The grids are created before ShowItems runs, because ShowItems goes on to FilleStyle or
        /// ClearData, which both use them. The colours are taken in status-list order into the four
        /// slots of clrs.
        /// </summary>
        public override void OnLoad()
        {
            this.btExport.Text = "导出"; 
            this.btSearch.Text = "查询";
            this.sysStock = FM.GetSysInt(4002);
            int i = 0;
            foreach (StatusDt st in Func.UI.FM.Statuses[57].StatusDts)
                this.clrs[i++] = Color.FromArgb( st.StatusColor);
            // With no AcceptButton, pressing Enter while editing a grid cell does not press a
            // default button on the form.
            this.Form.AcceptButton = null;

            this.CreateGrid();
            this.ShowItems();
        }

        /// <summary>
        /// The value in flag is the new mode: true is condition mode and false is data mode.
        /// Leaving data mode first runs OnSave while Tag still says data mode. If that save fails,
        /// Tag is left unchanged and nothing else happens.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                bool flag = !Func.ConvertFlg(this.btSearch.Tag);
                if (flag && !this.OnSave()) return;
                this.btSearch.Tag = flag;

                if (!flag) /// 确定保存退出
                {
					this.DataEdit.B.DoSave(delegate // 保存所有页面数据
                    {
						// flag is false here, so every panel control except btSearch is enabled,
						// and the data loads only after the document save has finished.
						foreach (Control ctl in this.panel1.Controls)
                            if (!ctl.Equals(this.btSearch))
                                ctl.Enabled = !flag;
                        this.ShowItems();
                    });
                }
                else
                {
					// flag is true here, so the checkboxes, the export button and the batch label
					// are disabled while the conditions are being edited.
					foreach (Control ctl in this.panel1.Controls)
                        if (!ctl.Equals(this.btSearch))
                            ctl.Enabled = !flag;
                    this.ShowItems();
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        private void ShowItems() { ShowItems(true); }

        /// <summary>
        /// With changeStyle false, only the panel locking and layout are applied again (used by the
        /// 显示条件 checkbox). Data is neither reloaded nor cleared. The button reads 查询 in condition
        /// mode and 重新查询 in data mode.
        /// </summary>
        private void ShowItems(bool changeStyle)
        {
            try
            {
                Builder builder = this.DataEdit.B;
                bool flag = Func.ConvertFlg(this.btSearch.Tag);
                this.btSearch.Text = flag ? "查询" : "重新查询";
                foreach (PanelEx p in builder._editPanels)                     // 重新锁定及解锁所有局部表单
                    if (p.C.HasPermis(PermisType.ModifyDisp))
                    {
                        // Panels marked ProcAlways keep their enabled state in both modes.
                        if ( ! p.C.ProcAlways) p.Control.Enabled = flag;
                    }

                // The header and footer panels are hidden only in data mode with 显示条件 unchecked;
                // the control then fills the form. Otherwise it docks at the top with the height
                // given by SubItem.ColWidth.
                builder._plTop.Visible = builder._plBtm.Visible = ( flag ) || ( chCond.Checked );
                if (builder._plTop.Visible)
                {
                    this.Dock = DockStyle.Top;
                    this.AutoSize = false;
                    this.Height = builder.T.SubItem.ColWidth;
                }
                else
                    this.Dock = DockStyle.Fill;

                if (changeStyle)         // 重新绑定该页面数据
                {
                    // Data mode reloads the style list. Condition mode calls ClearData, so the
                    // cached detail and the selection are dropped and fetched again after the next
                    // query.
                    if (!flag)
                    {
                        DataSet ds = null;
                        // The query runs through UserWait. The second delegate uses its result,
                        // and the empty filter makes Select return every style row.
                        UserWait.RunAync(delegate
                        {
                            ds = this.Form.DB.ExecuteTrans("BusTranZZ_Get",   // 获取该表所有主数据
                            /*@ID*/this.DataEdit.ItemId);
                        }, delegate
                        {
                            this.dtStyle = ds.Tables[0];
                            this.FilleStyle( "");
                        });
                    }
                    else ClearData();
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        private void CreateGrid()
        {
            // 款号
            Builder builder = new Builder();
            // In the style list, column 0 is the fixed ID column that gridStyle2_Click and
            // EnterRow read. The frozen bottom row holds the total line written by FilleStyle.
            this.gridStyle2 = builder.CreateGrid(true, new Grid());
            this.gridStyle2.MultiSelect = false;
            this.gridStyle2.AllowUserSort = false;
            this.gridStyle2.Locked = true;
            this.gridStyle2.Click += new Grid.ClickEventHandler(this.gridStyle2_Click);
			this.gridStyle2.EnterRow += new Grid.EnterRowEventHandler( this.gridStyle2_EnterRow);
            this.gridStyle2.Dock = DockStyle.Fill;
            this.gridStyle2.Column(0).Width = 40;
            this.gridStyle2.Rows = 1;
            this.gridStyle2.Cols = 6;
            this.gridStyle2.FixedCols = 1;
            this.gridStyle2.FrozenBottomRows = 1;
            this.gridStyle2.Cell(0, 1).Text = "款号";
            this.gridStyle2.Cell(0, 2).Text = "颜色"; 
            this.gridStyle2.Cell(0, 3).Text = "品类";
            this.gridStyle2.Cell(0, 4).Text = "品名"; 
            this.gridStyle2.Cell(0, 5).Text = "标准价"; 
            this.gridStyle2.Column(1).Width = 80;
            this.gridStyle2.Column(2).Width = 60;
            this.gridStyle2.Column(3).Width = 60;
            this.gridStyle2.Column(4).Width = 120;
            this.gridStyle2.Column(5).Width = 80;
            this.gridStyle2.Column(1).Locked = true;
            this.gridStyle2.Column(2).Locked = true;
            this.gridStyle2.Column(3).Locked = true;
            this.gridStyle2.Column(4).Locked = true;
            this.gridStyle2.Column(5).Locked = true;
            this.gridStyle2.Column(5).Alignment = AlignmentEnum.GeneralNumber;
            this.gridStyle2.Column(5).FormatString = "0.00";
            this.gridStyle2.ScrollBars = ScrollBarsEnum.Both;
            this.plStyle.Controls.Add(this.gridStyle2);
            this.plStyle.Controls.Add(this.txStyle);

            // 店仓
            this.grid = builder.CreateGrid(false, new Grid());
            this.grid.Name = "Matrix";
            this.grid.Dock = DockStyle.Fill;
            this.grid.Locked = false;
            this.grid.AllowUserSort = false;
            // A width of 0 hides column 0, which this grid leaves empty.
            this.grid.Column(0).Width = 0;
            this.grid.Rows = 1;
            this.grid.Cols = 3;
            this.grid.Row(0).Height = 30;
            
            string[] txs = { "店仓", "尺寸" }; 
            short[] sts = { 120, 50 };
            for (int i = 0; i < txs.Length; i++)
            {
                this.grid.Cell(0, i + 1).Text = txs[i];
                this.grid.Column(i + 1).Width = sts[i];
                this.grid.Column(i + 1).Alignment = AlignmentEnum.GeneralText;
            }
            this.grid.Column(2).Locked = true;
            this.grid.FixedCols = 0;
            // Freezing two columns keeps the store and label columns in view while the size and
            // info columns scroll.
            this.grid.FrozenCols = 2;
            this.grid.DoubleClick += new Grid.DoubleClickEventHandler(grid_DoubleClick);
            this.grid.CellChange += new Grid.CellChangeEventHandler(grid_CellChange);
            this.grid.KeyDown += new Grid.KeyDownEventHandler(grid_KeyDown);
            this.tabPage1.Controls.Add(this.grid);
        }

		private void gridStyle2_EnterRow(object Sender, Grid.EnterRowEventArgs e)
		{
			int row = this.gridStyle2.ActiveCell.Row;
            // The dtStyle row is looked up by the ID held in column 0 of the grid row.
            if (row > 0)
            {
                DataRow[] drs = this.dtStyle.Select("ID=" + Func.ConvertInt(this.gridStyle2.Cell(row, 0).Text));
                // Only the first matching style row goes to SetImage. With no match, SetImage is
                // not called.
                if (drs.Length > 0) FormMain.Instance.SetImage( drs[0]);
            }
		}

		/// <summary>
		/// Lets the user edit the comma-separated batch values by hand; those values are pasted
		/// into a 调出 row by grid_DoubleClick. If the dialog is cancelled, the text stays as it was.
		/// </summary>
		private void txBatchQty_DoubleClick(object sender, EventArgs e)
		{
			InputBox mfb = new InputBox();
			mfb.Label = "修改整存数据"; 
			mfb.Value = txBatchQty.Text;
			if (mfb.Open())
			{
				this.txBatchQty.Text = mfb.Value;
			}
		}

        /// <summary>
        /// Store blocks start at row 1 and have four rows each, so row % 4 gives the row type: 1
        /// 可配, 2 销量, 3 订剩, 0 调出. Only a double-click in the row-total column does anything, and a
        /// 销量 row is ignored.
        /// </summary>
        private void grid_DoubleClick( object Sender, EventArgs e) //处理混装
        {
            try
            {
                int row = this.grid.ActiveCell.Row;
                int rel = row % 4;
                if (grid.ActiveCell.Col == sizes.Count + 3)
                {
                    if(rel == 1 || rel == 3) //批量/混装
                    {
                        List<string> arr = new List<string>(); 
                        int qty;
                        for ( int i = 3 ; i < sizes.Count + 3 ; i ++ )
                        {
                            string val = grid.Cell( row, i).Text;
                            qty = Func.ConvertInt( val);
                            //交换
                            if (rel == 3) qty = - qty;
                            // The cell gets focus before its text is set because grid_CellChange
                            // works on ActiveCell. The new text then passes through that handler,
                            // which writes Qty into dtTable, checks it against 可配 and updates the
                            // totals.
                            grid.Cell( row+4-rel, i).SetFocus();
                            grid.Cell( row + 4 - rel, i).Text = qty == 0 ? "" : qty.ToString();
                            arr.Add( ( -qty).ToString());
			            }
                        this.txBatchQty.Text = Func.Join(arr);
                    }
                    else if(rel ==0) //批量/混装
                    {
                        // The 调出 row takes the batch values position by position. A "0" or a
                        // missing entry leaves the cell empty, and the same SetFocus step sends
                        // each value through grid_CellChange.
                        string[] arr = this.txBatchQty.Text.Split(',');
                        for(int i = 0 ; i < sizes.Count ; i ++)
                        {
                            grid.Cell( row, i+3).SetFocus();
                            grid.Cell( row, i+3 ).Text = (arr.Length > i && arr[i] != "0") ? arr[i] : "" ;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
            finally { }
        }

		private void grid_KeyDown( object Sender, KeyEventArgs e)
		{
			// Key handling goes to the shared BusRation helper, with fixed arguments.
			BusRation.Grid_KeyDown(this.grid,e,3,16);
		}

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Tab 0 redraws the matrix from the cached tables. Tabs 1 and 2 query the server again
			// on every visit, with Type 1 or 2.
			switch (tabControl1.SelectedIndex)
			{
				case 0:
					FillData();
					break;
				case 1:
					FillRpt(1);
					break;
				case 2:
					FillRpt(2);
					break;
			}
		}

		/// <summary>
		/// Result table 0 gives the column captions (field 0) and widths (field 1); table 1 gives
		/// the data rows. Each tab builds its grid only on its first visit. Later visits reuse
		/// Controls[0] and only refill the rows, so the column layout from the first query stays.
		/// </summary>
		private void FillRpt(int type)
		{
			DataSet ds = this.Form.DB.ExecuteTransMT( "BusTranZZ_Rpt", 2,
			/*@ID*/this.DataEdit.ItemId,/*@Type*/type);
			Grid g;

			int col;
			if (this.tabControl1.SelectedTab.Controls.Count == 0)
			{
				Builder builder = new Builder();
				g = builder.CreateGrid(false, new Grid());
				g.Name = "List";
				g.Dock = DockStyle.Fill;
				g.Locked = true;
				g.AllowUserSort = false;
				g.Column(0).Width = 0;
				g.Rows = 1;
				g.Row(0).Height = 30;
				// One grid column per caption row, plus the hidden column 0.
				g.Cols = ds.Tables[0].Rows.Count + 1;
				col = 0;
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					g.Cell(0, ++col).Text = dr[0].ToString();
					g.Column(col).Width = Func.ConvertShort(dr[1], 0);
					g.Column(col).Alignment = AlignmentEnum.GeneralText;
				}
				g.FixedCols = 0;
				g.FrozenCols = 1;
				this.tabControl1.SelectedTab.Controls.Add(g);
			}
			g = (Grid)this.tabControl1.SelectedTab.Controls[0];
			g.AutoRedraw = false;
			// Data rows start at grid row 1, and result column j goes to grid column j + 1.
			g.Rows = ds.Tables[1].Rows.Count + 1;
			col = 0;
			foreach (DataRow dr in ds.Tables[1].Rows)
			{
				col++;
				for (int j = 0; j < ds.Tables[1].Columns.Count; j++)
					g.Cell(col, j + 1).Text = dr[j].ToString();
			}
			g.AutoRedraw = true;
			g.Refresh();
		}

        private void FillAttrib()
        {
        }

        /// <summary>
        /// Setting Rows to 1 first removes the old rows. The grid is then sized for the header, one
        /// row per matching style and the total row. For example, three matches give Rows = 5, and
        /// row 4 reads 合计：3.
        /// </summary>
        private void FilleStyle( string filter)
        {
            this.gridStyle2.AutoRedraw = false;
            DataRow[] drs = this.dtStyle.Select(filter);  
            this.gridStyle2.Rows = 1;
            this.gridStyle2.Rows = drs.Length + 2;
            int row = 0;
            foreach (DataRow dr in drs)
            {
                row++;
                this.gridStyle2.Cell(row, 0).Text = dr["ID"].ToString();    //id

                Cell cell1 = gridStyle2.Cell( row, 1);
                cell1.Text = dr["Style"].ToString();           //款号

                this.gridStyle2.Cell(row, 2).Text = dr["clrname"].ToString();  //颜色
                this.gridStyle2.Cell(row, 3).Text = dr["attribname"].ToString(); //品类
                this.gridStyle2.Cell(row, 4).Text = dr["StyleName"].ToString();  //品名
                this.gridStyle2.Cell(row, 5).Text = dr["DPrice"].ToString(); //吊牌价

                
                Cell cell2 = gridStyle2.Cell( row, 2 );
                // Styles whose detail is already cached are shown in black; the rest use
                // Const.DELETE until gridStyle2_Click loads them.
                Color c = Func.ConvertFlg( dr["Load"]) ? Const.BLACK : Const.DELETE;
                cell1.ForeColor = cell2.ForeColor = c;
            }
            this.gridStyle2.Cell(drs.Length + 1, 0).Text = "";
            this.gridStyle2.Cell(drs.Length + 1, 1).Text = "合计：" + drs.Length; 
            this.gridStyle2.Cell(drs.Length + 1, 1).ForeColor = Const.BLACK;
            this.gridStyle2.AutoRedraw = true;
            this.gridStyle2.Refresh();
        }

        private void gridStyle2_Click(object Sender, EventArgs e)
        {
            int row = this.gridStyle2.ActiveCell.Row;  
            int id = Func.ConvertInt(this.gridStyle2.Cell(row, 0).Text);
            // Clicking the style that is already selected does nothing. OnSave stores the previous
            // style's edits before selGuid changes. If it returns false (a failed save, or
            // condition mode), the selection stays as it was.
            if (this.selGuid == id) return;
            if (this.OnSave()) 
                this.selGuid = id;
            else return;

            try
            {
                // Only styles not yet loaded are fetched. Loaded ones are redrawn from the cached
                // tables.
                DataRow[] drs = this.dtStyle.Select( "Load=0 AND ID=" + id);
                if (drs.Length > 0)
                {
                    DataSet ds = null;
                    UserWait.RunAync(delegate
                     {
                         ds = this.Form.DB.ExecuteTransMT( "BusTranZZ_Get2", 2,    // 查询该行所有细码数据
                         /*@ID*/  this.DataEdit.ItemId, /*@SkuId*/ this.selGuid);
                     }, delegate
                     {
                         // Each style's detail is merged into the shared caches. AcceptChanges
                         // keeps the fetched rows from counting as edits in OnSave's GetChanges
                         // check.
                         if (this.dtTable == null) this.dtTable = ds.Tables[0]; else this.dtTable.Merge(ds.Tables[0]);
                         this.dtTable.AcceptChanges();
                         if (this.dtTable2 == null) this.dtTable2 = ds.Tables[1]; else this.dtTable2.Merge(ds.Tables[1]);
                         this.dtTable2.AcceptChanges();
                         this.FillData();
                         // Marking the row as loaded means later clicks on this style skip the
                         // server.
                         drs[0]["Load"] = 1;

                         Cell cell = this.gridStyle2.Cell( row, 1);
						 this.gridStyle2.Cell( row, 2).ForeColor = cell.ForeColor = Const.BLACK;
                     });
                }
                else
                    this.FillData();
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
                return;
            }
        }

        private void txStyle_TextChanged(object sender, EventArgs e)
        {
            // Builds the filter expression by putting the typed text into the format from
            // Func.StyleSearch, and runs it again against dtStyle on every keystroke.
            this.FilleStyle(string.Format(Func.StyleSearch(), this.txStyle.Text));
        }

        private void FillData()
        {
            // With no style selected, the matrix is reset to the bare header. While another tab is
            // showing, the matrix is not redrawn.
            if (this.selGuid == 0)
            {
                this.grid.Rows = 1;
                this.grid.Cols = 3;
            }
            else if (this.tabControl1.SelectedIndex == 0)
                FillData(this.grid);
        }

        /// <summary>
        /// Rows: header 0, then four rows per store (可配, 销量, 订剩, 调出), then the total row. Columns:
        /// hidden 0, store 1, label 2, sizes from 3 to 2 + n, the row total at 3 + n, then fifteen
        /// info columns.
        /// </summary>
        private void FillData(Grid grid)
        {
            string LineCol = "SizeCol";
            string SizeId = "SizeId";
            string SizeFName = "SizeFName";
		    string StoreCol = "StoreSort";  
            sizes = new FixedList();

            // Sizes are collected in SizeCol order. A SizeId that repeats is added once, so n is
            // the number of distinct sizes.
            DataRow[] drs = this.dtTable.Select("ID=" + this.selGuid, LineCol); 
            foreach (DataRow dr in drs)
            if (!sizes.ContainsKey(dr[SizeId]))
                sizes.Add(dr[SizeId], dr[SizeFName]);

            grid.AutoRedraw = false;
            grid.Rows = 1;
            grid.Cols = 3;

            // Four rows per detail line plus spare rows is an upper bound for the case where every
            // line is a new store. The unused rows are cut off after the loop.
            grid.Rows = drs.Length * 4 + 5;
            grid.Cols = 4 + sizes.Count;
            for (int i = 0; i < sizes.Count; i++)
            {
                column = grid.Column(3 + i);
                column.Mask = MaskEnum.SignedInteger;
				column.DecimalLength = 0;  
                column.FormatString = "0";
                // The width is doubled for any grid other than this.grid.
                column.Width = (short)(Func.Widths[2] * ((grid == this.grid) ? 1 : 2));
                column.Alignment = AlignmentEnum.GeneralNumber;
                cell = grid.Cell(0, 3 + i);
                cell.Text = sizes.Values[i].ToString(); 
                cell.WrapText = true;
                cell.Alignment = AlignmentEnum.GeneralText;
            }

            // Sorting by StoreSort first keeps each store's lines together. The block logic relies
            // on a store's lines being adjacent; otherwise that store gets a second block.
            drs = this.dtTable.Select("ID=" + this.selGuid, StoreCol + "," + LineCol);

            iStore = 0;
            string stoId = "";
            for (int i = 1; i <= 2;i++ )
                grid.Column(i).Locked = false;
            foreach ( DataRow dr in drs )
            {
                // CurRow is the first row of the next unused block. A new store opens a block
                // there and increases iStore; another line of the same store steps back 4 rows
                // into its block. Trace: first line, curRow 1, block rows 1–4, iStore 1. Same
                // store, curRow 5 − 4 = 1. Next store, block rows 5–8.
                int curRow = CurRow;
                int col = this.sizes.IndexOfKey(dr[SizeId]) + 3;
                string sId = dr["StoreId"].ToString();
                if (!stoId.Equals(sId))
                {
                    stoId = sId;
                    grid.Range(curRow, 1, curRow + 3, 1).Merge();
                    cell = grid.Cell(curRow, 1);
                    cell.WrapText = true;
                    grid.Cell(curRow, 2).Text = "可配";
                    grid.Cell(curRow + 1, 2).Text = "销量";
                    grid.Cell(curRow + 2, 2).Text = "订剩";
                    grid.Cell(curRow + 3, 2).Text = "调出";
                    this.iStore++;
                }
                else
                    curRow -= 4;
                grid.Cell(curRow, col).Text = dr["QtyCan"].ToString();
                grid.Cell(curRow, col).BackColor = this.clrs[0];
                grid.Cell(curRow + 1, col).Text = dr["QtyOut"].ToString();
                grid.Cell(curRow + 1, col).BackColor = this.clrs[1];
                grid.Cell(curRow + 2, col).Text = dr["QtyIn"].ToString();
                grid.Cell(curRow + 2, col).BackColor = this.clrs[2];
                cell = grid.Cell(curRow + 3, col);
                decimal val = Func.ConvertMoney( dr["Qty"]);
                cell.Text = val.Equals(0) ? "" : val.ToString();
                // The tag "StoreId,SkuId" is how grid_CellChange finds this cell's dtTable row.
                cell.Tag = dr["StoreId"] + "," + dr["SkuId"];
                // Const.REQUIRED marks a transfer-out quantity above 可配; otherwise the 调出 colour
                // is used.
                cell.BackColor = Func.ConvertMoney( dr["Qty"]) > Func.ConvertMoney( dr["QtyCan"]) ? Const.REQUIRED : this.clrs[3];
                cell.Locked = false;
            }

            // After the loop, CurRow is the row below the last block and becomes the total row;
            // setting Rows to r + 1 removes the spare rows.
            int r = CurRow;
            grid.Rows = r + 1;
            grid.Cell(r, 1).Text = "合 计"; 
            grid.Cell( r, 1).Alignment = AlignmentEnum.GeneralText;
            grid.Range( r, 1, r, 2).Merge();
            grid.FrozenBottomRows = 1;

            int c = grid.Cols;
            string[] hs = { "品类库存占比", "品类销售占比", "品类库销比", "周转天数", "最早调入日期", "最后调入日期", "调入汇总", "上货天数", "最后调出日期", "最早销售日期", "销售合计", "销售合计1", "订货量", "已配量", "剩余量" };
            short[] wts = { 90, 90, 90, 60, 90, 90, 80, 80, 90, 90, 80, 80, 60, 60, 60 }; 
            grid.Cols += hs.Length;
            // dtTable2 rows are read by position. Row k must belong to the k-th store block and
            // hold the fifteen info values from column index 2, in hs order, so there must be at
            // least iStore rows.
            DataRow[] rows = dtTable2.Select("ID=" + this.selGuid);
            for (int i = 0; i < iStore; i ++)
            {
                grid.Cell(i * 4 + 1, 1).Text = rows[i]["StoreFName"].ToString();
            }
            for (int i = 0; i < hs.Length; i++)
            {
                int j = c + i;
                grid.Cell(0, j).Text = hs[i];
                grid.Column(j).Width = wts[i];
                grid.Column(j).Locked = false;
                for (int k = 0; k < iStore; k++)
                {
                    // Each info value fills one cell merged over the four rows of its store block.
                    grid.Range(k * 4 + 1, j, k * 4 + 4, j).Merge();
                    grid.Range(k * 4 + 1, j, k * 4 + 4, j).Alignment = AlignmentEnum.GeneralText;
                    grid.Cell(k * 4 + 1, j).WrapText = true;
                    grid.Cell(k * 4 + 1, j).Text = Func.ConvertStr(rows[k][i + 2]);
                }
            }

            int x = 3 + sizes.Count;
            this.range = grid.Range(0, x, CurRow, x);
            this.range.FontBold = true;
            this.range.ForeColor = Color.Blue;
            this.range = grid.Range(r, 1, r, x);
            this.range.FontBold = true;
            this.range.ForeColor = Color.Blue;

            column = grid.Column(x);
            column.Width = 60;
            column.Locked = true;
            column.Alignment = AlignmentEnum.GeneralNumber;
            column.Mask = MaskEnum.SignedInteger;
            grid.Cell(0, x).Text = Func.StrConv("合计");
            column.FormatString = "0";

            for (int i = 1; i < grid.Rows; i++)
            {
                // Every row whose label is not 调出 is locked, including the total row, whose label
                // is empty. This must happen before CountCol, which sums only unlocked rows, so
                // the totals count only 调出 quantities.
                grid.Row(i).Locked = !grid.Cell(i, 2).Text.Equals("调出");
                CountRow(grid, i);
            }
            CountCol(grid, -1);

            // Columns 1 and 2 are locked again once the fill is done, so names and labels cannot
            // be edited.
            for(int i = 1; i <= 2;i++)
                grid.Column(i).Locked = true;
            grid.Row(r).Locked = true; 
            grid.Refresh();
            grid.AutoRedraw = true;
            grid.Focus();
            // Focus goes to the first unlocked size cell in row 4, the first store's 调出 row.
            for (int i = 0; i < sizes.Count; i++ )
                if (grid.Cell(4, i + 3) != null && !grid.Cell(4, i + 3).Locked)
                {
                    grid.Cell( 4, i + 3).SetFocus();
                    break;
                }
        }

        /// <summary>
        /// Adds up the row's size cells into the row-total column. Empty or unparsable text counts
        /// as 0.
        /// </summary>
        private void CountRow(Grid g, int row)
        {
            decimal tot = 0;
            int count = sizes.Count;
            for (int i = 0; i < count; i++)
                tot += Func.ConvertMoney(g.Cell(row, i + 3).Text, 0);
            g.Cell(row, count + 3).Text = tot.ToString();
        }

        /// <summary>
        /// Sums unlocked rows only, into the last grid row. A col of -1 recomputes every size
        /// column; any other value recomputes only that column. The grand-total column is always
        /// recomputed. For example, 调出 values 3 and 2 in the first size for two stores make the
        /// total row show 5.
        /// </summary>
        private void CountCol(Grid g, int col)
        {
            int count = sizes.Count;
            decimal tot = 0;
            decimal sum = 0;
            decimal[] cols = new decimal[count];
            int end = g.Rows - 1;
            for (int r = 1; r < g.Rows; r++)
                if (!g.Row(r).Locked)
                {
                    if (col == -1)
                        for (int i = 0; i < count; i++)
                            cols[i] += Func.ConvertMoney(g.Cell(r, i + 3).Text, 0);
                    else
                        tot += Func.ConvertMoney(g.Cell(r, col).Text, 0);
                    sum += Func.ConvertMoney(g.Cell(r, count + 3).Text, 0);
                }
            if (col == -1)
                for (int i = 0; i < count; i++)
                    g.Cell(end, i + 3).Text = cols[i].ToString();
            else
                g.Cell(end, col).Text = tot.ToString();
            g.Cell(end, count + 3).Text = sum.ToString();
        }

        private int CurRow
        {
            get { return iStore * 4 + 1; }
        }

        /// <summary>
        /// Drops both detail caches and the selection and empties the grids, so the next data-mode
        /// query fetches everything again. dtStyle is left as it is.
        /// </summary>
        private void ClearData()
        {
            this.dtTable = null;
            this.dtTable2 = null;
            if (this.gridStyle2 != null)
                this.gridStyle2.Rows = 1;
            if (this.grid != null)
            {
                this.grid.Rows = 1;
                this.grid.Cols = 3;
            }
            this.selGuid = 0;
        }

        private void grid_CellChange(object Sender, Grid.CellChangeEventArgs e)
        {
            Grid g = (Grid)Sender;
            // While AutoRedraw is off, changes are ignored. That covers FillData's fill and this
            // handler's own reset of the cell text, so the handler does not act on its own edits.
            if (!g.AutoRedraw) return;
            cell = g.ActiveCell;
            bool flag = true; // 是否可继续修改
            bool war = false; // 警告后保存背景色

            if (cell.Locked)   // 未修改
                return;

			decimal newVal = Func.ConvertMoney( cell.Text, 0);
            // The tag was set by FillData on every editable 调出 cell.
            string[] tag = cell.Tag.Split(',');
            int stoId = Func.ConvertInt(tag[0]);
            int skuId = Func.ConvertInt(tag[1]);
            // The row is found by store and SKU across every cached style, not by the selected
            // style's ID.
            DataRow[] drs = this.dtTable.Select("StoreId=" + stoId + " and SkuId=" + skuId);
            if (drs.Length == 0)
                return;
            DataRow dr = drs[0];                // 找到当前细码
            decimal canVal = Func.ConvertMoney( dr["QtyCan"]);      // 可配量
            decimal oldVal = Func.ConvertMoney( dr["Qty"]);         // 原配货量
            // The check runs only when the new value is positive and above 可配. For example, with
            // 可配 4, typing 6 in mode 1 asks the user. Yes stores 6 with the warning colour; No
            // puts the old value back.
            if (flag && newVal > canVal && newVal > 0) 
            {
                int style = sysStock;      
                string msg = "调出量 {0} 大于可配量 {1}";    
                object[] args = { newVal.ToString(), canVal.ToString() };
                flag = ShowInfo(ref war, style, msg, args);
            }

            g.AutoRedraw = false;
            // On rejection, the text is restored from the dtTable value and the row is left
            // unchanged.
            if (!flag)      
                cell.Text = oldVal.ToString();
            else
            {
                dr["Qty"] = newVal;
                cell.BackColor = war ? Const.REQUIRED : this.clrs[3];
                // Only the matrix grid's totals are recomputed, and only for the changed row and
                // column.
                if (g == this.grid)
                {
                    CountRow(g, e.Row);
                    CountCol(g, e.Col);
                }
            }
            g.AutoRedraw = true;
            g.Refresh();
        }

        /// <summary>
        /// Mode 1 asks and sets warn when the user agrees. Mode 2 returns the result of
        /// ShowWarning. Any other mode proceeds without setting warn.
        /// </summary>
        private bool ShowInfo(ref bool warn, int sys, string msg, params object[] args)
        {
            msg = string.Format(msg, args);
            if (sys == 1)
            {
                bool b = Form.ShowQuestion(msg + "，是否继续？");
                if (b) warn = true;
                return b;
            }
            else if (sys == 2)
                return Form.ShowWarning(msg);
            else
                return true;
        }

        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            // The 显示条件 checkbox only redoes the layout through ShowItems(false). The other three
            // strip the first two characters of their caption to get a row label (显示可配 gives 可配)
            // and show or hide every matrix row with that label.
            if (sender.Equals( this.chCond))
                this.ShowItems(false);
            else if (sender.Equals(this.chkQty) || sender.Equals(this.chkStock) || sender.Equals(this.chkLeft))
            {
                this.grid.AutoRedraw = false;

                for (int i = 1; i < this.grid.Rows; i++)
                    if (this.grid.Cell(i, 2).Text.Equals( chk.Text.Substring( 2)))
                        this.grid.Row(i).Visible = chk.Checked;
                this.grid.Refresh();
                this.grid.AutoRedraw = true;
            }
        }

        private void btExport_Click(object sender, EventArgs e)
        {
            try
            {
                // The file name is built from the local folder, theme, the tab caption and
                // Const.NOWEXT. The first control of the selected tab is exported and then opened.
                string file = Func.Local + this.theme + this.tabControl1.SelectedTab.Text + "_" + Const.NOWEXT + ".xls";
                ((Grid)this.tabControl1.SelectedTab.Controls[0]).ExportToExcel(file, true, true);
                Form.ProcessStart(file);
            }
            catch (Exception ex)
            {
                Form.ShowWarning(ex);
            }
        }

        /// <summary>
        /// The parent form as DataEdit. It supplies the document ItemId and the page builder.
        /// </summary>
        DataEdit DataEdit
        {
            get
            {
                return ((DataEdit)this.ParentForm);
            }
        }

        /// <summary>
        /// Saves only in data mode; condition mode returns false, which callers take as "do not
        /// proceed". Lines are sent only when a style is selected and dtTable has changes, and
        /// lines with Qty 0 are left out. For example, store 12, SKU 34, quantity 5 gives
        /// &lt;T&gt;&lt;R&gt;&lt;S&gt;12&lt;/S&gt;&lt;K&gt;34&lt;/K&gt;&lt;Q&gt;5&lt;/Q&gt;&lt;/R&gt;&lt;/T&gt;.
        /// Returns true when there is nothing to send. An exception is shown as a warning and
        /// returns false.
        /// </summary>
        public bool OnSave()
        {
            if ( ! Func.ConvertFlg( this.btSearch.Tag))
            {
                try
                {
                    if (this.selGuid != 0 && this.dtTable != null && this.dtTable.GetChanges() != null)   // 保存上一选项内容
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (DataRow dr in this.dtTable.Select("QTY<>0 AND ID=" + this.selGuid))
                            sb.AppendFormat("<R><S>{0}</S><K>{1}</K><Q>{2}</Q></R>",
                                dr["StoreId"], dr["SkuId"], dr["Qty"]);

                        this.Form.DB.ExecuteNonQuery("BusTranZZ_Set",  /*@ID*/this.DataEdit.ItemId, /*@SkuId*/this.selGuid, /*@Lines*/"<T>" + sb + "</T>" );
                        this.dtTable.AcceptChanges();                   // 把本地变化保存
                    }
                    return true;                                        
                }
                catch (Exception ex)
                {
                    Form.ShowWarning(ex);
                    return false;
                }
            }
            return false;
        }

    }
}
