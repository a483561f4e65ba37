using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.OneD;

namespace Neodynamic.CF.Barcode1D
{
    /// <summary>
    /// The engine behind Barcode1D: it holds the settings, turns Code into bars with ZXing.Net's 1D
    /// writers and draws them through the control's gBarcode, in pixels at the Graphics' DPI.
    /// </summary>
    internal class Barcode
    {
        private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%", CodabarChars = "0123456789-$:/.+ABCD";
        private readonly Barcode1D control;

        internal string Code = "", Text = "";
        internal Symbology1D Symbology = Symbology1D.Code39;
        internal Color BarColor = Color.Black, BorderColor = Color.Black;
        internal int BorderWidth = 0, BarRatio = 3;
        internal float BarHeight = 0.5f, BarWidth = 0.01f, GuardBarHeight = 0.6f, BearerBarWidth = 0.05f, QuietZoneWidth = 0.1f, TopMargin = 0.1f, BottomMargin = 0.1f;
        internal bool AddChecksum, DisplayChecksum, DisplayStartStopChar, Extended, DisplayLightMarginIndicator, DisplayCode = true, GuardBar = true;
        internal CodabarStartStopChar CodabarStartChar, CodabarStopChar;
        internal Code128 Code128CharSet;
        internal UpcE UpcESystem;
        internal BearerBarStyle BearerBarStyle;
        internal Alignment TextAlignment = Alignment.Center, CodeAlignment = Alignment.Center;

        /// <summary>
        /// The postal, Pharmacode and supplement settings, in inches like the others.
        /// </summary>
        internal float PlanetHeightTallBar = 0.125f, PlanetHeightShortBar = 0.05f, PostnetHeightTallBar = 0.125f, PostnetHeightShortBar = 0.05f,
            Postal4StateTrackerBarHeight = 0.05f, Postal4StateTrackerBarWidth = 0.02f, Postal4StateBarsSpacing = 0.03f, EanUpcSupplementTopMargin = 0.15f,
            EanUpcSupplementSeparation = 0.1f, PharmacodeThinBarWidth = 0.02f, PharmacodeThickBarWidth = 0.06f, PharmacodeBarsSpacing = 0.04f;
        internal int UspsHorizontalBarsCount = 4;
        internal bool Postal4StateAddStartStopChar = true;
        internal string EanUpcSupplementCode = "";
        internal Supplement EanUpcSupplement;
        internal FIM UspsFimPattern;
        internal TelepenEncoding TelepenEncoding;

        internal Barcode(Barcode1D control) => this.control = control;

        internal bool IsCodeValid => Bars(out _) != null;

