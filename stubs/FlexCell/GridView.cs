// Stand-in for FlexCell.NET's Grid control (commercial, no package): layout, scrolling, GDI+ drawing, mouse and
// keyboard selection, in-place editing (TextBox overlay), check boxes, combo lists, buttons and header sorting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace FlexCell
{
    public partial class Grid
    {
        struct Span { public int Index, Pos, Size; }

        const int ButtonWidth = 16, ResizeZone = 3;
        VScrollBar vbar;
        HScrollBar hbar;
        TextBox editor;
        int editRow = -1, editCol = -1, comboRow, comboCol, resizeCol = -1;
        ComboBox openCombo;
        bool syncing, selecting;
        Font boldFont;

        void InitView()
        {
            vbar = new VScrollBar { Visible = false, TabStop = false };
            hbar = new HScrollBar { Visible = false, TabStop = false };
            vbar.ValueChanged += delegate { if (!syncing) ScrollTo(NonScrollRows + vbar.Value, leftCol); };
            hbar.ValueChanged += delegate { if (!syncing) ScrollTo(topRow, NonScrollCols + hbar.Value); };
            editor = new TextBox { Visible = false, BorderStyle = BorderStyle.None };
            editor.KeyDown += Editor_KeyDown;
            editor.KeyPress += Editor_KeyPress;
            editor.Leave += delegate { EndEdit(true); };
            Controls.Add(vbar);
            Controls.Add(hbar);
            Controls.Add(editor);
            MouseRow = MouseCol = -1;
        }

        #region layout
        int NonScrollRows { get { return Math.Min(Rows, 1 + frozenRows); } }
        int NonScrollCols { get { return Math.Min(Cols, Math.Max(fixedCols, 1) + frozenCols); } }
        int BottomStart { get { return Math.Max(NonScrollRows, Rows - frozenBottomRows); } }
        int RowH(int r) { return rows[r].Hidden ? 0 : HeightOf(r); }
        int ColW(int c) { return cols[c].Hidden ? 0 : cols[c].Width; }
        Font CellFont { get { return DefaultFont ?? Font; } }
        Rectangle View
        {
            get
            {
                return new Rectangle(0, 0, ClientSize.Width - (vbar.Visible ? vbar.Width : 0),
                    ClientSize.Height - (hbar.Visible ? hbar.Height : 0));
            }
        }

        List<Span> RowSpans()
        {
            List<Span> list = new List<Span>();
            int y = 0, nsr = NonScrollRows, bs = BottomStart, hb = 0;
            for (int r = 0; r < nsr; r++) y = AddSpan(list, r, y, RowH(r));
            for (int r = bs; r < Rows; r++) hb += RowH(r);
            int limit = View.Height - hb;
            for (int r = Math.Max(topRow, nsr); r < bs && y < limit; r++) y = AddSpan(list, r, y, RowH(r));
            y = Math.Min(y, Math.Max(limit, 0));
            for (int r = bs; r < Rows; r++) y = AddSpan(list, r, y, RowH(r));
            return list;
        }

        List<Span> ColSpans()
        {
            List<Span> list = new List<Span>();
            int x = 0, nsc = NonScrollCols, width = View.Width;
            for (int c = 0; c < nsc; c++) x = AddSpan(list, c, x, ColW(c));
            for (int c = Math.Max(leftCol, nsc); c < Cols && x < width; c++) x = AddSpan(list, c, x, ColW(c));
            if (ExtendLastCol && list.Count > 0 && x < width)
            {
                Span last = list[list.Count - 1];
                int lastVisible = Cols - 1;
                while (lastVisible > 0 && ColW(lastVisible) == 0) lastVisible--;
                if (last.Index == lastVisible) { last.Size += width - x; list[list.Count - 1] = last; }
            }
            return list;
        }

        static int AddSpan(List<Span> list, int index, int pos, int size)
        {
            if (size > 0) list.Add(new Span { Index = index, Pos = pos, Size = size });
            return pos + size;
        }

        /// <summary>Screen rectangle of a cell (of its whole merged block), empty when not on screen.</summary>
        Rectangle CellRect(int r, int c, List<Span> rs, List<Span> cs)
        {
            int[] m = MergeOf(r, c);
            int r1 = m == null ? r : m[0], r2 = m == null ? r : m[2], c1 = m == null ? c : m[1], c2 = m == null ? c : m[3];
            Rectangle rect = Rectangle.Empty;
            foreach (Span rsp in rs)
                if (rsp.Index >= r1 && rsp.Index <= r2)
                    foreach (Span csp in cs)
                        if (csp.Index >= c1 && csp.Index <= c2)
                        {
                            Rectangle one = new Rectangle(csp.Pos, rsp.Pos, csp.Size, rsp.Size);
                            rect = rect.IsEmpty ? one : Rectangle.Union(rect, one);
                        }
            return rect;
        }

        bool HitTest(Point p, out int row, out int col)
        {
            row = col = -1;
            foreach (Span s in RowSpans()) if (p.Y >= s.Pos && p.Y < s.Pos + s.Size) row = s.Index;
            foreach (Span s in ColSpans()) if (p.X >= s.Pos && p.X < s.Pos + s.Size) col = s.Index;
            return row >= 0 && col >= 0 && View.Contains(p);
        }

        /// <summary>Shows or hides the scroll bars and keeps TopRow/LeftCol in range; redraws when AutoRedraw is on.</summary>
        internal void Relayout()
        {
            if (!autoRedraw) return;
            UpdateScrollBars();
            Invalidate();
        }
        internal void Redraw() { if (autoRedraw) Invalidate(); }

        internal void InvalidateCell(int r, int c)
        {
            if (!autoRedraw || !IsHandleCreated) return;
            Rectangle rect = CellRect(r, c, RowSpans(), ColSpans());
            if (!rect.IsEmpty) Invalidate(rect);
        }

        /// <summary>How many of the scrolling items, counted from the last, fit in the given length.</summary>
        static int FitFromEnd(Func<int, int> size, int first, int end, int length)
        {
            int n = 0, used = 0;
            for (int i = end - 1; i >= first; i--)
            {
                used += size(i);
                if (used > length) break;
                n++;
            }
            return n;
        }

        void UpdateScrollBars()
        {
            if (vbar == null) return;
            int nsr = NonScrollRows, bs = BottomStart, nsc = NonScrollCols;
            int fixedH = 0, fixedW = 0;
            for (int r = 0; r < nsr; r++) fixedH += RowH(r);
            for (int r = bs; r < Rows; r++) fixedH += RowH(r);
            for (int c = 0; c < nsc; c++) fixedW += ColW(c);
            int nRows = bs - nsr, nCols = Cols - nsc, fitRows = nRows, fitCols = nCols;
            bool needV = false, needH = false;
            for (int pass = 0; pass < 2; pass++)
            {
                int availH = ClientSize.Height - (needH ? hbar.Height : 0) - fixedH;
                int availW = ClientSize.Width - (needV ? vbar.Width : 0) - fixedW;
                fitRows = FitFromEnd(RowH, nsr, bs, availH);
                fitCols = FitFromEnd(ColW, nsc, Cols, availW);
                needV = ((int)scrollBars & 2) != 0 && fitRows < nRows;
                needH = ((int)scrollBars & 1) != 0 && fitCols < nCols;
            }
            syncing = true;
            try
            {
                int maxTop = nsr + (needV ? nRows - Math.Max(fitRows, 1) : 0);
                topRow = Math.Max(nsr, Math.Min(topRow, maxTop));
                int maxLeft = nsc + (needH ? nCols - Math.Max(fitCols, 1) : 0);
                leftCol = Math.Max(nsc, Math.Min(leftCol, maxLeft));
                SetBar(vbar, needV, nRows, fitRows, topRow - nsr);
                SetBar(hbar, needH, nCols, fitCols, leftCol - nsc);
                vbar.Bounds = new Rectangle(ClientSize.Width - vbar.Width, 0, vbar.Width, ClientSize.Height - (needH ? hbar.Height : 0));
                hbar.Bounds = new Rectangle(0, ClientSize.Height - hbar.Height, ClientSize.Width - (needV ? vbar.Width : 0), hbar.Height);
            }
            finally { syncing = false; }
        }

        static void SetBar(ScrollBar bar, bool show, int count, int fit, int value)
        {
            bar.Visible = show;
            if (!show) return;
            bar.Minimum = 0;
            bar.Maximum = Math.Max(0, count - 1);
            bar.LargeChange = Math.Max(1, fit);
            bar.SmallChange = 1;
            bar.Value = Math.Max(0, Math.Min(value, Math.Max(0, count - Math.Max(fit, 1))));
        }

        void ScrollTo(int top, int left)
        {
            int oldTop = topRow, oldLeft = leftCol;
            EndEdit(true);
            CloseCombo(true);
            topRow = top;
            leftCol = left;
            UpdateScrollBars();
            if (topRow == oldTop && leftCol == oldLeft) return;
            Invalidate();
            if (Scroll != null) Scroll(this, EventArgs.Empty);
        }

        /// <summary>First scrolling row shown (just below the header and frozen rows).</summary>
        public int TopRow
        {
            get { return Math.Max(topRow, NonScrollRows); }
            set { if (autoRedraw) ScrollTo(value, leftCol); else topRow = value; }
        }
        /// <summary>First scrolling column shown (just right of the fixed and frozen columns).</summary>
        public int LeftCol
        {
            get { return Math.Max(leftCol, NonScrollCols); }
            set { if (autoRedraw) ScrollTo(topRow, value); else leftCol = value; }
        }

        void EnsureVisible(int r, int c)
        {
            if (!autoRedraw) return;
            int top = topRow, left = leftCol;
            Rectangle view = View;
            if (r >= NonScrollRows && r < BottomStart)
            {
                if (r < top) top = r;
                else
                {
                    int hb = 0, ht = 0;
                    for (int i = BottomStart; i < Rows; i++) hb += RowH(i);
                    for (int i = 0; i < NonScrollRows; i++) ht += RowH(i);
                    int avail = view.Height - hb - ht, used = 0;
                    for (int i = top; i <= r; i++) used += RowH(i);
                    while (used > avail && top < r) used -= RowH(top++);
                }
            }
            if (c >= NonScrollCols)
            {
                if (c < left) left = c;
                else
                {
                    int wf = 0;
                    for (int i = 0; i < NonScrollCols; i++) wf += ColW(i);
                    int avail = view.Width - wf, used = 0;
                    for (int i = left; i <= c; i++) used += ColW(i);
                    while (used > avail && left < c) used -= ColW(left++);
                }
            }
            if (top != topRow || left != leftCol) ScrollTo(top, left);
        }

        internal int FitWidth(int c)
        {
            int w = 20;
            for (int r = 0; r < Math.Min(Rows, 2000); r++)
            {
                string t = DisplayText(r, c);
                if (t.Length > 0) w = Math.Max(w, TextRenderer.MeasureText(t, CellFont).Width + 8);
            }
            return w + (TypeOf(1, c) == CellTypeEnum.Button ? ButtonWidth : 0);
        }

        internal int FitHeight(int r)
        {
            int h = CellFont.Height + 6;
            for (int c = 0; c < Cols; c++)
            {
                CellData d = Data(r, c, false);
                string t = DisplayText(r, c);
                if (t.Length == 0) continue;
                Size sz = d != null && d.Wrap
                    ? TextRenderer.MeasureText(t, CellFont, new Size(Math.Max(1, ColW(c) - 4), 0), TextFormatFlags.WordBreak)
                    : TextRenderer.MeasureText(t, CellFont);
                h = Math.Max(h, sz.Height + 6);
            }
            return h;
        }
        #endregion

        #region drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColorBkg);
            List<Span> rs = RowSpans(), cs = ColSpans();
            HashSet<int[]> done = new HashSet<int[]>();
            Rectangle active = Rectangle.Empty;
            using (Pen line = new Pen(GridColor))
            {
                foreach (Span rsp in rs)
                    foreach (Span csp in cs)
                    {
                        int r = rsp.Index, c = csp.Index;
                        Rectangle rect = new Rectangle(csp.Pos, rsp.Pos, csp.Size, rsp.Size);
                        int[] m = MergeOf(r, c);
                        if (m != null)
                        {
                            if (done.Contains(m)) continue;
                            done.Add(m);
                            rect = CellRect(r, c, rs, cs);
                            r = m[0];
                            c = m[1];
                        }
                        if (!e.ClipRectangle.IntersectsWith(rect)) continue;
                        DrawCell(g, r, c, rect, line);
                        if (r == activeRow && (c == activeCol || m != null && activeCol >= m[1] && activeCol <= m[3])) active = rect;
                    }
            }
            if (!active.IsEmpty && Focused && DisplayFocusRect && !SelectionBorderColor.IsEmpty)
                using (Pen p = new Pen(SelectionBorderColor)) g.DrawRectangle(p, active.X, active.Y, active.Width - 2, active.Height - 2);
            base.OnPaint(e);
        }

        bool InSelection(int r, int c)
        {
            if (SelectionMode == SelectionModeEnum.ByRow || SelectionMode == SelectionModeEnum.RowsScrolling)
                return r >= Math.Min(anchorRow, activeRow) && r <= Math.Max(anchorRow, activeRow);
            return r >= Math.Min(anchorRow, activeRow) && r <= Math.Max(anchorRow, activeRow)
                && c >= Math.Min(anchorCol, activeCol) && c <= Math.Max(anchorCol, activeCol);
        }

        void DrawCell(Graphics g, int r, int c, Rectangle rect, Pen line)
        {
            CellData d = Data(r, c, false);
            bool isFixed = r == 0 || c < fixedCols;
            Color back = d != null && !d.Back.IsEmpty ? d.Back : isFixed ? SystemColors.Control : BackColor;
            if (!isFixed && r > 0 && InSelection(r, c))
            {
                bool isActive = r == activeRow && c == activeCol;
                if (!isActive) back = BackColorSel;
                else if (!BackColorActiveCellSel.IsEmpty) back = BackColorActiveCellSel;
            }
            using (SolidBrush b = new SolidBrush(back)) g.FillRectangle(b, rect);

            Color fore = d != null && !d.Fore.IsEmpty ? d.Fore : ForeColor;
            Font font = CellFont;
            if (d != null && d.Bold)
            {
                if (boldFont == null || boldFont.FontFamily.Name != font.FontFamily.Name || boldFont.Size != font.Size)
                    boldFont = new Font(font, FontStyle.Bold);
                font = boldFont;
            }
            CellTypeEnum type = TypeOf(r, c);
            string text = type == CellTypeEnum.CheckBox ? "" : DisplayText(r, c);
            if (c == 0 && r > 0 && text.Length == 0 && DisplayRowNumber) text = r.ToString();
            Rectangle textRect = Rectangle.Inflate(rect, -2, 0);

            if (type == CellTypeEnum.CheckBox)
            {
                bool on = IsChecked(GetText(r, c));
                Image img = on ? CheckedImage : UncheckedImage;
                int size = Math.Min(13, Math.Min(rect.Width, rect.Height) - 2);
                if (img != null) size = Math.Min(img.Height, rect.Height - 2);
                if (size > 2)
                {
                    Rectangle box = new Rectangle(rect.X + (rect.Width - size) / 2, rect.Y + (rect.Height - size) / 2, size, size);
                    if (img != null) g.DrawImage(img, box);
                    else ControlPaint.DrawCheckBox(g, box, on ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
                }
            }
            else if (type == CellTypeEnum.Button || type == CellTypeEnum.ComboBox && r == activeRow && c == activeCol)
            {
                Rectangle btn = new Rectangle(rect.Right - ButtonWidth - 1, rect.Y + 1, ButtonWidth, rect.Height - 3);
                if (btn.Width > 0 && btn.Height > 0)
                {
                    if (type == CellTypeEnum.Button) ControlPaint.DrawButton(g, btn, ButtonState.Normal);
                    else ControlPaint.DrawComboButton(g, btn, ButtonState.Normal);
                    if (type == CellTypeEnum.Button)
                        TextRenderer.DrawText(g, "…", Font, btn, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                textRect.Width -= ButtonWidth;
            }
            if (c == 0 && r == activeRow && r > 0 && DisplayRowArrow)
            {
                int cy = rect.Y + rect.Height / 2;
                Point[] tri = { new Point(rect.X + 3, cy - 4), new Point(rect.X + 7, cy), new Point(rect.X + 3, cy + 4) };
                g.FillPolygon(Brushes.Black, tri);
                textRect = new Rectangle(textRect.X + 8, textRect.Y, Math.Max(0, textRect.Width - 8), textRect.Height);
            }
            if (r == 0 && cols[c].Sort != 0 && textRect.Width > 12)
            {
                int cx = rect.Right - 8, cy = rect.Y + rect.Height / 2;
                Point[] tri = cols[c].Sort == SortIndicatorEnum.Ascending
                    ? new[] { new Point(cx - 4, cy + 2), new Point(cx + 4, cy + 2), new Point(cx, cy - 3) }
                    : new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 3) };
                g.FillPolygon(Brushes.Gray, tri);
                textRect.Width -= 10;
            }
            if (text.Length > 0 && textRect.Width > 0)
            {
                using (StringFormat sf = new StringFormat())
                using (SolidBrush fb = new SolidBrush(fore))
                {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = HAlign(AlignOf(r, c), text);
                    sf.Trimming = StringTrimming.None;
                    if (d == null || !d.Wrap) sf.FormatFlags = StringFormatFlags.NoWrap;
                    g.DrawString(text, font, fb, textRect, sf);
                }
            }
            Color lineColor = isFixed ? SystemColors.ControlDark : GridColor;
            line.Color = lineColor;
            g.DrawLine(line, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
            g.DrawLine(line, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
            if (DrawMode == DrawModeEnum.OwnerDraw && OwnerDrawCell != null)
                OwnerDrawCell(this, new OwnerDrawCellEventArgs(r, c, g, rect));
        }

        static StringAlignment HAlign(AlignmentEnum a, string text)
        {
            switch (a)
            {
                case AlignmentEnum.CenterGeneral:
                case AlignmentEnum.CenterCenter: return StringAlignment.Center;
                case AlignmentEnum.RightGeneral:
                case AlignmentEnum.RightCenter:
                case AlignmentEnum.CenterRight:
                case AlignmentEnum.GeneralNumber: return StringAlignment.Far;
                case AlignmentEnum.GeneralGeneral:
                    decimal n;
                    return decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out n) ? StringAlignment.Far : StringAlignment.Near;
                default: return StringAlignment.Near;
            }
        }
        #endregion

        #region selection
        bool CanEdit(int r, int c)
        {
            return !Locked && r > 0 && r < Rows && c >= fixedCols && c < Cols && !rows[r].Locked && !cols[c].Locked
                && !(Data(r, c, false) ?? new CellData()).Locked;
        }

        internal void ClampActive()
        {
            activeRow = Math.Max(Rows > 1 ? 1 : 0, Math.Min(activeRow, Rows - 1));
            int firstCol = Math.Min(fixedCols, Cols - 1);
            activeCol = Math.Max(firstCol, Math.Min(activeCol, Cols - 1));
            anchorRow = Math.Max(0, Math.Min(anchorRow, Rows - 1));
            anchorCol = Math.Max(0, Math.Min(anchorCol, Cols - 1));
        }

        /// <summary>Makes (r, c) the active cell; extend keeps the anchor so a block (or rows) stays selected.</summary>
        internal void SetActive(int r, int c, bool scroll, bool extend)
        {
            EndEdit(true);
            CloseCombo(true);
            if (Rows <= 1) return;
            r = Math.Max(1, Math.Min(r, Rows - 1));
            c = Math.Max(Math.Min(fixedCols, Cols - 1), Math.Min(c, Cols - 1));
            int[] m = MergeOf(r, c);
            if (m != null && !extend) { r = Math.Max(1, m[0]); c = Math.Max(m[1], Math.Min(fixedCols, Cols - 1)); }
            bool rowChanged = r != activeRow;
            activeRow = r;
            activeCol = c;
            if (!extend || !MultiSelect || SelectionMode == SelectionModeEnum.FreeCell) { anchorRow = r; anchorCol = c; }
            if (scroll) EnsureVisible(r, c);
            Redraw();
            if (rowChanged && EnterRow != null) EnterRow(this, new EnterRowEventArgs(r));
        }

        void MoveBy(int dr, int dc, bool extend)
        {
            int r = activeRow, c = activeCol;
            if (dr != 0)
            {
                int step = Math.Sign(dr);
                for (int n = Math.Abs(dr); n > 0;)
                {
                    int next = r + step;
                    if (next < 1 || next >= Rows) break;
                    r = next;
                    if (!rows[r].Hidden) n--;
                }
            }
            if (dc != 0)
            {
                int step = Math.Sign(dc);
                for (int next = c + step; next >= fixedCols && next < Cols; next += step)
                    if (ColW(next) > 0) { c = next; break; }
            }
            SetActive(r, c, true, extend);
        }
        #endregion

        #region mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused && !editor.Focused) Focus();
            int r, c;
            bool hit = HitTest(e.Location, out r, out c);
            MouseRow = hit ? r : -1;
            MouseCol = hit ? c : -1;
            resizeCol = hit && r == 0 ? ResizeColAt(e.X) : -1;
            if (MouseDown != null) MouseDown(this, e);
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left || !hit || resizeCol >= 0) return;
            if (r == 0)
            {
                if (c >= fixedCols && AllowUserSort) SortByUser(c);
                return;
            }
            int[] m = MergeOf(r, c);
            int ar = m == null ? r : m[0], ac = m == null ? c : m[1];
            if (c < fixedCols) { SetActive(ar, Math.Min(fixedCols, Cols - 1), true, false); anchorCol = 0; activeCol = Cols - 1; Redraw(); return; }
            SetActive(ar, ac, true, (ModifierKeys & Keys.Shift) != 0);
            selecting = MultiSelect;
            Rectangle rect = CellRect(ar, ac, RowSpans(), ColSpans());
            switch (TypeOf(ar, ac))
            {
                case CellTypeEnum.CheckBox:
                    if (CanEdit(ar, ac)) ToggleCheck(ar, ac);
                    break;
                case CellTypeEnum.Button:
                    if (e.X >= rect.Right - ButtonWidth - 1 && (!LockButton || CanEdit(ar, ac)) && ButtonClick != null)
                        ButtonClick(this, new ButtonClickEventArgs(ar, ac));
                    break;
                case CellTypeEnum.ComboBox:
                    if (CanEdit(ar, ac)) OpenCombo(ar, ac);
                    break;
                default:
                    string text = GetText(ar, ac);
                    if (text.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || text.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        FollowLink(ar, ac, text);
                    break;
            }
        }

        void FollowLink(int r, int c, string url)
        {
            HyperLinkClickEventArgs e = new HyperLinkClickEventArgs(r, c, url);
            if (HyperLinkClick != null) HyperLinkClick(this, e);
            if (e.Changed) url = e.URL;
            if (string.IsNullOrEmpty(url)) return;
            try { Process.Start(url); } catch (Exception) { }
        }

        int ResizeColAt(int x)
        {
            if (((int)AllowUserResizing & 1) == 0) return -1;
            foreach (Span s in ColSpans())
                if (Math.Abs(x - (s.Pos + s.Size)) <= ResizeZone) return s.Index;
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int r, c;
            bool hit = HitTest(e.Location, out r, out c);
            if (resizeCol >= 0 && e.Button == MouseButtons.Left)
            {
                foreach (Span s in ColSpans())
                    if (s.Index == resizeCol) { cols[resizeCol].Width = Math.Max(0, e.X - s.Pos); break; }
                Relayout();
            }
            else if (selecting && e.Button == MouseButtons.Left && hit && r > 0 && c >= fixedCols && (r != activeRow || c != activeCol))
                SetActive(r, c, true, true);
            else if (e.Button == MouseButtons.None)
                Cursor = hit && r == 0 && ResizeColAt(e.X) >= 0 ? Cursors.VSplit : Cursors.Default;
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            selecting = false;
            if (resizeCol >= 0)
            {
                int c = resizeCol;
                resizeCol = -1;
                if (ColWidthChange != null) ColWidthChange(this, new ColWidthChangeEventArgs(c));
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            ScrollTo(topRow - e.Delta / 120 * 3, leftCol);
            base.OnMouseWheel(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (Click != null) Click(this, e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (DoubleClick != null) DoubleClick(this, e);
            CellTypeEnum type = TypeOf(activeRow, activeCol);
            if (MouseRow > 0 && MouseCol >= fixedCols && (type == CellTypeEnum.flexCTEdit || type == CellTypeEnum.Calendar))
                BeginEdit(null);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            EndEdit(true);
            CloseCombo(true);
            Relayout();
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Redraw(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Redraw(); }
        #endregion

        #region keyboard
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                case Keys.Enter: case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (KeyDown != null) KeyDown(this, e);
            base.OnKeyDown(e);
            if (!e.Handled) Navigate(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (KeyUp != null) KeyUp(this, e);
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled || e.KeyChar < ' ' || !CanEdit(activeRow, activeCol)) return;
            CellTypeEnum type = TypeOf(activeRow, activeCol);
            if (type == CellTypeEnum.CheckBox || type == CellTypeEnum.Button) return;
            e.Handled = true;
            if (type == CellTypeEnum.ComboBox) OpenCombo(activeRow, activeCol);
            else if (MaskAllows(MaskOf(activeRow, activeCol), e.KeyChar)) BeginEdit(e.KeyChar.ToString());
        }

        /// <summary>The grid's own handling of a key not handled by a KeyDown subscriber.</summary>
        void Navigate(KeyEventArgs e)
        {
            bool shift = e.Shift;
            int page = Math.Max(1, RowSpans().Count - NonScrollRows - 1);
            switch (e.KeyCode)
            {
                case Keys.Up: MoveBy(-1, 0, shift); break;
                case Keys.Down: case Keys.Enter: MoveBy(1, 0, shift && e.KeyCode == Keys.Down); break;
                case Keys.Left: MoveBy(0, -1, shift); break;
                case Keys.Right: MoveBy(0, 1, shift); break;
                case Keys.PageUp: MoveBy(-page, 0, shift); break;
                case Keys.PageDown: MoveBy(page, 0, shift); break;
                case Keys.Home: SetActive(e.Control ? 1 : activeRow, fixedCols, true, shift); break;
                case Keys.End: SetActive(e.Control ? Rows - 1 : activeRow, Cols - 1, true, shift); break;
                case Keys.F2: BeginEdit(null); break;
                case Keys.F4: if (TypeOf(activeRow, activeCol) == CellTypeEnum.ComboBox && CanEdit(activeRow, activeCol)) OpenCombo(activeRow, activeCol); break;
                case Keys.Space:
                    if (TypeOf(activeRow, activeCol) == CellTypeEnum.CheckBox && CanEdit(activeRow, activeCol)) ToggleCheck(activeRow, activeCol);
                    break;
                default: return;
            }
            e.Handled = true;
        }
        #endregion

        #region editing
        void ToggleCheck(int r, int c)
        {
            string old = GetText(r, c);
            bool words = old.Trim().Length > 1;   // "True"/"False" stay words, others become "1"/"0"
            bool on = !IsChecked(old);
            string text = words ? (on ? "True" : "False") : (on ? "1" : "0");
            // Stored directly and always announced: with GetCellText the stored text may already equal the new one.
            Data(r, c, true).Text = text;
            InvalidateCell(r, c);
            RaiseChange(r, c);
        }

        static bool MaskAllows(MaskEnum mask, char ch)
        {
            switch (mask)
            {
                case MaskEnum.Numeric: case MaskEnum.Double: case MaskEnum.CurrentMask: case MaskEnum.BigDecimal1:
                    return char.IsDigit(ch) || ch == '.' || ch == '-';
                case MaskEnum.PositiveNumeric: return char.IsDigit(ch) || ch == '.';
                case MaskEnum.SignedInteger: return char.IsDigit(ch) || ch == '-';
                default: return true;
            }
        }

        /// <summary>Opens the text box over the active cell; initial replaces the text (a typed key), null keeps it.</summary>
        void BeginEdit(string initial)
        {
            int r = activeRow, c = activeCol;
            if (editor.Visible || !CanEdit(r, c)) return;
            CellTypeEnum type = TypeOf(r, c);
            if (type == CellTypeEnum.CheckBox || type == CellTypeEnum.Button) return;
            if (type == CellTypeEnum.ComboBox) { OpenCombo(r, c); return; }
            EnsureVisible(r, c);
            Rectangle rect = CellRect(r, c, RowSpans(), ColSpans());
            if (rect.IsEmpty) return;
            editRow = r;
            editCol = c;
            editor.Font = CellFont;
            editor.BackColor = BackColor;
            editor.TextAlign = HAlign(AlignOf(r, c), GetText(r, c)) == StringAlignment.Far ? HorizontalAlignment.Right
                : HAlign(AlignOf(r, c), "") == StringAlignment.Center ? HorizontalAlignment.Center : HorizontalAlignment.Left;
            editor.Text = initial ?? GetText(r, c);
            int h = Math.Min(editor.PreferredHeight, rect.Height - 2);
            editor.Bounds = new Rectangle(rect.X + 2, rect.Y + (rect.Height - h) / 2, Math.Max(1, rect.Width - 4), h);
            editor.Visible = true;
            editor.BringToFront();
            editor.Focus();
            if (initial == null) editor.SelectAll(); else editor.SelectionStart = editor.Text.Length;
        }

        /// <summary>Closes the text box; with commit its text is stored (raising CellChanging/CellChange if it changed).</summary>
        internal void EndEdit(bool commit)
        {
            if (editor == null || !editor.Visible) return;
            string text = editor.Text;
            bool hadFocus = editor.Focused;
            // The change is announced while the editor still shows: its handlers read the typed text as the cell's.
            if (commit) SetText(editRow, editCol, text, true);
            editor.Visible = false;
            editRow = editCol = -1;
            if (hadFocus) Focus();
        }

        void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    EndEdit(false);
                    break;
                case Keys.Enter: case Keys.Up: case Keys.Down: case Keys.Tab: case Keys.PageUp: case Keys.PageDown:
                    EndEdit(true);
                    if (e.KeyCode == Keys.Tab) e = new KeyEventArgs(e.Shift ? Keys.Left : Keys.Right);
                    OnKeyDown(e);
                    break;
                default:
                    if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12 || e.Control && e.KeyCode != Keys.C && e.KeyCode != Keys.V && e.KeyCode != Keys.X && e.KeyCode != Keys.A)
                    {
                        if (KeyDown != null) KeyDown(this, e);
                        if (!e.Handled) return;
                    }
                    else return;
                    break;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        void Editor_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= ' ' && editRow >= 0 && !MaskAllows(MaskOf(editRow, editCol), e.KeyChar)) e.Handled = true;
        }

        void HookCombo(ComboBox cb)
        {
            cb.SelectionChangeCommitted += delegate
            {
                if (openCombo != cb) return;
                if (ComboClick != null) ComboClick(this, new ComboClickEventArgs(comboRow, comboCol));
                BeginInvokeSafe(() => CloseCombo(true));
            };
            cb.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape) { CloseCombo(false); e.Handled = true; }
                else if (e.KeyCode == Keys.Enter) { CloseCombo(true); e.Handled = true; }
            };
            cb.Leave += delegate { CloseCombo(true); };
        }

        void BeginInvokeSafe(Action a)
        {
            if (IsHandleCreated) BeginInvoke(a); else a();
        }

        /// <summary>Shows the column's list (or the shared ComboBox(0)) over the cell; ComboDropDown lets the owner fill it.</summary>
        void OpenCombo(int r, int c)
        {
            CloseCombo(true);
            EndEdit(true);
            ComboBox cb = cols[c].Combo;
            if (cb == null)
            {
                cb = ComboBox(0);
                if (cb.DataSource == null) cb.Items.Clear();
            }
            if (ComboDropDown != null) ComboDropDown(this, new ComboDropDownEventArgs(r, c));
            EnsureVisible(r, c);
            Rectangle rect = CellRect(r, c, RowSpans(), ColSpans());
            if (rect.IsEmpty) return;
            comboRow = r;
            comboCol = c;
            cb.Font = cb.DropDownFont ?? CellFont;
            cb.Bounds = new Rectangle(rect.X, rect.Y, Math.Max(rect.Width, 40), rect.Height);
            string text = GetText(r, c);
            int index = cb.FindStringExact(text);
            if (index >= 0) cb.SelectedIndex = index; else cb.Text = text;
            openCombo = cb;
            cb.Visible = true;
            cb.BringToFront();
            cb.Focus();
            try { cb.DroppedDown = true; } catch (Exception) { }
        }

        void CloseCombo(bool commit)
        {
            ComboBox cb = openCombo;
            if (cb == null) return;
            openCombo = null;
            string text = cb.Text;
            bool hadFocus = cb.Focused;
            try { cb.DroppedDown = false; } catch (Exception) { }
            cb.Visible = false;
            if (commit) SetText(comboRow, comboCol, text, true);
            if (hadFocus) Focus();
        }
        #endregion

        #region sorting
        /// <summary>Header click: flips the column's sort indicator and, unless the owner supplies texts through
        /// GetCellText (it then sorts its own data in AfterUserSort), reorders the rows between the frozen rows.</summary>
        void SortByUser(int c)
        {
            EndEdit(true);
            CloseCombo(true);
            if (BeforeUserSort != null) BeforeUserSort(this, new BeforeUserSortEventArgs(c));
            SortIndicatorEnum sort = cols[c].Sort == SortIndicatorEnum.Ascending ? SortIndicatorEnum.Descending : SortIndicatorEnum.Ascending;
            foreach (ColData cd in cols) cd.Sort = 0;
            cols[c].Sort = sort;
            int first = NonScrollRows, end = BottomStart;
            if (GetCellText == null && end - first > 1)
            {
                List<RowData> part = rows.GetRange(first, end - first);
                Func<RowData, string> key = rd => rd.Cells[c] == null ? "" : rd.Cells[c].Text;
                Comparison<string> cmp = CompareTexts;
                List<RowData> sorted = (sort == SortIndicatorEnum.Ascending
                    ? part.OrderBy(key, Comparer<string>.Create(cmp))
                    : part.OrderByDescending(key, Comparer<string>.Create(cmp))).ToList();
                rows.RemoveRange(first, sorted.Count);
                rows.InsertRange(first, sorted);
                merges.RemoveAll(m => m[2] >= first && m[0] < end);
            }
            Redraw();
            if (AfterUserSort != null) AfterUserSort(this, new AfterUserSortEventArgs(c));
        }

        static int CompareTexts(string a, string b)
        {
            decimal x, y;
            if (decimal.TryParse(a, out x) && decimal.TryParse(b, out y)) return x.CompareTo(y);
            return string.Compare(a, b, StringComparison.CurrentCulture);
        }
        #endregion
    }
}
