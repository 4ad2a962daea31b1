/*
 * Lets the user enter transfer-out quantities per style, store and size for the item open in the
 * parent DataEdit form. The search button switches between two modes. In condition mode the
 * parent's edit panels are enabled and the grids are empty. In query mode the style list is loaded
 * from BusTranEx_Get into the left grid. Clicking a style first saves pending edits through
 * OnSave, fetches that style's rows once from BusTranEx_Get2 into the shared dtTable cache, and
 * lays them out with FillData in the active tab's matrix; edits in 调出 cells are checked against
 * the available quantity, written back to dtTable, totalled, and sent by OnSave to BusTranEx_Set
 * as XML.
 */
namespace Normetro.Frame.WinUI
{
	using System;
	using System.Data;
	using System.Text;
	using System.Drawing;
	using System.Windows.Forms;
	using FlexCell;
	using Column = FlexCell.Column;
	using System.Collections.Generic;
	using Normetro.Frame.Common;


	/// <summary>
	/// The mode lives in btSearch.Tag. A true flag means condition mode: the button reads 查询, the
	/// grids are empty and OnSave refuses to save. A false flag means query mode: the button reads
	/// 重新查询, the style list is loaded and edits can be saved.
	/// </summary>
	public class BusTranEx : UserBase, ISubItem
	{
		protected TabControl tabControl1;
		protected TabPage tabPage1;
		protected Panel panel1;
		protected Grid gridStyle2;
		protected Button btSearch;
		/// <summary>
		/// Row background colors copied from status 57 in OnLoad. Index 1 paints 可配 rows, 2 the
		/// middle sales rows and 3 the editable 调出 cells.
		/// </summary>
		protected Color[] clrs = new Color[4];
		protected TabPage tabPage2;
		protected Grid grid;
		protected Grid grid2;
		protected Cell cell;
		protected Column column;
		protected Range range;
		/// <summary>
		/// Style list from BusTranEx_Get; its Load column marks the styles whose detail rows are
		/// already in dtTable.
		/// </summary>
		protected DataTable dtStyle;
		/// <summary>
		/// Detail rows of every style loaded so far, merged per style and looked up by ID, StoreId
		/// and SkuId. grid_CellChange edits it in place and OnSave saves it.
		/// </summary>
		protected DataTable dtTable;
		/// <summary>
		/// ID of the style whose rows are shown; 0 means none, and FillData then empties the
		/// barcode grid.
		/// </summary>
		protected int selGuid;
		/// <summary>
		/// Number of three-row groups FillData has written so far; CurRow derives the next free row
		/// from it.
		/// </summary>
		protected int iStore;
		/// <summary>
		/// Column keys of the current matrix mapped to header text, in the order first seen in the
		/// sorted rows; a key's index plus 3 is its grid column.
		/// </summary>
		protected FixedList sizes;
		protected string sorts;
		protected string theme;
		protected string qtyPre;
		protected string qtyLeft;
		protected string qtyDest;
		/// <summary>
		/// Tells ShowInfo how to react when a transfer exceeds the available quantity: 1 asks, 2
		/// warns, and any other value accepts without a prompt.
		/// </summary>
		protected int sysStock = 1;
		/// <summary>
		/// Read from the parent's ShowFour panel on each FillData; when set, the middle row label
		/// becomes 销/存/途/返 and the columns widen to 85.
		/// </summary>
		private bool showFour = false;
		protected bool rationType;
		protected Panel plStyle;
		protected TextBox txStyle;
		protected Button btExport;
		protected CheckBox chCond;
		protected CheckBox chkQty;
		private System.Windows.Forms.Splitter splitter1;
		/// <summary>
		/// 是否显示可配数
		/// </summary>
		protected CheckBox chkStock;
	
