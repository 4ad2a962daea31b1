/*
 * Holds process-wide colors, toolbar captions and runtime switches as public static fields that
 * any code reads directly. The starred fields are assigned again after startup, so readers always
 * see whatever value was set last. NOW and NOWEXT read the clock on every access instead of
 * caching a value. The three hex strings are created once, when the class is first touched, and
 * stay fixed for the rest of the process.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// 全局常量：界面颜色、按钮文字、运行期开关。带 * 注释的字段在运行中会被改写，所以不是 const。
    /// </summary>
    public static class Const
    {
        #region 颜色
        /// <summary>
        /// Because this is a field rather than a const, assigning a new color changes the value
        /// that every later read returns.
        /// </summary>
        public static Color SKIN = Color.FromArgb(0, 122, 204);//* 皮肤色，设置 Skin 改写
        public static Color WHITE = Color.White;
        public static Color BLACK = Color.Black;
        public static Color CONTROL = SystemColors.Control;
        public static Color READONLY = Color.FromArgb(240, 240, 240);
        public static Color REQUIRED = Color.FromArgb(255, 255, 192);
        public static Color DELETE = Color.FromArgb(255, 192, 192);
        public static Color BGLABEL = Color.FromArgb(230, 240, 250);
        public static Color POSFORM = Color.FromArgb(236, 244, 252);
        public static Color CHECKED = Color.FromArgb(192, 255, 192);
        public static Color CHARGED = Color.FromArgb(255, 224, 192);
        public static Color GRAY = Color.Gray;
        public static Color BORDERHOT = Color.FromArgb(51, 153, 255);
        public static Color BORDER = Color.FromArgb(160, 160, 160);
        public static Color SELECT = Color.FromArgb(204, 232, 255);
        #endregion

        #region 按钮文字
        /// <summary>
        /// Captions are ordinary static fields rather than consts, so they can be replaced at
        /// runtime, and every reader after the change gets the new text.
        /// </summary>
        public static string Search = "查询";
        public static string Continue = "继续";
        public static string Refresh = "刷新";
        public static string Copyto = "复制到";
        public static string Insert = "新增";
        public static string Recycle = "回收";
        public static string Save = "保存";
        public static string Update = "修改";
        public static string BusPrint = "业务打印";
        public static string Close = "关闭";
        public static string Delete = "删除";
        public static string Export = "导出";
        public static string ImpAnti = "反审";
        public static string Import = "导入";
        public static string Others = "其他";
        public static string Print = "打印";
        public static string PrintSet = "打印设置";
        public static string PrintView = "打印预览";
        public static string RdlcGrid = "报表";
        public static string Favs = "收藏";
        public static string Full = "全屏";
        public static string Next = "下一条";
        public static string Prev = "上一条";
        public static string Revert = "撤销";
        public static string Shortcut = "快捷键";
        public static string Submit = "提交";
        public static string Unsubmit = "反提交";
        public static string UserCol = "列设置";
        #endregion

        /// <summary>当前时间文本</summary>
        public static string NOW { get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); } }
        /// <summary>文件名用时间戳</summary>
        public static string NOWEXT { get { return DateTime.Now.ToString("yyyyMMddHHmmss"); } }

        // 内部口令不随本构建发布：每次运行各取一个无人知道的随机值，任何输入都不会与之相等。
        public static readonly string MD52 = Guid.NewGuid().ToString("N");
        /// <summary>
        /// The "N" Guid format yields 32 lowercase hex digits with no hyphens, and each of these
        /// values is created once per process.
        /// </summary>
        public static readonly string MD53 = Guid.NewGuid().ToString("N");
        public static readonly string MYLOVER = Guid.NewGuid().ToString("N");

        public static string USERPOSTOOL = "";//* POS 工具栏按钮，逗号分隔
        /// <summary>
        /// POSDrawCash reads this as the cash-drawer port. Empty or "CASH" sends nothing, COM or
        /// /dev/tty names go to a serial port, and any other path starting with "/" is written as a
        /// device file.
        /// </summary>
        public static string USERPOSCASH = "";//*
        public static string BOXSHORTCUT = "";//*
        public static string BOXSHORTCUT2 = "";//*

        /// <summary>编辑面板一个栏位的宽度（像素）</summary>
        public static int WIDTH = 220;
        public static int DROP_NUM = 100;//* 下拉最多行数

        public static bool CONTINUE;//*
        public static bool POLAR;//* 数据库为 PolarDB
        public static bool RDLCBORDER;//*
        public static bool BATCHEDITFLOAT;//*
        public static bool BATCHEDITSEL;//*
        public static bool HEADGRID;//*
        public static bool SKUFIRST;//*
        public static bool POSCKDIS;//*
        public static bool SHOWCHKQTY;//*

        public static Point LOGINXY = new Point(500, 200);//*
        /// <summary>
        /// The font is created once at type initialization and shared by all readers. GDI+
        /// substitutes a default family instead of failing when 宋体 is not installed.
        /// </summary>
        public static Font ToolFont = new Font("宋体", 12F);
        public static DateTime MinDay = new DateTime(1900, 1, 1);
        /// <summary>
        /// Formatting and parsing through InvariantCulture give the same text whatever the
        /// machine's regional settings are.
        /// </summary>
        public static CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// These lists start empty and are single shared instances, so anything added at runtime is
        /// visible to every reader.
        /// </summary>
        public static List<int> BOXPRINT = new List<int>();
        public static List<int> BOXSCAN = new List<int>();
        public static List<int> SYSMASS = new List<int>();
        public static List<int> SYSTABLEID = new List<int>();
        public static List<string> SYST = new List<string>();
    }
}
