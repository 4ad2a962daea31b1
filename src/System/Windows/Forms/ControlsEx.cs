/*
 * Extends WinForms controls with custom drawing. TextBoxEx lets the default painting run, then
 * draws its own one-pixel border on the window DC, using a hot colour while it is focused or
 * hovered; its mouse and focus handlers only record state and invalidate, so WndProc does the
 * redraw. ListBoxEx owner-draws fixed-height rows with alternating colours, or per-item colours
 * and fonts kept in lists indexed like Items. It paints selected rows through RenderHelper and can
 * drop its vertical scrollbar by recreating its handle. RenderHelper fills a four-stop gradient
 * from one base colour with optional highlight and borders. ListBoxH owner-draws every item at one
 * configured height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Normetro.Frame.Common;
using System.Windows.Forms;
using System.Drawing;

namespace System.Windows.Forms
{
    /// <summary>
    /// 输入框--.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// Colour used for the last border drawn; OnMouseMove compares it with the hot colour to
        /// avoid invalidating on every move once the border is already hot.
        /// </summary>
        private Color cBorder;

        /// <summary>
        /// 窗口
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <returns>IntPtr.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr GetWindowDC(IntPtr hWnd);

        /// <summary>
        /// Releases the DC.
        /// </summary>
        /// <param name="hWnd">The h WND.</param>
        /// <param name="hDC">The h dc.</param>
        /// <returns>System.Int32.</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// Set on mouse move and cleared on leave; together with Focused it decides the border
        /// colour in WndProc.
        /// </summary>
        private bool _IsMouseOver = false;
        /// <summary>
        /// Initializes a new instance of the System.Windows.Forms.TextBoxEx class.
        /// </summary>
        public TextBoxEx()
        { }

        /// <summary>
        /// 鼠标移动，刷新--.
        /// </summary>
        /// <param name="e">Control.MouseEventArgs.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            _IsMouseOver = true;
            // Skips the invalidate when the border was last drawn hot, so moving across the box
            // does not repaint on each event.
            if (cBorder != Normetro.Frame.Common.Const.BORDERHOT) this.Invalidate();
            base.OnMouseMove(e);
        }

        /// <summary>
        /// 鼠标离开--.
        /// </summary>
        /// <param name="e">System.EventArgs.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            _IsMouseOver = false;
            // Always repaints so the border can fall back to the normal colour, unless the box
            // still has focus.
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// 得到焦点--.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            // Focus changes the colour choice in WndProc, so the control is repainted.
            this.Invalidate();
            base.OnGotFocus(e);
        }
     
        /// <summary>
        /// 失去焦点--.
        /// </summary>
        /// <param name="e">System.EventArgs.</param>
        protected override void OnLostFocus(EventArgs e)
        {
            this.Invalidate();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// The default processing runs first so the border is drawn over the standard painting, not
        /// under it. Any exception in painting is swallowed by the empty catch.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                base.WndProc(ref m);
                // For these two message codes, the border is drawn over the whole window;
                // GetWindowDC includes the non-client area, so point 0,0 is the outer corner.
                if (m.Msg == 0xF || m.Msg == 0x133)
                {
                    IntPtr hDC = TextBoxEx.GetWindowDC(m.HWnd);

                    // With no device context there is nothing to draw or release.
                    if (hDC.ToInt32() == 0)
                    {
                        return;
                    }

                    // Other border styles skip the drawing but still reach the result and
                    // ReleaseDC lines below.
                    if (this.BorderStyle == BorderStyle.FixedSingle)
                    {
                        cBorder = (this.Focused || _IsMouseOver) ? Normetro.Frame.Common.Const.BORDERHOT : Normetro.Frame.Common.Const.BORDER;
                        Pen p = new Pen(cBorder, 1);

                        Graphics g = Graphics.FromHdc(hDC);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        //边框高亮显示
                        g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
                        p.Dispose();
                        g.Dispose();
                    }

                    m.Result = IntPtr.Zero;
                    // Every DC obtained above, drawn on or not, is released here.
                    ReleaseDC(m.HWnd, hDC);
                    return;
                }

            }
            catch { }
        }

    }

    /// <summary>
    /// 滚动框备用方案--.
    /// </summary>
    public class ListBoxEx : ListBox
    {
        /// <summary>
        /// Window style bit removed in CreateParams when the vertical scrollbar is turned off.
        /// </summary>
        private const int WS_VSCROLL = 2097152;
        private Color _rowBackColor1 = Color.White;
        private Color _rowBackColor2 = Color.LightGray;
        /// <summary>
        /// Optional background per item, indexed like Items; a missing entry or Color.Transparent
        /// falls back to the alternating row colours.
        /// </summary>
        public List<Color> BackColors = new System.Collections.Generic.List<Color>();
        private Color _selectedColor = Color.Blue;
        /// <summary>
        /// Optional font per item, indexed like Items; a missing or null entry uses the font from
        /// the draw event.
        /// </summary>
        public List<Font> Fonts = new System.Collections.Generic.List<Font>();
        bool verticalScrollbar = true;
        /// <summary>
        /// Initializes a new instance of the System.Windows.Forms.ListBoxEx class.
        /// </summary>
        public ListBoxEx()
        {
            // OwnerDrawFixed makes OnDrawItem paint every row, each ItemHeight (24) pixels tall.
            this.DrawMode = DrawMode.OwnerDrawFixed;
            this.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormattingEnabled = true;
            this.ItemHeight = 24;
        }

        #region 设置--.
        #region 当前背景.
        /// <summary>
        /// Gets or sets the back color.
        /// </summary>
        /// <value>The color of the back.</value>
        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
            }
            get
            {
                return base.BackColor;
            }
        }
        #endregion
        #region 选中项背景色.
        /// <summary>
        /// Gets or sets the color of the selected.
        /// </summary>
        /// <value>The color of the selected.</value>
        [Description("选中项背景色")]
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set { _selectedColor = value; }
        }
        #endregion
        #region 奇数项背景色.
        /// <summary>
        /// Gets or sets the color of the row back color1.
        /// </summary>
        /// <value>The color of the row back color1.</value>
        [Description("奇数项背景色")]
        public Color RowBackColor1
        {
            get { return _rowBackColor1; }
            set { _rowBackColor1 = value; }
        }
        #endregion
        #region 偶数项背景色.
        /// <summary>
        /// Gets or sets the color of the row back color2.
        /// </summary>
        /// <value>The color of the row back color2.</value>
        [Description("偶数项背景色")]
        public Color RowBackColor2
        {
            get { return _rowBackColor2; }
            set { _rowBackColor2 = value; }
        }
        #endregion
        #region 清空项目.
        /// <summary>
        /// Clears Items together with both parallel lists so per-item colours and fonts stay
        /// aligned with item indexes.
        /// </summary>
        public void clear()
        {
            this.Items.Clear();
            this.BackColors.Clear();
            Fonts.Clear();
        }
        #endregion
        #endregion

        #region 绘制项目--.
        /// <summary>
        /// 绘制Item，实现各种样式功能--.
        /// </summary>
        /// <param name="e">System.Windows.Forms.DrawItemEventArgs.</param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Default background and focus rectangle come first; the fills below paint over them
            // for real items.
            e.DrawBackground();
            e.DrawFocusRectangle();

            // Index -1 is passed when the list has nothing to draw, so only the default background
            // is painted.
            if (!(e.Index == -1 || this.Items.Count <= 0))
            {
                Graphics g = e.Graphics;

                StringFormat format = new StringFormat();
                format.Trimming = StringTrimming.EllipsisCharacter;
                format.LineAlignment = StringAlignment.Center;
                object lbitem = this.Items[e.Index];
                string itemtext = lbitem.ToString();
                Color backcol = Color.Transparent;
                if (this.BackColors.Count > e.Index)
                    backcol = this.BackColors[e.Index];
                Font itemfont = e.Font;
                if (Fonts.Count > e.Index && Fonts[e.Index] != null)
                    itemfont = Fonts[e.Index];

                // DataRowView items show their Disp column instead of ToString; a view without
                // that column throws.
                if (lbitem is DataRowView)
                    itemtext = ((DataRowView)lbitem)["Disp"].ToString();

                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Selected rows get a vertical gradient from SelectedColor with a translucent
                    // white inner border and base position 0.45.
                    RenderHelper.RenderBackgroundInternal(g, e.Bounds, _selectedColor, _selectedColor, Color.FromArgb(0xc8, 0xff, 0xff, 0xff), 0.45f, true, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                }
                else
                {
                    Color color;
                    // Index 0, 2, 4 use RowBackColor2 and index 1, 3, 5 use RowBackColor1.
                    if ((e.Index % 2) == 0)
                    {
                        color = this._rowBackColor2;
                    }
                    else
                    {
                        color = this._rowBackColor1;
                    }
                    // A per-item colour, when set and not Transparent, overrides the alternating
                    // colour.
                    if (backcol != Color.Transparent)
                        color = backcol;

                    using (SolidBrush rowBrush = new SolidBrush(color))
                    {
                        g.FillRectangle(rowBrush, e.Bounds);
                    }
                }



                // Height is measured with the event font, which sets the vertical centring below.
                SizeF sizef = g.MeasureString(itemtext, e.Font);

                //竖向滚动条，浮点导致单行重叠

                int topidx = e.Index - this.TopIndex;
                // The text top is worked out from the row's offset to TopIndex rather than from
                // e.Bounds.Top, then centred. Example: ItemHeight 24, text height 18, Index 7,
                // TopIndex 5 gives topidx 2 and y = 48 + 3 = 51.
                RectangleF srect = new RectangleF(e.Bounds.Left, topidx * ItemHeight + (ItemHeight - sizef.Height) / 2, e.Bounds.Width, sizef.Height);
                g.DrawString(itemtext, itemfont, new SolidBrush(e.ForeColor), srect, format);
            }
        }
        #endregion

        #region 关闭竖向滚动条
        /// <summary>
        /// Read when the window handle is created; with the scrollbar turned off it clears that
        /// style bit.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams Params = base.CreateParams;
                if (!verticalScrollbar)
                    Params.Style &= ~WS_VSCROLL;
                return Params;
            }
        }

        public virtual bool VerticalScrollbar
		{
			get
			{
				return this.verticalScrollbar;
			}
			set
            {
                // Setting the same value does nothing; a change recreates the handle, because
                // CreateParams is only read at creation.
                if (this.verticalScrollbar == value) return;
                verticalScrollbar = value;
                this.RecreateHandle();
            }
		}

        #endregion

    }
    #region 图片渲染--.

    /// <summary>
    /// Class RenderHelper.
    /// </summary>
    internal class RenderHelper
    {
        /// <summary>
        /// Renders the background internal.
        /// </summary>
        /// <param name="g">The g.</param>
        /// <param name="rect">The rect.</param>
        /// <param name="baseColor">Color of the base.</param>
        /// <param name="borderColor">Color of the border.</param>
        /// <param name="innerBorderColor">Color of the inner border.</param>
        /// <param name="basePosition">The base position.</param>
        /// <param name="drawBorder">if set to <c>true</c> [draw border].</param>
        /// <param name="mode">The mode.</param>
        public static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, float basePosition, bool drawBorder, System.Drawing.Drawing2D.LinearGradientMode mode)
        {
            // With a border the fill shrinks by one pixel so the outline drawn at rect stays
            // inside the original bounds.
            if (drawBorder)
            {
                rect.Width -= 1;
                rect.Height -= 1;
            }
            // The Transparent start and end colours are replaced by InterpolationColors below.
            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.Transparent, Color.Transparent, mode))
            {
                Color[] colorArray = new Color[4];
                // Stop colours add fixed offsets to the base colour's channels through GetColor;
                // stop 2 is the base colour itself.
                colorArray[0] = GetColor(baseColor, 0, 0x23, 0x18, 9);
                colorArray[1] = GetColor(baseColor, 0, 13, 8, 3);
                colorArray[2] = baseColor;
                colorArray[3] = GetColor(baseColor, 0, 0x44, 0x45, 0x36);
                Color[] colors = colorArray;
                System.Drawing.Drawing2D.ColorBlend blend = new System.Drawing.Drawing2D.ColorBlend();
                // With basePosition 0.45 the stops sit at 0, 0.45, 0.5 and 1.
                blend.Positions = new float[] { 0f, basePosition, basePosition + 0.05f, 1f };
                blend.Colors = colors;
                brush.InterpolationColors = blend;
                g.FillRectangle(brush, rect);
            }
            // Only a base colour with alpha above 80 gets the translucent white overlay over its
            // leading part.
            if (baseColor.A > 80)
            {
                Rectangle rectangle = rect;
                if (mode == System.Drawing.Drawing2D.LinearGradientMode.Vertical)
                {
                    // Vertical mode covers the top fraction of the height; for example, a height
                    // of 23 at 0.45 gives (int)10.35 = 10 pixels.
                    rectangle.Height = (int)(rectangle.Height * basePosition);
                }
                else
                {
                    rectangle.Width = (int)(rect.Width * basePosition);
                }
                using (SolidBrush highlightBrush = new SolidBrush(Color.FromArgb(80, 0xff, 0xff, 0xff)))
                {
                    g.FillRectangle(highlightBrush, rectangle);
                }
            }
            if (drawBorder)
            {
                using (Pen pen = new Pen(borderColor))
                {
                    g.DrawRectangle(pen, rect);
                }
                // The inner border is inset by one pixel on each side, inside the outer one.
                rect.Inflate(-1, -1);
                using (Pen innerPen = new Pen(innerBorderColor))
                {
                    g.DrawRectangle(innerPen, rect);
                }
            }
        }

        /// <summary>
        /// Gets the color.
        /// </summary>
        /// <param name="colorBase">The color base.</param>
        /// <param name="a">a.</param>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        /// <returns>Color.</returns>
        private static Color GetColor(Color colorBase, int a, int r, int g, int b)
        {
            // Adds each offset to the matching channel and clamps the sum to 0..255. Example: base
            // red 200 plus 68 is 268, which becomes 255; callers pass a = 0, so alpha keeps the
            // base value.
            int alpha = colorBase.A;
            int red = colorBase.R;
            int green = colorBase.G;
            int blue = colorBase.B;
            if ((a + alpha) > 0xff)
            {
                a = 0xff;
            }
            else
            {
                a = Math.Max(a + alpha, 0);
            }
            if ((r + red) > 0xff)
            {
                r = 0xff;
            }
            else
            {
                r = Math.Max(r + red, 0);
            }
            if ((g + green) > 0xff)
            {
                g = 0xff;
            }
            else
            {
                g = Math.Max(g + green, 0);
            }
            if ((b + blue) > 0xff)
            {
                b = 0xff;
            }
            else
            {
                b = Math.Max(b + blue, 0);
            }
            return Color.FromArgb(a, r, g, b);
        }
    }
    #endregion
    /// <summary>
    /// 扩展listbox的高度,空间足够的情况下调用.
    /// </summary>
    public class ListBoxH : ListBox
    {
        /// <summary>
        /// Height given to every item in OnMeasureItem.
        /// </summary>
        private int _height;
        /// <summary>
        /// Initializes a new instance of the System.Windows.Forms.ListBoxH class.
        /// </summary>
        public ListBoxH()
        {
            // 36 when Func.IsPad is true, otherwise 28.
            _height = Normetro.Frame.Common.Func.IsPad ? 36 : 28;
            // OwnerDrawVariable makes the control call OnMeasureItem for each item, which applies
            // _height.
            this.DrawMode = DrawMode.OwnerDrawVariable;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="System.Windows.Forms.ListBoxH" /> class.
        /// </summary>
        /// <param name="height">The height.</param>
        public ListBoxH(int height)
        {
            _height = height;
            this.DrawMode = DrawMode.OwnerDrawVariable;
        }
        /// <summary>
        /// Draws the item.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // No item to draw for a negative index.
            if (e.Index < 0)
                return;
            e.DrawBackground();
            e.DrawFocusRectangle();

            StringFormat format = new StringFormat(StringFormatFlags.NoClip);
            format.LineAlignment = StringAlignment.Center;

            object lbitem = this.Items[e.Index];
            // DataRowView items show their DisplayMember column; other items use ToString.
            if (lbitem is DataRowView)
                lbitem = ((DataRowView)lbitem)[this.DisplayMember];
            // Text is vertically centred in the item bounds, and NoClip lets glyphs extend past
            // them.
            e.Graphics.DrawString(lbitem.ToString(), e.Font, new SolidBrush(e.ForeColor), e.Bounds, format);
            // The base call raises the DrawItem event after this drawing, so handlers can draw on
            // top of it.
            base.OnDrawItem(e);

        }
        /// <summary>
        /// Metrics the item.
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // Every item gets the same height whatever its content.
            e.ItemHeight = _height;
            base.OnMeasureItem(e);
        }
    }

}
