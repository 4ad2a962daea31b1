using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// Builder.Math — the calculation engine is a nested type of Builder, so that `Math` means it only
    /// inside Builder's own code (Builder.Commands.cs: new Math { TagTable, DB }.RunCalcs(...)). As a top-level
    /// type in Normetro.Frame.Common it would make every `Math.X` in files importing both System and
    /// Normetro.Frame.Common ambiguous (CS0104). Builder code that calls System.Math members
    /// (Builder.List Ceiling, Builder.EditForm Abs, Builder_Busin Round) reaches them through the forwarders.
    /// </summary>
    public partial class Builder
    {
        /// <summary>
        /// 计算引擎：把表的计算规则（TableCache）逐条作用到 TagTable 的行上。
        /// A rule writes its result into ColumnName for the rows that match its Filter (DataTable.Select
        /// syntax, empty = all rows):
        ///  - Expr "select ..." is SQL run once per row through DB, with named binds :COLUMN taken from the row;
        ///  - any other Expr is a DataColumn expression over the row (e.g. "IIF(QTY>0, FPRICE*QTY, 0)");
        ///  - then the rule's Childs run, in order.
        /// Inside Builder `Math.X` binds to this class; the static members at the end forward to System.Math.
        /// </summary>
        public class Math
        {
            public DataTable TagTable;
            public IDataProvider DB;

            public void RunCalcs(IEnumerable<CalcRule> rules)
            {
                if (rules == null || TagTable == null) return;
                foreach (CalcRule rule in rules)
                    RunCalc(rule);
            }

            public void RunCalc(CalcRule rule)
            {
                if (!string.IsNullOrEmpty(rule.Expr) && !string.IsNullOrEmpty(rule.ColumnName))
                {
                    if (Regex.IsMatch(rule.Expr, @"^\s*select\s", RegexOptions.IgnoreCase))
                        RunSql(rule);
                    else
                        RunExpr(rule);
                }
                RunCalcs(rule.Childs);
            }

            private DataRow[] Rows(CalcRule rule)
            {
                return string.IsNullOrEmpty(rule.Filter) ? TagTable.Select() : TagTable.Select(rule.Filter);
            }

            private DataColumn Target(CalcRule rule, Type type)
            {
                DataColumn col = TagTable.Columns[rule.ColumnName];
                if (col == null)
                    col = TagTable.Columns.Add(rule.ColumnName, type);
                else if (col.Expression != "")
                    Func.ThrowExp("计算规则 " + rule.ID + "：字段 " + rule.ColumnName + " 是表达式字段，不能赋值");
                col.ReadOnly = false;
                return col;
            }

            private void RunExpr(CalcRule rule)
            {
                // A temporary expression column evaluates the formula for every row; the values are then
                // copied into the target column of the matching rows.
                string tmp = "__calc" + Guid.NewGuid().ToString("N");
                DataColumn calc = TagTable.Columns.Add(tmp, typeof(object), rule.Expr);
                try
                {
                    DataRow[] rows = Rows(rule);
                    object[] values = new object[rows.Length];
                    for (int i = 0; i < rows.Length; i++)
                        values[i] = rows[i][calc];
                    TagTable.Columns.Remove(calc);
                    calc = null;
                    Type type = typeof(decimal);
                    foreach (object v in values)
                        if (v != null && v != DBNull.Value) { type = v.GetType(); break; }
                    DataColumn col = Target(rule, type);
                    for (int i = 0; i < rows.Length; i++)
                        rows[i][col] = values[i] ?? DBNull.Value;
                }
                finally
                {
                    if (calc != null) TagTable.Columns.Remove(calc);
                }
            }

            private void RunSql(CalcRule rule)
            {
                List<string> names = new List<string>();
                string sql = BindNames(rule.Expr, names);
                DataRow[] rows = Rows(rule);
                DataColumn col = Target(rule, typeof(string));
                foreach (DataRow r in rows)
                {
                    object[] args = new object[names.Count];
                    for (int i = 0; i < names.Count; i++)
                        args[i] = r[names[i]];
                    string v = DB.ExecuteScalarStr(sql, args);
                    r[col] = string.IsNullOrEmpty(v) ? (object)DBNull.Value : v;
                }
            }

            /// <summary>
            /// Turns named binds (:STYLEID) into positional ones (:1, :2 ...) and lists the names; text in
            /// quotes (e.g. 'hh24:mi:ss') is left alone.
            /// </summary>
            internal static string BindNames(string sql, List<string> names)
            {
                string[] parts = sql.Split('\'');
                for (int p = 0; p < parts.Length; p += 2)
                {
                    parts[p] = Regex.Replace(parts[p], @":([A-Za-z_][A-Za-z0-9_]*)", m =>
                    {
                        names.Add(m.Groups[1].Value);
                        return ":" + names.Count;
                    });
                }
                return string.Join("'", parts);
            }

            #region System.Math 转发（供 Builder 内的代码使用）

            public const double PI = System.Math.PI;
            public const double E = System.Math.E;

            public static int Abs(int value) { return System.Math.Abs(value); }
            public static long Abs(long value) { return System.Math.Abs(value); }
            public static decimal Abs(decimal value) { return System.Math.Abs(value); }
            public static double Abs(double value) { return System.Math.Abs(value); }
            public static float Abs(float value) { return System.Math.Abs(value); }

            public static decimal Round(decimal d) { return System.Math.Round(d); }
            public static decimal Round(decimal d, int decimals) { return System.Math.Round(d, decimals); }
            public static decimal Round(decimal d, MidpointRounding mode) { return System.Math.Round(d, mode); }
            public static decimal Round(decimal d, int decimals, MidpointRounding mode) { return System.Math.Round(d, decimals, mode); }
            public static double Round(double a) { return System.Math.Round(a); }
            public static double Round(double value, int digits) { return System.Math.Round(value, digits); }
            public static double Round(double value, MidpointRounding mode) { return System.Math.Round(value, mode); }
            public static double Round(double value, int digits, MidpointRounding mode) { return System.Math.Round(value, digits, mode); }

            public static decimal Ceiling(decimal d) { return System.Math.Ceiling(d); }
            public static double Ceiling(double a) { return System.Math.Ceiling(a); }
            public static decimal Floor(decimal d) { return System.Math.Floor(d); }
            public static double Floor(double d) { return System.Math.Floor(d); }
            public static decimal Truncate(decimal d) { return System.Math.Truncate(d); }
            public static double Truncate(double d) { return System.Math.Truncate(d); }

            public static int Max(int a, int b) { return System.Math.Max(a, b); }
            public static long Max(long a, long b) { return System.Math.Max(a, b); }
            public static decimal Max(decimal a, decimal b) { return System.Math.Max(a, b); }
            public static double Max(double a, double b) { return System.Math.Max(a, b); }
            public static float Max(float a, float b) { return System.Math.Max(a, b); }
            public static int Min(int a, int b) { return System.Math.Min(a, b); }
            public static long Min(long a, long b) { return System.Math.Min(a, b); }
            public static decimal Min(decimal a, decimal b) { return System.Math.Min(a, b); }
            public static double Min(double a, double b) { return System.Math.Min(a, b); }
            public static float Min(float a, float b) { return System.Math.Min(a, b); }

            public static int Sign(int value) { return System.Math.Sign(value); }
            public static int Sign(decimal value) { return System.Math.Sign(value); }
            public static int Sign(double value) { return System.Math.Sign(value); }
            public static double Pow(double x, double y) { return System.Math.Pow(x, y); }
            public static double Sqrt(double d) { return System.Math.Sqrt(d); }
            public static double Log10(double d) { return System.Math.Log10(d); }

            #endregion
        }
    }
}