        /// <summary>
        /// The modules of Code from ZXing's writers (true for a bar, one per narrow element) and the
        /// text shown under them; null when Code does not fit the Symbology and its options.
        /// </summary>
        private bool[] Modules(out string shown)
        {
            string c = Code ?? "", data = c, check = "", start = "", stop = "";
            var hints = new Dictionary<EncodeHintType, object>();
            OneDimensionalCodeWriter writer;
            shown = null;
            if (c.Length == 0)
                return null;
            switch (Symbology)
            {
                case Symbology1D.Code39:
                    // Beyond ASCII, '\0' fails the basic set.
                    data = Extended ? string.Concat(c.Select(ch => ch < 128 ? FullAscii.Substring(2 * ch, 2).TrimStart('_') : "\0")) : c;
                    if (data.Any(ch => Code39Chars.IndexOf(ch) < 0))
                        return null;
                    if (AddChecksum)
                        check = Code39Chars[data.Sum(ch => Code39Chars.IndexOf(ch)) % 43].ToString();
                    data += check;
                    writer = new Code39Writer();
                    break;
                case Symbology1D.Code93:
                    // The writer shifts full ASCII characters itself and adds both check characters.
                    if (c.Any(ch => Extended ? ch > 127 : Code39Chars.IndexOf(ch) < 0))
                        return null;
                    writer = new Code93Writer();
                    break;
                case Symbology1D.Code128:
                    if (Code128CharSet != Code128.Auto)
                        hints[EncodeHintType.FORCE_CODE_SET] = Code128CharSet.ToString();
                    writer = new Code128Writer();
                    break;
                case Symbology1D.UccEan128:
                    // FNC1 comes first and ends each AI's data before the next AI.
                    data = c.Replace(")", "").TrimStart('(').Replace('(', '\u00f1');
                    hints[EncodeHintType.GS1_FORMAT] = true;
                    writer = new Code128Writer();
                    break;
                case Symbology1D.Codabar:
                    start = CodabarStartChar.ToString();
                    stop = CodabarStopChar.ToString();
                    if (AddChecksum)
                        check = CodabarChars[(16 - (start + c + stop).Sum(ch => CodabarChars.IndexOf(ch)) % 16) % 16].ToString();
                    data = start + c + check + stop;
                    writer = new CodaBarWriter();
                    break;
                case Symbology1D.Interleaved2of5:
                    if (AddChecksum)
                        check = Mod10(c).Substring(c.Length);
                    data = ((c.Length + check.Length) % 2 == 1 ? "0" : "") + c + check;
                    writer = new ITFWriter();
                    break;
                case Symbology1D.EAN13 or Symbology1D.EAN8 or Symbology1D.UPCA or Symbology1D.UPCE:
                    // The check digit, always shown, is computed when Code leaves it out.
                    if (Symbology == Symbology1D.UPCE)
                        c = (int)UpcESystem + c;
                    if (EanUpcSupplement != Supplement.None && !Regex.IsMatch(EanUpcSupplementCode ?? "", EanUpcSupplement == Supplement.Digits2 ? "^[0-9]{2}$" : "^[0-9]{5}$"))
                        return null;
                    if (c.Length == Digits().Sum(r => r.Count) - 1)
                        c += Mod10(Symbology == Symbology1D.UPCE ? UPCEReader.convertUPCEtoUPCA(c) : c).Last();
                    data = Symbology == Symbology1D.UPCA ? "0" + c : c;
                    writer = Symbology == Symbology1D.EAN8 ? new EAN8Writer() : Symbology == Symbology1D.UPCE ? new UPCEWriter() : new EAN13Writer();
                    break;
                case Symbology1D.Telepen:
                    // Numeric takes digit pairs as 27 to 126, with a leading 0 for an odd count.
                    bool numeric = TelepenEncoding == TelepenEncoding.Numeric;
                    if (c.Any(ch => numeric ? ch < '0' || ch > '9' : ch > 127))
                        return null;
                    shown = c;
                    data = c.Length % 2 == 1 ? "0" + c : c;
                    return Telepen(numeric ? Enumerable.Range(0, data.Length / 2).Select(i => int.Parse(data.Substring(2 * i, 2)) + 27).ToList() : c.Select(ch => (int)ch).ToList());
                default:
                    return null;
            }
            try
            {
                bool[] modules = writer.encode(data, hints);
                if (!DisplayStartStopChar)
                    start = stop = "";
                shown = start + c + (DisplayChecksum ? check : "") + stop;
                return modules;
            }
            catch (ArgumentException)
            {
                return null; // a character or length the symbology does not take
            }
        }

        private static string Mod10(string digits) => OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(digits);

        private static string Bits(int n, int length) => Convert.ToString(n, 2).PadLeft(length, '0');

        private static int Ones(int n) => Bits(n, 0).Count(b => b == '1');

        /// <summary>
        /// The i-th number with two 1 bits: Postnet's digits 1 to 9 and 0, and RM4SCC's rows and columns 1 to 6.
        /// </summary>
        private static int TwoOf(int i) => Enumerable.Range(3, 30).Where(n => Ones(n) == 2).ElementAt(i);

        /// <summary>
        /// Telepen's modules for the values: start '_', the values, their modulo 127 check and stop 'z', each
        /// with even parity, least significant bit first. A 1 bit is a narrow bar and space; a block 0 1..1 0
        /// is a wide bar and narrow space (00), a wide bar and wide space (010), or else a narrow bar and wide
        /// space for its first 01 and its last 10, with the 1s between as 1 bits.
        /// </summary>
        private static bool[] Telepen(List<int> values)
        {
            values.Add((127 - values.Sum() % 127) % 127);
            string bits = string.Concat(values.Prepend(95).Append(122).Select(n => new string(Bits(n | Ones(n) % 2 << 7, 8).Reverse().ToArray())));
            return Regex.Replace(bits, "0(1*)0|1", b => b.Length switch
            {
                1 => "10",
                2 => "1110",
                3 => "111000",
                _ => "1000" + b.Groups[1].Value.Substring(2).Replace("1", "10") + "1000",
            }).Select(b => b == '1').ToArray();
        }

