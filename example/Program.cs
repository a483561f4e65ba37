// The example host: a Form with one Barcode1D and one Barcode2D. No licence is given, so the
// Barcode2D stays blank, as it does for any unlicensed user.
using System;
using System.Drawing;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        var form = new Form { Text = "Barcode controls", ClientSize = new Size(420, 400) };
        form.Controls.Add(new Neodynamic.CF.Barcode1D.Barcode1D { Symbology = Neodynamic.CF.Barcode1D.Symbology1D.Code128, Code = "ABC-12345", Bounds = new Rectangle(10, 10, 400, 120) });
        form.Controls.Add(new Neodynamic.CF.Barcode2D.Barcode2D { Symbology = Neodynamic.CF.Barcode2D.Symbology2D.QRCode, Code = "Barcode2D example", Bounds = new Rectangle(10, 140, 400, 250) });
        Application.Run(form);
    }
}
