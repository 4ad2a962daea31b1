/*
 * Holds the metadata of one table column, loaded from a DataRow, and turns it into Oracle SQL.
 * That SQL covers select expressions, foreign-key and status decoding, drop-down search queries,
 * import PL/SQL and column DDL. Two integer bit sets, PermisType and PropType, carry most switches
 * and are read and changed through the HasPermis/HasProp family. Several derived strings are built
 * on first read and cached in private fields; Reset clears only the foreign SQL and cascade filter
 * caches. Table must be set before path, mapping or placeholder methods run, while ForeignTable
 * and Status are looked up lazily from Func.UI.FM by FkId and StatusId.
 */
using System;
using System.Windows.Forms;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Normetro.Frame.WinUI;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// Public fields form the stored state and are what XML serialization carries; the XmlIgnore
    /// attributes keep computed and cached properties out of it.
    /// </summary>
    [Serializable]
    public class Column
    {
        public int ID;
        public int OrgId;
        public int ColId;
        public string ColumnName;
        public string DispName;
        public int TableId;
        public string FullName;
        public string Memo;
        public InputType InputType;
        public string DocNo;
        /// <summary>
        /// Key into Func.UI.FM.Statuses used by the Status property; zero makes IsStatus and the
        /// status branch of IsInt false.
        /// </summary>
        public int StatusId;
        public string Filter;
        /// <summary>
        /// Key into Func.UI.FM.Tables that ForeignTable resolves on first use.
        /// </summary>
        public int FkId;
        public JoinType JoinType;
        public RefType RefType;
        /// <summary>
        /// Starts empty so AllCascadeFilter and ImpSql can test it before any row is loaded; the
        /// DataRow constructor stores it after RepCascadeFilter has expanded its placeholders.
        /// </summary>
        public string CascadeFilter = "";
        public string AttribsFilter;
        /// <summary>
        /// Bit set read by the Is* permission properties and changed by AddPermis, DelPermis and
        /// SetPermis; a negative value makes HasPermis return false for every test.
        /// </summary>
        public int PermisType;
        /// <summary>
        /// Bit set read by HasProp and the property wrappers in the prop region, written by SetProp
        /// and DelProp.
        /// </summary>
        public int PropType;
        public ControlType ControlType;
        public DataType DataType;
        public int Precision;
        public SelectType SelectType;
        public string LabelText;
        public int LabelWidth;
        public string ControlText;
        public int ControlWidth;
        public DateTimeFormat DateTimeFormat;
        public string CustomFormat;
        public int Rows;
        public string Process;
        /// <summary>引用按钮对每个记录执行的动作，即 Process</summary>
        public string Emit { get { return Process; } }
        public int ColSpan = 1;
        public int RowSpan = 1;
        public int ColWidth;
        public string RealName;
        /// <summary>
        /// When non-empty, the column counts as read-only and AddColumn emits it as a computed
        /// column; the constructor also splits it on '|' into SummaryCub and SummaryXls.
        /// </summary>
        public string SummaryExpr;
        public AggrType AggrType;
        public bool IsGroup;
        public OrientType OrientType;
        public int SortId;
        /// <summary>
        /// Set only by Copy, so a copied column can be told apart from one loaded by the
        /// constructor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsCopy;
        /// <summary>
        /// Snapshot of PermisType taken in the DataRow constructor, kept while PermisType itself is
        /// later changed.
        /// </summary>
        public int PermisType_Orig;
        public string SummaryCub;
        public string SummaryXls;

        public Column()
        {
        }

        /// <summary>
        /// Reads each field from the row by column name and casts integer codes to their enums;
        /// note that Rows comes from the "TextRows" column. Table is assigned first so the instance
        /// is tied to its owner before anything else runs.
        /// </summary>
        public Column(Table table, DataRow dr)
        {
            Table = table;
            ID = Func.ConvertInt(dr["ID"]);
            TableId = Func.ConvertInt(dr["TableId"]);
            ColumnName = Func.ConvertStr(dr["ColumnName"]);
            DispName = Func.StrConv(Func.ConvertStr(dr["DispName"]));
            FullName = Func.ConvertStr(dr["FullName"]);
            FkId = Func.ConvertInt(dr["FkId"]);
            PermisType = Func.ConvertInt(dr["PermisType"]);
            InputType = (InputType)Func.ConvertInt(dr["InputType"]);
            Memo = Func.ConvertStr(dr["Memo"]);
            DocNo = Func.ConvertStr(dr["DocNo"]);
            StatusId = Func.ConvertInt(dr["StatusId"]);
            Filter = Func.ConvertStr(dr["Filter"]);
            JoinType = (JoinType)Func.ConvertInt(dr["JoinType"]);
            RefType = (RefType)Func.ConvertInt(dr["RefType"]);
            // The stored filter is expanded once here, so AllCascadeFilter and ImpSql see the
            // substituted text rather than the raw placeholders.
            CascadeFilter = RepCascadeFilter(Func.ConvertStr(dr["CascadeFilter"]));
            PropType = Func.ConvertInt(dr["PropType"]);
            ControlType = (ControlType)Func.ConvertInt(dr["ControlType"]);
            DataType = (DataType)Func.ConvertInt(dr["DataType"]);
            Precision = Func.ConvertInt(dr["Precision"]);
            SelectType = (SelectType)Func.ConvertInt(dr["SelectType"]);
            LabelText = Func.ConvertStr(dr["LabelText"]);
            LabelWidth = Func.ConvertInt(dr["LabelWidth"]);
            ControlText = Func.ConvertStr(dr["ControlText"]);
            ControlWidth = Func.ConvertInt(dr["ControlWidth"]);
            DateTimeFormat = (DateTimeFormat)Func.ConvertInt(dr["DateTimeFormat"]);
            CustomFormat = Func.ConvertStr(dr["CustomFormat"]);
            Rows = Func.ConvertInt(dr["TextRows"]);
            Process = Func.ConvertStr(dr["Process"]);
            ColSpan = Func.ConvertInt(dr["ColSpan"]);
            RowSpan = Func.ConvertInt(dr["RowSpan"]);
            // Spans read as zero or negative are raised to 1, the same value the field
            // initializers give.
            if (ColSpan < 1) ColSpan = 1;
            if (RowSpan < 1) RowSpan = 1;
            ColWidth = Func.ConvertInt(dr["ColWidth"]);
            SummaryExpr = Func.ConvertStr(dr["SummaryExpr"]);
            AggrType = (AggrType)Func.ConvertInt(dr["AggrType"]);
            IsGroup = Func.ConvertFlg(dr["IsGroup"]);
            // Taken after PermisType is read, so it records the loaded permissions before any
            // later AddPermis or DelPermis.
            PermisType_Orig = PermisType;
            OrientType = (OrientType)Func.ConvertInt(dr["OrientType"]);
            SortId = Func.ConvertInt(dr["SortId"]);
            SummaryCub = SummaryXls = "";
            // Split always yields at least one element. "a|b" gives SummaryCub "a" and SummaryXls
            // "b"; "a" alone gives SummaryCub "a" and SummaryXls "".
            string[] ss = SummaryExpr.Split('|');
            if (ss.Length > 0) SummaryCub = ss[0];
            if (ss.Length > 1) SummaryXls = ss[1];
        }

        /// <summary>
        /// First lets FormBase.User.Replace substitute user values, then swaps up to four
        /// GETPARM(...) tokens for system variables. For "X=GETPARM(0007)" the text "GETPARM(0007)"
        /// is cut out, the four characters "0007" after the parenthesis are parsed, and every copy
        /// of that token becomes Func.UI.FM.GetSysVar of the result.
        /// </summary>
        private string RepCascadeFilter(string sql)
        {
            sql = FormBase.User.Replace(sql);
            // The pass count caps the work at four distinct tokens; the loop stops early once no
            // token is found after the first character.
            for (int i = 0; i < 4; i++)
            {
                int start = sql.IndexOf("GETPARM(");
                if (start > 0)
                {
                    int end = sql.IndexOf(")", start);
                    string rep = sql.Substring(start, end - start + 1);
                    // Assumes the number is written in exactly four characters right after
                    // "GETPARM(".
                    int no = Func.ConvertInt(sql.Substring(start + 8, 4));
                    sql = sql.Replace(rep, Func.UI.FM.GetSysVar(no));
                }
                else
                    break;
            }
            return sql;
        }

        public string AggrTypeName
        {
            get
            {
                // Removes the first two characters of the enum name; a zero or negative AggrType
                // yields "Sum" instead.
                return (int)AggrType > 0 ? AggrType.ToString().Substring(2) : "Sum";
            }
        }

        /// <summary>
        /// Rewrites a path-style FullName into a SQL reference. For FullName "A;B", the column
        /// whose full name is "A" is found in Table, its alias is taken from _sqlfk (say "T1"), and
        /// the result is "T1.B"; a name without ';' comes back unchanged.
        /// </summary>
        public string GetFullId(Dictionary<Column, string> _sqlfk)
        {
            string fullName = FullName;
            if (fullName.Contains(";"))
            {
                int i = fullName.LastIndexOf(';');
                string nextFullName = fullName.Substring(0, i);
                Column col = Table.GetByFullName(nextFullName);
                if (col == null) Func.ThrowExp("找不到字段" + nextFullName);
                // The dictionary indexer throws KeyNotFoundException when the found column has no
                // alias in _sqlfk.
                fullName = _sqlfk[col];
                fullName += ("." + FullName.Substring(i + 1));
            }
            return fullName;
        }

        /// <summary>
        /// With a null _sqlfk only the TmpSql override can apply, so FullName is returned as
        /// stored.
        /// </summary>
        public string GetFullName(Dictionary<Column, string> _sqlfk)
        {
            string fullName = FullName;
            if (_sqlfk != null)
            {
                if (IsForeign)
                {
                    // A multi-valued foreign key keeps its own FullName; a single one points at
                    // the display key of the joined table through its alias.
                    if (!Multi) fullName = _sqlfk[this] + "." + ForeignTable.DispKeyName;
                }
                else if (IsMapping)
                {
                    // ColumnName "FK;FIELD" splits at the last ';' into the foreign-key column
                    // "FK", whose join alias is looked up, and the field "FIELD" read through that
                    // alias.
                    int i = ColumnName.LastIndexOf(';');
                    string NextColName = ColumnName.Substring(0, i);
                    string FieldName = ColumnName.Substring(i + 1);
                    if (Table.Columns[NextColName] == null) Func.ThrowExp("外建字段找不到主表" + ColumnName);
                    fullName = _sqlfk[Table.Columns[NextColName]] + "." + FieldName;
                    // Boolean mapped fields get "+0 " appended to the expression.
                    if (DataType == DataType.Boolean) fullName += "+0 ";
                }
            }
            // Checked last, so a TmpSql column with a SummaryExpr uses that expression whatever
            // the foreign or mapping branches produced.
            if (HasProp(Normetro.Frame.Common.PropType.TmpSql) && SummaryExpr != "") fullName = SummaryExpr;
            return fullName;
        }

        string allCF;
        [System.Xml.Serialization.XmlIgnore]
        public string AllCascadeFilter
        {
            get
            {
                // Joins the foreign table's own DataFilter, this column's cascade filter and, when
                // that table has IsDel, a condition that drops rows marked deleted; the result
                // stays cached until Reset.
                if (allCF == null)
                    allCF = Func.JoinCond(ForeignTable.DataFilter, CascadeFilter, ForeignTable.HasIsDel ? ForeignTable.TableName + ".IsDel=0" : "");
                return allCF;
            }
        }

        /// <summary>
        /// Builds a subquery that returns foreign-table IDs. Empty text applies only the company
        /// and cascade filters; otherwise the display key must equal the text, with single quotes
        /// doubled, so "a'b" is written as 'a''b'.
        /// </summary>
        public string GetReplaceVal(string text)
        {
            Table df = ForeignTable;
            if (string.IsNullOrEmpty(text))
                return string.Format("(SELECT ID FROM {0} WHERE {1} {2})"
                , df.AliasName, df.CIDFilter, AllCascadeFilter);
            return string.Format("(SELECT ID FROM {0} WHERE {1} {2} AND {3}='{4}' )"
                , df.AliasName, df.CIDFilter, AllCascadeFilter, df.DispKeyName, text.Replace("'", "''"));
        }

        /// <summary>
        /// Fills $...$ placeholders from the builder. "$ID$" becomes b._ItemId, and each other
        /// token between a pair of '$' is looked up as a column full name and replaced by its
        /// value, so "X=$COL$" with value "5" becomes "X=5". Up to four passes run, so placeholders
        /// that appear inside substituted values also get filled.
        /// </summary>
        public string GetReplaceVal(string sql, Builder b)
        {
            for (int i = 0; i < 4; i++)
            {
                if (sql.Contains("$ID$"))
                    sql = sql.Replace("$ID$", b._ItemId.ToString());
                if (!sql.Contains("$")) break;
                // After splitting on '$', the odd indexes hold the text between each pair of
                // dollar signs, which are the candidate tokens.
                string[] ss = sql.Split('$');
                for (int j = 1; j < ss.Length; j += 2)
                {
                    Column c = Table.GetByFullName(ss[j]);
                    // Tokens that match no column stay in the text, so a later pass can only
                    // repeat the same lookup for them.
                    if (c != null)
                    {
                        string val = b.GetReplaceVal(c);
                        // When the builder has no value and a parent builder exists, a column that
                        // points at the parent's table (by FkId or by the same RealTable) takes
                        // the parent's item ID.
                        if (string.IsNullOrEmpty(val) && b._PB != null && (c.FkId == b._PB.T.ID || c.ForeignTable.RealTable.Equals(b._PB.T.RealTable)))
                            val = b._PB._ItemId.ToString();
                        // An empty value is written as the SQL literal null so the statement stays
                        // valid.
                        if (val == "") val = "null";
                        sql = sql.Replace("$" + ss[j] + "$", val);
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// Clears only the foreign search SQL and the cascade filter; the other cached strings and
        /// the resolved ForeignTable and Status stay as they are.
        /// </summary>
        public void Reset()
        {
            fSql = allCF = null;
        }
        string fSql;
        /// <summary>
        /// Builds the search query for the foreign table once and caches it until Reset. Foreign
        /// and mapping columns are skipped. Display-key columns, and columns with any of the Letter
        /// or Unique bits, always become search conditions, but join the select list only when they
        /// have a width or are the display key and do not end with "_PY". A column ending in "NAME"
        /// whose stem the table contains is both selected and searched.
        /// </summary>
        public string GetForeignSql()
        {
            if (fSql == null)
            {
                var cs = new List<string>();
                var ss = new List<string>();
                Table t = ForeignTable;
                var innerJoin = t.InnerJoinFilter;
                foreach (Column c in t.Columns)
                {
                    string colname = c.ColumnName;
                    string fullname = c.FullName;
                    string condition = fullname + " LIKE '%{0}%'";
                    // Tables whose ID is 327 or 335 take their match condition from Func.SearchTag
                    // on the table name instead of the LIKE pattern.
                    if (t.ID == 327 || t.ID == 335) condition = fullname + Func.SearchTag(t.TableName);
                    if (c.IsForeign || c.IsMapping) continue;
                    // Letter and Unique are combined into one argument, so the test passes when
                    // the column has any bit of that mask.
                    if (c.HasPermis(Normetro.Frame.Common.PermisType.Letter | Normetro.Frame.Common.PermisType.Unique) || t.DispKey == c.ID)
                    {
                        if (!colname.EndsWith("_PY") && (c.ColWidth > 0 || t.DispKey == c.ID))
                            cs.Add(fullname);
                        ss.Add(condition);
                    }
                    else if (colname.EndsWith("NAME") && t.ContainsName(colname.Remove(colname.Length - 4)))
                    {
                        cs.Add(fullname);
                        ss.Add(condition);
                    }
                }
                // Results are capped through rownum by Const.DROP_NUM as it is at each call. The {0}
                // placeholders left in the LIKE conditions are filled with the search text later.
                // innerJoin[0] is added to the FROM clause and innerJoin[1] to the WHERE clause.
                fSql = string.Format("SELECT * FROM (\r\nSELECT {0} FROM {1} WHERE {2} {3} {4} {5}\r\n) where rownum<="
                    , string.Join(",", cs.ToArray()), t.AliasName + innerJoin[0], t.CIDFilter + innerJoin[1]
                    , ss.Count > 0 ? " AND (" + string.Join(" OR ", ss.ToArray()) + ")" : "", AllCascadeFilter
                    , t.GetOrderBy());
            }
            // The row limit is appended on each call, so the cached text does not hold a count.
            return fSql + Const.DROP_NUM;

        }

        [System.Xml.Serialization.XmlIgnore]
        public object Tag
        {
            get
            {
                return ID;
            }
        }

        public string ForeignSql(DataRow dr)
        {
            return ForeignSql("");
        }

        public string ForeignSql(string value)
        {
            return "";
        }

        [System.Xml.Serialization.XmlIgnore]
        public string PermisTypeName
        {
            get
            {
                string s = string.Empty;
                foreach (PermisType r in Enums.PermisTypes)
                    s += (PermisType & (int)r) > 0 ? "1" : "0";
                return s;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Table Table
        {
            get
            {
                return _table;
            }
            set
            {
                _table = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsInt
        {
            // && binds tighter than ||, so the column counts as integer when it is a status with a
            // StatusId, or a decimal with zero precision.
            get { return DataType == DataType.Status && StatusId != 0 || DataType == DataType.Decimal && Precision == 0; }
        }

        private Table _table;

        private Table foreignTable;
        [System.Xml.Serialization.XmlIgnore]
        public Table ForeignTable
        {
            get
            {
                // Resolved on first read and kept; Reset does not clear it, so a changed FkId is
                // not picked up by this instance.
                if (foreignTable == null) foreignTable = Func.UI.FM.Tables[FkId];
                return foreignTable;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsForeign
        {
            get { return InputType == InputType.ForeignKey; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsFKMulti
        {
            get { return InputType == InputType.ForeignKey && HasProp(Normetro.Frame.Common.PropType.Multi); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsFKSingle
        {
            get { return InputType == InputType.ForeignKey && !HasProp(Normetro.Frame.Common.PropType.Multi); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsMapping
        {
            // A ';' counts only when something comes before it, so a name that starts with ';' is
            // not treated as mapped.
            get { return ColumnName.IndexOf(';') > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsDefault
        {
            // True when ColumnName exactly matches a FieldType member name; AddColumn then uses
            // the fixed system-column definitions.
            get { return Enum.IsDefined(typeof(FieldType), ColumnName); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsComboBox
        {
            // All three must hold: a foreign key, the ListEdit permission, and a ComboBox control.
            get { return IsForeign && HasPermis(Normetro.Frame.Common.PermisType.ListEdit) && ControlType == ControlType.ComboBox; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsStatus
        {
            get { return InputType == InputType.Status && StatusId != 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsEnum
        {
            get { return InputType == InputType.Enum; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsCheck
        {
            get { return DataType == DataType.Boolean && Rows == 1; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsDocNo
        {
            get { return InputType == InputType.DocNo && DocNo != ""; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsLineEnd
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.LineEnd) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsLineBeg
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.LineBeg) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsSearchDisp
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.SearchDisp) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsInsertDisp
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.InsertDisp) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsInsertEdit
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.InsertEdit) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModifyDisp
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.ModifyDisp) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModifyEdit
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.ModifyEdit) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsListDisp
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.ListDisp) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsListEdit
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.ListEdit) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsUnique
        {

            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.Unique) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsLetter
        {
            get { return (PermisType & (int)Normetro.Frame.Common.PermisType.Letter) > 0; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsReadOnly
        {
            // Any non-empty SummaryExpr makes the column read-only, because its value is computed.
            get { return !Func.IsNull(SummaryExpr); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsListView
        {
            get { return ControlType == ControlType.ListView; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsReal
        {
            get
            {
                // Columns with these input types, or with a Button control, do not count as real
                // columns.
                return
                    InputType != InputType.Others &&
                    InputType != InputType.SubItem &&
                    InputType != InputType.Custom &&
                    ControlType != ControlType.Button;
            }
        }

        /// <summary>
        /// A flag is subtracted only when HasProp reports it, so removing an absent flag leaves
        /// PropType unchanged.
        /// </summary>
        public void DelProp(params PropType[] types)
        {
            foreach (PropType t in types)
            {
                if (HasProp(t)) PropType -= (int)t;
            }
        }

        /// <summary>
        /// Every flag given must be present. With no arguments the result is true unless PermisType
        /// is negative.
        /// </summary>
        public bool HasPermis(params PermisType[] types)
        {
            bool b = true;
            if (PermisType < 0) return false;
            foreach (PermisType t in types)
                b &= (PermisType & (int)t) > 0;
            return b;
        }

        public void DelPermis(params PermisType[] types)
        {
            foreach (PermisType t in types)
            {
                if (HasPermis(t)) PermisType -= (int)t;
            }
        }

        /// <summary>
        /// A flag is added only when missing, so calling twice does not add its value twice.
        /// </summary>
        public void AddPermis(params PermisType[] types)
        {
            foreach (PermisType t in types)
            {
                if (!HasPermis(t)) PermisType += (int)t;
            }
        }

        #region prop

        [System.Xml.Serialization.XmlIgnore]
        public bool Horizontal
        {
            get { return HasProp(Normetro.Frame.Common.PropType.Horizontal); }
            set { SetProp(Normetro.Frame.Common.PropType.Horizontal, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool LabelColon
        {
            get { return HasProp(Normetro.Frame.Common.PropType.LabelColon); }
            set { SetProp(Normetro.Frame.Common.PropType.LabelColon, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool LabelShow
        {
            get { return HasProp(Normetro.Frame.Common.PropType.LabelShow); }
            set { SetProp(Normetro.Frame.Common.PropType.LabelShow, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool Multi
        {
            get { return HasProp(Normetro.Frame.Common.PropType.Multi); }
            set { SetProp(Normetro.Frame.Common.PropType.Multi, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool TmpSql
        {
            get { return HasProp(Normetro.Frame.Common.PropType.TmpSql); }
            set { SetProp(Normetro.Frame.Common.PropType.TmpSql, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool Required
        {
            get { return HasProp(Normetro.Frame.Common.PropType.Required); }
            set { SetProp(Normetro.Frame.Common.PropType.Required, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ProcAlways
        {
            get { return HasProp(Normetro.Frame.Common.PropType.ProcAlways); }
            set { SetProp(Normetro.Frame.Common.PropType.ProcAlways, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ProcCheck
        {
            get { return HasProp(Normetro.Frame.Common.PropType.ProcCheck); }
            set { SetProp(Normetro.Frame.Common.PropType.ProcCheck, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ProcClose
        {
            get { return HasProp(Normetro.Frame.Common.PropType.ProcClose); }
            set { SetProp(Normetro.Frame.Common.PropType.ProcClose, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool ProcSave
        {
            get { return HasProp(Normetro.Frame.Common.PropType.ProcSave); }
            set { SetProp(Normetro.Frame.Common.PropType.ProcSave, value); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool NoDrop
        {
            get { return HasProp(Normetro.Frame.Common.PropType.NoDrop); }
            set { SetProp(Normetro.Frame.Common.PropType.NoDrop, value); }
        }

        public bool IsScan
        {
            // DocNo columns count as scan columns even without the Scan property.
            get { return HasProp(Normetro.Frame.Common.PropType.Scan) || IsDocNo; }
          
        }

        /// <summary>
        /// Unlike HasPermis, there is no negative-value guard here; with no arguments the result is
        /// true.
        /// </summary>
        public bool HasProp(params PropType[] types)
        {
            bool b = true;
            foreach (PropType t in types)
                b &= (PropType & (int)t) > 0;
            return b;
        }

        public void SetProp(PropType type, bool value)
        {
            // Setting uses OR so it can be repeated; clearing subtracts only when the flag is
            // present, which keeps the other bits intact.
            if (value) PropType |= (int)type;
            else if (HasProp(type)) PropType -= (int)type;
        }

        public void SetPermis(PermisType type, bool value)
        {
            if (value) PermisType |= (int)type;
            else if (HasPermis(type)) PermisType -= (int)type;
        }

        #endregion

        [System.Xml.Serialization.XmlIgnore]
        public bool TypeErr
        {
            // Compares the runtime type name minus its first character with the ControlType name,
            // so a subclass must be named one character followed by its control type to pass.
            get { return GetType().Name.Substring(1) != ControlType.ToString(); }
        }

        private Column _mappingCol;
        [System.Xml.Serialization.XmlIgnore]
        public Column MappingCol
        {
            get
            {
                // For ColumnName "MAIN;SUB", finds column MAIN in this table, then column SUB in
                // MAIN's foreign table, and caches that column.
                if (_mappingCol == null && IsMapping)
                {
                    int i = ColumnName.LastIndexOf(';');
                    string jl_mainName = ColumnName.Substring(0, i);
                    string jl_subName = ColumnName.Substring(i + 1);
                    _mappingCol = Table[jl_mainName].ForeignTable[jl_subName];
                }
                return _mappingCol;
            }
        }

        private string _impColumn;
        [System.Xml.Serialization.XmlIgnore]
        public string ImpColumn
        {
            get
            {
                if (_impColumn == null)
                {
                    // Gives the staging-table column for import. Foreign keys take the type of the
                    // foreign display-key column, since display text is imported rather than IDs.
                    if (IsForeign) _impColumn = string.Format(@"""{0}"" {1}", ColumnName, ForeignTable.DispKeyCol.AddColumnType);
                    else if (IsMapping) _impColumn = MappingCol.ImpColumn.Insert(1, ColumnName.Split(';')[0] + "_");
                    else if (IsStatus) _impColumn = string.Format(@"""{0}"" NVARCHAR2(50)", ColumnName);//状态导入
                    else if (DataType == DataType.Boolean) _impColumn = string.Format(@"""{0}"" NVARCHAR2(1)", ColumnName);
                    else _impColumn = AddColumn;
                }
                return this._impColumn;
            }
        }

        private string _impSql;
        [System.Xml.Serialization.XmlIgnore]
        public string ImpSql
        {
            get
            {
                // Builds the PL/SQL step that turns the staged value g.<column> into the variable
                // v_<column>, and caches it.
                if (_impSql == null)
                {
                    if (IsForeign && !Multi)
                    {
                        Table t = ForeignTable;
                        string cascade = "";
                        // The cascade filter is added only for ATTRIB columns whose filter has no
                        // unresolved '$' placeholders.
                        if (IsAttrib && !Func.IsNull(CascadeFilter) && !CascadeFilter.Contains("$")) cascade = " AND " + CascadeFilter;
                        // Takes the smallest matching ID by the foreign table's import key, then
                        // raises GETERR when a non-empty input found no row; empty input leaves
                        // the variable null.
                        _impSql = string.Format("SELECT MIN(ID) INTO v_{4} FROM {0} WHERE {1} {2} AND {3}=g.{4};\r\n" +
                            "IF v_{4} IS NULL AND LENGTH(g.{4})>0 THEN\r\nGETERR('{5}('||g.{4}||')不存在或已作废');\r\nEND IF;"
                            , t.AliasName, t.CIDFilter, cascade, t.ImportKeyName, ColumnName, DispName);
                    }
                    else if (IsDocNo) _impSql = string.Format("v_{0} := nvl(g.{0}, GET_SEQNO('{1}',{2}));", ColumnName, DocNo, Func.UI.CID);
                    else if (DataType == DataType.Boolean)
                        _impSql = string.Format("select DECODE(g.{0},'是',1,0) into v_{0} from dual;", ColumnName);
                    else if (DataType == DataType.Status)
                    {
                        if (Multi && this.ControlType == ControlType.CheckBox) //状态多选
                        {
                            _impSql = string.Format("v_{0} := g.{0};", ColumnName);
                        }
                        else
                        {
                            string values = "";
                            foreach (StatusDt sdt in Status.Children)
                                values += ",'" + sdt.StatusName + "'," + sdt.StatusValue;
                            // An odd trailing argument acts as DECODE's default. Statuses 'A'=1
                            // and 'B'=2 on a column that is not required give
                            // DECODE(g.COL,'A',1,'B',2,0); required columns get null for names
                            // that do not match.
                            if (!Required) values += ",0";
                            _impSql = string.Format("select DECODE(g.{0}{1}) into v_{0} from dual;", ColumnName, values);
                        }
                    }
                    else _impSql = string.Format("v_{0} := g.{0};", ColumnName);
                }
                return _impSql;
            }
        }

        public bool IsAttrib
        {
            // Removes every "ATTRIB" from the name and requires the rest to pass Func.IsDigital,
            // as in "ATTRIB12".
            get { return ColumnName.StartsWith("ATTRIB") && Func.IsDigital(ColumnName.Replace("ATTRIB", "")); }
        }

        private string _addColumnType;
        [System.Xml.Serialization.XmlIgnore]
        public string AddColumnType
        {
            get
            {
                // Maps the data type to an Oracle column type and caches it; data types with no
                // case get an empty string.
                if (_addColumnType == null)
                {
                    string t = "";
                    switch (DataType)
                    {
                        case DataType.Boolean:
                            t = "NUMBER(1)"; break;
                        case DataType.DateTime:
                            // Short dates are stored as eight-digit numbers. Long dates, and
                            // custom formats longer than ten characters, use DATE; other formats
                            // use a number as wide as the format, so "yyyyMM" gives NUMBER(6).
                            if (DateTimeFormat == DateTimeFormat.Short) t = "NUMBER(8)";
                            else if (DateTimeFormat == DateTimeFormat.Long || (DateTimeFormat == DateTimeFormat.Custom && CustomFormat.Length > 10)) t = "DATE";
                            else t = "NUMBER(" + CustomFormat.Length + ")";
                            break;
                        case DataType.Decimal:
                            // Twelve integer digits are added to the scale, so Precision 2 gives
                            // NUMBER(14,2).
                            if (Precision == 0) t = "NUMBER(10)";
                            else t = "NUMBER(" + (Precision + 12) + "," + Precision + ")";
                            break;
                        case DataType.Guid:
                            if (IsFKMulti) t = "CLOB";
                            else t = "NUMBER(10)";
                            break;
                        case DataType.Status:
                            t = "NUMBER(10)"; break;
                        case DataType.String:
                            // A negative precision or a multi-valued foreign key needs CLOB; zero
                            // precision falls back to 50 characters.
                            if ( Precision < 0 || IsFKMulti) t = "CLOB";
                            else if (Precision == 0) t = "NVARCHAR2(50)";
                            else t = "NVARCHAR2(" + Precision + ")";
                            break;
                    }
                    _addColumnType = t;
                }
                return this._addColumnType;
            }
        }

        private string _addColumn;
        public string AddColumn
        {
            get
            {
                if (_addColumn == null)
                {
                    // System columns get fixed definitions: names ending in TIME default to
                    // SYSDATE, names ending in ID default to 1, and any other system name produces
                    // the ISDEL flag column.
                    if (IsDefault)
                    {
                        if (ColumnName.EndsWith("TIME")) _addColumn = string.Format(@"""{0}"" DATE DEFAULT SYSDATE NOT NULL ENABLE", ColumnName);
                        else if (ColumnName.EndsWith("ID")) _addColumn = string.Format(@"""{0}"" NUMBER(10) DEFAULT 1 NOT NULL ENABLE", ColumnName);
                        else _addColumn = @"""ISDEL"" NUMBER(1) DEFAULT 0 NOT NULL ENABLE";
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(SummaryExpr))
                        {
                            // Numeric types take ControlText as a bare literal, while other types
                            // quote it through Func.Quot.
                            var def = AddColumnType.StartsWith("NUMBER") ? ControlText : Func.Quot(ControlText);
                            def = "DEFAULT " + def;
                            // The default is dropped when ControlText is empty, and for foreign
                            // keys and date-times. A Decimal with Precision 0 and ControlText "5"
                            // gives "\"QTY\" NUMBER(10) DEFAULT 5 " followed by any NOT NULL part.
                            def = ControlText.Length > 0 && !IsForeign && DataType != DataType.DateTime ? def : "";
                            // Document-number input forces NOT NULL even when Required is off.
                            string notnull = Required || InputType == InputType.DocNo ? "NOT NULL ENABLE" : "";
                            _addColumn = string.Format(@"""{0}"" {1} {2} {3}", ColumnName, AddColumnType, def, notnull);
                        }
                        else _addColumn = string.Format(@"""{0}"" {1} AS ({2})", ColumnName, AddColumnType, SummaryExpr);
                    }
                }
                return _addColumn;
            }
        }

        /// <summary>
        /// The base class leaves the control alone and returns itself so calls can be chained;
        /// subclasses can override it.
        /// </summary>
        public virtual Column SetControl(object control)
        {
            return this;
        }
        public virtual object SetSearch()
        {// 没有默认值
            ControlText = string.Empty;
            return null;
        }
        public virtual Column SetEditor()
        {
            return this;
        }

        public object GetValue(object control)
        {
            // Reads the control's Text through Func.GetValue whatever the column type is.
            return Func.GetValue(control, "Text");
        }


        #region state
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSingleFile { get { return ControlType == ControlType.ListView && !Multi; } }
        #endregion
        #region status
        private Status _status;
        [System.Xml.Serialization.XmlIgnore]
        public Status Status
        {
            get
            {
                // Resolved once from the status registry by StatusId and kept for later StatusSql
                // and ImpSql builds.
                if (_status == null)
                    _status = Func.UI.FM.Statuses[StatusId];
                return _status;
            }
        }

        private string _statusSql;
        [System.Xml.Serialization.XmlIgnore]
        public string StatusSql
        {
            get
            {
                if (_statusSql == null)
                {
                    // Multi-select checkbox statuses are selected raw with their alias, since a
                    // combined value cannot be decoded one to one.
                    if (Multi && this.ControlType == ControlType.CheckBox) //状态多选
                    {
                        _statusSql = FullName + " " + DispName;
                    }
                    else
                    {
                        // Maps each stored value to its name. Values 1 'A' and 2 'B' on T.S give
                        // "DECODE(T.S,1,'A',2,'B') " plus DispName as the alias; values not in the
                        // list decode to null.
                        _statusSql = "DECODE(" + FullName;
                        foreach (StatusDt dt in Status.Children)
                            _statusSql += "," + dt.StatusValue + ",'" + dt.StatusName + "'";
                        _statusSql += ") " + DispName;
                    }

                }
                return _statusSql;
            }
        }

        private int _fieldInfo;

        [System.Xml.Serialization.XmlIgnore]
        public int FieldInfo
        {
            get
            {
                // Zero means not yet computed; every branch sets 1 or 2, so the result is computed
                // only once.
                if (_fieldInfo == 0)
                {
                    // Compares with "DECODE", as StatusSql writes it.
                    // Single-choice statuses therefore give 2 here.
                    if (IsStatus) _fieldInfo = StatusSql.Contains("DECODE") ? 2 : 1; //不用decode是增加状态
                    else if (DataType == DataType.Boolean) _fieldInfo = 2;
                    else _fieldInfo = DataType == DataType.Decimal ? 1 : 2;
                }
                return _fieldInfo;
            }
        }
        #endregion

        [System.Xml.Serialization.XmlIgnore]
        public string FormatString
        {
            get
            {
                // Short and Time formats are fixed; every other format uses CustomFormat, or a
                // full date-time pattern when that is empty.
                switch (DateTimeFormat)
                {
                    case DateTimeFormat.Short: return "yyyy-MM-dd";
                    case DateTimeFormat.Time: return "HH:mm:ss";
                    default: return Func.IsNull(CustomFormat) ? "yyyy-MM-dd HH:mm:ss" : CustomFormat;
                }
            }
        }

        /// <summary>
        /// Copies every stored field but not Table or any cached string, so the copy's Table stays
        /// null until set, and its lookups and SQL are built again on first use.
        /// </summary>
        public Column Copy()
        {
            return new Column()
            {
                ID = ID,
                OrgId = OrgId,
                ColId = ColId,
                ColumnName = ColumnName,
                DispName = DispName,
                TableId = TableId,
                FullName = FullName,
                Memo = Memo,
                InputType = InputType,
                DocNo = DocNo,
                StatusId = StatusId,
                Filter = Filter,
                FkId = FkId,
                JoinType = JoinType,
                RefType = RefType,
                CascadeFilter = CascadeFilter,
                AttribsFilter = AttribsFilter,
                PermisType = PermisType,
                PropType = PropType,
                ControlType = ControlType,
                DataType = DataType,
                Precision = Precision,
                SelectType = SelectType,
                LabelText = LabelText,
                LabelWidth = LabelWidth,
                ControlText = ControlText,
                ControlWidth = ControlWidth,
                DateTimeFormat = DateTimeFormat,
                CustomFormat = CustomFormat,
                Rows = Rows,
                Process = Process,
                ColSpan = ColSpan,
                RowSpan = RowSpan,
                ColWidth = ColWidth,
                RealName = RealName,
                SummaryExpr = SummaryExpr,
                AggrType = AggrType,
                IsGroup = IsGroup,
                OrientType = OrientType,
                SortId = SortId,
                PermisType_Orig = PermisType_Orig,
                SummaryCub = SummaryCub,
                SummaryXls = SummaryXls,
                IsCopy = true,
            };
        }

        [System.Xml.Serialization.XmlIgnore]
        public string NumberFormat
        {
            get
            {
                if (string.IsNullOrEmpty(CustomFormat))
                {
                    // Precision 3 gives "0.000"; a non-empty CustomFormat takes over whatever
                    // Precision holds.
                    if (Precision == 0) return "0";
                    else return "0." + new string('0', Precision);
                }
                else
                    return CustomFormat;
            }
        }

        /// <summary>
        /// Builds a select item for expression s under alias f. Statuses reuse StatusSql with the
        /// display-name alias turned into "AS f". Booleans decode 1 and 0 to 是 and 否, and other
        /// columns are simply aliased.
        /// </summary>
        public string Decode(string s, string f)
        {
            if (IsStatus)
            {
                string sql = StatusSql.Replace(" " + DispName, " AS " + f);
                // Mapping and TmpSql columns compute their value elsewhere, so s takes the place
                // of FullName as DECODE's input; the multi-checkbox form has no DECODE to replace.
                if (IsMapping || HasProp(Normetro.Frame.Common.PropType.TmpSql)) sql = sql.Replace("DECODE(" + FullName, "DECODE(" + s);
                return sql;
            }
            else if (DataType == DataType.Boolean)
                return "DECODE(" + s + ",1,'是',0,'否') AS " + f;
            else
                return s + " AS " + f;
        }

        /// <summary>
        /// 日期展示框，动态字段使用的格式
        /// </summary>
        public string DTFMT
        {
            get
            {
                // Only the Custom format uses CustomFormat; every other format, Short and Long
                // included, gives the eight-digit date pattern.
                if (DateTimeFormat == DateTimeFormat.Custom) return CustomFormat;
                return "yyyyMMdd";
            }
        }
    }
}