        /// <summary>
        /// The modules of the EAN/UPC add-on: start 1011, then each digit's L or G pattern with 01 between;
        /// null without one. The 2-digit add-on's value modulo 4, or the 5-digit's check digit, sets which
        /// digits take G (a 1 bit, the first digit's the highest).
        /// </summary>
        private string AddOn()
        {
            if (EanUpcSupplement == Supplement.None || Digits() == null)
                return null;
            int[] d = EanUpcSupplementCode.Select(ch => ch - '0').ToArray();
            int g = d.Length == 2 ? (d[0] * 10 + d[1]) % 4 : new[] { 24, 20, 18, 17, 12, 6, 3, 10, 9, 5 }[(3 * (d[0] + d[2] + d[4]) + 9 * (d[1] + d[3])) % 10];
            return "1011" + string.Join("01", d.Select((n, i) =>
            {
                // L patterns; G is the L pattern inverted and reversed.
                string l = Bits(new[] { 13, 25, 19, 61, 35, 49, 47, 59, 55, 11 }[n], 7);
                return (g >> d.Length - 1 - i & 1) == 0 ? l : new string(l.Reverse().Select(b => b == '0' ? '1' : '0').ToArray());
            }));
        }

        /// <summary>
        /// Full ASCII Code 39: the two basic characters for each ASCII code; '_' pads one that stands for itself.
        /// </summary>
        private const string FullAscii = "%U$A$B$C$D$E$F$G$H$I$J$K$L$M$N$O$P$Q$R$S$T$U$V$W$X$Y$Z%A%B%C%D%E_ /A/B/C/D/E/F/G/H/I/J/K/L_-_./O"
            + "_0_1_2_3_4_5_6_7_8_9/Z%F%G%H%I%J%V_A_B_C_D_E_F_G_H_I_J_K_L_M_N_O_P_Q_R_S_T_U_V_W_X_Y_Z%K%L%M%N%O%W"
            + "+A+B+C+D+E+F+G+H+I+J+K+L+M+N+O+P+Q+R+S+T+U+V+W+X+Y+Z%P%Q%R%S%T";

        /// <summary>
        /// Where EAN and UPC digits go, in modules from the first bar; the modules under none are
        /// guard bars. A Count of 0 places a light margin indicator.
        /// </summary>
        private (int From, int To, int Count)[] Digits() => Symbology switch
        {
            Symbology1D.EAN13 => new[] { (-7, 0, 1), (3, 45, 6), (50, 92, 6), (95, 102, 0) },
            Symbology1D.EAN8 => new[] { (-7, 0, 0), (3, 31, 4), (36, 64, 4), (67, 74, 0) },
            Symbology1D.UPCA => new[] { (-7, 0, 1), (10, 45, 5), (50, 85, 5), (95, 102, 1) },
            Symbology1D.UPCE => new[] { (-7, 0, 1), (3, 45, 6), (51, 58, 1) },
            _ => null,
        };

        /// <summary>
        /// The bars in inches from the symbol's top left; null when Code is not valid.
        /// </summary>
        private List<RectangleF> Bars(out string shown)
        {
            if (Symbology >= Symbology1D.Postnet && Symbology != Symbology1D.Telepen)
                return ShapedBars(out shown);
            var bars = new List<RectangleF>();
            bool[] main = Modules(out shown), m = main?.Concat(AddOn()?.Select(b => b == '1') ?? new bool[0]).ToArray();
            if (m == null)
                return null;
            bool twoWidth = Symbology is Symbology1D.Code39 or Symbology1D.Codabar or Symbology1D.Interleaved2of5;
            var digits = GuardBar ? Digits() : null;
            float x = 0;
            for (int i = 0, run; i < m.Length; i += run)
            {
                // An add-on follows the main symbol at EanUpcSupplementSeparation, EanUpcSupplementTopMargin lower.
                for (run = 1; i + run < m.Length && m[i + run] == m[i] && i + run != main.Length; run++) { }
                x += i == main.Length ? EanUpcSupplementSeparation : 0;
                float top = i < main.Length ? 0 : EanUpcSupplementTopMargin;
                // A run of modules is a wide element in a two-width symbology.
                float width = (twoWidth && run > 1 ? BarRatio : run) * BarWidth;
                bool guard = digits != null && !digits.Any(r => r.From <= i && i < r.To);
                if (m[i])
                    bars.Add(new RectangleF(x, top, width, (guard ? GuardBarHeight : BarHeight) - top));
                x += width;
            }
            return bars;
        }

