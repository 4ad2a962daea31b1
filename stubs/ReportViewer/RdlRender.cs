// Stand-in for Microsoft ReportViewer 2008's rendering extensions: draws laid-out pages with System.Drawing and writes
// them as Image (PNG/BMP/JPEG/GIF/TIFF, or a vector EMF), PDF (one page image per page) or Excel (.xls via NPOI).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using NPOI.HSSF.UserModel;
using ICell = NPOI.SS.UserModel.ICell;
using IRow = NPOI.SS.UserModel.IRow;
using ISheet = NPOI.SS.UserModel.ISheet;
using NPOI.SS.Util;

namespace Microsoft.Reporting
{
    /// <summary>Something pages can be drawn on; coordinates are in units of 1/Scale inch.</summary>
    internal abstract class RdlPainter
    {
        public float Scale;
        public abstract void Polygon(PointF[] pts, Color c);
        public abstract void Text(string s, RectangleF r, string font, float emSize, FontStyle style, Color c, StringFormat sf);
        public abstract void Image(Image img, RectangleF r);

        public void Fill(RectangleF r, Color c)
        {
            Polygon(new[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) }, c);
        }

        public void Line(float x1, float y1, float x2, float y2, float w, Color c)
        {
            float dx = x2 - x1, dy = y2 - y1, len = (float)Math.Sqrt(dx * dx + dy * dy);
            if (len < 0.0001f) return;
            float nx = -dy / len * w / 2, ny = dx / len * w / 2;
            Polygon(new[] { new PointF(x1 + nx, y1 + ny), new PointF(x2 + nx, y2 + ny), new PointF(x2 - nx, y2 - ny), new PointF(x1 - nx, y1 - ny) }, c);
        }

        public static FontFamily Family(string name)
        {
            try { return new FontFamily(name); } catch (ArgumentException) { return FontFamily.GenericSansSerif; }
        }

