/*
 * Caches each table's calculation rules for the whole process. A table's rules are loaded from the
 * server on first request and arranged into a tree of top rules with ordered child rules. One lock
 * guards both the lazy singleton and the per-table dictionary. Clear forces a reload on the next
 * request.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 表计算规则缓存：TableCache.Instance[tableId].Rule(n).Childs.
    /// A table's rules are read once from the server with SysCalcRule_Get(userId, tableId); each row is
    /// ID, PARENTID (0 = top rule), RULENO, COLUMNNAME, EXPR, FILTER, SORTID. Top rules are addressed by
    /// RULENO; their child rows (PARENTID = ID) are the calculations Math.RunCalcs performs, in SORTID order.
    /// </summary>
    public class TableCache
    {
        private static readonly object _lock = new object();
        private static TableCache _instance;
        private readonly Dictionary<int, CalcTable> _tables = new Dictionary<int, CalcTable>();

        public static TableCache Instance
        {
            get
            {
                // The same lock guards the singleton and table loading, so a table being loaded
                // blocks every other cache access until it finishes.
                lock (_lock)
                {
                    if (_instance == null) _instance = new TableCache();
                    return _instance;
                }
            }
        }

        public CalcTable this[int tableId]
        {
            get
            {
                lock (_lock)
                {
                    CalcTable t;
                    if (!_tables.TryGetValue(tableId, out t))
                    {
                        // Loading needs Func.UI and its DB to be set. If the query throws, nothing
                        // is cached and the next request tries again.
                        t = new CalcTable(tableId, Func.UI.DB.ExecuteDataTable("SysCalcRule_Get", Func.UI.UserId, tableId));
                        _tables.Add(tableId, t);
                    }
                    return t;
                }
            }
        }

        /// <summary>清空缓存（规则修改后重新读取）。</summary>
        public void Clear()
        {
            lock (_lock) _tables.Clear();
        }
    }

    /// <summary>一个表的计算规则。</summary>
    public class CalcTable
    {
        public int TableId;
        public List<CalcRule> Rules = new List<CalcRule>();

        public CalcTable(int tableId, DataTable dt)
        {
            TableId = tableId;
            Dictionary<int, CalcRule> all = new Dictionary<int, CalcRule>();
            List<CalcRule> list = new List<CalcRule>();
            foreach (DataRow dr in dt.Rows)
            {
                CalcRule r = new CalcRule(dr);
                all[r.ID] = r;
                list.Add(r);
            }
            // Rows are sorted by SortId, then ID, before linking, so Rules and every Childs list
            // keep that order. For example, IDs 7 and 6, both with SortId 1 and parent 5, become
            // Childs [6, 7] of rule 5.
            list.Sort((a, b) => a.SortId != b.SortId ? a.SortId.CompareTo(b.SortId) : a.ID.CompareTo(b.ID));
            foreach (CalcRule r in list)
            {
                CalcRule parent;
                // A row whose ParentId is 0 or names no loaded row becomes a top rule. Child
                // lookup uses all rows, so rules can nest more than one level.
                if (r.ParentId != 0 && all.TryGetValue(r.ParentId, out parent))
                    parent.Childs.Add(r);
                else
                    Rules.Add(r);
            }
        }

        public CalcRule Rule(int ruleNo)
        {
            // The first top rule with a matching number wins, and child rules are never searched.
            foreach (CalcRule r in Rules)
                if (r.RuleNo == ruleNo) return r;
            // An unknown number goes to Func.ThrowExp with the table and rule number; the null
            // after it is returned only if that call comes back.
            Func.ThrowExp("表 " + TableId + " 未定义计算规则 " + ruleNo);
            return null;
        }
    }

    /// <summary>一条计算规则及其下级规则。</summary>
    public class CalcRule
    {
        public int ID;
        public int ParentId;
        public int RuleNo;
        public string ColumnName;
        public string Expr;
        public string Filter;
        public int SortId;
        public List<CalcRule> Childs = new List<CalcRule>();

        public CalcRule() { }

        public CalcRule(DataRow dr)
        {
            ID = Func.ConvertInt(dr["ID"]);
            ParentId = Func.ConvertInt(dr["PARENTID"]);
            RuleNo = Func.ConvertInt(dr["RULENO"]);
            ColumnName = Func.ConvertStr(dr["COLUMNNAME"]);
            Expr = Func.ConvertStr(dr["EXPR"]);
            Filter = Func.ConvertStr(dr["FILTER"]);
            // SORTID is optional in the result set; when it is absent, every rule sorts as 0, and
            // ID then decides the order.
            SortId = dr.Table.Columns.Contains("SORTID") ? Func.ConvertInt(dr["SORTID"]) : 0;
        }
    }
}
