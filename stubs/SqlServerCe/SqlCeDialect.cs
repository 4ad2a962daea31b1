// Stand-in for SQL Server Compact 3.5/4.0 (System.Data.SqlServerCe; no package): helpers that map
// the SQL CE connection string to a SQLite file and rewrite the few T-SQL forms the client sends
// (top n, getdate(), isnull, convert, identity, delete without from, N'..', add primary key, division) into
// SQLite's dialect. String literals are left untouched.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        /// <summary>Reads "Data Source" from a SQL CE connection string and turns it into a local path.</summary>
        public static string DataSource(string connectionString)
        {
            if (connectionString == null) return null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().Replace(" ", "");
                if (key.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                    return ToLocalPath(part.Substring(eq + 1).Trim().Trim('"', '\''));
            }
            return null;
        }

        /// <summary>Backslashes of the Windows-style path become the platform separator.</summary>
        public static string ToLocalPath(string path)
        {
            return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The SQLite connection string for the file; a missing file is an error, as in SQL CE.</summary>
        public static string SqliteConnectionString(string connectionString, bool failIfMissing)
        {
            string path = DataSource(connectionString);
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("连接字符串缺少 Data Source: " + connectionString);
            return "Data Source=" + path + ";Version=3;FailIfMissing=" + (failIfMissing ? "True" : "False") + ";";
        }

        static readonly RegexOptions O = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        static readonly Regex TopN = new Regex(@"^(\s*select\s+(?:distinct\s+)?)top\s*\(?\s*(\d+)\s*\)?\s+", O);
        static readonly Regex DeleteNoFrom = new Regex(@"^(\s*delete)\s+(?!from\b)", O);
        static readonly Regex DefaultGetDate = new Regex(@"\bdefault\s+getdate\s*\(\s*\)", O);
        static readonly Regex GetDate = new Regex(@"\bgetdate\s*\(\s*\)", O);
        static readonly Regex IsNull = new Regex(@"\bisnull\s*\(", O);
        static readonly Regex Len = new Regex(@"\blen\s*\(", O);
        static readonly Regex Identity = new Regex(@"\bint\s+identity\s*(?:\(\s*\d+\s*,\s*\d+\s*\))?(\s+not\s+null)?\s+primary\s+key\b", O);
        static readonly Regex ConvertStyle = new Regex(@"\bconvert\s*\(\s*n?(?:var)?char\s*\(\s*(\d+)\s*\)\s*,\s*([^,()]+?)\s*,\s*\d+\s*\)", O);
        static readonly Regex ConvertPlain = new Regex(@"\bconvert\s*\(\s*(\w+(?:\s*\(\s*\d+(?:\s*,\s*\d+)?\s*\))?)\s*,\s*([^,()]+?)\s*\)", O);
        // SQLite keeps whole numbers of a numeric(p,s) column as integers and divides them as integers;
        // SQL CE divides such columns as decimals.
        static readonly Regex Divide = new Regex(@"(?<![*/])/(?![*/])", O);
        static readonly Regex AddPrimaryKey = new Regex(@"^\s*alter\s+table\s+\[?(\w+)\]?\s+add\s+(?:constraint\s+\[?\w+\]?\s+)?primary\s+key\s*\(([^)]*)\)\s*(;?)\s*$", O);

        /// <summary>Rewrites one batch of SQL CE text into SQLite text.</summary>
        public static string ToSqlite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            StringBuilder result = new StringBuilder();
            foreach (string stmt in SplitStatements(sql))
                result.Append(Statement(stmt));
            return result.ToString();
        }

        private static string Statement(string stmt)
        {
            Match pk = AddPrimaryKey.Match(stmt);
            if (pk.Success) // SQLite cannot add a key to an existing table: a unique index gives the same guarantee.
                return string.Format("CREATE UNIQUE INDEX IF NOT EXISTS [PK_{0}] ON [{0}] ({1}){2}", pk.Groups[1].Value, pk.Groups[2].Value, pk.Groups[3].Value);
            string limit = null;
            Match top = TopN.Match(stmt);
            if (top.Success)
            {
                limit = top.Groups[2].Value;
                stmt = top.Groups[1].Value + stmt.Substring(top.Length);
            }
            stmt = DeleteNoFrom.Replace(stmt, "$1 from ", 1);
            stmt = OutsideLiterals(stmt, delegate (string code)
            {
                code = DefaultGetDate.Replace(code, "default (datetime('now','localtime'))");
                code = GetDate.Replace(code, "datetime('now','localtime')");
                code = IsNull.Replace(code, "ifnull(");
                code = Len.Replace(code, "length(");
                code = Identity.Replace(code, "INTEGER PRIMARY KEY AUTOINCREMENT");
                code = ConvertStyle.Replace(code, "substr($2,1,$1)");
                code = ConvertPlain.Replace(code, "cast($2 as $1)");
                code = Divide.Replace(code, "*1.0/");
                return code;
            });
            if (limit != null)
            {
                string trimmed = stmt.TrimEnd();
                bool semi = trimmed.EndsWith(";");
                if (semi) trimmed = trimmed.Substring(0, trimmed.Length - 1);
                stmt = trimmed + " limit " + limit + (semi ? ";" : "");
            }
            return stmt;
        }

        /// <summary>Applies f to the text between string literals; an N prefix before a literal is dropped.</summary>
        private static string OutsideLiterals(string sql, Func<string, string> f)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                int q = sql.IndexOf('\'', i);
                string code = q < 0 ? sql.Substring(i) : sql.Substring(i, q - i);
                if (q > 0 && code.Length > 0 && (code[code.Length - 1] == 'N' || code[code.Length - 1] == 'n')
                    && (code.Length == 1 || !(char.IsLetterOrDigit(code[code.Length - 2]) || code[code.Length - 2] == '_')))
                    code = code.Substring(0, code.Length - 1);
                sb.Append(f(code));
                if (q < 0) break;
                int end = LiteralEnd(sql, q);
                sb.Append(sql, q, end - q);
                i = end;
            }
            return sb.ToString();
        }

        /// <summary>Index just after the literal that starts at q ('' is an escaped quote).</summary>
        private static int LiteralEnd(string sql, int q)
        {
            int j = q + 1;
            while (j < sql.Length)
            {
                if (sql[j] == '\'')
                {
                    if (j + 1 < sql.Length && sql[j + 1] == '\'') { j += 2; continue; }
                    return j + 1;
                }
                j++;
            }
            return sql.Length;
        }

        /// <summary>Splits at semicolons outside literals; each piece keeps its semicolon.</summary>
        private static System.Collections.Generic.List<string> SplitStatements(string sql)
        {
            var list = new System.Collections.Generic.List<string>();
            int start = 0, i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'') { i = LiteralEnd(sql, i); continue; }
                if (c == ';')
                {
                    list.Add(sql.Substring(start, i + 1 - start));
                    start = i + 1;
                }
                i++;
            }
            if (start < sql.Length) list.Add(sql.Substring(start));
            return list;
        }
    }
}