        /// <summary>
        /// The bars of the postal, FIM, Pharmacode and horizontal bars symbologies: shape gives each
        /// character of the pattern its bar's width, top, height and the space after it.
        /// </summary>
        private List<RectangleF> ShapedBars(out string shown)
        {
            string c = Code ?? "", pattern;
            float h = BarHeight, t = Postal4StateTrackerBarHeight, x = 0;
            Func<char, (float W, float Y, float H, float Space)> shape = b => (BarWidth, 0, b == '1' ? h : 0, BarWidth);
            shown = null;
            switch (Symbology)
            {
                case Symbology1D.Postnet or Symbology1D.Planet:
                    // Two tall bars of five a digit (three for Planet), the digits' modulo 10 check last; a tall bar at each end.
                    bool planet = Symbology == Symbology1D.Planet;
                    if (!Regex.IsMatch(c, planet ? "^([0-9]{11}|[0-9]{13})$" : "^([0-9]{5}|[0-9]{9}|[0-9]{11})$"))
                        return null;
                    pattern = "1" + string.Concat((c + (10 - c.Sum(d => d - '0') % 10) % 10).Select(d => Bits(TwoOf((d - '0' + 9) % 10) ^ (planet ? 31 : 0), 5))) + "1";
                    float tall = planet ? PlanetHeightTallBar : PostnetHeightTallBar, low = planet ? PlanetHeightShortBar : PostnetHeightShortBar;
                    shape = b => (BarWidth, b == '1' ? 0 : tall - low, b == '1' ? tall : low, BarWidth);
                    break;
                case Symbology1D.RM4SCC:
                    // A character's row (0 to 5) sets its two ascenders, its column its two descenders; the
                    // check character's row and column are the sums of theirs (from 1) modulo 6.
                    if (!Regex.IsMatch(c, "^[0-9A-Z]+$"))
                        return null;
                    var chars = c.Select(ch => Code39Chars.IndexOf(ch)).ToList();
                    chars.Add((chars.Sum(i => i / 6 + 1) + 5) % 6 * 6 + (chars.Sum(i => i % 6 + 1) + 5) % 6);
                    pattern = string.Concat(chars.Select(i => string.Concat(Bits(TwoOf(i / 6), 4).Zip(Bits(TwoOf(i % 6), 4), (a, d) => "TDAF"[2 * (a - '0') + d - '0']))));
                    pattern = Postal4StateAddStartStopChar ? "A" + pattern + "F" : pattern;
                    shape = b => (Postal4StateTrackerBarWidth, b is 'F' or 'A' ? 0 : (h - t) / 2, b == 'F' ? h : b == 'T' ? t : (h + t) / 2, Postal4StateBarsSpacing);
                    break;
                case Symbology1D.USPSFIM:
                    // 110010011, 101101011, 110101011 and 111010111: bars in nine places.
                    pattern = Bits(new[] { 403, 363, 427, 471 }[(int)UspsFimPattern], 9);
                    c = null;
                    break;
                case Symbology1D.Pharmacode:
                    // From the right, an even number is a thick bar and (n - 2) / 2 left, an odd one thin and (n - 1) / 2.
                    if (!int.TryParse(c, out int n) || n < 3 || n > 131070)
                        return null;
                    for (pattern = ""; n > 0; n = (n - 2 + n % 2) / 2)
                        pattern = n % 2 + pattern;
                    shape = b => (b == '0' ? PharmacodeThickBarWidth : PharmacodeThinBarWidth, 0, h, PharmacodeBarsSpacing);
                    break;
                default:
                    // USPS horizontal bars: 3/16 in thick, 1/16 in apart, 1 in long.
                    return Enumerable.Range(0, UspsHorizontalBarsCount).Select(i => new RectangleF(0, i / 4f, 1, 3 / 16f)).ToList();
            }
            shown = c;
            var bars = new List<RectangleF>();
            foreach (var (w, y, bh, space) in pattern.Select(shape))
            {
                bars.Add(new RectangleF(x, y, w, bh));
                x += w + space;
            }
            return bars;
        }

