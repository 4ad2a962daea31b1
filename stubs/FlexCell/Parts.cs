// Stand-in for FlexCell.NET's Cell, Column, Row, Range, ComboBox and PageSetup objects (commercial grid control,
// no package). They are light views onto the table kept by Grid; every read and write goes to the grid.
using System.Drawing;

namespace FlexCell
{
    /// <summary>What one cell stores beyond the column defaults.</summary>
    internal class CellData
    {
        public string Text = "";
        public string Tag;
        public bool Locked, Wrap, Bold;
        public AlignmentEnum? Align;
        public MaskEnum? Mask;
        public CellTypeEnum? Type;
        public Color Back = Color.Empty, Fore = Color.Empty;
    }

    internal class ColData
    {
        public int Width = 75;
        public bool Locked, Hidden;
        public AlignmentEnum Align = AlignmentEnum.GeneralGeneral;
        public string Format = "";
        public CellTypeEnum Type = CellTypeEnum.flexCTEdit;
        public int Decimals;
        public MaskEnum Mask;
        public SortIndicatorEnum Sort;
        public ComboBox Combo;
    }

    internal class RowData
    {
        public int Height = -1; // -1: the grid's DefaultRowHeight
        public bool Locked, Hidden;
        public CellData[] Cells;
        public RowData(int cols) { Cells = new CellData[cols]; }
    }

    /// <summary>One cell of a grid; row 0 is the header row, column 0 the row-number column.</summary>
    public class Cell
    {
        readonly Grid g;
        readonly int r, c;
        internal Cell(Grid grid, int row, int col) { g = grid; r = row; c = col; }

        public int Row { get { return r; } }
        public int Col { get { return c; } }
        CellData D { get { return g.Data(r, c, true) ?? new CellData(); } }
        CellData Peek { get { return g.Data(r, c, false); } }

        public string Text
        {
            get { return g.GetText(r, c); }
            set { g.SetText(r, c, value, false); }
        }
        public string Tag
        {
            get { CellData d = Peek; return d == null || d.Tag == null ? "" : d.Tag; }
            set { D.Tag = value; }
        }
        /// <summary>The cell's own lock; the row, column and grid locks are separate.</summary>
        public bool Locked
        {
            get { CellData d = Peek; return d != null && d.Locked; }
            set { D.Locked = value; Refresh(); }
        }
        public AlignmentEnum Alignment
        {
            get { return g.AlignOf(r, c); }
            set { D.Align = value; Refresh(); }
        }
        public Color BackColor
        {
            get { CellData d = Peek; return d == null || d.Back.IsEmpty ? g.BackColor : d.Back; }
            set { D.Back = value; Refresh(); }
        }
        public Color ForeColor
        {
            get { CellData d = Peek; return d == null || d.Fore.IsEmpty ? g.ForeColor : d.Fore; }
            set { D.Fore = value; Refresh(); }
        }
        public bool WrapText
        {
            get { CellData d = Peek; return d != null && d.Wrap; }
            set { D.Wrap = value; Refresh(); }
        }
        public MaskEnum Mask
        {
            get { return g.MaskOf(r, c); }
            set { D.Mask = value; }
        }
        public CellTypeEnum CellType
        {
            get { return g.TypeOf(r, c); }
            set { D.Type = value; Refresh(); }
        }
        /// <summary>True when the cell is part of a merged range.</summary>
        public bool MergeCell { get { return g.MergeOf(r, c) != null; } }

        /// <summary>Makes this the active cell and scrolls it into view.</summary>
        public void SetFocus() { g.SetActive(r, c, true, false); }
        public void Refresh() { g.InvalidateCell(r, c); }
        public void ClearBackColor() { CellData d = Peek; if (d != null) { d.Back = Color.Empty; Refresh(); } }
    }

    public class Column
    {
        readonly Grid g;
        readonly int c;
        internal Column(Grid grid, int col) { g = grid; c = col; }
        ColData D { get { return g.ColInfo(c); } }

