/*
 * Static helpers in the partial Func class join and split text, check and convert strings, build
 * SQL WHERE fragments, tidy exception messages, and read, write or invoke members by reflection.
 * Most helpers pass values through ConvertStr before working on them. The SQL builders double
 * single quotes so that literal values stay inside their quotes. GetCodeSql splits user input and
 * calls GetCodeSqlX for each value, and JoinCond and JoinCondNoAnd first strip a leading AND
 * through CondPart and then wrap each part in parentheses. InvokeEx resolves a class through
 * GetTypeX, picks an overload by its parameter list and rethrows inner exceptions through
 * ThrowExp, so the original stack trace is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Normetro.Frame.Common
{
    /// <summary>字符串、SQL 片段、异常、反射</summary>
    public static partial class Func
    {
        #region 连接 / 拆分
        /// <summary>逗号连接</summary>
        public static string Join(this IEnumerable l)
        {
            // The default separator is an ASCII comma.
            return Join(l, ",");
        }

        public static string Join(this IEnumerable l, string sep)
        {
            // A null sequence gives "". A string is itself an IEnumerable of chars, so it is
            // returned whole; otherwise "abc" would become "a,b,c".
            if (l == null) return "";
            if (l is string) return (string)l;
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (object o in l)
            {
                // The separator goes before every item except the first, so [1,2,3] with "," gives
                // "1,2,3" with no trailing separator.
                if (!first) sb.Append(sep);
                sb.Append(ConvertStr(o));
                first = false;
            }
            return sb.ToString();
        }

        /// <summary>SQL 语句列表按行连接</summary>
        public static string JoinX(IEnumerable<string> l)
        {
            // Statements are joined with CRLF, one per line, and a null list gives "".
            return l == null ? "" : string.Join("\r\n", l.ToArray());
        }

        /// <summary>ArrayList / Hashtable.Keys 连接</summary>
        public static string ToArray(ICollection keys, string sep)
        {
            return Join(keys, sep);
        }

        /// <summary>逗号拆分，空值为空数组</summary>
        public static string[] Split(object s)
        {
            return Split(s, ",");
        }

        /// <summary>拆分：单字符分隔保留位置；多字符为分隔字符集，去掉空项</summary>
        public static string[] Split(object s, string sep)
        {
            string str = ConvertStr(s);
            // Input that is empty or only whitespace gives an empty array rather than a
            // one-element array.
            if (str.Trim().Length == 0) return new string[0];
            if (string.IsNullOrEmpty(sep)) sep = ",";
            // With a single-character separator, empty and untrimmed entries are kept, so "a,,b"
            // gives ["a","","b"] and each position still lines up with its field.
            if (sep.Length == 1) return str.Split(sep[0]);
            // With a longer separator, every character in it is a separator, and items are trimmed
            // with blanks dropped: Split("a, b，c", " ,，") gives ["a","b","c"].
            return str.Split(sep.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
        }

        /// <summary>按长度从长到短排序（先替换长名）</summary>
        public static ArrayList SortByLen(ArrayList a)
        {
            ArrayList r = new ArrayList();
            if (a == null) return r;
            foreach (object o in a)
            {
                string s = ConvertStr(o).Trim();
                // Entries are trimmed, blank entries are skipped and duplicates are dropped, so
                // the result holds distinct non-empty strings.
                if (s.Length > 0 && !r.Contains(s)) r.Add(s);
            }
            // Sorts longest first, so a longer name is replaced before a shorter name that it
            // contains. The order among strings of equal length is not guaranteed.
            r.Sort(Comparer<object>.Create((x, y) => ((string)y).Length.CompareTo(((string)x).Length)));
            return r;
        }

        /// <summary>去掉重复行</summary>
        public static string GetUnique(string s)
        {
            // Null gives "", and "" is returned as is.
            if (string.IsNullOrEmpty(s)) return s ?? "";
            List<string> lines = new List<string>();
            foreach (string l in s.Replace("\r\n", "\n").Split('\n'))
                if (l.Trim().Length == 0 || !lines.Contains(l)) lines.Add(l);
            // Lines are rejoined with CRLF, and the final Trim removes leading and trailing blank
            // lines.
            return string.Join("\r\n", lines.ToArray()).Trim();
        }
        #endregion

        #region 字符串
        /// <summary>SQL / DataTable 表达式字符串常量：'O''Brien'</summary>
        public static string Quot(this object v)
        {
            // Embedded quotes are doubled, so O'Brien becomes 'O''Brien'.
            return "'" + ConvertStr(v).Replace("'", "''") + "'";
        }

        /// <summary>按显示宽度右补空格（汉字占两位）</summary>
        public static string RPad(string s, int width)
        {
            s = s ?? "";
            int w = 0;
            // Every char above 0x7F counts as width 2, not only Han characters. For "ab中" the
            // width is 4, so padding to 6 adds two spaces. A longer string is returned
            // untruncated.
            foreach (char c in s) w += c > 0x7F ? 2 : 1;
            return w >= width ? s : s + new string(' ', width - w);
        }

        public static string StrCopy(string s, int times)
        {
            // A null or empty string, or a count of zero or less, gives "".
            if (string.IsNullOrEmpty(s) || times <= 0) return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < times; i++) sb.Append(s);
            return sb.ToString();
        }

        public static string ReplaceFirst(string s, string oldValue, string newValue)
        {
            // An empty oldValue would match at index 0, so it returns s unchanged. The search is
            // ordinal and case-sensitive.
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(oldValue)) return s;
            int i = s.IndexOf(oldValue, StringComparison.Ordinal);
            return i < 0 ? s : s.Substring(0, i) + newValue + s.Substring(i + oldValue.Length);
        }

        public static string FormatStr(this string fmt, params object[] args)
        {
            // Throws a FormatException when fmt is malformed or refers to an argument that is
            // missing.
            return string.Format(fmt, args);
        }

        /// <summary>全角转半角</summary>
        public static string ToDBC(this string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            char[] c = s.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // The ideographic space becomes an ASCII space. Full-width chars U+FF01 to U+FF5E
                // shift down by 0xFEE0 onto U+0021 to U+007E, so 'Ａ' (U+FF21) becomes 'A'
                // (U+0041).
                if (c[i] == '\u3000') c[i] = ' ';
                else if (c[i] > '\uFF00' && c[i] < '\uFF5F') c[i] = (char)(c[i] - 0xFEE0);
            }
            return new string(c);
        }

        /// <summary>SQL Server 没有包：包名.过程 → 包名_过程</summary>
        public static string ToSqlProName(this string name)
        {
            if (name == null) return "";
            // The setting is read on every call, and only the exact value "SqlServer" changes the
            // name. Every dot is replaced, so "PKG.PROC" becomes "PKG_PROC".
            return ConfigurationManager.AppSettings["ConnType"] == "SqlServer" ? name.Replace('.', '_') : name;
        }

        public static bool IsDecimal(this string s)
        {
            decimal d;
            // Parses in the invariant culture with NumberStyles.Number, so "-1,234.5" is true,
            // while "1e3" and "1.234,5" are false.
            return !IsNull(s) && decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>全部为数字</summary>
        public static bool IsDigital(string s)
        {
            if (IsNull(s)) return false;
            // Checked after trimming, so " 123 " is true. Only ASCII 0 to 9 count, so signs,
            // decimal points and full-width digits fail.
            foreach (char c in s.Trim()) if (c < '0' || c > '9') return false;
            return true;
        }

        public static bool IsDate(string s, string format)
        {
            if (IsNull(s)) return false;
            DateTime d;
            // With no format, the current culture parses the untrimmed string. With a format, the
            // trimmed string must match it exactly in the invariant culture.
            if (IsNull(format)) return DateTime.TryParse(s, out d);
            return DateTime.TryParseExact(s.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
        }

        /// <summary>含汉字</summary>
        public static bool IsChina(string s)
        {
            // The range covers the basic CJK Unified Ideographs block. Full-width punctuation
            // alone does not count.
            return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"[\u4e00-\u9fa5]");
        }

        public static bool IsMatch(this string s, string pattern)
        {
            // A null string gives false. A null or invalid pattern still throws from Regex.
            return s != null && Regex.IsMatch(s, pattern);
        }

        public static bool RegMatch(string s, string pattern)
        {
            return IsMatch(s, pattern);
        }

        public static bool IsJson(string s)
        {
            if (IsNull(s)) return false;
            s = s.Trim();
            // A cheap bracket check runs first, so valid scalar JSON such as 1 or "x" is still
            // reported as not JSON.
            if (!(s.StartsWith("{") && s.EndsWith("}")) && !(s.StartsWith("[") && s.EndsWith("]"))) return false;
            try
            {
                Newtonsoft.Json.Linq.JToken.Parse(s);
                return true;
            }
            catch { return false; }
        }

        /// <summary>JSON 缩进格式化；非 JSON 原样返回</summary>
        public static string JSONFORMAT(string json)
        {
            if (IsNull(json)) return json ?? "";
            try
            {
                // Text that fails to parse is returned unchanged rather than throwing.
                return Newtonsoft.Json.Linq.JToken.Parse(json).ToString(Newtonsoft.Json.Formatting.Indented);
            }
            catch { return json; }
        }
        #endregion

        #region SQL 条件
        static string CondPart(string c)
        {
            c = (c ?? "").Trim();
            // Strips one leading "AND " in any case, so callers may pass either "a=1" or "AND
            // a=1". A second AND would stay.
            if (c.StartsWith("AND ", StringComparison.OrdinalIgnoreCase)) c = c.Substring(4).Trim();
            return c;
        }

        /// <summary>条件连接：" AND (a) AND (b)"，跳过空条件；直接接在 WHERE 条件之后</summary>
        public static string JoinCond(params string[] conds)
        {
            StringBuilder sb = new StringBuilder();
            if (conds == null) return "";
            foreach (string c in conds)
            {
                string p = CondPart(c);
                // JoinCond("a=1", "", "and b=2") gives " AND (a=1) AND (b=2)". When every
                // condition is empty the result is "", so it can always be appended after an
                // existing WHERE condition.
                if (p.Length > 0) sb.Append(" AND (").Append(p).Append(")");
            }
            return sb.ToString();
        }

        /// <summary>两个条件以 AND 连接，不带前导 AND</summary>
        public static string JoinCondNoAnd(string a, string b)
        {
            string x = CondPart(a), y = CondPart(b);
            // When one side is empty the other is returned bare, without parentheses. When both
            // are empty the result is "".
            if (x.Length == 0) return y;
            if (y.Length == 0) return x;
            return "(" + x + ") AND (" + y + ")";
        }

        /// <summary>字段匹配条件：多个值以逗号或空格分隔，任一匹配</summary>
        public static string GetCodeSql(string field, string value)
        {
            List<string> ls = new List<string>();
            // Splits on space, ASCII comma and full-width comma. Because the separator has several
            // characters, values are trimmed and empty values dropped.
            foreach (string v in Split(value, " ,，"))
            {
                // A % at the end only gives a prefix match, a % at the start only gives a suffix
                // match, and otherwise the % signs are trimmed and a contains match is used. For
                // example, "A, %Z" gives (F LIKE '%A%' OR F LIKE '%Z').
                if (v.EndsWith("%") && !v.StartsWith("%")) ls.Add(GetCodeSqlX("左匹配", field, v.TrimEnd('%')));
                else if (v.StartsWith("%") && !v.EndsWith("%")) ls.Add(GetCodeSqlX("右匹配", field, v.TrimStart('%')));
                else ls.Add(GetCodeSqlX("匹配", field, v.Trim('%')));
            }
            // With no usable values the result is "1=1", so the caller still gets a condition that
            // is always true.
            return ls.Count == 0 ? "1=1" : "(" + string.Join(" OR ", ls.ToArray()) + ")";
        }

        /// <summary>按比较方式（匹配、左匹配、右匹配、等于、不等于、大于、小于、大于等于、小于等于）生成条件</summary>
        public static string GetCodeSqlX(string op, string field, string value)
        {
            // Only the value has its quotes doubled. The field is inserted as it stands.
            string v = (value ?? "").Replace("'", "''");
            switch (op)
            {
                case "左匹配": return field + " LIKE '" + v + "%'";
                case "右匹配": return field + " LIKE '%" + v + "'";
                case "等于": return field + "='" + v + "'";
                case "不等于": return field + "<>'" + v + "'";
                case "大于": return field + ">'" + v + "'";
                case "小于": return field + "<'" + v + "'";
                case "大于等于": return field + ">='" + v + "'";
                case "小于等于": return field + "<='" + v + "'";
                // Any other operator, "匹配" included, falls through to a contains match.
                default: return field + " LIKE '%" + v + "%'";
            }
        }

        /// <summary>款号/SKU 表的查找条件后缀（{0} 为录入值）：前缀匹配</summary>
        public static string SearchTag(string tableName)
        {
            // {0} is left for a later string.Format with the entered value, giving for example "
            // LIKE 'AB%'".
            return " LIKE '{0}%'";
        }

        /// <summary>款式表（DataTable.Select）过滤格式，{0} 为录入值</summary>
        public static string StyleSearch()
        {
            return "STYLE LIKE '%{0}%' OR STYLENAME LIKE '%{0}%'";
        }

        /// <summary>款式 SQL 查询条件格式（{0} 为录入值，后续再格式化）；有序列号列时一并匹配</summary>
        public static string StyleSearch(string prefix, string serial, string price)
        {
            string p = prefix ?? "";
            // The prefix (for example a table alias with its dot) is put before every column. The
            // {0} placeholders are filled in by a later format call.
            string s = p + "STYLE LIKE '%{0}%' OR " + p + "STYLENAME LIKE '%{0}%'";
            // The serial-number column is searched only when serial is not empty by IsNull.
            if (!IsNull(serial)) s += " OR " + p + "SERIALNO LIKE '%{0}%'";
            return s;
        }

        /// <summary>
        /// 预设日期：整数为距今天数（-7 为七天前）；D/W/M/Q/Y（或 今天/周初/月初/季初/年初）为期初，
        /// 可带偏移如 M-1（上月初）、Y+1；其他按日期解析，失败为今天
        /// </summary>
        public static DateTime GetPreDate(string token)
        {
            DateTime today = DateTime.Today;
            string t = (token ?? "").Trim();
            if (t.Length == 0) return today;
            int n;
            // A plain integer is a day offset: "-7" gives today minus seven days.
            if (int.TryParse(t, out n)) return today.AddDays(n);
            // The Chinese words are mapped to the letters before uppercasing, so "月初-1" and "m-1"
            // both become "M-1".
            t = t.Replace("今天", "D").Replace("周初", "W").Replace("月初", "M").Replace("季初", "Q").Replace("年初", "Y").ToUpper();
            // Matches one letter with an optional signed offset, and spaces are allowed, as in "Q
            // + 2".
            Match m = Regex.Match(t, @"^([DWMQY])\s*([+-]\s*\d+)?$");
            if (m.Success)
            {
                int off = m.Groups[2].Success ? int.Parse(m.Groups[2].Value.Replace(" ", "")) : 0;
                switch (m.Groups[1].Value)
                {
                    case "D": return today.AddDays(off);
                    // Weeks start on Monday. Sunday (0) goes back (0+6)%7 = 6 days and Wednesday
                    // (3) goes back 2 days, and then the offset moves whole weeks.
                    case "W": return today.AddDays(-(((int)today.DayOfWeek + 6) % 7)).AddDays(7 * off);
                    case "M": return new DateTime(today.Year, today.Month, 1).AddMonths(off);
                    // The quarter's first month for May is (5-1)/3*3+1 = 4, so the result is April
                    // 1, and each unit of offset moves three months.
                    case "Q": return new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1).AddMonths(3 * off);
                    case "Y": return new DateTime(today.Year, 1, 1).AddYears(off);
                }
            }
            // Anything else, including the original untransformed token, goes to ConvertDate with
            // today as the fallback argument.
            return ConvertDate(token, today);
        }
        #endregion

        #region 异常
        public static void ThrowExp(this string msg)
        {
            throw new Exception(msg);
        }

        public static void ThrowExp(string fmt, params object[] a)
        {
            // The message is formatted only when arguments are given, so a message containing
            // braces with no arguments is thrown literally.
            throw new Exception(a == null || a.Length == 0 ? fmt : string.Format(fmt, a));
        }

        /// <summary>原样重新抛出（保留堆栈）</summary>
        public static void ThrowExp(Exception e)
        {
            if (e == null) throw new Exception("未知错误");
            // ExceptionDispatchInfo rethrows the same exception object with its original stack
            // trace, rather than starting a new trace here as "throw e" would.
            ExceptionDispatchInfo.Capture(e).Throw();
        }

        /// <summary>最内层异常</summary>
        public static Exception GetInner(this Exception e)
        {
            while (e != null && e.InnerException != null) e = e.InnerException;
            // Follows InnerException to the deepest one. A null exception gives null.
            return e;
        }

        /// <summary>用户可读的错误信息</summary>
        public static string GetErrMsg(this Exception e)
        {
            if (e == null) return "";
            Exception x = e;
            while ((x is TargetInvocationException || x is AggregateException) && x.InnerException != null) x = x.InnerException;
            // TargetInvocationException and AggregateException wrappers from reflection or tasks
            // are skipped first, so the message shown is the real cause's.
            return GetErrMsg(x.Message);
        }

        /// <summary>整理数据库错误：ORA-20xxx 用户错误只取其文字，并去掉调用栈行</summary>
        public static string GetErrMsg(string s)
        {
            if (string.IsNullOrEmpty(s)) return s ?? "";
            Match m = Regex.Match(s, @"ORA-20\d{3}:\s*(.*?)(?=(\r?\n)?ORA-\d{5}|$)", RegexOptions.Singleline);
            if (m.Success) return m.Groups[1].Value.Trim();
            // Known constraint codes are turned into friendly text. For ORA-01400 the raw message
            // is kept after it, because it names the column.
            if (s.Contains("ORA-00001")) return "数据重复，违反唯一约束！";
            if (s.Contains("ORA-02292")) return "数据已被引用，不能删除！";
            if (s.Contains("ORA-01400")) return "必填项不能为空！\r\n" + s.Trim();
            return s.Trim();
        }

        /// <summary>错误信息首行</summary>
        public static string GetErrOne(Exception e)
        {
            string s = GetErrMsg(e).Replace("\r\n", "\n");
            int i = s.IndexOf('\n');
            // Keeps only the text before the first line break of the cleaned message.
            return i < 0 ? s : s.Substring(0, i);
        }
        #endregion

        #region 反射
        /// <summary>读属性值（如 "Checked"、"Text"），没有该属性为 null</summary>
        public static object GetValue(object ctrl, string prop)
        {
            if (ctrl == null || IsNull(prop)) return null;
            // Looks for a public instance property by case-insensitive name first, then for a
            // field. A write-only property also falls through to the field lookup.
            PropertyInfo pi = ctrl.GetType().GetProperty(prop, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (pi != null && pi.CanRead) return pi.GetValue(ctrl, null);
            FieldInfo fi = ctrl.GetType().GetField(prop, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            return fi == null ? null : fi.GetValue(ctrl);
        }

        public static void SetValue(object ctrl, string prop, object value)
        {
            if (ctrl == null || IsNull(prop)) return;
            PropertyInfo pi = ctrl.GetType().GetProperty(prop, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (pi != null && pi.CanWrite)
            {
                // The value is converted to the member's type before assignment. A read-only
                // property falls back to a field of the same name, and if neither exists nothing
                // happens.
                pi.SetValue(ctrl, ChangeType(value, pi.PropertyType), null);
                return;
            }
            FieldInfo fi = ctrl.GetType().GetField(prop, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
            if (fi != null) fi.SetValue(ctrl, ChangeType(value, fi.FieldType));
        }

        static object ChangeType(object v, Type t)
        {
            // Null and DBNull become the type's default, such as 0 or false for value types and
            // null for references.
            if (v == null || v is DBNull) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(v)) return v;
            if (t == typeof(bool)) return ConvertFlg(v);
            if (t == typeof(string)) return ConvertStr(v);
            if (t.IsEnum) return Enum.ToObject(t, ConvertInt(v));
            // Types without special handling use Convert.ChangeType in the invariant culture,
            // which throws when the value cannot be converted.
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        /// <summary>控件 / 工具栏项的 Tag（null 为 ""）</summary>
        public static object GetTag(object ctrl)
        {
            object tag = null;
            if (ctrl is Control) tag = ((Control)ctrl).Tag;
            else if (ctrl is ToolStripItem) tag = ((ToolStripItem)ctrl).Tag;
            else if (ctrl != null) tag = GetValue(ctrl, "Tag");
            // A missing Tag comes back as "" rather than null, so callers can convert it without a
            // null check.
            return tag ?? "";
        }

        /// <summary>提示文字：工具栏项 ToolTipText，其他为 ""</summary>
        public static string GetTip(object ctrl)
        {
            if (ctrl is ToolStripItem) return ((ToolStripItem)ctrl).ToolTipText ?? "";
            // For other objects the ToolTipText property, if there is one, is read by reflection
            // and converted with ConvertStr.
            return ConvertStr(GetValue(ctrl, "ToolTipText"));
        }

        /// <summary>按名称找类型：程序集限定名、全名、本程序命名空间下的短名；找不到为 null</summary>
        public static Type GetTypeX(string typeName)
        {
            if (IsNull(typeName)) return null;
            string n = typeName.Trim();
            // Text that looks like a call, an expression or a path, such as "X()" or "a/b", is
            // rejected before any type lookup.
            if (n.EndsWith("()") || n.IndexOfAny(new[] { ' ', '(', '|', '/', ':' }) >= 0) return null;
            Type t = null;
            // Type.GetType without an assembly-qualified name searches only the calling assembly
            // and the core library, so a failure here falls through to scanning every loaded
            // assembly.
            try { t = Type.GetType(n, false, false); } catch { }
            if (t != null) return t;
            // A short name is also tried under the WinUI and Common namespaces. The first match in
            // any loaded assembly wins.
            string[] names = { n, "Normetro.Frame.WinUI." + n, "Normetro.Frame.Common." + n };
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string name in names)
                {
                    try { t = a.GetType(name, false, false); } catch { t = null; }
                    if (t != null) return t;
                }
            }
            return null;
        }

        /// <summary>
        /// 调用按钮/提交方法："X()" 调用 Builder 的 JsonOut X(string jin[, EditedHandler])；
        /// "Cls.M()" 调用静态方法 M(Builder) 或 M(string)
        /// </summary>
        public static JsonOut InvokeEx(Builder b, string method, object arg)
        {
            return InvokeEx(b, method, arg, null);
        }

        public static JsonOut InvokeEx(Builder b, string method, object arg, Builder.EditedHandler done)
        {
            if (IsNull(method)) ThrowExp("没有指定方法！");
            string name = method.Trim();
            // "Save()" and "Save" are treated alike.
            if (name.EndsWith("()")) name = name.Substring(0, name.Length - 2);
            string jin = ConvertStr(arg);
            object target = b;
            Type type = typeof(Builder);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            int dot = name.LastIndexOf('.');
            // "Cls.M" means the static M of the class that GetTypeX resolves from "Cls". A name
            // without a dot is looked up on the Builder instance, including its non-public
            // methods.
            if (dot > 0)
            {
                type = GetTypeX(name.Substring(0, dot));
                if (type == null) ThrowExp("找不到类 " + name.Substring(0, dot));
                name = name.Substring(dot + 1);
                target = null;
                flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
            }
            object result = null;
            bool takesDone = false;
            // The name as written first: DOWHILE and DoWhile differ only in case.
            Func<Type[], MethodInfo> get = ts => type.GetMethod(name, flags & ~BindingFlags.IgnoreCase, null, ts, null) ?? type.GetMethod(name, flags, null, ts, null);
            try
            {
                MethodInfo mi;
                // Overloads are tried in a fixed order: (string, handler) only when a callback was
                // given, then (string), then (string, handler) with a null callback, then
                // (Builder), then no parameters.
                if (done != null && (mi = get(new[] { typeof(string), typeof(Builder.EditedHandler) })) != null)
                {
                    takesDone = true;
                    result = mi.Invoke(target, new object[] { jin, done });
                }
                else if ((mi = get(new[] { typeof(string) })) != null)
                    result = mi.Invoke(target, new object[] { jin });
                else if ((mi = get(new[] { typeof(string), typeof(Builder.EditedHandler) })) != null)
                    result = mi.Invoke(target, new object[] { jin, done });
                else if ((mi = get(new[] { typeof(Builder) })) != null)
                    result = mi.Invoke(target, new object[] { b });
                else if ((mi = get(Type.EmptyTypes)) != null)
                    result = mi.Invoke(target, null);
                else
                    ThrowExp("找不到方法 " + method);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so the caller sees the invoked method's own
                // exception and stack trace.
                ThrowExp(e.InnerException ?? e);
            }
            JsonOut o = result as JsonOut;
            // A void method or a non-JsonOut result gets a new JsonOut(true) in its place.
            if (o == null) o = new JsonOut(true);
            // 方法本身不接收完成回调时，成功后由此回调
            if (done != null && !takesDone && IsNull(o.error)) done();
            return o;
        }
        #endregion
    }
}
