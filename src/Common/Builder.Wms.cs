/*
 * Builds SQL filter text and matching display titles from the search panels, or from the
 * navigator's key/value boxes when there are no panels. It also hosts child forms inside _plChild
 * while _gbMain is disabled; the close handlers restore focus and reload the list or sub-table.
 * The toolbar actions each take a jin string and return a JsonOut, prompt where needed, and run
 * database procedures and HttpProvider calls inside a _Wait.RunAync work delegate. Most of them
 * then refresh through a second delegate. GetListInit looks up the list controls by name and wires
 * toolbar, navigator and grid for the kind of UI being built.
 */
using System;
using System.Data;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using LitJson;
using Normetro.Frame.WinUI;
using FlexCell;

namespace Normetro.Frame.Common
{
    // UI模块生成器
    public partial class Builder
    {
        /// <summary>
        /// 获取搜索条件
        /// </summary>
        /// <returns>条件集合，用;分割</returns>
        public List<string> GetSearchCube()
        {
            // Gets one entry per search panel, in panel order, including panels that return
            // nothing; the list is empty when _SearchPanels is null.
            List<string> Cubes = new List<string>();
            if (_SearchPanels != null)
            {
                foreach (PanelEx sp in _SearchPanels)
                    Cubes.Add(sp.GetSearchCube(_sqlfk));
            }
            return Cubes;
        }
        /// <summary>
        /// 获取搜索条件
        /// </summary>
        /// <returns>条件集合，条件和标题</returns>
        public List<string> GetSearchSql()
        {
            // conds and condsts stay parallel: every panel that yields a condition adds its SQL
            // and its title, each ending in CRLF.
            List<string> conds = new List<string>();
            List<string> condsts = new List<string>();
            if (_SearchPanels != null)
            {
                foreach (PanelEx sp in _SearchPanels)
                {
                    List<string> cond = sp.GetSearchSql(_sqlfk);
                    // cond[0] and cond[1] are read without a count check, so each panel's
                    // GetSearchSql must return at least two items; an empty cond[0] means the
                    // panel is skipped.
                    if(cond[0] != "")
                    {
                        conds.Add(cond[0] + "\r\n");
                        condsts.Add(cond[1] + "\r\n");
                    }
                }
            }
            else if (_Navi != null)
            {
                // Used only when there are no search panels: the selected index of the key combo
                // is matched to a position in the enumeration order of _sqlls.Keys.
                int sel = ((ToolStripComboBox)_Navi.Items["toolCondKey"]).SelectedIndex;
                int i = 0;
                string val = ((ToolStripTextBox)_Navi.Items["toolCondVal"]).Text.Trim();
                if (!string.IsNullOrEmpty(val))
                {
                    foreach (Column cs in _sqlls.Keys)
                    {
                        // i++ compares before incrementing, so sel 0 matches the first key; for
                        // example sel 2 stops on the third column and the loop breaks there.
                        if (sel == i++)
                        {
                            List<string> cond = new PanelEx().GetCodeSql(cs.GetFullName(_sqlfk), cs.DispName, val);
                            // The counts are checked because GetCodeSql may return fewer than two
                            // items, in which case nothing or only the SQL is added.
                            if (cond.Count > 0) conds.Add(cond[0]);
                            if (cond.Count > 1) condsts.Add(cond[1]);
                            break;
                        }
                    }
                }
            }
            // Always returns two strings: the conditions combined by Func.JoinCond and the titles
            // joined with " 并且 "; with no input both are built from empty arrays.
            return new List<string>() { Func.JoinCond(conds.ToArray()), string.Join(" 并且 ", condsts.ToArray()) };
        }
        /// <summary>
        /// 获取搜索条件
        /// </summary>
        /// <returns>条件集合，条件和标题</returns>
        public List<string> GetSearchAdd()
        {
            // Returns three strings: all panel conditions joined with AND, their titles joined
            // with " 并且 ", and the tables other than T.TableName joined by commas.
            List<string> sqls = new List<string>();
            List<string> titles = new List<string>();
            List<string> tables = new List<string>();
            // Unlike GetSearchSql, this requires _SearchPanels to be set and has no navigator
            // fallback.
            foreach (PanelEx sp in _SearchPanels)
            {
                List<string> cond = sp.GetSearchSql(_sqlfk);
                if (cond[0] != "")
                {
                    sqls.Add(cond[0]);
                    titles.Add(cond[1]);

                    // The table is the text before the first '.', with leading '(' and CRLF
                    // removed; for example "(B.QTY>0" gives "B". Duplicates are kept, so two
                    // panels on the same table add it twice.
                    string tb = cond[0].Split('.')[0].TrimStart('(').Replace("\r\n", "");
                    if (tb != T.TableName) tables.Add(tb);
                }
            }
            // When no panel yields a condition, "1=1" keeps a WHERE clause valid and the title
            // becomes "全部".
            if (sqls.Count == 0)
            {
                sqls.Add("1=1");
                titles.Add("全部");
            }
            return new List<string>() { string.Join(" AND ", sqls.ToArray()), string.Join(" 并且 ", titles.ToArray()), string.Join(",", tables.ToArray()) };
        }
        #region ***打开子页面***
        /// <summary>
        /// Opens the form with no caller close callback.
        /// </summary>
        public void OpenChild(FormBase frm) { OpenChild(frm, null); }
        public void OpenChild(FormBase frm, FormClosedEventHandler closed)
        {
            // The control that had focus is remembered before the child takes over, so
            // frm_FormClosing can return focus to it; this runs even when there is no _plChild.
            _active = _UI.ActiveControl;
            if (_plChild == null) return;
            // Disabling _gbMain while the panel is shown leaves only the hosted form usable until
            // it closes.
            _gbMain.Enabled = false;
            _plChild.Visible = true;
            _plChild.BringToFront();
            frm.ClientSize = _plChild.ClientSize;
            frm.Dock = DockStyle.Fill;
            frm.FormBorderStyle = FormBorderStyle.None;
            // HasCloseEvent stops handlers being attached twice when the same form instance is
            // reopened; a closed callback passed on a later open is therefore not added.
            if (!frm.HasCloseEvent)
            {
                frm.HasCloseEvent = true;
                if (closed != null)
                {
                    // HasCloseEventCustom tells frm_FormClosing that a caller callback exists,
                    // which decides whether a Selector or SysExport really closes.
                    frm.HasCloseEventCustom = true;
                    frm.FormClosed += closed;
                }
                // The caller's FormClosed handler was added first, so it runs before
                // frm_FormClosed triggers the reload.
                frm.FormClosing += new FormClosingEventHandler(frm_FormClosing);
                frm.FormClosed += new FormClosedEventHandler(frm_FormClosed);
            }
            // A Form must have TopLevel false before it can be added to another control's Controls
            // collection.
            frm.TopLevel = false;
            // Any previous child is removed, so the panel holds one form at a time.
            _plChild.Controls.Clear();
            _plChild.Controls.Add(frm);
            ActiveForm = frm;
            frm.Show();
        }
        private void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Does nothing if an earlier FormClosing handler already cancelled the close.
            if(!e.Cancel)
            {
                _plChild.Controls.Clear();
                ActiveForm = null;
                _plChild.Visible = false;
                _gbMain.Enabled = true;
                // For a Selector or SysExport without a caller callback, the close is cancelled
                // after the panel has been cleared. The form is detached and hidden but not
                // closed, so FormClosed and its reload do not fire.
                if (sender is Selector || sender is SysExport)
                {
                    if(!((FormBase)sender).HasCloseEventCustom) e.Cancel = true;
                }
                // CanFocus is checked because the remembered control may have been hidden or
                // disabled in the meantime.
                if(_active != null && _active.CanFocus)
                    _active.Focus();
            }
        }
        void frm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A list with a refresh button reruns its own search. Otherwise, for an edit or POS
            // main form invoked from a sub-item selection, only the selected sub-table is
            // reloaded.
            if (_Navi != null && _Navi.Items.ContainsKey("toolRefresh"))
                DoSearch();
            else if (IsDataEditOrPosMain && InvokeC != null && InvokeC.SelectType == SelectType.SubItem && _tabSubItem != null)
            {
                if (_tabSubItem != null && _tabSubItem.SelectedTab != null && _tabSubItem.SelectedTab.Tag != null)
                {
                    SubTable sub = (SubTable)_tabSubItem.SelectedTab.Tag;
                    // Sub-tables marked Ones are not reloaded; the others restart from page 0 so
                    // the search does not land on a page past the new end.
                    if (!sub.Ones)
                    {
                        sub.B.PageIndex = 0;
                        sub.B.DoSearch();
                    }
                }
            }
        }
        #endregion
        #region ***自定义function***
        /// <summary>
        /// These five message methods forward to _UI unchanged and return its result.
        /// </summary>
        public bool ShowQuestion(string message, params object[] args)
        {
            return _UI.ShowQuestion(message, args);
        }
        public bool ShowMsgBox(Exception ex)
        {
            return _UI.ShowMsgBox(ex);
        }
        public bool ShowWarning(Exception ex)
        {
            return _UI.ShowWarning(ex);
        }
        public bool ShowWarning(string message, params object[] args)
        {
            return _UI.ShowWarning(message, args);
        }
        public bool ShowMessage(string message, params object[] args)
        {
            return _UI.ShowMessage(message, args);
        }
        /// <summary>
        /// Maps true to 1 and false to 0 for the int overload.
        /// </summary>
        public string ExecSaved(bool isadd) { return ExecSaved(isadd ? 1 : 0); }
        public string ExecSaved(int isadd)
        {
            // Builds a call like "P_SAVED(12, 1);" when T.Saved is "P_SAVED", _ItemId is 12 and
            // isadd is 1; returns an empty string when T is null or has no Saved name.
            if (T != null && !string.IsNullOrEmpty(T.Saved)) return string.Format("{0}({1}, {2});", T.Saved, _ItemId, isadd); else return "";
        }
        public string ExecSaved()
        {
            // Requires T to be set. When the table has a MODIFYID column, an update stamping
            // modifyid and modifytime on the current row is prepended, with the values formatted
            // into the text, followed by the edit-mode Saved call.
            if (T.ContainsName("MODIFYID")) return string.Format("update {0} set modifyid={1}, modifytime=sysdate where id={2};\r\n{3}", T.RealTable, _UserId, _ItemId, ExecSaved(false)); else return ExecSaved(false);
        }
        public string GetFx(string name)
        {
            // The name is upper-cased before both lookups. An empty string is returned when T has
            // no such column or _sqlMp has no entry for it.
            name = name.ToUpper();
            if (!T.ContainsName(name)) return "";
            if (!_sqlMp.ContainsKey(name)) return "";
            return _sqlMp[name];
        }
        public string GetFxByDisp(string disp)
        {
            // Takes the first column whose DispName matches exactly, then resolves it through
            // GetFx; no match gives an empty string.
            string c = "";
            foreach (Column cs in T.Columns)
            {
                if (cs.DispName == disp)
                {
                    c = cs.ColumnName; break;
                }
            }
            if (c == "") return "";
            return GetFx(c);
        }
        /// <summary>
        /// Same first-match rule as GetFxByDisp, but returns the Column itself or null.
        /// </summary>
        public Column GetColByDisp(string disp)
        {
            foreach (Column cs in T.Columns)
            {
                if (cs.DispName == disp)
                {
                    return cs;
                }
            }
            return null;
        }
        #endregion

        #region ***进销存功能专用function***
        /// <summary>
        /// The procedure name comes from InvokeC.ColumnName, and DoWhile is given the call text
        /// with the literal arguments v_id and v_emit plus the id.
        /// </summary>
        public JsonOut DOWHILE(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                // _ItemId is copied before the run starts, so the work delegate uses the id
                // current at the time of the click.
                int id = _ItemId;
                _Wait.RunAync(
                    delegate { DoWhile(InvokeC.ColumnName + "(v_id, v_emit);", id); },
                    delegate { InvokeRefresh(); }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSIN_DO2(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                int id = _ItemId;
                _Wait.RunAync(
                    delegate { DoWhile("WMSIN_DO2(v_id, v_emit);", id); },
                    delegate { InvokeRefresh(); }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSIN_DO4(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                int id = _ItemId;
                _Wait.RunAync(
                    delegate
                    {
                        // The upload starts only after DoWhile returns; if DoWhile throws,
                        // WMSAPI_SET is not reached.
                        DoWhile("WMSIN_DO4(v_id, v_emit);", id);
                        WMSAPI_SET(true, id);
                    },
                    delegate { InvokeRefresh(); }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSOUT_DO4(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                int id = _ItemId;
                _Wait.RunAync(
                    delegate
                    {
                        // Same order as WMSIN_DO4, but for outbound documents, so wback2 is the
                        // column updated.
                        DoWhile("WMSOUT_DO4(v_id, v_emit);", id);
                        WMSAPI_SET(false, id);
                    },
                    delegate { InvokeRefresh(); }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        private void InvokeRefresh()
        {
            // A DataEdit reloads its record and a DataList reruns its search; any other UI type is
            // not refreshed.
            if (_UI is DataEdit) DoRefresh();
            else if (_UI is DataList) DoSearch();
        }

        public JsonOut WMSIN_BACK(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                // Runs only the upload, without DoWhile, for a document whose processing has
                // already been done.
                int id = _ItemId;
                _Wait.RunAync(
                    delegate
                    {
                        WMSAPI_SET(true, id);
                    },
                    delegate { InvokeRefresh(); }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSOUT_BACK(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                int id = _ItemId;
                _Wait.RunAync(
                    delegate
                    {
                        WMSAPI_SET(false, id);
                    },
                    delegate { InvokeRefresh(); }
                );
                // Among these actions only WMSOUT_BACK sets success, and it does so right after
                // the run is handed to _Wait.
                proOut.success = true;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        /// <summary>
        /// Only runs when system flag 3525 is set. The HTTP client is built once per Builder, so
        /// the endpoint and token read the first time are reused. On success the document's wback
        /// (in) or wback2 (out) is set to 4; on failure it is set to 8, the error is logged and
        /// then thrown again. id is the document's own (a ticked list row's; _ItemId moves on to the next).
        /// </summary>
        public void WMSAPI_SET(bool isIn, int id)
        {
            if (_UI.FM.GetSysFlg(3525))
            {
                if (wmsapi == null)
                {
                    // Set up in full before it is shared: another ticked row's run may be here at once.
                    HttpProvider api = new HttpProvider();
                    DataRow dr = _DB.ExecuteDataRow("SysParm_GetWMS", _UI.CID, 0);
                    api.POSTURL = dr[0].ToString();
                    api.TOKEN = dr[1].ToString();
                    wmsapi = api;
                }
                // code is declared outside the try so that the catch can put the document's
                // MASTERID in the log and the message; it stays empty if the failure comes before
                // it is read.
                string code = "";
                // Combined below into for example "update wmsin set wback=:p1 where id=:p2";
                // inbound uses wback and outbound uses wback2.
                string sql = isIn ? "wmsin set wback" : "wmsout set wback2";
                try
                {
                    // Two statements in one string, both filled from {0}: the header row, with
                    // ISIN fixed to 1 or 0 to mark the direction, and the detail lines with a
                    // nonzero quantity joined to their SKU code.
                    string m = "select DOCTYPE,MASTERID, DIFFREMARKIN, 1 ISIN from wmsin where id={0};select b.SKU,a.QTYIN QTY from wmsindt a, defsku b where a.masterid={0} and a.skuid=b.id and a.QTYIN!=0";
                    if (!isIn) m = "select DOCTYPE,MASTERID, DIFFREMARK, 0 ISIN from wmsout where id={0};select b.SKU,a.QTYOUT QTY from wmsoutdt a, defsku b where a.masterid={0} and a.skuid=b.id and a.QTYOUT!=0";
                    DataSet ds = _DB.ExecuteDataSetStrMT(string.Format(m, id));
                    // If the header query returns no row, Rows[0] throws and the catch marks the
                    // document 8.
                    code = ds.Tables[0].Rows[0]["MASTERID"].ToString();

                    // The whole two-table DataSet is serialized by Func.GetXml and posted under
                    // the name WMSAPI_SET.
                    wmsapi.ExecuteNonQuery("WMSAPI_SET", Func.GetXml(ds));
                    // Status 4 is written only after the post returns without an exception.
                    _DB.ExecuteNonQueryStr("update " + sql + "=:p1 where id=:p2", 4, id);
                }
                catch (Exception ex)
                {
                    _DB.ExecuteNonQueryStr("update " + sql + "=:p1 where id=:p2", 8, id);
                    // Single quotes are doubled because the message is formatted directly into the
                    // SQL text of AddLog2.
                    _DB.ExecuteNonQueryStr(string.Format(AddLog2, 767, "上传分销", (code + " " + ex.Message).Replace("'", "''")));
                    // Func.ThrowExp raises the error again, so the caller's work delegate stops at
                    // this point.
                    Func.ThrowExp("上传分销异常：" + code + " " + ex.Message);
                }
            }
        }
        public JsonOut WMSSTYLE_GETID(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                InputBox box = new InputBox();
                box.Label = "请输入下载的款号，逗号分隔";
                if (box.Open())
                {
                    // Empty parts are dropped but spaces are kept, so "A1,,B2" gives two codes
                    // while "A1, B2" gives "A1" and " B2".
                    string[] ids = box.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int all = ids.Length;
                    // With no codes the method returns before any client is built or any work is
                    // started.
                    if (all == 0) return proOut;
                    HttpProvider api = new HttpProvider();
                    DataRow dr = _DB.ExecuteDataRow("SysParm_GetWMS", _UI.CID, 0);
                    api.POSTURL = dr[0].ToString();
                    api.TOKEN = dr[1].ToString();

                    _Wait.RunAync(
                        delegate
                        {
                            // For each code the brand procedure runs before the style procedure,
                            // and each gets the endpoint and token read above as arguments.
                            for (int i = 0; i < all; ++i)
                            {
                                _DB.ExecuteScalarStr("style_api.stylebrand_getid".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, ids[i]);
                                _DB.ExecuteScalarStr("style_api.style_getid".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, ids[i]);
                            }
                        },
                        delegate { DoSearch(); }
                    );
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSSTYLE_GET(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                HttpProvider api = new HttpProvider();
                List<T_Style> styles = null;
                DateTime last = System.DateTime.Now;
                _Wait.RunAync(
                    delegate
                    {
                        // GetStyle fills styles and moves last through ref, starting from the
                        // database sysdate; nothing is stored unless it returns true.
                        if (api.GetStyle(ref styles, _DB.ExecuteScalarStr<DateTime>("sysdate"), ref last))
                        {
                            // The brand procedure runs for every style before the style procedure
                            // runs for any of them.
                            foreach (T_Style s in styles)
                                _DB.ExecuteScalarStr("style_api.stylebrand_get".ToSqlProName(), _UI.CID, s.Brand_Code);
                            foreach (T_Style s in styles)
                                _DB.ExecuteScalarStr("style_api.style_get".ToSqlProName(), _UI.CID, s.Style_Code);
                            //更新中台下载设定时间
                            _DB.ExecuteNonQueryStr("update syspara set value=to_char(:p1, 'yyyy-mm-dd hh24:mi:ss') where code='apiGetStyle'", last);
                        }
                    },
                    delegate { }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSAPI_GETNOSUB(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                InputBox box = new InputBox();
                box.Label = "请输入下载的空单，逗号分隔";
                if (box.Open())
                {
                    string[] ids = box.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int all = ids.Length;
                    if (all == 0) return proOut;
                    HttpProvider api = new HttpProvider();
                    DataRow dr = _DB.ExecuteDataRow("SysParm_GetWMS", _UI.CID, 0);
                    api.POSTURL = dr[0].ToString();
                    api.TOKEN = dr[1].ToString();

                    _Wait.RunAync(
                        delegate
                        {
                            // One T_PreAllocate is reused for every code and refilled by
                            // reference, and msg receives the procedure's output.
                            T_PreAllocate obj = new T_PreAllocate();
                            string msg = "";
                            for (int i = 0; i < all; ++i)
                            {
                                // _ItemId is read inside the work delegate here, not copied
                                // beforehand.
                                if (api.WMSAPI_PreAllocateGet(_ItemId, ids[i], ref obj, null))
                                {
                                    // The year and month digits of D_Date are joined, skipping the
                                    // separator at index 4, so "YYYY-MM…" becomes "YYYYMM"; D_Date
                                    // must be at least 7 characters long.
                                    obj.FYearPeriod = obj.D_Date.Substring(0, 4) + obj.D_Date.Substring(5, 2);
                                    _DB.Execute("usp_T_PreAllocate".ToSqlProName(), new object[] { 0, api.POSTURL, api.TOKEN, obj }, ref msg);
                                }
                            }
                        },
                        delegate { DoSearch(); }
                    );
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        #endregion
        #region ***调拨***
        public JsonOut BUSPROIN_GETID(string jin)
        {
            JsonOut proOut = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入下载的单号";
            // Downloads one trimmed document code; the start time is set to now and code is passed
            // in place of a time range.
            if (box.Open()) proOut.success = BusProInGet(System.DateTime.Now, box.Value.Trim());
            return proOut;
        }
        public JsonOut BUSPROIN_GET(string jin)
        {
            JsonOut proOut = new JsonOut();
            InputBox box = new InputBox(ControlType.DateTimePicker, DateTimePickerFormat.Custom);
            box.Label = "从何时开始下载";
            // The date prompt is filled in beforehand from a system variable for the current
            // company.
            box.Value = _DB.GetSysVar(4539, _UI.CID);
            // Passing an empty code makes BusProInGet work from the chosen start time.
            if (box.Open()) proOut.success = BusProInGet(Func.ConvertDate(box.Value), "");
            return proOut;
        }
        private bool BusProInGet(DateTime last, string code)
        {
            try
            {
                HttpProvider api = new HttpProvider();
                List<string> ls = new List<string>();
                DateTime end = last;
                _Wait.RunAync(
                    delegate
                    {
                        // api.BusProInGet fills ls, and WMSAPI_PROIN_GET then receives the whole
                        // list in a single call.
                        api.BusProInGet(last, code, ref end, ref ls);
                        _DB.ExecuteScalarStr("WMSAPI_PROIN_GET", _UI.CID, ls);
                    },
                    delegate { }
                );
                return false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }

        #endregion
        #region ***无锡采购***
        public JsonOut ACCPROVIDEMIN_GETID(string jin)
        {
            JsonOut proOut = new JsonOut();
            InputBox box = new InputBox();
            box.Label = "请输入下载的单号";
            // Downloads one trimmed purchase code, taking the current time as the start.
            if (box.Open()) proOut.success = AccProvideMinGet(System.DateTime.Now, box.Value.Trim());
            return proOut;
        }
        public JsonOut ACCPROVIDEMIN_GET(string jin)
        {
            JsonOut proOut = new JsonOut();
            InputBox box = new InputBox(ControlType.DateTimePicker, DateTimePickerFormat.Custom);
            // The default start is the latest createtime of status-2 AccProvideMin rows for this
            // company whose remark begins with '由物料采购单'.
            string last = _DB.ExecuteScalarStr("select to_char(max(createtime),'yyyy-mm-dd hh24:mi:ss') last from AccProvideMin where status=2 and remark like '由物料采购单%' and cid=:1", _UI.CID);
            box.Label = "从何时开始下载";
            box.Value = last;
            if (box.Open()) proOut.success = AccProvideMinGet(Func.ConvertDate(box.Value), "");
            return proOut;
        }
        private bool AccProvideMinGet(DateTime last, string code)
        {
            try
            {
                HttpProvider api = new HttpProvider();
                List<string> ls = new List<string>();
                _Wait.RunAync(
                    delegate
                    {
                        DateTime end = last;
                        // As in BusProInGet, the list filled by api.AccProvideMinGet goes to the
                        // database procedure in a single call.
                        api.AccProvideMinGet(last, code, ref end, ref ls);
                        _DB.ExecuteScalarStr("WMSAPI_AccProvideMin_GET", _UI.CID, ls);
                    },
                    delegate { }
                );
                return false;
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return false;
            }
        }
        #endregion
        #region ***款称、供商上传***
        public JsonOut DEFSTYLE_SET(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                UserWait.AsyncRunHandler hand = null;
                HttpProvider api = new HttpProvider();
                api.POSTURL = _DB.GetSysVar(4538, _UI.CID);
                api.TOKEN = "<API_TOKEN>";
                List<int> ids = _UI.B.SelIds;
                // The confirmation shows how many rows are selected in _UI.B.SelIds; if it is
                // declined, nothing is run.
                if (ShowQuestion("是否上传 {0} 个款号？", ids.Count))
                {
                    _Wait.RunAync(
                        hand,
                        delegate { }
                    );
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut DEFPROVIDE_SET(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                UserWait.AsyncRunHandler hand = null;
                HttpProvider api = new HttpProvider();
                api.POSTURL = _DB.GetSysVar(4538, _UI.CID);
                api.TOKEN = "<API_TOKEN>";
                List<int> ids = _UI.B.SelIds;
                // Same confirmation flow as DEFSTYLE_SET, worded for suppliers.
                if (ShowQuestion("是否上传 {0} 个供应商？", ids.Count))
                {
                    _Wait.RunAync(
                        hand,
                        delegate { }
                    );
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        #endregion
        #region ***中台***
        public JsonOut WMSAPI_GETID(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                InputBox box = new InputBox();
                box.Label = "请输入下载的单号，逗号分隔";
                if (box.Open())
                {
                    // Same splitting rule as in WMSSTYLE_GETID: empty parts are dropped and spaces
                    // are kept.
                    string[] ids = box.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int all = ids.Length;
                    if (all == 0) return proOut;
                    HttpProvider api = new HttpProvider();
                    DataRow dr = _DB.ExecuteDataRow("SysParm_GetWMS", _UI.CID, 0);
                    api.POSTURL = dr[0].ToString();
                    api.TOKEN = dr[1].ToString();

                    _Wait.RunAync(
                        delegate
                        {
                            for (int i = 0; i < all; ++i)
                            {
                                // _ItemId 0 selects the inbound procedure and any other value the
                                // outbound one; the last argument is 0 because the prompt gives no
                                // type.
                                if (_ItemId == 0) _DB.ExecuteScalarStr("wms_api.WMSIN_GetID".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, ids[i], 0);
                                else _DB.ExecuteScalarStr("wms_api.WMSOUT_GetID".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, ids[i], 0);
                            }
                        },
                        delegate { DoSearch(); }
                    );
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut WMSAPI_GET(string jin)
        {
            JsonOut proOut = new JsonOut();
            try
            {
                HttpProvider api = new HttpProvider();
                List<T_InStock> ids = null;
                DateTime last = System.DateTime.Now;
                _Wait.RunAync(
                    delegate
                    {
                        // WMSAPI_GetID receives _ItemId, the client's DefaultEndTime and last by
                        // reference; the list is stored only when it returns true.
                        if (api.WMSAPI_GetID(_ItemId, ref ids, api.DefaultEndTime, ref last))
                        {
                            foreach (T_InStock t in ids)
                            {
                                // Each returned item passes its own Code and Mtype to the inbound
                                // or outbound procedure, chosen by _ItemId as in WMSAPI_GETID.
                                if (_ItemId == 0) _DB.ExecuteScalarStr("wms_api.WMSIN_GetID".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, t.Code, t.Mtype);
                                else _DB.ExecuteScalarStr("wms_api.WMSOUT_GetID".ToSqlProName(), _UI.CID, api.POSTURL, api.TOKEN, t.Code, t.Mtype);
                            }
                            //更新中台下载设定时间
                            if (_ItemId == 0)
                                _DB.ExecuteNonQueryStr("update syspara set value=to_char(:p1, 'yyyy-mm-dd hh24:mi:ss') where paracode='4536'", last);
                            else
                                _DB.ExecuteNonQueryStr("update syspara set value=to_char(:p1, 'yyyy-mm-dd hh24:mi:ss') where paracode='4537'", last);
                        }
                    },
                    delegate { }
                );
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
            return proOut;
        }
        public JsonOut APIBUY_RETAIL(string jin)
        {
            // Builds the buyer JSON for the current item with the flag true and the current time,
            // then passes it on. These three methods catch no exceptions and return success true
            // whenever the call returns.
            LitJson.JsonData buy = Auto.GetAPIBuyer(_UI.DB, _ItemId, true, System.DateTime.Now);
            Auto.APIBUY_RETAIL(buy, _UI.DB, _UI.CID);
            return new JsonOut(true);
        }
        public JsonOut APIBUY_PURRET(string jin)
        {
            LitJson.JsonData buy = Auto.GetAPIBuyer(_UI.DB, _ItemId, true, System.DateTime.Now);
            Auto.APIBUY_PURRET(buy, _UI.DB, _UI.CID);
            return new JsonOut(true);
        }
        public JsonOut APIBUY_PUR(string jin)
        {
            LitJson.JsonData buy = Auto.GetAPIBuyer(_UI.DB, _ItemId, true, System.DateTime.Now);
            Auto.APIBUY_PUR(buy, _UI.DB, _UI.CID);
            return new JsonOut(true);
        }
        #endregion
        #region ***LIST***
        // 列表初始化
        public void GetListInit()
        {
            // The controls are looked up by name and cast directly, so a missing or differently
            // typed control throws here before anything is wired.
            _Search = (Panel)_UI.GetControl("plSearch");
            _Tool = (ToolStrip)_UI.GetControl("toolAct");
            _Navi = (BindingNavigator)_UI.GetControl("toolNavi");
            grid = (Grid)_UI.GetControl("grid1");
            _txSqlx = (TextBox)_UI.GetControl("txSqlx");

            GetListSQL();

            // 条件工具集
            _Search.Controls.AddRange(GetSearch().ToArray());

            // List UIs get the table title and Tool_ItemClicked, and selection UIs get
            // ToolSel_ItemClicked; other UI types get no click handler from this method.
            if (_UI is DataList || _UI is MatrixStock)
            {
                _UI.Text = T.DispName;
                _gbMain.Text = T.DispName + " - 查询";
                _Tool.ItemClicked += new ToolStripItemClickedEventHandler(Tool_ItemClicked);
            }
            else if (_UI is Selector || _UI is MatrixSku || _UI is MatrixMat)
            {
                _gbMain.Text = T.DispName + " - 选择";
                _Tool.ItemClicked += new ToolStripItemClickedEventHandler(ToolSel_ItemClicked);
            }
            // Selection and reference UIs get a separator, a "设置" button named btUserCol and
            // AddBtMax(false) in place of ToolInit.
            if (_UI is Selector || _UI is MatrixSku || _UI is MatrixMat || _UI is BusDtRef || _UI is BusDtRefRat)
            {
                _Tool.Items.Add(new ToolStripSeparator { });
                ToolStripButton stb = new ToolStripButton();
                stb.Image = global::Normetro.Frame.WinUI.Properties.Resources.table;
                stb.Name = "btUserCol";
                stb.Size = new System.Drawing.Size(27, 27);
                stb.Text = "设置";
                _Tool.Items.Add(stb);
                AddBtMax(false);
            }
            else
                ToolInit();
            // The pad, navigator and grid setup runs for every UI type, after the toolbar items
            // are complete.
            Tool2Pad();

            NaviInit();
            Navi2Pad(_Navi);
            GridInit();
        }
        #endregion
    }
}