        public short Width
        {
            get { return (short)(D.Hidden ? 0 : D.Width); }
            set { D.Width = System.Math.Max((short)0, value); g.Relayout(); }
        }
        public bool Locked { get { return D.Locked; } set { D.Locked = value; } }
        public AlignmentEnum Alignment { get { return D.Align; } set { D.Align = value; g.Redraw(); } }
        public bool Visible { get { return !D.Hidden; } set { D.Hidden = !value; g.Relayout(); } }
        /// <summary>.NET format string applied to numbers (and dates in Calendar columns) when drawn.</summary>
        public string FormatString { get { return D.Format; } set { D.Format = value ?? ""; g.Redraw(); } }
        public CellTypeEnum CellType { get { return D.Type; } set { D.Type = value; g.Redraw(); } }
        public int DecimalLength { get { return D.Decimals; } set { D.Decimals = value; } }
        public MaskEnum Mask { get { return D.Mask; } set { D.Mask = value; } }
        public int Position { get { return c; } }
        public SortIndicatorEnum UserSortIndicator { get { return D.Sort; } set { D.Sort = value; g.Redraw(); } }

        /// <summary>Widens or narrows the column to its widest text.</summary>
        public void AutoFit() { D.Width = g.FitWidth(c); g.Relayout(); }
    }

    public class Row
    {
        readonly Grid g;
        readonly int r;
        internal Row(Grid grid, int row) { g = grid; r = row; }
        RowData D { get { return g.RowInfo(r); } }

        public short Height
        {
            get { return (short)(D.Hidden ? 0 : g.HeightOf(r)); }
            set { D.Height = System.Math.Max((short)0, value); g.Relayout(); }
        }
        public bool Locked { get { return D.Locked; } set { D.Locked = value; } }
        public bool Visible { get { return !D.Hidden; } set { D.Hidden = !value; g.Relayout(); } }

        /// <summary>Sets the height to fit the tallest (wrapped) text of the row.</summary>
        public void AutoFit() { D.Height = g.FitHeight(r); g.Relayout(); }
    }

    /// <summary>A block of cells; setting a property sets it on every cell of the block.</summary>
    public class Range
    {
        readonly Grid g;
        readonly int r1, c1, r2, c2;
        internal Range(Grid grid, int row1, int col1, int row2, int col2)
        {
            g = grid;
            r1 = System.Math.Min(row1, row2); r2 = System.Math.Max(row1, row2);
            c1 = System.Math.Min(col1, col2); c2 = System.Math.Max(col1, col2);
        }

        public int FirstRow { get { return r1; } }

        delegate void Setter(CellData d);
        void Each(Setter set)
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                {
                    CellData d = g.Data(r, c, true);
                    if (d != null) set(d);
                }
            g.Redraw();
        }

        public Color ForeColor { set { Each(d => d.Fore = value); } }
        public Color BackColor { set { Each(d => d.Back = value); } }
        public bool FontBold { set { Each(d => d.Bold = value); } }
        public bool Locked { set { Each(d => d.Locked = value); } }
        public AlignmentEnum Alignment { set { Each(d => d.Align = value); } }
        public bool WrapText { set { Each(d => d.Wrap = value); } }

        /// <summary>Joins the block into one cell that shows the text of its top-left cell.</summary>
        public void Merge() { g.AddMerge(r1, c1, r2, c2); }
    }

    /// <summary>The drop-down list used to edit ComboBox cells (Grid.ComboBox(col); column 0 is the shared one).</summary>
    public class ComboBox : System.Windows.Forms.ComboBox
    {
        public ComboBox()
        {
            DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            Visible = false;
        }
        /// <summary>Font of the dropped list (and of the in-cell editor).</summary>
        public Font DropDownFont { get; set; }
        /// <summary>When true, typed text is completed from the items.</summary>
        public bool AutoComplete
        {
            get { return AutoCompleteMode != System.Windows.Forms.AutoCompleteMode.None; }
            set
            {
                AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
                AutoCompleteMode = value ? System.Windows.Forms.AutoCompleteMode.SuggestAppend : System.Windows.Forms.AutoCompleteMode.None;
            }
        }
    }

    public class PageSetup
    {
        /// <summary>Repeat the header row on every printed page.</summary>
        public bool PrintFixedRow { get; set; }
    }
}
