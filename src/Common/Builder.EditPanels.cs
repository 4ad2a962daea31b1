/*
 * Builds and positions a form's edit panels, reads and writes their values, and moves focus
 * between search panels, the grid and sub-table tabs. It also saves grid edits in one batch.
 * DoSaveAll turns changed grid rows into XML and a generated database block, which the database
 * runs in one call; the rows reported as saved are then accepted. GetEditPanel and Locate lay
 * panels out on a grid of cells and share _editPanels, _topSpan and _btmSpan, so
 * GetEditPanel(true) must run before GetEditPanel(false). The remaining methods are form actions
 * that call stored procedures or an HTTP helper, or start the executable again with command-line
 * arguments.
 */
using System;
using Normetro.Frame.WinUI;
using System.Windows.Forms;
using FlexCell;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Drawing;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        #region 主表属性
        /// <summary>
        /// Saves only the columns whose grid header is marked blue, and returns early when nothing
        /// changed or no savable column remains. On success it either reloads through DoSearch
        /// (refresh true) or just redraws. Errors reported by the database are joined and raised
        /// after the redraw.
        /// </summary>
        public void DoSaveAll(bool refresh)
        {
            if (_dataTable == null) return;
            // GetChanges returns a separate table, so the column edits below do not touch
            // _dataTable itself.
            DataTable dtUpd = _dataTable.GetChanges();
            if (dtUpd == null || dtUpd.Rows.Count == 0) return;

            List<string> lsUpd = new List<string>();
            // Grid columns 0 and 1 are skipped. Each header cell in row 0 carries the column tag,
            // and a blue fore colour marks the column for saving.
            int i = 2;
            Cell ce;
            while (i < grid.Cols)
            {
                ce = grid.Cell(0, i);
                if (ce.ForeColor == Color.Blue) lsUpd.Add(ce.Tag.ToUpper());
                i++;
            }

            // Computed columns (non-empty Expression) are cleared so the XML carries plain values,
            // and they are dropped from the save list. The loop stops before index 0, so that
            // column is never touched.
            i = dtUpd.Columns.Count - 1;
            while (i > 0)
            {
                if (dtUpd.Columns[i].Expression != "")
                {
                    dtUpd.Columns[i].Expression = "";
                    if (lsUpd.Contains(dtUpd.Columns[i].ColumnName.ToUpper())) lsUpd.Remove(dtUpd.Columns[i].ColumnName.ToUpper());
                }
                i--;
            }

            // Drops every column not in the save list except index 0, whose value is later matched
            // against the ids returned by the database.
            i = dtUpd.Columns.Count - 1;
            while (i > 0)
            {
                if (!lsUpd.Contains(dtUpd.Columns[i].ColumnName.ToUpper())) dtUpd.Columns.RemoveAt(i);
                i--;
            }

            // Also reached when every blue column turned out to be computed.
            if (lsUpd.Count == 0) return;

            DataSet dsSource = new DataSet(); dsSource.Tables.Add(dtUpd);
            // These names fix the XML shape as T elements holding one R element per row, which the
            // R/... paths below read.
            dsSource.DataSetName = "T"; dtUpd.TableName = "R";
            List<string> ls = new List<string>();
            List<string> lsCol = new List<string>();
            List<string> lsFK = new List<string>();
            // declare collects the block's variable declarations; one more v_<tag> number(10) is
            // appended for each single foreign-key column.
            string declare = "v_xml xmltype;v_id number(10);v_sqlerr nvarchar2(200);";
            // ls is the select list that unpacks each R element. With Const.POLAR it uses
            // PostgreSQL unnest(xpath(...)) with lower-case element names; otherwise it uses
            // Oracle extractvalue on upper-case tags.
            if (Const.POLAR) ls.Add("unnest(xpath('/R/id/text()',t))::text id"); else ls.Add("extractvalue(VALUE(t), 'R/ID') ID");
            foreach (string s in lsUpd)
            {
                Column c = GetByTag(s);
                // Under POLAR, Boolean, Decimal and Status columns are cast with to_number; all
                // other columns stay text.
                if (Const.POLAR)
                    if (c.DataType == DataType.Boolean || c.DataType == DataType.Decimal || c.DataType == DataType.Status) ls.Add(String.Format("to_number(unnest(xpath('/R/{0}/text()',t))::text) {0}", s.ToLower()));
                    else ls.Add(String.Format("unnest(xpath('/R/{0}/text()',t))::text {0}", s.ToLower()));
                else ls.Add(String.Format("extractvalue(VALUE(t), 'R/{0}') {0}", s));
                // For a single foreign key the grid holds the display key, not the id. The
                // generated step looks up MIN(ID) in the foreign table by DispKeyName and calls
                // GETERR with the column's display name when a non-empty value finds no row. The
                // SET clause then assigns v_<tag> instead of the raw value.
                if (c.IsFKSingle)
                {
                    Table fk = c.ForeignTable;
                    string order = "";
                    declare += "\r\nv_" + s + " number(10);";
                    // InnerJoinFilter supplies two texts: p[0] is appended after the alias in the
                    // FROM part, and p[1] after the CID filter in the WHERE part.
                    string[] p = fk.InnerJoinFilter;
                    lsFK.Add(string.Format(@"SELECT MIN({6}.ID) INTO v_{4} FROM {0} WHERE {1} {2} AND {6}.{3}=g.{4};
IF v_{4} IS NULL AND LENGTH(g.{4})>0 THEN
GETERR('{5}('||g.{4}||')不存在或已作废');
END IF;"
    , fk.AliasName + p[0], fk.CIDFilter + p[1], order, fk.DispKeyName, s, c.DispName, fk.TableName));
                    lsCol.Add(String.Format("{0}=v_{1}", c.ColumnName, s));
                }
                else
                    lsCol.Add(String.Format("{0}=g.{1}", c.ColumnName, s));
            }
            // For IsDtStyle tables the last five characters of RealTable are cut off to get the
            // updated table, and the after-save call becomes RealTable_SAVE(v_id,0) instead of
            // ExecSaved(0).
            string tableName = T.RealTable;
            string saved = T.ExecSaved(0);
            if (T.IsDtStyle)
            {
                tableName = tableName.Substring(0, tableName.Length - 5);
                saved = T.RealTable + "_SAVE(v_id,0);";
            }
            string key = T.DispKeyName;
            // A display key built from several fields (it contains ';') falls back to ID.
            if (key.Contains(";")) key = "ID";
            // TSQL.SAVE receives, in order: the select list, the foreign-key lookups, the target
            // table, ModifySQL followed by the SET assignments, the after-save call, the parent
            // builder's after-save call or an empty string, the key and RealTable.
            string sql = string.Format(TSQL.SAVE, Func.Join(ls), Func.JoinX(lsFK), tableName, T.ModifySQL + Func.Join(lsCol), saved, _PB != null ? _PB.ExecSaved(0) : "", key, T.RealTable);
            List<object> lsSucc = new List<object>();
            List<string> lsErr = new List<string>();

            string sqlAll = string.Format(@"DECLARE
{0}
BEGIN
{1}
END;", declare, sql);

            // The XML of dsSource travels with the block. Each result row gives an id in column 0
            // and, in column 1, null for success or an error text.
            DataSet dsTrans = _DB.ExecuteTransSql(sqlAll, dsSource.GetXml());
            foreach (DataRow dr in dsTrans.Tables[0].Rows)
            {
                if (System.DBNull.Value.Equals(dr[1])) lsSucc.Add(Func.ConvertInt(dr[0])); else lsErr.Add(Func.ConvertStr(dr[1]));
            }
            if (lsSucc.Count > 0)
            {
                // Only rows that are still Modified and were reported as saved are accepted, so
                // failed rows stay pending in _dataTable and are included in the next save.
                foreach (DataRow dr in _rows)
                {
                    if (lsSucc.Contains(Func.ConvertInt(dr[0])))
                        if (dr.RowState == DataRowState.Modified) dr.AcceptChanges();
                }
            }
            if (lsErr.Count > 0)
            {
                grid.Refresh();
                // The grid is redrawn first so accepted rows show their new state before the
                // joined error texts are raised through Func.ThrowExp.
                Func.ThrowExp(Func.JoinX(lsErr));
            }
            else
            {
                if (refresh) DoSearch();
                else grid.Refresh();
            }
        }
        #endregion

        #region 编辑界面构造与定位
        /// <summary>
        /// 编辑界面构造
        /// </summary>
        public PanelEx[] GetEditPanel(bool isTop)
        {
            List<PanelEx> ls = new List<PanelEx>();
            // Only the top call resets _editPanels, so the bottom call appends to it. Top and
            // bottom each keep their own span list for Locate's overlap checks.
            if (isTop) _editPanels = new List<PanelEx>();
            if (isTop) _topSpan = new List<PanelEx>(); else _btmSpan = new List<PanelEx>();
            // i is the last cell index used; starting at -1 lets Locate place the first panel in
            // cell 0.
            int i = -1;
            // A top call takes the columns sorted before T.SubItem, and a bottom call takes the
            // rest. Columns with a Filter are skipped when an existing item is edited, unless
            // their id is in _lsOth. Values come from the _ItemData field named in _sqlls; without
            // item data, they come from the _ItemDef defaults.
            foreach (Column c in _sqlls.Keys)
            {
                if (isTop && c.SortId >= T.SubItem.SortId) continue;
                if (!isTop && c.SortId < T.SubItem.SortId) continue;
                if (!Func.IsNull(c.Filter) && _ItemId > 0 && !_lsOth.Contains(c.ID)) continue;

                string s = _sqlls[c]; string val = "";
                if (!String.IsNullOrEmpty(s))
                {
                    if (_ItemData != null) val = Func.ConvertStr(_ItemData[s]);
                    else if (_ItemDef.ContainsKey(c.ID)) val = _ItemDef[c.ID];
                }

                PanelEx pl = new PanelEx(this, c);
                // Editing is switched off when the parent builder cannot save and is not Always.
                // Otherwise this builder must be able to save, and the column must allow insert
                // editing for a new item or modify editing for an existing one.
                if (_PB != null && !_PB.canSave && !_PB.Always) pl.CanSave = false;
                else pl.CanSave = this.canSave && ((_IsAdd && c.IsInsertEdit) || (!_IsAdd && c.IsModifyEdit));
                i = Locate(i, pl, isTop);
                // Only panels larger than one cell enter the span lists. They are added after
                // Locate, so a panel is never tested against itself.
                if (c.RowSpan > 1 || c.ColSpan > 1)
                    if (isTop) _topSpan.Add(pl); else _btmSpan.Add(pl);

                if (c.IsFKMulti || c.IsListView && c.Memo != "NOPATH")
                {
                    // Multi-key and list-view columns keep their tag in the next field: field F7
                    // gives F8. In defaults, value and tag are stored together as value, tab, tag.
                    s = "F" + (Func.ConvertInt(s.TrimStart('F')) + 1);
                    if (_ItemData != null) pl.SetEditTag(_ItemData[s]);
                    else if (!String.IsNullOrEmpty(val))
                    {
                        string[] ss2 = val.Split('\t');
                        if (ss2.Length == 2)
                        {
                            val = ss2[0];
                            pl.SetEditTag(ss2[1]);
                        }
                    }
                }
                pl.GetEdit(val);
                _editPanels.Add(pl);
                ls.Add(pl);
                // Button columns with a CustomFormat register it in _short; on a duplicate key the
                // first panel keeps it.
                if (c.ControlType == ControlType.Button && !Func.IsNull(c.CustomFormat) && !_short.ContainsKey(c.CustomFormat))
                    _short.Add(c.CustomFormat, pl.Control);
            }
            return ls.ToArray();
        }

        /// <summary>
        /// Loads the row for id with EditSql and writes each real column's value into the existing
        /// panels of _plTop and _plBtm, skipping fields missing from the row. It then rewrites each
        /// sub-table builder's cascade filter to FullName=id in SQLS, SQLP and SQLE and reruns its
        /// search. The old filter is swapped by text replacement, so it must still appear unchanged
        /// in those queries.
        /// </summary>
        public DataRow PosSetEdit(int id)
        {
            _ItemId = id;
            DataRow dr = _DB.ExecuteDataRowStr(EditSql, _ItemId);
            List<Panel> pls = new List<Panel>();
            if (_plTop != null) pls.Add(_plTop);
            if (_plBtm != null) pls.Add(_plBtm);
            foreach (Panel pl in pls)
                foreach (PanelEx p in pl.Controls)
                {
                    Column c = p.C;
                    if (!c.IsReal) continue;
                    if (_sqlls.ContainsKey(c))
                    {
                        string s = _sqlls[c];
                        if (dr.Table.Columns.Contains(s)) p.SetEdit(dr[s]);
                    }
                }
            if (_tabSubItem != null)
                foreach (TabPage tp in _tabSubItem.TabPages)
                {
                    SubTable sub = (SubTable)(tp.Tag);
                    if (sub.B != null)
                    {
                        Builder b = sub.B;
                        string s = b._cascadeSql;
                        b._cascadeSql = sub.FullName + "=" + _ItemId;
                        b.SQLS = b.SQLS.Replace(s, b._cascadeSql);
                        b.SQLP = b.SQLP.Replace(s, b._cascadeSql);
                        b.SQLE = b.SQLE.Replace(s, b._cascadeSql);
                        b.DoSearch(true);
                    }
                }
            return dr;
        }

        public void FocusSearch()
        {
            if (_UI.FocusSearchCol != null) FocusSearch(_UI.FocusSearchCol);
        }

        public void FocusSearch(string colName)
        {
            foreach (PanelEx p in _SearchPanels)
            {
                if (p.C.ColumnName == colName)
                {
                    p.Focus();
                    break;
                }
            }
        }

        public void FocusGrid()
        {
            if (grid != null) grid.Focus();
        }

        /// <summary>
        /// The scan box is taken to be the second item of the selected sub-table's toolbar, and
        /// only when that item is a ToolStripTextBox.
        /// </summary>
        public bool IsFocusScan()
        {
            if (_tabSubItem != null && _tabSubItem.TabPages.Count > 0)
            {
                SubTable s = (SubTable)(_tabSubItem.SelectedTab.Tag);
                if (s.B != null)
                {
                    ToolStrip ts = s.B._Tool;
                    if (ts != null && ts.Items.Count > 1 && ts.Items[1] is ToolStripTextBox)
                        return ((ToolStripTextBox)ts.Items[1]).Focused;
                }
            }
            return false;
        }

        public void FocusSubGrid()
        {
            if (_tabSubItem != null && _tabSubItem.TabPages.Count > 0)
            {
                SubTable s = (SubTable)(_tabSubItem.SelectedTab.Tag);
                if (s.B != null && s.B.Grid != null)
                {
                    s.B.Grid.Focus();
                }
            }
        }

        public void FocusScan()
        {
            if (_tabSubItem != null && _tabSubItem.TabPages.Count > 0)
            {
                SubTable s = (SubTable)(_tabSubItem.SelectedTab.Tag);
                if (s.B != null)
                {
                    ToolStrip ts = s.B._Tool;
                    if (ts != null && ts.Items.Count > 1 && ts.Items[1] is ToolStripTextBox)
                        ((ToolStripTextBox)ts.Items[1]).Focus();
                }
            }
            else if (_editPanels != null)
            {
                // Without sub-tables, focus goes to the first edit panel and then to each panel
                // whose Process is SAVE(), so the last such panel keeps focus.
                int i = 0;
                foreach (PanelEx p in _editPanels)
                    if (i++ == 0) _editPanels[0].Control.Focus();
                    else if (p.C.Process == "SAVE()") p.Control.Focus();
            }
        }

        public PanelEx GetPanel(string columnName)
        {
            // Panels are matched by the Column object from T[columnName]. _editPanels is searched
            // when a top edit panel exists, otherwise _SearchPanels. The result is null when the
            // column has no panel.
            Column c = T[columnName];
            if (_plTop != null)
            {
                foreach (PanelEx p in _editPanels)
                    if (p.C == c) return p;
            }
            else if (_SearchPanels != null)
            {
                foreach (PanelEx p in _SearchPanels)
                    if (p.C == c) return p;
            }
            return null;
        }

        public string GetPanelVal(string columnName)
        {
            PanelEx p = GetPanel(columnName);
            if (p != null)
            {
                // Multi-key and list-view columns give their tag rather than the displayed text.
                if (p.C.IsFKMulti || p.C.IsListView) return p.GetEditTag();
                else return p.GetEditVal();
            }
            return "";
        }

        public void SetPanelVal(string columnName, object val)
        {
            PanelEx p = GetPanel(columnName);
            if (p != null) p.SetEdit(Func.ConvertStr(val));
        }

        /// <summary>
        /// Places pl in the next free cell of an n-column layout and returns that cell's index. n
        /// is 4, or 3 when system flag 3980 is set. Cells are Const.WIDTH wide and 30 high,
        /// starting 16 from the top. Only the start cell is returned; the other cells covered by a
        /// span are protected by the overlap check, not by the index.
        /// </summary>
        public int Locate(int i, PanelEx pl, bool isTop)
        {
            int n = 4;
            if (_UI.FM.GetSysFlg(3980)) n--;
            int colSpan = pl.C.ColSpan;
            if (colSpan > n) colSpan = n;
            i++;
            // A line-start column moves to the next row start: with n=4 and i=6, 6%4 is 2, so i
            // becomes 8.
            if (pl.C.IsLineBeg && i % n > 0) i += n - i % n;
            pl.Left = i % n * Const.WIDTH + 2 * n;
            pl.Top = i / n * 30 + 16;
            pl.Width = Const.WIDTH * colSpan;
            pl.Height = 30 * pl.C.RowSpan;
            // A panel that runs past the right edge, or overlaps a multi-cell panel already
            // placed, is retried one cell later. Example with n=4 and colSpan 2 at cell 3: the
            // right edge is 5*WIDTH+8, which exceeds 4*WIDTH+8, so it moves to cell 4. Because
            // colSpan is capped at n, a full-width panel fits exactly at a row start.
            if (pl.Left + pl.Width > (Const.WIDTH + 2) * n) return Locate(i, pl, isTop);
            else
            {
                Rectangle r = new Rectangle(pl.Location, pl.Size);
                List<PanelEx> ls = isTop ? _topSpan : _btmSpan;
                foreach (PanelEx p in ls)
                {
                    if (new Rectangle(p.Location, p.Size).IntersectsWith(r))
                        return Locate(i, pl, isTop);
                }
                return i;
            }
        }

        private bool GetButton(string name)
        {
            return _Tool.Items["bt" + name].Visible;
        }

        /// <summary>
        /// names is a comma list paired by position with vis, so vis needs one entry per name.
        /// Names with an sp separator on the main toolbar are main buttons, and Submit/Unsubmit
        /// have the default submit word replaced by T.SubmitText. Otherwise the matching drop-down
        /// item under _others is shown or hidden, and showing any one also shows _others and
        /// spOthers.
        /// </summary>
        private void SetButton(string names, params bool[] vis)
        {
            int i = 0;
            foreach (string s in names.Split(','))
            {
                if (_Tool.Items.ContainsKey("sp" + s))
                {
                    _Tool.Items["bt" + s].Visible = vis[i];
                    if (s == "Submit" || s == "Unsubmit")
                        if (!String.IsNullOrEmpty(T.SubmitText) && T.SubmitText != "提交")
                            _Tool.Items["bt" + s].Text = Func.StrConv(_Tool.Items["bt" + s].Text.Replace("提交", T.SubmitText));
                }
                else if (_others.DropDownItems.ContainsKey("bt" + s))
                {
                    _others.DropDownItems["bt" + s].Visible = vis[i];
                    _others.DropDownItems["bt" + s].Click += new EventHandler(ToolEdit_DropClicked);
                    if (_others.DropDownItems.ContainsKey("sp" + s)) _others.DropDownItems["sp" + s].Visible = vis[i];
                    if (vis[i]) _others.Visible = _Tool.Items["spOthers"].Visible = true;
                }
                if (_Tool.Items.ContainsKey("sp" + s)) _Tool.Items["sp" + s].Visible = vis[i];
                i++;
            }
        }

        /// <summary>
        /// Unlike GetPanel, this prefers _editPanels whenever it exists and falls back to the
        /// search panels. It returns an empty string when the column has no panel.
        /// </summary>
        public string GetReplaceVal(Column col)
        {
            if (_editPanels != null)
            {
                foreach (PanelEx p in _editPanels)
                    if (p.C == col) return p.GetReplaceVal();
            }
            else if (_SearchPanels != null)
            {
                foreach (PanelEx p in _SearchPanels)
                    if (p.C == col) return p.GetReplaceVal();
            }
            return String.Empty;
        }
        #endregion

        #region 辅助原生状态栏
        public String MasterId
        {
            get
            {
                // Cached after the first non-null result. When the display key column is mapped,
                // its field is read from _ItemData; if that row or field is missing, the value
                // stays null and is tried again on the next read. Otherwise the ID field is read,
                // or an empty string is used when there is no item data.
                if (_masterId == null)
                {
                    if (T.DispKeyCol != null && _sqlls.ContainsKey(T.DispKeyCol))
                    {
                        string key = _sqlls[T.DispKeyCol];
                        if (_ItemData != null && _ItemData.Table.Columns.Contains(key))
                            _masterId = Func.ConvertStr(_ItemData[key]);
                    }
                    else if (_ItemData != null) _masterId = Func.ConvertStr(_ItemData["ID"]);
                    else _masterId = "";
                }
                return _masterId;
            }
        }
        public static String AddLog
        {
            get
            {
                // Static, so it is built once per process from the CID, host and user id current
                // at that time, with single quotes in the host doubled. It is a format string,
                // where {0} is the table id and {1} the action, and it refers to v_id, which the
                // enclosing block must declare.
                if (_addLog == null)
                {
                    _addLog = "insert into syslog(id,cid,tableid,action,masterid,docid,source,createid) values(get_seq('syslog'),"
                        + Func.UI.CID + ",{0},'{1}',getdocno({0},v_id),v_id,'" + Func.IPHost.Replace("'", "''") + "'," + Func.UI.UserId + ");\r\n";
                }
                return _addLog;
            }
        }
        public static String AddLog2
        {
            get
            {
                // Like AddLog but without v_id: {2} is stored as masterid, cut to 200 characters,
                // and no statement terminator is appended.
                if (_addLog2 == null)
                {
                    _addLog2 = "insert into syslog(id,cid,tableid,action,masterid,source,createid) values(get_seq('syslog'),"
                        + Func.UI.CID + ",{0},'{1}',substr('{2}',1,200),'" + Func.IPHost.Replace("'", "''") + "'," + Func.UI.UserId + ")";
                }
                return _addLog2;
            }
        }

        /// <summary>
        /// 是否总是可编辑
        /// </summary>
        public bool Always
        {
            get
            {
                // GetEditPanel checks this on the parent builder _PB, to keep panels editable when
                // that parent cannot save.
                return _SubTable != null && _SubTable.Filter.EndsWith("/*ALWAYS*/");
            }
        }
        #endregion

        #region GetEditAfter操作
        public void GetEditAfter()
        {
            if (_UI.GetEditAfterKey != null) GetEditAfter(_UI.GetEditAfterKey);
        }

        /// <summary>
        /// Fills panels from a key supplied by the UI, chosen by table id. 338 copies the key into
        /// VIPNO and MOBIL, 2053 loads store, VIP and employee through VipAmtAdj_Init, and 2330
        /// sets VIPID. Any other table ignores the key.
        /// </summary>
        public void GetEditAfter(string key)
        {
            if (Func.IsNull(key)) return;
            if (T.ID == 338)
            {
                SetPanelVal("VIPNO", key); SetPanelVal("MOBIL", key);
            }
            else if (T.ID == 2053)//会员充值
            {
                DataRow dr = _DB.ExecuteDataRow("VipAmtAdj_Init", key);
                if (dr != null)
                {
                    SetPanelVal("STOREID", dr[0]);
                    SetPanelVal("VIPID", dr[1]);
                    SetPanelVal("EMPID", dr[2]);
                }
            }
            else if (T.ID == 2330) SetPanelVal("VIPID", key);
        }
        #endregion

        public QKHelper QKHelper
        {
            get
            {
                // Created on first use from the current CID and database, then reused.
                if (_qk == null) _qk = new QKHelper(Func.UI.CID, Func.UI.DB);
                return _qk;
            }
        }

        /// <summary>
        /// The three stock actions differ only in the code passed on: 1 for WARE, 0 for STORE and 2
        /// for WARESTORE.
        /// </summary>
        public JsonOut QKPRODUCT_WARE(string jin)
        {
            return new JsonOut() { success = QKPRODUCT_STOCK(1) };
        }

        public JsonOut QKPRODUCT_STORE(string jin)
        {
            return new JsonOut() { success = QKPRODUCT_STOCK(0) };
        }

        public JsonOut QKPRODUCT_WARESTORE(string jin)
        {
            return new JsonOut() { success = QKPRODUCT_STOCK(2) };
        }

        /// <summary>
        /// QKPRODUCTSTORE_GET returns the product list, the store list and a label in columns 0 to
        /// 2. Code 1 needs no stores. Code 2 runs the fetch-and-push for 1 and then for 0. Every
        /// failure, including the empty-selection checks, ends as a warning and a false result.
        /// </summary>
        private bool QKPRODUCT_STOCK(int ware)
        {
            try
            {
                DataRow dr = _DB.ExecuteDataRow("QKPRODUCTSTORE_GET", _ItemId);
                string[] products = Func.Split(dr[0]);
                string[] stores = Func.Split(dr[1]);
                if (products.Length == 0) Func.ThrowExp("没有选中的商品！");
                string msg = "";
                if (ware == 1)
                {
                    msg = products.Length + " 个商品更新库存价格到总仓？";
                }
                else
                {
                    if (stores.Length == 0) Func.ThrowExp("没有选中的门店！");
                    msg = products.Length + " 个商品更新库存价格到 " + stores.Length + " 个门店？";
                }
                if (ShowQuestion(msg))
                {
                    DataSet ds;
                    if (ware == 2)
                    {
                        ds = _DB.ExecuteDataSet("QKPRODUCTSTORE_GETSTOCK", _ItemId, 1);
                        QKHelper.SetStock(ds.Tables[0], dr[2] + " 的商品");
                        ds = _DB.ExecuteDataSet("QKPRODUCTSTORE_GETSTOCK", _ItemId, 0);
                        QKHelper.SetStock(ds.Tables[0], dr[2] + " 的商品");
                    }
                    else
                    {
                        ds = _DB.ExecuteDataSet("QKPRODUCTSTORE_GETSTOCK", _ItemId, ware);
                        QKHelper.SetStock(ds.Tables[0], dr[2] + " 的商品");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }

        public JsonOut QKPRODUCT_UP(string jin)
        {
            return new JsonOut() { success = QKPRODUCT_UPDOWN(0) };
        }

        public JsonOut QKPRODUCT_DOWN(string jin)
        {
            return new JsonOut() { success = QKPRODUCT_UPDOWN(1) };
        }

        /// <summary>
        /// off is 0 for up and 1 for down and is sent unchanged. Product and store ids are joined
        /// with underscores into the JSON body. A non-zero reply code is raised with its msg and
        /// shown as a warning by the catch below.
        /// </summary>
        private bool QKPRODUCT_UPDOWN(int off)
        {
            try
            {
                DataRow dr = _DB.ExecuteDataRow("QKPRODUCTSTORE_GET", _ItemId);
                string[] products = Func.Split(dr[0]);
                string[] stores = Func.Split(dr[1]);
                if (products.Length == 0) Func.ThrowExp("没有选中的商品！");
                if (stores.Length == 0) Func.ThrowExp("没有选中的门店！");
                if (ShowQuestion("{0} 个商品要{1}架到 {2} 个门店？", products.Length, off == 0 ? "上" : "下", stores.Length))
                {
                    qk_baseout o = QKHelper.PostHttp<qk_baseout>("stock/allocateToStore.json",
                        String.Format("{{\"stockIdList\":\"{0}\",\"storeIdList\":\"{1}\",\"off\":\"{2}\"}}", String.Join("_", products), String.Join("_", stores), off));
                    if (o.code != 0) Func.ThrowExp(o.msg);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }

        /// <summary>
        /// Each of these single-call actions wraps one QKHelper call and leaves success false when
        /// that call throws, after showing the error as a warning.
        /// </summary>
        public JsonOut QKPRODUCT_SET1(string jin)
        {
            JsonOut o = new JsonOut();
            try
            {
                QKHelper.SetProduct(_ItemId.ToString());
                o.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return o;
        }

        public JsonOut QKBRAND_GET(string jin)
        {
            JsonOut o = new JsonOut();
            try
            {
                QKHelper.GetBrand();
                o.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return o;
        }

        public JsonOut QKCATEGORY_GET(string jin)
        {
            JsonOut o = new JsonOut();
            try
            {
                QKHelper.GetCategory();
                o.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return o;
        }

        public JsonOut QKSTORE_GET(string jin)
        {
            JsonOut o = new JsonOut();
            try
            {
                QKHelper.GetStore();
                o.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return o;
        }

        /// <summary>
        /// Asks for a key and, when it equals Const.MYLOVER, starts another copy of this
        /// executable. The copy gets the selected syscompany row's company code and URL, or the
        /// current user's URL when the row has none. When Func.Release() is false the prompt is
        /// skipped and the check passes. Double quotes are removed from the values so each argument
        /// stays inside its quotes.
        /// </summary>
        public JsonOut SYSCOMPANY_LOGIN(string jin)
        {
            JsonOut o = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (!Func.Release() || box.Open())
            {
                string pwd = !Func.Release() ? Const.MYLOVER : box.Value;
                if (pwd == Const.MYLOVER)
                {
                    DataRow dr = _DB.ExecuteDataRowStr("select companycode,url from syscompany where id=:1", _ItemId);
                    string url = Func.ConvertStr(dr[1]);
                    if (Func.IsNull(url)) url = FormBase.User.Url;
                    string args = String.Format(" -c \"{0}\" -w \"{1}\" -u \"000\" -p \"{2}\"",
                        Convert.ToString(dr[0]).Replace("\"", ""), (url ?? "").Replace("\"", ""), Const.MD52);
                    System.Diagnostics.Process.Start(Application.ExecutablePath, args);
                    o.success = true;
                }
                else ShowWarning("密码错误，请重试！");
            }
            return o;
        }

        /// <summary>
        /// Posts the purchase row and its company to that company's URL via CheckLogAdj. From the
        /// reply limits plus a MacCodeGet value it builds a comma list and sends it back
        /// serialized; when the reply also has maxsys1, a second list prefixed [2] carries the five
        /// sys limits. The local company row is then updated from the reply's columns by position,
        /// the purchase gets status 2, and the form closes. An empty reply changes nothing.
        /// </summary>
        public JsonOut SYSCOMPANYBUYALL_SUBMIT(string jin, EditedHandler Submited)
        {
            JsonOut o = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (!Func.Release() || box.Open())
            {
                string pwd = !Func.Release() ? Const.MD53 : box.Value;
                if (pwd == Const.MD53)
                {
                    DataSet ds = _DB.ExecuteDataSetStr("select a.id, a.companycode,a.url,b.USERS,b.POSS,b.APPS,b.LIMITED,b.sys1,b.sys2,b.sys3,b.sys4,b.sys5,gettime(b.createtime) createtime from syscompanyall a, syscompanybuyall b where a.id=b.masterid and b.id=:1", _ItemId);
                    DataRow dr = ds.Tables[0].Rows[0];
                    HttpProvider http = new HttpProvider();
                    http.SetPostUrl(dr["url"].ToString());
                    DataTable dt = http.ExecuteDataTable("CheckLogAdj", Func.GetXml(ds), null);
                    if (dt.Rows.Count > 0)
                    {
                        DataRow r = dt.Rows[0];
                        string lic = String.Concat(dr["COMPANYCODE"], ",", r["maxusers"], ",", r["LIMITED"], ",", r["MAXposs"], ",", r["MAXapps"], ",",
                            http.PostHttp("MacCodeGet", "CheckLogin", "").scale);
                        http.ExecuteDataTable("CheckLogAdj", Func.GetXml(ds), Func.SerializeLic(lic));
                        if (dt.Columns.Contains("maxsys1"))
                        {
                            lic = String.Concat(r["MAXSYS1"], ",", r["MAXSYS2"], ",", r["MAXSYS3"], ",", r["MAXSYS4"], ",", r["MAXSYS5"]);
                            http.ExecuteDataTable("CheckLogAdj", Func.GetXml(ds), "[2]" + Func.SerializeLic(lic));
                            _DB.ExecuteNonQueryStr("update syscompanyall set MAXusers=:1,MAXposs=:2,MAXapps=:3,limited=:4,MAXSYS1=:5,MAXSYS2=:6,MAXSYS3=:7,MAXSYS4=:8,MAXSYS5=:9 where id=:10",
                                r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], dr["id"]);
                        }
                        else
                            _DB.ExecuteNonQueryStr("update syscompanyall set MAXusers=:1,MAXposs=:2,MAXapps=:3,limited=:4 where id=:5",
                                r[1], r[2], r[3], r[4], dr["id"]);
                        _DB.ExecuteNonQueryStr("update syscompanybuyall set status=2 where id=:1", _ItemId);
                        _UI.Close();
                        o.success = true;
                    }
                }
                else ShowWarning("密码错误，请重试！");
            }
            return o;
        }

        /// <summary>
        /// Same flow as SYSCOMPANY_LOGIN but reads syscompanyall, checks against Const.MD52 and has
        /// no URL fallback.
        /// </summary>
        public JsonOut SYSCOMPANYALL_LOGIN(string jin)
        {
            JsonOut o = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (!Func.Release() || box.Open())
            {
                string pwd = !Func.Release() ? Const.MD52 : box.Value;
                if (pwd == Const.MD52)
                {
                    DataRow dr = _DB.ExecuteDataRowStr("select companycode,url from syscompanyall where id=:1", _ItemId);
                    string args = String.Format(" -c \"{0}\" -w \"{1}\" -u \"000\" -p \"{2}\"",
                        Convert.ToString(dr[0]).Replace("\"", ""), Convert.ToString(dr[1]).Replace("\"", ""), Const.MD52);
                    System.Diagnostics.Process.Start(Application.ExecutablePath, args);
                    o.success = true;
                }
                else ShowWarning("密码错误，请重试！");
            }
            return o;
        }

        public JsonOut SYSCOMPANY_ADMIN(string jin)
        {
            JsonOut o = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入密钥";
            box.IsPassword = true;
            if (!Func.Release() || box.Open())
            {
                string pwd = !Func.Release() ? Const.MYLOVER : box.Value;
                if (pwd == Const.MYLOVER)
                {
                    // Uses a fixed company code and reads only the URL, from syscompanyall when
                    // InvokeC.ID is 19235 and from syscompany otherwise.
                    string table = InvokeC.ID == 19235 ? "syscompanyall" : "syscompany";
                    DataRow dr = _DB.ExecuteDataRowStr("select url from " + table + " where id=:1", _ItemId);
                    string args = String.Format(" -c \"160101\" -w \"{0}\" -u \"000\" -p \"{1}\"",
                        Convert.ToString(dr[0]).Replace("\"", ""), Const.MD52);
                    System.Diagnostics.Process.Start(Application.ExecutablePath, args);
                    o.success = true;
                }
                else ShowWarning("密码错误，请重试！");
            }
            return o;
        }
    }
}
