using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
        /// Held for the postal, Telepen, Pharmacode and supplement symbologies, which draw nothing yet.
        /// </summary>
        internal float PlanetHeightTallBar, PlanetHeightShortBar, PostnetHeightTallBar, PostnetHeightShortBar,
            Postal4StateTrackerBarHeight, Postal4StateTrackerBarWidth, Postal4StateBarsSpacing, EanUpcSupplementTopMargin,
            EanUpcSupplementSeparation, PharmacodeThinBarWidth, PharmacodeThickBarWidth, PharmacodeBarsSpacing;
        internal int UspsHorizontalBarsCount;
        internal bool Postal4StateAddStartStopChar;
        internal string EanUpcSupplementCode;
        internal Supplement EanUpcSupplement;
        internal FIM UspsFimPattern;
        internal TelepenEncoding TelepenEncoding;

        internal Barcode(Barcode1D control) => this.control = control;

        internal bool IsCodeValid => Modules(out _) != null;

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
                    if (c.Length == Digits().Sum(r => r.Count) - 1)
                        c += Mod10(Symbology == Symbology1D.UPCE ? UPCEReader.convertUPCEtoUPCA(c) : c).Last();
                    data = Symbology == Symbology1D.UPCA ? "0" + c : c;
                    writer = Symbology == Symbology1D.EAN8 ? new EAN8Writer() : Symbology == Symbology1D.UPCE ? new UPCEWriter() : new EAN13Writer();
                    break;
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
        /// The bars in inches from the symbol's top left; none when Code is not valid.
        /// </summary>
        private List<RectangleF> Bars(out string shown)
        {
            var bars = new List<RectangleF>();
            bool[] m = Modules(out shown);
            bool twoWidth = Symbology is Symbology1D.Code39 or Symbology1D.Codabar or Symbology1D.Interleaved2of5;
            var digits = GuardBar ? Digits() : null;
            float x = 0;
            for (int i = 0, run; m != null && i < m.Length; i += run)
            {
                for (run = 1; i + run < m.Length && m[i + run] == m[i]; run++) { }
                // A run of modules is a wide element in a two-width symbology.
                float width = (twoWidth && run > 1 ? BarRatio : run) * BarWidth;
                bool guard = digits != null && !digits.Any(r => r.From <= i && i < r.To);
                if (m[i])
                    bars.Add(new RectangleF(x, 0, width, guard ? GuardBarHeight : BarHeight));
                x += width;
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
            List<RectangleF> bars = Bars(out string shown);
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
            }
            if (border > 0)
                using (Pen pen = new Pen(BorderColor, border))
                    g.DrawRectangle(pen, border / 2, border / 2, width - border, height - border);
            return new SizeF(width, height);
        }
    }
}
