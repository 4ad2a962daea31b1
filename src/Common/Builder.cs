/*
 * Shows a page of DataRows (_rows) in a FlexCell grid, using _sqlls to map each schema Column to
 * its SQL alias. The grid is laid out as hidden column 0, a checkbox in column 1, a zero-width ID
 * in column 2, a row number in column 3, and mapped fields from column 4, so data column i appears
 * in grid column i + 2. Cell text is not stored in the grid: grid_GetCellText reads it from _rows
 * on demand, and the row after the last data row shows totals from _dataSum. Edits go through
 * grid_CellChanging into the DataRow and its RowState, which the column 1 checkbox mirrors. Header
 * sorting re-queries through DoSearch, and the mouse handlers switch the selection mode between
 * whole-row and free.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Normetro.Frame.WinUI;
using Normetro.Frame.WinUI.Transfer;
using FlexCell;
using fyiReporting.RdlDesign;

namespace Normetro.Frame.Common
{
	public partial class Builder
	{
		public const string MPAPI = "https://mp.weixin.qq.com/cgi-bin/";
		public const string WXAPI = "https://api.weixin.qq.com/cgi-bin/";

		public Grid CreateGrid()
		{
			return CreateGrid(true);
		}
		public Grid CreateGrid(bool byRow)
		{
			Grid g = CreateGrid(byRow, grid);
			return g;
		}
		/// <summary>
		/// Resets the given grid to one row and one column before styling it, so any earlier layout
		/// is discarded; CreateGridCol later sets the real column count.
		/// </summary>
		public Grid CreateGrid(bool byRow, Grid g)
		{
			g.Cols = 1;
			g.Rows = 1;
			g.DisplayFocusRect = false;
			g.BackColor = Color.White;
			g.SelectionBorderColor = Color.White;
			g.BackColorBkg = Color.White;
			g.BackColorSel = Const.READONLY;
			g.BackColorActiveCellSel = Const.READONLY;
			g.DefaultFont = new Font("宋体", 10);
			// Tablet mode gets 32-pixel rows and other modes get 24-pixel rows.
			g.DefaultRowHeight = Convert.ToInt16(Func.IsPad ? 32 : 24);
			g.ExtendLastCol = false;
			g.MultiSelect = false;
			g.AllowUserResizing = ResizeEnum.flexResizeBoth;
			g.AllowUserSort = true;
			if (byRow)
			{
				g.SelectionMode = SelectionModeEnum.flexSelectionByRow;
				g.MouseDown += new Grid.MouseDownEventHandler(grid_MouseDown2);
			}
			g.CheckedImage = Normetro.Frame.WinUI.Properties.Resources._checked;
			g.UncheckedImage = Normetro.Frame.WinUI.Properties.Resources._unchecked; 
			g.Column(0).Visible = false;
			g.DisplayRowNumber = false;
			return g;
		}

		/// <summary>
		/// A right click on a cell flips alwaysCell, which pins whole-row selection when true and
		/// allows free selection when false. A left click on an unlocked cell in an unlocked column
		/// forces row mode; otherwise free mode applies only while alwaysCell is off.
		/// </summary>
		void grid_MouseDown2(object Sender, MouseEventArgs e)
		{
			Grid g = (Grid)Sender;
			if (e.Button == MouseButtons.Right)
			{
				if (g.Cell(g.MouseRow, g.MouseCol) != null)
				{
					alwaysCell = !alwaysCell;
					g.SelectionMode = alwaysCell ? SelectionModeEnum.flexSelectionByRow : SelectionModeEnum.flexSelectionFree;
					g.Cell(g.MouseRow, g.MouseCol).SetFocus();
				}
			}
			else
			{
				Cell c = g.Cell(g.MouseRow, g.MouseCol);
				FlexCell.Column col = g.Column(g.MouseCol);
				if (c != null && !c.Locked && col != null && !col.Locked)
					g.SelectionMode = SelectionModeEnum.flexSelectionByRow;
				else if (!alwaysCell)
					g.SelectionMode = SelectionModeEnum.flexSelectionFree;
			}
		}
		void grid_Scroll(object Sender, EventArgs e)
		{
			leftCol = grid.LeftCol;
		}
		/// <summary>
		/// Indexed by grid column position and sized like grid.Cols; a true entry means equal
		/// values in consecutive rows of that column are shown merged.
		/// </summary>
		bool[] mergs;
		DataTable _dataTable;
		DataRow _dataSum;
		public DataRow[] _rows;
		public string sortCol;
		int clrPos;
		int prtPos;
		int frozenCols;
		string selId;
		int leftCol;
		bool sorting;
		protected bool _isPostBack;
		Selector selector;
		public System.Windows.Forms.Panel _Search;
		public ToolStrip _Tool;
		public BindingNavigator _Navi;
		public Panel _plAct;
		public string _CubeInfo;
		public int _UserId;
		public IDataProvider _DB;
		public FormBase _UI;
		public Table T;
		public Tables TS;
		public Statuses STS;
		public Dictionary<Column, string> _sqlfk;
		public Dictionary<Column, string> _sqlls;
		public Dictionary<string, string> _sqlMp;
		public Dictionary<string, object> _short;
		public string SQLF;
		public string SQLFS;
		public string SQLFX;
		public string SQLS;
		public string SQLP;
		public string SQLE;
		public object Tag;
		public PanelEx _SearchMaster;
		List<PanelEx> _SearchPanels;
		Control _active;
		public FormBase ActiveForm;
		Grid grid;
		Grid eventGrid;
		Panel panelView;
		TextBox _txSqlx;
		public UserWait _Wait;
		public int PageSize;
		public int PageIndex;
		public int PageCount;
		string _SqlS;
		string _SqlP;
		public string _SqlE;
		public string _FieldInfo;
		ToolStripComboBox _toolPageSize;
		GroupBox _gbMain;
		Panel _plChild;
		List<string> _SqlSP;
		EventHandler btFormula_Click;
		EventHandler btOthers_Click;
		Dictionary<int, decimal> htOthers;
		SysExport _export;
		FormBase matrixDialog;
		public SubTable _SubTable;
		public ISubItem _SubItem;
		Grid gridSku;
		static string _GRIDSQL;
		private event ClickEventHandler doubleClick;
		private string gridSql;
		EventHandler skuClick;
		private static List<int> ADDSKU2;
		#region ############ 编辑 ################
		public int _ItemId;
		public bool _IsAdd;
		public Builder _PB;
		public bool _IsContinue;
		public DataRow _ItemData;
		private Dictionary<int, string> _ItemDef;
		public Panel _plTop;
		public Panel _plBtm;
		private TabControl _tabSubItem;
		public List<PanelEx> _editPanels;
		private ToolStripDropDownButton _others;
		private ToolStripDropDownButton _shortcut;
		private List<int> _lsOth;
		public bool canSave;
		public string EditSql;
		EventHandler itemClick;
		public List<Column> _customs;
		public Dictionary<string, Column> _shortButton;
		public List<PanelEx> _topSpan;
		List<PanelEx> _btmSpan;
		string _masterId;
		private static string _addLog;
		private static string _addLog2;
		private QKHelper _qk;

		#endregion
		#region ############ 报表 ############	
		public string SYSTEMPVIEW_file;
		public Column InvokeC;
		private static RdlDesigner _design;
		private string p6030;
		private string p6033;
		#endregion

		void CreateGridEvent()
		{
			// Each search rebuilds the grid; its handlers are hooked once per grid, as a second
			// CellChanging would undo the first one's tick.
			if (eventGrid == grid) return;
			eventGrid = grid;
			grid.BeforeUserSort += new Grid.BeforeUserSortEventHandler(grid_BeforeUserSort);
			grid.AfterUserSort += new Grid.AfterUserSortEventHandler(grid_AfterUserSort);
			grid.MouseDown += new Grid.MouseDownEventHandler(grid_MouseDown);
			grid.KeyUp += new Grid.KeyUpEventHandler(grid_KeyUp);
			((Control)grid).MouseDoubleClick += new MouseEventHandler(grid_MouseDoubleClick);
			grid.GetCellText += new Grid.GetCellTextEventHandler(grid_GetCellText);
			grid.Scroll += new Grid.ScrollEventHandler(grid_Scroll);
			grid.CellChanging += new Grid.CellChangingEventHandler(grid_CellChanging);
			grid.HyperLinkClick += new Grid.HyperLinkClickEventHandler(grid_HyperLinkClick);
			grid.ButtonClick += new Grid.ButtonClickEventHandler(grid_ButtonClick);
			grid.ComboDropDown += new Grid.ComboDropDownEventHandler(grid_ComboDropDown);
			grid.ComboClick += new Grid.ComboClickEventHandler(grid_ComboClick);
			grid.OwnerDrawCell += new Grid.OwnerDrawCellEventHandler(grid_OwnerDrawCell);
			grid.EnterRow += new Grid.EnterRowEventHandler(grid_EnterRow);
			// Owner-draw mode lets grid_OwnerDrawCell paint the white line that visually joins
			// merged cells.
			grid.DrawMode = DrawModeEnum.OwnerDraw;
		}

		/// <summary>
		/// Opens the double-clicked item in a way that depends on the hosting form type. The
		/// sorting flag blocks this while a header sort is in progress, so a header click that
		/// started a sort does not also open an item.
		/// </summary>
		void grid_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			try
			{
				if (e.Button == MouseButtons.Right) return;
				if (IsSelData() && !sorting)
				{
					if (_UI is Selector)
						((Selector)_UI).GridDblClick();
					else if (_UI is DataList)
						OpenEdit();
					else if (_UI is DataEdit)
					{
						// In style mode the row's style id, found through the STYLEID alias in
						// _sqlMp, opens the matrix dialog instead of a single-item editor.
						if (T.IsStyleMode)
							OpenMatrix(ActiveRow[_sqlMp["STYLEID"]].ToString(), (FormClosedEventHandler)null);
						else
							OpenEdit(T.ID, Func.ConvertInt(ActiveIndex), false, _UI.B);
					}
					else if (_UI is SysExport || _UI is SysImport || _UI is DataCube)
						OpenEdit();
					else if (_UI is PosMain)
						((PosMain)_UI).ItemClicked("F8");
				}
			}
			catch (Exception ex)
			{
				ShowWarning(ex);
			}
		}

		/// <summary>
		/// Builds the grid columns from _sqlls, adding four fixed columns in front of the mapped
		/// fields, and sets each column's lock state, cell type, alignment, format and sort arrow
		/// from the schema Column.
		/// </summary>
		void CreateGridCol()
		{
			showSummary = T.ShowTypes(ShowType.Summary);
			wrapText = T.ShowTypes(ShowType.WrapText);
			prtPos = T.PrintColId;
			frozenCols = T.FrozenCols;
			grid.Cols = _sqlls.Count + 4;
			// A configured frozen count of 1 to 5 is shifted past the three fixed visible columns,
			// so 2 becomes 5. Any other value, such as 0 or 7, falls back to 4.
			grid.FrozenCols = frozenCols > 0 && frozenCols <= 5 ? frozenCols + 3 : 4;
			grid.Locked = false;
			grid.Column(1).Width = 26;
			grid.Column(1).CellType = CellTypeEnum.CheckBox;
			grid.Column(1).Locked = false;
			// The ID column keeps a real header tag but zero width, so ActiveId and ActiveIndex
			// can read it while the user never sees it.
			grid.Cell(0, 2).Text = "ID";
			grid.Cell(0, 2).Tag = "ID";
			grid.Column(2).Width = 0;
			grid.Cell(0, 3).Text = Func.StrConv("序号");
			grid.Cell(0, 3).Tag = "ROW_NUM";
			grid.Column(3).Locked = true;
			grid.Column(3).Width = 33;
			mergs = new bool[_sqlls.Count + 4];
			// Columns are editable only when the parent builder can save, or when the table memo
			// asks for batch saving and the table allows updates. In every other case each column
			// ends up locked.
			saveAll = _PB != null && _PB.canSave;
			if (T.Memo == "SAVEALL" && T.HasAct(ActionType.Update))
			{
				saveAll = true;
				ToolStripButton bt = new ToolStripButton();
				bt.Image = Normetro.Frame.WinUI.Properties.Resources.equalizer;
				bt.ImageTransparentColor = Color.Magenta;
				bt.Name = "btBatch";
				bt.Size = new Size(22, 22);
				bt.ToolTipText = Func.StrConv("批量设置");
				bt.Text = "";
				_Tool.Items.Add(bt);
			}
			grid.LockButton = !saveAll;
			int pos = 3;
			FlexCell.Column col;
			Cell head;
			FlexCell.ComboBox combo;
			int maxLen;
			foreach (Column c in _sqlls.Keys)
			{
				try
				{
					pos++;
					col = grid.Column(pos);
					head = grid.Cell(0, pos);
					// The header tag holds the column's SQL alias, and GetByTag, GetCellText and
					// the edit handlers all resolve the column back from it.
					head.Tag = _sqlls[c];
					mergs[pos] = c.HasPermis(new PermisType[] { PermisType.MergSame });
					col.Locked = !c.IsListEdit;
					if (!saveAll) col.Locked = true;
					head.Text = c.DispName;
					// A blue header marks an editable column; grid_ButtonClick relies on this
					// colour to decide whether to open a picker or just view the referenced item.
					if (!col.Locked) head.ForeColor = Color.Blue;
					// The stored width is scaled by 1.1, so a column width of 80 becomes 88.
					col.Width = (short)Func.ConvertInt(c.ColWidth * 1.1, 100);
					// A single foreign key, one without a ';' separator, becomes a button cell
					// when the foreign table has actions, and is aligned by the data type of the
					// foreign table's display key. A missing display key aborts the layout.
					if (c.IsFKSingle && !c.ColumnName.Contains(";"))
					{
						if ((int)c.ForeignTable.ActionType > 0 || c.ForeignTable.ActionType1 == ActionType.None)
						{
							col.Locked = false;
							col.CellType = CellTypeEnum.Button;
						}
						if (c.ForeignTable.DispKeyCol == null) Func.ThrowExp("表【" + c.ForeignTable.DispName + "】没有设置显示主键！", new object[0]);
						switch (c.ForeignTable.DispKeyCol.DataType)
						{
							case DataType.Decimal:
								col.Alignment = AlignmentEnum.RightGeneral;
								break;
							case DataType.DateTime:
							case DataType.Boolean:
							case DataType.Status:
								col.Alignment = AlignmentEnum.CenterGeneral;
								break;
						}
					}
					else if (c.ControlType == ControlType.Button || c.ControlType == ControlType.ListView)
					{
						col.Locked = false;
						col.CellType = CellTypeEnum.Button;
						col.Alignment = AlignmentEnum.CenterGeneral;
					}
					else
					{
						switch (c.DataType)
						{
							case DataType.Decimal:
								col.Mask = MaskEnum.Numeric;
								col.DecimalLength = Func.ConvertInt(c.Precision, 0);
								if (!string.IsNullOrEmpty(c.CustomFormat))
									col.FormatString = c.CustomFormat;
								else if (col.DecimalLength > 0)
									col.FormatString = "0." + new string('0', col.DecimalLength);
								else
									col.FormatString = "0";
								if (c.DispName.EndsWith("(%)")) col.FormatString += "％";
								col.Alignment = AlignmentEnum.RightGeneral;
								break;
							case DataType.DateTime:
								col.CellType = CellTypeEnum.Calendar;
								col.FormatString = c.FormatString;
								col.Alignment = AlignmentEnum.CenterGeneral;
								break;
							case DataType.Boolean:
								col.CellType = CellTypeEnum.CheckBox;
								col.Alignment = AlignmentEnum.CenterGeneral;
								break;
							case DataType.Status:
								// Only editable status columns get a combo box. Its drop-down
								// width is 32 pixels per character of the longest status name, so
								// a 4-character name gives 128.
								if (!col.Locked)
								{
									col.CellType = CellTypeEnum.ComboBox;
									combo = grid.ComboBox(col.Position);
									combo.DropDownFont = new Font("宋体", 21.75f);
									combo.DataSource = c.Status.StatusDts;
									combo.ValueMember = "StatusValue";
									combo.DisplayMember = "StatusName";
									maxLen = 0;
									foreach (StatusDt s in c.Status.StatusDts)
										if (maxLen < s.StatusName.Length) maxLen = s.StatusName.Length;
									combo.DropDownWidth = 32 * maxLen;
								}
								col.Alignment = AlignmentEnum.CenterGeneral;
								break;
							default:
								col.Alignment = AlignmentEnum.GeneralGeneral;
								break;
						}
					}
					if (T.OrderBy.ContainsKey(c))
						col.UserSortIndicator = T.OrderBy[c].ToUpper().Equals("DESC") ? SortIndicatorEnum.Descending : SortIndicatorEnum.Ascending;
				}
				catch (Exception ex)
				{
					// The exception is rethrown with the field's display name, so a layout failure
					// identifies which column broke.
					throw new Exception("生成字段失败：" + c.DispName + "\r\n" + ex.Message);
				}
			}
			((Control)grid).Visible = true;
		}

		/// <summary>
		/// Grid row r shows _rows[r - 1] because row 0 is the header.
		/// </summary>
		public DataRow ActiveRow
		{
			get { return _rows[grid.ActiveCell.Row - 1]; }
		}
		public string ActiveDisp
		{
			get
			{
				// Returns "" when the active row lies past _rows, such as the totals row, or when
				// the table has no display key.
				if (_rows != null && grid.ActiveCell.Row <= _rows.Length && T.DispKeyCol != null)
					return _rows[grid.ActiveCell.Row - 1][_sqlls[T.DispKeyCol]].ToString();
				else
					return "";
			}
		}
		public int ActiveId
		{
			get { return Func.ConvertInt(grid.Cell(grid.ActiveCell.Row, 2).Text); }
		}
		public string ActiveIndex
		{
			get { return grid.Cell(grid.ActiveCell.Row, 2).Text; }
		}

		void grid_BeforeUserSort(object Sender, Grid.BeforeUserSortEventArgs e)
		{
			sorting = true;
		}
		/// <summary>
		/// Only data columns, grid column 4 onward, trigger a new query: clicking column 6 gives
		/// idx 2. The ORDER BY clause is rebuilt from the column's full name and the arrow
		/// direction, and DoSearch(false) re-reads the data so the sort applies across all pages
		/// rather than only the rows on screen.
		/// </summary>
		void grid_AfterUserSort(object Sender, Grid.AfterUserSortEventArgs e)
		{
			int idx = e.Col - 4;
			if (idx >= 0 && (T == null || !T.ShowTypes(ShowType.NoSort)))
			{
				SortIndicatorEnum indicator = grid.Column(e.Col).UserSortIndicator;
				Cell head = grid.Cell(0, e.Col);
				Column c = GetByTag(head.Tag);
				sortCol = " ORDER BY " + c.GetFullName(_sqlfk);
				sortCol += indicator == SortIndicatorEnum.Descending ? " DESC" : " ASC";
				sortCol = T.AddOrderId(sortCol, c.IsUnique);
				DoSearch(false);
			}
			else if (clrPos > 0)
				RefreshGrid();
		}

		/// <summary>
		/// On an editable foreign key column, this opens a Selector for the referenced table. The
		/// existing Selector is reused unless the cascade filter or the table has changed, in which
		/// case it is closed and recreated. On a read-only non-empty cell, it instead opens the
		/// referenced item, downloads an attached file, opens a two-id target, or runs the column's
		/// process.
		/// </summary>
		void grid_ButtonClick(object Sender, Grid.ButtonClickEventArgs e)
		{
			Cell head = grid.Cell(0, e.Col);
			string tag = head.Tag;
			Column c = GetByTag(tag);
			string filter;
			if (head.ForeColor == Color.Blue && c.IsForeign)
			{
				filter = c.GetReplaceVal(c.CascadeFilter, this);
				if (selector == null)
				{
					selector = new Selector();
					selector.FormClosing += new FormClosingEventHandler(selector_FormClosing);
				}
				else if (filter != selector.Cascade || selector.TableId != c.FkId)
				{
					if (selector != null) selector.Close();
					selector = new Selector();
					selector.FormClosing += new FormClosingEventHandler(selector_FormClosing);
				}
				selector.Multi = false;
				selector.TableId = c.FkId;
				selector.Cascade = filter;
				_PB.OpenChild(selector);
			}
			else if (grid.ActiveCell.Text != "")
			{
				if (c.IsForeign)
				{
					filter = "";
					// For one particular foreign table inside a Selector form, the edit is
					// filtered by store, using the Selector's origin for columns named with an
					// ORIG prefix and its destination for all others.
					if (_UI is Selector && c.FkId == 912)
					{
						if (c.ColumnName.StartsWith("ORIG"))
							filter = "STOREID=" + ((Selector)_UI).Orig;
						else
							filter = "STOREID=" + ((Selector)_UI).Dest;
					}
					OpenEdit(c.FkId, Func.ConvertInt(_rows[e.Row - 1][c.ColumnName]), false, filter, _PB);
				}
				else if (c.ControlType == ControlType.ListView)
				{
					DataRow dr = _rows[e.Row - 1];
					string path = dr[c.ColumnName + "_PATH"].ToString();
					TransBox box = new TransBox();
					box.LocalSaveFolder = "..\\Local\\" + dr[tag];
					// For one particular column the download path comes from FILENAME_PATH. When
					// the size text contains a '/', the file extension is swapped for .zip, so a
					// path ending in report.pdf becomes report.zip.
					if (c.ID == 7229)
					{
						path = dr["FILENAME_PATH"].ToString();
						if (dr[GetFx("FILESIZE")].ToString().Contains("/"))
							path = path.Replace(path.Substring(path.LastIndexOf('.')), ".zip");
					}
					box.AddFile(path);
					box.Completed += new RunWorkerCompletedEventHandler(box_Completed);
					OpenChild(box);
				}
				else if (!string.IsNullOrEmpty(c.CascadeFilter))
				{
					// Each comma-separated name is read straight from the row when the DataTable
					// has it, and otherwise through that column's SQL alias. Only exactly two ids,
					// an item id and a table id, open an editor.
					string[] names = c.CascadeFilter.Split(',');
					List<int> ids = new List<int>();
					DataRow dr = _rows[e.Row - 1];
					foreach (string name in names)
					{
						if (dr.Table.Columns.Contains(name))
							ids.Add(Func.ConvertInt(dr[name]));
						else
							ids.Add(Func.ConvertInt(dr[_sqlls[T[name]]]));
					}
					if (ids.Count == 2) OpenEdit(ids[0], ids[1], false, (Builder)null);
				}
				else if (!Func.IsNull(c.Process))
				{
					item_Click(c.DispName, c);
				}
			}
		}
		/// <summary>
		/// Stores the picked value in data column Col - 2, matching the grid-to-data offset, and
		/// repaints so grid_GetCellText shows it.
		/// </summary>
		void selector_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (selector.DialogResult == DialogResult.OK)
			{
				_rows[grid.ActiveCell.Row - 1][grid.ActiveCell.Col - 2] = selector.SQLX;
				grid.Refresh();
			}
		}
		/// <summary>
		/// When the remote file is a zip, it was saved under the original extension. The handler
		/// renames it to .zip, extracts it, and moves the extracted file (the remote name with .zip
		/// replaced by that extension) back to the local path, so the same local file is then
		/// opened.
		/// </summary>
		void box_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				string remote = ((FileTransferDownload)sender).RemoteFileName;
				string local = ((FileTransferBase)sender).LocalFilePath;
				if (remote.EndsWith(".zip"))
				{
					string ext = local.Substring(local.LastIndexOf("."));
					string zip = local.Replace(ext, ".zip");
					Func.FileMove(local, zip);
					UIFunc.ExtractZip(zip, false);
					string file = local.Substring(0, local.LastIndexOf("\\") + 1) + remote.Substring(remote.LastIndexOf("\\") + 1).Replace(".zip", ext);
					Func.FileMove(file, local);
				}
				_UI.ProcessStart(local);
			}
		}
		/// <summary>
		/// Replaces the link target with an empty URL and marks it changed, so the grid gets no
		/// address to follow.
		/// </summary>
		void grid_HyperLinkClick(object Sender, Grid.HyperLinkClickEventArgs e)
		{
			e.URL = "";
			e.Changed = true;
		}
		/// <summary>
		/// Provides every cell's text on demand from _rows. Data column idx equals grid column
		/// minus 2, so column 1 gives -1 and column 4 gives 2.
		/// </summary>
		void grid_GetCellText(object Sender, Grid.GetCellTextEventArgs e)
		{
			if (e.Row <= 0 || e.Col <= 0) return;
			int idx = e.Col - 2;
			// The row right after the last data row is the totals row. When summaries are shown,
			// the row-number column gets the total label and the other columns copy the same index
			// from _dataSum.
			if (e.Row - 1 == _rows.Length)
			{
				if (showSummary && idx >= 0 && idx < _sqlls.Count + 2)
				{
					if (idx == 1)
						e.Text = Func.StrConv("合计");
					else if (_dataSum != null && _dataSum.Table.Columns.Count > idx && !_dataSum[idx].Equals(DBNull.Value))
						e.Text = _dataSum[idx].ToString();
					e.Changed = true;
				}
			}
			else
			{
				if (_rows.Length == 0 || _rows.Length < e.Row) return;
				DataRow dr = _rows[e.Row - 1];
				if (idx < 0)
				{
					// Column 1 shows whether the DataRow differs from its loaded state, which
					// drives the checkbox; a "Locked" data column, when present, also locks the
					// whole grid row.
					e.Text = (dr.RowState != DataRowState.Unchanged).ToString();
					e.Changed = true;
					if (_dataTable.Columns.Contains("Locked"))
						grid.Row(e.Row).Locked = Func.ConvertFlg(dr["Locked"]);
				}
				if (!e.Changed && dr.RowState != DataRowState.Detached)
				{
					// Merged cells are blanked, and status codes are turned into their display
					// names.
					if (IsMerge(dr, e.Row, e.Col))
						e.Text = "";
					else
					{
						string tag = grid.Cell(0, e.Col).Tag;
						string text = dr[tag].ToString();
						Column c = GetByTag(tag);
						if (c != null && c.IsStatus)
							text = c.Status.GetText(Func.ConvertInt(text), c.Multi);
						e.Text = text;
					}
				}
				e.Changed = true;
			}
		}
		/// <summary>
		/// Looks up the Column whose alias equals the tag, ignoring case, by scanning all of
		/// _sqlls. It returns null when nothing matches.
		/// </summary>
		public Column GetByTag(string tag)
		{
			foreach (Column c in _sqlls.Keys)
				if (_sqlls[c].ToUpper() == tag.ToUpper()) return c;
			return null;
		}
		/// <summary>
		/// Draws a 2-pixel white line over the top border of a merged cell, so it visually joins
		/// the cell above.
		/// </summary>
		void grid_OwnerDrawCell(object Sender, Grid.OwnerDrawCellEventArgs e)
		{
			if (e.Row <= 0 || e.Row > _rows.Length || e.Col <= 1) return;
			DataRow dr = _rows[e.Row - 1];
			if (IsMerge(dr, e.Row, e.Col))
			{
				Rectangle rect = e.Bounds;
				e.Graphics.DrawLine(new Pen(Color.White, 2), rect.X, rect.Y - 1, rect.X + rect.Width, rect.Y - 1);
			}
		}
		/// <summary>
		/// A cell merges when its column is flagged, its value is not null, and the value equals
		/// the row above (_rows[row - 2]). If the column to its left is also flagged, that column
		/// must match the row above too, and likewise two columns to the left. The first visible
		/// row (TopRow) never merges, so it always shows its value.
		/// </summary>
		bool IsMerge(DataRow dr, int row, int col)
		{
			int idx = col - 2;
			if (row > grid.TopRow && mergs.Length > col && mergs[col] && !dr[idx].Equals(DBNull.Value) && dr[idx].Equals(_rows[row - 2][idx]))
			{
				if (!mergs[col - 1] || !dr[idx - 1].Equals(DBNull.Value) && dr[idx - 1].Equals(_rows[row - 2][idx - 1]))
				{
					if (col >= 2 && mergs[col - 2])
						return !dr[idx - 2].Equals(DBNull.Value) && dr[idx - 2].Equals(_rows[row - 2][idx - 2]);
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Marks the row as changed and tints grid columns 3 to the last. The tint is cleared by
		/// RejectChanges, which also restores the original values.
		/// </summary>
		void SetModified(DataRow dr, int row)
		{
			dr.SetModified();
			grid.Range(row, 3, row, grid.Cols - 1).BackColor = Const.SELECT;
		}
		void RejectChanges(DataRow dr, int row)
		{
			dr.RejectChanges();
			grid.Range(row, 3, row, grid.Cols - 1).BackColor = Const.WHITE;
		}
		/// <summary>
		/// Compares every unlocked data column with its original version. If none differ, the row's
		/// change is undone, so setting a value back to what it was clears the row's modified mark.
		/// </summary>
		void RejectChangesWhenEqual(DataRow dr, int row, int col)
		{
			for (int i = 4; i < grid.Cols; i++)
			{
				if (!grid.Column(i).Locked)
				{
					string tag = grid.Cell(0, i).Tag;
					if (dr[tag, DataRowVersion.Original].ToString() != dr[tag].ToString()) return;
				}
			}
			RejectChanges(dr, row);
		}
		/// <summary>
		/// Writes a user edit into the backing DataRow at index Col - 2. A checkbox's new state is
		/// the opposite of the cell's current text. In column 1 it sets or undoes the row's
		/// modified state; in other columns it stores 1 or 0.
		/// </summary>
		void grid_CellChanging(object Sender, Grid.CellChangingEventArgs e)
		{
			if (e.Row == 0) return;
			int row = e.Row;
			int col = e.Col;
			int idx = e.Col - 2;
			if (row > _rows.Length) return;
			DataRow dr = _rows[row - 1];
			string text = grid.Cell(row, col).Text;
			string tag = grid.Cell(0, col).Tag;
			Column c = GetByTag(tag);
			if (grid.Column(col).CellType == CellTypeEnum.CheckBox)
			{
				bool check = !Func.ConvertFlg(text);
				if (col == 1)
				{
					if (check) SetModified(dr, row);
					else RejectChanges(dr, row);
				}
				else
				{
					dr[idx] = check ? 1 : 0;
					RejectChangesWhenEqual(dr, row, col);
				}
			}
			else if (grid.Column(col).CellType == CellTypeEnum.ComboBox)
			{
				FlexCell.ComboBox combo = grid.ComboBox(col);
				combo.AutoComplete = true;
				// A typed status name is mapped back to its value by exact match. Only a positive
				// match is written, so an unknown name leaves the field unchanged.
				List<StatusDt> list = (List<StatusDt>)combo.DataSource;
				if (!Func.IsNull(text))
				{
					int value = 0;
					foreach (StatusDt s in list)
						if (s.StatusName == text)
						{
							value = s.StatusValue;
							break;
						}
					if (value > 0) dr[idx] = value;
				}
			}
			else if (c != null)
			{
				// Guid columns are converted as strings. Read-only columns, and tables that have a
				// TaxRate column, go through SetExprValue. A date written into a non-date column
				// is stored as text in the column's date format, and the minimum date becomes
				// null.
				DataType type = c.DataType == DataType.Guid ? DataType.String : c.DataType;
				object val = Func.ConvertAny(type, text);
				if (_dataTable.Columns[idx].ReadOnly || _dataTable.Columns.Contains("TaxRate"))
					SetExprValue(dr, col, val);
				else if (val is DateTime && _dataTable.Columns[idx].DataType != typeof(DateTime))
				{
					DateTime date = Func.ConvertDate(val);
					if (date == Const.MinDay)
						dr[idx] = DBNull.Value;
					else
						dr[idx] = date.ToString(c.DTFMT);
				}
				else
					dr[idx] = val;
			}
			// Each extra total is rebuilt as its fixed base plus the current column sum, so the
			// totals row follows the edit.
			if (htOthers != null)
			{
				foreach (int key in htOthers.Keys)
					_dataSum[key] = htOthers[key] + GetDtSum(key);
			}
			// Repaints the edited row and the last (totals) row so both show the new values.
			for (int i = 1; i < grid.Cols; i++)
			{
				grid.Cell(row, i).Refresh();
				grid.Cell(grid.Rows - 1, i).Refresh();
			}
		}
		public void grid_ComboDropDown(object Sender, Grid.ComboDropDownEventArgs e)
		{
		}
		void grid_ComboClick(object Sender, Grid.ComboClickEventArgs e)
		{
		}
		/// <summary>
		/// Records the clicked row's key in selId. On a button column it finds the column's right
		/// edge by summing the widths of frozen columns and of columns from LeftCol onward. A click
		/// inside the 16 pixels before that edge unlocks the cell so its button can act, and any
		/// other click locks it. For example, with a right edge at 300, clicks at x 285 to 299
		/// unlock it.
		/// </summary>
		void grid_MouseDown(object Sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right) return;
			int index = grid.MouseRow - 1;
			int col = grid.MouseCol;
			int x = e.X;
			if (index < 0) return;
			if (index < _rows.Length)
			{
				selId = _rows[index][0].ToString();
				FlexCell.Column column = grid.Column(col);
				if (column != null && column.CellType == CellTypeEnum.Button)
				{
					int right = 0;
					for (int i = 1; i <= col; i++)
					{
						if (i <= grid.FrozenCols || i >= grid.LeftCol)
							right += grid.Column(i).Width;
					}
					Cell cell = grid.Cell(index + 1, col);
					if (right - 16 < x && x < right)
					{
						grid.SelectionMode = SelectionModeEnum.flexSelectionByRow;
						cell.Locked = false;
						grid.SelectionMode = SelectionModeEnum.flexSelectionByRow;
					}
					else
					{
						cell.Locked = true;
						if (!alwaysCell) grid.SelectionMode = SelectionModeEnum.flexSelectionFree;
					}
				}
			}
			else if (index == _rows.Length)
			{
				selId = "";
				if (!alwaysCell) grid.SelectionMode = SelectionModeEnum.flexSelectionFree;
			}
			// Any left click ends the sorting state, so later double-clicks open items again.
			sorting = false;
		}
	}
}