		public BusTranEx()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#region Form
		protected void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			panel1 = new System.Windows.Forms.Panel();
			this.btExport = new System.Windows.Forms.Button();
			this.chCond = new System.Windows.Forms.CheckBox();
			this.chkQty = new System.Windows.Forms.CheckBox();
			this.chkStock = new System.Windows.Forms.CheckBox();
			this.btSearch = new System.Windows.Forms.Button();
			this.plStyle = new System.Windows.Forms.Panel();
			this.txStyle = new System.Windows.Forms.TextBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.tabControl1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.plStyle.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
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
			this.tabPage2.Size = new System.Drawing.Size(776, 464);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "按店仓";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add(this.btExport);
			this.panel1.Controls.Add(this.chCond);
			this.panel1.Controls.Add(this.chkQty);
			this.panel1.Controls.Add(this.chkStock);
			this.panel1.Controls.Add(this.btSearch);
			this.panel1.Location = new System.Drawing.Point(320, 5);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(634, 24);
			this.panel1.TabIndex = 2;
			// 
			// btExport
			// 
			this.btExport.Dock = System.Windows.Forms.DockStyle.Left;
			this.btExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btExport.Location = new System.Drawing.Point(286, 0);
			this.btExport.Name = "btExport";
			this.btExport.Size = new System.Drawing.Size(45, 24);
			this.btExport.TabIndex = 6;
			this.btExport.Text = "btExport";
			this.btExport.UseVisualStyleBackColor = true;
			this.btExport.Click += new System.EventHandler(this.btExport_Click);
			// 
			// chCond
			// 
			this.chCond.AutoSize = true;
			this.chCond.Checked = true;
			this.chCond.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chCond.Dock = System.Windows.Forms.DockStyle.Left;
			this.chCond.Location = new System.Drawing.Point(214, 0);
			this.chCond.Name = "chCond";
			this.chCond.Size = new System.Drawing.Size(72, 24);
			this.chCond.TabIndex = 5;
			this.chCond.Text = "显示条件";
			this.chCond.UseVisualStyleBackColor = true;
			this.chCond.CheckedChanged += new System.EventHandler(this.chk_CheckedChanged);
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
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			// 
			// BusTranEx
			// 
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.plStyle);
			this.Name = "BusTranEx";
			this.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.Size = new System.Drawing.Size(937, 500);
			this.tabControl1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.plStyle.ResumeLayout(false);
			this.plStyle.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	
		/// <summary>
		/// CreateGrid must run before ShowItems, because ShowItems may call FilleStyle, which needs
		/// gridStyle2.
		/// </summary>
		public override void OnLoad()
		{
			this.btExport.Text = "导出";
			this.btSearch.Text = "查询";
            
            // Setting 4002 becomes sysStock, the over-allocation mode used by ShowInfo.
            sysStock = FM.GetSysInt(4002);
			int ix = 0;
			// Copies each status color, in order, into clrs, which holds four.
			foreach (StatusDt dt in Normetro.Frame.Common.Func.UI.FM.Statuses[57].StatusDts)
				clrs[ix++] = System.Drawing.Color.FromArgb(dt.StatusColor);

			// Clearing AcceptButton keeps Enter pressed inside the grids from clicking the form's
			// default button.
			this.Form.AcceptButton = null;
			CreateGrid();
			ShowItems();
		}

		/// <summary>
		/// Leaving query mode for condition mode first saves pending edits, and aborts if OnSave
		/// fails. Entering query mode goes through the parent builder's DoSave and continues in its
		/// callback. In both branches, panel1's other controls are enabled only in query mode.
		/// </summary>
		private void btSearch_Click(object sender, EventArgs e)
		{
			try
			{
				// flag is the new mode; true means condition mode.
				bool flag = !this.btSearch.Tag.ConvertFlg();
				// OnSave runs while Tag still holds the old query-mode value, because OnSave
				// refuses to save once Tag says condition mode.
				if (flag && !this.OnSave()) return;
				this.btSearch.Tag = flag;
				if (!flag)
				{
					Builder builder = this.DataEdit.B;
					// Controls and the style list are updated inside the callback passed to DoSave
					// rather than right away.
					builder.DoSave(delegate
					{
						foreach (Control control in this.panel1.Controls)
							if (!control.Equals(this.btSearch))
								control.Enabled = !flag;
						ShowItems();
					});
				}
				else
				{
					// 控件有效状态
					foreach (Control control in this.panel1.Controls)
						if (!control.Equals(this.btSearch))
							control.Enabled = !flag;
					ShowItems();
				}
			}
			catch (Exception ex)
			{
				Form.ShowWarning(ex);
			}
		}

		private void ShowItems()
		{
			ShowItems(true);
		}

