// Stand-in for the Microsoft Excel COM interop (Microsoft.Office.Interop.Excel; Excel itself can't be had here):
// a plain in-memory workbook model. Workbooks.Open reads and Workbook.SaveAs writes real .xlsx/.xls files through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using ICell = NPOI.SS.UserModel.ICell;
using IRow = NPOI.SS.UserModel.IRow;
using ISheet = NPOI.SS.UserModel.ISheet;
using IWorkbook = NPOI.SS.UserModel.IWorkbook;
using CellType = NPOI.SS.UserModel.CellType;
using DateUtil = NPOI.SS.UserModel.DateUtil;
using VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate { xlWBATChart = -4109, xlWBATExcel4IntlMacroSheet = 4, xlWBATExcel4MacroSheet = 3, xlWBATWorksheet = -4167 }
    public enum XlFileFormat { xlCSV = 6, xlExcel8 = 56, xlWorkbookNormal = -4143, xlOpenXMLWorkbook = 51, xlWorkbookDefault = 51 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignDistributed = -4117, xlVAlignJustify = -4130, xlVAlignTop = -4160 }

    /// <summary>The Excel program: only a list of open workbooks here.</summary>
    public class Application
    {
        public Application() { Workbooks = new Workbooks(this); }
        public Workbooks Workbooks { get; private set; }
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbook ActiveWorkbook { get { return Workbooks.Count == 0 ? null : Workbooks[Workbooks.Count]; } }
        public void Quit() { Workbooks.Clear(); }
    }

    public class Workbooks : System.Collections.IEnumerable
    {
        private readonly Application _app;
        private readonly List<Workbook> _list = new List<Workbook>();
        internal Workbooks(Application app) { _app = app; }

        public int Count { get { return _list.Count; } }
        public Workbook this[object index] { get { return _list[Convert.ToInt32(index) - 1]; } }
        public System.Collections.IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        internal void Clear() { _list.Clear(); }
        internal void Remove(Workbook wb) { _list.Remove(wb); }

        /// <summary>A new workbook with one empty sheet.</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored. Excel would use it to pick a sheet type or a file to copy, but
            // here the new workbook always starts with one blank worksheet.
            Workbook wb = new Workbook(_app);
            wb.Worksheets.Add();
            _list.Add(wb);
            return wb;
        }

        /// <summary>Reads an .xlsx or .xls file (the optional Excel arguments are accepted and ignored).</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null,
            object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null,
            object Local = null, object CorruptLoad = null)
        {
            Workbook wb = new Workbook(_app) { FullName = Path.GetFullPath(Filename) };
            IWorkbook book;
            using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                book = NPOI.SS.UserModel.WorkbookFactory.Create(fs);
            for (int i = 0; i < book.NumberOfSheets; i++)
            {
                ISheet sh = book.GetSheetAt(i);
                Worksheet ws = wb.Worksheets.Add(null, wb.Worksheets.Count == 0 ? null : wb.Worksheets[wb.Worksheets.Count]);
                ws.Name = sh.SheetName;
                int maxCol = 0;
                for (int r = sh.FirstRowNum; r <= sh.LastRowNum; r++)
                {
                    IRow row = sh.GetRow(r);
                    if (row == null) continue;
                    if (row.Height != sh.DefaultRowHeight) ws.RowHeights[r + 1] = row.HeightInPoints;
                    foreach (ICell c in row)
                    {
                        maxCol = Math.Max(maxCol, c.ColumnIndex + 1);
                        // Only values come through: a formula becomes its cached result, and cell
                        // styles and number formats are not read. Excel keeps the opened file's
                        // formulas and formatting.
                        object v = ReadCell(c, c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType);
                        if (v != null) ws.Cell(r + 1, c.ColumnIndex + 1).Value = v;
                    }
                }
                for (int c = 0; c < maxCol; c++) ws.ColumnWidths[c + 1] = sh.GetColumnWidth(c) / 256.0;
            }
            _list.Add(wb);
            return wb;
        }

        private static object ReadCell(ICell c, CellType t)
        {
            switch (t)
            {
                case CellType.Numeric: return DateUtil.IsCellDateFormatted(c) ? (object)c.DateCellValue : c.NumericCellValue;
                case CellType.String: return c.StringCellValue;
                case CellType.Boolean: return c.BooleanCellValue;
                default: return null;
            }
        }
    }

    public class Workbook
    {
        internal Workbook(Application app) { Application = app; Worksheets = new Sheets(this); }
        public Application Application { get; private set; }
        public Sheets Worksheets { get; private set; }
        public Sheets Sheets { get { return Worksheets; } }
        public object ActiveSheet { get { return Worksheets.Active; } }
        public string FullName { get; internal set; }
        public bool Saved { get; set; }

        public void Save() { SaveAs(FullName); }

        /// <summary>Writes the workbook: .xls (BIFF8) for xlExcel8/xlWorkbookNormal or an .xls name, else .xlsx.</summary>
        public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            string file = Convert.ToString(Filename);
            // Any FileFormat other than the two .xls ones, xlCSV included, is written as .xlsx,
            // whereas Excel writes the requested format. The password and access arguments are
            // ignored.
            bool xls = FileFormat is XlFileFormat
                ? (XlFileFormat)FileFormat == XlFileFormat.xlExcel8 || (XlFileFormat)FileFormat == XlFileFormat.xlWorkbookNormal
                : file.EndsWith(".xls", StringComparison.OrdinalIgnoreCase);
            IWorkbook book = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
            NPOI.SS.UserModel.ICellStyle text = book.CreateCellStyle();
            text.DataFormat = book.CreateDataFormat().GetFormat("@");
            foreach (Worksheet ws in Worksheets) ws.WriteTo(book, text);
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write)) book.Write(fs);
            FullName = Path.GetFullPath(file);
            Saved = true;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            // Nothing is saved unless SaveChanges is true. Excel, given no SaveChanges for a
            // changed workbook, asks the user when alerts are on.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                string f = Filename == null || Filename is System.Reflection.Missing ? FullName : Convert.ToString(Filename);
                if (!string.IsNullOrEmpty(f)) SaveAs(f, null);
            }
            Application.Workbooks.Remove(this);
        }
    }

    public class Sheets : System.Collections.IEnumerable
    {
        private readonly Workbook _wb;
        private readonly List<Worksheet> _list = new List<Worksheet>();
        internal Sheets(Workbook wb) { _wb = wb; }
        internal Worksheet Active;

        public int Count { get { return _list.Count; } }
        public Worksheet this[object index]
        {
            get
            {
                // A name that no sheet has gives null here, unlike Excel, which throws.
                if (index is string) return _list.Find(s => s.Name == (string)index);
                return _list[Convert.ToInt32(index) - 1];
            }
        }
        public System.Collections.IEnumerator GetEnumerator() { return _list.GetEnumerator(); }

        /// <summary>Adds a sheet before or after the given one (default: before the active sheet) and makes it active.</summary>
        public Worksheet Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            // Count and Type are ignored, so exactly one worksheet is added, where Excel adds
            // Count sheets of the given type.
            Worksheet ws = new Worksheet(_wb) { Name = "Sheet" + (_list.Count + 1) };
            int at = After is Worksheet ? _list.IndexOf((Worksheet)After) + 1
                : Before is Worksheet ? _list.IndexOf((Worksheet)Before)
                : Active != null ? _list.IndexOf(Active) : _list.Count;
            _list.Insert(Math.Max(0, Math.Min(_list.Count, at)), ws);
            Active = ws;
            return ws;
        }
    }

    public class Worksheet
    {
        public const int MaxRows = 1048576, MaxCols = 16384;
        internal readonly Dictionary<long, CellData> Cells_ = new Dictionary<long, CellData>();
        internal readonly Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly Dictionary<int, string> ColumnFormats = new Dictionary<int, string>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();

        internal Worksheet(Workbook wb) { Parent = wb; }
        public Workbook Parent { get; private set; }
        public string Name { get; set; }
        public Range Cells { get { return new Range(this, 1, 1, MaxRows, MaxCols); } }
        public Range Columns { get { return new Range(this, 1, 1, MaxRows, MaxCols, RangeKind.Columns); } }
        public Range Rows { get { return new Range(this, 1, 1, MaxRows, MaxCols, RangeKind.Rows); } }

        /// <summary>A1 to the last row and column that hold a value.</summary>
        public Range UsedRange
        {
            get
            {
                // Always starts at A1, whereas Excel's UsedRange begins at the first used cell, so
                // data in B2:C3 gives A1:C3 here.
                int r = 1, c = 1;
                foreach (long k in Cells_.Keys) { r = Math.Max(r, (int)(k >> 16)); c = Math.Max(c, (int)(k & 0xFFFF)); }
                return new Range(this, 1, 1, r, c);
            }
        }

        public void Activate() { Parent.Worksheets.Active = this; }

        internal static long Key(int r, int c) { return ((long)r << 16) | (uint)c; }

        internal CellData Cell(int r, int c)
        {
            CellData d;
            if (!Cells_.TryGetValue(Key(r, c), out d)) { d = new CellData(); Cells_[Key(r, c)] = d; }
            return d;
        }

        /// <summary>Inserts (count &gt; 0) empty rows/columns at 'start', or deletes (count &lt; 0) them, moving the rest.</summary>
        internal void Shift(int start, int count, bool rows)
        {
            List<KeyValuePair<long, CellData>> all = new List<KeyValuePair<long, CellData>>(Cells_);
            Cells_.Clear();
            foreach (KeyValuePair<long, CellData> kv in all)
            {
                int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                int v = rows ? r : c;
                if (count < 0 && v >= start && v < start - count) continue;
                if (v >= start) v += count;
                Cells_[rows ? Key(v, c) : Key(r, v)] = kv.Value;
            }
            if (rows) ShiftMap(RowHeights, start, count);
            else { ShiftMap(ColumnWidths, start, count); ShiftMap(ColumnFormats, start, count); }
        }

        private static void ShiftMap<T>(Dictionary<int, T> map, int start, int count)
        {
            List<KeyValuePair<int, T>> all = new List<KeyValuePair<int, T>>(map);
            map.Clear();
            foreach (KeyValuePair<int, T> kv in all)
            {
                if (kv.Key < start) map[kv.Key] = kv.Value;
                else if (count > 0 || kv.Key >= start - count) map[kv.Key + count] = kv.Value;
            }
        }

        internal void WriteTo(IWorkbook book, NPOI.SS.UserModel.ICellStyle text)
        {
            ISheet sh = book.CreateSheet(string.IsNullOrEmpty(Name) ? "Sheet" + (book.NumberOfSheets + 1) : Name);
            Dictionary<string, NPOI.SS.UserModel.ICellStyle> styles = new Dictionary<string, NPOI.SS.UserModel.ICellStyle>();
            foreach (KeyValuePair<long, CellData> kv in Cells_)
            {
                int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                CellData d = kv.Value;
                IRow row = sh.GetRow(r - 1) ?? sh.CreateRow(r - 1);
                ICell cell = row.CreateCell(c - 1);
                string fmt = d.NumberFormat;
                if (fmt == null) ColumnFormats.TryGetValue(c, out fmt);
                object v = d.Value;
                if (v is string || fmt == "@") cell.SetCellValue(Convert.ToString(v));
                else if (v is DateTime) cell.SetCellValue((DateTime)v);
                else if (v is bool) cell.SetCellValue((bool)v);
                else if (v != null) cell.SetCellValue(Convert.ToDouble(v));
                string skey = (fmt ?? "") + "|" + d.WrapText + "|" + (d.VAlign ?? 0);
                if (skey == "||0") continue;
                NPOI.SS.UserModel.ICellStyle st;
                if (fmt == "@" && skey == "@||0") st = text;
                else if (!styles.TryGetValue(skey, out st))
                {
                    st = book.CreateCellStyle();
                    if (!string.IsNullOrEmpty(fmt)) st.DataFormat = book.CreateDataFormat().GetFormat(fmt);
                    if (d.WrapText == true) st.WrapText = true;
                    if (d.VAlign == (int)XlVAlign.xlVAlignCenter) st.VerticalAlignment = VerticalAlignment.Center;
                    else if (d.VAlign == (int)XlVAlign.xlVAlignTop) st.VerticalAlignment = VerticalAlignment.Top;
                    styles[skey] = st;
                }
                cell.CellStyle = st;
            }
            foreach (KeyValuePair<int, double> kv in ColumnWidths)
                sh.SetColumnWidth(kv.Key - 1, (int)Math.Min(255 * 256, Math.Max(0, kv.Value) * 256));
            foreach (KeyValuePair<int, double> kv in RowHeights)
                (sh.GetRow(kv.Key - 1) ?? sh.CreateRow(kv.Key - 1)).HeightInPoints = (float)kv.Value;
        }
    }

    internal class CellData
    {
        public object Value;
        public string NumberFormat;
        public bool? WrapText;
        public int? VAlign;
    }

    internal enum RangeKind { Cells, Columns, Rows }

    /// <summary>The cell style seen through a range (only the vertical alignment is kept).</summary>
    public class Style
    {
        private readonly Range _r;
        internal Style(Range r) { _r = r; }
        public object VerticalAlignment
        {
            get { CellData d; return _r.Sheet.Cells_.TryGetValue(Worksheet.Key(_r.Row, _r.Column), out d) && d.VAlign.HasValue ? (object)(XlVAlign)d.VAlign.Value : XlVAlign.xlVAlignBottom; }
            // Only this range's cells change. In Excel, Style is a named style shared by every
            // cell that uses it.
            set { _r.ForEach(d => d.VAlign = Convert.ToInt32(value)); }
        }
    }

    /// <summary>A block of cells; the Columns and Rows collections index whole columns or rows.</summary>
    public class Range : System.Collections.IEnumerable
    {
        internal readonly Worksheet Sheet;
        private readonly int _r1, _c1, _r2, _c2;
        private readonly RangeKind _kind;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2, RangeKind kind = RangeKind.Cells)
        {
            Sheet = ws; _r1 = r1; _c1 = c1; _r2 = r2; _c2 = c2; _kind = kind;
        }

        public Worksheet Worksheet { get { return Sheet; } }
        public int Row { get { return _r1; } }
        public int Column { get { return _c1; } }

        /// <summary>Cells[row, col] (1-based, relative to this range); Columns[col] / Rows[row] give whole columns or rows.
        /// Setting it sets the value.</summary>
        public object this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                bool noCol = ColumnIndex == null || ColumnIndex is System.Reflection.Missing;
                if (_kind == RangeKind.Columns)
                {
                    // Always spans rows 1 to MaxRows, whatever rows this range covers; in Excel,
                    // Range("A2:C5").Columns(2) stays within rows 2 to 5, and Rows likewise stays
                    // within the range's columns.
                    int c = _c1 + Convert.ToInt32(RowIndex) - 1;
                    return new Range(Sheet, 1, c, Worksheet.MaxRows, c, RangeKind.Columns);
                }
                if (_kind == RangeKind.Rows)
                {
                    int r = _r1 + Convert.ToInt32(RowIndex) - 1;
                    return new Range(Sheet, r, 1, r, Worksheet.MaxCols, RangeKind.Rows);
                }
                // With no column, the index moves down the first column only, while Excel counts
                // across each row and wraps, so Cells[5] is E1 in Excel but A5 here.
                int rr = _r1 + Convert.ToInt32(RowIndex) - 1, cc = _c1 + (noCol ? 0 : Convert.ToInt32(ColumnIndex) - 1);
                return new Range(Sheet, rr, cc, rr, cc);
            }
            set { ((Range)this[RowIndex, ColumnIndex]).Value = value; }
        }

        public int Count { get { return _kind == RangeKind.Columns ? _c2 - _c1 + 1 : _kind == RangeKind.Rows ? _r2 - _r1 + 1 : (_r2 - _r1 + 1) * (_c2 - _c1 + 1); } }
        public Range Columns { get { return new Range(Sheet, _r1, _c1, _r2, _c2, RangeKind.Columns); } }
        public Range Rows { get { return new Range(Sheet, _r1, _c1, _r2, _c2, RangeKind.Rows); } }
        public Range EntireColumn { get { return new Range(Sheet, 1, _c1, Worksheet.MaxRows, _c2, RangeKind.Columns); } }
        public Range EntireRow { get { return new Range(Sheet, _r1, 1, _r2, Worksheet.MaxCols, RangeKind.Rows); } }
        public Style Style { get { return new Style(this); } }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Yields at most 100000 items, and for a block of cells only its first column; Excel
            // enumerates every cell, row by row.
            for (int i = 1; i <= Math.Min(Count, 100000); i++) yield return this[i, _kind == RangeKind.Cells ? (object)1 : null];
        }

        private bool Whole { get { return _r2 - _r1 >= Worksheet.MaxRows - 1 || _c2 - _c1 >= Worksheet.MaxCols - 1; } }

        /// <summary>Runs an action on the stored cells of the range (all stored cells for whole rows/columns).</summary>
        internal void ForEach(Action<CellData> a)
        {
            if (!Whole) { for (int r = _r1; r <= _r2; r++) for (int c = _c1; c <= _c2; c++) a(Sheet.Cell(r, c)); return; }
            foreach (KeyValuePair<long, CellData> kv in new List<KeyValuePair<long, CellData>>(Sheet.Cells_))
            {
                int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                if (r >= _r1 && r <= _r2 && c >= _c1 && c <= _c2) a(kv.Value);
            }
        }

        private CellData First { get { CellData d; Sheet.Cells_.TryGetValue(Worksheet.Key(_r1, _c1), out d); return d; } }

        public object Value
        {
            // Gives the first cell's value even for a multi-cell range, where Excel returns a
            // two-dimensional array. The setter stores the same object, an array too, in every
            // cell.
            get { CellData d = First; return d == null ? null : d.Value; }
            set { ForEach(d => d.Value = value); }
        }

        public object Value2
        {
            get { object v = Value; return v is DateTime ? ((DateTime)v).ToOADate() : v; }
            set { Value = value; }
        }

        /// <summary>
        /// The raw value as a string, not formatted by NumberFormat as Excel shows it.
        /// </summary>
        public object Text { get { return Convert.ToString(Value); } }

        public object NumberFormat
        {
            get { CellData d = First; string f = d == null ? null : d.NumberFormat; if (f == null) Sheet.ColumnFormats.TryGetValue(_c1, out f); return f ?? "General"; }
            set
            {
                string f = Convert.ToString(value);
                if (_kind == RangeKind.Columns || _r2 - _r1 >= Worksheet.MaxRows - 1)
                    for (int c = _c1; c <= _c2; c++) Sheet.ColumnFormats[c] = f;
                ForEach(d => d.NumberFormat = f);
            }
        }

        public object WrapText
        {
            get { CellData d = First; return d != null && d.WrapText == true; }
            set { bool b = Convert.ToBoolean(value); ForEach(d => d.WrapText = b); }
        }

        /// <summary>Width in characters of the standard font (Excel's default is 8.43).</summary>
        public object ColumnWidth
        {
            get { double w; return Sheet.ColumnWidths.TryGetValue(_c1, out w) ? w : 8.43; }
            // Stops at column 1000 (and RowHeight at row 100000), where Excel sets every column or
            // row.
            set { for (int c = _c1; c <= Math.Min(_c2, 1000); c++) Sheet.ColumnWidths[c] = Convert.ToDouble(value); }
        }

        public object RowHeight
        {
            get { double h; return Sheet.RowHeights.TryGetValue(_r1, out h) ? h : 13.5; }
            set { for (int r = _r1; r <= Math.Min(_r2, 100000); r++) Sheet.RowHeights[r] = Convert.ToDouble(value); }
        }

        /// <summary>Sets each column's width to its longest text (wide characters count double).</summary>
        public object AutoFit()
        {
            // Counts characters instead of measuring the font, and fits columns even for a Rows
            // range, where Excel fits row heights.
            Dictionary<int, double> widths = new Dictionary<int, double>();
            foreach (KeyValuePair<long, CellData> kv in Sheet.Cells_)
            {
                int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                if (r < _r1 || r > _r2 || c < _c1 || c > _c2 || kv.Value.Value == null) continue;
                double len = 0;
                foreach (char ch in Convert.ToString(kv.Value.Value)) len += ch > 0x2E7F ? 2 : 1;
                double w; widths.TryGetValue(c, out w);
                widths[c] = Math.Max(w, Math.Min(255, len + 1));
            }
            foreach (KeyValuePair<int, double> kv in widths) Sheet.ColumnWidths[kv.Key] = kv.Value;
            return true;
        }

        /// <summary>Deletes whole columns (shifting left) or rows / cells (shifting up).</summary>
        public object Delete(object Shift = null)
        {
            // Always removes whole rows or columns, even for a block of cells. Excel's xlShiftUp
            // moves only the cells within the range's columns, and with no Shift, Excel picks the
            // direction from the range's shape.
            bool left = _kind == RangeKind.Columns || (Shift is XlDeleteShiftDirection && (XlDeleteShiftDirection)Shift == XlDeleteShiftDirection.xlShiftToLeft);
            if (left) Sheet.Shift(_c1, -(_c2 - _c1 + 1), false);
            else Sheet.Shift(_r1, -(_r2 - _r1 + 1), true);
            return true;
        }

        /// <summary>Inserts as many empty rows (or columns) before this range as it has, moving the rest down (or right).</summary>
        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            // CopyOrigin is ignored and the new rows or columns stay blank, while Excel by default
            // copies formatting from above or the left.
            if (_kind == RangeKind.Columns || (Shift is XlDirection && (XlDirection)Shift == XlDirection.xlToRight))
                Sheet.Shift(_c1, _c2 - _c1 + 1, false);
            else Sheet.Shift(_r1, _r2 - _r1 + 1, true);
            return true;
        }
    }
}