        /// <summary>
        /// Lays out border, margins, Text, bearer bars, bars and code on the control's gBarcode,
        /// draws them when draw is set, and returns the whole size.
        /// </summary>
        internal SizeF Render(bool draw)
        {
            Graphics g = control.gBarcode;
            List<RectangleF> bars = Bars(out string shown) ?? new List<RectangleF>();
            var digits = Digits();
            string caption = Text ?? "", code = DisplayCode ? shown : null;
            float dpi = g.DpiX, border = BorderWidth, q = QuietZoneWidth * dpi, fh = control.Font.GetHeight(g);
            float barsWidth = bars.Select(b => b.Right).DefaultIfEmpty().Max() * dpi, barsHeight = bars.Select(b => b.Bottom).DefaultIfEmpty().Max() * dpi;
            float bearer = BearerBarStyle != BearerBarStyle.None && bars.Count > 0 && Symbology is Symbology1D.Code128 or Symbology1D.UccEan128 or Symbology1D.Interleaved2of5 ? BearerBarWidth * dpi : 0;
            float frame = BearerBarStyle == BearerBarStyle.Frame ? bearer : 0, symbolWidth = barsWidth + 2 * (q + frame);
            float width = 2 * border + new[] { caption, code }.Select(s => string.IsNullOrEmpty(s) ? 0 : g.MeasureString(s, control.Font).Width).Append(symbolWidth).Max();
            float top = border + TopMargin * dpi + (caption.Length > 0 ? fh : 0), y = top + bearer;
            // EAN and UPC digits go under the data bars, beside the guards.
            float codeY = y + (digits != null ? BarHeight * dpi : barsHeight + bearer);
            float height = Math.Max(y + barsHeight + bearer, code != null ? codeY + fh : 0) + BottomMargin * dpi + border;
            if (!draw)
                return new SizeF(width, height);

            float x0 = (width - barsWidth) / 2, bx = x0 - q - frame, bh = barsHeight + 2 * bearer;
            using (Brush barBrush = new SolidBrush(BarColor), textBrush = new SolidBrush(control.ForeColor))
            {
                // Alignment has StringAlignment's values.
                void Write(string s, float x, float w, float ty, Alignment a)
                {
                    using (var format = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip) { Alignment = (StringAlignment)a })
                        g.DrawString(s, control.Font, textBrush, new RectangleF(x, ty, w, fh), format);
                }
                Write(caption, border, width - 2 * border, top - fh, TextAlignment);
                foreach (RectangleF b in bars)
                    g.FillRectangle(barBrush, x0 + b.X * dpi, y + b.Y * dpi, b.Width * dpi, b.Height * dpi);
                // Top and bottom bearer bars; a Frame adds the sides.
                if (bearer > 0)
                    g.FillRectangles(barBrush, new[] { new RectangleF(bx, top, symbolWidth, bearer), new RectangleF(bx, y + barsHeight, symbolWidth, bearer),
                        new RectangleF(bx, top, frame, bh), new RectangleF(bx + symbolWidth - frame, top, frame, bh) });
                if (code != null && digits == null)
                    Write(code, border, width - 2 * border, codeY, CodeAlignment);
                for (int k = 0, d = 0; code != null && digits != null && k < digits.Length; d += digits[k++].Count)
                {
                    var (from, to, count) = digits[k];
                    string indicator = DisplayLightMarginIndicator ? (from < 0 ? "<" : ">") : "";
                    Write(count > 0 ? code.Substring(d, count) : indicator, x0 + from * BarWidth * dpi, (to - from) * BarWidth * dpi, codeY, Alignment.Center);
                }
                // The add-on's digits go above its bars, which end the symbol.
                if (code != null && AddOn() is string addOn)
                    Write(EanUpcSupplementCode, x0 + barsWidth - addOn.Length * BarWidth * dpi, addOn.Length * BarWidth * dpi, y + EanUpcSupplementTopMargin * dpi - fh, Alignment.Center);
            }
            if (border > 0)
                using (Pen pen = new Pen(BorderColor, border))
                    g.DrawRectangle(pen, border / 2, border / 2, width - border, height - border);
            return new SizeF(width, height);
        }
    }
}