		/// <summary>
		/// Applies the current mode: enables or disables the parent's edit panels, shows or hides
		/// its top and bottom panels and resizes this control. When changeStyle is true it also
		/// reloads the style list or clears all data.
		/// </summary>
		private void ShowItems(bool changeStyle)
		{
			try
			{
				Builder builder = this.DataEdit.B;
				bool flag = this.btSearch.Tag.ConvertFlg();
				this.btSearch.Text = flag ? "查询" : "重新查询";
				// 控件有效状态
				foreach (PanelEx pl in builder._editPanels)
					if (pl.C.HasPermis(PermisType.ModifyDisp))
						if (!pl.C.ProcAlways)
							pl.Control.Enabled = flag;
				// The condition panels stay visible in condition mode and otherwise follow chCond.
				// While they show, this control docks to the top with a height taken from the
				// builder's SubItem ColWidth; otherwise it fills.
				builder._plTop.Visible =
				builder._plBtm.Visible = flag || this.chCond.Checked;
				// 控件有效大小
				if (builder._plTop.Visible)
				{
					this.Dock = DockStyle.Top;
					this.AutoSize = false;
					this.Height = builder.T.SubItem.ColWidth;
				}
				else
					this.Dock = System.Windows.Forms.DockStyle.Fill;
				if (changeStyle)
				{
					if (!flag)
					{
						DataSet ds = null;
						// The first delegate runs the query; the second takes table 0 as dtStyle
						// and fills the style list with no filter.
						UserWait.RunAync((delegate { ds = this.Form.DB.ExecuteTrans("BusTranEx_Get", new object[] { this.DataEdit.ItemId }); })
							, delegate
							{
								this.dtStyle = ds.Tables[0];
								FilleStyle("");
							});
					}
					else
						ClearData();
				}
			}
			catch (Exception ex)
			{
				Form.ShowWarning(ex);
			}
		}

		/// <summary>
		/// Builds the three grids. In gridStyle2, column 0 holds the style ID and the frozen bottom
		/// row holds the count. In both matrices column 0 is hidden at width 0, column 1 holds the
		/// group label and column 2 the row kind; both columns stay frozen while the value columns
		/// scroll.
		/// </summary>
		private void CreateGrid()
		{
			Builder b = new Builder();
			// 创建款式
			this.gridStyle2 =  b.CreateGrid(true, new Grid());
			this.gridStyle2.MultiSelect = false;
			this.gridStyle2.AllowUserSort = false;
			this.gridStyle2.Locked = true;
			this.gridStyle2.Click += new Grid.ClickEventHandler(gridStyle2_Click);
			this.gridStyle2.EnterRow += new FlexCell.Grid.EnterRowEventHandler(gridStyle2_EnterRow);
			this.gridStyle2.Dock = DockStyle.Fill;
			this.gridStyle2.Column(0).Width = (short)(40);
			this.gridStyle2.Rows = 1;
			this.gridStyle2.Cols = 5;
			this.gridStyle2.FixedCols = 1;
			this.gridStyle2.FrozenBottomRows = 1;
			this.gridStyle2.Cell(0, 1).Text = "款号";
			this.gridStyle2.Cell(0, 2).Text = "颜色";
			this.gridStyle2.Cell(0, 3).Text = "品名";
			this.gridStyle2.Cell(0, 4).Text = "标准价";
			this.gridStyle2.Column(1).Width = (short)(90);
			this.gridStyle2.Column(2).Width = (short)(60);
			this.gridStyle2.Column(3).Width = (short)(120);
			this.gridStyle2.Column(4).Width = (short)(80);
			this.gridStyle2.Column(1).Locked =
			this.gridStyle2.Column(2).Locked =
			this.gridStyle2.Column(3).Locked =
			this.gridStyle2.Column(4).Locked = true;
			this.gridStyle2.Column(4).Alignment = AlignmentEnum.RightCenter;
			this.gridStyle2.Column(4).FormatString = "0.00";
			this.gridStyle2.ScrollBars = ScrollBarsEnum.Both;
			this.plStyle.Controls.Add(this.gridStyle2);

			// Adding txStyle again moves it to the back of plStyle's z-order, so it docks first
			// and stays above the filling style grid.
			this.plStyle.Controls.Add(this.txStyle);

			// 创建表单1
			this.grid = b.CreateGrid(false, new Grid());
			grid.Name = "Matrix";
			this.grid.Dock = DockStyle.Fill;
			this.grid.Locked = false;
			this.grid.AllowUserSort = false;
			this.grid.Column(0).Width = (short)(0);
			this.grid.Rows = 1;
			this.grid.Cols = 3;
			this.grid.Row(0).Height = (short)(30);
			string[] headers = new string[] { "店仓", "尺寸" };
			short[] widths = new short[] { 120, 50 };
			for (int i = 0; i < headers.Length; i++)
			{
				grid.Cell(0, i + 1).Text = headers[i];
				grid.Column(i + 1).Width = widths[i];
				grid.Column(i + 1).Alignment = AlignmentEnum.CenterCenter;
			}
			grid.Column(2).Locked = true;
			grid.FixedCols = 0;
			grid.FrozenCols = 2;
			grid.CellChange += new Grid.CellChangeEventHandler(grid_CellChange);
			grid.KeyDown += new Grid.KeyDownEventHandler(grid_KeyDown);
			tabPage1.Controls.Add(this.grid);

			// 创建表单2
			grid2 = b.CreateGrid(false, new Grid());
			grid2.Name = "List";
			this.grid2.Dock = DockStyle.Fill;
			this.grid2.Locked = false;
			this.grid2.AllowUserSort = false;
			this.grid2.Column(0).Width = (short)(0);
			this.grid2.Rows = 1;
			this.grid2.Cols = 3;
			this.grid2.Row(0).Height = (short)(44);
			headers = new string[] { "尺寸", "店仓" };
			widths = new short[] { 60, 50 };
			for (int i = 0; i < headers.Length; i++)
			{
				grid2.Cell(0, i + 1).Text = headers[i];
				grid2.Column(i + 1).Width = widths[i];
				grid2.Column(i + 1).Alignment = AlignmentEnum.CenterCenter;
			}
			grid2.Column(2).Locked = true;
			grid2.FixedCols = 0;
			grid2.FrozenCols = 2;
			// Both matrices share one CellChange handler, which takes the grid from Sender.
			grid2.CellChange += new Grid.CellChangeEventHandler(grid_CellChange);
			grid2.KeyDown += new Grid.KeyDownEventHandler(grid_KeyDown);
			tabPage2.Controls.Add(this.grid2);
		}

