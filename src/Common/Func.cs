/*
 * Converts loosely typed values such as database cells, typed-in text and setting strings into
 * int, decimal, bool, date and Guid. Each conversion returns a default instead of throwing when
 * the input is null, DBNull, blank or unparseable. All the numeric conversions share one parser,
 * TryDecimal. The file also holds process-wide UI and session state in static properties: the
 * current UI, the language, traditional-Chinese display, and the sound streams. That state is read
 * by StrConv for label text, by HasProc for database lookups, and by Ding for feedback sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Media;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 公共函数：类型转换（容忍 null/DBNull，def 为缺省值）、界面状态、提示音等。
    /// 其余部分见 Func.Text.cs、Func.IO.cs、Func.Data.cs、Func.Excel.cs。
    /// </summary>
    public static partial class Func
    {
        #region 界面 / 会话状态
        /// <summary>当前登录界面（CheckLogin 中设为自身）</summary>
        public static UIBase UI { get; set; }
        /// <summary>平板模式（加大行高、按钮）</summary>
        public static bool IsPad { get; set; }
        /// <summary>Web 服务端运行；本程序为桌面端</summary>
        public static bool IsWeb { get { return false; } }
        /// <summary>程序退出中（共享窗口不再取消关闭）</summary>
        public static bool EXIT { get; set; }
        /// <summary>界面语言（设置 PosLang），空或中文为不翻译</summary>
        public static string Lang { get; set; }
        /// <summary>界面文字翻译表：中文 → 译文</summary>
        public static Hashtable LangDB { get; set; }
        /// <summary>繁体显示</summary>
        public static bool Tradition { get; set; }
        /// <summary>提示音：成功 / 失败（null 为静音）</summary>
        public static Stream Ding1 { get; set; }
        public static Stream Ding2 { get; set; }
        /// <summary>Ding1/Ding2 的播放器缓存，换声音时置 null</summary>
        public static SoundPlayer player { get; set; }
        public static SoundPlayer player2 { get; set; }

        /// <summary>
        /// Widths returns this same array, so a change made through it is seen by every caller.
        /// </summary>
        static readonly short[] widths = { 80, 160, 50, 60 };
        /// <summary>矩阵列宽：[0]款号 [1]名称 [2]尺码 [3]合计</summary>
        public static short[] Widths { get { return widths; } }

        /// <summary>本机已安装的打印机</summary>
        public static IEnumerable<string> Printers
        {
            get
            {
                List<string> list = new List<string>();
                // Any failure while enumerating printers is ignored, and whatever was collected so
                // far (possibly an empty list) is returned.
                try
                {
                    foreach (string s in PrinterSettings.InstalledPrinters) list.Add(s);
                }
                catch { }
                return list;
            }
        }

        /// <summary>按登录用户初始化繁体/语言设置</summary>
        public static void InitTradition(User u)
        {
            if (u == null) return;
            // The language is read from the app setting only while Lang is still blank, so a value
            // set earlier in code wins.
            if (IsNull(Lang)) Lang = Normetro.Frame.WinUI.FormBase.GetAppSet("PosLang");
            if (IsChinese(Lang)) LangDB = null;
        }

        static bool IsChinese(string lang)
        {
            // A blank language counts as Chinese, so by default no translation happens; StartsWith
            // covers regional tags such as "zh-CN".
            if (IsNull(lang)) return true;
            string l = lang.Trim().ToLower();
            return l == "cn" || l == "zh" || l.StartsWith("zh-") || l == "chinese" || l == "中文" || l == "简体";
        }

        /// <summary>界面文字转换：翻译（Lang/LangDB）或转繁体（Tradition）</summary>
        public static string StrConv(this string text)
        {
            // Null becomes "" and "" is returned as is.
            if (string.IsNullOrEmpty(text)) return text ?? "";
            // A translation found in LangDB is returned directly, so it is never also converted to
            // traditional characters.
            if (!IsChinese(Lang) && LangDB != null && LangDB.ContainsKey(text))
                return ConvertStr(LangDB[text]);
            // Conversion to traditional characters is attempted only when no translation applied;
            // if it fails, the original text is returned.
            if (Tradition)
            {
                try
                {
                    return ToTraditional(text);
                }
                catch
                {
                    return text;
                }
            }
            return text;
        }

        /// <summary>
        /// NoInlining keeps the Microsoft.VisualBasic reference in its own method, so a failure to
        /// load that assembly surfaces at this call inside StrConv's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ToTraditional(string text)
        {
            return Microsoft.VisualBasic.Strings.StrConv(text, Microsoft.VisualBasic.VbStrConv.TraditionalChinese, 0x0804);
        }

        /// <summary>超级用户（ID 1）</summary>
        public static bool IsSuper()
        {
            try
            {
                // The logged-in form user takes precedence; UI.UserId is used only when there is
                // no such user.
                if (Normetro.Frame.WinUI.FormBase.User != null) return Normetro.Frame.WinUI.FormBase.User.ID == 1;
                return UI != null && UI.UserId == 1;
            }
            catch { return false; }
        }

        /// <summary>发布版本：始终为真（不放宽许可、登录检查）</summary>
        public static bool Release()
        {
            return true;
        }

        /// <summary>
        /// The cache is keyed case-insensitively, and both true and false results are kept for the
        /// life of the process.
        /// </summary>
        static readonly Dictionary<string, bool> procs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>数据库中是否存在该过程/函数（结果缓存）</summary>
        public static bool HasProc(string procName)
        {
            // Without a name or a database connection, false is returned and nothing is cached.
            if (IsNull(procName) || UI == null || UI.DB == null) return false;
            lock (procs)
            {
                bool has;
                if (procs.TryGetValue(procName, out has)) return has;
                try
                {
                    // The name is trimmed and upper-cased before it is compared with object_name.
                    // Packages count as well as procedures and functions.
                    has = ConvertInt(UI.DB.ExecuteScalarStr(
                        "select count(1) from user_objects where object_name=:1 and object_type in ('PROCEDURE','FUNCTION','PACKAGE')",
                        procName.Trim().ToUpper())) > 0;
                }
                catch { has = false; }
                procs[procName] = has;
                return has;
            }
        }
        #endregion

        #region 转换
        static readonly char[] numTrim = { ' ', '\t', '\r', '\n', '￥', '¥', '%' };

        static string Text(object o)
        {
            if (o == null || o is DBNull) return "";
            return o.ToString().Trim();
        }

        /// <summary>
        /// Typed values are handled before any text parsing. Booleans map to 1 or 0, integral types
        /// and enums convert exactly, and a double that is NaN, infinite or beyond decimal's range
        /// is rejected rather than allowed to overflow.
        /// </summary>
        static bool TryDecimal(object o, out decimal d)
        {
            d = 0;
            if (o == null || o is DBNull) return false;
            if (o is decimal) { d = (decimal)o; return true; }
            if (o is bool) { d = (bool)o ? 1 : 0; return true; }
            if (o is int || o is long || o is short || o is byte || o is sbyte || o is ushort || o is uint || o is ulong)
            { d = Convert.ToDecimal(o); return true; }
            if (o is double || o is float)
            {
                double v = Convert.ToDouble(o);
                if (double.IsNaN(v) || double.IsInfinity(v) || Math.Abs(v) > 7.9e28) return false;
                d = Convert.ToDecimal(v); return true;
            }
            if (o is Enum) { d = Convert.ToInt64(o); return true; }
            // Text is trimmed of whitespace, currency signs and percent signs, and thousands
            // commas are removed. For example "￥1,234.50" becomes "1234.50" and parses to 1234.5,
            // while "50%" parses to 50, not 0.5.
            string s = Text(o).Trim(numTrim).Replace(",", "");
            if (s.Length == 0) return false;
            if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return true;
            double dv;
            // This double fallback catches text that decimal parsing rejects; the same range limit
            // applies.
            if (double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out dv) && Math.Abs(dv) < 7.9e28)
            { d = (decimal)dv; return true; }
            string l = s.ToLower();
            // The words true/是 and false/否 are accepted last, as 1 and 0.
            if (l == "true" || l == "是") { d = 1; return true; }
            if (l == "false" || l == "否") { d = 0; return true; }
            return false;
        }

        public static int ConvertInt(this object o)
        {
            return ConvertInt(o, 0);
        }

        /// <summary>转整数："12.0" → 12，小数四舍五入，无法转换时返回 def</summary>
        public static int ConvertInt(this object o, int def)
        {
            // A boxed int is returned unchanged without parsing.
            if (o is int) return (int)o;
            decimal d;
            if (!TryDecimal(o, out d)) return def;
            // Halves round away from zero: "12.5" gives 13 and "-2.5" gives -3. A value outside
            // the int range after rounding gives def, not a clipped value.
            d = Math.Round(d, 0, MidpointRounding.AwayFromZero);
            if (d > int.MaxValue || d < int.MinValue) return def;
            return (int)d;
        }

        public static short ConvertShort(object o, short def)
        {
            // The short range check comes after the int conversion, so 40000 gives def.
            int i = ConvertInt(o, def);
            return i > short.MaxValue || i < short.MinValue ? def : (short)i;
        }

        public static string ConvertStr(this object o)
        {
            if (o == null || o is DBNull) return "";
            if (o is DateTime)
            {
                DateTime t = (DateTime)o;
                // A date with no time part prints as the date only; any other time prints with
                // hours, minutes and seconds.
                return t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd") : t.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return o.ToString();
        }

        public static decimal ConvertMoney(this object o)
        {
            return ConvertMoney(o, 0m);
        }

        /// <summary>转金额/数量：空串为 0（或 def）</summary>
        public static decimal ConvertMoney(this object o, decimal def)
        {
            decimal d;
            // Blank, null and unparseable input all give def, so "" gives 0 with the one-argument
            // overload.
            return TryDecimal(o, out d) ? d : def;
        }

        public static decimal ToMoney(object o)
        {
            return ConvertMoney(o, 0m);
        }

        public static decimal ToMoney(object o, int def)
        {
            return ConvertMoney(o, def);
        }

        /// <summary>转标志："1"/"True"/"是"/"Y"/1/true 为真</summary>
        public static bool ConvertFlg(this object o)
        {
            if (o == null || o is DBNull) return false;
            if (o is bool) return (bool)o;
            string s = Text(o).ToLower();
            if (s.Length == 0) return false;
            // The named words are checked first. Any other text is treated as a number, where
            // non-zero is true: "2" is true, while "0.0" and "abc" are false.
            switch (s)
            {
                case "true": case "t": case "y": case "yes": case "on": case "是": case "√": return true;
                case "false": case "f": case "n": case "no": case "off": case "否": return false;
            }
            decimal d;
            return TryDecimal(s, out d) && d != 0;
        }

        public static DateTime ConvertDate(this object o)
        {
            return ConvertDate(o, DateTime.MinValue);
        }

        /// <summary>转日期：支持 yyyy-MM-dd、yyyyMMdd、yyyy/MM/dd 等，失败返回 def</summary>
        public static DateTime ConvertDate(this object o, DateTime def)
        {
            if (o == null || o is DBNull) return def;
            if (o is DateTime) return (DateTime)o;
            string s = Text(o);
            if (s.Length == 0) return def;
            DateTime t;
            // Exact invariant formats are tried first. Then the current culture's general parse is
            // tried, then the invariant culture's, and def is returned only when all three fail.
            string[] fmts = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd", "yyyyMMddHHmmss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy.MM.dd" };
            if (DateTime.TryParseExact(s, fmts, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out t)) return t;
            if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out t)) return t;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out t)) return t;
            return def;
        }

        public static Guid ConvertGuid(object o)
        {
            if (o is Guid) return (Guid)o;
            // A 16-byte array is taken as the Guid's raw bytes. Anything else that does not parse
            // gives Guid.Empty.
            if (o is byte[] && ((byte[])o).Length == 16) return new Guid((byte[])o);
            Guid g;
            return Guid.TryParse(Text(o), out g) ? g : Guid.Empty;
        }

        /// <summary>任意值转为单元格文字（bool 为 "1"/"0"）</summary>
        public static string ConvertAny(object o)
        {
            if (o is bool) return (bool)o ? "1" : "0";
            return ConvertStr(o);
        }

        /// <summary>按数据类型转换录入文字，空值为 DBNull</summary>
        public static object ConvertAny(DataType t, string text)
        {
            switch (t)
            {
                case DataType.Decimal:
                case DataType.Status:
                    // A blank Decimal or Status entry gives DBNull; Status is stored as a rounded
                    // int and Decimal as decimal.
                    if (IsNull(text)) return DBNull.Value;
                    return t == DataType.Status ? (object)ConvertInt(text) : ConvertMoney(text);
                case DataType.DateTime:
                    DateTime d = ConvertDate(text, DateTime.MinValue);
                    // Because MinValue is the parse default, an unparseable date is stored as
                    // DBNull.
                    return d == DateTime.MinValue ? (object)DBNull.Value : d;
                case DataType.Boolean:
                    // Booleans never become DBNull; blank text converts to false.
                    return ConvertFlg(text);
                case DataType.Guid:
                    // Blank text gives DBNull, but non-blank text that is not a Guid gives
                    // Guid.Empty.
                    return IsNull(text) ? (object)DBNull.Value : ConvertGuid(text);
                default:
                    return text ?? "";
            }
        }

        public static decimal Round(decimal d)
        {
            return Round(d, 2);
        }

        public static decimal Round(decimal d, int digits)
        {
            // digits is clamped to 0–28, the range Math.Round accepts for decimal. Halves round
            // away from zero, so 2.345 gives 2.35.
            if (digits < 0) digits = 0;
            if (digits > 28) digits = 28;
            return Math.Round(d, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>两位小数文字</summary>
        public static string Round2(decimal d)
        {
            return Round(d, 2).ToString("0.00");
        }

        /// <summary>人民币金额文字：￥12.50</summary>
        public static string ToRMB(this decimal d)
        {
            // Thousands are grouped: 1234.5 gives "￥1,234.50", and a negative amount keeps its
            // sign after the currency symbol.
            return "￥" + Round(d, 2).ToString("#,##0.00");
        }

        /// <summary>去掉多余小数零：12.50 → 12.5</summary>
        public static string DFormat(decimal d)
        {
            // Up to four decimals are kept and trailing zeros dropped: 3.0 gives "3", and 1.23456
            // gives "1.2346".
            return d.ToString("0.####");
        }

        /// <summary>条码规范化：去空格、全角转半角、大写</summary>
        public static object NM2(object barcode)
        {
            // Null and DBNull are passed back unchanged rather than turned into "".
            if (barcode == null || barcode is DBNull) return barcode;
            return ToDBC(barcode.ToString()).Trim().ToUpper();
        }

        public static int GetIntVal(Column c)
        {
            // 列上配置的整数值：ControlText，其次 Memo、CustomFormat
            if (c == null) return 0;
            // The first of the three fields that parses as a number wins, and it is rounded; for
            // example a blank ControlText with Memo "7.6" gives 8.
            foreach (string s in new[] { c.ControlText, c.Memo, c.CustomFormat })
            {
                decimal d;
                if (TryDecimal(s, out d)) return ConvertInt(d);
            }
            return 0;
        }

        public static RetailType GetRetailType(object status)
        {
            // A missing or unparseable status falls back to Retail.
            return (RetailType)ConvertInt(status, (int)RetailType.Retail);
        }

        /// <summary>状态是否在列表中，如 ("8,64", row["Status"])</summary>
        public static bool GetStatus(string flags, object status)
        {
            if (IsNull(flags)) return false;
            // The status is normalised through ConvertInt, so 64.0 matches "64" in a list such as
            // "8,64". Entries are compared after trimming.
            string s = ConvertInt(status).ToString();
            foreach (string f in flags.Split(','))
                if (f.Trim() == s) return true;
            return false;
        }

        public static bool IsZero(object o)
        {
            // Unparseable values also count as zero.
            return ConvertMoney(o) == 0;
        }

        /// <summary>空值：null、DBNull、空或空白串</summary>
        public static bool IsNull(this object s)
        {
            if (s == null || s is DBNull) return true;
            if (s is string) return ((string)s).Trim().Length == 0;
            // A non-string value is empty only if its ToString is blank, so the number 0 is not
            // empty.
            return s.ToString().Trim().Length == 0;
        }
        #endregion

        #region 提示音 / 语音 / 等待
        static readonly object dingLock = new object();

        public static void Ding()
        {
            Ding(true);
        }

        /// <summary>提示音：ok 播 Ding1，否则播 Ding2；未设置则静音</summary>
        public static void Ding(bool ok)
        {
            try
            {
                lock (dingLock)
                {
                    // An unset stream silences that sound. All failures, including playback
                    // errors, are swallowed by the outer catch.
                    Stream s = ok ? Ding1 : Ding2;
                    if (s == null) return;
                    SoundPlayer p = ok ? player : player2;
                    // A new player is made only when none exists or the stream was replaced;
                    // otherwise the cached one is reused. In both cases the stream is rewound so
                    // the sound plays from its start.
                    if (p == null || p.Stream != s)
                    {
                        if (s.CanSeek) s.Position = 0;
                        p = new SoundPlayer(s);
                        if (ok) player = p; else player2 = p;
                    }
                    else if (s.CanSeek) s.Position = 0;
                    p.Play();
                }
            }
            catch { }
        }

        /// <summary>朗读文字（无语音组件时静默）</summary>
        public static void Speaking(string text)
        {
            if (IsNull(text)) return;
            try
            {
                Speak(text);
            }
            catch { }
        }

        /// <summary>
        /// NoInlining keeps the System.Speech reference in this method, so a missing speech
        /// assembly fails at the call inside Speaking's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Speak(string text)
        {
            var syn = new System.Speech.Synthesis.SpeechSynthesizer();
            // Each call creates its own synthesizer, which disposes itself once asynchronous
            // speech finishes.
            syn.SpeakCompleted += delegate { syn.Dispose(); };
            syn.SpeakAsync(text);
        }

        public static void Sleep(int ms)
        {
            // Zero or negative values return immediately without sleeping.
            if (ms > 0) Thread.Sleep(ms);
        }

        public static void DoEvents()
        {
            Application.DoEvents();
        }

        /// <summary>复选样式按钮图片</summary>
        public static Image CheckImage(bool isChecked)
        {
            return CheckImage(isChecked, false);
        }

        public static Image CheckImage(bool isChecked, bool alt)
        {
            if (isChecked) return Normetro.Frame.WinUI.Properties.Resources._checked;
            // alt selects the larger unchecked image; the checked image is the same either way.
            return alt ? Normetro.Frame.WinUI.Properties.Resources._unchecked32 : Normetro.Frame.WinUI.Properties.Resources._unchecked;
        }
        #endregion
    }
}
