/*
 * Handles the SKU entry bar of a document editor and its report view. Typing in the SKU box builds
 * a style query from the cached GRIDSQL template, runs it, and shows the matches in a drop-down
 * FlexCell grid. Choosing a row, or pressing Enter, goes through DoSkuAdd. DoSkuAdd either calls a
 * table-specific stored procedure or falls back to the discount list and the single-item add, then
 * raises DoSkuAdded. A second region swaps the detail grid for a ReportViewer with its own search
 * toolbar. The shared caches _GRIDSQL and gridSql must be set to null whenever the drop limit or
 * the stock filter changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using Normetro.Frame.WinUI;
using Normetro.Frame.Common;
using Microsoft.Reporting.WinForms;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Asks for the maximum number of rows the style drop-down may show. Only values from 2 to
        /// 50 are stored: entering 60 shows a warning and keeps the old limit.
        /// </summary>
        private void lbSku_Click(object sender, System.EventArgs e)
        {
            InputBox box = new InputBox();
            box.Label = "请输入最大拉下数";
            box.Value = Const.DROP_NUM.ToString();
            if (box.Open())
            {
                int n = Func.ConvertInt(box.Value, 10);
                if (n < 2 || n > 50)
                    ShowWarning("数量在2-50之间");
                else
                {
                    Const.DROP_NUM = n;
                    // Both cached queries embed the old limit in their rownum clause, so both are
                    // cleared and rebuilt on the next keystroke.
                    _GRIDSQL = null;
                    gridSql = null;
                }
            }
        }

        /// <summary>
        /// On a pad device this restyles the record navigator for touch use: localized captions, a
        /// 45-pixel bar and each button's image above its text.
        /// </summary>
        private void Navi2Pad(BindingNavigator toolNavi)
        {
            if (toolNavi != null && Func.IsPad)
            {
                ToolStripButton moveFirst2 = (ToolStripButton)toolNavi.Items["toolFirst"];
                ToolStripButton movePrevious2 = (ToolStripButton)toolNavi.Items["toolPrev"];
                ToolStripButton moveNext2 = (ToolStripButton)toolNavi.Items["toolNext"];
                ToolStripButton moveLast2 = (ToolStripButton)toolNavi.Items["toolLast"];
                ToolStripButton condSearch2 = (ToolStripButton)toolNavi.Items["toolCond"];
                ToolStripButton save2 = (ToolStripButton)toolNavi.Items["toolBatch"];
                moveFirst2.Text = Func.StrConv("首页");
                movePrevious2.Text = Func.StrConv("上页");
                moveNext2.Text = Func.StrConv("下页");
                moveLast2.Text = Func.StrConv("尾页");
                // The search and batch buttons are looked up by name and may be absent, so they
                // are checked for null before they are renamed.
                if (condSearch2 != null)
                    condSearch2.Text = Const.Search;
                if (save2 != null)
                    save2.Text = Const.Update;
                toolNavi.Font = Const.ToolFont;
                toolNavi.AutoSize = false;
                toolNavi.Height = 45;
                // Only ToolStripButton items are restyled, which leaves labels, text boxes and
                // separators in the navigator unchanged.
                foreach (ToolStripItem t in toolNavi.Items)
                {
                    if (t is ToolStripButton)
                    {
                        t.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        t.TextImageRelation = TextImageRelation.ImageAboveText;
                    }
                }
            }

            ((System.ComponentModel.ISupportInitialize)(toolNavi)).EndInit();
            // These closing calls run whether or not the pad styling was applied, so the
            // navigator's initialization is always finished here.
            toolNavi.ResumeLayout(false);
            toolNavi.PerformLayout();
        }

        /// <summary>
        /// Runs the stored procedure GetPosMainDt_SUM for the current POS item only if that
        /// procedure exists, and writes its CT column into the txRetailSum navigator box. It
        /// returns null when the procedure is absent, so callers must handle a missing row.
        /// </summary>
        public DataRow GetPosMainDt_SUM()
        {
            if (Func.HasProc("GETPOSMAINDT_SUM"))
            {
                DataRow dr = _DB.ExecuteDataRow("GetPosMainDt_SUM", PosMain.Instance.ItemId);
                _Navi.Items["txRetailSum"].Text = dr["CT"].ToString();
                return dr;
            }
            return null;
        }

        #region 商品款号和名称db
        /// <summary>
        /// Lazily builds the shared style search SQL and caches it in the static _GRIDSQL. The
        /// result is still a format string whose {0} is later filled with the typed text.
        /// </summary>
        static string GRIDSQL
        {
            get
            {
                if (_GRIDSQL == null)
                {
                    string barcode = "";
                    try
                    {
                        // The barcode OR-clause is added only when the company has rows in
                        // defstylebar. If the count query fails, the clause is left out.
                        if (Func.UI.DB.ExecuteScalarStr("select count(1) from defstylebar where cid=:1", Func.UI.CID) != "0")
                            barcode = "or exists(select 1 from defstylebar b where b.cid=" + Func.UI.CID + " and b.styleid=s.id and b.barcode LIKE '%{0}%' ) ";
                    }
                    catch
                    { }
                    Tables tables = Func.UI.FM.Tables;
                    Column csku = tables[297][4022];
                    Column cserial = tables[297][4035];
                    Column cprice = tables[297][4036];
                    // The serial number and price columns are selected only when the user has the
                    // Unique permission on them, and each is aliased to its display name. This
                    // lets the grid show between two and four columns.
                    string s_serial = cserial.HasPermis(PermisType.Unique) ? ",s.SERIALNO " + cserial.DispName : "";
                    string s_price = cprice.HasPermis(PermisType.Unique) ? ",s.DPRICE " + cprice.DispName : "";
                    // Uses table 335's configured sort column, or STYLE when none is set.
                    string sort = Func.IsNull(tables[335].SortCol) ? "STYLE" : tables[335].SortCol;
                    string filter =csku.AllCascadeFilter.Replace("DEFSTYLEVIEW.","s.");
                    // The ORDER BY must stay in this template because txSku_TextChanged inserts
                    // the stock filter just before it. The outer rownum cut is applied after
                    // sorting, so with DROP_NUM 10 the first 10 styles in sort order are returned.
                    _GRIDSQL = string.Format("SELECT * FROM (SELECT s.STYLE,s.STYLENAME{4} FROM DEFSTYLE s WHERE s.CID={0} AND s.IsDel=0 \r\nAND ({1} {2}) {3} ORDER BY {5} ASC) where rownum<=" + Const.DROP_NUM, Func.UI.CID, Func.StyleSearch("s.",s_serial,s_price), barcode, filter, s_serial + s_price, sort);
                }
                return _GRIDSQL;
            }
        }

        /// <summary>
        /// Live lookup while typing in the SKU box. It creates the drop-down grid on first use,
        /// builds the per-session query once, runs it with the current text and sizes the grid to
        /// fit. If the box is empty the grid is hidden.
        /// </summary>
        private void txSku_TextChanged(object sender, EventArgs e)
        {
            try
            {
                ToolStripTextBox txCell = (ToolStripTextBox)sender;
                if (gridSku == null)
                {
                    // The grid is created once and parented to the text box's tool strip
                    // container. Its double-click, Enter and leave handlers are wired only on this
                    // first pass.
                    gridSku = CreateGrid(false, new FlexCell.Grid());
                    gridSku.Locked = true;
                    gridSku.Location = new Point(_Tool.Location.X + 50, _Tool.Location.Y + 25);
                    gridSku.DoubleClick += new FlexCell.Grid.DoubleClickEventHandler(gridSku_DoubleClick);
                    gridSku.Leave += new EventHandler(gridSku_Leave);
                    gridSku.KeyDown += new FlexCell.Grid.KeyDownEventHandler(gridSku_KeyDown);
                    gridSku.Cols = 3;
                    gridSku.Cell(0, 1).Text = "款号";
                    gridSku.Cell(0, 2).Text = "品名";
                    gridSku.SelectionMode = FlexCell.SelectionModeEnum.ByRow;
                    gridSku.MinimumSize = new Size(150, 270);
                    txCell.Owner.Parent.Controls.Add(gridSku);
                }
                if (txCell.Text.Length > 0)
                {
                    // gridSql is the per-form copy of GRIDSQL. It is rebuilt only when null, and
                    // chkQty_Click with chkHav or lbSku_Click reset it.
                    if (gridSql == null)
                    {
                        gridSql = GRIDSQL;
                        ToolStripButton chk = (ToolStripButton)_Tool.Items[4];
                        // Tool item 4 is the on-hand toggle. When it is checked, the query is
                        // limited to styles with available stock in the store chosen on the edit
                        // panel whose column memo is "出库".
                        if (chk.Checked)
                        {
                            string sqlChk = "";
                            if (_PB != null)
                            {
                                string storeId = "";
                                foreach (PanelEx p in _PB._editPanels)
                                {
                                    if (p.C.Memo == "出库")
                                    {
                                        // The store is found by name through max(id), so a
                                        // duplicate store name resolves to the highest id. If no
                                        // store is found, sqlChk stays empty and the insertion
                                        // adds nothing.
                                        storeId = Func.UI.DB.ExecuteScalarStr("select max(id) from defstore where cid=:1 and storename=:2", Func.UI.CID, p.GetEditVal());
                                        break;
                                    }
                                }
                                if (!Func.IsNull(storeId))
                                    sqlChk = " and exists(select 1 from accstock b, defsku c where b.storeid=" + storeId + " and b.skuid=c.id and c.styleid=s.id and b.qtycan>0) ";
                            }
                            // Inserts the stock filter before ORDER BY so that it joins the inner
                            // WHERE clause rather than following the sort.
                            int j = gridSql.IndexOf("ORDER BY");
                            gridSql = gridSql.Insert(j, sqlChk);
                        }
                    }
                    gridSku.AutoRedraw = false;
                    // Resets the grid to its header row only, so an empty result leaves no rows
                    // from the previous search.
                    gridSku.Rows = 1;
                    // The typed text is trimmed, upper-cased and has single quotes doubled before
                    // it fills {0}. For example, o'k becomes O''K.
                    DataSet ds = Func.UI.DB.ExecuteDataSetStr(string.Format(gridSql, txCell.Text.Trim().ToUpper().Replace("'", "''")));
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataTable dt = ds.Tables[0];
                        gridSku.Rows = dt.Rows.Count + 1;
                        gridSku.Cols = dt.Columns.Count + 1;
                        // Columns beyond STYLE and STYLENAME come from the optional serial and
                        // price fields. Their headers take the SQL alias names, and double columns
                        // are right-aligned.
                        if (gridSku.Cols > 3)
                        {
                            gridSku.Cell(0, 3).Text = dt.Columns[2].ColumnName;
                            if (dt.Columns[2].DataType == typeof(double))
                                gridSku.Column(3).Alignment = FlexCell.AlignmentEnum.RightCenter;
                        }
                        if (gridSku.Cols > 4)
                        {
                            gridSku.Cell(0, 4).Text = dt.Columns[3].ColumnName;
                            if (dt.Columns[3].DataType == typeof(double))
                                gridSku.Column(4).Alignment = FlexCell.AlignmentEnum.RightCenter;
                        }
                        int j = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            j++;
                            gridSku.Cell(j, 1).Text = dr[0].ToString();
                            gridSku.Cell(j, 2).Text = dr[1].ToString();
                            if (gridSku.Cols > 3)
                                gridSku.Cell(j, 3).Text = Func.ConvertStr(dr[2]);
                            if (gridSku.Cols > 4)
                                gridSku.Cell(j, 4).Text = Func.ConvertStr(dr[3]);
                        }
                    }
                    gridSku.Column(1).AutoFit();
                    gridSku.Column(2).AutoFit();
                    // The width is column 1 plus column 2 plus 20 pixels of margin, and column 3's
                    // width is added when that column exists.
                    gridSku.Width = gridSku.Column(1).Width + gridSku.Column(2).Width + 20;
                    if (gridSku.Cols > 3)
                    {
                        gridSku.Column(3).AutoFit();
                        gridSku.Width += gridSku.Column(3).Width;
                    }
                    // Redraw is suspended while the grid is filled and turned back on only after
                    // BringToFront and Refresh, which keeps the grid from flickering while its
                    // rows change.
                    gridSku.BringToFront();
                    gridSku.Refresh();
                    gridSku.AutoRedraw = true;
                    gridSku.Visible = true;
                }
                else
                    gridSku.Visible = false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Copies the style code from column 1 of the active row into the SKU box (tool item 1),
        /// hides the drop-down and runs the normal add path.
        /// </summary>
        void gridSku_DoubleClick(object Sender, EventArgs e)
        {
            ToolStripTextBox txCell = (ToolStripTextBox)_Tool.Items[1];
            txCell.Text = gridSku.Cell(gridSku.ActiveCell.Row, 1).Text;
            gridSku.Visible = false;
            DoSkuAdd();
        }

        void gridSku_KeyDown(object Sender, KeyEventArgs e)
        {
            // Enter in the grid acts the same as a double-click, so keyboard users can pick a
            // match.
            if(e.KeyCode == Keys.Return)
                gridSku_DoubleClick(Sender, e);
        }

        /// <summary>
        /// Hides the drop-down when the SKU box loses focus, unless focus went into the grid.
        /// Without that check, clicking a row would hide the grid before the click registers.
        /// </summary>
        private void txSku_LostFocus(object sender, EventArgs e)
        {
            if (gridSku != null && !gridSku.ContainsFocus)
                gridSku.Visible = false;
        }

        void gridSku_Leave(object sender, EventArgs e)
        {
            if (gridSku != null && !gridSku.ContainsFocus)
                gridSku.Visible = false;
        }

        /// <summary>
        /// Selects the whole box content on focus so the next scan or keystroke replaces the
        /// previous code.
        /// </summary>
        private void txSku_GotFocus(object sender, EventArgs e)
        {
            if (sender is ToolStripTextBox)
            {
                ((ToolStripTextBox)sender).SelectAll();
                ((ToolStripTextBox)sender).Focus();
            }
        }

        /// <summary>
        /// Shared toggle for the tool-strip check buttons, told apart by Name. A null sender means
        /// tool item 3 and allows the toggle to be triggered from code.
        /// </summary>
        private void chkQty_Click(object sender, System.EventArgs e)
        {
            if (sender == null)
                sender = _Tool.Items[3];
            ToolStripButton chk = (ToolStripButton)sender;
            chk.Checked = !chk.Checked;
            chk.Image = chk.Checked ? Normetro.Frame.WinUI.Properties.Resources._checked : Normetro.Frame.WinUI.Properties.Resources._unchecked;
            // chkQty is persisted in Const.SHOWCHKQTY. chkHav clears gridSql so the next keystroke
            // rebuilds the query with or without the stock filter.
            if (chk.Name == "chkQty")
                Const.SHOWCHKQTY = chk.Checked;
            else if (chk.Name == "chkHav")
                gridSql = null;
        }

        /// <summary>
        /// Raised through DoSkuAddFocus after a successful material scan, with the returned DataRow
        /// as sender. Handlers are kept in the gw delegate field.
        /// </summary>
        public event EventHandler DoSkuAdded
        {
            add
            {
                // Compare-and-swap loop: it combines the handler into a snapshot of gw and retries
                // if another thread replaced gw in the meantime, so concurrent subscriptions are
                // not lost.
                EventHandler eventHandler = gw;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref gw, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves gw unchanged.
                EventHandler eventHandler = gw;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = Interlocked.CompareExchange<EventHandler>(ref gw, value2, eventHandler2);
                }
                while ((object)eventHandler != eventHandler2);
            }
        }

        private void btSkuAdd_Click(object sender, System.EventArgs e)
        {
            DoSkuAdd();
        }

        /// <summary>
        /// Opens the batch scan child with a back-reference to this builder and the current
        /// document id.
        /// </summary>
        private void btScan_Click(object sender, EventArgs e)
        {
            BatchScan carton = new BatchScan();
            carton.B = this;
            carton.Query = _PB._ItemId;
            OpenChild(carton);
        }

        /// <summary>
        /// Opens the matrix child the same way as the scan window, with the builder reference and
        /// the current document id.
        /// </summary>
        private void btDoc_Click(object sender, EventArgs e)
        {
            MatrixRef carton = new MatrixRef();
            carton.B = this;
            carton.Query = _PB._ItemId;
            OpenChild(carton);
        }

        private void btInsert_Click(object sender, EventArgs e)
        {
            DoInsert();
        }
        #endregion
        #region 切换单身
        /// <summary>
        /// Switches the tab page containing _Tool between the detail grid with its navigator and
        /// the report panel. If there are several controls of one kind, the last one found is used.
        /// </summary>
        private void btRdlcDt_Click(object sender, System.EventArgs e)
        {
            try
            {
                TabPage tp = (TabPage)_Tool.Parent;
                FlexCell.Grid gd = null;
                BindingNavigator bd = null;
                Panel gbRdlc = null;
                foreach (Control c in tp.Controls)
                {
                    if (c is FlexCell.Grid)
                        gd = (FlexCell.Grid)c;
                    else if (c is BindingNavigator)
                        bd = ((BindingNavigator)c);
                    else if (c is Panel)
                    {
                        gbRdlc = ((Panel)c);
                    }
                }
                if (!gbRdlc.Visible)
                {
                    // The report viewer and its toolbar are built only the first time the panel is
                    // shown, when it still has no child controls.
                    if (gbRdlc.Controls.Count == 0)
                        LoadRdlcDt(gbRdlc);
                    bd.Visible = gd.Visible = false;
                    gbRdlc.Visible = true;
                    // Adding _Tool to the tab page moves it there, so the SKU bar stays visible
                    // while the report is shown.
                    tp.Controls.Add(_Tool);
                    Const.HEADGRID = true;
                }
                else
                {
                    bd.Visible = gd.Visible = true;
                    gbRdlc.Visible = false;
                    Const.HEADGRID = false;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Builds the report viewer and its bottom search toolbar inside the given panel, loads the
        /// report definition and runs an initial search.
        /// </summary>
        private void LoadRdlcDt(System.Windows.Forms.Panel gbMain)
        {
            ToolStrip toolStrip1 = new ToolStrip();
            toolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
            _Rdlc = new Microsoft.Reporting.WinForms.ReportViewer();
            _Rdlc.ShowToolBar = false;
            _Rdlc.Dock = System.Windows.Forms.DockStyle.Fill;

            ToolStripSeparator toolStripSeparator1 = new ToolStripSeparator();
            ToolStripSeparator toolStripSeparator2 = new ToolStripSeparator();
            ToolStripSeparator toolStripSeparator3 = new ToolStripSeparator();
            ToolStripButton btSearch = new ToolStripButton();
            ToolStripButton btExcel = new ToolStripButton();
            ToolStripTextBox csStyle = new ToolStripTextBox();
            ToolStripTextBox csName = new ToolStripTextBox();
            ToolStripTextBox csClrName = new ToolStripTextBox();
            ToolStripLabel lbStyle = new System.Windows.Forms.ToolStripLabel();
            ToolStripLabel lbName = new System.Windows.Forms.ToolStripLabel();
            ToolStripLabel lbClrName = new System.Windows.Forms.ToolStripLabel();
            ToolStripButton btMax = new ToolStripButton();
            ToolStripButton btBorder = new ToolStripButton();

            gbMain.SuspendLayout();
            toolStrip1.SuspendLayout();
            // The viewer is added first and the toolbar second. RdlcSearch_Click depends on this
            // order when it reads Parent.Controls[1] as the toolbar.
            gbMain.Controls.Add(_Rdlc);
            gbMain.Controls.Add(toolStrip1);
            toolStrip1.AutoSize = false;
            toolStrip1.BackColor = System.Drawing.SystemColors.Window;
            toolStrip1.Font = new System.Drawing.Font("宋体", 10F);
            toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            // This item order is fixed: RdlcSearch_Click reads the style, name and colour text
            // boxes at indexes 1, 3 and 5.
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            lbStyle,
            csStyle,
            lbName,
            csName,
            lbClrName,
            csClrName,
            btSearch,
            toolStripSeparator1,
            btExcel,
            toolStripSeparator2,
            btMax,
            toolStripSeparator3,
            btBorder});

            btSearch.Image = global::Normetro.Frame.WinUI.Properties.Resources.searchor;
            btSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            btSearch.Name = "btSearch";
            btSearch.Size = new System.Drawing.Size(55, 27);
            btSearch.Text = Const.Search;
            btSearch.Click += new System.EventHandler(RdlcSearch_Click);

            btExcel.Image = global::Normetro.Frame.WinUI.Properties.Resources.exporttoexcel;
            btExcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            btExcel.Name = "btExcel";
            btExcel.Size = new System.Drawing.Size(90, 27);
            btExcel.Text = "导出Excel";
            btExcel.Click += new System.EventHandler(RdlcExcel_Click);

            btMax.Image = global::Normetro.Frame.WinUI.Properties.Resources.max;
            btMax.ImageTransparentColor = System.Drawing.Color.Magenta;
            btMax.Name = "btMax";
            btMax.Size = new System.Drawing.Size(90, 27);
            btMax.Text = "全屏";
            // The Excel, full-screen and border buttons share RdlcExcel_Click, which tells them
            // apart by their Name values.
            btMax.Click += new System.EventHandler(RdlcExcel_Click);

            btBorder.Image = global::Normetro.Frame.WinUI.Properties.Resources.template;
            btBorder.ImageTransparentColor = System.Drawing.Color.Magenta;
            btBorder.Name = "btBorder";
            btBorder.Size = new System.Drawing.Size(90, 27);
            btBorder.Text = "边框";
            btBorder.Click += new System.EventHandler(RdlcExcel_Click);

            lbStyle.Size = new System.Drawing.Size(49, 27);
            lbStyle.Text = "款号：";
            csStyle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            csStyle.Size = new System.Drawing.Size(100, 30);
            csStyle.KeyDown += new KeyEventHandler(RdlcAct_KeyDown);

            lbName.Size = new System.Drawing.Size(49, 27);
            lbName.Text = "品名：";
            csName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            csName.Size = new System.Drawing.Size(100, 30);
            csName.KeyDown += new KeyEventHandler(RdlcAct_KeyDown);

            lbClrName.Size = new System.Drawing.Size(49, 27);
            lbClrName.Text = "颜色：";
            csClrName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            csClrName.Size = new System.Drawing.Size(100, 30);
            csClrName.KeyDown += new KeyEventHandler(RdlcAct_KeyDown);

            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            gbMain.ResumeLayout(false);
            // With borders on, the document map button is hidden.
            if (Const.RDLCBORDER) _Rdlc.ShowDocumentMapButton = false;
            RdlcGrid.LoadRdlc(_Rdlc,_PB);
            // Runs the first search with no filters, so the report opens with all rows for the
            // current document.
            RdlcSearch_Click(null, null);
        }

        private void RdlcAct_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in any of the three filter boxes runs the search.
            if (e.KeyCode == Keys.Return)
                RdlcSearch_Click(sender, e);
        }
        /// <summary>
        /// Dispatches the report toolbar buttons by Name. The full-screen button also shows the
        /// viewer's own toolbar whenever the top panel of a DataEdit form is hidden.
        /// </summary>
        private void RdlcExcel_Click(object sender, EventArgs e)
        {
            if (_Rdlc != null)
            {
                string name = ((ToolStripItem)sender).Name;
                if (name == "btExcel")
                    RdlcGrid.ExportFile(_Rdlc, _PB, true);
                else if (name == "btMax")
                {
                    Navi_Search((ToolStripItem)sender);
                    if (_UI is DataEdit)
                        _Rdlc.ShowToolBar = !_PB._plTop.Visible;
                }
                else if (name == "btBorder")
                {
                    // Toggles the border flag. With borders off, the report switches to print
                    // layout at page width; with borders on, it returns to the normal display
                    // mode.
                    Const.RDLCBORDER = !Const.RDLCBORDER;
                    if (!Const.RDLCBORDER)
                    {
                        _Rdlc.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.PrintLayout);
                        _Rdlc.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
                    }
                    else
                        _Rdlc.SetDisplayMode(Microsoft.Reporting.WinForms.DisplayMode.Normal);
                }
            }
        }
        /// <summary>
        /// Builds an AND-chained filter from the non-empty filter boxes. For example, style A1 with
        /// colour red gives " and &lt;style condition&gt; and &lt;clrname condition&gt;". It then
        /// reruns the report for the current document.
        /// </summary>
        private void RdlcSearch_Click(object sender, EventArgs e)
        {
            if (_Rdlc != null)
            {
                ToolStrip childs = (ToolStrip)_Rdlc.Parent.Controls[1];
                string condition = "";
                if (!string.IsNullOrEmpty(childs.Items[1].Text)) condition += " and " + Func.GetCodeSql("style", childs.Items[1].Text);
                if (!string.IsNullOrEmpty(childs.Items[3].Text)) condition += " and " + Func.GetCodeSql("styleName", childs.Items[3].Text);
                if (!string.IsNullOrEmpty(childs.Items[5].Text)) condition += " and " + Func.GetCodeSql("clrname", childs.Items[5].Text);

                RdlcGrid.Search(_Wait, _Rdlc, "=" + _PB._ItemId, condition);
            }
        }
        #endregion

        /// <summary>
        /// Scan path for material tables (ColSkuId is MATID). It runs the SCANMAT template, filled
        /// with the table's insert pieces, for the code and quantity.
        /// </summary>
        private void DoMatAdd()
        {
            ToolStripTextBox txCell = (ToolStripTextBox)_Tool.Items[1];
            ToolStripTextBox txQty = (ToolStripTextBox)_Tool.Items[2];
            ToolStripButton chk = (ToolStripButton)_Tool.Items[3];
            // In quantity-first mode (item 3 checked), the first Enter only moves to the quantity
            // box. The next Enter, with that box focused, performs the add.
            if (chk.Checked && !txQty.Focused)
            {
                txQty.Focus();
                txQty.SelectAll();
            }
            else
            {
                string sku = txCell.Text;
                if (sku.Length == 0)
                {
                    txCell.Focus();
                    return;
                }
                string sql = string.Format(TSQL.SCANMAT, T.RealTable, T.ExecSaved(1), T.ExecSaved(0), T.InsertMS, _PB.ExecSaved(), T.ColSkuId, T.ColQty, _PB.MatType,IsSkuAdd2);
                try
                {
                    // The quantity text is converted with 1m as the second argument. On success
                    // the box is cleared, the detail is reloaded and the returned row is selected.
                    DataRow dr = _DB.ExecuteDataRowSql(sql, sku, Func.ConvertMoney(txQty.Text, 1m), _UserId, _PB._ItemId);
                    Func.Ding(true);
                    txCell.Text = "";
                    txCell.Focus();
                    DoSearch();
                    DoSkuAddFocus(dr);
                }
                catch (Exception ex)
                {
                    Func.Ding(false);
                    ShowWarning(ex);
                    // After a failure the code stays selected, so the next scan replaces it.
                    txCell.SelectAll();
                    txCell.Focus();
                }
            }
        }

        /// <summary>
        /// Selects the returned row when it has an ID column, then notifies DoSkuAdded subscribers
        /// with the row as sender and null event args.
        /// </summary>
        private void DoSkuAddFocus(DataRow dr)
        {
            if (dr != null && dr.Table.Columns.Contains("ID"))
                SelId = dr["ID"].ToString();

            if (gw != null)
                gw(dr, null);
        }
        /// <summary>
        /// Interprets the text returned by a table's custom DoSkuAdd procedure. -1 refreshes the
        /// data, -2 reruns the search and -3 does both. Any other value is converted to an int, and
        /// a positive one such as 125 is set as SelId before the search.
        /// </summary>
        private void DoSkuAddCustom(String rst)
        {
            Func.Ding(true);
            if (rst.Equals("-1"))
                DoRefreshData();
            else if (rst.Equals("-2"))
                DoSearch();
            else if (rst.Equals("-3"))
            {
                DoRefreshData();
                DoSearch();
            }
            else
            {
                int n = Func.ConvertInt(rst);
                if (n > 0)
                    SelId = rst;
                DoSearch();
            }
        }
        /// <summary>
        /// Main add path for the SKU box. Material tables go to DoMatAdd; otherwise the custom
        /// procedure is tried first, then the discount list, then the plain or serial-number add.
        /// </summary>
        private void DoSkuAdd()
        {            
            if (T.ColSkuId == "MATID")
            {
                DoMatAdd();
                return;
            }
            ToolStripTextBox txCell = (ToolStripTextBox)_Tool.Items[1];
            ToolStripTextBox txQty = (ToolStripTextBox)_Tool.Items[2];
            ToolStripButton chk = (ToolStripButton)_Tool.Items[3];
            if (chk.Checked && !txQty.Focused)
            {
                txQty.Focus();
                txQty.SelectAll();
            }
            else
            {
                string sku = txCell.Text.Trim();
                if (sku.Length == 0)
                {
                    txCell.Focus();
                    return;
                }
                try
                {
                    string rst = "";
                    // The procedure <TableName>_DoSkuAdd is called only when the table memo
                    // mentions DoSkuAdd. An empty result means the standard path handles the code.
                    if (T.Memo.Contains("DoSkuAdd"))
                        rst = _DB.ExecuteScalar(T.TableName + "_DoSkuAdd", _PB._ItemId, _UserId, sku, txQty.Text.Trim());
                    if (rst.Equals(""))
                    {
                        // When OpenDisList returns true, the add is postponed until the discount
                        // list closes, and list_FormClosed performs it.
                        if (!OpenDisList(sku))
                        {
                            if (T.IsSN)
                                DoSkuAddOneSN();
                            else
                                DoSkuAddOne();
                        }
                    }
                    else
                    {
                        txCell.Text = "";
                        txCell.Focus();
                        DoSkuAddCustom(rst);
                    }
                }
                catch (System.Exception ex)
                {
                    Func.Ding(false);
                    ShowMsgBox(ex);
                    txCell.SelectAll();
                    txCell.Focus();
                }
            }
        }

        /// <summary>
        /// Looks up the SKU code for an id, puts it in the SKU box and applies the code-based
        /// check. For any other table it returns false.
        /// </summary>
        public bool OpenDisList(int skuid)
        {
            if (T.ID == TSQL.TMPRETAILDT)
            {
                string sku = _DB.ExecuteScalarStr("select sku from defsku where id=:1", skuid);
                ToolStripTextBox txCell = (ToolStripTextBox)_Tool.Items[1];
                txCell.Text = sku;
                return OpenDisList(sku);
            }
            return false;
        }
        public bool OpenDisList(string sku)
        {
            // The discount list is offered only for table TMPRETAILDT, with system flag 3993 set
            // and the POS detail status 1 or 16. It opens only if GetPosDis returns rows.
            if (T.ID == TSQL.TMPRETAILDT && _UI.FM.GetSysFlg(3993) && (PosMain.Instance.StatusDt == 1 || PosMain.Instance.StatusDt == 16))
            {
                DataTable dt = _DB.ExecuteTrans("GetPosDis", _PB._ItemId, sku).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DisList list = new DisList();
                    list.SKU = sku;
                    list.DataTable = dt;
                    list.FormClosed += new FormClosedEventHandler(list_FormClosed);
                    OpenChild(list);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cancel on the discount list adds the item without a discount. Any other result clears
        /// the SKU box with a success beep.
        /// </summary>
        void list_FormClosed(object sender, FormClosedEventArgs e)
        {
            if(((FormBase)sender).DialogResult == DialogResult.Cancel)
                try
                {
                    if (T.IsSN)
                        DoSkuAddOneSN();
                    else
                        DoSkuAddOne();
                }
                catch (System.Exception ex)
                {
                    Func.Ding(false);
                    ShowWarning(ex);
                }
            else
            {
                ToolStripTextBox txCell = (ToolStripTextBox)_Tool.Items[1];
                Func.Ding(true);
                txCell.Text = "";
            }
        }

        /// <summary>
        /// Treats the scanned text as a command when it matches a shortcut and returns true when it
        /// was consumed. An empty code or a missing _PB also returns true. The checks run in a
        /// fixed order: box shortcuts, panel buttons, menu shortcuts, then the _short map.
        /// </summary>
        private bool DoSkuAddOneBox(String sku)
        {
            if (Func.IsNull(sku))
                return true;
            if (_PB == null)
                return true;
            if (T.ID == 797 || T.ID == 828)
            {
                // For table 828 the panel names get an IN suffix, so the next-box shortcut clicks
                // BUSBOXIN_NEXT; for 797 it clicks BUSBOX_NEXT.
                string type = T.ID==828?"IN":"";
                if (sku == Const.BOXSHORTCUT)
                {
                    // The current box is printed before the next or done button is clicked.
                    _PB.DoPrint(_PB._ItemId);
                    PanelEx pEditVal = _PB.GetPanel("BUSBOX"+type+"_NEXT");
                    // The button's column loses its Required property before the click.
                    pEditVal.C.DelProp(PropType.Required);
                    ((Button)pEditVal.Control).PerformClick();
                    return true;
                }
                else if (sku == Const.BOXSHORTCUT2)
                {
                    _PB.DoPrint(_PB._ItemId);
                    PanelEx pEditVal = _PB.GetPanel("BUSBOX" + type + "_DONE");
                    pEditVal.C.DelProp(PropType.Required);
                    ((Button)pEditVal.Control).PerformClick();
                    return true;
                }
            }
            if (_PB._shortButton != null && _PB._shortButton.ContainsKey(sku))
            {
                PanelEx pEditVal = _PB.GetPanel(_PB._shortButton[sku].ColumnName);
                pEditVal.C.DelProp(PropType.Required);
                ((Button)pEditVal.Control).PerformClick();
                return true;
            }
            else if (UserSetup.MENUS.ContainsKey(sku))
            {
                // A menu shortcut clicks the tool button named "bt" plus the mapped menu name. A
                // missing button is skipped, and the code still counts as consumed.
                ToolStripItem btMenu = _PB._Tool.Items["bt" + UserSetup.MENUS[sku]];
                if(btMenu != null) btMenu.PerformClick();
                return true;
            }
            else if (_PB._short.ContainsKey(sku))
            {
                // A _short entry may hold a Button or a ToolStripMenuItem. Other types are ignored
                // but still return true.
                Object o = _PB._short[sku];
                if (o is Button)
                    ((Button)o).PerformClick();
                else if (o is ToolStripMenuItem)
                    ((ToolStripMenuItem)o).PerformClick();
                return true;
            }
            return false;
        }
    }
}
