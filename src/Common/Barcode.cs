using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Normetro.Frame.Common
{
    /// <summary>条码类型（只实现 Code 128）。</summary>
    public enum TYPE
    {
        CODE128,
    }

    /// <summary>条码编码器的基类：原始数据与错误表。</summary>
    public abstract class BarcodeCommon
    {
        protected string Raw_Data = "";
        protected List<string> _Errors = new List<string>();

        public string RawData { get { return Raw_Data; } }

        public List<string> Errors { get { return _Errors; } }

        /// <summary>Records the error and throws it.</summary>
        protected void Error(string message)
        {
            _Errors.Add(message);
            throw new Exception(message);
        }
    }

    /// <summary>
    /// Code 128 编码（ISO/IEC 15417）：code sets A/B/C with switching, start code, checksum mod 103
    /// and stop pattern. Encoded_Value is the module string ("1" = bar, "0" = space) without quiet zones.
    /// The one encoder behind Barcode, Code128x, Code128y and Code128z.
    /// </summary>
    internal class Code128 : BarcodeCommon, IBarcode
    {
        // Bar/space widths of symbol values 0..106 (106 = stop, 7 elements).
        private static readonly string[] Patterns = {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112",
        };

        private const int CODE_C = 99, CODE_B = 100, CODE_A = 101, FNC1 = 102;
        private const int START_A = 103, START_B = 104, START_C = 105, STOP = 106;

        private readonly char _start;   // 'A', 'B', 'C' or '\0' = automatic
        private readonly bool _fnc1;    // GS1-128: FNC1 after the start code
        private string _encoded;

        /// <param name="data">ASCII 0..127 text</param>
        /// <param name="startSet">'A', 'B', 'C' to prefer that code set at the start, '\0' for automatic</param>
        /// <param name="fnc1">GS1-128 (EAN-128): FNC1 follows the start code</param>
        public Code128(string data, char startSet = '\0', bool fnc1 = false)
        {
            Raw_Data = data ?? "";
            _start = startSet;
            _fnc1 = fnc1;
        }

        public string Encoded_Value
        {
            get
            {
                if (_encoded == null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (int v in Values)
                    {
                        string p = Patterns[v];
                        for (int i = 0; i < p.Length; i++)
                            sb.Append(i % 2 == 0 ? '1' : '0', p[i] - '0');
                    }
                    _encoded = sb.ToString();
                }
                return _encoded;
            }
        }

        /// <summary>Symbol values: start, data (with code switches), checksum, stop.</summary>
        public List<int> Values
        {
            get
            {
                if (Raw_Data.Length == 0) Error("条码内容为空");
                foreach (char ch in Raw_Data)
                    if (ch > 127) Error("条码含有 Code 128 不能编码的字符：" + ch);

                List<int> v = new List<int>();
                string s = Raw_Data;
                char set = StartSet(s);
                v.Add(set == 'A' ? START_A : set == 'B' ? START_B : START_C);
                if (_fnc1) v.Add(FNC1);
                int i = 0;
                while (i < s.Length)
                {
                    if (set == 'C')
                    {
                        if (DigitRun(s, i) >= 2)
                        {
                            v.Add((s[i] - '0') * 10 + (s[i + 1] - '0'));
                            i += 2;
                            continue;
                        }
                        set = s[i] < 32 ? 'A' : 'B';
                        v.Add(set == 'A' ? CODE_A : CODE_B);
                        continue;
                    }
                    // In A or B: a run of 4+ digits (even at the end, 6+ in the middle) goes to C;
                    // with an odd run the first digit stays in the current set.
                    int run = DigitRun(s, i);
                    bool toC = i + run == s.Length ? run >= 4 : run >= 6;
                    if (toC)
                    {
                        if (run % 2 == 1) { v.Add(s[i] - 32); i++; }
                        set = 'C';
                        v.Add(CODE_C);
                        continue;
                    }
                    char ch = s[i];
                    if (!InSet(ch, set))
                    {
                        set = set == 'A' ? 'B' : 'A';
                        v.Add(set == 'A' ? CODE_A : CODE_B);
                    }
                    v.Add(ch < 32 ? ch + 64 : ch - 32);
                    i++;
                }
                int sum = v[0];
                for (int k = 1; k < v.Count; k++)
                    sum += k * v[k];
                v.Add(sum % 103);
                v.Add(STOP);
                return v;
            }
        }

        private char StartSet(string s)
        {
            int run = DigitRun(s, 0);
            if (_start == 'C' && run >= 2) return 'C';
            if (_start == 'A' && InSet(s[0], 'A')) return 'A';
            if (_start == 'B' && InSet(s[0], 'B')) return 'B';
            if (run == s.Length ? run >= 2 && run % 2 == 0 : run >= 4) return 'C';
            // A when a control character comes before any lower-case letter, else B.
            foreach (char ch in s)
            {
                if (ch < 32) return 'A';
                if (ch >= 96) return 'B';
            }
            return 'B';
        }

        private static bool InSet(char ch, char set)
        {
            return set == 'A' ? ch < 96 : ch >= 32;
        }

        private static int DigitRun(string s, int i)
        {
            int n = 0;
            while (i + n < s.Length && s[i + n] >= '0' && s[i + n] <= '9') n++;
            return n;
        }

        /// <summary>
        /// Draws the bars: barWidth pixels per module, a quiet zone of 10 modules on each side, the
        /// bars centred in an image at least width wide. With a font the text is written under the bars.
        /// </summary>
        public Bitmap Draw(int barWidth, int width, int height, Color fore, Color back, Font font)
        {
            string bits = Encoded_Value;
            if (barWidth <= 0)
                barWidth = System.Math.Max(1, width / (bits.Length + 20));
            int need = (bits.Length + 20) * barWidth;
            int w = System.Math.Max(width, need);
            int h = System.Math.Max(height, 1);
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            using (SolidBrush bar = new SolidBrush(fore))
            {
                g.Clear(back);
                int textH = 0;
                if (font != null)
                    textH = System.Math.Min(h / 2, (int)System.Math.Ceiling(g.MeasureString(Raw_Data, font).Height));
                int x = (w - bits.Length * barWidth) / 2;
                for (int i = 0; i < bits.Length; i++)
                    if (bits[i] == '1')
                        g.FillRectangle(bar, x + i * barWidth, 0, barWidth, h - textH);
                if (font != null)
                {
                    SizeF sz = g.MeasureString(Raw_Data, font);
                    g.DrawString(Raw_Data, font, bar, (w - sz.Width) / 2, h - textH);
                }
            }
            return bmp;
        }
    }

    /// <summary>
    /// 条码图片生成：new Barcode { BarWidth = 1 }.Encode(TYPE.CODE128, text, 前景色, 背景色, 宽, 高).
    /// With BarWidth set each module is that many pixels (the image grows if width is too small);
    /// without it the modules are fitted to the width.
    /// </summary>
    public class Barcode
    {
        public int? BarWidth { get; set; }

        public Image Encode(TYPE type, string data, Color foreColor, Color backColor, int width, int height)
        {
            if (type != TYPE.CODE128) throw new NotSupportedException("不支持的条码类型 " + type);
            return new Code128(data).Draw(BarWidth ?? 0, width, height, foreColor, backColor, null);
        }
    }
}
