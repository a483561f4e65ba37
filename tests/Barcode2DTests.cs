using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Neodynamic.CF.Barcode2D;
using Xunit;
using ZXing;
using ZXing.PDF417;
using static DrawnModules;

public class Barcode2DTests
{
    static void SetLicensed(bool licensed) =>
        typeof(Barcode2D).GetField("_cfLicenseValidated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, licensed);

    /// <summary>Sets the control up as a program does, resizes it (which generates the image) and saves it.</summary>
    internal static Bitmap Draw(Action<Barcode2D> setup)
    {
        SetLicensed(true);
        var control = new Barcode2D();
        setup(control);
        control.Size = new Size(400, 400);
        var stream = new MemoryStream();
        control.Save(stream, ImageFormat.Png);
        return new Bitmap(stream);
    }

    static Result Read(Bitmap image, BarcodeFormat format) =>
        new BarcodeReader { Options = { PossibleFormats = new[] { format }, TryHarder = true } }.Decode(image);

    [Fact]
    public void QRCodeReadsBack()
    {
        var image = Draw(c => { c.Symbology = Symbology2D.QRCode; c.QRCodeErrorCorrectionLevel = QRCodeErrorCorrectionLevel.H; c.QRCodeVersion = QRCodeVersion.V4; c.Code = "HELLO 2D"; });
        Assert.Equal("HELLO 2D", Read(image, BarcodeFormat.QR_CODE).Text);
    }

    [Fact]
    public void DataMatrixWithFixedFormatAndTildeReadsBack()
    {
        var image = Draw(c => { c.Symbology = Symbology2D.DataMatrix; c.DataMatrixFormat = DataMatrixFormat.Size18x18; c.DataMatrixProcessTilde = true; c.Code = "A~d066C"; });
        Assert.Equal("ABC", Read(image, BarcodeFormat.DATA_MATRIX).Text);
        // The 18x18 symbol's top edge alternates dark and light, one module each.
        var modules = Modules(image, 18, 18);
        for (int c = 0; c < 18; c++)
            Assert.Equal(c % 2 == 0, modules[0, c]);
        var tooSmall = new Barcode2D { Symbology = Symbology2D.DataMatrix, DataMatrixFormat = DataMatrixFormat.Size10x10, Code = "0123456789ABCDEF" };
        Assert.False(tooSmall.IsCodeValid);
    }

    [Fact]
    public void MacroPdf417ReadsBackWithItsSegment()
    {
        var image = Draw(c => { c.Symbology = Symbology2D.PDF417; c.Pdf417SegmentCount = 3; c.Pdf417SegmentIndex = 2; c.Pdf417FileId = "017053"; c.Code = "Segment three"; });
        var result = Read(image, BarcodeFormat.PDF_417);
        var macro = (PDF417ResultMetadata)result.ResultMetadata[ResultMetadataType.PDF417_EXTRA_METADATA];
        Assert.Equal("Segment three", result.Text);
        Assert.Equal(2, macro.SegmentIndex);
        Assert.Equal("017053", macro.FileId);
        Assert.True(macro.IsLastSegment);
    }

    [Fact]
    public void AztecReadsBack()
    {
        var image = Draw(c => { c.Symbology = Symbology2D.AztecCode; c.AztecCodeFormat = AztecCodeFormat.FullRange; c.Code = "Aztec 2D"; });
        Assert.Equal("Aztec 2D", Read(image, BarcodeFormat.AZTEC).Text);
    }

    [Fact]
    public void AztecRuneMatchesReference()
    {
        // zint -b 128 -d 25 --dump: each row's 11 modules in hex, with one padding bit.
        string[] zint = { "ECA", "FFE", "406", "5F6", "514", "D56", "D16", "DF4", "C06", "7FE", "240" };
        AssertModules(Draw(c => { c.Symbology = Symbology2D.AztecCode; c.AztecCodeFormat = AztecCodeFormat.Compact; c.AztecCodeRune = 25; }), 11, zint);
    }

    [Fact]
    public void MicroPdf417MatchesReference()
    {
        // zint -b 84 --vers=4 -d 'Hello World 123' --dump: 4 columns by 6 rows, with the centre row address pattern.
        var image = Draw(c => { c.Symbology = Symbology2D.MicroPDF417; c.MicroPdf417Version = MicroPdf417Version.Col4Row6; c.BarWidth = 0.03f; c.BarHeight = 0.06f; c.Code = "Hello World 123"; });
        AssertModules(image, 99, "C8A18C9EC9CB3B411920D8C8A", "E8B82C5C2C493B9B89A7CEE8A", "ECAFDC54CF89BB1F258F92ECA",
            "CCA11093BD88BB19096F1CCCA", "DCA3EB9D3DC89ACF85E0A2DCA", "DEA3B1DBC2C8DBF5917C64DEA");
    }

    [Fact]
    public void Code16kMatchesReference()
    {
        // zint -b 23 -d 'ab12345' --dump (mode 1: set B, then set C for 2345): two rows between three separator bars.
        var image = Draw(c => { c.Symbology = Symbology2D.Code16k; c.Code16kMode = Code16k.Mode1; c.BarWidth = c.BarHeight = 0.04f; c.Code = "ab12345"; });
        string bar = "FFFFFFFFFFFFFFFFFC";
        AssertModules(image, 70, bar, "E5326D3DBCB1944234", bar, "CD12289CBD9B10A264", bar);
    }

    [Fact]
    public void MicroPdf417CodeTooLongForItsVersionIsInvalid()
    {
        Action<Barcode2D> setup = c => { c.Symbology = Symbology2D.MicroPDF417; c.MicroPdf417Version = MicroPdf417Version.Col1Row11; c.Code = "Hello World 123"; };
        Assert.False(Modules(Draw(setup), 1, 1)[0, 0]);
        var control = new Barcode2D();
        setup(control);
        Assert.False(control.IsCodeValid);
        control.MicroPdf417Version = MicroPdf417Version.Auto;
        Assert.True(control.IsCodeValid);
    }

    [Fact]
    public void ShownControlPaintsAndRedrawsANewCode()
    {
        // Sized while unlicensed, so no image is made before the first paint.
        SetLicensed(false);
        var control = new Barcode2D { Symbology = Symbology2D.QRCode, Code = "OLD CODE", Size = new Size(300, 300) };
        SetLicensed(true);
        using (var form = new Form { ClientSize = new Size(320, 320) })
        {
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            control.Code = "NEW CODE";
            var stream = new MemoryStream();
            control.Save(stream, ImageFormat.Png);
            Assert.Equal("NEW CODE", Read(new Bitmap(stream), BarcodeFormat.QR_CODE).Text);
        }
    }

    [Fact]
    public void UnlicensedSaveThrows()
    {
        Barcode2D.LicenseKey = "any key";
        var control = new Barcode2D { Symbology = Symbology2D.QRCode, Code = "12345", Size = new Size(100, 100) };
        Assert.Throws<Exception>(() => control.Save(new MemoryStream(), ImageFormat.Png));
    }

    [Fact]
    public void InvalidCodeDrawsNothing()
    {
        var image = Draw(c => { c.Symbology = Symbology2D.QRCode; c.QRCodeEncoding = QRCodeEncoding.Numeric; c.Code = "12A"; });
        Assert.False(Modules(image, 1, 1)[0, 0]);
    }
}
