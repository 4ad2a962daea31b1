// Stand-in for Oracle ODP.NET unmanaged (Oracle.DataAccess.Client; no package): helpers that map
// the Oracle connection string to Npgsql's form, find the :name / :1 bind placeholders, and rewrite
// the few Oracle forms PostgreSQL lacks (sysdate, systimestamp, nvl, "from dual", rownum, minus,
// alias-less subqueries, PL/SQL type names). String literals, quoted names and comments are left
// untouched.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.DataAccess.Client
{
    internal static class OracleDialect
    {
        static readonly RegexOptions O = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// "Data Source=(DESCRIPTION=...(HOST=h)(PORT=p)...(SERVICE_NAME=s));User Id=u;Password=w" (or
        /// host[:port]/service) becomes "Host=h;Port=p;Database=s;Username=u;Password=w". Oracle's
        /// default port 1521 becomes PostgreSQL's 5432. A string that already names Host= is kept.
        /// </summary>
        public static string ToNpgsql(string cs)
        {
            if (string.IsNullOrEmpty(cs)) return cs;
            if (Regex.IsMatch(cs, @"(^|;)\s*(Host|Server)\s*=", O)) return cs;
            string ds = "", user = "", pwd = "";
            foreach (string part in SplitTopLevel(cs))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().Replace(" ", "").ToUpperInvariant();
                string val = part.Substring(eq + 1).Trim();
                if (key == "DATASOURCE") ds = val;
                else if (key == "USERID") user = val;
                else if (key == "PASSWORD") pwd = val;
            }
            string host = "127.0.0.1", port = "5432", db = ds;
            if (ds.StartsWith("("))
            {
                Match h = Regex.Match(ds, @"\(\s*HOST\s*=\s*([^)\s]+)\s*\)", O);
                Match p = Regex.Match(ds, @"\(\s*PORT\s*=\s*(\d+)\s*\)", O);
                Match s = Regex.Match(ds, @"\(\s*(?:SERVICE_NAME|SID)\s*=\s*([^)\s]+)\s*\)", O);
                if (h.Success) host = h.Groups[1].Value;
                if (p.Success) port = p.Groups[1].Value;
                db = s.Success ? s.Groups[1].Value : "";
            }
            else if (ds.Contains("/"))
            {
                Match m = Regex.Match(ds, @"^/*([^:/]+)(?::(\d+))?/(.+)$");
                if (m.Success)
                {
                    host = m.Groups[1].Value;
                    if (m.Groups[2].Success) port = m.Groups[2].Value;
                    db = m.Groups[3].Value;
                }
            }
            if (port == "1521") port = "5432";
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Host={0};Port={1};", host, port);
            if (db.Length > 0) sb.AppendFormat("Database={0};", db);
            sb.AppendFormat("Username={0};Password={1};", user, pwd);
            return sb.ToString();
        }

        private static IEnumerable<string> SplitTopLevel(string cs)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < cs.Length; i++)
            {
                if (cs[i] == '(') depth++;
                else if (cs[i] == ')') depth--;
                else if (cs[i] == ';' && depth == 0) { yield return cs.Substring(start, i - start); start = i + 1; }
            }
            if (start < cs.Length) yield return cs.Substring(start);
        }

        /// <summary>A bind placeholder found in the text.</summary>
        public class Placeholder
        {
            public int Start, Length;
            public string Name;
        }

        /// <summary>
        /// Finds :name and :1 placeholders outside literals, quoted names and comments; "::" casts and
        /// ":=" assignments are not placeholders. The text between them is passed through rewrite.
        /// </summary>
        public static string Rewrite(string sql, Func<string, string> rewrite, Func<Placeholder, string> bind)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder code = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int end = -1;
                if (c == '\'') end = Skip(sql, i, "'");
                else if (c == '"') end = Skip(sql, i, "\"");
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { end = sql.IndexOf('\n', i); if (end < 0) end = sql.Length; }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); end = end < 0 ? sql.Length : end + 2; }
                else if (c == ':' && i + 1 < sql.Length && (char.IsLetterOrDigit(sql[i + 1]) || sql[i + 1] == '_')
                    && (i == 0 || sql[i - 1] != ':'))
                {
                    int j = i + 1;
                    while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '$' || sql[j] == '#')) j++;
                    sb.Append(rewrite(code.ToString())); code.Length = 0;
                    sb.Append(bind(new Placeholder { Start = i, Length = j - i, Name = sql.Substring(i + 1, j - i - 1) }));
                    i = j;
                    continue;
                }
                if (end >= 0)
                {
                    sb.Append(rewrite(code.ToString())); code.Length = 0;
                    sb.Append(sql, i, end - i);
                    i = end;
                    continue;
                }
                code.Append(c);
                i++;
            }
            sb.Append(rewrite(code.ToString()));
            return sb.ToString();
        }

        private static int Skip(string sql, int i, string q)
        {
            int j = i + 1;
            while (j < sql.Length)
            {
                if (sql[j] == q[0])
                {
                    if (j + 1 < sql.Length && sql[j + 1] == q[0]) { j += 2; continue; }
                    return j + 1;
                }
                j++;
            }
            return sql.Length;
        }

        /// <summary>
        /// The text with the contents of literals and quoted names replaced by 'x' (quotes kept) and
        /// comments by blanks, same length, so that patterns and brackets can be found on it.
        /// </summary>
        static string Mask(string sql)
        {
            char[] m = sql.ToCharArray();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int end = -1, from = i;
                if (c == '\'' || c == '"') { end = Skip(sql, i, c.ToString()); from = i + 1; }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { end = sql.IndexOf('\n', i); if (end < 0) end = sql.Length; }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); end = end < 0 ? sql.Length : end + 2; }
                if (end < 0) { i++; continue; }
                bool quoted = from > i;
                for (int k = from; k < end; k++)
                    if (!(quoted && k == end - 1 && sql[k] == c)) m[k] = quoted ? 'x' : ' ';
                i = end;
            }
            return new string(m);
        }

        static readonly Regex RownumLimit = new Regex(@"\b(where|and)\s+rownum\s*(<=|<|=)\s*(:?[A-Za-z0-9_$#]+)(?=\s*(\)|;|\z))", O);
        static readonly Regex Rownum = new Regex(@"\brownum\b", O);
        static readonly Regex Minus = new Regex(@"\bminus\b", O);
        static readonly Regex NextWord = new Regex(@"\G\s*([A-Za-z_]\w*|\S|\z)", O);
        static readonly string[] AfterSubquery = { "", ")", ";", ",", "where", "order", "group", "having", "union", "minus", "intersect",
            "except", "limit", "offset", "fetch", "join", "left", "right", "inner", "full", "cross", "on", "connect", "start", "window", "for" };

        /// <summary>
        /// Oracle row forms PostgreSQL lacks, on the whole statement: "WHERE/AND ROWNUM &lt;= n" that ends
        /// its query level becomes "LIMIT n" (&lt; n: LIMIT (n)-1), any other ROWNUM becomes
        /// row_number() over (), MINUS becomes EXCEPT, and a FROM/JOIN subquery without an alias gets
        /// one (PostgreSQL 15 requires it).
        /// </summary>
        public static string Rowset(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            string m = Mask(sql);
            List<KeyValuePair<int, KeyValuePair<int, string>>> edits = new List<KeyValuePair<int, KeyValuePair<int, string>>>();
            Action<int, int, string> edit = (start, len, text) => edits.Add(new KeyValuePair<int, KeyValuePair<int, string>>(start, new KeyValuePair<int, string>(len, text)));
            List<int> taken = new List<int>();
            foreach (Match x in RownumLimit.Matches(m))
            {
                string op = x.Groups[2].Value, n = sql.Substring(x.Groups[3].Index, x.Groups[3].Length);
                if (op == "=" && n != "1") continue;
                edit(x.Index, x.Length, op == "<" ? "limit (" + n + ")-1" : op == "=" ? "limit 1" : "limit " + n);
                taken.Add(x.Index);
                taken.Add(x.Index + x.Length);
            }
            foreach (Match x in Rownum.Matches(m))
            {
                bool inside = false;
                for (int k = 0; k < taken.Count; k += 2) inside |= x.Index >= taken[k] && x.Index < taken[k + 1];
                if (!inside) edit(x.Index, x.Length, "row_number() over ()");
            }
            foreach (Match x in Minus.Matches(m)) edit(x.Index, x.Length, "except");
            // Subqueries in FROM / JOIN: remember at each '(' whether FROM or JOIN stands before it.
            Stack<bool> open = new Stack<bool>();
            int alias = 0;
            for (int i = 0; i < m.Length; i++)
            {
                if (m[i] == '(')
                {
                    int j = i - 1;
                    while (j >= 0 && char.IsWhiteSpace(m[j])) j--;
                    int e = j + 1;
                    while (j >= 0 && (char.IsLetterOrDigit(m[j]) || m[j] == '_')) j--;
                    string word = m.Substring(j + 1, e - j - 1).ToLowerInvariant();
                    open.Push(word == "from" || word == "join");
                }
                else if (m[i] == ')' && open.Count > 0 && open.Pop())
                {
                    string next = NextWord.Match(m, i + 1).Groups[1].Value.ToLowerInvariant();
                    if (Array.IndexOf(AfterSubquery, next) >= 0) edit(i + 1, 0, " ora_q" + (++alias));
                }
            }
            if (edits.Count == 0) return sql;
            edits.Sort((a, b) => b.Key.CompareTo(a.Key));
            StringBuilder sb = new StringBuilder(sql);
            foreach (var ed in edits) sb.Remove(ed.Key, ed.Value.Key).Insert(ed.Key, ed.Value.Value);
            return sb.ToString();
        }

        static readonly Regex SysDate = new Regex(@"\bsysdate\b(?!\s*\()", O);
        static readonly Regex SysTimestamp = new Regex(@"\bsystimestamp\b(?!\s*\()", O);
        static readonly Regex Nvl = new Regex(@"\bnvl\s*\(", O);
        static readonly Regex FromDual = new Regex(@"\s+from\s+dual\b", O);
        static readonly Regex Number = new Regex(@"\bnumber\b", O);
        static readonly Regex Varchar2 = new Regex(@"\bn?varchar2\b", O);
        static readonly Regex SysRefCursor = new Regex(@"\bsys_refcursor\b", O);

        /// <summary>Rewrites Oracle-only words in a piece of code text (no literals in it).</summary>
        public static string Code(string code, bool plsql)
        {
            code = SysDate.Replace(code, "localtimestamp(0)");
            code = SysTimestamp.Replace(code, "current_timestamp");
            code = Nvl.Replace(code, "coalesce(");
            code = FromDual.Replace(code, "");
            if (plsql)
            {
                code = Number.Replace(code, "numeric");
                code = Varchar2.Replace(code, "varchar");
                code = SysRefCursor.Replace(code, "refcursor");
            }
            return code;
        }

        /// <summary>True for an anonymous PL/SQL block (DECLARE ... / BEGIN ... END;).</summary>
        public static bool IsBlock(string sql)
        {
            return Regex.IsMatch(sql, @"^\s*(declare|begin)\b", O);
        }

        /// <summary>
        /// Values are sent as untyped text so that PostgreSQL converts them to whatever the context
        /// needs, as Oracle converts implicitly. Binary data stays binary.
        /// </summary>
        public static void Bind(Npgsql.NpgsqlParameter np, object value)
        {
            if (value is byte[])
            {
                np.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Bytea;
                np.Value = value;
                return;
            }
            np.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
            if (value == null || value is DBNull) np.Value = DBNull.Value;
            else if (value is DateTime) np.Value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            else if (value is bool) np.Value = (bool)value ? "1" : "0";
            else np.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The PL/pgSQL type of a block input, from the value's CLR type.</summary>
        public static string PgType(object value)
        {
            if (value is int || value is long || value is short || value is byte || value is bool) return "bigint";
            if (value is decimal || value is double || value is float) return "numeric";
            if (value is DateTime) return "timestamp";
            if (value is byte[]) return "bytea";
            return "text";
        }

        /// <summary>Oracle returns unquoted names in upper case, PostgreSQL in lower case.</summary>
        public static string ColumnName(string name)
        {
            return name == name.ToLowerInvariant() ? name.ToUpperInvariant() : name;
        }
    }
}
