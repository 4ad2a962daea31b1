/*
 * Holds the settings of one configured table, read from a DataRow, and builds SQL and PL/SQL text
 * from them for the current company (Func.UI.CID) and user (Func.UI.UserId). Most derived members
 * are computed on first read from the public Columns collection and then cached in private fields,
 * so Columns must be assigned before they are read, and later changes to Columns are not seen by
 * values already cached. Generated fragments such as the insert column and value lists, update
 * stamps, the save call, the unsubmit block and the unique-code block refer to a v_id variable and
 * other names that the surrounding statement must declare or bind. Message triggers use a static
 * cache shared by every instance that is rebuilt after two hours. TableUI and TableKeys hold
 * objects the UI registers by name, and reading a missing name returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Text.RegularExpressions;
using Normetro.Frame.WinUI;


namespace Normetro.Frame.Common
{
    /// <summary>
    /// Columns is not set by either constructor, so callers must assign it before reading any
    /// member that walks the columns.
    /// </summary>
    public class Table
    {
        private bool isEnterOk = true;

        private string mainTable;
        public bool Loaded = false;
        private int parentId;
        public int ID;
        public string TableName;
        public string DispName;
        public int DispKey;
        public string RealTable;
        public string DataFilter;
        public ShapeType ShapeType;
        public int Cols;
        public string Memo;
        public int SortColId;
        public bool IsAsc;
        public string SortCol;
        public int ShowType;
        public string Loading;
        public string Saved;
        public string Recycle;
        public string Submit;
        public string Unsubmit;
        public string Import;
        public int StatusColId;
        public int StatusDtId;
        public bool SubmitLimit;
        public string SubmitText;
        public ToolBarType ToolBarType;
        public int TriField;
        public int PrintColId;
        public ActionType ActionType;
        public ActionType ActionType1;
        public Columns Columns;
        public int Subs;
        public string CIDFilter;
        public string MapSql;
        public bool IsEnterOk;

        public Table()
        {

        }
        /// <summary>
        /// TableName is cast straight to string, so a DBNull in that column throws
        /// InvalidCastException, while the other values go through the Func converters.
        /// </summary>
        public Table(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            TableName = (string)dr["TableName"];
            DispName = Func.StrConv(Func.ConvertStr(dr["DispName"]));
            RealTable = Func.ConvertStr(dr["RealTable"]);
            DispKey = Func.ConvertInt(dr["DispKey"]);
            ActionType = (ActionType)Func.ConvertInt(dr["ActionType"]);
            ActionType1 = (ActionType)Func.ConvertInt(dr["ActionType1"]);
            DataFilter = FormBase.User.Replace(dr["DataFilter"]);
            Memo = Func.ConvertStr(dr["Memo"]);
            SortColId = Func.ConvertInt(dr["SortColId"]);
            IsAsc = Func.ConvertFlg(dr["IsAsc"]);
            SortCol = Func.ConvertStr(dr["SortCol"]);
            ShowType = Func.ConvertInt(dr["ShowType"]);
            Loading = Func.ConvertStr(dr["Loading"]);
            Saved = Func.ConvertStr(dr["Saved"]);
            Recycle = Func.ConvertStr(dr["Recycle"]);
            Submit = Func.ConvertStr(dr["Submit"]);
            Unsubmit = Func.ConvertStr(dr["Unsubmit"]);
            Import = Func.ConvertStr(dr["Import"]);
            StatusColId = Func.ConvertInt(dr["StatusColId"]);
            StatusDtId = Func.ConvertInt(dr["StatusDtId"]);
            SubmitLimit = Func.ConvertFlg(dr["SubmitLimit"]);
            SubmitText = Func.ConvertStr(dr["SubmitText"]);
            Subs = Func.ConvertInt(dr["Subs"]);

            // sysT marks tables whose rows are not limited to the current company: RealTable
            // listed in Const.SYST, names starting SYSTABLE, SYSCOLUMN or SYSCOMPANY, report
            // tables (IsRpt, which reads the TableName set above) that have a Loading value, and
            // IDs 748 to 751.
            bool sysT = Const.SYST.Contains(RealTable);
            sysT |= TableName.StartsWith("SYSTABLE");
            sysT |= TableName.StartsWith("SYSCOLUMN");
            sysT |= TableName.StartsWith("SYSCOMPANY");
            if (!sysT && IsRpt && Loading.Length > 0)
                sysT = true;
            if (ID >= 748 && ID <= 751)
                sysT = true;
            // With TableName "BUSM" and CID 5 the filter is "BUSM.CID=5". For a system table it is
            // the always-true "1=1".
            CIDFilter = sysT ? "1=1" : TableName + ".CID=" + Func.UI.CID;
            // Tables 714 and 1473 also accept rows with CID 1, for example "(BUSM.CID=5 OR
            // BUSM.CID=1)". A system table gets "(1=1 OR BUSM.CID=1)".
            if (ID == 714 || ID == 1473) CIDFilter = "(" + CIDFilter + " OR " + TableName + ".CID=1)";
        }

        /// <summary>
        /// Compares against the exact text "1=1", so a filter wrapped for 714 or 1473 counts as
        /// having a CID even when it began as "1=1".
        /// </summary>
        public bool HasCID
        {
            get { return CIDFilter != "1=1"; }
        }

        int _frozenCols;

        //冻结列数
        public int FrozenCols
        {
            // Counts list-displayed columns in order and keeps the position of the last one with
            // the FrozenCols permission. With displayed A, B(frozen), C, D(frozen) the result is
            // 4. The minimum is 1, so the cached value is never zero and the scan runs only once.
            get
            {
                if (_frozenCols == 0)
                {
                    int i = 0;
                    foreach (Column c in Columns)
                    {
                        if (c.IsListDisp)
                        {
                            i++;
                            if (c.HasPermis(PermisType.FrozenCols))
                                _frozenCols = i;
                        }
                    }
                    if (_frozenCols < 1)
                        _frozenCols = 1;
                }
                return _frozenCols;
            }
        }

        Column _importKeyCol;
        /// <summary>
        /// 导入索引列，导入时用于判断记录是否重复的列
        /// </summary>
        public string ImportKeyName
        {
            // Falls back to "ID" when neither an import key nor a display key column exists.
            get
            {
                if (ImportKeyCol == null)
                    return "ID";
                else
                    return ImportKeyCol.ColumnName;
            }
        }
        /// <summary>
        /// 导入索引列，导入时用于判断记录是否重复的列
        /// </summary>
        public Column ImportKeyCol
        {
            // Until a value is set, the display key column is used. Setting null brings that
            // fallback back on the next read.
            get
            {
                if (_importKeyCol == null)
                    _importKeyCol = DispKeyCol;
                return _importKeyCol;
            }
            set
            {
                _importKeyCol = value;
            }
        }

        Column _dispKeyCol;

        /// <summary>
        /// 单据文号列名，在界面中显示的列
        /// </summary>
        public string DispKeyName
        {
            get
            {
                if (DispKeyCol == null)
                    return "ID";
                else
                    return DispKeyCol.ColumnName;
            }
        }
        /// <summary>
        /// 单据文号列，在界面中显示的列
        /// </summary>
        public Column DispKeyCol
        {
            // DispKey is a column id looked up through Columns[int]. Zero or a negative number
            // means there is no display key. A null lookup is not cached, so it is retried on each
            // read.
            get
            {
                if (_dispKeyCol == null && DispKey > 0)
                    _dispKeyCol = Columns[DispKey];
                return _dispKeyCol;
            }
        }

        Column _dispUniqueCol;
        /// <summary>
        /// 代码列，用于判断记录是否重复的列
        /// </summary>
        public Column DispUniqueCol
        {
            // Takes the first column in order that is both IsUnique and IsLetter. When none
            // matches, the result stays null and the scan repeats on each read.
            get
            {
                if (_dispUniqueCol == null)
                {
                    foreach (Column c in Columns)
                        if (c.IsUnique && c.IsLetter)
                        {
                            _dispUniqueCol = c;
                            break;
                        }
                }
                return _dispUniqueCol;
            }
        }

        public string GetOrderBy()
        {
            return GetOrderBy(null);
        }

        
        /// <summary>
        /// 获得表的排序
        /// </summary>
        public string GetOrderBy(Dictionary<Column, string> _sqlfk)
        {
            string s = "";
            bool hasU = false;
            foreach (Column c in OrderBy.Keys)
            {
                // An entry with ID 0, such as the blank Column that OrderBy creates for the name
                // "ID", is written as TableName.ID.
                if (c.ID == 0)
                    s += TableName + ".ID " + OrderBy[c] + ",";
                else
                {
                    string orderColumn = c.GetFullName(_sqlfk);
                    // A full name with ';' keeps only the part before the first semicolon, whereas
                    // StatusColumnName keeps the part after it.
                    if (orderColumn.Contains(";")) //排序列处理
                    {
                        orderColumn = orderColumn.Split(';')[0];
                    }
                    s += orderColumn + " " + OrderBy[c] + ",";//OrderBy[c]表示升序：ASC；或降序排序：DESC
                }
                // One unique column among the sort keys is enough to make the order stable, so no
                // ID tie-breaker is added.
                if (c.IsUnique)
                    hasU = true;
            }
            if (s.Length > 0)
                s = " ORDER BY " + s.TrimEnd(',');
            return AddOrderId(s, hasU);
        }

        /// <summary>
        /// 因为ID无论是升序还是降序都有可能在一页中只有部分记录，所以增加ID排序
        /// 如果数据中有唯一的列则不需要了
        /// </summary>
        /// <param name="s">排序</param>
        /// <param name="isUnique">排序列中是否有唯一的列</param>
        /// <returns>最终结果</returns>
        public string AddOrderId(string s, bool isUnique)
        {
            // Adds TableName.ID as a last sort key in the same direction as the clause's final
            // key. An empty clause becomes " ORDER BY T.ID DESC". The checks are case-sensitive,
            // so a clause ending in lowercase "desc" or "asc" is returned unchanged.
            if (!isUnique)
            {
                if (s.EndsWith("ASC"))
                    s = s + "," + TableName + ".ID ASC";
                else if (s.EndsWith("DESC"))
                    s = s + "," + TableName + ".ID DESC";
                else if (s.Length == 0)
                    s = s + " ORDER BY " + TableName + ".ID DESC";
            }
            return s;
        }

        /// <summary>
        /// Key排序列，Value:ASC,升序DESC,降序
        /// </summary>
        public Dictionary<Column, string> OrderBy
        {
            get
            {
                if (_orderBy == null)
                {
                    _orderBy = new Dictionary<Column, string>();
                    if (!string.IsNullOrEmpty(SortCol))
                    {
                        foreach (var str in SortCol.Split(','))
                        {
                            string[] ss = str.Split(' ');
                            Column c = Columns[ss[0].ToUpper()];
                            if (c == null && ss[0] == "ID")
                            {
                                c = new Column();
                            }
                            if (c != null)
                            {
                                string d = (ss.Length == 1 ? "ASC" : ss[1]);
                                _orderBy.Add(c, d);
                            }
                        }
                    }
                    else if (SortColId != 0)
                    {
                        Column c = Columns[SortColId];
                        string d = (IsAsc ? "ASC" : "DESC");
                        _orderBy.Add(c, d);
                    }
                }
                return _orderBy;
            }
            // Replaces the cached order. Assigning null makes the next read parse SortCol again.
            set
            {
                _orderBy = value;
            }
        }
        Dictionary<Column, string> _orderBy;

        /// <summary>
        /// 可定义的列
        /// </summary>
        public List<Column> DefEdit
        {
            get
            {
                // Cached list, in column order, of the columns with the DefEdit permission.
                if (_defEdit == null)
                {
                    _defEdit = new List<Column>();
                    foreach (Column c in Columns)
                        if (c.HasPermis(PermisType.DefEdit))
                            _defEdit.Add(c);
                }
                return _defEdit;
            }
        }
        List<Column> _defEdit;

        public object Tag2;

        /// <summary>
        /// 按位判断是否有权限
        /// </summary>
        public bool HasAct(ActionType act)
        {
            // Export is refused outright for users for whom NotExport holds. Otherwise this is a
            // bit test on the ActionType field (not ActionType1): flags Search|Insert with act
            // Insert gives a nonzero result, so true.
            if (act == ActionType.Export && FormBase.User.NotExport()) return false;
            return (ActionType & act) > 0;
        }
        public bool InOutView
        {
            // The trailing comma makes the name end where a list entry ends, so "BusP" does not
            // match although "BusPIn" does. The match is case-sensitive.
            get { return TableName != null && ("BusIn,BusOut,BusPIn,BusPOut,").Contains(TableName + ","); }
        }

        public bool IsStyleMode
        {
            get
            {
                // The four modes depend on which column ColLoad picked as ColSkuId, and they apply
                // only when the Matrix show-type bit is set.
                return IsMatrix && ColSkuId == "STYLEID";
            }
        }
        public bool IsMatGrpMode
        {
            get
            {
                return IsMatrix && ColSkuId == "MATGID";
            }
        }
        public bool IsSkuMode
        {
            get
            {
                return IsMatrix && ColSkuId == "SKUID";
            }
        }
        public bool IsMatMode
        {
            get
            {
                return IsMatrix && ColSkuId == "MATID";
            }
        }
        public bool IsMatrixMode
        {
            get
            {
                // Only style and material-group modes count as matrix mode. SKU and MAT modes do
                // not.
                return IsStyleMode || IsMatGrpMode;
            }
        }
        public string AliasName
        {
            get
            {
                // When the names differ, this gives a FROM item with an alias, for example
                // RealTable "BUSDT" and TableName "BUSDT2" give "BUSDT BUSDT2".
                return TableName == RealTable ? RealTable : RealTable + " " + TableName;
            }
        }

        public object Tag { get { return this.ID; } }

        public Column GetById(int id)
        {
            return Columns[id];
        }

        /// <summary>
        /// Zero-based position in the order Columns enumerates. An index that is negative or past
        /// the end returns null.
        /// </summary>
        public Column GetByIndex(int id)
        {
            int i = 0;
            foreach (Column c in Columns)
                if (id == i++)
                    return c;
            return null;
        }

        /// <summary>
        /// Returns the first column whose FullName is exactly equal (case-sensitive), or null.
        /// </summary>
        public Column GetByFullName(string fullName)
        {
            foreach (Column c in Columns)
                if (c.FullName == fullName)
                    return c;
            return null;
        }

        public Column GetByDisp(string disp)
        {
            foreach (Column c in Columns)
                if (c.DispName == disp)
                    return c;
            return null;
        }

        public string MainTable
        {
            get
            {
                return mainTable;
            }
            set
            {
                mainTable = value;
            }
        }

        public Table LoadColumns()
        {
            return this;
        }

        public bool CanSearch
        {
            get
            {
                return HasAct(ActionType.Search);
            }
        }
        
        public bool CanInsert
        {
            get
            {
                return HasAct(ActionType.Insert);
            }
        }

        public bool CanUpdate
        {
            get
            {
                return HasAct(ActionType.Update);
            }
        }

        bool canAnti;
        public bool CanAnti
        {
            get { return canAnti; }
        }

        public void ClearView() { }


        /// <summary>
        /// The argument is unboxed to int, so it must hold an int or an int-based enum value.
        /// </summary>
        public bool ShowTypes(object type)
        {
            return (ShowType & (int)type) > 0;
        }

        public bool HasIsDel
        {
            get
            {
                return Columns.Contains("ISDEL");
            }
        }

        bool? _hasFPrice;
        /// <summary>
        /// 存在成本字段并且付权限
        /// </summary>
        public bool HasFPrice
        {
            get
            {
                // Only the presence check with a nonzero permission is cached. The Saved check
                // runs on every read and forces false for the two quantity save procedures.
                if (_hasFPrice == null)
                    _hasFPrice = Columns["FPrice"] != null && Columns["FPrice"].PermisType > 0;
                if (Saved == "Func_DtQtyOut" || Saved == "Func_DtQtyIn")
                    _hasFPrice = false;
                return _hasFPrice.Value;
            }
        }

        bool? _hasDefLast;
        /// <summary>
        /// 有默认上次列
        /// </summary>
        public bool HasDefLast
        {
            get
            {
                // True as soon as any column has the DefLast permission. Otherwise it caches
                // false, so the scan runs once either way.
                if (_hasDefLast == null)
                {
                    foreach (Column c in Columns)
                        if (c.HasPermis(PermisType.DefLast))
                            _hasDefLast = true;
                    if (_hasDefLast == null)
                        _hasDefLast = false;
                }
                return _hasDefLast.Value;
            }
        }

        public string FilterDel
        {
            // Assumes the master table is aliased M and that an @IsDel parameter is bound. Passing
            // 2 turns the deleted-flag filter off.
            get { return HasIsDel ? " AND (M.IsDel = @IsDel OR @IsDel=2)" : ""; }
        }

        public bool IsMatrix
        {
            get
            {
                return (ShowType & (int)Normetro.Frame.Common.ShowType.Matrix) > 0;
            }
        }

        public bool IsMasterCode
        {
            get
            {
                return (ShowType & (int)Normetro.Frame.Common.ShowType.MasterCode) > 0;
            }
        }

        /// <summary>
        /// 是否包含指定的列
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>是否包含</returns>
        public bool ContainsName(string name)
        {
            // Relies on Columns[string] returning null for an unknown name.
            return Columns[name] != null;
        }
        /// <summary>
        /// 是否包含全部指定的列
        /// </summary>
        public bool ContainsName(string[] names)
        {
            // An empty array returns true.
            foreach (string name in names)
                if (!ContainsName(name)) return false;
            return true;
        }

        /// <summary>
        /// 待更新的字段及其值（SQL 字面量），GetupdateSql 生成语句后清空
        /// </summary>
        public Dictionary<string, string> Updates = new Dictionary<string, string>();

        /// <summary>
        /// 更新当前记录（v_id）的语句，供 Builder.DoWhile(proc) 执行；没有待更新字段时为空
        /// </summary>
        public string GetupdateSql()
        {
            // Values accepted by Func.IsDecimal go in bare. Others are quoted with their single
            // quotes doubled, so {QTY:"5", MEMO:"O'K"} on BUSDT gives "update BUSDT set
            // QTY=5,MEMO='O''K' where id=v_id;". The SET order follows the dictionary's
            // enumeration.
            List<string> sets = new List<string>();
            foreach (KeyValuePair<string, string> kv in Updates)
                sets.Add(kv.Key + "=" + (Func.IsDecimal(kv.Value) ? kv.Value : "'" + Func.ConvertStr(kv.Value).Replace("'", "''") + "'"));
            // Updates is cleared before the empty check, so each call uses up the pending entries
            // even when nothing is produced.
            Updates.Clear();
            if (sets.Count == 0) return "";
            return string.Format("update {0} set {1} where id=v_id;", RealTable, string.Join(",", sets.ToArray()));
        }

        /// <summary>
        /// 反审核语句块（同 Builder.DOUNSUBMIT）：出错回滚到 savepoint a，错误信息加 SQLCODE 后三位经 :r_out 返回
        /// </summary>
        public string UnSubmit
        {
            get
            {
                // With no Unsubmit procedure configured, Func.ThrowExp is called with a prompt to
                // set one up.
                if (string.IsNullOrEmpty(Unsubmit))
                    Func.ThrowExp("请先设置【反审核】存储过程！");
                // A ":2" suffix adds the user id as a middle argument: "P_UNSUB:2" with user 7
                // gives "P_UNSUB(v_id, 7, v_emit);". Replace removes every ":2" in the name, not
                // only the suffix.
                string call = Unsubmit.EndsWith(":2")
                    ? string.Format("{0}(v_id, {1}, v_emit);\r\n", Unsubmit.Replace(":2", ""), Func.UI.UserId)
                    : string.Format("{0}(v_id, v_emit);\r\n", Unsubmit);
                // The UpdateSQL stamp runs before the procedure, inside the same savepoint. The
                // rollback is skipped when SQLCODE ends in 999, and on success :r_out stays null.
                return string.Format("declare\r\nv_emit  nvarchar2(255);\r\nv_err   nvarchar2(2000);\r\nv_id    number(10);\r\nbegin\r\n    v_id := :p1;\r\n    v_emit := :p2;\r\n    begin\r\n        savepoint a;\r\n        {0}      \r\n    EXCEPTION\r\n        WHEN OTHERS THEN\r\n        if substr(SQLCODE,-3) != '999' then\r\n            rollback to a;\r\n        end if;\r\n        v_err := SQLERRM || substr(SQLCODE,-3);\r\n    end;\r\n    :r_out := v_err;\r\nend;", UpdateSQL + call);
            }
        }

        TableUI _ui;
        /// <summary>
        /// 表在界面上登记的对象（如编辑窗按顺序登记的子表 Keys1、Keys2…）
        /// </summary>
        public TableUI UI
        {
            // Created on first read, so each Table owns a single TableUI.
            get { return _ui ?? (_ui = new TableUI()); }
        }
        /// <summary>
        /// 创建ID、USERID和CREATETIME列
        /// </summary>
        string[] _createSQL;

        /// <summary>
        /// Returns {column list, value list}, each ending in a comma, for splicing into an INSERT.
        /// For each FieldType name that is also a column, names ending ID take the user id and
        /// names ending TIME take sysdate. With HasCID, CID 3, user 7 and only MODIFYID and
        /// MODIFYTIME present, the result is "CID,MODIFYID,MODIFYTIME," and "3,7,sysdate,". The
        /// user and CID are fixed at the first read.
        /// </summary>
        public string[] CreateSQL
        {
            get
            {
                if (_createSQL == null)
                {
                    string colSql = !HasCID ? "" : "CID,";
                    string valSql = !HasCID ? "" : Func.UI.CID + ",";
                    foreach (FieldType ft in Enums.FieldTypes)
                    {
                        string s = ft.ToString();
                        if (ContainsName(s))
                        {
                            if (s.EndsWith("ID"))
                            {
                                colSql += s + ",";
                                valSql += Func.UI.UserId + ",";
                            }
                            else if (s.EndsWith("TIME"))
                            {
                                colSql += s + ",";
                                valSql += "sysdate,";
                            }
                        }
                    }
                    _createSQL = new[] { colSql, valSql };
                }
                return _createSQL;
            }
        }

        string _modifySQL;

        public string ModifySQL
        {
            get
            {
                // Only MODIFYID and MODIFYTIME are used, giving for example
                // "MODIFYID=7,MODIFYTIME=sysdate," with a trailing comma, or "" when neither is
                // present. The result is cached.
                if (_modifySQL == null)
                {
                    _modifySQL = "";
                    foreach (FieldType ft in Enums.FieldTypes)
                    {
                        string s = ft.ToString();
                        if (ContainsName(s))
                        {
                            if (s == "MODIFYID")
                                _modifySQL += s + "=" + Func.UI.UserId + ",";
                            else if (s == "MODIFYTIME")
                                _modifySQL += s + "=sysdate,";
                        }
                    }
                }
                return _modifySQL;
            }
        }

        public Column StatusColumn
        {
            get { return Columns[StatusColId]; }
        }

        public string StatusColumnName
        {
            get
            {
                // For a name containing ';' this returns the part after the first semicolon. The
                // plain name is returned otherwise.
                string s = Columns[StatusColId].ColumnName;
                return s.Contains(";") ? s.Split(';')[1] : s;
            }
        }

        public bool StatusLimit
        {
            get
            {
                return StatusColId != 0 && SubmitLimit
                    && !StatusColumn.TmpSql
                    && !StatusColumn.ColumnName.Contains(";"); //存储过程不能用;分割不好
            }
        }

        public string GetStatusName(int val)
        {
            // A status value of 0 is looked up as 1. When no status detail matches, the result is
            // an empty string.
            if (val == 0)
                val = 1;
            StatusDt sdt = StatusColumn.Status.Children.GetByVal(val);
            if (sdt != null)
                return sdt.StatusName;
            return "";
        }

        public int GetStatusColor(int val)
        {
            StatusDt sdt = StatusColumn.Status.Children.GetByVal(val);
            if (sdt != null)
                return sdt.StatusColor;
            // When no status detail matches, a fixed fallback value is returned.
            return -16777216;
        }

        int _submitValue;
        public int SubmitValue
        {
            get
            {
                // Takes the StatusValue of detail StatusDtId, or int.MaxValue when that detail is
                // missing. Zero is not cached, so a detail value of 0 is looked up again on each
                // read.
                if (_submitValue == 0)
                {
                    if (StatusColumn.Status.Children.Contains(StatusDtId))
                        _submitValue = StatusColumn.Status.Children[StatusDtId].StatusValue;
                    else
                        _submitValue = int.MaxValue;
                }
                return _submitValue;
            }
        }

        int _submitLast;
        public int SubmitLast
        {
            get
            {
                // Walks the status details in order and keeps the value just before the one equal
                // to SubmitValue. For values 1, 2, 4, 8 with SubmitValue 4 the result is 2. If
                // none match, it ends on the last value. If the first detail matches, it stays 0
                // and is recomputed on each read.
                if (_submitLast == 0)
                {
                    foreach (StatusDt s in StatusColumn.Status.Children)
                    {
                        if (SubmitValue == s.StatusValue)
                        {
                            break;
                        }
                        else
                            _submitLast = s.StatusValue;
                    }
                }
                return _submitLast;
            }
        }

        private string _updateSQL;
        /// <summary>
        /// 創建修改的sql.
        /// </summary>
        public string UpdateSQL
        {
            get
            {
                // With RealTable BUSM and user 7 this gives "update BUSM set
                // MODIFYID=7,MODIFYTIME=sysdate where id=v_id;\r\n". It is "" when neither column
                // exists. UnSubmit puts it before the procedure call.
                if (_updateSQL == null)
                {
                    _updateSQL = "";
                    if (ContainsName("MODIFYID"))
                        _updateSQL += "MODIFYID=" + Func.UI.UserId;
                    if (ContainsName("MODIFYTIME"))
                        _updateSQL += (_updateSQL.Length > 0 ? "," : "") + "MODIFYTIME=sysdate";
                    if (_updateSQL.Length > 0)
                        _updateSQL = string.Format("update {0} set {1} where id=v_id;\r\n", RealTable, _updateSQL);
                }
                return _updateSQL;
            }
        }

        Column _subItem;

        public Column SubItem
        {
            get
            {
                // Returns the first SubItem input column. Without one, it returns a placeholder
                // whose SortId is int.MaxValue, so callers never get null and the placeholder
                // compares above every other sort id.
                if (_subItem == null)
                {
                    _subItem = new Column();
                    _subItem.SortId = int.MaxValue;
                    foreach (Column tmp in Columns)
                        if (tmp.InputType == InputType.SubItem)
                        {
                            _subItem = tmp;
                            break;
                        }
                }
                return _subItem;
            }
        }

        public string FullName
        {
            get { return TableName + " - " + DispName; }
        }

        /// <summary>
        /// 反审会将IsAnti字段修改成1或者0.
        /// </summary>
        public bool HasIsAnti
        {
            get { return ContainsName("IsAnti"); }
        }

        public void ResetPermis()
        {
            // Restores each column's and sub table's setting from its _Orig copy, undoing earlier
            // permission changes or SetSubTable.
            foreach (Column c in Columns)
                c.PermisType = c.PermisType_Orig;
            foreach (SubTable s in SubTables)
                s.NotSave = s.NotSave_Orig;
        }

        public void SetSubTable(bool notSave)
        {
            foreach (SubTable s in SubTables)
                s.NotSave = notSave;
        }

        public Column this[string name]
        {
            get
            {
                return Columns[name];
            }
        }

        public Column this[int id]
        {
            get
            {
                return Columns[id];
            }
        }

        public string InsertMS
        {
            get
            {
                if (IsMS())
                {
                    // The unique-code table is named from the prefix plus "ms". BUSBOXINDT uses
                    // its TableName as the prefix, and every other table uses RealTable.
                    string masterTable = TableName == "BUSBOXINDT" ? TableName : RealTable;
                    // The surrounding block must declare v_isms, v_qty, v_cid, v_masterid, v_sku,
                    // v_skuid, v_id, v_cnt and geterr. A quantity of +1 records the code, -1
                    // deletes it after checking that it exists, and any other quantity raises an
                    // error.
                    return string.Format(
    @"
--记录唯一码beg
if v_isms=1 then
    if abs(v_qty)!=1 then
        geterr('唯一码扫入数量必须是正负【1】！');
    end if;
    if v_qty=1 then
        insert into {0}ms(id,cid,masterid,mastercode,skuid,dtid)
        values(Get_Seq('{0}ms'),v_cid,v_masterid,v_sku,v_skuid,v_id);
    else
        select count(1) into v_cnt from {0}ms where masterid=v_masterid and mastercode=v_sku;
        if v_cnt=0 then
            geterr('唯一码不存在，不能冲掉！');
        end if;
        delete from {0}ms where masterid=v_masterid and mastercode=v_sku;
    end if;
end if;
--记录唯一码end
", masterTable);
                }
                else
                    return "";
            }
        }

        public bool IsMS()
        {
            // Needs the MasterCode show-type bit and system flag 4051 from Func.UI.FM.GetSysFlg.
            return IsMasterCode && Func.UI.FM.GetSysFlg(4051);
        }

        public string ExecSaved(bool isadd)
        {
            return ExecSaved(isadd ? 1 : 0);
        }

        public string ExecSaved(int isadd)
        {
            // "P_SAVE" gives "P_SAVE(v_id, 1);", and "P_SAVE:2" with user 7 gives "P_SAVE(v_id, 7,
            // 1);". With no Saved procedure the result is "".
            if (!string.IsNullOrEmpty(Saved))
                //如需2的自定义SQL，保存过程传UserId。
                if (Saved.EndsWith(":2"))
                    return string.Format("{0}(v_id, {1}, {2});", Saved.Replace(":2", ""), Func.UI.UserId, isadd);
                else
                    return string.Format("{0}(v_id, {1});", Saved, isadd);
            else
                return "";
        }

        /// <summary>
        /// All four are filled together by ColLoad, so reading any one that is still null loads
        /// them all.
        /// </summary>
        string _colID, _colQty, _colSkuId;
        Column _colStyleName;
        private SubTables _subTables;

        public string ColID
        {
            get
            {
                if (_colID == null) ColLoad();
                return _colID;
            }
        }
        public string ColQty
        {
            get
            {
                if (_colQty == null) ColLoad();
                return _colQty;
            }
        }
        public string ColSkuId
        {
            get
            {
                if (_colSkuId == null) ColLoad();
                return _colSkuId;
            }
        }
        public Column ColStyleName
        {
            get
            {
                // ColLoad may leave this null when no STYLENAME column exists, in which case every
                // read runs ColLoad again.
                if (_colStyleName == null) ColLoad();
                return _colStyleName;
            }
        }

        /// <summary>
        /// Picks the first insert-editable column with Memo "ID", and the first QTY-prefixed column
        /// that is list-editable or ProcCheck (defaulting to "QTY"). It then picks the SKU column
        /// used by the mode properties, and the first column ending STYLENAME.
        /// </summary>
        void ColLoad()
        {
            foreach (Column c in Columns)
                if (c.Memo == "ID" && c.IsInsertEdit)
                {
                    _colID = c.ColumnName;
                    break;
                }
            foreach (Column c in Columns)
                if (c.ColumnName.StartsWith("QTY") && (c.IsListEdit || c.ProcCheck))
                {
                    _colQty = c.ColumnName;
                    break;
                }
            // SKUID counts only with FkId 297, while MATID counts always. The first match in
            // column order wins.
            foreach (Column c in Columns)
                if ((c.ColumnName == "SKUID" && c.FkId == 297) || c.ColumnName == "MATID")
                {
                    _colSkuId = c.ColumnName;
                    break;
                }
            if (_colID == null) _colID = "";
            if (_colQty == null) _colQty = "QTY";
            if (_colSkuId == null)
            {
                // There is no break here, so the last STYLEID or MATGID column in order wins. With
                // neither, ColSkuId is "" and no mode property is true.
                foreach (Column c in Columns)
                    if (c.ColumnName == "STYLEID" || c.ColumnName == "MATGID")
                        _colSkuId = c.ColumnName;
                if (_colSkuId == null) _colSkuId = "";
            }
            foreach (Column c in Columns)
                if (c.ColumnName.EndsWith("STYLENAME"))
                {
                    _colStyleName = c;
                    break;
                }
        }

        //添加列，用于SKUSEL1
        public void AddColumns(Column c)
        {
            // Links the column back to this table. Members cached before this call, such as
            // DefEdit or the ColLoad results, do not include it.
            c.Table = this;
            c.TableId = ID;
            Columns.Add(c);
        }

        public SubTables SubTables
        {
            get
            {
                if (_subTables == null)
                    _subTables = new SubTables(ID);
                return _subTables;
            }
        }

        bool? _hasFilter;
        public SubTables GetSubTables(int userid, int id)
        {
            // Whether any sub table of this master has a filter is checked once per instance.
            if (_hasFilter == null)
                _hasFilter = Func.UI.DB.ExecuteScalarStr("select count(1) from syssubtable where masterid=:1 and filter is not null", ID) != "0";
            if (_hasFilter == true)
            {
                SubTables ret = new SubTables();
                // The rows depend on the userid and id passed in. They replace the cached
                // SubTables, so later reads of SubTables return this filtered set.
                DataSet ds = Func.UI.DB.ExecuteTrans("SysSubTable_Get", userid, id, ID);
                foreach (DataRow dr in ds.Tables[0].Rows)
                    ret.Add(new SubTable(dr));
                _subTables = ret;
                return ret;
            }
            else
                return SubTables;
        }

        /// <summary>
        /// For each inner-joined foreign column whose foreign table has a DataFilter, this adds an
        /// aliased table t1, t2… and the filter conditions. For a column BUSM.CUSTID pointing at
        /// CUST (RealTable CUSTOMER) with filter "CUST.TYPE=1", it gives ", CUSTOMER t1" and " AND
        /// BUSM.CUSTID=t1.ID(+) AND t1.TYPE=1 ", where (+) is Oracle's outer-join marker.
        /// </summary>
        public string[] InnerJoinFilter
        {
            get
            {
                int i = 0;
                string frm = "";
                string wh = "";
                foreach (Column c in Columns)
                {
                    string f = c.FullName;
                    if (c.IsForeign && c.JoinType == JoinType.INNER_JOIN)
                    {
                        Table t = c.ForeignTable;
                        if (!string.IsNullOrEmpty(t.DataFilter))
                        {
                            i++;
                            frm += ", " + t.RealTable + " t" + i;
                            // The table name is replaced in the filter without regard to case,
                            // and the rest of the filter text is kept as written.
                            wh += string.Format(" AND {0}=t{1}.ID(+) AND {2} ", f, i, Regex.Replace(t.DataFilter, Regex.Escape(t.TableName), "t" + i, RegexOptions.IgnoreCase));
                        }
                    }
                }
                return new string[] { frm, wh };
            }
        }

        //触发消息
        public static Dictionary<int, DataTable> SMSData;
        /// <summary>
        /// Shared by every Table. The whole cache is discarded once two hours have passed since it
        /// was created.
        /// </summary>
        public static DateTime SMSDataTime = DateTime.Now;
        public DataTable GetSmsData(ActionType act)
        {
            // The key packs the table and action, for example table 714 with action 4 gives
            // 71400004.
            int id = ID * 100000 + (int)act;
            if (SMSData == null || DateTime.Now.Subtract(SMSDataTime).TotalHours >= 2)
            {
                SMSData = new Dictionary<int, DataTable>();
                SMSDataTime = DateTime.Now;
            }
            if (!SMSData.ContainsKey(id))
                SMSData.Add(id, Func.UI.DB.ExecuteDataTable("GetSmsTrig", ID, Func.UI.CID, (int)act));
            return SMSData[id];
        }
        /// <summary>
        /// Static, so the module check is made once for the whole process, for the user who first
        /// triggered it.
        /// </summary>
        static bool? hasSms;
        public void SmsTrig(ActionType act, string ids)
        {
            // Ids are comma-separated. Entries that do not convert to a positive number are
            // skipped.
            if (HasSms && GetSmsData(act).Rows.Count > 0)
                foreach (string a in ids.Split(','))
                    if (Func.ConvertInt(a) > 0)
                        SmsTrig(act, Func.ConvertInt(a));
        }
        public void SmsTrig(ActionType act, int id)
        {
            try
            {
                if (HasSms)
                {
                    DataTable dt = GetSmsData(act);
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each trigger row names a procedure that is called with the record id and
                        // the trigger ID and returns message text. Text that is empty after
                        // trailing commas are trimmed sends nothing.
                        string sql = Func.UI.DB.ExecuteScalar(dr["TrigProc"].ToString(), id, dr["ID"]);
                        if (!Func.IsNull(sql.TrimEnd(',')))
                        {
                            // A non-empty scale value from the SmsSends post is logged. Exceptions
                            // are also caught and logged, so a failed trigger never reaches the
                            // caller.
                            string ex = Func.UI.DB.PostHttp("SmsSends", sql).scale;
                            if (!Func.IsNull(ex))
                                Func.UI.Logger(1298, this.DispName + "触发消息", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.UI.Logger(1298, this.DispName + "触发消息", ex.Message);
            }
        }
        bool HasSms
        {
            get
            {
                if (hasSms == null)
                    hasSms = Func.ConvertFlg(Func.UI.DB.ExecuteScalar("HasMod", Func.UI.UserId, 401));
                return hasSms.Value;
            }
        }

        bool? hasFlow;
        /// <summary>
        /// 是否有流程引擎：1.定义流程引擎 2.指定单据类型为当前表
        /// </summary>
        public bool HasFlow
        {
            get
            {
                // Any FLOWTABLE row for this table and company means true. A query error is taken
                // as false. The result is cached per instance.
                if (hasFlow == null)
                {
                    try
                    {
                        hasFlow = Func.ConvertFlg(Func.UI.DB.ExecuteScalarStr("select count(1) from FLOWTABLE where tableid=:1 and cid=:2", ID, Func.UI.CID));
                    }
                    catch
                    {
                        hasFlow = false;
                    }
                }
                return hasFlow.Value;
            }
        }

        public bool IsView
        {
            get
            {
                return RealTable.EndsWith("VIEW");
            }
        }
        public string ViewFilter
        {
            get
            {
                return IsView && !Func.IsNull(DataFilter) ? " AND " + DataFilter : "";
            }
        }

        public bool ProcAlways
        {
            get
            {
                // Not cached. Each read scans for a modify-editable TextBox column marked
                // ProcAlways.
                foreach (Column c in Columns)
                {
                    if (c.ProcAlways && c.ControlType == ControlType.TextBox && c.IsModifyEdit)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsSN
        {
            get
            {
                return ID == TSQL.BUSOUTDTSN || ID == TSQL.BUSRETAILDT || ID == TSQL.TMPRETAILDT;//提货单、销售订单、发货通知单
            }
        }
        public bool IsRpt
        {
            get
            {
                // RPTBI tables are excluded. The constructor uses this to treat report tables that
                // have a Loading value as system tables.
                return TableName.StartsWith("RPT") && !TableName.StartsWith("RPTBI");
            }
        }

        public bool IsTmp
        {
            get
            {
                return TableName.StartsWith("TMP") && !TableName.StartsWith("TMPRETAIL");
            }
        }

        public bool IsWebRpt
        {
            get
            {
                return TableName.StartsWith("WEBRPT");
            }
        }
        public bool IsMassList
        {
            get
            {
                // True when the ID is listed in Const.SYSMASS or Memo is exactly "MASS".
                return Const.SYSMASS.Contains(ID) || Memo.Equals("MASS");
            }
        }
        public bool IsDtStyle
        {
            get
            {
                return RealTable.EndsWith("DTSTYLE");
            }
        }
    }
    /// <summary>
    /// 表在界面上登记的对象，按名称取，没有时为 null
    /// </summary>
    public class TableUI
    {
        /// <summary>
        /// Readonly, so each TableUI keeps the same key dictionary.
        /// </summary>
        public readonly TableKeys Keys = new TableKeys();
    }

    public class TableKeys : Dictionary<string, object>
    {
        /// <summary>
        /// Hides the base indexer. A missing key reads as null instead of throwing, and setting a
        /// key adds or overwrites it. The hiding applies only through a TableKeys reference, since
        /// a Dictionary reference still uses the base indexer.
        /// </summary>
        public new object this[string key]
        {
            get { object o; return TryGetValue(key, out o) ? o : null; }
            set { base[key] = value; }
        }
    }
}
