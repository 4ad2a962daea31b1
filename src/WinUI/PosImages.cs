/*
 * Tiles one thumbnail per style code in a scrolling flow panel, and remembers where its floating
 * window sat when closed. SetImage splits the comma list and skips blank entries. For each code it
 * builds a one-row, one-column table, so PosImage.ImagePath can resolve the picture exactly as it
 * does for a grid row. Each thumbnail loads asynchronously. OnFormClosing stores the float window
 * bounds as x,y,width,height under PosImages_Rect.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Normetro.Frame.Common;

namespace Normetro.Frame.WinUI
{
    /// <summary>
    /// 浮动窗口：显示多个款号的图片（缩略图平铺）。FormMain.SetImages(styles, type) 调用 SetImage。
    /// 关闭时记住位置（PosImages_Rect），下次按该位置浮动。
    /// </summary>
    public class PosImages : FormBase
    {
        private FlowLayoutPanel plImages;

        public PosImages()
        {
            plImages = new FlowLayoutPanel();
            SuspendLayout();
            plImages.Dock = DockStyle.Fill;
            plImages.AutoScroll = true;
            plImages.BackColor = Color.White;
            plImages.Name = "plImages";
            ClientSize = new Size(640, 400);
            Controls.Add(plImages);
            Name = "PosImages";
            Text = "商品图片";
            HideOnClose = true;
            ResumeLayout(false);
        }

        public override void OnLoad()
        {
            Icon = GetIcon("others.ico");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (FloatPane != null && FloatPane.FloatWindow != null)
            {
                Rectangle r = FloatPane.FloatWindow.Bounds;
                // Example: bounds at 100,50 sized 640x400 are stored as 100,50,640,400.
                SetAppSet("PosImages_Rect", r.X + "," + r.Y + "," + r.Width + "," + r.Height);
            }
            base.OnFormClosing(e);
        }

        /// <summary>styles：逗号分隔的编号；type：编号所在列名（如 STYLE）</summary>
        public void SetImage(string styles, string type)
        {
            if (Func.IsNull(styles)) return;
            plImages.SuspendLayout();
            // Earlier tiles are removed on each call, so the panel shows only the latest list.
            plImages.Controls.Clear();
            foreach (string s in styles.Split(','))
            {
                string style = s.Trim();
                if (style == "") continue;
                DataTable dt = new DataTable();
                // With no type given the column is STYLE, which ImagePath's style lookup
                // recognises. A type such as SKU matches neither STYLEID/STYLE nor any picture
                // column name, so ImagePath returns an empty address for that tile.
                dt.Columns.Add(Func.IsNull(type) ? "STYLE" : type);
                // Example: styles "A1, ,B2" give two tiles, A1 and B2; the blank middle entry is
                // skipped above.
                DataRow dr = dt.Rows.Add(style);
                Panel p = new Panel();
                p.Size = new Size(150, 175);
                PictureBox pic = new PictureBox();
                pic.Dock = DockStyle.Fill;
                pic.SizeMode = PictureBoxSizeMode.Zoom;
                Label lb = new Label();
                lb.Dock = DockStyle.Bottom;
                lb.Height = 22;
                lb.Text = style;
                lb.TextAlign = ContentAlignment.MiddleCenter;
                p.Controls.Add(pic);
                p.Controls.Add(lb);
                plImages.Controls.Add(p);
                Func.LoadAsync(pic, PosImage.ImagePath(DB, dr));
            }
            // Passing true lays out all the new tiles at once after the batch.
            plImages.ResumeLayout(true);
        }
    }
}