        /// <summary>Draws one page; the page's top left is at (0,0).</summary>
        public void Draw(RdlPage page)
        {
            foreach (RdlOp op in page.Ops)
            {
                float k = Scale;
                RectangleF r = new RectangleF(op.R.X * k, op.R.Y * k, op.R.Width * k, op.R.Height * k);
                if (op.Kind == OpKind.Line)
                {
                    Line(r.Left, r.Top, r.Right, r.Bottom, Math.Max(op.BorderW[0] * k, k / 100f), op.Border[0]);
                    continue;
                }
                if (!op.Back.IsEmpty && op.Back.A > 0) Fill(r, op.Back);
                if (op.Kind == OpKind.Image && op.Image != null)
                {
                    try
                    {
                        using (Image img = System.Drawing.Image.FromStream(new MemoryStream(op.Image)))
                        {
                            RectangleF dest = r;
                            if (op.Sizing == "FitProportional" || op.Sizing == "AutoSize")
                            {
                                float f = Math.Min(r.Width / img.Width, r.Height / img.Height);
                                if (op.Sizing == "AutoSize") f = Math.Min(f, k / img.HorizontalResolution);
                                dest = new RectangleF(r.Left, r.Top, img.Width * f, img.Height * f);
                            }
                            Image(img, dest);
                        }
                    }
                    catch (ArgumentException) { }
                }
                if (!string.IsNullOrEmpty(op.Text))
                {
                    RectangleF tr = new RectangleF(r.Left + op.PadL * k, r.Top + op.PadT * k,
                        r.Width - (op.PadL + op.PadR) * k, r.Height - (op.PadT + op.PadB) * k);
                    if (this is EmfPainter) ((EmfPainter)this).HoleColor = op.Back.IsEmpty || op.Back.A == 0 ? Color.White : op.Back;
                    using (StringFormat sf = new StringFormat { Alignment = op.H, LineAlignment = op.V, Trimming = StringTrimming.None })
                        Text(op.Text, tr, op.Font, op.Size * k / 72f, op.Style, op.Fore, sf);
                }
                for (int i = 0; i < 4; i++)
                {
                    if (op.Border[i].IsEmpty) continue;
                    float w = Math.Max(op.BorderW[i] * k, k / 100f);
                    if (i == 0) Fill(new RectangleF(r.Left, r.Top, w, r.Height), op.Border[i]);
                    if (i == 1) Fill(new RectangleF(r.Left, r.Top, r.Width, w), op.Border[i]);
                    if (i == 2) Fill(new RectangleF(r.Right - w, r.Top, w, r.Height), op.Border[i]);
                    if (i == 3) Fill(new RectangleF(r.Left, r.Bottom - w, r.Width, w), op.Border[i]);
                }
            }
        }
    }

    /// <summary>Draws through a Graphics whose page units are 1/Scale inch (pixels of a bitmap, 1/100 inch of a printer).</summary>
    internal class GdiPainter : RdlPainter
    {
        private readonly Graphics _g;
        public GdiPainter(Graphics g, float scale)
        {
            _g = g; Scale = scale;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        }

        public override void Polygon(PointF[] pts, Color c)
        {
            using (SolidBrush b = new SolidBrush(c)) _g.FillPolygon(b, pts);
        }

        public override void Text(string s, RectangleF r, string font, float emSize, FontStyle style, Color c, StringFormat sf)
        {
            using (Font f = new Font(Family(font), Math.Max(emSize, 0.1f), style, GraphicsUnit.World))
            using (SolidBrush b = new SolidBrush(c))
                _g.DrawString(s, f, b, r, sf);
        }

        public override void Image(Image img, RectangleF r)
        {
            _g.InterpolationMode = InterpolationMode.NearestNeighbor; // keeps barcode bars sharp
            _g.DrawImage(img, r);
        }
    }

    /// <summary>Collects filled polygons and writes them as an EMF (1/100 inch device units) that GDI+ and libgdiplus can play.</summary>
    internal class EmfPainter : RdlPainter
    {
        private readonly List<KeyValuePair<Color, List<PointF[]>>> _fills = new List<KeyValuePair<Color, List<PointF[]>>>();
        public EmfPainter() { Scale = 100; }

        private List<PointF[]> Bucket(Color c)
        {
            if (_fills.Count == 0 || _fills[_fills.Count - 1].Key.ToArgb() != c.ToArgb())
                _fills.Add(new KeyValuePair<Color, List<PointF[]>>(c, new List<PointF[]>()));
            return _fills[_fills.Count - 1].Value;
        }

        public override void Polygon(PointF[] pts, Color c) { Bucket(c).Add(pts); }

        public override void Text(string s, RectangleF r, string font, float emSize, FontStyle style, Color c, StringFormat sf)
        {
            using (GraphicsPath gp = new GraphicsPath())
            {
                FontFamily fam = Family(font);
                if (!fam.IsStyleAvailable(style)) style = FontStyle.Regular;
                gp.AddString(s, fam, (int)style, emSize, r, sf);
                if (gp.PointCount == 0) return;
                gp.Flatten(null, 0.2f);
                PointF[] pts = gp.PathPoints;
                byte[] types = gp.PathTypes;
                // libgdiplus fills each polygon of a record on its own, so glyph holes (contours wound against the
                // largest one) are painted in the background colour, biggest first, so islands inside holes stay.
                List<KeyValuePair<float, PointF[]>> contours = new List<KeyValuePair<float, PointF[]>>();
                int start = 0;
                for (int i = 0; i < pts.Length; i++)
                    if (i == pts.Length - 1 || (types[i + 1] & 0x7) == 0)
                    {
                        PointF[] one = new PointF[i - start + 1];
                        Array.Copy(pts, start, one, 0, one.Length);
                        if (one.Length > 2) contours.Add(new KeyValuePair<float, PointF[]>(Area(one), one));
                        start = i + 1;
                    }
                contours.Sort((a, b) => Math.Abs(b.Key).CompareTo(Math.Abs(a.Key)));
                if (contours.Count == 0) return;
                bool outerSign = contours[0].Key > 0;
                foreach (KeyValuePair<float, PointF[]> kv in contours)
                    Bucket((kv.Key > 0) == outerSign ? c : HoleColor).Add(kv.Value);
            }
        }

        /// <summary>The colour under the text being drawn (white paper unless the box has a background).</summary>
        public Color HoleColor = Color.White;

        private static float Area(PointF[] p)
        {
            float a = 0;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++) a += (p[j].X - p[i].X) * (p[j].Y + p[i].Y);
            return a / 2;
        }

        /// <summary>An image becomes black rectangles for its dark runs (enough for barcodes and simple logos).</summary>
        public override void Image(Image img, RectangleF r)
        {
            int w = Math.Max(1, Math.Min(img.Width, (int)Math.Ceiling(r.Width * 2))), h = Math.Max(1, Math.Min(img.Height, (int)Math.Ceiling(r.Height * 2)));
            using (Bitmap bmp = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.White); g.InterpolationMode = InterpolationMode.NearestNeighbor; g.DrawImage(img, 0, 0, w, h); }
                float cw = r.Width / w, ch = r.Height / h;
                string prev = null; int prevStart = 0;
                List<int[]> runs = new List<int[]>();
                for (int y = 0; y <= h; y++)
                {
                    List<int[]> row = new List<int[]>();
                    StringBuilder key = new StringBuilder();
                    if (y < h)
                        for (int x = 0; x < w;)
                        {
                            if (bmp.GetPixel(x, y).GetBrightness() >= 0.5f) { x++; continue; }
                            int x0 = x;
                            while (x < w && bmp.GetPixel(x, y).GetBrightness() < 0.5f) x++;
                            row.Add(new[] { x0, x }); key.Append(x0).Append(',').Append(x).Append(';');
                        }
                    string k = key.ToString();
                    if (k != prev) // rows that repeat the previous row's runs extend the same rectangles
                    {
                        foreach (int[] run in runs) Fill(new RectangleF(r.Left + run[0] * cw, r.Top + prevStart * ch, (run[1] - run[0]) * cw, (y - prevStart) * ch), Color.Black);
                        runs = row; prev = k; prevStart = y;
                    }
                }
            }
        }

        public byte[] ToEmf(float pageW, float pageH)
        {
            int w = (int)Math.Ceiling(pageW * Scale), h = (int)Math.Ceiling(pageH * Scale);
            MemoryStream recs = new MemoryStream();
            BinaryWriter r = new BinaryWriter(recs);
            int n = 0;
            r.Write(19); r.Write(12); r.Write(2); n++;                          // EMR_SETPOLYFILLMODE WINDING
            r.Write(37); r.Write(12); r.Write(unchecked((int)0x80000008)); n++; // EMR_SELECTOBJECT NULL_PEN
            foreach (KeyValuePair<Color, List<PointF[]>> kv in _fills)
            {
                if (kv.Key.A == 0 || kv.Value.Count == 0) continue;
                int colorRef = kv.Key.R | (kv.Key.G << 8) | (kv.Key.B << 16);
                r.Write(39); r.Write(24); r.Write(1); r.Write(0); r.Write(colorRef); r.Write(0); n++; // EMR_CREATEBRUSHINDIRECT
                r.Write(37); r.Write(12); r.Write(1); n++;
                int cpts = 0;
                foreach (PointF[] p in kv.Value) cpts += p.Length;
                r.Write(91); r.Write(8 + 16 + 8 + 4 * kv.Value.Count + 4 * cpts);  // EMR_POLYPOLYGON16
                r.Write(0); r.Write(0); r.Write(w); r.Write(h);
                r.Write(kv.Value.Count); r.Write(cpts);
                foreach (PointF[] p in kv.Value) r.Write(p.Length);
                foreach (PointF[] p in kv.Value)
                    foreach (PointF pt in p) { r.Write(Clamp(pt.X)); r.Write(Clamp(pt.Y)); }
                n++;
                r.Write(37); r.Write(12); r.Write(unchecked((int)0x80000000)); n++; // select WHITE_BRUSH
                r.Write(40); r.Write(12); r.Write(1); n++;                           // EMR_DELETEOBJECT
            }
            r.Flush();
            byte[] body = recs.ToArray();
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            int total = 88 + body.Length + 20;
            bw.Write(1); bw.Write(88); bw.Write(0); bw.Write(0); bw.Write(w - 1); bw.Write(h - 1);  // EMR_HEADER, bounds
            bw.Write(0); bw.Write(0); bw.Write((int)(pageW * 2540) - 1); bw.Write((int)(pageH * 2540) - 1); // frame, 0.01 mm
            bw.Write(0x464D4520); bw.Write(0x10000); bw.Write(total); bw.Write(n + 2);
            bw.Write((short)2); bw.Write((short)0); bw.Write(0); bw.Write(0); bw.Write(0);
            bw.Write(1000); bw.Write(1000); bw.Write(254); bw.Write(254);                          // 100 dpi reference device
            bw.Write(body);
            bw.Write(14); bw.Write(20); bw.Write(0); bw.Write(16); bw.Write(20);                    // EMR_EOF
            bw.Flush();
            return ms.ToArray();
        }

        private static short Clamp(float v)
        {
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(v)));
        }
    }

    internal static class RdlRender
    {
        public static bool IsImage(string format) { return string.Equals(format, "Image", StringComparison.OrdinalIgnoreCase); }

        public static Bitmap PageBitmap(RdlPage page, float dpi)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, (int)Math.Ceiling(page.W * dpi)), Math.Max(1, (int)Math.Ceiling(page.H * dpi)));
            bmp.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Pixel;
                new GdiPainter(g, dpi).Draw(page);
            }
            return bmp;
        }

        public static byte[] Render(string format, string imageFormat, List<RdlPage> pages, int index, out string mime, out string ext)
        {
            switch ((format ?? "").ToUpperInvariant())
            {
                case "IMAGE":
                    {
                        RdlPage page = pages[Math.Max(0, index)];
                        if (imageFormat == "EMF")
                        {
                            mime = "image/x-emf"; ext = "emf";
                            // Text here is written as filled glyph outlines and images as black
                            // rectangles for their dark runs, so the EMF has no text records and
                            // loses image colour, unlike ReportViewer's EMF output, which keeps
                            // both.
                            EmfPainter p = new EmfPainter();
                            p.Draw(page);
                            return p.ToEmf(page.W, page.H);
                        }
                        // An unrecognised or missing image format gives PNG in this stub, while
                        // ReportViewer's Image renderer defaults to TIFF; only the single page at
                        // index is encoded here, so a TIFF never holds more than one page.
                        ImageFormat f = imageFormat == "BMP" ? ImageFormat.Bmp : imageFormat == "JPEG" ? ImageFormat.Jpeg
                            : imageFormat == "GIF" ? ImageFormat.Gif : imageFormat == "TIFF" ? ImageFormat.Tiff : ImageFormat.Png;
                        ext = imageFormat == "JPEG" ? "jpg" : imageFormat == "TIFF" ? "tif" : f.ToString().ToLowerInvariant();
                        mime = "image/" + (imageFormat == "JPEG" ? "jpeg" : ext == "tif" ? "tiff" : ext);
                        using (Bitmap bmp = PageBitmap(page, 96))
                        {
                            MemoryStream ms = new MemoryStream();
                            bmp.Save(ms, f);
                            return ms.ToArray();
                        }
                    }
                case "PDF":
                    mime = "application/pdf"; ext = "pdf";
                    // Each page becomes a 150 dpi JPEG inside the PDF, so its text cannot be
                    // selected or searched, unlike ReportViewer's PDF renderer, which writes real
                    // text and vector graphics.
                    return Pdf(pages);
                case "EXCEL":
                    mime = "application/vnd.ms-excel"; ext = "xls";
                    // Only boxes with text become cells, holding their value with no fonts,
                    // colours, borders or images, whereas ReportViewer's Excel renderer keeps
                    // report formatting and images.
                    return Xls(pages);
            }
            throw new NotSupportedException("不支持的呈现格式 " + format);
        }

        /// <summary>A PDF with one JPEG page image (150 dpi) per page.</summary>
        private static byte[] Pdf(List<RdlPage> pages)
        {
            MemoryStream ms = new MemoryStream();
            List<long> offsets = new List<long>();
            Action<string> w = s => { byte[] b = Encoding.ASCII.GetBytes(s); ms.Write(b, 0, b.Length); };
            w("%PDF-1.4\n%");
            ms.Write(new byte[] { 0xE2, 0xE3, 0xCF, 0xD3, 0x0A }, 0, 5);
            int objects = 2 + pages.Count * 3;
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++) kids.Append(3 + i * 3).Append(" 0 R ");
            offsets.Add(ms.Position); w("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            offsets.Add(ms.Position); w("2 0 obj\n<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>\nendobj\n");
            for (int i = 0; i < pages.Count; i++)
            {
                int id = 3 + i * 3;
                string pw = (pages[i].W * 72).ToString("0.##", CultureInfo.InvariantCulture), ph = (pages[i].H * 72).ToString("0.##", CultureInfo.InvariantCulture);
                byte[] jpg; int iw, ih;
                using (Bitmap bmp = PageBitmap(pages[i], 150))
                {
                    MemoryStream js = new MemoryStream();
                    bmp.Save(js, ImageFormat.Jpeg);
                    jpg = js.ToArray(); iw = bmp.Width; ih = bmp.Height;
                }
                string content = "q " + pw + " 0 0 " + ph + " 0 0 cm /Im0 Do Q\n";
                offsets.Add(ms.Position);
                w(id + " 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + pw + " " + ph + "] /Resources << /XObject << /Im0 " + (id + 2) + " 0 R >> >> /Contents " + (id + 1) + " 0 R >>\nendobj\n");
                offsets.Add(ms.Position);
                w((id + 1) + " 0 obj\n<< /Length " + content.Length + " >>\nstream\n" + content + "endstream\nendobj\n");
                offsets.Add(ms.Position);
                w((id + 2) + " 0 obj\n<< /Type /XObject /Subtype /Image /Width " + iw + " /Height " + ih +
                  " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpg.Length + " >>\nstream\n");
                ms.Write(jpg, 0, jpg.Length);
                w("\nendstream\nendobj\n");
            }
            long xref = ms.Position;
            StringBuilder x = new StringBuilder();
            x.Append("xref\n0 ").Append(objects + 1).Append("\n0000000000 65535 f \n");
            foreach (long o in offsets) x.Append(o.ToString("0000000000")).Append(" 00000 n \n");
            x.Append("trailer\n<< /Size ").Append(objects + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            w(x.ToString());
            return ms.ToArray();
        }

        /// <summary>An .xls sheet: text boxes become cells on a grid made of their edges, merged over the cells they span.</summary>
        private static byte[] Xls(List<RdlPage> pages)
        {
            List<float> xs = new List<float>(), ys = new List<float>();
            List<KeyValuePair<RdlOp, RectangleF>> items = new List<KeyValuePair<RdlOp, RectangleF>>();
            float yOff = 0;
            foreach (RdlPage p in pages)
            {
                foreach (RdlOp op in p.Ops)
                {
                    if (op.Kind != OpKind.Box || string.IsNullOrEmpty(op.Text)) continue;
                    RectangleF r = new RectangleF(Round(op.R.X), Round(op.R.Y + yOff), Round(op.R.Width), Round(op.R.Height));
                    items.Add(new KeyValuePair<RdlOp, RectangleF>(op, r));
                    AddEdge(xs, r.Left); AddEdge(xs, Round(r.Right)); AddEdge(ys, r.Top); AddEdge(ys, Round(r.Bottom));
                }
                yOff += p.H;
            }
            xs.Sort(); ys.Sort();
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet sh = wb.CreateSheet("Sheet1");
            for (int c = 0; c + 1 < xs.Count; c++)
                sh.SetColumnWidth(c, Math.Min(255 * 256, (int)((xs[c + 1] - xs[c]) * 96 / 7 * 256)));
            for (int rr = 0; rr + 1 < ys.Count; rr++)
                (sh.GetRow(rr) ?? sh.CreateRow(rr)).HeightInPoints = Math.Max(1f, (ys[rr + 1] - ys[rr]) * 72);
            foreach (KeyValuePair<RdlOp, RectangleF> kv in items)
            {
                int c0 = Edge(xs, kv.Value.Left), c1 = Edge(xs, Round(kv.Value.Right)) - 1;
                int r0 = Edge(ys, kv.Value.Top), r1 = Edge(ys, Round(kv.Value.Bottom)) - 1;
                IRow row = sh.GetRow(r0) ?? sh.CreateRow(r0);
                ICell cell = row.GetCell(c0) ?? row.CreateCell(c0);
                object raw = kv.Key.Raw;
                if ((raw is decimal || raw is double || raw is int || raw is long || raw is float || raw is short) &&
                    kv.Key.Text == Convert.ToString(raw, CultureInfo.CurrentCulture))
                    cell.SetCellValue(Convert.ToDouble(raw));
                else cell.SetCellValue(kv.Key.Text);
                if (c1 > c0 || r1 > r0)
                    try { sh.AddMergedRegion(new CellRangeAddress(r0, Math.Max(r0, r1), c0, Math.Max(c0, c1))); }
                    catch (InvalidOperationException) { } // overlapping boxes keep only their first cell
            }
            MemoryStream ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }

        private static float Round(float v) { return (float)Math.Round(v, 2); }

        private static void AddEdge(List<float> list, float v)
        {
            foreach (float x in list) if (Math.Abs(x - v) < 0.03f) return;
            list.Add(v);
        }

        private static int Edge(List<float> list, float v)
        {
            for (int i = 0; i < list.Count; i++) if (Math.Abs(list[i] - v) < 0.03f) return i;
            return -1;
        }
    }
}
