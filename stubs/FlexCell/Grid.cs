// Stand-in for FlexCell.NET's Grid control (commercial, no package): the cell table, its properties, methods and
// events as callers in src/ use them. Drawing and user input are in GridView.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace FlexCell
{
    public partial class Grid : Control
    {
        #region delegates and event args
        public delegate void ClickEventHandler(object Sender, EventArgs e);
        public delegate void DoubleClickEventHandler(object Sender, EventArgs e);
        public delegate void ScrollEventHandler(object Sender, EventArgs e);
        public delegate void KeyDownEventHandler(object Sender, KeyEventArgs e);
        public delegate void KeyUpEventHandler(object Sender, KeyEventArgs e);
        public delegate void MouseDownEventHandler(object Sender, MouseEventArgs e);
        public delegate void CellChangeEventHandler(object Sender, CellChangeEventArgs e);
        public delegate void CellChangingEventHandler(object Sender, CellChangingEventArgs e);
        public delegate void EnterRowEventHandler(object Sender, EnterRowEventArgs e);
        public delegate void GetCellTextEventHandler(object Sender, GetCellTextEventArgs e);
        public delegate void OwnerDrawCellEventHandler(object Sender, OwnerDrawCellEventArgs e);
        public delegate void ButtonClickEventHandler(object Sender, ButtonClickEventArgs e);
        public delegate void ComboClickEventHandler(object Sender, ComboClickEventArgs e);
        public delegate void ComboDropDownEventHandler(object Sender, ComboDropDownEventArgs e);
        public delegate void HyperLinkClickEventHandler(object Sender, HyperLinkClickEventArgs e);
        public delegate void BeforeUserSortEventHandler(object Sender, BeforeUserSortEventArgs e);
        public delegate void AfterUserSortEventHandler(object Sender, AfterUserSortEventArgs e);
        public delegate void ColWidthChangeEventHandler(object Sender, ColWidthChangeEventArgs e);

        /// <summary>Raised after a cell's text changed (by the user or by code).</summary>
        public class CellChangeEventArgs : EventArgs
        {
            public CellChangeEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; private set; }
            public int Col { get; private set; }
        }
        /// <summary>Raised while a cell's text changes; Cell.Text already gives the new text.</summary>
        public class CellChangingEventArgs : EventArgs
        {
            public CellChangingEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; private set; }
            public int Col { get; private set; }
        }
        public class EnterRowEventArgs : EventArgs
        {
            internal EnterRowEventArgs(int row) { Row = row; }
            public int Row { get; private set; }
        }
        /// <summary>Lets the owner supply a cell's text (virtual mode): set Text and Changed = true.</summary>
        public class GetCellTextEventArgs : EventArgs
        {
            internal GetCellTextEventArgs(int row, int col, string text) { Row = row; Col = col; Text = text; }
            public int Row { get; private set; }
            public int Col { get; private set; }
            public string Text { get; set; }
            public bool Changed { get; set; }
        }
        /// <summary>Raised after a cell is drawn when DrawMode is OwnerDraw; the handler draws on top.</summary>
        public class OwnerDrawCellEventArgs : EventArgs
        {
            internal OwnerDrawCellEventArgs(int row, int col, Graphics g, Rectangle bounds) { Row = row; Col = col; Graphics = g; Bounds = bounds; }
            public int Row { get; private set; }
            public int Col { get; private set; }
            public Graphics Graphics { get; private set; }
            public Rectangle Bounds { get; private set; }
        }
        public class ButtonClickEventArgs : EventArgs
        {
            internal ButtonClickEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; private set; }
            public int Col { get; private set; }
        }
        public class ComboClickEventArgs : EventArgs
        {
            internal ComboClickEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; private set; }
            public int Col { get; private set; }
        }
        /// <summary>Raised before the list of a ComboBox cell opens, so the owner can fill Grid.ComboBox(..).</summary>
        public class ComboDropDownEventArgs : EventArgs
        {
            internal ComboDropDownEventArgs(int row, int col) { Row = row; Col = col; }
            public int Row { get; private set; }
            public int Col { get; private set; }
        }
        /// <summary>Raised when a cell holding a link is clicked; set URL and Changed to follow another (or no) link.</summary>
        public class HyperLinkClickEventArgs : EventArgs
        {
            internal HyperLinkClickEventArgs(int row, int col, string url) { Row = row; Col = col; URL = url; }
            public int Row { get; private set; }
            public int Col { get; private set; }
            public string URL { get; set; }
            public bool Changed { get; set; }
        }
        public class BeforeUserSortEventArgs : EventArgs
        {
            internal BeforeUserSortEventArgs(int col) { Col = col; }
            public int Col { get; private set; }
        }
        public class AfterUserSortEventArgs : EventArgs
        {
            internal AfterUserSortEventArgs(int col) { Col = col; }
            public int Col { get; private set; }
        }
        public class ColWidthChangeEventArgs : EventArgs
        {
            internal ColWidthChangeEventArgs(int col) { Col = col; }
            public int Col { get; private set; }
        }

        public new event ClickEventHandler Click;
        public new event DoubleClickEventHandler DoubleClick;
        public new event KeyDownEventHandler KeyDown;
        public new event KeyUpEventHandler KeyUp;
        public new event MouseDownEventHandler MouseDown;
        public event ScrollEventHandler Scroll;
        public event CellChangeEventHandler CellChange;
        public event CellChangingEventHandler CellChanging;
        public event EnterRowEventHandler EnterRow;
        public event GetCellTextEventHandler GetCellText;
        public event OwnerDrawCellEventHandler OwnerDrawCell;
        public event ButtonClickEventHandler ButtonClick;
        public event ComboClickEventHandler ComboClick;
        public event ComboDropDownEventHandler ComboDropDown;
        public event HyperLinkClickEventHandler HyperLinkClick;
        public event BeforeUserSortEventHandler BeforeUserSort;
        public event AfterUserSortEventHandler AfterUserSort;
        public event ColWidthChangeEventHandler ColWidthChange;
        #endregion

        readonly List<RowData> rows = new List<RowData>();
        readonly List<ColData> cols = new List<ColData>();
        readonly List<int[]> merges = new List<int[]>(); // {r1, c1, r2, c2}
        readonly PageSetup pageSetup = new PageSetup();
        bool autoRedraw = true, inChange, inGetText;
        int activeRow, activeCol, anchorRow, anchorCol, topRow, leftCol, fixedCols = 1, frozenCols, frozenRows, frozenBottomRows;

        public Grid()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = Color.White;
            AllowUserSort = true;
            AllowUserResizing = ResizeEnum.Both;
            MultiSelect = true;
            DisplayFocusRect = true;
            DefaultRowHeight = 20;
            GridColor = Color.FromArgb(192, 192, 192);
            BackColorBkg = SystemColors.AppWorkspace;
            BackColorSel = Color.FromArgb(204, 224, 255);
            SelectionBorderColor = Color.Black;
            InitView();
            Rows = 50;
            Cols = 5;
            activeRow = anchorRow = 1;
            activeCol = anchorCol = 1;
        }

        #region table size and lookup
        /// <summary>Number of rows including the header row 0.</summary>
        public int Rows
        {
            get { return rows.Count; }
            set
            {
                int n = Math.Max(1, value);
                if (n == rows.Count) return;
                EndEdit(true);
                while (rows.Count > n) rows.RemoveAt(rows.Count - 1);
                while (rows.Count < n) rows.Add(new RowData(cols.Count));
                merges.RemoveAll(m => m[2] >= n);
                ClampActive();
                Relayout();
            }
        }

        /// <summary>Number of columns including the row-number column 0.</summary>
        public int Cols
        {
            get { return cols.Count; }
            set
            {
                int n = Math.Max(1, value);
                if (n == cols.Count) return;
                EndEdit(true);
                while (cols.Count > n) cols.RemoveAt(cols.Count - 1);
                while (cols.Count < n) cols.Add(new ColData { Width = cols.Count == 0 ? 30 : 75 });
                foreach (RowData rd in rows) Array.Resize(ref rd.Cells, n);
                merges.RemoveAll(m => m[3] >= n);
                ClampActive();
                Relayout();
            }
        }

        internal CellData Data(int r, int c, bool create)
        {
            if (r < 0 || r >= rows.Count || c < 0 || c >= cols.Count) return null;
            CellData d = rows[r].Cells[c];
            if (d == null && create) d = rows[r].Cells[c] = new CellData();
            return d;
        }
        internal ColData ColInfo(int c) { return c >= 0 && c < cols.Count ? cols[c] : new ColData(); }
        internal RowData RowInfo(int r) { return r >= 0 && r < rows.Count ? rows[r] : new RowData(0); }
        internal int HeightOf(int r) { RowData d = RowInfo(r); return d.Height >= 0 ? d.Height : DefaultRowHeight; }

        internal AlignmentEnum AlignOf(int r, int c)
        {
            CellData d = Data(r, c, false);
            if (d != null && d.Align.HasValue) return d.Align.Value;
            return r == 0 ? AlignmentEnum.CenterCenter : ColInfo(c).Align;
        }
        internal MaskEnum MaskOf(int r, int c)
        {
            CellData d = Data(r, c, false);
            return d != null && d.Mask.HasValue ? d.Mask.Value : ColInfo(c).Mask;
        }
        internal CellTypeEnum TypeOf(int r, int c)
        {
            if (r == 0) return CellTypeEnum.flexCTEdit;
            CellData d = Data(r, c, false);
            return d != null && d.Type.HasValue ? d.Type.Value : ColInfo(c).Type;
        }
        internal int[] MergeOf(int r, int c)
        {
            foreach (int[] m in merges)
                if (r >= m[0] && r <= m[2] && c >= m[1] && c <= m[3]) return m;
            return null;
        }
        internal void AddMerge(int r1, int c1, int r2, int c2)
        {
            if (r1 < 0 || c1 < 0 || r2 >= Rows || c2 >= Cols || (r1 == r2 && c1 == c2)) return;
            merges.RemoveAll(m => m[0] <= r2 && m[2] >= r1 && m[1] <= c2 && m[3] >= c1);
            merges.Add(new[] { r1, c1, r2, c2 });
            Redraw();
        }
        #endregion

        #region cell text
        /// <summary>The text of a cell: the editor's text while it is edited, else what GetCellText supplies, else the stored text.</summary>
        internal string GetText(int r, int c)
        {
            if (editor.Visible && r == editRow && c == editCol) return editor.Text;
            CellData d = Data(r, c, false);
            string text = d == null ? "" : d.Text;
            if (GetCellText != null && !inGetText && r >= 0 && r < Rows && c >= 0 && c < Cols)
            {
                inGetText = true;
                try
                {
                    GetCellTextEventArgs e = new GetCellTextEventArgs(r, c, text);
                    GetCellText(this, e);
                    if (e.Changed) text = e.Text ?? "";
                }
                finally { inGetText = false; }
            }
            return text;
        }

        /// <summary>Stores a cell's text and raises CellChanging then CellChange (not from inside those handlers).</summary>
        internal void SetText(int r, int c, string value, bool byUser)
        {
            CellData d = Data(r, c, true);
            if (d == null) return;
            value = value ?? "";
            if (d.Text == value) return;
            d.Text = value;
            InvalidateCell(r, c);
            RaiseChange(r, c);
        }

        void RaiseChange(int r, int c)
        {
            if (inChange) return;
            inChange = true;
            try
            {
                if (CellChanging != null) CellChanging(this, new CellChangingEventArgs(r, c));
                if (CellChange != null) CellChange(this, new CellChangeEventArgs(r, c));
            }
            finally { inChange = false; }
        }

        /// <summary>Text as drawn: numbers and dates formatted with the column's FormatString.</summary>
        internal string DisplayText(int r, int c)
        {
            string text = GetText(r, c);
            if (r == 0 || text.Length == 0) return text;
            ColData cd = ColInfo(c);
            if (cd.Format.Length == 0) return text;
            decimal num;
            DateTime date;
            try
            {
                if (cd.Type == CellTypeEnum.Calendar && DateTime.TryParse(text, out date)) return date.ToString(cd.Format);
                if (decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out num)) return num.ToString(cd.Format);
            }
            catch (FormatException) { }
            return text;
        }
        #endregion

        #region public properties
        /// <summary>When false, changes are not drawn until it is set true again (or Refresh is called).</summary>
        public bool AutoRedraw
        {
            get { return autoRedraw; }
            set { autoRedraw = value; if (value) Relayout(); }
        }
        /// <summary>Columns drawn as header columns (0 or 1 here).</summary>
        public int FixedCols { get { return fixedCols; } set { fixedCols = Math.Max(0, value); Relayout(); } }
        /// <summary>Columns after column 0 that stay put while scrolling sideways.</summary>
        public int FrozenCols { get { return frozenCols; } set { frozenCols = Math.Max(0, value); Relayout(); } }
        /// <summary>Rows after the header row that stay put while scrolling.</summary>
        public int FrozenRows { get { return frozenRows; } set { frozenRows = Math.Max(0, value); Relayout(); } }
        /// <summary>Last rows (e.g. a totals row) kept at the bottom while scrolling.</summary>
        public int FrozenBottomRows { get { return frozenBottomRows; } set { frozenBottomRows = Math.Max(0, value); Relayout(); } }
        /// <summary>When true no cell can be edited.</summary>
        public bool Locked { get; set; }
        public bool AllowUserSort { get; set; }
        public ResizeEnum AllowUserResizing { get; set; }
        public SelectionModeEnum SelectionMode { get; set; }
        public bool MultiSelect { get; set; }
        /// <summary>Font of the cell texts (the control's Font when null).</summary>
        public new Font DefaultFont { get; set; }
        public int DefaultRowHeight { get; set; }
        public Image CheckedImage { get; set; }
        public Image UncheckedImage { get; set; }
        public Color GridColor { get; set; }
        public Color BackColorBkg { get; set; }
        public Color BackColorSel { get; set; }
        public Color BackColorActiveCellSel { get; set; }
        public Color SelectionBorderColor { get; set; }
        public bool DisplayFocusRect { get; set; }
        public bool DisplayRowNumber { get; set; }
        public bool DisplayRowArrow { get; set; }
        public bool ExtendLastCol { get; set; }
        public ScrollBarsEnum ScrollBars { get { return scrollBars; } set { scrollBars = value; Relayout(); } }
        ScrollBarsEnum scrollBars = ScrollBarsEnum.Both;
        public DrawModeEnum DrawMode { get; set; }
        /// <summary>When true a button cell's button only works while the cell can be edited.</summary>
        public bool LockButton { get; set; }
        public PageSetup PageSetup { get { return pageSetup; } }

        /// <summary>Row under the mouse at the last mouse event (-1 outside the cells).</summary>
        public int MouseRow { get; private set; }
        public int MouseCol { get; private set; }

        public Cell ActiveCell { get { return new Cell(this, activeRow, activeCol); } }
        /// <summary>The selected block (rows and columns between the anchor and the active cell).</summary>
        public Range Selection
        {
            get
            {
                if (SelectionMode == SelectionModeEnum.ByRow || SelectionMode == SelectionModeEnum.RowsScrolling)
                    return new Range(this, anchorRow, 0, activeRow, Cols - 1);
                return new Range(this, anchorRow, anchorCol, activeRow, activeCol);
            }
        }
        #endregion

        #region public methods
        public Cell Cell(int row, int col) { return new Cell(this, row, col); }
        /// <summary>The column object, or null when col is outside the grid.</summary>
        public Column Column(int col) { return col >= 0 && col < Cols ? new Column(this, col) : null; }
        public Row Row(int row) { return new Row(this, row); }
        public Range Range(int row1, int col1, int row2, int col2) { return new Range(this, row1, col1, row2, col2); }

        /// <summary>The drop-down list of a ComboBox column; ComboBox(0) is shared by columns without their own.</summary>
        public ComboBox ComboBox(int col)
        {
            ColData cd = col >= 0 && col < Cols ? cols[col] : cols[0];
            if (cd.Combo == null)
            {
                cd.Combo = new ComboBox();
                Controls.Add(cd.Combo);
                HookCombo(cd.Combo);
            }
            return cd.Combo;
        }

        /// <summary>Redraws the whole grid now (also after AutoRedraw was false).</summary>
        public override void Refresh()
        {
            UpdateScrollBars();
            base.Refresh();
        }

        /// <summary>Appends a row; item holds the cell texts separated by tabs, starting at the first non-fixed column.</summary>
        public void AddItem(string item, bool redraw)
        {
            bool old = autoRedraw;
            autoRedraw = false;
            Rows = Rows + 1;
            int r = Rows - 1, c = Math.Min(fixedCols, Cols - 1);
            foreach (string s in (item ?? "").Split('\t'))
            {
                if (c >= Cols) break;
                Data(r, c++, true).Text = s;
            }
            autoRedraw = old;
            if (redraw) Relayout();
        }

        /// <summary>Deletes a row; the rows below move up.</summary>
        public void RemoveItem(int row)
        {
            if (row < 1 || row >= Rows) return;
            EndEdit(true);
            rows.RemoveAt(row);
            merges.RemoveAll(m => m[0] <= row && m[2] >= row);
            foreach (int[] m in merges) if (m[0] > row) { m[0]--; m[2]--; }
            ClampActive();
            Relayout();
        }

        /// <summary>Writes the grid as an Excel 2003 XML workbook (opens in Excel and LibreOffice).
        /// The flags say whether the header row and column 0 are written. Hidden columns and rows are left out.</summary>
        public void ExportToExcel(string fileName, bool exportFixedRow, bool exportFixedCol)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<?mso-application progid=\"Excel.Sheet\"?>\r\n");
            sb.Append("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\r\n");
            sb.Append("<Styles><Style ss:ID=\"h\"><Font ss:Bold=\"1\"/></Style></Styles>\r\n<Worksheet ss:Name=\"Sheet1\"><Table>\r\n");
            int c0 = exportFixedCol ? 0 : Math.Max(1, fixedCols);
            for (int c = c0; c < Cols; c++)
                if (!cols[c].Hidden && cols[c].Width > 0) sb.AppendFormat("<Column ss:Width=\"{0}\"/>", cols[c].Width * 3 / 4);
            sb.Append("\r\n");
            for (int r = exportFixedRow ? 0 : 1; r < Rows; r++)
            {
                if (rows[r].Hidden) continue;
                sb.Append(r == 0 ? "<Row ss:StyleID=\"h\">" : "<Row>");
                for (int c = c0; c < Cols; c++)
                {
                    if (cols[c].Hidden || cols[c].Width <= 0) continue;
                    string text = TypeOf(r, c) == CellTypeEnum.CheckBox ? (IsChecked(GetText(r, c)) ? "1" : "0") : DisplayText(r, c);
                    decimal num;
                    // Numbers go out as numbers, but not codes with leading zeros such as bar codes.
                    bool isNum = r > 0 && text.Length > 0 && text.Length < 16
                        && (text == "0" || text.StartsWith("0.", StringComparison.Ordinal) || !text.StartsWith("0", StringComparison.Ordinal))
                        && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out num);
                    sb.AppendFormat("<Cell><Data ss:Type=\"{0}\">{1}</Data></Cell>", isNum ? "Number" : "String", System.Security.SecurityElement.Escape(text));
                }
                sb.Append("</Row>\r\n");
            }
            sb.Append("</Table></Worksheet></Workbook>\r\n");
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));
        }
        #endregion

        internal static bool IsChecked(string text)
        {
            text = (text ?? "").Trim();
            return text == "1" || text == "-1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
