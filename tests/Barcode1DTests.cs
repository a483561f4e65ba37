using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Neodynamic.CF.Barcode1D;
using Xunit;
using ZXing;
using static ZXing.BarcodeFormat;

public class Barcode1DTests
{
    /// <summary>Saves the image as a program does.</summary>
    static Bitmap Image(Barcode1D control)
    {
        control.Size = new Size(600, 200);
        var stream = new MemoryStream();
        control.Save(stream, ImageFormat.Png);
        return new Bitmap(stream);
    }

    /// <summary>Reads the saved image back; null when nothing reads.</summary>
    static Result Decode(Barcode1D control, BarcodeFormat format) =>
        // "]C1" stands for a leading FNC1; Codabar keeps its start and stop characters.
        new BarcodeReader { Options = { PossibleFormats = new[] { format }, TryHarder = true, AssumeGS1 = true, ReturnCodabarStartEnd = true } }.Decode(Image(control));

    static string Read(Barcode1D control, BarcodeFormat format) => Decode(control, format)?.Text;

    /// <summary>
    /// The saved bars as zint's --dump prints modules, without spaces: a row of hex digits for each of the
    /// reference's equal bands of the bars' height, a bit for each module across them. Horizontal bars are
    /// turned upright first.
    /// </summary>
    [Theory]
    [InlineData(Symbology1D.Postnet, "12345", "80A0882820888222/AAAAAAAAAAAAAAAA")]
    [InlineData(Symbology1D.Planet, "12345678901", "AA0A22828A222828A82888A0AAA08A2/AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA")]
    [InlineData(Symbology1D.RM4SCC, "A1", "88828A2/AAAAAAA/220882A")]
    [InlineData(Symbology1D.USPSFIM, "", "A88A8")]
    [InlineData(Symbology1D.USPSHorizontalBars, "", "EEE")]
    [InlineData(Symbology1D.Telepen, "AB", "AAB8BBB8E3B8A8A8E2AA")]
    [InlineData(Symbology1D.Telepen, "123", "AAB8EABAE222BA22E2AA", TelepenEncoding.Numeric)]
    [InlineData(Symbology1D.Pharmacode, "1234", "939C9C939C")]
    public void DrawsZintsModules(Symbology1D symbology, string code, string reference, TelepenEncoding encoding = TelepenEncoding.ASCII)
    {
        // One module wide bars and spaces: RM4SCC's spacing as its bars, FIM D.
        var image = Image(new Barcode1D { Symbology = symbology, Code = code, TelepenEncoding = encoding, DisplayCode = false, Postal4StateBarsSpacing = 0.02f, UspsFimPattern = FIM.D, UspsHorizontalBarsCount = 3 });
        if (symbology == Symbology1D.USPSHorizontalBars)
            image.RotateFlip(RotateFlipType.Rotate90FlipNone);
        // There is one string per band. Postnet's reference has two bands, and FIM D's has one.
        string[] rows = reference.Split('/');
        // The bars span the modules up to the reference's last bar.
        int modules = rows.Max(r => string.Concat(r.Select(h => System.Convert.ToString(System.Convert.ToInt32(h.ToString(), 16), 2).PadLeft(4, '0'))).LastIndexOf('1')) + 1;
        DrawnModules.AssertModules(image, modules, rows);
    }

    /// <summary>
    /// The supplement comes back in the result's metadata, not in its text.
    /// </summary>
    [Fact]
    public void Ean13WithFiveDigitSupplement() =>
        Assert.Equal("52495", Decode(new Barcode1D { Symbology = Symbology1D.EAN13, Code = "400638133393", EanUpcSupplement = Supplement.Digits5, EanUpcSupplementCode = "52495" }, EAN_13).ResultMetadata[ResultMetadataType.UPC_EAN_EXTENSION]);

    /// <summary>
    /// 131070 is the largest value Pharmacode encodes, so 131071 is one past it.
    /// </summary>
    [Fact]
    public void PharmacodeOutOfRange() => Assert.False(new Barcode1D { Symbology = Symbology1D.Pharmacode, Code = "131071" }.IsCodeValid);

    /// <summary>
    /// W is the mod 43 check: C12 + O24 + D13 + E14 + 3 + 9 = 75, and 75 mod 43 = 32, which is W.
    /// </summary>
    [Fact]
    public void Code39WithChecksum() =>
        Assert.Equal("CODE39W", Read(new Barcode1D { Symbology = Symbology1D.Code39, Code = "CODE39", AddChecksum = true }, CODE_39));

    [Fact]
    public void Code93Extended() =>
        Assert.Equal("Code 93!", Read(new Barcode1D { Symbology = Symbology1D.Code93, Code = "Code 93!", Extended = true }, CODE_93));

    [Fact]
    public void Code128ForcedSet() =>
        Assert.Equal("HELLO128", Read(new Barcode1D { Symbology = Symbology1D.Code128, Code = "HELLO128", Code128CharSet = Code128.A }, CODE_128));

    [Fact]
    public void UccEan128() =>
        Assert.Equal("]C10109501101530003\u001d10AB12", Read(new Barcode1D { Symbology = Symbology1D.UccEan128, Code = "(01)09501101530003(10)AB12" }, CODE_128));

    [Fact]
    public void CodabarWithStartStopAndChecksum() =>
        Assert.Equal("B1234567D", Read(new Barcode1D { Symbology = Symbology1D.Codabar, Code = "123456", CodabarStartChar = CodabarStartStopChar.B, CodabarStopChar = CodabarStartStopChar.D, AddChecksum = true }, CODABAR));

    /// <summary>
    /// The check digit is 8, from weights 3 and 1 taken from the right: 4*3 + 3 + 2*3 + 1 = 22, and
    /// 30 - 22 = 8. Five digits are an odd count, so a leading 0 makes six.
    /// </summary>
    [Fact]
    public void Interleaved2of5WithChecksumAndLeadingZero() =>
        Assert.Equal("012348", Read(new Barcode1D { Symbology = Symbology1D.Interleaved2of5, Code = "1234", AddChecksum = true }, ITF));

    [Fact]
    public void Ean13() => Assert.Equal("4006381333931", Read(new Barcode1D { Symbology = Symbology1D.EAN13, Code = "400638133393" }, EAN_13));

    [Fact]
    public void UpcESystem1() => Assert.Equal("11234562", Read(new Barcode1D { Symbology = Symbology1D.UPCE, Code = "123456", UpcESystem = UpcE.System1 }, UPC_E));

    /// <summary>
    /// Each Read saves anew, so the second read shows whether a changed Code reaches the next Save.
    /// </summary>
    [Fact]
    public void ChangedSettingReachesNextSave()
    {
        var control = new Barcode1D { Symbology = Symbology1D.Code39, Code = "BEFORE" };
        Assert.Equal("BEFORE", Read(control, CODE_39));
        control.Code = "AFTER";
        Assert.Equal("AFTER", Read(control, CODE_39));
    }

    [Fact]
    public void InvalidCodeDrawsNoBars()
    {
        // X is not a digit, so the code is invalid and no EAN-13 decodes from the image.
        var control = new Barcode1D { Symbology = Symbology1D.EAN13, Code = "40063813339X" };
        Assert.False(control.IsCodeValid);
        Assert.Null(Read(control, EAN_13));
    }
}