		private void gridStyle2_EnterRow(object Sender, FlexCell.Grid.EnterRowEventArgs e)
		{
			int row = gridStyle2.ActiveCell.Row;
			// The style is looked up by the ID in column 0, as the list may be filtered.
			if (row > 0)
			{
				DataRow[] drs = this.dtStyle.Select("ID=" + gridStyle2.Cell(row, 0).Text.ConvertInt());
				if (drs.Length > 0) FormMain.Instance.SetImage(drs[0]);
			}
		}
		private void grid_KeyDown(object Sender, System.Windows.Forms.KeyEventArgs e)
		{
			BusRation.Grid_KeyDown((Grid)Sender, e, 3, 1);
		}
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FillData();
		}

		/// <summary>
		/// Refills gridStyle2 from the dtStyle rows matching filter, in table order. Rows 1..n take
		/// the styles and row n+1 takes the count; for example, 3 matches give 5 rows with 合计：3 in
		/// row 4. Styles not yet loaded into dtTable are drawn in Const.DELETE color, loaded ones
		/// in black.
		/// </summary>
		private void FilleStyle(string filter)
		{
			this.gridStyle2.AutoRedraw = false;
			DataRow[] drs = this.dtStyle.Select(filter);
			this.gridStyle2.Rows = 1;
			this.gridStyle2.Rows = drs.Length + 2;
			int i = 0;
			foreach (DataRow row in drs)
			{
				i++;
				this.gridStyle2.Cell(i, 0).Text = row[0].ToString();
				this.gridStyle2.Cell(i, 1).Text = row[1].ToString();
				this.gridStyle2.Cell(i, 2).Text = row[2].ToString();
				this.gridStyle2.Cell(i, 3).Text = row[3].ToString();
				this.gridStyle2.Cell(i, 4).Text = row[4].ToString();
				//颜色标记
				FlexCell.Cell c1=this.gridStyle2.Cell(i, 1);
				FlexCell.Cell c2=this.gridStyle2.Cell(i, 2);
				Color clr = Func.ConvertFlg(row["Load"]) ? Const.BLACK : Const.DELETE;
				Color clrAdd = clr; c2.ForeColor = clr; c1.ForeColor = clrAdd;
			}
			this.gridStyle2.Cell(drs.Length + 1, 0).Text = "";
			this.gridStyle2.Cell(drs.Length + 1, 1).Text = "合计：" + drs.Length;
			this.gridStyle2.Cell(drs.Length + 1, 1).ForeColor = Const.BLACK;
			this.gridStyle2.AutoRedraw = true;
			this.gridStyle2.Refresh();
		}

		/// <summary>
		/// Switches the matrix to the clicked style. Clicking the current style again does nothing,
		/// and if OnSave fails the old style stays selected. A style not yet loaded is fetched once
		/// via BusTranEx_Get2 and merged into dtTable; otherwise the matrix is rebuilt from the
		/// cache.
		/// </summary>
		private void gridStyle2_Click(object Sender, System.EventArgs e)
		{
			int row = gridStyle2.ActiveCell.Row;
			int id = gridStyle2.Cell(row, 0).Text.ConvertInt();
			if (this.selGuid == id)
				return;
			if (OnSave())
				this.selGuid = id;
			else
				return;
			try
			{
				DataRow[] drs = this.dtStyle.Select("Load=0 AND ID=" + id);
				if (drs.Length > 0)
				{
					DataSet ds = null;
					UserWait.RunAync((delegate { ds = this.Form.DB.ExecuteTrans("BusTranEx_Get2", new object[] { this.DataEdit.ItemId, selGuid }); })
						, delegate
						{
							if (this.dtTable == null) this.dtTable = ds.Tables[0];
							else this.dtTable.Merge(ds.Tables[0]);
							// AcceptChanges marks the fetched rows unchanged, so OnSave's
							// GetChanges sees only user edits.
							this.dtTable.AcceptChanges();
							FillData();
							// Setting Load to 1 and turning the row black keeps later clicks on
							// this style from fetching it again.
							drs[0]["Load"] = 1;
							this.gridStyle2.Cell(row, 1).ForeColor =
							this.gridStyle2.Cell(row, 2).ForeColor = Const.BLACK;
						});
				}
				else
				{
					FillData();
				}
			}
			catch (Exception ex)
			{
				Form.ShowWarning(ex);
			}
		}

		private void txStyle_TextChanged(object sender, System.EventArgs e)
		{
			// Single quotes are doubled so the typed text stays inside the quoted literal of the
			// DataTable filter expression.
			FilleStyle(string.Format(Func.StyleSearch(), this.txStyle.Text.Replace("'", "''")));
		}

		/// <summary>
		/// Picks the layout for the active tab. On 按条码, sizes become columns in SizeCol order and
		/// stores become row groups by name. On 按店仓, stores become columns and sizes become row
		/// groups in SizeCol order. With no style selected, only the barcode grid is reset.
		/// </summary>
		private void FillData()
		{
			if (this.selGuid == 0)
			{
				grid.Rows = 1;
				grid.Cols = 3;
			}
			else
			{
				Builder b = this.DataEdit.B;
				this.showFour = b.GetPanelVal("ShowFour").ConvertFlg();
				if (tabControl1.SelectedIndex == 0) FillData(this.grid, "SizeCol", "SizeId", "SizeFName", "StoreFName", "StoreFName");
				else if (tabControl1.SelectedIndex == 1) FillData(this.grid2, "StoreFName", "StoreId", "StoreFName", "SizeCol", "SizeFName");
			}
		}

		/// <summary>
		/// Builds one matrix for selGuid. hid and hname give the column keys and headers in horder
		/// order, and vname labels each three-row group. The second select sorts by vorder, then
		/// horder, so each group's records are contiguous.
		/// </summary>
		private void FillData(Grid grid, string horder, string hid, string hname, string vorder, string vname)
		{
			sizes = new FixedList();
			DataRow[] drs = dtTable.Select("ID=" + selGuid, horder);
			foreach (DataRow row in drs)
			{
				//headers
				if (!sizes.ContainsKey(row[hid]))
				{
					sizes.Add(row[hid], row[hname]);
				}
			}
			grid.AutoRedraw = false;
			grid.Rows = 1;
			grid.Cols = 3;
			// Rows is an upper bound of three per record plus spare, trimmed to the real count
			// after the loop. Columns are: 0 hidden, 1 label, 2 row kind, one per key from 3, then
			// the total column.
			grid.Rows = drs.Length * 3 + 5;
			grid.Cols = 4 + sizes.Count;
			//column
			for (int i = 0; i < sizes.Count; i++)
			{
				column = grid.Column(3 + i);
				column.Mask = MaskEnum.PositiveNumeric;
				column.DecimalLength = 0;
				column.FormatString = "0";
				// Columns in the store layout are twice the base width.
				column.Width = (short)(Func.Widths[2] * (grid.Equals(this.grid) ? 1 : 2));
				column.Alignment = AlignmentEnum.RightCenter;
				cell = grid.Cell(0, 3 + i);
				cell.Text = sizes.Values[i].ToString();
				cell.WrapText = true;
				cell.Alignment = AlignmentEnum.CenterCenter;
			}
			drs = dtTable.Select("ID=" + selGuid, vorder + "," + horder);
			iStore = 0;
			string desc = "";
			for (int i = 1; i <= 2; i++)
				grid.Column(i).Locked = false;
            string showstr = showFour ? "销/存/途/返" : "销量";
			if (showFour)
			{
				grid.Column(2).Width = (short)85 ;
				for (int j = 0; j < sizes.Count; j++)
					grid.Column(3 + j).Width = (short)85;
			}
			foreach (DataRow row in drs)
			{
				int r = CurRow;
				int c = sizes.IndexOfKey(row[hid]) + 3;
				string strDesc = row[vname].ToString();
				// A new label starts a group at CurRow and advances iStore; a repeated label steps
				// back 3 from the already advanced CurRow to reuse the group. For example, the
				// first store gets iStore 0 and r=1 (rows 1-3), after which iStore is 1. A second
				// size of that store gets r=4-3=1, and the next store gets r=4.
				if (!desc.Equals(strDesc))
				{
					desc = strDesc;
					grid.Range(r, 1, r + 2, 1).Merge();
					cell = grid.Cell(r, 1);
					cell.Text = strDesc;
					cell.WrapText = true;
					grid.Cell(r, 2).Text = "可配";
					grid.Cell(r+1, 2).Text = showstr;
					grid.Cell(r+2, 2).Text = "调出";
					iStore++;
				}
				else r -= 3;
				grid.Cell(r, c).Text = row["QtyCan"].ToString();
				grid.Cell(r, c).BackColor = clrs[1];
				grid.Cell(r+1, c).Text = row["QtyOut"].ToString();
				grid.Cell(r+1, c).BackColor = clrs[2];
				cell = grid.Cell(r+2, c);
				decimal d = row["Qty"].ConvertMoney();
                
				// A zero transfer shows blank. The tag holds StoreId,SkuId so grid_CellChange can
				// find the dtTable row.
				cell.Text = d.Equals(0) ? "" : d.ToString();
				cell.Tag = row["StoreId"] + "," + row["SkuId"];
				// Transfers above the available quantity are painted Const.REQUIRED.
				cell.BackColor = row["Qty"].ConvertMoney() > row["QtyCan"].ConvertMoney() ? Const.REQUIRED : clrs[3];
				cell.Locked = false;
			}
			// After the loop, CurRow is the row just below the last group; it becomes the total
			// row and the grid's last row.
			int row2 = CurRow;
			grid.Rows = row2 + 1;
			grid.Cell(row2, 1).Text = "合 计";
			grid.Cell(row2, 1).Alignment = AlignmentEnum.CenterCenter;
			grid.Range(row2, 1, row2, 2).Merge();
			grid.FrozenBottomRows = 1;
			//汇总
			int col2 = 3 + sizes.Count;
			range = grid.Range(0, col2, CurRow, col2);
			range.FontBold = true;
			range.ForeColor = Color.Blue;
			range = grid.Range(row2, 1, row2, col2);
			range.FontBold = true;
			range.ForeColor = Color.Blue;
			column = grid.Column(col2);
			column.Width = (short)(60);
			column.Locked = true;
			column.Alignment = AlignmentEnum.RightCenter;
			column.Mask = MaskEnum.PositiveNumeric;
			grid.Cell(0, col2).Text = Func.StrConv("合计");
			column.FormatString = "0";
			//set
			for (int i = 1; i < grid.Rows; i++)
			{
				// Only 调出 rows stay editable, and CountCol sums only unlocked rows, so the bottom
				// totals count transfers alone while every row still gets its own row total.
				grid.Row(i).Locked = !grid.Cell(i, 2).Text.Equals("调出");
				CountRow(grid, i);
			}
			CountCol(grid, -1);
			for (int i = 1; i <= 2; i++)
				grid.Column(i).Locked = true;
			grid.Row(row2).Locked = true;
			grid.Refresh();
			grid.AutoRedraw = true;
			grid.Focus();
			// Focuses the first editable cell in row 3, which is the 调出 row of the first group.
			for (int i = 0; i < this.sizes.Count; i++)
				if (grid.Cell(3, i + 3) != null)
					if (grid.Cell(3, i + 3).Locked == false)
					{
						grid.Cell(3, i + 3).SetFocus();
						return;
					}
		}
        
		/// <summary>
		/// Writes the sum of all key columns in row into the total column; blank cells count as 0.
		/// </summary>
		private void CountRow(Grid g, int row)
		{
			decimal dSum = 0;
			int cols = sizes.Count;
			for (int col = 0; col < cols; col++)
				dSum += g.Cell(row, col + 3).Text.ConvertMoney(0);
			g.Cell(row, cols + 3).Text = dSum.ToString();
		}
		/// <summary>
		/// Recomputes the bottom total row from unlocked rows only. A col of -1 redoes every key
		/// column; any other col redoes just that grid column. The grand total cell is always
		/// rebuilt from the row totals column.
		/// </summary>
		private void CountCol(Grid g, int col)
		{
			int cols = sizes.Count;
			decimal dSum0 = 0, dSum = 0;
			decimal[] dCnts = new decimal[cols];
			int row = g.Rows - 1;
			for (int row2 = 1; row2 < g.Rows; row2++)
				if (g.Row(row2).Locked == false)
				{
					if (col == -1)
					{
						for (int col2 = 0; col2 < cols; col2++)
							dCnts[col2] += g.Cell(row2, col2 + 3).Text.ConvertMoney(0);
					}
					else
						dSum0 += g.Cell(row2, col).Text.ConvertMoney(0);
					dSum += g.Cell(row2, cols + 3).Text.ConvertMoney(0);
				}
			if (col == -1)
			{
				for (int col2 = 0; col2 < cols; col2++)
					g.Cell(row, col2 + 3).Text = dCnts[col2].ToString();
			}
			else
				g.Cell(row, col).Text = dSum0.ToString();
			g.Cell(row, cols + 3).Text = dSum.ToString();
		}
		private int CurRow
		{
			get
			{
				// Groups are three rows each, starting at row 1, so after two groups this returns
				// 7.
				return iStore * 3 + 1;
			}
		}
		/// <summary>
		/// Drops the cached detail rows and empties all three grids; resetting selGuid to 0 lets
		/// the next style click proceed.
		/// </summary>
		private void ClearData()
		{
			this.dtTable = null;
			if (this.gridStyle2 != null) this.gridStyle2.Rows = 1;
			if (this.grid != null)
			{
				grid.Rows = 1;
				grid.Cols = 3;
			}
			if (this.grid2 != null)
			{
				grid2.Rows = 1;
				grid2.Cols = 3;
			}
			this.selGuid = 0;
		}

		/// <summary>
		/// Handles an edit in a 调出 cell. Changes made while AutoRedraw is off are ignored, whether
		/// they come from FillData or from this handler's own revert, so the revert does not
		/// re-enter.
		/// </summary>
		private void grid_CellChange(object Sender, FlexCell.Grid.CellChangeEventArgs e)
		{
			Grid g = (Grid)Sender;
			if (g.AutoRedraw == false)
				return;
			this.cell = g.ActiveCell;
			bool flag = true, warn = false;
			if (this.cell.Locked)
				return;
			decimal qty = Func.ConvertMoney(this.cell.Text, 0);
			string[] tag = this.cell.Tag.Split(new char[] { ',' });
			int storeId = tag[0].ConvertInt(), skuId = tag[1].ConvertInt();
			DataRow[] drs = this.dtTable.Select("StoreId=" + storeId + " and SkuId=" + skuId);
			if (drs.Length == 0)
				return;
			DataRow dr = drs[0];
			decimal qtyCan = dr["QtyCan"].ConvertMoney(), qtyDest = dr["Qty"].ConvertMoney();
			//处理
			if (flag && qty > qtyCan && qty > 0)
			{
                // Only a positive quantity above QtyCan is checked. ShowInfo decides, based on
                // sysStock, whether to keep it, and sets warn when the user confirmed.
                flag = ShowInfo(ref warn, this.sysStock, "调出量 {0} 大于可配量 {1}", qty.ToString(), qtyCan.ToString());
			}
			g.AutoRedraw = false;
			// Rejected input is restored to the quantity stored in dtTable.
			if (flag == false)
				this.cell.Text = qtyDest.ToString();
			else
			{
				// Writing Qty marks the row as modified, and that is what makes OnSave send data.
				dr["Qty"] = qty;
				this.cell.BackColor = warn ? Const.REQUIRED : clrs[3];
				// Totals are recomputed only on the barcode grid.
				if (g.Equals(this.grid))
				{
					CountRow(g, e.Row);
					CountCol(g, e.Col);
				}
			}
			g.AutoRedraw = true;
			g.Refresh();
		}

		/// <summary>
		/// Formats msg and decides by sys: 1 asks the user and sets warn on yes, 2 returns
		/// ShowWarning's result, and anything else accepts. In every other case warn is left
		/// unchanged.
		/// </summary>
		private bool ShowInfo(ref bool warn, int sys, string msg, params object[] args)
		{
			msg = string.Format(msg, args);
			if (sys == 1)
			{
				bool flag = Form.ShowQuestion(msg + "，是否继续？");
				if (flag) warn = true;
				return flag;
			}
			else if (sys == 2)
				return Form.ShowWarning(msg);
			else
				return true;
		}

		/// <summary>
		/// chCond only re-lays out the control through ShowItems(false), without reloading. The two
		/// row toggles drop the first two characters of their caption to get a row kind (for
		/// example, 显示可配 gives 可配) and show or hide the matching rows in the barcode grid.
		/// </summary>
		private void chk_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox chk = (CheckBox)sender;
			if (sender.Equals(this.chCond))
				ShowItems(false);
			else if (sender.Equals(this.chkQty) || sender.Equals(this.chkStock))
			{
				this.grid.AutoRedraw = false;
				for (int i = 1; i < this.grid.Rows; i++)
					if (this.grid.Cell(i, 2).Text.Equals(chk.Text.Substring(2)))
						this.grid.Row(i).Visible = chk.Checked;
				this.grid.Refresh();
				this.grid.AutoRedraw = true;
			}
		}

		private void btExport_Click(object sender, EventArgs e)
		{
			try
			{
				// The file is named from Func.Local, theme, the tab caption and Const.NOWEXT; the
				// active tab's grid is exported to it and then opened.
				string excel = Func.Local + this.theme + this.tabControl1.SelectedTab.Text + "_" + Const.NOWEXT + ".xls";
				if (tabControl1.SelectedIndex == 0) this.grid.ExportToExcel(excel, true, true);
				else if (tabControl1.SelectedIndex == 1) grid2.ExportToExcel(excel, true, true);
				Form.ProcessStart(excel);
			}
			catch (Exception ex)
			{
				Form.ShowWarning(ex);
			}
		}
		/// <summary>
		/// 提供父窗体
		/// </summary>
		private DataEdit DataEdit
		{
			get
			{
				// The cast throws if the hosting form is not a DataEdit.
				return (DataEdit)this.ParentForm;
			}
		}

		/// <summary>
		/// Saves the selected style's transfers. It returns false in condition mode or on failure,
		/// and callers use that to cancel the switch. Nothing is sent when no style is selected,
		/// nothing is loaded or no row has changed.
		/// </summary>
		public bool OnSave()
		{
			if (this.btSearch.Tag.ConvertFlg() == false)
			{
				try
				{
					if (this.selGuid != 0 && this.dtTable != null && this.dtTable.GetChanges() != null)
					{
						StringBuilder sb = new StringBuilder();
						// Only nonzero quantities of the selected style go into the payload,
						// shaped as <T><R><S>store</S><K>sku</K><Q>qty</Q></R>…</T>.
						DataRow[] drs = this.dtTable.Select("QTY<>0 AND ID=" + this.selGuid);
						foreach (DataRow row in drs)
							sb.AppendFormat("<R><S>{0}</S><K>{1}</K><Q>{2}</Q></R>", row["StoreId"], row["SkuId"], row["Qty"]);
						Form.DB.ExecuteNonQuery("BusTranEx_Set", new object[] { this.DataEdit.ItemId, this.selGuid, "<T>" + sb + "</T>" });
						// Accepting changes after the call clears GetChanges, so the same edits
						// are not sent again.
						this.dtTable.AcceptChanges();
					}
					return true;
				}
				catch (Exception ex)
				{
					Form.ShowWarning(ex);
					return false;
				}
			}
			else
			{
				return false;
			}
		}
	}
}
