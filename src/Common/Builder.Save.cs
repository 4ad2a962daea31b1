/*
 * Backs the record edit form: it builds the query that loads one record, fills the edit panels,
 * turns the panels back into one PL/SQL block for saving, and runs submit, unsubmit, revert,
 * delete and import procedures. GetEditSql must run before DoRefreshData and DoSave, because it
 * sets EditSql and _sqlls, the map from each column to its F-alias, and DoSave's bind order
 * mirrors those aliases. Toolbar clicks reach the actions through ToolEdit_ItemClicked. Most
 * database work runs through _Wait.RunAync, and its completion handler refreshes or closes the
 * form. Server-side procedures go through the DoWhile loop, which re-runs a procedure until each
 * of its questions is confirmed or it fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using FlexCell;
using System.Web;
using System.Xml.Serialization;
using LitJson;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    public partial class Builder
    {
        #region Edit

        /// <summary>
        /// Reacts to a result string and a refresh kind. On an edit or main form, a result that
        /// DoOpenEdit handles ends the call, unless it starts with "OpenEditNew". With
        /// SelectType.SubItem, precision is read as a tab index. On a list form, "OpenEdit(a,b)"
        /// opens that edit, and anything else re-runs the search.
        /// </summary>
        public void ButtonClicked(String rst, bool procClose, SelectType selectType, int precision)
        {
            // Null becomes empty so that the StartsWith calls below cannot throw.
            if (rst == null)
                rst = "";

            if (IsDataEditOrPosMain)
            {
                if (DoOpenEdit(rst))
                {
                    if (!rst.StartsWith("OpenEditNew"))
                        return;
                }
                else if (procClose)
                {
                    _UI.Close();
                    return; //关闭后，value不更新，不需执行后续语句
                }

                if (selectType == SelectType.SubItem && _tabSubItem != null)
                {
                    int i = precision;
                    // The tab is switched only when the index is in range and differs from the
                    // current one. Otherwise the current tab's list, if it is not a single-record
                    // sub-table, is searched again from page 0.
                    if (_tabSubItem.SelectedIndex != i && i >= 0 && i < _tabSubItem.TabCount)
                    {
                        _tabSubItem.SelectedIndex = i;
                    }
                    else if (_tabSubItem.TabPages.Count > 0)
                    {
                        SubTable st = (SubTable)(_tabSubItem.SelectedTab.Tag);
                        if (!st.Ones)
                        {
                            st.B.PageIndex = 0;
                            st.B.DoSearch();
                        }
                    }
                }
                else if (selectType == SelectType.Cascade)
                {
                    // Cascade reloads this record and re-searches the current sub-table list
                    // without resetting its page.
                    DoRefreshData();

                    if (_tabSubItem != null && _tabSubItem.TabPages.Count > 0)
                    {
                        SubTable st = (SubTable)(_tabSubItem.SelectedTab.Tag);
                        if (!st.Ones)
                        {
                            st.B.DoSearch();
                        }
                    }
                }
                else if (selectType != SelectType.Null)
                {
                    DoRefresh();
                }
            }
            else if (_UI is DataList) //主界面未打开子串口
            {
                if (rst.StartsWith("OpenEdit"))
                {
                    // Substring(9) skips "OpenEdit(". For example, "OpenEdit(12,3)" becomes
                    // "12,3)", then "12,3", which calls OpenEdit(12, 3).
                    String v = (rst.Substring(9)).TrimEnd(')');
                    String[] ss = v.Split(',');
                    OpenEdit(Func.ConvertInt(ss[0]), Func.ConvertInt(ss[1]));
                }
                else
                    DoSearch();
            }
        }

        /// <summary>
        /// Builds EditSql and the shared alias maps for record id, then loads the record or
        /// prepares defaults. _IsAdd decides which columns are shown (IsInsertDisp or
        /// IsModifyDisp). Each shown real column gets the next alias F1, F2 and so on.
        /// DoRefreshData and DoSave depend on this numbering.
        /// </summary>
        private void GetEditSql(int id)
        {
            _ItemId = id;

            _sqlls = new Dictionary<Column, String>();
            _sqlMp = new Dictionary<string, string>();
            int i = 1;
            _lsOth = new List<int>();
            List<String> ls = new List<string>();
            _ItemDef = new Dictionary<int, string>();

            // Aliases are numbered in column order. For columns A (plain), B (IsFKMulti) and C
            // (IsListView), the list becomes "A F1, B F2, B_SQL F3, C F4, C_PATH F5". A companion
            // value always sits at its column's alias plus one.
            foreach (Object obj in T.Columns)
            {
                Column c = (Column)obj;
                String fld = c.ColumnName;
                try
                {
                    if (_IsAdd && c.IsInsertDisp || !_IsAdd && c.IsModifyDisp)
                    {
                        if (c.IsReal)
                        {
                            String txt = "F" + i++;
                            String sql = c.GetFullName(_sqlfk);
                            // A LABEL column selects its CascadeFilter text as a quoted literal,
                            // not a table column.
                            if (c.Memo == "LABEL")
                                ls.Add("'" + c.CascadeFilter + "' " + txt); //Label显示文本
                            else
                                ls.Add(sql + " " + txt);
                            
                            _sqlls.Add(c, txt);
                            _sqlMp.Add(fld, txt);

                            if (c.IsFKMulti)
                            {
                                txt = "F" + i++;
                                ls.Add(sql + "_SQL " + txt);
                                // For TmpSql columns, both the value and its _SQL companion are
                                // selected as null, but they keep their aliases.
                                if (c.TmpSql)
                                {
                                    ls[ls.Count - 2] = "null F" + (i - 2);
                                    ls[ls.Count - 1] = "null F" + (i - 1);
                                }
                            }
                            else if (c.IsListView)
                            {
                                // A NOPATH list view does not advance i, so the next column reuses
                                // this number.
                                txt = "F" + i;
                                if (c.Memo != "NOPATH")
                                {
                                    i++;
                                    ls.Add(sql + "_PATH " + txt);
                                }
                            }

                            //取值初始化
                            if (c.DataType == DataType.DateTime)
                            {
                                // A DateTime column with Precision 0 defaults to today, or to
                                // Func.GetPreDate of the third comma-separated part of ControlText
                                // when there is one. Other DateTime columns get no default entry.
                                if (c.Precision == 0)
                                {
                                    DateTime Date = DateTime.Today;
                                    if (!Func.IsNull(c.ControlText))
                                    {
                                        string[] s = c.ControlText.Split(',');
                                        if (s.Length > 2)
                                            Date = Func.GetPreDate(s[2]);
                                    }

                                    _ItemDef.Add(c.ID, Date.ToString("yyyyMMdd"));
                                }
                            }
                            else
                                _ItemDef.Add(c.ID, c.ControlText);
                        }
                        else if (c.ControlType == ControlType.Button)
                        {
                            // A button is mapped to a null alias. DoRefreshData still finds its
                            // key but reads no data for it.
                            _sqlls.Add(c, null);
                            if (_shortButton == null)
                                _shortButton = new Dictionary<string, Column>();
                            // Buttons whose ControlText is non-empty and fails Func.IsChina are
                            // indexed by that text. A repeated text makes Add throw, and the catch
                            // below rethrows with the field name.
                            if(!Func.IsNull(c.ControlText) && !Func.IsChina(c.ControlText))
                                _shortButton.Add(c.ControlText, c);
                        } 
                        else if (c.InputType == InputType.Custom)
                        {
                            if (_customs == null)
                                _customs = new List<Column>();
                            _customs.Add(c);
                        }
                    }

                    
                }
                catch (Exception ex)
                {
                    // The column name is appended to the message so that a failing column can be
                    // identified.
                    Func.ThrowExp(ex.Message + fld);
                }
            }

            // When editing, the select list also gets ISDEL, the status column (through its
            // mapping when it has one), and single-key foreign columns whose names contain no ';'.
            // None of these gets an F alias.
            if (!_IsAdd)
            {
                foreach (Object obj in T.Columns)
                {
                    Column c = (Column)obj;

                    if (c.ColumnName == "ISDEL")
                        ls.Add(c.FullName);
                    else if (c.ID == T.StatusColId)
                        ls.Add(c.IsMapping ? c.GetFullName(_sqlfk) : c.FullName);

                    if (c.IsFKSingle && !c.ColumnName.Contains(";"))
                        ls.Add(c.FullName);
                }
            }

            // SQLF sits between the select list and "AND table.ID=:p1", so it must supply the FROM
            // clause and an open WHERE condition.
            EditSql = string.Format("SELECT {2}.ID, {0} {1} AND {2}.ID=:p1", string.Join(",", ls.ToArray()), SQLF, T.TableName);

            // Records are read only for an id above zero. In add mode with a positive id, the
            // existing row is loaded as the source data, but DoLoad and the DefEdit fill are
            // skipped.
            if (_ItemId > 0)
            {
                if (!_IsAdd)
                    DoLoad(T.Loading);
                
                _ItemData = _DB.ExecuteDataRowStr(EditSql, _ItemId);
                if (_ItemData == null)
                    Func.ThrowExp("数据不存在或无权限！");

                if (!_IsAdd)
                {
                    // When editing, an empty DefEdit field is filled from the column named in its
                    // ControlText if that column has an alias. Otherwise it takes the default
                    // prepared above.
                    foreach (Column c in T.DefEdit)
                        if (_ItemDef.ContainsKey(c.ID))
                        {
                            String txt = GetFx(c.ColumnName);
                            if (!Func.IsNull(txt) && Func.IsNull(_ItemData[txt]))
                            {
                                if (!Func.IsNull(c.ControlText) && !Func.IsNull(GetFx(c.ControlText)))
                                    _ItemData[txt] = _ItemData[GetFx(c.ControlText)];
                                else
                                    _ItemData[txt] = _ItemDef[c.ID];
                            }
                        }
                }


                // The first column of each GetOthers row is collected as an id into _lsOth.
                DataSet ds = _DB.ExecuteTrans("GetOthers", _UserId, T.ID, _ItemId);
                foreach (Object obj in ds.Tables[0].Rows)
                {
                    DataRow dr = (DataRow)obj;
                    _lsOth.Add(Func.ConvertInt(dr[0]));
                }
            }
            else
            {
                //取历史值
                DataSet ds = _DB.ExecuteDataSetStr("SELECT a.COLUMNID, a.DEFLAST FROM SYSDEFLAST a, SYSCOLUMN b WHERE a.USERID=" + _UI.UserId + " AND a.TABLEID=" + T.ID + " and a.COLUMNID=b.ID and BITAND(b.PERMISTYPE,65536)>0");
                foreach (Object obj in ds.Tables[0].Rows)
                {
                    DataRow dr = (DataRow)obj;
                    int cid = Func.ConvertInt(dr[0]);
                    String deflast = Func.ConvertStr(dr[1]);
                    if (_ItemDef.ContainsKey(cid))
                        _ItemDef[cid] = deflast;
                    else
                        _ItemDef.Add(cid, deflast);
                }

                //取父表信息
                if (_PB != null && _PB._SubTable != null)
                {
                    SubTable st = _PB._SubTable;
                    int cid = st.ColumnId;
                    String deflast = _PB.GetDispKeyVal();
                    if (_ItemDef.ContainsKey(cid))
                        _ItemDef[cid] = deflast;
                    else
                        _ItemDef.Add(cid, deflast);
                }
            }
        }

        /// <summary>
        /// Re-reads the current record with EditSql and pushes each value into its panel. Every
        /// panel's column must be a key in _sqlls. Nothing happens for id 0.
        /// </summary>
        private void DoRefreshData()
        {
            if (_ItemId == 0)
                return;

            _ItemData = _DB.ExecuteDataRowStr(EditSql, _ItemId);
            if (_ItemData == null)
                Func.ThrowExp("数据不存在或无权限！");

            foreach (PanelEx pEx in _editPanels)
            {
                Column c = pEx.C;
                String txt = _sqlls[c];
                String tag = "";
                if (!String.IsNullOrEmpty(txt))
                {
                    // With no row, the prepared default is used. A stored default can be
                    // "value<TAB>tag", the form DoSave writes for IsFKMulti columns, and the tab
                    // split below separates it.
                    if(_ItemData != null)
                        tag = Func.ConvertStr(_ItemData[txt]);
                    else if (_ItemDef.ContainsKey(c.ID))
                        tag = _ItemDef[c.ID];
                }

                // A NOPATH list view has no companion alias (GetEditSql selects no _PATH for it).
                if (c.IsFKMulti || c.IsListView && c.Memo != "NOPATH")
                {
                    // The companion alias is the column's alias plus one. For example, "F2" gives
                    // "F3", which matches the order that GetEditSql used.
                    txt = "F" + (1 + Func.ConvertInt(txt.TrimStart('F')));
                    if (_ItemData != null)
                        pEx.SetEditTag(_ItemData[txt]);
                    else if (!String.IsNullOrEmpty(tag))
                    {
                        String[] ss = tag.Split('\t');
                        if (ss.Length == 2)
                        {
                            tag = ss[0];
                            pEx.SetEditTag(ss[1]);
                        }
                    }
                }

                pEx.SetEdit(tag);
            }
        }

        /// <summary>
        /// Runs the table's Loading statement before the record is read. A trailing ":2" marks a
        /// two-parameter call. Replace removes every ":2" in the text and then binds _ItemId and
        /// _UserId; otherwise only _ItemId is bound.
        /// </summary>
        private void DoLoad(String loading)
        {
            if (!String.IsNullOrEmpty(loading))
            {
                if (loading.EndsWith(":2"))
                    _DB.ExecuteNonQuery(loading.Replace(":2", ""), _ItemId, _UserId);
                else
                    _DB.ExecuteNonQuery(loading, _ItemId);
            }
        }

        private void ToolEdit_DropClicked(object sender, EventArgs e)
        {
            // Clicks on a drop-down item are wrapped in ItemClicked arguments, so both routes
            // share one dispatcher.
            ToolEdit_ItemClicked(sender, new ToolStripItemClickedEventArgs((ToolStripItem)sender));
        }

        private void ToolEdit_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                ToolStripItem item = e.ClickedItem;
                if (item is ToolStripSeparator)
                    return;

                String text = item.Text;
                // Items are matched on their Name after its first two characters. A name that
                // matches no case does nothing. Any exception, including one from a name shorter
                // than two characters, ends as a warning.
                switch (item.Name.Substring(2))
                {
                    case "Continue":
                        // Toggles continuous entry, which DoSaved later reads to decide whether a
                        // blank form follows the save.
                        _IsContinue = !((ToolStripButton)item).Checked;
                        ((ToolStripButton)item).Checked = _IsContinue;
                        item.Image = Func.CheckImage(_IsContinue);
                        break;
                    case "Save":
                        DoSave();
                        break;
                    case "Recycle":
                    case "Delete":
                        DoDelete(text);
                        break;
                    case "Revert":
                        DoRevert();
                        break;
                    case "Submit":
                        if (_UI.ShowQuestion("确定要{0}吗？", text))
                        {
                            // When the form can be saved, the submit runs in the save callback.
                            // DoSave runs synchronously in that mode, so the record is stored, and
                            // a new id is known, before submitting.
                            if (canSave)
                            {
                                DoSave(delegate()
                                {
                                    DoSubmit(text);
                                });
                            }
                            else
                                DoSubmit(text);
                        }
                        break;
                    case "SubmitPrint":
                        if (_UI.ShowQuestion("确定要{0}吗？", text))
                        {
                            // The print runs on the parent list's builder only when that list
                            // shows the same table. Otherwise this builder prints.
                            Builder b1 = this;
                            if (_UI.ParentForm is DataList)
                                b1 = ((DataList)_UI.ParentForm).B;
                            if (b1.T.ID != T.ID)
                                b1 = this;

                            if (canSave)
                                DoSave(delegate()
                                {
                                    b1.DoSubmit(text, delegate()
                                    {
                                        b1.DoPrint(ActiveId);
                                    });
                                });
                            else
                                DoSubmit(text, delegate()
                                {
                                    b1.DoPrint(ActiveId);
                                });
                        }
                        break;
                    case "Unsubmit":
                        DoUnsubmit(text);
                        break;
                    case "Flow":
                        DoFlow();
                        break;
                    case "CopyTo":
                        ((DataEdit)_UI).IsAdd = true;
                        DoRefresh();
                        break;
                    case "Refresh":
                        DoRefresh();
                        break;
                    case "Prev":
                        DoNext(false);
                        break;
                    case "Next":
                        DoNext(true);
                        break;
                    case "Print":
                        DoPrint(_ItemId);
                        break;
                    case "PrintSet":
                        DoPrintSet();
                        break;
                    case "PrintView":
                        DoPrintView(_ItemId);
                        break;
                    case "BusPrint":
                        DoBusPrint(_ItemId);
                        break;
                    case "RdlcGrid":
                        DoRdlcGrid(_ItemId);
                        break;
                    case "ImpAnti":
                        DoImpAnti();
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        /// <summary>
        /// Moves the parent list's focus one row and reloads this form for that row's id. The
        /// form's ParentForm must be a DataList. Rows 1 to Rows-2 are the range of movement: with
        /// Rows = 10, "next" from row 8 and "prev" from row 1 are refused with a warning.
        /// </summary>
        public bool DoNext(bool next)
        {
            if (_UI is DataEdit)
            {
                DataEdit de = (DataEdit)_UI;
                Builder b = ((DataList)de.ParentForm).B;
                int r = b.Grid.ActiveCell.Row;
                int itemId;
                if (next)
                {
                    if (r >= b.Grid.Rows - 2)
                        return ShowWarning("已经是本页最后一行");
                    b.FocusRow(r + 1);
                    _ItemId = itemId = b.ActiveId;
                    de.ItemId = itemId;
                    b.SelId = _ItemId.ToString();
                    DoRefresh();
                }
                else
                {
                    if (r <= 1)
                        return ShowWarning("已经是本页第一行");
                    b.FocusRow(r - 1);
                    _ItemId = itemId = b.ActiveId;
                    de.ItemId = itemId;
                    b.SelId = _ItemId.ToString(); 
                   DoRefresh();
                }
            }
            // A successful move also returns false.
            return false;
        }

        public void DoImpAnti()
        {
            if (_UI.ShowQuestion("确定要冲账吗？"))
            {
                _Wait.RunAync(delegate()
                {
                    // The import procedure is called inside DoWhile's savepoint block with v_id,
                    // the user id and v_emit, and the form closes once it finishes.
                    DoWhile(T.Import + "(v_id, " + _UserId + ",v_emit);");
                }, delegate()
                {
                    _UI.Close();
                });
            }
        }

        public void DoRdlcGrid(int id)
        {
            RdlcGrid rg = new RdlcGrid();
            rg.B = this;
            // The grid report is filtered by "=" followed by this record id.
            rg.IDS = "=" + id;
            OpenChild(rg);
        }

        private void DoRevert()
        {
            if (_UI.ShowQuestion("确定要{0}吗？", "还原"))
            {
                _Wait.RunAync(delegate()
                {
                    // Statements are joined and the table's {0} is filled only at the end. The
                    // T.ID-specific parts (flow recycle and AddLog) are formatted before they are
                    // appended. Any brace in UpdateSQL or the log text is then read by the final
                    // Format.
                    String p = "v_id := :p1;\r\n" + T.UpdateSQL;
                    p += "update {0} set isdel=0 where id=v_id;";
                    if (T.HasFlow)
                        p += string.Format("flowrun_recycle({0},v_id,0);", T.ID);
                    p += string.Format(AddLog, T.ID, "还原");
                    p = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", "v_id number(10);", string.Format(p, T.RealTable));
                    _DB.ExecuteNonQueryStr(p, _ItemId);
                }, delegate()
                {
                    DoRefresh();
                });

            }
        }

        public void DoSave()
        {
            DoSave(null);
        }

        /// <summary>
        /// Returns the display-key panel's value, or "" when no panel has that column. With no
        /// panels built, it returns the record id.
        /// </summary>
        public String GetDispKeyVal()
        {
            if (_editPanels != null)
            {
                foreach (PanelEx p in _editPanels)
                    if (p.C.ID == T.DispKey)
                        return p.GetEditVal();
            }
            else
                return _ItemId.ToString();
            return "";
        }

        /// <summary>
        /// Saves the panels as one PL/SQL block. ls holds declarations, ls1 the body, ls2 the
        /// last-value inserts, ls3 and ls4 the insert columns and variables, ls5 the update
        /// assignments, and val the bind values in :pN order. The optional callback makes the save
        /// run synchronously.
        /// </summary>
        public void DoSave(EditedHandler SavedEvent)
        {
            try
            {
                // If DoSave_Check fails, the save is abandoned: DoSave_Deal runs and the sub-items
                // are refreshed through ButtonClicked.
                if (Func.HasProc("DOSAVE_CHECK"))
                    _DB.ExecuteNonQuery("DoSave_Check", T.ID, _ItemId, _UserId);
            }
            catch (Exception err)
            {
                ShowWarning(err);
                _DB.ExecuteNonQuery("DoSave_Deal", T.ID, _ItemId, _UserId);
                ButtonClicked("", false, SelectType.SubItem, 0);
                return;
            }

            List<String> ls = new List<string>(), ls1 = new List<string>(), ls2 = new List<string>(),
                ls3 = new List<string>(), ls4 = new List<string>(), ls5 = new List<string>();

            List<String> val = new List<string>();

            ls.Add("v_cnt number(10);");
            ls.Add("v_id number(10);");
            // n is the next bind number. Each bind added must be matched by exactly one entry in
            // val at the same position.
            int n = 1;
            foreach (PanelEx p in _editPanels)
            {
                try
                {
                    Column c = p.C;
                    // In add mode, doc-number and DateTime columns bypass this skip test.
                    // Otherwise, non-real, mapped, default and non-savable panels are skipped.
                    if ((!c.IsDocNo && c.DataType != DataType.DateTime) || !_IsAdd)
                        if (!c.IsReal || c.IsMapping || c.IsDefault || !p.CanSave)
                            continue;

                    // The parent link column is left out because the insert below writes the
                    // parent id into it directly.
                    if (c.IsForeign && _PB != null && c.ID == _PB._SubTable.ColumnId)
                        continue;

                    if (!c.TmpSql)
                    {
                        ls.Add(string.Format("v_{0} {1}.{0}%TYPE;", c.ColumnName, T.RealTable));
                        ls1.Add(p.GetEditReplace(n++));
                        ls3.Add(c.ColumnName);
                        ls4.Add("v_" + c.ColumnName);
                        ls5.Add(string.Format("{0}=v_{0}", c.ColumnName));

                        val.Add(p.GetEditVal());
                        // A companion value follows its column. For example, with n = 3 an
                        // IsFKMulti column binds its value as :p3 and its _SQL tag as :p4, in the
                        // same order as GetEditSql's aliases.
                        if (c.IsFKMulti || c.IsListView && c.Memo != "NOPATH")
                        {
                            String name = c.ColumnName + (c.IsFKMulti ? "_SQL" : "_PATH");
                            ls.Add(string.Format("v_{0} {1}.{2}%TYPE;", name, T.RealTable, c.ColumnName));
                            ls1.Add(string.Format("v_{0} := :p{1};", name, n++));
                            ls3.Add(name);
                            ls4.Add("v_" + name);
                            ls5.Add(string.Format("{0}=v_{0}", name));
                            val.Add(p.GetEditTag());
                        }
                    }
                    else
                    {
                        // A TmpSql column is written to tmpsql as three binds (column name, value,
                        // tag), not to the table. Arguments are evaluated left to right, so n = 5
                        // gives :p5, :p6 and :p7.
                        ls1.Add(string.Format("insert into tmpsql(id,tmp_txt,tmp_Sql) values(:p{0},:p{1},:p{2});", n++, n++, n++));
                        val.Add(c.ColumnName);
                        val.Add(p.GetEditVal());
                        val.Add(p.GetEditTag());
                    }

                    //默认值存储
                    if (c.HasPermis(PermisType.DefLast))
                    {
                        // The stored last value refers to the column's last bind. For IsFKMulti it
                        // joins value and tag with a tab, for example ":p3||'\t'||:p4", which
                        // DoRefreshData splits back apart.
                        String tag = "p" + (n - 1);
                        if (c.IsFKMulti)
                            tag = "p" + (n - 2) + "||'\t'||:p" + (n - 1);
                        ls2.Add(string.Format("DELETE SYSDEFLAST WHERE USERID={0} AND COLUMNID={1};", _UI.UserId, c.ID));
                        ls2.Add(string.Format("INSERT INTO SYSDEFLAST(ID,CID,USERID,TABLEID,COLUMNID,DEFLAST) VALUES(GET_SEQ('SYSDEFLAST'),{0},{1},{2},{3},:{4});",
                            _UI.CID, _UI.UserId, T.ID, c.ID, tag));
                    }
                }
                catch (Exception ex)
                {
                    Func.ThrowExp(ex);
                }
            }

            if (_IsAdd)
            {
                // CreateSQL[0] and [1] are the fixed column and value prefixes. st adds the comma
                // that separates them from the panel columns.
                String sql = T.CreateSQL[0];
                String tmp = T.CreateSQL[1];
                String st = ls3.Count > 0 ? "," : "";
                if (_PB != null)
                {
                    if (T[_PB._SubTable.ColumnId] != null)
                    {
                        sql += T[_PB._SubTable.ColumnId].ColumnName + st;
                        tmp += _PB._ItemId + st;
                    }
                    else if (T.ID == 892)
                    {
                        sql += "MASTERID" + st;
                        tmp += _PB._ItemId + st;
                    }
                }

                // A new record made from an existing id records that id in COPYID when the table
                // has that column.
                if (_ItemId > 0 && T.ContainsName("COPYID"))
                {
                    sql += "COPYID" + st;
                    tmp += _ItemId + st;
                }

                // The new id comes from the v_ variable of T.ColID when one is set. Otherwise it
                // comes from GET_SEQ on the table.
                ls1.Add(String.IsNullOrEmpty(T.ColID) ? "v_id := GET_SEQ('" + T.RealTable + "');" : "v_id := v_" + T.ColID + ";");
                // With no panel columns, no comma follows the prefixes, so their trailing commas
                // are removed.
                if (ls3.Count == 0)
                {
                    sql = sql.TrimEnd(',');
                    tmp = tmp.TrimEnd(',');
                }
                ls1.Add(String.Format("\r\nINSERT INTO {0}(ID,{1}) VALUES(v_id,{2});", T.RealTable, sql + Func.Join(ls3), tmp + Func.Join(ls4)));
            }
            else
            {
                // An update is written only when there is something to set. ViewFilter is appended
                // after "WHERE ID=v_id".
                ls1.Add(string.Format("v_id :={0};", _ItemId));
                if (ls5.Count > 0)
                {
                    ls1.Add(String.Format("UPDATE {0} SET {1} WHERE ID=v_id {2};", T.RealTable, T.ModifySQL + Func.Join(ls5), T.ViewFilter));
                }
            }

            //保存后续操作
            ls1.Add(T.ExecSaved(_IsAdd));

            ls1.Add(_PB != null ? _PB.ExecSaved(0) : "");

            if (ls2.Count > 0)
            {
                ls1.AddRange(ls2.ToArray());
            }

            // The block returns v_id, so after an insert _ItemId becomes the new record's id.
            ls1.Add(":r_out := v_id;");
            String ss = string.Format("DECLARE\r\n{0}\r\nBEGIN\r\n{1}\r\nEND;", Func.JoinX(ls), Func.JoinX(ls1));

                // With a callback, the work runs on the calling thread. In add mode the callback
                // runs before DoSaved resets or reloads the form. In edit mode it runs after the
                // sub-tables have been saved.
                if (SavedEvent != null)
                {
                    _ItemId = Func.ConvertInt(_DB.ExecuteScalarSql(ss, val.ToArray()));
                    if (_IsAdd)
                        SavedEvent.Invoke();
                    DoSaved();
                    if (!_IsAdd)
                        SavedEvent.Invoke();
                    if (gx != null)
                        gx(_editPanels, null);
                }
                else
                {
                    _Wait.RunAync(delegate()
                    {
                        _ItemId = Func.ConvertInt(_DB.ExecuteScalarSql(ss, val.ToArray()));
                    }, delegate()
                    {
                        // As above: continuous entry or the saved record, and the sub-tables.
                        DoSaved();
                        if (gx != null)
                        {
                            gx(_editPanels, null);
                        }
                    });
                }
        }

        /// <summary>
        /// Follows up a save. In add mode it reopens the form, either blank for continuous entry or
        /// on the saved id. In edit mode it saves the single sub-item, or each sub-table tab whose
        /// controls exist: single-record tables through DoSave and lists through DoSaveAll.
        /// </summary>
        private void DoSaved()
        {
            if(_IsAdd)
            {
                // Nothing is reloaded while the main group box is disabled.
                if (_gbMain != null && !_gbMain.Enabled)
                    return;

                    DataEdit de = (DataEdit)_UI;
                    de.IsContinue = _IsContinue;

                    de.PB = _PB; //datalist可能会改变
                    if (_IsContinue)
                    {
                        de.ItemId = 0;
                        de.IsAdd = true;
                    }
                    else
                    {
                        de.ItemId = _ItemId;
                        de.IsAdd = false;
                    }
                    de.DoRefresh();
            }
            else if (_SubItem != null)
            {
                _SubItem.OnSave();
            }
            else if (_tabSubItem != null)
            {
                foreach (TabPage tp in _tabSubItem.TabPages)
                    if (tp.Controls.Count > 0)
                    {
                        SubTable st = (SubTable)tp.Tag;
                        if (st.Ones)
                            st.B.DoSave();
                        else
                            st.B.DoSaveAll();
                    }
            }
        }

        public void DoSaveAll()
        {
            DoSaveAll(true);
        }

        public void DoWhile(String proc)
        {
            DoWhile(proc, _ItemId);
        }

        /// <summary>DoWhile(proc) of record id: an async run takes its own, as _ItemId moves on to the next ticked row.</summary>
        public void DoWhile(String proc, int id)
        {
            // Wraps proc in a block that binds the id as :p1 and the emit list as :p2 and runs
            // proc after a savepoint. An error rolls back to the savepoint unless its SQLCODE ends
            // in 999. The message is returned with the last three digits of SQLCODE, for example
            // -20123 adds "123", in the form the loop below parses.
            DoWhile(String.Format("declare\r\nv_emit  nvarchar2(255);\r\nv_err   nvarchar2(2000);\r\nv_id    number(10);\r\nbegin\r\n    v_id := :p1;\r\n    v_emit := :p2;\r\n    begin\r\n        savepoint a;\r\n        {0}      \r\n    EXCEPTION\r\n        WHEN OTHERS THEN\r\n        if substr(SQLCODE,-3) != '999' then\r\n            rollback to a;\r\n        end if;\r\n        v_err := SQLERRM || substr(SQLCODE,-3);\r\n    end;\r\n    :r_out := v_err;\r\nend;", proc), "", null, id);
        }

        public void DoWhile(String sql, String text)
        {
            DoWhile(sql, text, null);
        }

        public void DoWhile(String sql, String text, String p3)
        {
            DoWhile(sql, text, p3, _ItemId);
        }

        /// <summary>
        /// Runs a submit-style PL/SQL block and replays it until it settles. The block returns an
        /// empty string on success, or a message whose last three characters are a code. "999"
        /// stores the text in SubmitEmit and returns without error. "000" throws the text. Any
        /// other code is asked as a yes/no question. On yes, the code is appended to emit and the
        /// block runs again, so a confirmed code is passed back in :p2. For example, "...need
        /// confirm123" followed by yes re-runs with emit "123,". The record id goes in :p1.
        /// </summary>
        public void DoWhile(String sql, String text, String p3, int id)
        {
            String emit = "";
            while (true)
            {
                // SubmitEmit is cleared on every pass, so it only holds a 999 message from the
                // final run.
                String err = "";

                SubmitEmit = "";
                int i = 0;
                // A numeric Memo on the status column gives a longer timeout. It is applied only
                // above 20, and the timeout is reset to 20 after the call.
                if (T.StatusColumn != null && Func.IsDigital(T.StatusColumn.Memo))
                    i = Func.ConvertInt(T.StatusColumn.Memo, 20);

                if (i > 20)
                    _DB.TimeOut = i;
                if (String.IsNullOrEmpty(p3))
                    err = _DB.ExecuteScalarSql(sql, id, emit);
                else
                    err = _DB.ExecuteScalarSql(sql, id, emit, p3);
                if (i > 20)
                    _DB.TimeOut = 20;

                if (err == "")
                {
                    return;
                }
                if (err.Length < 3)
                {
                    Func.ThrowExp(err);
                    return;
                }

                String val = err.Substring(err.Length - 3);
                String txt = err.Substring(0, err.Length - 3);
                // An application-error prefix is removed. "ORA-20123: text" loses its first ten
                // characters, "ORA-20123:", and is trimmed to "text".
                if (txt.StartsWith("ORA-20"))
                    txt = txt.Substring(10).Trim();
                if (val == "999")
                {
                    SubmitEmit = txt;
                    return;
                }
                if (val != "000")
                {
                    if (Func.UI.ShowQuestion(txt))
                        emit = emit + val + ",";
                    else
                    {
                        Func.ThrowExp("用户取消" + text);
                        return;
                    }
                }
                else
                    Func.ThrowExp(txt);
            }
        }

        /// <summary>
        /// After confirmation, runs the table's UnSubmit block through DoWhile in the background,
        /// then refreshes the form.
        /// </summary>
        private void DoUnsubmit(String text)
        {
            if (_UI.ShowQuestion("确定要{0}吗？", text))
            {
                _Wait.RunAync(delegate()
                {
                    DoWhile(T.UnSubmit, text);
                }, delegate()
                {
                    DoRefresh();
                });
            }
        }

        public void DoSubmit(String text)
        {
            DoSubmit(text, null);
        }

        public void DoSubmit(String text, EditedHandler Submited)
        {
            DoSubmit(T.Submit, text, Submited);
        }

        /// <summary>
        /// Runs a submit action. A name ending in "()" is invoked as a method on this builder
        /// through Func.InvokeEx, with text and the callback. Any other text runs through DoWhile
        /// in the background, and Submited is called before the refresh.
        /// </summary>
        public void DoSubmit(String submit, String text, EditedHandler Submited)
        {
            if (String.IsNullOrEmpty(submit))
                Func.ThrowExp("请先设置【" + text + "】存储过程！");

            if (submit.EndsWith("()"))
            {
                Func.InvokeEx(this, submit, text, Submited);
            }
            else
            {
                _Wait.RunAync(delegate()
                {
                    // A bare procedure name runs as name(v_id, v_emit) in the savepoint block.
                    if (System.Text.RegularExpressions.Regex.IsMatch(submit, @"^\w+$")) DoWhile(submit + "(v_id, v_emit);\r\n");
                    else DoWhile(submit, text);
                }, delegate()
                {
                    if (Submited != null)
                        Submited();
                    DoRefresh();
                });
            }
        }

        /// <summary>
        /// Handles both Recycle and Delete. After confirmation, DoRemove runs in the background and
        /// the form closes once it finishes.
        /// </summary>
        private void DoDelete(String text)
        {
            if (_UI.ShowQuestion("确定要{0}吗？", text))
            {
                _Wait.RunAync(delegate()
                {
                    DoRemove(text);
                }, delegate()
                {
                    _UI.Close();
                });

            }
        }

        #endregion
    }
}
