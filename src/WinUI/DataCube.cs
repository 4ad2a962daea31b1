/*
 * Runs a multi-dimensional summary query, shows it in a read-only grid, and converts the result to
 * HTML or an Excel workbook. OnLoad takes the table id from a syscube row in Tag when there is
 * one, then builds the Builder, whose GetCubeInit prepares B.SQLS and the search panel. DoSearch
 * reads the conditions on the UI thread, runs either the table's Loading procedure or B.SQLS in
 * the background, and keeps the result in data for Export. Export always writes HTML first; for
 * Excel it reparses that file through Html2Excel with regular expressions. ListLayout builds the
 * shared list layout whose control names the Builder looks up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AxDynamiCubeLib;
using Normetro.Frame.Common;
using Excel = Microsoft.Office.Interop.Excel;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 多维分析：按表定义的维度(DCRow)分组、对数据项(DCData)汇总（Builder.GetCubeInit 生成 SQLS），
    /// 查询条件在 plSearch。表有 Loading 过程时改由过程按条件 XML 返回结果。
    /// 作为模块打开时 TableId 为表ID；DoCube 打开时 Tag 为 syscube 行（TABLEID）。
    /// 结果可导出为 HTML 或 Excel；静态方法 Cube2Html/Html2Excel 供转换模式(Program)使用。
    /// </summary>
    public class DataCube : FormBase
    {
        private ListLayout ui;
        private DataGridView gridCube;
        /// <summary>
        /// Last search result; Export refuses to run while it is null or empty.
        /// </summary>
        private DataTable data;

        public DataCube()
        {
            // Built without a pager or a FlexCell grid, because this form shows its result in its
            // own DataGridView.
            ui = ListLayout.Build(this, false, false);
            Name = "DataCube";
            Text = "多维分析";
            gridCube = new DataGridView();
            gridCube.Name = "gridCube";
            gridCube.Dock = DockStyle.Fill;
            gridCube.ReadOnly = true;
            gridCube.AllowUserToAddRows = gridCube.AllowUserToDeleteRows = false;
            gridCube.RowHeadersVisible = false;
            gridCube.BackgroundColor = SystemColors.Window;
            gridCube.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            ui.gbMain.Controls.Add(gridCube);
            // Moving the grid to the front of the z-order makes it docked last, so its Fill takes
            // only the space left by the search and action panels and the status box.
            gridCube.BringToFront();
            ui.toolAct.Items.AddRange(new ToolStripItem[] {
                ListLayout.Button("btSearch", Const.Search, Properties.Resources.searchor, true),
                ListLayout.Sep("sp1"),
                ListLayout.Button("btExcel", "导出Excel", Properties.Resources.exporttoexcel, true),
                ListLayout.Button("btHtml", "导出HTML", Properties.Resources.export, true),
                ListLayout.Sep("sp2"),
                ListLayout.Button("btMax", "", Properties.Resources.max, false),
                ListLayout.Button("btClose", Const.Close, Properties.Resources.close, true)
            });
            ui.toolAct.ItemClicked += toolAct_ItemClicked;
        }

        public override void OnLoad()
        {
            try
            {
                // When opened from a cube list, the row in Tag supplies TableId; this must happen
                // before the Builder is created, because the Builder is created with TableId.
                DataRow cube = Tag as DataRow;
                if (cube != null)
                {
                    if (cube.Table.Columns.Contains("TABLEID")) TableId = Func.ConvertInt(cube["TABLEID"]);
                    if (cube.Table.Columns.Contains("DISPNAME")) Text = Func.ConvertStr(cube["DISPNAME"]);
                }
                B = new Builder(this, TableId, Cascade);
                B.GetCubeInit();
                // DISPNAME is applied again after GetCubeInit, so the row's name is the final
                // title of the form.
                if (cube != null && cube.Table.Columns.Contains("DISPNAME")) Text = Func.ConvertStr(cube["DISPNAME"]);
            }
            catch (Exception ex)
            {
                // On failure the form stays open; B may then be null, and DoSearch checks for that
                // before running.
                ShowWarning(ex);
            }
        }

        private void toolAct_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "btSearch":
                    DoSearch();
                    break;
                case "btExcel":
                    Export(true);
                    break;
                case "btHtml":
                    Export(false);
                    break;
                case "btMax":
                    bool hide = B._Search.Visible;
                    B._Search.Visible = !hide;
                    break;
                case "btClose":
                    Close();
                    break;
            }
        }

        /// <summary>按查询条件取分析结果</summary>
        public void DoSearch()
        {
            if (B == null || B.T == null) return;
            string where, xml;
            try
            {
                where = B.GetSearchSql()[0].Replace(B.T.TableName + ".", "m.");
                // The cube conditions are packed into one <T> element; only the Loading procedure
                // path uses them.
                xml = "<T>" + string.Join("", B.GetSearchCube().ToArray()) + "</T>";
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
                return;
            }
            DataTable dt = null;
            // Read into a local before the background work starts, so the worker does not need B.T
            // for this value.
            string loading = B.T.Loading;
            ui.userWait1.RunAync(delegate
            {
                // With a Loading procedure, the procedure receives user, table id and conditions
                // XML, and its first result table is shown; otherwise the formatted SQL is run
                // directly.
                if (!Func.IsNull(loading))
                    dt = DB.ExecuteDataSet(loading, UserId, B.T.ID, xml).Tables[0];
                else
                    dt = DB.ExecuteDataTable(string.Format(B.SQLS, where));
            }, delegate
            {
                // Runs after the background query; data is set here so Export only sees results
                // that were actually displayed.
                data = dt;
                gridCube.DataSource = dt;
                ui.txSqlx.Text = string.Format("共 {0} 行", dt == null ? 0 : dt.Rows.Count);
            });
        }

        private void Export(bool excel)
        {
            if (data == null || data.Rows.Count == 0)
            {
                ShowWarning("请先查询！");
                return;
            }
            // Slashes are removed from the title so it cannot add folders to the path under
            // Func.Local; Const.NOWEXT is appended to the name.
            string name = Func.Local + Text.Replace("\\", "").Replace("/", "") + Const.NOWEXT;
            try
            {
                string html = name + ".html";
                // The HTML is always written, with two decimals and UTF-16 encoding, because the
                // Excel export is built from this file.
                WriteHtml(data, Text, html, 2, Encoding.Unicode);
                if (excel)
                {
                    // Level 0 means no column is kept as text, so a cell such as "001" in a
                    // dimension column is stored as the number 1.
                    Html2Excel(html, name + ".xlsx", 0);
                    ProcessStart(name + ".xlsx");
                }
                else ProcessStart(html);
            }
            catch (Exception ex)
            {
                ShowWarning(ex);
            }
        }

        #region 转换(Program 转换模式)
        /// <summary>
        /// 把已加载的多维分析(cube.Data)写成 HTML 表格，编码为 Encoding.Default（调用方再转存为 UTF-16）。
        /// format 大于 0 时数值保留 format 位小数，否则原样输出。
        /// </summary>
        public static void Cube2Html(AxDCube cube, string htmlFile, int format)
        {
            // The page title is the output file name without its extension.
            WriteHtml(cube.Data, Path.GetFileNameWithoutExtension(htmlFile), htmlFile, format, Encoding.Default);
        }

        private static void WriteHtml(DataTable dt, string title, string htmlFile, int format, Encoding enc)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><head><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head><body>\r\n");
            sb.Append("<table border=\"1\" cellspacing=\"0\" cellpadding=\"2\">\r\n<tr>");
            if (dt != null)
            {
                foreach (DataColumn c in dt.Columns)
                    sb.Append("<th>").Append(WebUtility.HtmlEncode(c.Caption)).Append("</th>");
                sb.Append("</tr>\r\n");
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("<tr>");
                    foreach (DataColumn c in dt.Columns)
                    {
                        object v = dr[c];
                        // Only these numeric CLR types count as numbers; numbers held in strings
                        // are written as text and left-aligned.
                        bool num = v is decimal || v is double || v is float || v is int || v is long || v is short;
                        // DBNull becomes an empty cell; with format 2, 3.5 is written as "3.50",
                        // and with format 0 it stays "3.5". Both use the invariant culture, so the
                        // decimal point is always a dot.
                        string text = v == DBNull.Value ? "" :
                            num && format > 0 ? Convert.ToDecimal(v).ToString("F" + format, CultureInfo.InvariantCulture) :
                            Convert.ToString(v, CultureInfo.InvariantCulture);
                        sb.Append(num ? "<td align=\"right\">" : "<td>").Append(WebUtility.HtmlEncode(text)).Append("</td>");
                    }
                    sb.Append("</tr>\r\n");
                }
            }
            else sb.Append("</tr>\r\n");
            sb.Append("</table></body></html>");
            File.WriteAllText(htmlFile, sb.ToString(), enc);
        }

        /// <summary>
        /// 读取 HTML 表格（th/td，支持 colspan），写入新工作簿并存为 xlsx。
        /// 前 level 列是维度，保持文本；其余列能转成数的按数值写入。第一行为表头。
        /// </summary>
        public static void Html2Excel(string html, string xlsx, short level)
        {
            // The whole file is parsed into rows of plain strings before Excel is started.
            List<List<string>> rows = ParseHtmlTable(File.ReadAllText(html));
            Excel.Application app = new Excel.Application();
            Excel.Workbook book = app.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
            try
            {
                Excel.Worksheet sheet = (Excel.Worksheet)book.ActiveSheet;
                // Sheet names are limited to 31 characters, so longer file names are cut to fit.
                sheet.Name = Path.GetFileNameWithoutExtension(xlsx).Length > 31 ? Path.GetFileNameWithoutExtension(xlsx).Substring(0, 31) : Path.GetFileNameWithoutExtension(xlsx);
                // The first level columns are formatted as text before any value is written, so
                // codes keep leading zeros.
                for (int c = 1; c <= level; c++)
                    ((Excel.Range)sheet.Columns[c, Type.Missing]).NumberFormat = "@";
                for (int r = 0; r < rows.Count; r++)
                {
                    for (int c = 0; c < rows[r].Count; c++)
                    {
                        string text = rows[r][c];
                        // Empty cells are left blank rather than written as empty strings.
                        if (text.Length == 0) continue;
                        double d;
                        // The header row is always text; other cells from column level on are
                        // stored as numbers when they parse with invariant number rules, so
                        // "1,234.50" becomes 1234.5.
                        if (r > 0 && c >= level && double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d))
                            sheet.Cells[r + 1, c + 1] = d;
                        else
                            sheet.Cells[r + 1, c + 1] = text;
                    }
                }
                // Any existing file is deleted first, so SaveAs never finds a file already at that
                // path.
                if (File.Exists(xlsx)) File.Delete(xlsx);
                object opt = Type.Missing;
                book.SaveAs(xlsx, Excel.XlFileFormat.xlOpenXMLWorkbook, opt, opt, false, false,
                    Excel.XlSaveAsAccessMode.xlNoChange, opt, opt, opt, opt, opt);
            }
            finally
            {
                // Runs even when writing fails: the workbook is closed without saving again and
                // Excel is quit.
                book.Close(false, Type.Missing, Type.Missing);
                app.Quit();
            }
        }

        /// <summary>
        /// Matches each table row lazily and across line breaks; group 1 is the row's inner HTML.
        /// </summary>
        private static readonly Regex RowRx = new Regex(@"<tr\b[^>]*>(.*?)</tr>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// The back-reference \1 makes a td close with &lt;/td&gt; and a th with &lt;/th&gt;; group
        /// 2 holds the cell's attributes and group 3 its content.
        /// </summary>
        private static readonly Regex CellRx = new Regex(@"<t([dh])\b([^>]*)>(.*?)</t\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Reads the colspan number whether it is quoted or not.
        /// </summary>
        private static readonly Regex SpanRx = new Regex(@"colspan\s*=\s*[""']?(\d+)", RegexOptions.IgnoreCase);
        private static readonly Regex TagRx = new Regex(@"<br\s*/?>|<[^>]+>", RegexOptions.IgnoreCase);

        /// <summary>HTML 中各行单元格的文字；colspan 的后续列留空</summary>
        private static List<List<string>> ParseHtmlTable(string html)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (Match tr in RowRx.Matches(html))
            {
                List<string> cells = new List<string>();
                foreach (Match td in CellRx.Matches(tr.Groups[1].Value))
                {
                    // <br> becomes a line break and every other tag is removed, so only the cell's
                    // text is left.
                    string text = TagRx.Replace(td.Groups[3].Value, m => m.Value.StartsWith("<br", StringComparison.OrdinalIgnoreCase) ? "\n" : "");
                    // Entities are decoded and non-breaking spaces turned into normal spaces
                    // before trimming, so "&nbsp;12&nbsp;" becomes "12".
                    cells.Add(WebUtility.HtmlDecode(text).Replace("\u00a0", " ").Trim());
                    Match span = SpanRx.Match(td.Groups[2].Value);
                    int n = span.Success ? int.Parse(span.Groups[1].Value) : 1;
                    // A cell spanning n columns adds n-1 empty strings, so later cells stay in
                    // their columns: <td colspan="3">A</td><td>B</td> gives A, "", "", B.
                    for (int i = 1; i < n; i++) cells.Add("");
                }
                rows.Add(cells);
            }
            return rows;
        }
        #endregion
    }

    /// <summary>
    /// 列表型窗体（MatrixSku/MatrixMat/MatrixStock/DataCube/SysImport/BatchScan 等）共用的界面：
    /// 与 DataList 相同的控件名 gbMain/plSearch/toolAct/toolNavi/grid1/txSqlx/plChild/userWait1，
    /// Builder 按名称查找这些控件（GetListInit、GetCubeInit、构造函数）。
    /// </summary>
    internal class ListLayout
    {
        public GroupBox gbMain;
        public Panel plSearch;
        public Panel plAct;
        public ToolStrip toolAct;
        public BindingNavigator toolNavi;
        public FlexCell.Grid grid1;
        public TextBox txSqlx;
        public Panel plChild;
        /// <summary>
        /// Bottom strip of gbMain; it is empty at height 0 until a caller adds buttons and sets its
        /// height.
        /// </summary>
        public Panel plBtm;
        public UserWait userWait1;

        /// <summary>
        /// 在 form 上建立列表界面。navi=false 时不建分页条；grid=false 时不建表格（由调用方放自己的内容）。
        /// plBtm 是 gbMain 底部的空面板（高度 0，调用方需要时放按钮并设高度）。
        /// </summary>
        public static ListLayout Build(FormBase form, bool navi, bool grid)
        {
            ListLayout l = new ListLayout();
            form.SuspendLayout();
            l.userWait1 = new UserWait();
            // Anchored on all sides rather than docked, so it grows with the form and covers it
            // when shown.
            l.userWait1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.userWait1.BackColor = Color.Transparent;
            l.userWait1.Location = new Point(3, 3);
            l.userWait1.Name = "userWait1";
            l.userWait1.Padding = new Padding(25);
            l.userWait1.Size = new Size(786, 520);
            l.userWait1.Visible = false;

            l.gbMain = new GroupBox();
            l.gbMain.Dock = DockStyle.Fill;
            l.gbMain.Name = "gbMain";
            l.gbMain.Padding = new Padding(8, 3, 8, 8);
            l.gbMain.Text = Const.Search;

            l.plSearch = new Panel();
            l.plSearch.AutoSize = true;
            l.plSearch.Dock = DockStyle.Top;
            l.plSearch.Name = "plSearch";

            l.plAct = new Panel();
            l.plAct.Dock = DockStyle.Top;
            l.plAct.Height = 32;
            l.plAct.Name = "plAct";

            l.toolAct = new ToolStrip();
            l.toolAct.AutoSize = false;
            l.toolAct.BackColor = SystemColors.Window;
            l.toolAct.Font = new Font("宋体", 10F);
            l.toolAct.GripStyle = ToolStripGripStyle.Hidden;
            l.toolAct.Name = "toolAct";
            l.toolAct.Size = new Size(570, 30);
            l.toolAct.Dock = DockStyle.Fill;
            l.plAct.Controls.Add(l.toolAct);

            l.txSqlx = new TextBox();
            l.txSqlx.BackColor = SystemColors.Window;
            l.txSqlx.BorderStyle = BorderStyle.None;
            l.txSqlx.Dock = DockStyle.Bottom;
            l.txSqlx.Font = new Font("宋体", 11F);
            l.txSqlx.Name = "txSqlx";
            l.txSqlx.ReadOnly = true;

            l.plBtm = new Panel();
            l.plBtm.Dock = DockStyle.Bottom;
            l.plBtm.Height = 0;
            l.plBtm.Name = "plBtm";

            if (grid)
            {
                l.grid1 = new FlexCell.Grid();
                l.grid1.CheckedImage = Properties.Resources._checked;
                l.grid1.UncheckedImage = Properties.Resources._unchecked;
                l.grid1.DefaultFont = new Font("宋体", 9F);
                l.grid1.Dock = DockStyle.Fill;
                l.grid1.Font = new Font("宋体", 10F);
                l.grid1.GridColor = Color.FromArgb(192, 192, 192);
                l.grid1.Name = "grid1";
                l.grid1.Rows = 2;
                l.gbMain.Controls.Add(l.grid1);
            }
            // The order of adding sets the docking: the last added are laid out first, so plBtm
            // takes the bottom edge, plSearch the top, plAct and toolNavi stack below it, txSqlx
            // sits above plBtm, and grid1 fills what is left.
            l.gbMain.Controls.Add(l.txSqlx);
            if (navi)
            {
                l.toolNavi = CreateNavi();
                l.gbMain.Controls.Add(l.toolNavi);
            }
            l.gbMain.Controls.Add(l.plAct);
            l.gbMain.Controls.Add(l.plSearch);
            l.gbMain.Controls.Add(l.plBtm);

            l.plChild = new Panel();
            l.plChild.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            l.plChild.Location = new Point(5, 16);
            l.plChild.Name = "plChild";
            l.plChild.Size = new Size(780, 500);
            l.plChild.Font = new Font("宋体", 10F);

            form.AutoScaleBaseSize = new Size(7, 16);
            form.BackColor = SystemColors.Window;
            form.ClientSize = new Size(800, 560);
            form.Controls.Add(l.gbMain);
            // plChild is anchored, not docked, so it overlays gbMain at a fixed offset instead of
            // taking dock space.
            form.Controls.Add(l.plChild);
            form.Controls.Add(l.userWait1);
            // Keeps the wait panel in front of every other control on the form.
            l.userWait1.BringToFront();
            form.Font = new Font("宋体", 10F);
            form.Padding = new Padding(3);
            form.ResumeLayout(false);
            return l;
        }

        /// <summary>分页条，项目名与 DataList 一致</summary>
        private static BindingNavigator CreateNavi()
        {
            BindingNavigator n = new BindingNavigator(true);
            // The navigator is created with its standard items, which are then cleared, so the
            // add, delete and count slots are set to null and do not point to removed items.
            n.Items.Clear();
            n.AddNewItem = n.DeleteItem = null;
            n.CountItem = null;
            n.AutoSize = false;
            n.Dock = DockStyle.Top;
            n.Font = new Font("宋体", 10F);
            n.GripStyle = ToolStripGripStyle.Hidden;
            n.Name = "toolNavi";
            n.RenderMode = ToolStripRenderMode.System;
            n.Size = new Size(570, 25);
            ToolStripButton selAll = Button("toolSelAll", Func.StrConv("全选"), Func.CheckImage(false), true);
            ToolStripButton first = Button("toolFirst", "首页", Properties.Resources.min2, false);
            ToolStripButton prev = Button("toolPrev", "上页", Properties.Resources.goup, false);
            ToolStripTextBox page = new ToolStripTextBox();
            page.Name = "toolPage";
            page.AutoSize = false;
            page.Size = new Size(30, 21);
            page.Text = "0";
            page.BorderStyle = BorderStyle.None;
            page.TextBoxTextAlign = HorizontalAlignment.Center;
            ToolStripButton next = Button("toolNext", "下页", Properties.Resources.godown, false);
            ToolStripButton last = Button("toolLast", "末页", Properties.Resources.max1, false);
            ToolStripComboBox size = new ToolStripComboBox();
            size.Name = "toolPageSize";
            size.DropDownStyle = ComboBoxStyle.DropDownList;
            size.Size = new Size(75, 25);
            ToolStripLabel sum = new ToolStripLabel("共有 0 条信息，当前 0/0 页");
            sum.Name = "toolSum";
            ToolStripButton refresh = Button("toolRefresh", Const.Refresh, Properties.Resources.refresh, true);
            n.Items.AddRange(new ToolStripItem[] {
                selAll, first, prev, Sep("toolPrevSp"), page, Sep("toolNextSp"), next, last, Sep("toolPageSp"),
                size, Sep("toolSumSp"), sum, Sep("toolRefreshSp"), refresh });
            n.MoveFirstItem = first;
            n.MovePreviousItem = prev;
            n.MoveNextItem = next;
            n.MoveLastItem = last;
            // The page box doubles as the navigator's position field.
            n.PositionItem = page;
            return n;
        }

        public static ToolStripButton Button(string name, string text, Image image, bool showText)
        {
            ToolStripButton b = new ToolStripButton(text, image);
            b.Name = name;
            b.ImageScaling = ToolStripItemImageScaling.None;
            b.DisplayStyle = showText ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
            return b;
        }

        public static ToolStripSeparator Sep(string name)
        {
            ToolStripSeparator s = new ToolStripSeparator();
            s.Name = name;
            return s;
        }

        /// <summary>"连续"开关按钮（Const.CONTINUE），与矩阵录入一致</summary>
        public static ToolStripButton ContinueButton()
        {
            // The button state comes from the global Const.CONTINUE, and every click writes back
            // to it, so all windows with this button share one setting.
            ToolStripButton b = Button("btContinue", "连续", Const.CONTINUE ? Properties.Resources._checked : Properties.Resources._unchecked, true);
            b.Checked = Const.CONTINUE;
            b.Click += delegate
            {
                b.Checked = !b.Checked;
                b.Image = b.Checked ? Properties.Resources._checked : Properties.Resources._unchecked;
                Const.CONTINUE = b.Checked;
            };
            return b;
        }
    }
}
