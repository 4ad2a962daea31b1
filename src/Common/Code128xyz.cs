using System.Drawing;

namespace Normetro.Frame.Common
{
    /// <summary>
    /// Code 128 条码图片（报表字段 *_X_BARCODE）：code sets chosen automatically, 1 pixel per module,
    /// 40 pixels high. With showText the text is printed under the bars (*_X_V_BARCODE).
    /// </summary>
    public class Code128x
    {
        public int BarWidth = 1;
        public int Height = 40;

        public Bitmap GetCodeImage(string text, bool showText)
        {
            Code128 code = new Code128(text);
            if (!showText)
                return code.Draw(BarWidth, 0, Height, Color.Black, Color.White, null);
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
                return code.Draw(BarWidth, 0, Height + 12, Color.Black, Color.White, font);
        }
    }

    /// <summary>
    /// Code 128 条码图片（报表字段 *_Y_BARCODE），以指定字符集开始：Code128A/B/C, or EAN128 (GS1-128,
    /// FNC1 after the start). Characters the chosen set cannot hold switch to another set, so any
    /// ASCII text stays encodable.
    /// </summary>
    public class Code128y
    {
        public enum Encode
        {
            Code128A,
            Code128B,
            Code128C,
            EAN128,
        }

        public int BarWidth = 1;
        public int Height = 40;

        public Bitmap GetCodeImage(string text, Encode type)
        {
            char set = type == Encode.Code128A ? 'A' : type == Encode.Code128B ? 'B' : type == Encode.Code128C ? 'C' : '\0';
            return new Code128(text, set, type == Encode.EAN128).Draw(BarWidth, 0, Height, Color.Black, Color.White, null);
        }
    }

    /// <summary>
    /// Code 128 条码图片（报表字段 *_Z_BARCODE）：new Code128z(text, TYPES.AUTO).GetCode128Image(模块宽, 高, 字号).
    /// TYPES.A/B/C choose the start code set, AUTO picks it from the data.
    /// </summary>
    public class Code128z
    {
        public enum TYPES
        {
            AUTO,
            A,
            B,
            C,
        }

        private readonly Code128 _code;

        public Code128z(string text, TYPES type)
        {
            char set = type == TYPES.A ? 'A' : type == TYPES.B ? 'B' : type == TYPES.C ? 'C' : '\0';
            _code = new Code128(text, set);
        }

        /// <param name="barWidth">pixels per module</param>
        /// <param name="height">image height in pixels</param>
        /// <param name="fontSize">size of the text under the bars; 0 = no text</param>
        public Bitmap GetCode128Image(int barWidth, float height, float fontSize)
        {
            int h = (int)System.Math.Ceiling(height);
            if (fontSize <= 0)
                return _code.Draw(barWidth, 0, h, Color.Black, Color.White, null);
            using (Font font = new Font(FontFamily.GenericSansSerif, fontSize))
                return _code.Draw(barWidth, 0, h, Color.Black, Color.White, font);
        }
    }
}
