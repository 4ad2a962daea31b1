/*
 * Builds the SQL, grid display and search panels for one table. The table is looked up by id in
 * the main form's shared table registry. The constructor gives each single-valued foreign column
 * an alias such as t1 or t2 and loads any foreign tables and statuses that are not yet known. It
 * then builds three FROM/WHERE tails: SQLF with all joins, SQLFS with search joins and SQLFX with
 * report joins. After a data load, RefreshGrid sizes and colours the grid from _rows, and FocusRow
 * restores the row given by selId. The grid key handlers keep selId in step and toggle row checks.
 * GetCubeSQL turns the tails into cube queries, and GetSearch lays out search panels, some of
 * which come from nested Builders whose _PB points back here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FlexCell;
using Normetro.Frame.WinUI;
using Normetro.Frame.Common;
using System.Drawing;
using System.Data;
using Microsoft.Reporting.WinForms;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        /// <summary>
        /// Shows or hides the last grid row, which holds the summary; RefreshGrid also freezes that
        /// row at the bottom while it is shown.
        /// </summary>
        private bool showSummary = true;
        /// <summary>
        /// When true, RefreshGrid resets to white any row whose column 3 has a non-white
        /// background, from column 3 to the last column.
        /// </summary>
        private bool multiSel = true;
        /// <summary>
        /// When true, RefreshGrid turns on word wrap for the whole grid and fits each row's height
        /// to its text, up to 80.
        /// </summary>
        private bool wrapText = false;
        private bool selAll = false;
        private bool saveAll = false;
        protected bool _isRedraw = true;
        private bool alwaysCell = false;
        /// <summary>
        /// Holds the cascade condition from the constructor's cascade argument, in the form
        /// "fullName;condition". If the named column has a join alias, this becomes alias + "." +
        /// condition; otherwise the raw text stays. AllFilter joins it with the table filter.
        /// </summary>
        public string _cascadeSql = "";
        private HttpProvider wmsapi = null;
        private ReportViewer _Rdlc = null;

        private string SubmitEmit = "";

        #region 构造
        /// <summary>
        /// Leaves T, the alias maps and the SQL tails unset.
        /// </summary>
        public Builder()
        {
        }

        /// <summary>
        /// Chains to the full constructor with no cascade condition and no parent builder.
        /// </summary>
        public Builder(FormBase ui, int id)
            : this(ui, id, "", null)
        {
        }

        /// <summary>
        /// Chains to the full constructor without a parent builder.
        /// </summary>
        public Builder(FormBase ui, int id, string cascade)
            : this(ui, id, cascade, null)
        {
        }

        /// <summary>
        /// The pb argument becomes _PB. grid_KeyUp uses it to enable Return navigation between
        /// cells, and Insert/PageUp ask it to focus its scan input. Form parts are looked up by
        /// control name, and the casts fail if a control of that name has another type.
        /// </summary>
        public Builder(FormBase ui, int id, string cascade, Builder pb)
        {
            _UI = ui;
            _PB = pb;
            _DB = ui.DB;
            _UserId = ui.UserId;
            _gbMain = (GroupBox)ui.GetControl("gbMain");
            _plChild = (Panel)ui.GetControl("plChild");
            _Wait = (UserWait)_UI.GetControl("userWait1");
            TS = Func.UI.FM.Tables;
            STS = Func.UI.FM.Statuses;
            T = TS[id];
            // An id missing from the registry ends construction here, with _sqlfk, _short and all
            // SQL tails unset. Callers such as GetSearch check T for null before using the
            // builder.
            if (T == null) return;
            _sqlfk = new Dictionary<Column, string>();
            _short = new Dictionary<string, object>();
            List<int> fkIds = new List<int>();          //待加载外联表
            List<int> statusIds = new List<int>();      //待加载状态
            List<string> fullNames = new List<string>();
            int t = 1;
            // Each foreign column not marked NoForeign may get a join alias and a preload entry,
            // and each status column adds its status id to the preload list. A column is treated
            // as either foreign or status, never both.
            foreach (Column c in T.Columns)
            {
                if (c.IsForeign && !c.HasProp(PropType.NoForeign))
                {
                    // A COPYID column that points back at this same table is skipped completely:
                    // it gets no alias and its table is not queued.
                    if (c.ColumnName.Equals("COPYID") && c.FkId == T.ID)
                        continue;
                    if (!c.Multi && !fullNames.Contains(c.FullName))
                    {
                        // Aliases are numbered in column order, so the first qualifying column
                        // gets "t1" and the next "t2". Multi-valued columns, and columns whose
                        // full name already has an alias, get no join.
                        _sqlfk.Add(c, "t" + (t++));
                        fullNames.Add(c.FullName);
                    }
                    // Multi-valued columns are still queued, so their foreign table is loaded even
                    // though no join is built for them.
                    if (!TS.Contains(c.FkId) && !fkIds.Contains(c.FkId)) fkIds.Add(c.FkId);
                }
                else if (c.IsStatus && !STS.Contains(c.StatusId) && !statusIds.Contains(c.StatusId))
                    statusIds.Add(c.StatusId);
            }
            // Loads the queued tables and statuses in one batch each. This lets the ForeignTable
            // lookups in the join loop below find their tables.
            TS.GetTables(Func.Join(fkIds));
            STS.GetStatuss(Func.Join(statusIds));

            //级联条件：字段全名;条件
            _cascadeSql = Func.ConvertStr(cascade);
            // Example: with "X;ID=5", where column X was given alias t3, the result is "t3.ID=5".
            // The cascade must be resolved before the join loop, because AllFilter reads
            // _cascadeSql there.
            if (_cascadeSql != null & _cascadeSql.Contains(";"))
            {
                string fullName = _cascadeSql.Split(';')[0];
                Column fc = T.GetByFullName(fullName);
                if (_sqlfk.ContainsKey(fc))
                    _cascadeSql = _sqlfk[fc] + "." + _cascadeSql.Split(';')[1];
            }

            string sqlFrom = "";       //全部关联
            string sqlWhere = "";
            string searchFrom = "";    //模糊查询关联
            string searchWhere = "";
            string rptFrom = "";       //报表关联
            string rptWhere = "";
            // For row-dimension columns whose name contains ";", the part before ";" names a
            // foreign column. That column's join must also go into the report tail, even when it
            // would not qualify on its own.
            List<string> rowFks = new List<string>();
            foreach (Column c in T.Columns)
                if (c.OrientType == OrientType.DCRow && c.ColumnName.Contains(";"))
                    rowFks.Add(c.ColumnName.Split(';')[0]);

            // Each aliased column adds ",realTable alias" to FROM and an ID match to WHERE. For
            // example, alias t2 gives " AND t2.ID(+)=" followed by the column's full id
            // expression.
            foreach (Column c in _sqlfk.Keys)
            {
                Table ft = c.ForeignTable;
                if (ft == null) Func.ThrowExp(c.DispName + " 字段外联表不存在！");
                string alias = _sqlfk[c];
                string from = String.Format(",{0} {1}", ft.RealTable, alias);
                // The Oracle-style "(+)" outer-join marker is left off only for inner joins on
                // non-report tables, so report tables always outer-join.
                string outer = c.JoinType == JoinType.INNER_JOIN && !T.IsRpt ? "" : "(+)";
                string where = String.Format(" AND {0}.ID{2}={1}", alias, c.GetFullId(_sqlfk), outer);
                sqlFrom += from;
                sqlWhere += where;
                // On report tables, a join goes into the report tail only if it serves a row
                // dimension, a search column, or a column named by a row-dimension mapping.
                bool inRpt = T.IsRpt && (c.OrientType == OrientType.DCRow || c.IsSearchDisp || rowFks.Contains(c.ColumnName));
                if (inRpt)
                {
                    rptFrom += from;
                    rptWhere += where;
                }
                // A join goes into the search tail if the column is shown in search, is an inner
                // join, or has a cascade filter. It also goes in whenever AllFilter is non-empty,
                // and then every join is included.
                if (c.IsSearchDisp || c.JoinType == JoinType.INNER_JOIN || !Func.IsNull(AllFilter) || !Func.IsNull(c.CascadeFilter))
                {
                    searchFrom += from;
                    searchWhere += where;
                }
                // For inner joins to two particular foreign tables, a CID match using the form's
                // CID is added to all three WHERE tails. FROM is left unchanged.
                if (c.JoinType == JoinType.INNER_JOIN && (ft.ID == 297 || ft.ID == 335))
                {
                    where = String.Format(" AND {0}.CID={1}", alias, ui.CID);
                    sqlWhere += where;
                    searchWhere += where;
                    if (inRpt) rptWhere += where;
                }
                string filter = ft.DataFilter;
                // The foreign table's own data filter is applied only to inner joins. On report
                // tables it is applied only when T.Loading is empty.
                if (c.JoinType == JoinType.INNER_JOIN && filter != "" && (!T.IsRpt || Func.IsNull(T.Loading)))
                {
                    // For filters of the form exists(...table(...)), the table expression is
                    // queried once now, and only a rewritten condition is appended. How many ids
                    // come back decides the form of that condition.
                    if (filter.StartsWith("exists(") && filter.Contains("table("))
                    {
                        int pos = filter.IndexOf("table(");
                        string tbl = filter.Substring(pos, filter.IndexOf(")") - pos + 2);
                        DataSet ds = _DB.ExecuteDataSetStr("select id from " + tbl);
                        DataRowCollection ids = ds.Tables[0].Rows;
                        from = "";
                        // No ids gives " AND 1=0", an empty result. One id gives an equality. Two
                        // to ten ids give an IN list. More than ten joins the expression as alias
                        // + "ID", for example "t2ID", matched on ID.
                        if (ids.Count == 0)
                            where = " AND 1=0";
                        else if (ids.Count == 1)
                            where = " AND " + alias + ".ID=" + Func.ConvertInt(ids[0][0]);
                        else if (ids.Count <= 10)
                        {
                            List<int> idList = new List<int>();
                            for (int k = 0; k < ids.Count; k++)
                                idList.Add(Func.ConvertInt(ids[k][0]));
                            where = " AND " + alias + ".ID in (" + Func.Join(idList) + ")";
                        }
                        else
                        {
                            from = String.Format(",{0} {1}ID", tbl, alias);
                            where = String.Format(" AND {0}ID.ID>0 AND {0}.ID={0}ID.ID", alias);
                        }
                        sqlFrom += from;
                        sqlWhere += where;
                        searchFrom += from;
                        searchWhere += where;
                        if (inRpt)
                        {
                            rptFrom += from;
                            rptWhere += where;
                        }
                    }
                    else
                    {
                        where = " AND " + Regex.Replace(filter, Regex.Escape(ft.TableName), alias, RegexOptions.IgnoreCase);
                        sqlWhere += where;
                        searchWhere += where;
                        if (inRpt) rptWhere += where;
                    }
                }
                // Full joins always add both the table filter and the column's cascade filter,
                // rewritten to the alias, whether or not the table is a report.
                if (c.JoinType == JoinType.FULL_JOIN)
                {
                    if (filter != "")
                    {
                        where = " AND " + Regex.Replace(filter, Regex.Escape(ft.TableName), alias, RegexOptions.IgnoreCase);
                        sqlWhere += where;
                        searchWhere += where;
                        if (inRpt) rptWhere += where;
                    }
                    if (c.CascadeFilter != "")
                    {
                        where = " AND " + Regex.Replace(c.CascadeFilter, Regex.Escape(ft.TableName), alias, RegexOptions.IgnoreCase);
                        sqlWhere += where;
                        searchWhere += where;
                        if (inRpt) rptWhere += where;
                    }
                }
            }
            // All three tails share the same layout: FROM, the main alias and the join tables,
            // then WHERE, the CID filter, the join conditions and AllFilter. SQLFS differs only in
            // holding the search joins instead of all joins.
            SQLF = String.Format("\r\nFROM {0} {1} \r\nWHERE {2} {3} {4}", T.AliasName, sqlFrom, T.CIDFilter, sqlWhere, AllFilter);
            SQLFS = String.Format("\r\nFROM {0} {1} \r\nWHERE {2} {3} {4}", T.AliasName, searchFrom, T.CIDFilter, searchWhere, AllFilter);
            // SQLFX has its own join list only for report tables; for other tables it is the same
            // string as SQLF.
            SQLFX = T.IsRpt
                ? String.Format("\r\nFROM {0} {1} \r\nWHERE {2} {3} {4}", T.AliasName, rptFrom, T.CIDFilter, rptWhere, AllFilter)
                : SQLF;
        }
        #endregion

        #region 表格事件

        /// <summary>
        /// 处理网格键盘事件
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        private void grid_KeyUp(object Sender, KeyEventArgs e)
        {
            // Grid row 0 is the header and the last row is the summary, so the data index is the
            // grid row minus one. Rows outside _rows clear selId.
            int row = grid.ActiveCell.Row - 1;
            int col = grid.ActiveCell.Col;
            if (row >= 0 && row < _rows.Length)
            {
                DataRow dr = _rows[row];
                selId = dr[0].ToString();
                // In row-selection mode, Space toggles the row between modified and unchanged.
                // SelectCheck reads the modified state as the row's check mark, and column 1 is
                // refreshed to show it.
                if (e.KeyCode == Keys.Space && grid.SelectionMode == SelectionModeEnum.flexSelectionByRow)
                {
                    if (dr.RowState == System.Data.DataRowState.Modified)
                        RejectChanges(dr, row + 1);
                    else
                        SetModified(dr, row + 1);
                    grid.Cell(row + 1, 1).Refresh();
                }
            }
            else
            {
                selId = "";
            }

            // Return in free-selection mode, only for child builders: focus moves to the next
            // unlocked edit column, starting at the active column and moving right.
            if (e.KeyCode == Keys.Return && grid.SelectionMode == SelectionModeEnum.flexSelectionFree
                && _PB != null)
            {
                // The column to the left of the active cell must be unlocked for any of this
                // navigation to happen.
                if (!grid.Column(col - 1).Locked)
                {
                    for (int i = col; i < grid.Cols; i++)
                        if (!grid.Column(i).Locked && grid.Column(i).CellType == CellTypeEnum.flexCTEdit)
                        {
                            grid.Cell(row + 1, i).SetFocus();
                            return;
                        }
                    // When no edit column remains on the row, the whole document may be saved
                    // first, depending on a system flag.
                    if (Func.UI.FM.GetSysFlg(3030))          //是否允许回车制保存当前单据
                        DoSaveAll(false);
                    // row is zero-based, and focus moves on only while row + 2 is still a data
                    // row. Example: with 5 data rows, grid.Rows is 7, rows 0 to 3 move down, and
                    // the last row stays on its previous column.
                    if (row < grid.Rows - 3)
                    {
                        for (int i = 4; i < grid.Cols; i++)
                            if (!grid.Column(i).Locked && grid.Column(i).CellType == CellTypeEnum.flexCTEdit)
                            {
                                grid.Cell(row + 2, i).SetFocus();
                                return;
                            }
                    }
                    else
                    {
                        grid.Cell(row + 1, col - 1).SetFocus();
                    }
                }
            }
            else if (e.Alt && e.KeyCode == Keys.Delete) //删除
            { 
                // Alt+Delete runs the batch delete, which acts on the rows that SelectCheck
                // returns.
                DoBatch("删除", ActionType.Delete); 
            } 
            else if (e.KeyCode == Keys.Insert || e.KeyCode == Keys.Prior) //更新生成实体
            {
                // Insert and PageUp (Keys.Prior) return focus to the parent's scan input, then
                // pass the key on to a DataList host.
                if (_PB != null) _PB.FocusScan();
                if (_UI is DataList)
                    (_UI as DataList).DataList_KeyDown(Sender, e);
            }
        }

        /// <summary>
        /// Reads the active cell instead of the event arguments, so RefreshGrid can call this with
        /// null arguments.
        /// </summary>
        private void grid_EnterRow(object Sender, FlexCell.Grid.EnterRowEventArgs e)
        {
            int row = grid.ActiveCell.Row;
            if (this.T != null
                && (this.T.ID == 327
                || this.T.ID == 335 
                || this.T.ColSkuId == "SKUID" || this.T.ColSkuId == "STYLEID")
                && _rows.Length >= row && row > 0)
            {
                // The row must lie within _rows, which excludes the header and summary rows. Only
                // certain table ids, or tables whose SKU column is SKUID or STYLEID, show a
                // picture.
                FormMain.Instance.SetImage(_rows[row - 1]);
            }
        }
        /// <summary>
        /// 当前光标所在数据行
        /// </summary>
        public DataRow DataRow
        {
            // On the header row the index is -1, and on the summary row it is past the end of
            // _rows. IsSelRow checks the same bounds.
            get
            {
                return _rows[grid.ActiveCell.Row - 1];
            }
        }
        /// <summary>
        /// 当前选中了非空行
        /// </summary>
        /// <returns></returns>
        public bool IsSelRow()
        {
            // Excludes the header row 0, the summary row grid.Rows-1 and the row-header column 0.
            int row = grid.ActiveCell.Row;
            int col = grid.ActiveCell.Col;
            return row > 0 && row < grid.Rows - 1 && col > 0;
        }
        /// <summary>
        /// 当前选中了非空数据字段
        /// </summary>
        /// <returns></returns>
        public bool IsSelData()
        {
            // Like IsSelRow, but the column or the cell must also be locked, so it only matches
            // read-only data cells and not cells being edited.
            int row = grid.ActiveCell.Row;
            int col = grid.ActiveCell.Col;
            return row > 0 && row < grid.Rows - 1 && col > 0
                && (grid.Column(col).Locked || grid.ActiveCell.Locked);
        }

        public Grid Grid
        {
            get { return grid; }
        }
        #endregion

        #region 面板化
        /// <summary>
        /// 刷新面板化
        /// </summary>
        private void RefreshPanel()
        {
            // Lays the rows out as picture tiles, five to a line, each taking 168 pixels in both
            // directions.
            if (panelView == null) return;
            int d1 = 156 + 12;         //图片大小加边框大小
            int t = 5;                 //每行显示数量
            panelView.Controls.Clear();
            int i = 0;                 //记录位置
            foreach (DataRow dr in _rows)
            {
                Panel p = new Panel();
                // Tile i sits at ((i%5)*168+3, (i/5)*168+3). For example, i=7 lands at (339, 171),
                // and each tile is 162 pixels square.
                p.Location = new Point((i % t) * d1 + 3, (i / t) * d1 + 3);
                p.Size = new Size(d1 - 6, d1 - 6);
                p.BackColor = Const.WHITE;
                p.Padding = new Padding(3);
                i++;
                PictureBox pi = new PictureBox();
                pi.Dock = DockStyle.Fill;
                pi.SizeMode = PictureBoxSizeMode.Zoom;
                // Column F2 supplies the picture, which is loaded asynchronously, and F1 supplies
                // the read-only caption.
                Func.LoadAsync(pi, dr["F2"]);
                p.Controls.Add(pi);
                TextBox tb = new TextBox();
                tb.BorderStyle = BorderStyle.None;
                tb.BackColor = Const.WHITE;
                tb.ReadOnly = true;
                tb.Multiline = true;
                tb.Height = 30;
                tb.Dock = DockStyle.Bottom;
                tb.Text = dr["F1"].ToString();
                p.Controls.Add(tb);
                panelView.Controls.Add(p);
            }
        }
        #endregion

        #region GRID相关
        /// <summary>
        /// 刷新GRID
        /// </summary>
        private void RefreshGrid()
        {
            // Must run after _rows is filled. Sizes, colours and focuses the grid from it, with
            // redraw turned off until the end.
            if (grid == null) return;
            // Remembers the old summary row index so that, if it becomes a data row after
            // resizing, its bold and locked state can be cleared.
            int r1 = grid.Rows - 1;
            grid.AutoRedraw = false;
            //限制行须改变高度
            grid.Row(grid.Rows - 1).Visible = true;
            // Header, one grid row per data row, then the summary. For example, 10 data rows give
            // 12 grid rows, with the summary at row 11.
            grid.Rows = _rows.Length + 2;
            int rc = grid.Rows - 1;
            int cc = grid.Cols - 1;
            // The 80-pixel cap keeps a long wrapped text from growing its row without limit.
            if (wrapText)
            {
                grid.Range(0, 0, rc, cc).WrapText = true;
                for (int i = 1; i <= rc; i++)
                {
                    grid.Row(i).AutoFit();
                    if (grid.Row(i).Height > 80)
                        grid.Row(i).Height = 80;
                }
            }

            // GetFx gives the data column name for a field and is empty when the table lacks it,
            // which turns off that colour rule.
            string picked = GetFx("PICKED");           //备货切换状态
            string reviewed = GetFx("REVIEWED");       //审核切换状态
            bool isPicked = !Func.IsNull(picked);
            bool isReviewed = !Func.IsNull(reviewed);

            //设置行颜色
            string isdel = T.HasIsDel ? _sqlls[T["ISDEL"]] : "";
            // clrPos is the position of the archive-status column in the row. Zero skips status
            // colouring, and then only deleted rows are marked.
            if (clrPos > 0)
            {
                // For these tables, the archive colour wins when the approval status equals cue,
                // and otherwise the STATUS colour is used. For example, on tables 182 and 150 cue
                // is 2, so STATUS 2 shows the archive colour.
                if ("BUSBPLAN,BUSBPUR,BUSBPURRET,".Contains(T.TableName + ",") || T.ID == 182 || T.ID == 150)
                {
                    int cue = T.ID == 182 || T.ID == 150 ? 2 : 1;  //财审启用ID
                    string status = GetFx("STATUS");
                    StatuseDts sta = null;
                    for (int i = 1; i < grid.Rows - 1; i++)
                    {
                        Color c = Color.Black;
                        DataRow dr = _rows[i - 1];
                        // Colours are looked up per row. The STATUS child list is loaded only
                        // once, when a row first needs it.
                        int a = Func.ConvertInt(dr[clrPos]);       //归档颜色
                        int b = Func.ConvertInt(dr[status]);       //审核状态
                        if (b == cue)
                            c = Color.FromArgb(T.GetStatusColor(a)); //归档颜色优先
                        else
                        {
                            if (sta == null) sta = T["STATUS"].Status.Children;
                            c = Color.FromArgb(sta.GetByVal(b).StatusColor); //审核状态颜色
                        }
                        // Deleted rows always get Const.DELETE in place of the status colour.
                        if (isdel != "" && Func.ConvertFlg(dr[isdel]))
                            //当已删除,文字不加粗并为指定色(红色)
                            grid.Range(i, 0, i, cc).ForeColor = Const.DELETE;
                        else
                            grid.Range(i, 0, i, cc).ForeColor = c;
                    }
                }
                else
                {
                    // Other tables: archive value 2 uses the REVIEWED colour if that field exists,
                    // or else the PICKED rule. All other values use the archive colour.
                    StatuseDts sta = null;
                    for (int i = 1; i < grid.Rows - 1; i++)
                    {
                        Color c = Color.Black;
                        DataRow dr = _rows[i - 1];
                        int a = Func.ConvertInt(dr[clrPos]);    //归档
                        if (isReviewed && a.Equals(2))
                        {
                            if (sta == null) sta = T["REVIEWED"].Status.Children;
                            c = Color.FromArgb(sta.GetByVal(Func.ConvertInt(dr[reviewed])).StatusColor); //审核状态颜色
                        }
                        else if (isPicked && a.Equals(2))
                        {
                            // Picked value 2 is red, 4 is a fixed pink ARGB colour, and any other
                            // value falls back to the archive colour.
                            int b = Func.ConvertInt(dr[picked]);    //备货
                            if (b == 2) c = Color.Red;
                            else if (b == 4) c = Color.FromArgb(255, 255, 0, 128);
                            else c = Color.FromArgb(T.GetStatusColor(a));
                        }
                        else
                        {
                            c = Color.FromArgb(T.GetStatusColor(a));
                        }
                        if (isdel != "" && Func.ConvertFlg(dr[isdel]))
                            //当已删除,文字不加粗并为指定色(红色)
                            grid.Range(i, 0, i, cc).ForeColor = Const.DELETE;
                        else
                            grid.Range(i, 0, i, cc).ForeColor = c;
                    }
                }
            }
            else if (isdel != "")                //仅标识删除
            {
                // Without a colour column, deleted rows get Const.DELETE and all others are reset
                // to black.
                for (int i = 1; i < grid.Rows - 1; i++)
                    if (Func.ConvertFlg(_rows[i - 1][isdel]))
                        //当已删除,文字不加粗并为指定色(红色)
                        grid.Range(i, 0, i, cc).ForeColor = Const.DELETE;
                    else
                        grid.Range(i, 0, i, cc).ForeColor = System.Drawing.Color.Black;
            }

            //显示合计行并限制为只读
            grid.Row(rc).Visible = showSummary;
            // FrozenBottomRows keeps the summary row pinned while scrolling. The summary row is
            // bold and locked so it cannot be edited.
            if (showSummary)
            {
                grid.FrozenBottomRows = 1;
                // Only applies when the old summary row now lies inside the data rows, that is,
                // when the row count grew.
                if (r1 > 0 && r1 < rc)
                {
                    grid.Range(r1, 1, r1, cc).FontBold = false;
                    grid.Range(r1, 1, r1, cc).Locked = false;
                }
                if (grid.Range(rc, 1, rc, cc) != null)
                {
                    grid.Range(rc, 1, rc, cc).FontBold = true;
                    grid.Range(rc, 1, rc, cc).Locked = true;
                }
            }

            // The stored horizontal scroll column is applied again after FocusRow, but only when
            // it lies inside the column count.
            int leftCol = this.leftCol;
            grid.SelectionMode = SelectionModeEnum.flexSelectionByRow;
            FocusRow();
            if (grid.Cols > leftCol && leftCol > 0)
                grid.LeftCol = leftCol;

            //Counted字段为真时加粗
            if (this.T != null)
            {
                // Rows whose Counted flag is true are shown in bold across the whole row.
                if (this.T.ContainsName(new string[] { "Counted" }))
                {
                    for (int i = 1; i < grid.Rows - 1; i++)
                        grid.Range(i, 0, i, cc).FontBold = Func.ConvertFlg(_rows[i - 1]["Counted"]);
                }
            }

            // This loop also covers the summary row, because it runs to grid.Rows with no minus
            // one.
            if (multiSel)
            {
                for (int i = 1; i < grid.Rows; i++)
                {
                    Color fore = grid.Cell(i, 3).BackColor;
                    if (fore.ToArgb() != System.Drawing.Color.White.ToArgb())
                    {
                        grid.Range(i, 3, i, grid.Cols - 1).BackColor = Const.WHITE;
                    }
                }
            }

            // Turns drawing back on, repaints, and updates the picture for the row that now has
            // focus.
            grid.AutoRedraw = true;
            grid.Refresh();
            grid_EnterRow(grid, null);
        }

        /// <summary>
        /// 执行重新查询
        /// </summary>
        public void DoRefresh()
        {
            // Hosts that are neither DataEdit nor DataList are ignored.
            if (_UI is DataEdit)
                (_UI as DataEdit).DoRefresh();
            else if (_UI is DataList)
                (_UI as DataList).B.DoSearch();
        }

        /// <summary>
        /// 选中指定行
        /// </summary>
        /// <param name="row"></param>
        public void FocusRow(int row)
        {
            // Focus goes to column 2. The summary row passes this bounds check, but the header row
            // does not.
            if (grid.Rows > row && row > 0)
            {
                grid.Cell(row, 2).SetFocus();
            }
        }

        /// <summary>
        /// 当前选中记录ID
        /// </summary>
        public string SelId
        {
            get { return selId; }
            set { selId = value; }
        }

        /// <summary>
        /// 选中保存ID
        /// </summary>
        public void FocusRow()
        {
            // Restores focus by record id: selId is compared with the first column of each row.
            // For example, "42" found at _rows[3] focuses grid row 4.
            int row = 0;
            if (!Func.IsNull(selId))
            {   //指定选行
                for (int i = 0; i < _rows.Length; i++)
                {
                    if (selId.Equals(_rows[i][0].ToString()))
                    {
                        row = i + 1;
                        break;
                    }
                }
            }
            // If the id is not found, the grid's current selection row is used and selId is
            // updated from it. With no selection, the first row is used.
            if (grid.Rows > row && row > 0)
                grid.Cell(row, 2).SetFocus();
            else if (grid.Rows > 1 && grid.Cols > 1)
            {
                if (row == 0 && grid.Selection != null)
                {   //根据光标位置选行
                    row = grid.Selection.FirstRow;
                    if (grid.Rows > row && row > 0)
                    {
                        grid.Cell(row, 2).SetFocus();
                        // A selection on the summary row has no matching data row, so selId is
                        // cleared.
                        if (_rows.Length > row - 1)
                            selId = _rows[row - 1][0].ToString();
                        else
                            selId = "";
                    }
                }
                else
                {   //默认第一行
                    grid.Cell(1, 2).SetFocus();
                    if (_rows.Length > 0)
                        selId = _rows[0][0].ToString();
                    else
                        selId = "";
                }
            }
        }
        #endregion

        #region 批处理
        /// <summary>
        /// 当前所有选中记录ID
        /// </summary>
        public List<int> SelIds
        {
            get
            {
                // Takes the first column of each selected row and converts it to an int.
                List<int> ids = new List<int>();
                foreach (DataRow dr in SelectCheck())
                    ids.Add(Func.ConvertInt(dr[0]));
                return ids;
            }
        }

        /// <summary>
        /// 当前所有选中记录（多选、单击、按镜入口）
        /// </summary>
        /// <returns></returns>
        public DataRow[] SelectCheck()
        {
            // Selected rows are those in the ModifiedCurrent state, meaning rows checked with
            // Space.
            int row = grid.ActiveCell.Row;
            // The active row is added only when the table has no pending changes and the cursor is
            // on a data row.
            bool isSel = _dataTable.GetChanges() == null && row > 0 && row < grid.Rows - 1;
            grid.AutoRedraw = false;
            // Writes "1" into column 1 of the active row around the Select and writes "0" back
            // afterwards. AutoRedraw is off, so the grid does not repaint the mark.
            if (isSel) grid.Cell(row, 1).Text = "1";
            DataRow[] rows = _dataTable.Select("", "", DataViewRowState.ModifiedCurrent);
            if (isSel) grid.Cell(row, 1).Text = "0";
            grid.AutoRedraw = true;
            return rows;
        }

        #endregion

        #region 数据集相关
        /// <summary>
        /// 设置自定义变量
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="col"></param>
        /// <param name="value"></param>
        private void SetExprValue(DataRow dr, int col, object value)
        {
            // Grid columns are offset by two from data columns, so grid column 5 maps to data
            // column 3.
            string fullName = _dataTable.Columns[col - 2].ColumnName;
            SetExprValue(dr, fullName, value);
        }

        /// <summary>
        /// 设置自定义变量值
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="colName"></param>
        /// <param name="value"></param>
        public void SetExprValue(DataRow dr, string colName, object value)
        {
            // A read-only column holds an expression and cannot be written. Instead, the entered
            // value is treated as a percentage and stored into a related price or amount column,
            // whose name is found through _sqlMp.
            if (dr.Table.Columns[colName].ReadOnly)   //是表达式字段
            {
                decimal d1 = Func.ConvertMoney(value);
                string pr1 = _sqlMp.ContainsKey("DPRICE") ? _sqlMp["DPRICE"] : "";
                string pr2 = _sqlMp.ContainsKey("RPRICE") ? _sqlMp["RPRICE"] : "";
                string pr3 = _sqlMp.ContainsKey("FPRICE") ? _sqlMp["FPRICE"] : "";
                decimal pv = pr1 != "" ? Func.ConvertMoney(dr[pr1]) : 0;
                // fv is the DPRICE value times the percentage. For example, a DPRICE of 150 with
                // 60 entered gives 90.
                decimal fv = pv * d1 / 100;
                string cn = GetByTag(colName).ColumnName;
                switch (cn)
                {
                    // Uses RPRICE when it is mapped and DPRICE otherwise. For example, a retail
                    // price of 200 with 80 entered writes 160 to the FPRICE column.
                    case "DISCOUNT":           //单品折扣 => 折扣价
                        dr[pr3] = (pr2 != "" ? Func.ConvertMoney(dr[pr2]) : Func.ConvertMoney(dr[pr1])) * d1 / 100;
                        break;
                    case "DISAMOUNT":          //单品折扣 => 折扣金额
                        string src = _sqlMp.ContainsKey("DAMOUNT") ? _sqlMp["DAMOUNT"] : "";
                        string trg = _sqlMp.ContainsKey("FAMOUNT") ? _sqlMp["FAMOUNT"] : "";
                        dr[trg] = Func.ConvertMoney(dr[src]) * d1 / 100;
                        break;
                    case "RETDIS":              //退货折扣
                    case "ORDDIS":              //发出价
                    case "AGTDIS":              //加盟价
                    case "BUTDIS":              //批发价
                    case "BUTDIS2":             //批发价2
                    case "OTHDIS1":             //核算价1
                    case "OTHDIS2":             //核算价2
                    case "OTHDIS3":             //核算价3
                    case "OTHDIS4":             //核算价4
                    case "OTHDIS5":             //核算价5
                    case "OTHDIS6":
                    case "OTHDIS7":
                    case "OTHDIS8":
                    case "OTHDIS9":
                    case "OTHDIS10":
                        // The target is found by replacing DIS with FPRICE in the column name, so
                        // OTHDIS1 becomes OTHFPRICE1 and BUTDIS2 becomes BUTFPRICE2.
                        string dst = _sqlMp[cn.Replace("DIS", "FPRICE")];
                        dr[dst] = fv;
                        break;
                    case "QTYZIP":             //装箱量 => 数量
                        // Quantity is the pack size times the number of packs, for example 12
                        // times 3 gives 36.
                        string pkm = _sqlMp["MINZIP"];          //包装量
                        string pqm = _sqlMp["QTY"];             //数量
                        dr[pqm] = Func.ConvertInt(dr[pkm]) * d1;
                        break;
                    default:
                        break;
                }
            }
            else
                dr[colName] = value == null ? DBNull.Value : value;
        }
        #endregion

        public DataTable DataTable
        {
            get
            {
                return _dataTable;
            }
        }

        #region Cube初始化
        public void GetCubeInit()
        {
            // Finds the search and action panels by name, then builds the cube SQL, then the
            // search panels, and sets the captions.
            _Search = _UI.GetControl("plSearch") as Panel;
            _plAct = _UI.GetControl("plAct") as Panel;
            GetCubeSQL();
            //查询画面
            _Search.Controls.AddRange(GetSearch().ToArray());
            _UI.Text = T.DispName;
            _gbMain.Text = T.DispName + " - 报表";
        }

        /// <summary>
        /// 生成Cube查询语句
        /// </summary>
        private void GetCubeSQL()
        {
            // Builds five lists: c1 is SQLP's select list, fs the inner select, c2 the outer
            // aggregate select, ss the GROUP BY and ORDER BY keys, and fi the field info. The sb
            // builder collects the cube's XML layout.
            _sqlls = new Dictionary<Column, string>();
            int f = 1;
            int d = 1;
            List<string> c1 = new List<string>();
            List<string> c2 = new List<string>();
            StringBuilder sb = new StringBuilder();
            List<string> fs = new List<string>();
            List<string> ss = new List<string>();
            List<int> fi = new List<int>();

            foreach (Column c in T.Columns)
            {
                try
                {
                    // Columns whose orientation is above Data get a sequential F alias and one <R>
                    // XML entry carrying their display name and properties.
                    if (c.OrientType > OrientType.Data)        //工具条显示、维度、明细
                    {
                        string alias = "F" + (f++);
                        string fname = c.GetFullName(_sqlfk);
                        string prop = "";
                        // Data columns record their name (the part after ";" for mapped columns),
                        // orientation, format and aggregation. They add their raw full name to c1
                        // unless a cube summary expression replaces it.
                        if (c.OrientType == OrientType.DCData)
                        {
                            string cname = c.ColumnName;
                            if (c.IsMapping) cname = cname.Split(';')[1];
                            prop = String.Format("<F>{0}</F><O>{1}</O><N>{2}</N><A>{3}</A>", cname, (int)c.OrientType, c.NumberFormat, (int)c.AggrType);
                            if (String.IsNullOrEmpty(c.SummaryCub)) c1.Add(fname);
                            else prop += String.Format("<S>{0}</S>", c.SummaryCub);
                        }
                        else
                        {
                            // Other shown columns add their decoded expression, aliased as Fn, to
                            // c1, together with group and decimal-sum flags.
                            c1.Add(c.Decode(fname, alias).Replace("\"", ""));
                            prop = String.Format("<F>{0}</F><O>{1}</O>", alias, (int)c.OrientType);
                            if (c.IsGroup) prop += "<G>1</G>";
                            if (c.DataType == DataType.Decimal && c.AggrType == AggrType.DCSum) prop += "<A>1</A>";
                        }
                        sb.AppendFormat("<R><D>{0}</D>{1}</R>", c.DispName, prop);
                    }
                    string xname = "\"" + c.DispName + "\"";
                    // Row dimensions use their own quoted alias counter, separate from f. The same
                    // alias becomes the inner column, the outer output and the grouping key.
                    if (c.OrientType == OrientType.DCRow)      //行维度字段
                    {
                        string alias = "\"F" + (d++) + "\"";
                        string fname = c.GetFullName(_sqlfk);
                        fs.Add(c.Decode(fname, alias));
                        c2.Add(alias + " " + xname);
                        ss.Add(alias);
                        fi.Add(c.FieldInfo);
                    }
                    // Data columns aggregate either the column by name or the SummaryXls
                    // expression.
                    if (c.OrientType == OrientType.DCData)     //明细数据
                    {
                        string aggr = c.AggrTypeName;
                        if (c.SummaryXls == "")         //按列值分析
                        {
                            string cname = c.ColumnName;
                            if (c.IsMapping) cname = cname.Split(';')[1];
                            fs.Add(c.GetFullName(_sqlfk));
                            c2.Add(String.Format("{0}({1}) {2}", aggr, cname, xname));
                        }
                        else                             //按计算式分析
                        {
                            c2.Add(String.Format("{0} {1}", c.SummaryXls, xname));
                        }
                        // Appends a line break after the 9th, 19th, 29th and later items of the
                        // outer select text.
                        if (c2.Count % 10 == 9) c2[c2.Count - 1] += "\r\n";
                        fi.Add(c.FieldInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is raised again with the column's display name added to the
                    // message.
                    Func.ThrowExp(ex.Message + c.DispName);
                }
            }

            // A constant 0 ends SQLP's select list, so it always has at least one column.
            c1.Add("0");
            // Gives the main table the alias m, and every "TableName." prefix below becomes "m.".
            SQLF = SQLF.Replace(T.AliasName + " ", T.RealTable + " m ");
            SQLFX = SQLFX.Replace(T.AliasName + " ", T.RealTable + " m ");
            // SQLP keeps a {0} placeholder for extra conditions.
            SQLP = ("SELECT " + Func.Join(c1) + SQLF + " {0}").Replace(T.TableName + ".", "m.");
            // SQLS uses doubled braces so that {0} survives Format and sits inside the inner
            // query. The result has the shape SELECT outer FROM (SELECT inner ...) t GROUP BY keys
            // ORDER BY keys.
            SQLS = String.Format("SELECT {0} \r\nFROM (SELECT {1} {2} {{0}}) t \r\nGROUP BY {3} ORDER BY {3}", Func.Join(c2), Func.Join(fs), SQLFX, Func.Join(ss)).Replace(T.TableName + ".", "m.");

            //Cube默认显示内容
            _CubeInfo = "<T>" + sb.Replace("&", "") + "</T>";
            // Unescaped ampersands are invalid in XML, so they are removed from the layout text
            // first.
            _FieldInfo = Func.Join(fi);
        }
        #endregion

        #region SQL生成
        /// <summary>
        /// 取级联限制条件（含用户、业务数据正规化关系）
        /// </summary>
        public string AllFilter
        {
            // Combines the table's own data filter with the resolved cascade condition. The
            // constructor uses it both as a condition and as a test for whether the search tail
            // needs every join.
            get { return Func.JoinCond(new string[] { T.DataFilter, _cascadeSql }); }
        }

        /// <summary>
        /// 支持对查询条件文本的光标选中及光标位置保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _SearchMaster_GotFocus(object sender, EventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

        public List<PanelEx> GetSearch()
        {
            // Rebuilds the panel list on each call. _SearchMaster keeps the first one ever set.
            _SearchPanels = new List<PanelEx>();
            int i = 0;
            int cols = 4;                  //每行显示数量
            // Four panels per line, three in a multi-select Selector, and one fewer again when a
            // system flag is set.
            if (_UI is Selector && (_UI as Selector).Multi) cols = 3;
            if (_UI.FM.GetSysFlg(3980)) cols--;
            foreach (Column c in T.Columns)
                if (c.IsSearchDisp)
                {
                    PanelEx p = new PanelEx(this, c);
                    p.GetSearch(Search_KeyDown);
                    p.Left = (i % cols) * (p.Width);
                    p.Top = (i / cols) * (p.Height);
                    i++;
                    _SearchPanels.Add(p);
                    // The first scan field becomes the main search box, and it selects all of its
                    // text on focus so new input replaces the old.
                    if (_SearchMaster == null && p.C.IsScan)  //设置主查询
                    {
                        _SearchMaster = p;
                        (_SearchMaster.Control as TextBox).GotFocus += _SearchMaster_GotFocus;
                    }
                }

            //追加门店主外键联系
            AddPanelStore(i, cols);

            //追加特殊主外键联系
            if (T.ShowTypes(ShowType.BusPrint))
            {   //款号/条码
                // Extra panels come from nested builders for other tables. Each one takes the next
                // slot.
                Builder bStyle = new Builder(_UI, 297);
                AddPanelEx(bStyle, "STYLEID", i, cols); i++;
                Builder bSku = new Builder(_UI, 37);
                AddPanelEx(bSku, "SKUID", i, cols); i++;
            }
            if (T.ID == 129)
            {   //促销折扣
                Builder bPromDis = new Builder(_UI, 131);
                foreach (string strId in new string[] { "DISID", "DISONEID", "ONEID" })
                {
                    AddPanelEx(bPromDis, strId, i, cols); i++;
                }
            }

            //追加标签关系
            if ((T.RealTable.Equals("DEFVIP")
                || T.RealTable.Equals("DEFSTYLE")))
            {
                // The tag panel is added only when the nested builder found its table.
                Builder b = new Builder(_UI, T.RealTable.Equals("DEFVIP") ? 1923 : 1920);
                if (b.T != null)
                {
                    AddPanelEx(b, "TAGID", i, cols); i++;
                }
            }
            return _SearchPanels;
        }

        /// <summary>
        /// 关联表中主外键
        /// </summary>
        private void AddPanelStore(int i, int cols)
        {
            Column c;
            // Does nothing when this table already shows STOREID in search.
            if ((T.Columns["STOREID"] != null && T.Columns["STOREID"].IsSearchDisp)) return;
            //From子表
            foreach (SubTable subTable in T.SubTables)
            {
                // A sub table adds a store panel, named STOREID and built on a builder of that sub
                // table, when its STOREID is a single foreign key to DEFSTORE. Every such panel is
                // placed at the same slot i.
                Table tableT = Func.UI.FM.Tables[subTable.TableId];
                if (tableT != null)
                {
                    c = tableT["STOREID"];
                    // IsFKSingle must hold before ForeignTable is read.
                    if (c != null && c.IsFKSingle && c.ForeignTable.RealTable.Equals("DEFSTORE"))
                    {
                        Builder b = new Builder(_UI, c.TableId);
                        PanelEx p = new PanelEx(b, c);
                        p.GetSearch(Search_KeyDown);
                        p.Left = (i % cols) * (p.Width);
                        p.Top = (i / cols) * (p.Height);
                        p.Name = "STOREID";
                        _SearchPanels.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// 追加关系表
        /// </summary>
        /// <param name="b"></param>
        /// <param name="name"></param>
        /// <param name="i"></param>
        /// <param name="cols"></param>
        private void AddPanelEx(Builder b, string name, int i, int cols)
        {
            // Makes this builder the nested builder's parent before its panel is created.
            b._PB = this;
            Column c = b.T[name];
            //若为数量级联，只有为主要条件的条件时显示
            if (c != null && b.T.ID == TSQL.BUSRETAILDT && !c.IsSearchDisp) return;
            // A missing field shows a warning and adds no panel. For BUSRETAILDT, a field is added
            // only when it is marked for search display.
            if (c == null)
                ShowWarning(b.T.TableName + " 表中字段 " + name + " 不存在");
            else
            {
                PanelEx p = new PanelEx(b, c);
                p.GetSearch(Search_KeyDown);
                p.Left = (i % cols) * (p.Width);
                p.Top = (i / cols) * (p.Height);
                p.Name = name;
                _SearchPanels.Add(p);
            }
        }
        #endregion
    }
}
