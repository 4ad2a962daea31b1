// Stand-in for Microsoft ReportViewer 2008 (v9) WinForms control: shows the pages of its LocalReport in a scrollable
// panel, with a small tool bar (print, page, zoom). The Print event is a CancelEventHandler, as in the 2008 API.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;
using Microsoft.Reporting;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        private readonly ToolStrip _bar = new ToolStrip();
        private readonly ToolStripLabel _lbPage = new ToolStripLabel();
        private readonly Panel _scroll = new Panel();
        private readonly PageCanvas _canvas = new PageCanvas();
        private LocalReport _report;
        private List<RdlPage> _pages = new List<RdlPage>();
        private string _error;
        private DisplayMode _mode = DisplayMode.Normal;
        private ZoomMode _zoomMode = ZoomMode.Percent;
        private int _zoom = 100, _current = 1;
        private bool _shown;

        public ReportViewer()
        {
            _bar.GripStyle = ToolStripGripStyle.Hidden;
            _bar.Items.Add(new ToolStripButton("打印", null, (s, e) => PrintDialog()));
            _bar.Items.Add(new ToolStripSeparator());
            _bar.Items.Add(new ToolStripButton("上一页", null, (s, e) => CurrentPage = _current - 1));
            _bar.Items.Add(_lbPage);
            _bar.Items.Add(new ToolStripButton("下一页", null, (s, e) => CurrentPage = _current + 1));
            _bar.Items.Add(new ToolStripSeparator());
            _bar.Items.Add(new ToolStripButton("页宽", null, (s, e) => ZoomMode = ZoomMode.PageWidth));
            _bar.Items.Add(new ToolStripButton("100%", null, (s, e) => { ZoomPercent = 100; ZoomMode = ZoomMode.Percent; }));
            _scroll.Dock = DockStyle.Fill;
            _scroll.AutoScroll = true;
            _scroll.BackColor = SystemColors.AppWorkspace;
            _scroll.Controls.Add(_canvas);
            _scroll.Resize += (s, e) => { if (_zoomMode != ZoomMode.Percent) Arrange(); };
            _canvas.Owner = this;
            Controls.Add(_scroll);
            Controls.Add(_bar);
            _bar.Dock = DockStyle.Top;
            ShowDocumentMapButton = true;
            Reset();
        }

        public LocalReport LocalReport { get { return _report; } }

        /// <summary>Raised by the tool bar's print button; setting Cancel stops the built-in printing.</summary>
        public event CancelEventHandler Print;

        public bool ShowToolBar { get { return _bar.Visible; } set { _bar.Visible = value; } }
        /// <summary>
        /// This flag is only stored, because this stub has no document map and no button for one.
        /// </summary>
        public bool ShowDocumentMapButton { get; set; }
        public DisplayMode DisplayMode { get { return _mode; } }

        public ZoomMode ZoomMode
        {
            get { return _zoomMode; }
            set { _zoomMode = value; Arrange(); }
        }

        public int ZoomPercent
        {
            get { return _zoom; }
            set { _zoom = Math.Max(10, Math.Min(500, value)); if (_zoomMode == ZoomMode.Percent) Arrange(); }
        }

        public int CurrentPage
        {
            get { return _current; }
            set
            {
                if (_pages.Count == 0) return;
                _current = Math.Max(1, Math.Min(_pages.Count, value));
                _scroll.AutoScrollPosition = new Point(0, _canvas.PageTop(_current - 1));
                UpdateLabel();
            }
        }

        public int GetTotalPages() { return _pages.Count; }

        /// <summary>Drops the report definition, data and parameters.</summary>
        public void Reset()
        {
            _report = new LocalReport();
            _report.Changed += (s, e) => { if (_shown) RefreshReport(); };
            _pages = new List<RdlPage>();
            _error = null;
            _shown = false;
            Arrange();
        }

        public void SetDisplayMode(DisplayMode mode)
        {
            _mode = mode;
            RefreshReport();
        }

        /// <summary>Processes the report again with its current data and shows it.</summary>
        public void RefreshReport()
        {
            // Processing runs synchronously here and its warnings are discarded, while
            // ReportViewer processes the report in the background and raises RenderingComplete
            // when done.
            _shown = true;
            _error = null;
            try { _pages = _report.BuildPages(new List<Warning>()); }
            catch (Exception ex)
            {
                _pages = new List<RdlPage>();
                _error = "本地报表处理期间出错。\r\n" + ex.Message;
            }
            _current = 1;
            Arrange();
        }

        internal float Dpi
        {
            get
            {
                if (_pages.Count == 0) return 96;
                RdlPage p = _pages[Math.Max(0, _current - 1)];
                float avail = Math.Max(100, _scroll.ClientSize.Width - 24);
                if (_zoomMode == ZoomMode.PageWidth) return avail / p.W;
                if (_zoomMode == ZoomMode.FullPage) return Math.Min(avail / p.W, Math.Max(100, _scroll.ClientSize.Height - 24) / p.H);
                return 96f * _zoom / 100f;
            }
        }

        internal List<RdlPage> Pages { get { return _pages; } }
        internal string Error { get { return _error; } }
        internal bool PrintLayout { get { return _mode == DisplayMode.PrintLayout; } }

        private void Arrange()
        {
            _canvas.Measure();
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            _lbPage.Text = _pages.Count == 0 ? "" : _current + " / " + _pages.Count;
        }

        /// <summary>The tool bar's print button: the Print event first, then a print dialog and PrintDocument.</summary>
        private void PrintDialog()
        {
            CancelEventArgs e = new CancelEventArgs();
            if (Print != null) Print(this, e);
            if (e.Cancel || _pages.Count == 0) return;
            using (PrintDocument doc = new PrintDocument())
            using (PrintDialog dlg = new PrintDialog { Document = doc, AllowSomePages = true })
            {
                // The page range chosen in the dialog is not applied, and every page prints from
                // the first one, unlike ReportViewer, which honours the selected range.
                int next = 0;
                doc.PrintPage += (s, pe) =>
                {
                    GraphicsState st = pe.Graphics.Save();
                    pe.Graphics.PageUnit = GraphicsUnit.Display;
                    pe.Graphics.TranslateTransform(-pe.PageSettings.HardMarginX, -pe.PageSettings.HardMarginY);
                    new GdiPainter(pe.Graphics, 100).Draw(_pages[next++]);
                    pe.Graphics.Restore(st);
                    pe.HasMorePages = next < _pages.Count;
                };
                if (dlg.ShowDialog(this) == DialogResult.OK) doc.Print();
            }
        }

        /// <summary>Paints the pages one under another.</summary>
        private class PageCanvas : Control
        {
            public ReportViewer Owner;
            private const int Gap = 12;

            public PageCanvas()
            {
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
                BackColor = SystemColors.AppWorkspace;
            }

            public int PageTop(int index)
            {
                float dpi = Owner.Dpi, y = Gap;
                for (int i = 0; i < index && i < Owner.Pages.Count; i++) y += Owner.Pages[i].H * dpi + Gap;
                return (int)y;
            }

            public void Measure()
            {
                if (Owner == null) return;
                float dpi = Owner.Dpi, w = 400, h = Gap;
                foreach (RdlPage p in Owner.Pages) { w = Math.Max(w, p.W * dpi + 2 * Gap); h += p.H * dpi + Gap; }
                if (Owner.Pages.Count == 0) h = 200;
                Location = new Point(0, 0);
                Size = new Size((int)Math.Ceiling(w), (int)Math.Ceiling(h));
                Invalidate();
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Graphics g = e.Graphics;
                if (Owner.Error != null)
                {
                    g.DrawString(Owner.Error, Font, Brushes.DarkRed, new RectangleF(Gap, Gap, Width - 2 * Gap, Height - 2 * Gap));
                    return;
                }
                float dpi = Owner.Dpi, y = Gap;
                foreach (RdlPage p in Owner.Pages)
                {
                    RectangleF r = new RectangleF(Gap, y, p.W * dpi, p.H * dpi);
                    if (r.IntersectsWith(e.ClipRectangle))
                    {
                        g.FillRectangle(Brushes.White, r);
                        if (Owner.PrintLayout) g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
                        GraphicsState st = g.Save();
                        g.TranslateTransform(r.X, r.Y);
                        g.SetClip(new RectangleF(0, 0, r.Width, r.Height));
                        new GdiPainter(g, dpi).Draw(p);
                        g.Restore(st);
                    }
                    y += r.Height + Gap;
                }
            }
        }
    }
}
