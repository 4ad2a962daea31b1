// Placeholder for the generated Resources.Designer.cs, whose images and sounds are not in the tree:
// every image is a blank transparent bitmap of the size the forms lay it out at, every sound a silent WAV.
// Images that are a control's only face (check boxes, the batch-edit button) are drawn in their plainest form.
using System.Drawing;
using System.IO;

namespace Normetro.Frame.WinUI.Properties
{
    /// <summary>
    /// Every getter builds a new Icon, Bitmap or Stream on each read and nothing is cached, so two
    /// reads never share an instance and each caller owns the object it receives.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Both sizes must be positive, because the Bitmap constructor rejects a zero or negative
        /// width or height.
        /// </summary>
        private static Bitmap Blank(int w, int h) { return new Bitmap(w, h); }

        /// <summary>勾选框：方框，选中时加勾</summary>
        private static Bitmap Check(int size, bool ticked)
        {
            // The bitmap is returned to the caller and only the Graphics is disposed.
            Bitmap b = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(b))
            {
                // m is the margin and w the box side; with size 16, m = 2 and w = 16 - 4 - 1 = 11,
                // so the outline spans pixels 2 to 13, since DrawRectangle covers x to x + w. The
                // extra 1 keeps the right and bottom edges inside the bitmap; with size 32, m = 4
                // and w = 23.
                int m = size / 8, w = size - 2 * m - 1;
                g.FillRectangle(Brushes.White, m, m, w, w);
                g.DrawRectangle(Pens.DimGray, m, m, w, w);
                // The tick is a two-segment polyline whose points use integer division of w; for
                // size 16 they are (4,7), (6,10) and (10,4), drawn with a pen 2 pixels wide.
                if (ticked)
                    using (Pen p = new Pen(Color.Black, size / 8f))
                        g.DrawLines(p, new[] { new Point(m + w / 5, m + w / 2), new Point(m + w * 2 / 5, m + w * 4 / 5), new Point(m + w * 4 / 5, m + w / 5) });
            }
            return b;
        }

        /// <summary>批量设置：高低不一的三根竖条</summary>
        private static Bitmap Bars(int size)
        {
            // Three bars of width 3 start at x = 2, 7 and 12, and only their heights depend on
            // size; for size 16 the tops are at y = 2, 10 and 6 and the heights are 12, 4 and 8,
            // all ending at y = 14.
            Bitmap b = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(b))
                for (int i = 0; i < 3; i++)
                    g.FillRectangle(Brushes.SteelBlue, 2 + i * 5, 2 + (i % 2) * 6 + i * 2, 3, size - 4 - (i % 2) * 6 - i * 2);
            return b;
        }

        /// <summary>0.1 秒静音 WAV</summary>
        private static Stream Silent()
        {
            // The BinaryWriter is never disposed because disposing it would close ms, and the
            // stream must stay open for the caller.
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // At the 8000 Hz rate written below, 800 samples last 0.1 s; at 16 bits each they take
            // 1600 data bytes.
            int samples = 800;
            // The size field is 36 plus the data length, here 36 + 1600 = 1636, which is the
            // 1644-byte total minus its first 8 bytes.
            w.Write(0x46464952); w.Write(36 + samples * 2); w.Write(0x45564157); w.Write(0x20746D66); w.Write(16);
            // The fields are PCM format 1, one channel, 8000 Hz, byte rate 8000 × 1 × 2 = 16000,
            // block align 2 and 16 bits. If the sample rate or width changes, the byte rate and
            // block align must change with it.
            w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            // After the data length, zeroed bytes follow; in 16-bit signed PCM a zero sample is
            // silence.
            w.Write(0x61746164); w.Write(samples * 2); w.Write(new byte[samples * 2]);
            // Rewinding puts the reader at the start of the header rather than at the end of what
            // was just written.
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// The 32×32 image is taken from the system application icon and returned as a new Icon on
        /// each read.
        /// </summary>
        internal static Icon main { get { return new Icon(SystemIcons.Application, 32, 32); } }
        /// <summary>
        /// di and di2 return identical content, each as its own stream.
        /// </summary>
        internal static Stream di { get { return Silent(); } }
        internal static Stream di2 { get { return Silent(); } }
        /// <summary>
        /// These three check images share Check; only the ticked flag and the size differ.
        /// </summary>
        internal static Bitmap _checked { get { return Check(16, true); } }
        internal static Bitmap _out { get { return Blank(16, 16); } }
        internal static Bitmap _unchecked { get { return Check(16, false); } }
        internal static Bitmap _unchecked32 { get { return Check(32, false); } }
        internal static Bitmap _void { get { return Blank(16, 16); } }
        internal static Bitmap about { get { return Blank(16, 16); } }
        internal static Bitmap calendar { get { return Blank(16, 16); } }
        internal static Bitmap close { get { return Blank(16, 16); } }
        internal static Bitmap close32 { get { return Blank(32, 32); } }
        internal static Bitmap delete { get { return Blank(16, 16); } }
        /// <summary>
        /// This is the only image drawn with Bars.
        /// </summary>
        internal static Bitmap equalizer { get { return Bars(16); } }
        /// <summary>
        /// The caption-style images use a 29×24 size rather than the 16 or 32 squares.
        /// </summary>
        internal static Bitmap exit1 { get { return Blank(29, 24); } }
        internal static Bitmap exit2 { get { return Blank(29, 24); } }
        internal static Bitmap exit32 { get { return Blank(32, 32); } }
        internal static Bitmap export { get { return Blank(16, 16); } }
        internal static Bitmap exporttocube { get { return Blank(16, 16); } }
        internal static Bitmap exporttodata32 { get { return Blank(32, 32); } }
        internal static Bitmap exporttoexcel { get { return Blank(16, 16); } }
        internal static Bitmap exporttoexcel32 { get { return Blank(32, 32); } }
        internal static Bitmap exporttohtml32 { get { return Blank(32, 32); } }
        internal static Bitmap exporttopdf { get { return Blank(16, 16); } }
        internal static Bitmap favs { get { return Blank(16, 16); } }
        internal static Bitmap file32 { get { return Blank(32, 32); } }
        internal static Bitmap filter { get { return Blank(16, 16); } }
        internal static Bitmap filterb { get { return Blank(16, 16); } }
        internal static Bitmap flow { get { return Blank(16, 16); } }
        internal static Bitmap godown { get { return Blank(16, 16); } }
        internal static Bitmap goup { get { return Blank(16, 16); } }
        internal static Bitmap imcopy { get { return Blank(16, 16); } }
        internal static Bitmap impanti { get { return Blank(16, 16); } }
        internal static Bitmap impchk32 { get { return Blank(32, 32); } }
        internal static Bitmap import { get { return Blank(16, 16); } }
        internal static Bitmap insert { get { return Blank(16, 16); } }
        internal static Bitmap loading { get { return Blank(32, 32); } }
        internal static Bitmap login { get { return Blank(16, 16); } }
        /// <summary>
        /// Each read of these 800×600 images allocates a new 32-bit bitmap of 800 × 600 × 4 =
        /// 1,920,000 pixel bytes, so callers that read them repeatedly pay that cost on every read.
        /// </summary>
        internal static Bitmap loginbg { get { return Blank(800, 600); } }
        internal static Bitmap loginpage { get { return Blank(800, 600); } }
        internal static Bitmap loginpage_hd { get { return Blank(800, 600); } }
        internal static Bitmap loginx { get { return Blank(800, 600); } }
        /// <summary>
        /// The logo images all share one 310×49 size.
        /// </summary>
        internal static Bitmap logo { get { return Blank(310, 49); } }
        internal static Bitmap logo365 { get { return Blank(310, 49); } }
        internal static Bitmap logox { get { return Blank(310, 49); } }
        internal static Bitmap logox365 { get { return Blank(310, 49); } }
        internal static Bitmap max { get { return Blank(16, 16); } }
        internal static Bitmap max1 { get { return Blank(29, 24); } }
        internal static Bitmap min1 { get { return Blank(29, 24); } }
        internal static Bitmap min2 { get { return Blank(29, 24); } }
        internal static Bitmap module { get { return Blank(16, 16); } }
        internal static Bitmap nav { get { return Blank(16, 16); } }
        internal static Bitmap news { get { return Blank(16, 16); } }
        internal static Bitmap ok { get { return Blank(16, 16); } }
        internal static Bitmap others { get { return Blank(16, 16); } }
        internal static Bitmap pagesetup { get { return Blank(16, 16); } }
        internal static Bitmap print { get { return Blank(16, 16); } }
        internal static Bitmap printpreview { get { return Blank(16, 16); } }
        internal static Bitmap refresh { get { return Blank(16, 16); } }
        internal static Bitmap report { get { return Blank(16, 16); } }
        internal static Bitmap report32 { get { return Blank(32, 32); } }
        internal static Bitmap revert { get { return Blank(16, 16); } }
        internal static Bitmap save { get { return Blank(16, 16); } }
        internal static Bitmap searchor { get { return Blank(16, 16); } }
        internal static Bitmap searchor32 { get { return Blank(32, 32); } }
        internal static Bitmap selector { get { return Blank(16, 16); } }
        internal static Bitmap sku { get { return Blank(16, 16); } }
        internal static Bitmap submit { get { return Blank(16, 16); } }
        internal static Bitmap table { get { return Blank(16, 16); } }
        internal static Bitmap table32 { get { return Blank(32, 32); } }
        internal static Bitmap template { get { return Blank(16, 16); } }
        internal static Bitmap time { get { return Blank(16, 16); } }
        internal static Bitmap unsubmit { get { return Blank(16, 16); } }
        internal static Bitmap upgrade32 { get { return Blank(32, 32); } }
        internal static Bitmap web32 { get { return Blank(32, 32); } }
        internal static Bitmap white { get { return Blank(16, 16); } }
    }
}
