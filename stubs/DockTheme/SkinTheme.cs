// Stand-in for the DockPanelSuite theme packages (ThemeVS20xx), which no registry serves: DockPanelSuite 3.x
// draws only through a ThemeBase, while the client was written for 2.x, where a DockPanelSkin was set on the
// DockPanel itself. This theme carries that skin: it takes the library's built-in theme (splitters, float
// windows, drag indicators) and replaces its blank document strip, tool-window caption, tab strip and
// auto-hide strip with small ones drawn in the skin's colours.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class SkinTheme : ThemeBase
    {
        public SkinTheme(DockPanelSkin skin)
        {
            ThemeBase builtIn = (ThemeBase)typeof(ThemeBase).Assembly
                .GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme")
                .GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[0], null)
                .Invoke(null);
            foreach (FieldInfo f in typeof(ThemeBase).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                f.SetValue(this, f.GetValue(builtIn));
            Skin = skin;
            Extender.DockPaneStripFactory = new StripFactory(skin);
            Extender.DockPaneCaptionFactory = new CaptionFactory(skin);
            Extender.AutoHideStripFactory = new AutoHideFactory(skin);
        }

        class AutoHideFactory : DockPanelExtender.IAutoHideStripFactory
        {
            readonly DockPanelSkin _skin;
            public AutoHideFactory(DockPanelSkin skin) { _skin = skin; }
            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel) { return new SkinAutoHideStrip(panel, _skin); }
        }

        class StripFactory : DockPanelExtender.IDockPaneStripFactory
        {
            readonly DockPanelSkin _skin;
            public StripFactory(DockPanelSkin skin) { _skin = skin; }
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane) { return new SkinStrip(pane, _skin); }
        }

        class CaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
        {
            readonly DockPanelSkin _skin;
            public CaptionFactory(DockPanelSkin skin) { _skin = skin; }
            public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane) { return new SkinCaption(pane, _skin); }
        }

        internal static void Fill(Graphics g, Rectangle r, DockPanelGradient gradient)
        {
            if (r.Width <= 0 || r.Height <= 0) return;
            using (LinearGradientBrush b = new LinearGradientBrush(r, gradient.StartColor, gradient.EndColor, gradient.LinearGradientMode))
                g.FillRectangle(b, r);
        }

        /// <summary>The close glyph: an X inside r.</summary>
        internal static void DrawClose(Graphics g, Rectangle r, Color color)
        {
            using (Pen p = new Pen(color, 1.6f))
            {
                g.DrawLine(p, r.Left + 4, r.Top + 4, r.Right - 4, r.Bottom - 4);
                g.DrawLine(p, r.Left + 4, r.Bottom - 4, r.Right - 4, r.Top + 4);
            }
        }
    }

    /// <summary>
    /// The tabs of a pane: on top for documents (icon, text, a close X on the active tab), at the bottom
    /// for tool windows (only when the pane holds more than one window).
    /// </summary>
    public class SkinStrip : DockPaneStripBase
    {
        const int CloseSize = 14;
        readonly DockPanelSkin _skin;

        public SkinStrip(DockPane pane, DockPanelSkin skin) : base(pane)
        {
            _skin = skin;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        bool IsDocument { get { return Appearance == DockPane.AppearanceStyle.Document; } }

        DockPaneStripGradient Gradient
        {
            get { return IsDocument ? _skin.DockPaneStripSkin.DocumentGradient : (DockPaneStripGradient)_skin.DockPaneStripSkin.ToolWindowGradient; }
        }

        protected override int MeasureHeight()
        {
            if (!IsDocument && (DockPane.IsAutoHide || Tabs.Count <= 1)) return 0;
            return Font.Height + (IsDocument ? 10 : 8);
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        /// <summary>
        /// Only repaints. This strip has no scroll or window-list buttons, so a tab is never
        /// brought into view the way the library's VS themes do it; Layout shrinks the tabs to fit
        /// instead.
        /// </summary>
        protected override void EnsureTabVisible(IDockContent content)
        {
            Invalidate();
        }

        bool ShowIcon(IDockContent c)
        {
            return IsDocument && DockPane.DockPanel.ShowDocumentIcon && c.DockHandler.Icon != null;
        }

        /// <summary>Tab rectangles in order; they shrink evenly when the strip is too narrow.</summary>
        Rectangle[] Layout()
        {
            int n = Tabs.Count;
            Rectangle[] rs = new Rectangle[n];
            int[] w = new int[n];
            int total = 0;
            using (Graphics g = CreateGraphics())
                for (int i = 0; i < n; i++)
                {
                    IDockContent c = Tabs[i].Content;
                    w[i] = (int)Math.Ceiling(g.MeasureString(c.DockHandler.TabText ?? "", Font).Width) + 12;
                    if (ShowIcon(c)) w[i] += 20;
                    if (IsDocument) w[i] += CloseSize + 4;
                    total += w[i];
                }
            int avail = Math.Max(1, ClientSize.Width - 4);
            int x = 2, top = IsDocument ? 3 : 0, h = Math.Max(0, ClientSize.Height - (IsDocument ? 3 : 2));
            for (int i = 0; i < n; i++)
            {
                int wi = total > avail ? Math.Max(30, w[i] * avail / total) : w[i];
                rs[i] = new Rectangle(x, top, wi, h);
                x += wi + (IsDocument ? 1 : 0);
            }
            return rs;
        }

        Rectangle CloseRect(Rectangle tab)
        {
            return new Rectangle(tab.Right - CloseSize - 4, tab.Top + (tab.Height - CloseSize) / 2, CloseSize, CloseSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            DockPaneStripGradient gr = Gradient;
            SkinTheme.Fill(g, ClientRectangle, gr.DockStripGradient);
            Rectangle[] rs = Layout();
            IDockContent active = DockPane.ActiveContent;
            for (int i = 0; i < rs.Length; i++)
            {
                IDockContent c = Tabs[i].Content;
                bool on = c == active;
                TabGradient tg = on ? gr.ActiveTabGradient : gr.InactiveTabGradient;
                Rectangle r = rs[i];
                SkinTheme.Fill(g, r, tg);
                using (Pen p = new Pen(SystemColors.ControlDark))
                    if (IsDocument)
                        g.DrawLines(p, new[] { new Point(r.Left, r.Bottom), new Point(r.Left, r.Top), new Point(r.Right, r.Top), new Point(r.Right, r.Bottom) });
                    else
                        g.DrawLines(p, new[] { new Point(r.Left, r.Top), new Point(r.Left, r.Bottom - 1), new Point(r.Right, r.Bottom - 1), new Point(r.Right, r.Top) });
                Rectangle text = new Rectangle(r.X + 6, r.Y, r.Width - 8, r.Height);
                if (ShowIcon(c))
                {
                    g.DrawIcon(c.DockHandler.Icon, new Rectangle(r.X + 4, r.Y + (r.Height - 16) / 2, 16, 16));
                    text.X += 20;
                    text.Width -= 20;
                }
                if (IsDocument)
                {
                    text.Width -= CloseSize + 4;
                    if (on) SkinTheme.DrawClose(g, CloseRect(r), tg.TextColor);
                }
                Font f = on && IsDocument && DockPane.IsActivated ? new Font(Font, FontStyle.Bold) : Font;
                TextRenderer.DrawText(g, c.DockHandler.TabText, f, text, tg.TextColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                if (f != Font) f.Dispose();
            }
            if (IsDocument)
                using (Pen p = new Pen(gr.ActiveTabGradient.EndColor, 2))
                    g.DrawLine(p, 0, ClientSize.Height - 1, ClientSize.Width, ClientSize.Height - 1);
        }

        protected override int HitTest(Point point)
        {
            Rectangle[] rs = Layout();
            for (int i = 0; i < rs.Length; i++)
                if (rs[i].Contains(point)) return i;
            return -1;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (IsDocument && e.Button == MouseButtons.Left)
            {
                int i = HitTest(e.Location);
                if (i >= 0 && Tabs[i].Content == DockPane.ActiveContent && CloseRect(Layout()[i]).Contains(e.Location))
                {
                    TryCloseTab(i);
                    return;
                }
            }
            base.OnMouseUp(e);
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            Rectangle[] rs = Layout();
            for (int i = 0; i < rs.Length; i++)
                if (Tabs[i] == tab) return rs[i];
            return Rectangle.Empty;
        }

        /// <summary>The drag outline: the tab and the pane's client area, in screen coordinates.</summary>
        public override GraphicsPath GetOutline(int index)
        {
            GraphicsPath path = new GraphicsPath();
            Rectangle[] rs = Layout();
            if (index >= 0 && index < rs.Length) path.AddRectangle(RectangleToScreen(rs[index]));
            path.AddRectangle(DockPane.RectangleToScreen(DockPane.ClientRectangle));
            return path;
        }
    }

    /// <summary>The caption of a tool-window pane: its text on the skin's caption gradient, and a close X.</summary>
    public class SkinCaption : DockPaneCaptionBase
    {
        /// <summary>
        /// This caption offers only a close button. The library's themed captions also carry an
        /// auto-hide pin and an options button, so a pane can't be switched to auto-hide from here.
        /// </summary>
        readonly DockPanelSkin _skin;

        public SkinCaption(DockPane pane, DockPanelSkin skin) : base(pane)
        {
            _skin = skin;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        protected override int MeasureHeight()
        {
            return Font.Height + 8;
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        bool CanClose
        {
            get
            {
                IDockContent c = DockPane.ActiveContent;
                return c != null && c.DockHandler.CloseButton && c.DockHandler.CloseButtonVisible;
            }
        }

        Rectangle CloseRect
        {
            get { return new Rectangle(ClientSize.Width - ClientSize.Height, 0, ClientSize.Height, ClientSize.Height); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DockPaneStripToolWindowGradient gr = _skin.DockPaneStripSkin.ToolWindowGradient;
            TabGradient tg = DockPane.IsActivated ? gr.ActiveCaptionGradient : gr.InactiveCaptionGradient;
            SkinTheme.Fill(e.Graphics, ClientRectangle, tg);
            Rectangle text = new Rectangle(4, 0, ClientSize.Width - 8 - (CanClose ? ClientSize.Height : 0), ClientSize.Height);
            TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, text, tg.TextColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            if (CanClose)
            {
                Rectangle r = CloseRect;
                r.Inflate(-(r.Width - 14) / 2, -(r.Height - 14) / 2);
                SkinTheme.DrawClose(e.Graphics, r, tg.TextColor);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && CanClose && CloseRect.Contains(e.Location))
            {
                DockPane.CloseActiveContent();
                return;
            }
            base.OnMouseUp(e);
        }
    }
}

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>
    /// The tabs of auto-hidden windows along the panel's edges. The library sizes this control to the whole
    /// panel and clips it with a Region, which Mono ignores; so it keeps itself behind the docked windows,
    /// and only its edge strips (the panel's dock padding) show.
    /// </summary>
    public class SkinAutoHideStrip : AutoHideStripBase
    {
        static readonly DockState[] States = { DockState.DockTopAutoHide, DockState.DockBottomAutoHide, DockState.DockLeftAutoHide, DockState.DockRightAutoHide };
        readonly DockPanelSkin _skin;

        public SkinAutoHideStrip(DockPanel panel, DockPanelSkin skin) : base(panel)
        {
            _skin = skin;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = SystemFonts.MenuFont;
        }

        protected override int MeasureHeight()
        {
            return Font.Height + 8;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
                SendToBack();
        }

        protected override void OnRefreshChanges()
        {
            Invalidate();
        }

        /// <summary>Each tab with its rectangle, side by side along its edge's strip.</summary>
        System.Collections.Generic.List<TabBox> Layout()
        {
            System.Collections.Generic.List<TabBox> list = new System.Collections.Generic.List<TabBox>();
            using (Graphics g = CreateGraphics())
                foreach (DockState state in States)
                {
                    Rectangle strip = GetTabStripRectangle(state);
                    if (strip.Width <= 0 || strip.Height <= 0) continue;
                    bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
                    int pos = 2;
                    PaneCollection panes = GetPanes(state);
                    for (int i = 0; i < panes.Count; i++)
                    {
                        TabCollection tabs = panes[i].AutoHideTabs;
                        for (int j = 0; j < tabs.Count; j++)
                        {
                            int len = (int)Math.Ceiling(g.MeasureString(tabs[j].Content.DockHandler.TabText ?? "", Font).Width) + 16;
                            Rectangle r = vertical ? new Rectangle(strip.X, strip.Y + pos, strip.Width, len)
                                                   : new Rectangle(strip.X + pos, strip.Y, len, strip.Height);
                            list.Add(new TabBox(tabs[j], r, vertical));
                            pos += len + 2;
                        }
                        pos += 8;
                    }
                }
            return list;
        }

        class TabBox
        {
            public readonly Tab Tab;
            public readonly Rectangle Bounds;
            public readonly bool Vertical;
            public TabBox(Tab tab, Rectangle bounds, bool vertical) { Tab = tab; Bounds = bounds; Vertical = vertical; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            AutoHideStripSkin skin = _skin.AutoHideStripSkin;
            foreach (DockState state in States)
                SkinTheme.Fill(e.Graphics, GetTabStripRectangle(state), skin.DockStripGradient);
            foreach (TabBox t in Layout())
            {
                SkinTheme.Fill(e.Graphics, t.Bounds, skin.TabGradient);
                using (Pen p = new Pen(SystemColors.ControlDark))
                    e.Graphics.DrawRectangle(p, t.Bounds.X, t.Bounds.Y, t.Bounds.Width - 1, t.Bounds.Height - 1);
                using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                using (SolidBrush b = new SolidBrush(skin.TabGradient.TextColor))
                {
                    if (t.Vertical) sf.FormatFlags = StringFormatFlags.DirectionVertical;
                    e.Graphics.DrawString(t.Tab.Content.DockHandler.TabText, Font, b, t.Bounds, sf);
                }
            }
        }

        protected override IDockContent HitTest(Point point)
        {
            foreach (TabBox t in Layout())
                if (t.Bounds.Contains(point)) return t.Tab.Content;
            return null;
        }

        protected override Rectangle GetTabBounds(Tab tab)
        {
            foreach (TabBox t in Layout())
                if (t.Tab == tab) return t.Bounds;
            return Rectangle.Empty;
        }
    }
}
