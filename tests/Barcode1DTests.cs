using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Neodynamic.CF.Barcode1D;
using Xunit;
using ZXing;
using static ZXing.BarcodeFormat;

public class Barcode1DTests
{
    /// <summary>Saves the image as a program does and reads it back; null when nothing reads.</summary>
    static string Read(Barcode1D control, BarcodeFormat format)
    {
        control.Size = new Size(600, 200);
        var stream = new MemoryStream();
        control.Save(stream, ImageFormat.Png);
        // "]C1" stands for a leading FNC1; Codabar keeps its start and stop characters.
        var reader = new BarcodeReader { Options = { PossibleFormats = new[] { format }, TryHarder = true, AssumeGS1 = true, ReturnCodabarStartEnd = true } };
        return reader.Decode(new Bitmap(stream))?.Text;
    }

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

    [Fact]
    public void Interleaved2of5WithChecksumAndLeadingZero() =>
        Assert.Equal("012348", Read(new Barcode1D { Symbology = Symbology1D.Interleaved2of5, Code = "1234", AddChecksum = true }, ITF));

    [Fact]
    public void Ean13() => Assert.Equal("4006381333931", Read(new Barcode1D { Symbology = Symbology1D.EAN13, Code = "400638133393" }, EAN_13));

    [Fact]
    public void UpcESystem1() => Assert.Equal("11234562", Read(new Barcode1D { Symbology = Symbology1D.UPCE, Code = "123456", UpcESystem = UpcE.System1 }, UPC_E));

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
        var control = new Barcode1D { Symbology = Symbology1D.EAN13, Code = "40063813339X" };
        Assert.False(control.IsCodeValid);
        Assert.Null(Read(control, EAN_13));
    }
}
