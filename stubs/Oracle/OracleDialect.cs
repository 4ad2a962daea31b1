// Stand-in for Oracle ODP.NET unmanaged (Oracle.DataAccess.Client; no package): helpers that map
// the Oracle connection string to Npgsql's form, find the :name / :1 bind placeholders, and rewrite
// the few Oracle forms PostgreSQL lacks (sysdate, systimestamp, nvl, "from dual", ||, rownum, minus,
// pivot, alias-less subqueries, PL/SQL type names). String literals, quoted names and comments are left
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
            sql = OuterJoins(Pivots(sql));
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

        static readonly Regex PivotWord = new Regex(@"\)\s*([A-Za-z_][\w$#]*)?\s*\bpivot\s*\(", O);
        static readonly Regex PivotSpec = new Regex(@"^\s*(\w+)\s*\(\s*([\w.]+)\s*\)\s+for\s+([\w.]+)\s+in\s*\((.*)\)\s*$", O | RegexOptions.Singleline);

        /// <summary>
        /// Oracle's "(SELECT c1, .., k, v FROM ..) a PIVOT(agg(v) FOR k IN (x1, ..))" becomes
        /// "(SELECT c1, .., agg(CASE WHEN k = x1 THEN v END) "x1", .. FROM (..) a GROUP BY c1, ..) a":
        /// the subquery's other columns (the last name of each select item) are the groups.
        /// </summary>
        static string Pivots(string sql)
        {
            while (true)
            {
                string m = Mask(sql);
                Match x = PivotWord.Match(m);
                if (!x.Success) return sql;
                int open = -1, close = Close(m, x.Index + x.Length - 1);
                for (int i = x.Index, d = 0; i >= 0 && open < 0; i--)
                    if (m[i] == ')') d++; else if (m[i] == '(' && --d == 0) open = i;
                Match spec = close < 0 ? Match.Empty : PivotSpec.Match(sql.Substring(x.Index + x.Length, close - x.Index - x.Length));
                string inner = open < 0 ? "" : sql.Substring(open + 1, x.Index - open - 1);
                Match list = Regex.Match(Mask(inner), @"^\s*select\s+(.*?)\s+from\s", O | RegexOptions.Singleline);
                if (!spec.Success || !list.Success) return sql;
                string alias = x.Groups[1].Success ? x.Groups[1].Value : "ora_pivot", agg = spec.Groups[1].Value, v = spec.Groups[2].Value,
                    k = Regex.Replace(spec.Groups[3].Value, @"^.*\.", ""), ins = spec.Groups[4].Value;
                List<string> groups = new List<string>(), cols = new List<string>();
                foreach (string item in Args(inner, Mask(inner), list.Groups[1].Index - 1, list.Groups[1].Index + list.Groups[1].Length))
                {
                    string name = Regex.Match(item.Trim(), @"\w+$").Value;
                    if (!name.Equals(k, StringComparison.OrdinalIgnoreCase) && !name.Equals(Regex.Replace(v, @"^.*\.", ""), StringComparison.OrdinalIgnoreCase)) groups.Add(name);
                }
                foreach (string val in Args(ins, Mask(ins), -1, ins.Length))
                    cols.Add(string.Format("{0}(CASE WHEN {1} = {2} THEN {3} END) \"{4}\"", agg, k, val.Trim(), v, val.Trim().Trim('\'')));
                string g = string.Join(", ", groups.ToArray());
                sql = sql.Substring(0, open) + "(SELECT " + g + ", " + string.Join(", ", cols.ToArray()) + " FROM (" + inner + ") " + alias
                    + " GROUP BY " + g + ") " + alias + sql.Substring(close + 1);
            }
        }

        static readonly Regex OuterMark = new Regex(@"\(\s*\+\s*\)", O);
        static readonly Regex OuterAlias = new Regex(@"([A-Za-z_][\w$#]*)\s*\.\s*[A-Za-z_][\w$#]*\s*\(\s*\+\s*\)", O);
        static readonly Regex ClauseWord = new Regex(@"\b(select|from|where|group|order|having|union|intersect|minus|except|connect|start)\b", O);
        static readonly Regex AndWord = new Regex(@"\band\b", O);

        /// <summary>
        /// Oracle's outer-join marker: in a query level "FROM a, b t1 WHERE ... AND t1.ID(+)=a.X", the
        /// tables whose columns carry (+) become "LEFT JOIN b t1 ON (t1.ID=a.X ...)" after the other
        /// FROM items (joined by CROSS JOIN, which is what the commas meant), and their conditions
        /// leave the WHERE (1=1 stands in). Innermost levels first; a level of another shape is left.
        /// </summary>
        public static string OuterJoins(string sql)
        {
            for (int guard = 0; guard < 100; guard++)
            {
                string m = Mask(sql);
                MatchCollection marks = OuterMark.Matches(m);
                if (marks.Count == 0) return sql;
                int[] depth = new int[m.Length + 1];
                for (int i = 0, d = 0; i < m.Length; i++)
                {
                    if (m[i] == ')') d--;
                    depth[i] = d;
                    if (m[i] == '(') d++;
                }
                Match x = null;
                foreach (Match k in marks) if (x == null || depth[k.Index] > depth[x.Index]) x = k;
                int lv = depth[x.Index], start = x.Index, end = x.Index;
                while (start > 0 && !(m[start - 1] == '(' && depth[start - 1] == lv - 1)) start--;
                while (end < m.Length && !(m[end] == ')' && depth[end] == lv - 1)) end++;
                // FROM and WHERE of this level before the marker, the WHERE's end after it.
                int from = -1, where = -1, whereEnd = end;
                foreach (Match w in ClauseWord.Matches(m.Substring(start, end - start)))
                {
                    int at = start + w.Index;
                    if (depth[at] != lv) continue;
                    string word = w.Value.ToLowerInvariant();
                    if (at < x.Index)
                    {
                        if (word == "from") { from = at; where = -1; }
                        else if (word == "where") where = at;
                        else if (word == "select") { from = -1; where = -1; }
                    }
                    else if (word != "select" && word != "from" && word != "where") { whereEnd = at; break; }
                }
                if (from < 0 || where < 0) return sql;
                int listStart = from + 4, condStart = where + 5;
                List<int[]> items = Split(m, depth, lv, listStart, where, ",", null);
                List<int[]> conds = Split(m, depth, lv, condStart, whereEnd, null, AndWord);
                Dictionary<string, List<string>> ons = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                List<int[]> gone = new List<int[]>();
                foreach (int[] c in conds)
                {
                    Match a = OuterAlias.Match(m, c[0], c[1] - c[0]);
                    if (!a.Success) continue;
                    string name = a.Groups[1].Value;
                    if (!ons.ContainsKey(name)) ons[name] = new List<string>();
                    ons[name].Add(OuterMark.Replace(sql.Substring(c[0], c[1] - c[0]).Trim(), ""));
                    gone.Add(c);
                }
                List<string> inner = new List<string>(), outer = new List<string>();
                foreach (int[] it in items)
                {
                    string text = sql.Substring(it[0], it[1] - it[0]).Trim();
                    Match last = Regex.Match(Mask(text), @"([A-Za-z_][\w$#]*)\s*$");
                    string name = last.Success ? text.Substring(last.Groups[1].Index, last.Groups[1].Length) : "";
                    if (name != "" && ons.ContainsKey(name))
                    {
                        outer.Add(" LEFT JOIN " + text + " ON (" + string.Join(" AND ", ons[name].ToArray()) + ")");
                        ons.Remove(name);
                    }
                    else inner.Add(text);
                }
                if (ons.Count > 0 || inner.Count == 0) return sql;
                StringBuilder sb = new StringBuilder(sql);
                for (int g = gone.Count - 1; g >= 0; g--)
                    sb.Remove(gone[g][0], gone[g][1] - gone[g][0]).Insert(gone[g][0], " 1=1 ");
                sb.Remove(listStart, where - listStart).Insert(listStart, " " + string.Join(" CROSS JOIN ", inner.ToArray()) + string.Concat(outer.ToArray()) + " ");
                sql = sb.ToString();
            }
            return sql;
        }

        /// <summary>Spans of [from, to) split at a separator that stands at bracket depth lv.</summary>
        static List<int[]> Split(string m, int[] depth, int lv, int from, int to, string sep, Regex word)
        {
            List<int[]> parts = new List<int[]>();
            int begin = from;
            if (word != null)
            {
                foreach (Match w in word.Matches(m.Substring(from, to - from)))
                {
                    int at = from + w.Index;
                    if (depth[at] != lv) continue;
                    parts.Add(new[] { begin, at });
                    begin = at + w.Length;
                }
            }
            else
                for (int i = from; i < to; i++)
                    if (depth[i] == lv && m[i] == sep[0]) { parts.Add(new[] { begin, i }); begin = i + 1; }
            parts.Add(new[] { begin, to });
            return parts;
        }

        static readonly Regex BareCall = new Regex(@"(?<=(^|;|\bbegin|\bthen|\belse|\bloop|\bdeclare)\s*)([A-Za-z_][\w$#]*(\.[A-Za-z_][\w$#]*)?)\s*\(", O);
        static readonly Regex ImplicitFor = new Regex(@"\bfor\s+([A-Za-z_]\w*)\s+in\s*\(\s*select\b", O);
        static readonly Regex XmlTable = new Regex(@"\btable\s*\(\s*xmlsequence\s*\(\s*extract\s*\(", O);
        static readonly Regex Savepoint = new Regex(@"\b(rollback\s+to\s+|)savepoint\s+[A-Za-z_]\w*\s*;|\brollback\s+to\s+[A-Za-z_]\w*\s*;", O);
        static readonly Regex SqlCode = new Regex(@"\bsqlcode\b", O);
        static readonly Regex NegSubstr = new Regex(@"\bsubstr\s*\(", O);
        static readonly Regex TableCall = new Regex(@"(?<=\b(from|join)\s+|,\s*)table\s*\(", O);
        static readonly Regex DeclareWord = new Regex(@"^\s*declare\b", O);
        static readonly Regex ExecImmediate = new Regex(@"\bexecute\s+immediate\b", O);
        static readonly string[] NotCalls = { "if", "elsif", "while", "for", "return", "exit", "raise", "select", "insert", "update", "delete",
            "merge", "perform", "open", "fetch", "close", "execute", "commit", "rollback", "null", "with", "values", "case", "loop", "begin",
            "declare", "end", "call", "lock" };

        /// <summary>
        /// PL/SQL statement forms PL/pgSQL lacks, on a whole anonymous block whose binds are already
        /// named: a bare procedure call "name(args);" becomes "PERFORM name(args);", or, when some
        /// arguments are OUT binds (outs), "SELECT * INTO outs FROM name(other args);"; the record of
        /// an implicit cursor loop "FOR g IN (SELECT ...)" is declared; and
        /// "TABLE(xmlsequence(extract(x, path)))" becomes "unnest(xpath(path, x))".
        /// </summary>
        public static string Block(string sql, ICollection<string> outs)
        {
            string m = Mask(sql);
            // SQLCODE: the code of an "ORA-nnnnn: ..." message (as geterr raises them), else -20000.
            MatchCollection codes = SqlCode.Matches(m);
            for (int k = codes.Count - 1; k >= 0; k--)
                sql = sql.Remove(codes[k].Index, codes[k].Length).Insert(codes[k].Index,
                    "(CASE WHEN SQLERRM ~ '^ORA-[0-9]{5}' THEN '-' || substr(SQLERRM, 5, 5) ELSE '-20000' END)");
            if (codes.Count > 0) m = Mask(sql);
            List<KeyValuePair<int, KeyValuePair<int, string>>> edits = new List<KeyValuePair<int, KeyValuePair<int, string>>>();
            Action<int, int, string> edit = (start, len, text) => edits.Add(new KeyValuePair<int, KeyValuePair<int, string>>(start, new KeyValuePair<int, string>(len, text)));
            foreach (Match x in BareCall.Matches(m))
            {
                if (Array.IndexOf(NotCalls, x.Groups[2].Value.ToLowerInvariant()) >= 0) continue;
                int open = x.Index + x.Length - 1, close = Close(m, open);
                if (close < 0) continue;
                List<string> args = Args(sql, m, open, close), ins = new List<string>(), into = new List<string>();
                foreach (string a in args) (outs.Contains(a.Trim()) ? into : ins).Add(a.Trim());
                string name = sql.Substring(x.Groups[2].Index, x.Groups[2].Length);
                edit(x.Index, close + 1 - x.Index, into.Count == 0 ? "PERFORM " + name + "(" + string.Join(", ", ins) + ")"
                    : "SELECT * INTO " + string.Join(", ", into) + " FROM " + name + "(" + string.Join(", ", ins) + ")");
            }
            foreach (Match x in XmlTable.Matches(m))
            {
                int open = x.Index + x.Length - 1, close = Close(m, open);
                List<string> args = close < 0 ? null : Args(sql, m, open, close);
                if (args == null || args.Count != 2) continue;
                // the two closing brackets of xmlsequence( and table( follow the one of extract(
                int c2 = m.IndexOf(')', close + 1), c3 = c2 < 0 ? -1 : m.IndexOf(')', c2 + 1);
                if (c3 < 0 || m.Substring(close + 1, c2 - close - 1).Trim().Length > 0 || m.Substring(c2 + 1, c3 - c2 - 1).Trim().Length > 0) continue;
                edit(x.Index, c3 + 1 - x.Index, "unnest(xpath(" + args[1].Trim() + ", " + args[0].Trim() + "))");
            }
            // EXECUTE IMMEDIATE s: PL/pgSQL's dynamic EXECUTE s.
            foreach (Match x in ExecImmediate.Matches(m)) edit(x.Index, x.Length, "EXECUTE");
            // Savepoints: a PL/pgSQL block with EXCEPTION already undoes its own work when it fails.
            foreach (Match x in Savepoint.Matches(m)) edit(x.Index, x.Length, x.Value.StartsWith("rollback", StringComparison.OrdinalIgnoreCase) ? "NULL;" : "");
            // substr(x, -n): the last n characters.
            foreach (Match x in NegSubstr.Matches(m))
            {
                int open = x.Index + x.Length - 1, close = Close(m, open);
                List<string> args = close < 0 ? null : Args(sql, m, open, close);
                if (args == null || args.Count != 2 || !Regex.IsMatch(args[1], @"^\s*-\s*\d+\s*$")) continue;
                edit(x.Index, close + 1 - x.Index, "right(" + args[0].Trim() + ", " + args[1].Replace("-", "").Trim() + ")");
            }
            // FROM TABLE(f(...)): the set-returning function itself.
            foreach (Match x in TableCall.Matches(m))
            {
                int open = x.Index + x.Length - 1, close = Close(m, open);
                if (close < 0 || XmlTable.IsMatch(m, x.Index)) continue;
                edit(x.Index, close + 1 - x.Index, sql.Substring(open + 1, close - open - 1).Trim());
            }
            List<string> records = new List<string>();
            foreach (Match x in ImplicitFor.Matches(m))
                if (!records.Contains(x.Groups[1].Value.ToLowerInvariant())) records.Add(x.Groups[1].Value.ToLowerInvariant());
            if (records.Count > 0)
            {
                string decl = string.Join(" ", records.ConvertAll(r => r + " record;").ToArray());
                Match d = DeclareWord.Match(m);
                if (d.Success) edit(d.Index + d.Length, 0, "\n" + decl);
                else edit(0, 0, "DECLARE " + decl + "\n");
            }
            if (edits.Count == 0) return sql;
            edits.Sort((a, b) => b.Key.CompareTo(a.Key));
            StringBuilder sb = new StringBuilder(sql);
            foreach (var ed in edits) sb.Remove(ed.Key, ed.Value.Key).Insert(ed.Key, ed.Value.Value);
            return sb.ToString();
        }

        /// <summary>FROM/JOIN/, TABLE(f(...)) in a plain statement: the set-returning function itself.</summary>
        public static string TableCalls(string sql)
        {
            string m = Mask(sql);
            MatchCollection ms = TableCall.Matches(m);
            if (ms.Count == 0) return sql;
            StringBuilder sb = new StringBuilder(sql);
            for (int i = ms.Count - 1; i >= 0; i--)
            {
                Match x = ms[i];
                int open = x.Index + x.Length - 1, close = Close(m, open);
                if (close < 0 || XmlTable.IsMatch(m, x.Index)) continue;
                sb.Remove(close, 1).Remove(x.Index, open + 1 - x.Index);
            }
            return sb.ToString();
        }

        /// <summary>Index of the bracket that closes the one at open (on masked text), or -1.</summary>
        static int Close(string m, int open)
        {
            int depth = 0;
            for (int i = open; i < m.Length; i++)
            {
                if (m[i] == '(') depth++;
                else if (m[i] == ')' && --depth == 0) return i;
            }
            return -1;
        }

        /// <summary>The top-level comma-separated arguments between the brackets open..close.</summary>
        static List<string> Args(string sql, string m, int open, int close)
        {
            List<string> args = new List<string>();
            int depth = 0, start = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                if (m[i] == '(') depth++;
                else if (m[i] == ')') depth--;
                else if (m[i] == ',' && depth == 0) { args.Add(sql.Substring(start, i - start)); start = i + 1; }
            }
            if (close > open + 1 || args.Count > 0) args.Add(sql.Substring(start, close - start));
            return args;
        }

        static readonly Regex SysDate = new Regex(@"\bsysdate\b(?!\s*\()", O);
        static readonly Regex SysTimestamp = new Regex(@"\bsystimestamp\b(?!\s*\()", O);
        static readonly Regex Nvl = new Regex(@"\bnvl\s*\(", O);
        static readonly Regex FromDual = new Regex(@"\s+from\s+dual\b", O);
        static readonly Regex Number = new Regex(@"\bnumber\b", O);
        static readonly Regex Varchar2 = new Regex(@"\bn?varchar2\b", O);
        static readonly Regex Clob = new Regex(@"\bn?clob\b", O);
        static readonly Regex SysRefCursor = new Regex(@"\bsys_refcursor\b", O);

        // Oracle's DELETE may leave out FROM: DELETE t WHERE ...
        static readonly Regex DeleteNoFrom = new Regex(@"(?<!\bon\s+)\bdelete\s+(?!from\b)(?=[a-z_])", O);

        /// <summary>Rewrites Oracle-only words in a piece of code text (no literals in it).</summary>
        public static string Code(string code, bool plsql)
        {
            code = DeleteNoFrom.Replace(code, "delete from ");
            code = SysDate.Replace(code, "localtimestamp(0)");
            code = SysTimestamp.Replace(code, "current_timestamp");
            code = Nvl.Replace(code, "coalesce(");
            code = FromDual.Replace(code, "");
            code = code.Replace("||", " ||| ");
            if (plsql)
            {
                code = Number.Replace(code, "numeric");
                code = Varchar2.Replace(code, "varchar");
                code = SysRefCursor.Replace(code, "refcursor");
                code = Clob.Replace(code, "text");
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
        /// needs, as Oracle converts implicitly; an empty string is NULL, as in Oracle. Binary data stays binary.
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
            if (value == null || value is DBNull || "".Equals(value)) np.Value = DBNull.Value;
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
