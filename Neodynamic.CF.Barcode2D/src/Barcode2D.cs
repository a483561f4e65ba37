using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Neodynamic.CF.Barcode2D
{
	/// <summary>
	/// Barcode Control for .NET Compact Framework 2 (Pocket PC) applications.
	/// </summary>
	[Description("Neodynamic Barcode Professional allows you to quickly and easily add 2D barcodes into your .NET Compact Framework applications.")]
	[DefaultProperty("Code")]
	public class Barcode2D : System.Windows.Forms.Control
	{
		#region "Members"
		#region "Internal Members"
		/// <summary>
		/// GenerateBarcode points this at the Graphics of the off-screen image. It holds null until
		/// the first generation.
		/// </summary>
		internal Graphics gBarcode = null;
		internal Barcode bc = null;
		#endregion

		#region "Private Members"
		
		/// <summary>
		/// This is the off-screen image at client size. Save and OnPaintBackground read it, and
		/// only GenerateBarcode replaces it.
		/// </summary>
		private Image imgBitmap = null;
		private Graphics gBitmap = null;

		float renderWidth;
		float renderHeight;
		/// <summary>
		/// This flag is static, so one successful validation enables every instance in the process.
		/// Without it, Save throws, while painting, resizing and suspend/resume silently do
		/// nothing.
		/// </summary>
		private static bool _cfLicenseValidated = false;
		/// <summary>
		/// When set, OnPaintBackground and OnResize return early, so the image is neither drawn nor
		/// regenerated.
		/// </summary>
		private bool _drawingSuspended = false;


		#endregion

		#region "Protected Members"

		#endregion


		#endregion


		#region "Constructors"
				
		/// <summary>
		/// Creates a new Barcode Control.
		/// </summary>
		public Barcode2D()
		{
			bc = new Barcode(this);
		}
		#endregion

		#region "Destructors"
		#endregion

		#region "Events"
		#endregion

		#region "Properties"


		#region "Barcode Control Style"

		/// <summary>
		/// Gets or sets the barcode control border's color.
		/// </summary>
		[Category("Appearance"),
		Description("Gets or sets the barcode control border's color.")]
		public System.Drawing.Color BorderColor {set{bc.BorderColor=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the barcode image border's width.
		/// </summary>
		[Category("Appearance"),
		Description("Gets or sets the barcode image border's width.")]
		public int BorderWidth{set{bc.BorderWidth=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the additional text to show in the barcode image e.g.: Client ID. Note: This is not the value to encode.
		/// </summary>
		[Category("Appearance"),
		Description("Gets or sets the additional text to show in the barcode image e.g.: Client ID. Note: This is not the value to encode.")]
		public override string Text{set{bc.Text=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the text alignment for Text property.
		/// </summary>
		[Category("Appearance"),
		Description("Gets or sets the text alignment for Text property."),
		TypeConverter("typeof(Alignment)")]
		public Alignment TextAlignment{set{bc.TextAlignment=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the bars' color of the barcode.
		/// </summary>
		[Category("Appearance"),
		Description("Gets or sets the bars' color of the barcode.")]
		public System.Drawing.Color BarColor{set{bc.BarColor=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the height of the margin above the barcode bars. It's measured in inches.
		/// </summary>
		[Category("Layout"), 
		Description("Gets or sets the height of the margin above the barcode bars. It's measured in inches.")]
		public float TopMargin {set{bc.TopMargin=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the height of the margin below the barcode bars. It's measured in inches.
		/// </summary>
		[Category("Layout"), 
		Description("Gets or sets the height of the margin below the barcode bars. It's measured in inches.")]
		public float BottomMargin {set{bc.BottomMargin=value;this.Refresh();}}


		#endregion


		#region "Barcode Symbology Options"

		/// <summary>
		/// Gets or sets the value to encode.
		/// </summary>
		[Category("Barcode"), 
		Description("Gets or sets the value to encode.")]
		public string Code{set{bc.Code=value;this.Refresh();}}

		/// <summary>
		/// Gets a value indicating whether the value to encode specified in the Code property is valid based on the Barcode Symbology specified in the Symbology property.
		/// </summary>
		[Browsable(false),
		Description("Gets a value indicating whether the value to encode specified in the Code property is valid based on the Barcode Symbology specified in the Symbology property.")]
		public bool IsCodeValid{get{return bc.IsCodeValid;}}

		/// <summary>
		/// Gets or sets the barcode symbology to generate.
		/// </summary>
		[Category("Barcode"), 
		Description("Gets or sets the barcode symbology to generate."),
		TypeConverter("typeof(Symbology2D)")]
		public Symbology2D Symbology{set{bc.Symbology=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the bars' height of the barcode. It's measured in inches.
		/// </summary>
		[Category("Barcode"), Description("Gets or sets the bars' height of the barcode. It's measured in inches.")]
		public float BarHeight {set{bc.B=value;this.Refresh();}}
		
		/// <summary>
		/// Gets or sets the narrow bars' width of the barcode. In barcode terminology this is X value. It's measured in inches.
		/// </summary>
		[Category("Barcode"), 
		Description("Gets or sets the narrow bars' width of the barcode. In barcode terminology this is X value. It's measured in inches.")]
		public float BarWidth {set{bc.X=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the wide bars' width compared to the narrow bars' width. In barcode terminology this is N value.
		/// </summary>
		[Category("Barcode"),
		Description("Gets or sets the wide bars' width compared to the narrow bars' width. In barcode terminology this is N value.")]
		public int BarRatio {set{bc.N=value;this.Refresh();}}

		/// <summary>
		/// Gets or sets the quiet zone's width. It's measured in inches.
		/// </summary>
		[Category("Barcode"), 
		Description("Gets or sets the quiet zone's width. It's measured in inches.")]
		public float QuietZoneWidth {set{bc.QuietZoneWidth=value;this.Refresh();}}

		#region "Barcode Code16k Options"

			/// <summary>
			/// Gets or sets the mode to use for Code16k symbology. Modes supported are: Mode 0, 1, and 2.
			/// </summary>
			[Category("Symbology - Code 16k"),
			Description("Gets or sets the mode to use for Code16k symbology. Modes supported are: Mode 0, 1, and 2."),
			TypeConverter("typeof(Code16k)")]
			public Code16k Code16kMode {set{bc.Code16kMode=value;this.Refresh();}}
		#endregion

		#region "Barcode DataMatrix Options"

			/// <summary>
			/// Gets or sets the module size. It's measured in inches.
			/// </summary>
			[Category("Symbology - DataMatrix"), 
			Description("Gets or sets the module size. It's measured in inches.")]
			public float DataMatrixModuleSize {set{bc.DataMatrixModuleSize=value;this.Refresh();}}
			
			/// <summary>
			/// Gets or sets whether tilde character should be processed when DataMatrix code is being generated.
			/// </summary>
			[Category("Symbology - DataMatrix"), 
			Description("Gets or sets whether tilde character should be processed when DataMatrix code is being generated.")]
			public bool DataMatrixProcessTilde {set{bc.DataMatrixProcessTilde=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the DataMatrix Format to use on that symbology.
			/// </summary>
			[Category("Symbology - DataMatrix"),
			Description("Gets or sets the DataMatrix Format to use on that symbology."),
			TypeConverter("typeof(DataMatrixFormat)")]
			public DataMatrixFormat DataMatrixFormat {set{bc.DataMatrixFormat=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the DataMatrix Encoding to use on that symbology.
			/// </summary>
			[Category("Symbology - DataMatrix"),
			Description("Gets or sets the DataMatrix Encoding to use on that symbology."),
			TypeConverter("typeof(DataMatrixEncoding)")]
			public DataMatrixEncoding DataMatrixEncoding {set{bc.DataMatrixEncoding=value;this.Refresh();}}
		#endregion

		#region "PDF417 Options"

			/// <summary>
			/// Gets or sets the number of rows to use for PDF417 symbology.
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the number of rows to use for PDF417 symbology.")]
			public int Pdf417Rows {set{bc.Pdf417Rows=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the number of columns to use for PDF417 symbology.
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the number of columns to use for PDF417 symbology.")]
			public int Pdf417Columns {set{bc.Pdf417Columns=value;this.Refresh();}}
			
			/// <summary>
			/// Gets or sets the Error Correction Level to apply for PDF417 symbology.
			/// </summary>
			[Category("Symbology - PDF417"),
			Description("Gets or sets the Error Correction Level to apply for PDF417 symbology."),
			TypeConverter("typeof(Pdf417ErrorCorrection)")]
			public Pdf417ErrorCorrection Pdf417ErrorCorrectionLevel {set{bc.Pdf417ErrorCorrectionLevel=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the Compaction Type to apply for PDF417 symbology.
			/// </summary>
			[Category("Symbology - PDF417"),
			Description("Gets or sets the Compaction Type to apply for PDF417 symbology."),
			TypeConverter("typeof(Pdf417CompactionType)")]
			public Pdf417CompactionType Pdf417CompactionType {set{bc.Pdf417CompactionType=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets whether the right side of PDF417 barcode is truncated (removed).
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets whether the right side of PDF417 barcode is truncated (removed).")]
			public bool Pdf417Truncated {set{bc.Pdf417Truncated=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the Segment Index for a Macro PDF417 symbol. Its value must be 0 (zero) up to 99998 and must be less than the value in Pdf417SegmentCount property.
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the Segment Index for a Macro PDF417 symbol. Its value must be 0 (zero) up to 99998 and must be less than the value in Pdf417SegmentCount property.")]
			public int Pdf417SegmentIndex {set{bc.Pdf417SegmentIndex=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the number of Macro PDF417 symbols. Its value must be less than or equal to 99999.
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the number of Macro PDF417 symbols. Its value must be less than or equal to 99999.")]
			public int Pdf417SegmentCount {set{bc.Pdf417SegmentCount=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the File ID of the Macro PDF417 symbol. Its value must be a sequence of codewords (Each codeword value must be a number between 000 and 899) and must be the same for all data segments.
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the File ID of the Macro PDF417 symbol. Its value must be a sequence of codewords (Each codeword value must be a number between 000 and 899) and must be the same for all data segments.")]
			public string Pdf417FileId {set{bc.Pdf417FileId=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the ratio of the height to the overall width of the PDF417 symbol. Its value must be 0 (zero) up to 1 (one).
			/// </summary>
			[Category("Symbology - PDF417"), 
			Description("Gets or sets the ratio of the height to the overall width of the PDF417 symbol. Its value must be 0 (zero) up to 1 (one).")]
			public float Pdf417AspectRatio {set{bc.Pdf417AspectRatio=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the MicroPDF417 version (a predefined combinations of numbers of columns and rows) to be generated.
			/// </summary>
			[Category("Symbology - PDF417"),
			Description("Gets or sets the MicroPDF417 version (a predefined combinations of numbers of columns and rows) to be generated.")]
			public MicroPdf417Version MicroPdf417Version {set{bc.MicroPdf417Version=value;this.Refresh();}}

		#endregion

		#region "QR Code Options"

			/// <summary>
			/// Gets or sets the module size. It's measured in inches.
			/// </summary>
			[Category("Symbology - QR Code"), 
			Description("Gets or sets the module size. It's measured in inches.")]
			public float QRCodeModuleSize {set{bc.QRCodeModuleSize=value;this.Refresh();}}
			
			/// <summary>
			/// Gets or sets the QR Code Encoding to use on that symbology.
			/// </summary>
			[Category("Symbology - QR Code"),
			Description("Gets or sets the QR Code Encoding to use on that symbology."),
			TypeConverter("typeof(QRCodeEncoding)")]
			public QRCodeEncoding QRCodeEncoding {set{bc.QRCodeEncoding=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the Error Correction Level to apply for QR Code symbology.
			/// </summary>
			[Category("Symbology - QR Code"),
			Description("Gets or sets the Error Correction Level to apply for QR Code symbology."),
			TypeConverter("typeof(QRCodeErrorCorrectionLevel)")]
			public QRCodeErrorCorrectionLevel QRCodeErrorCorrectionLevel {set{bc.QRCodeErrorCorrectionLevel=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the QR Code Version to use on that symbology.
			/// </summary>
			[Category("Symbology - QR Code"),
			Description("Gets or sets the QR Code Version to use on that symbology."),
			TypeConverter("typeof(QRCodeVersion)")]
			public QRCodeVersion QRCodeVersion {set{bc.QRCodeVersion=value;this.Refresh();}}

		#endregion

		#region "Aztec Code Options"


			/// <summary>
			/// Gets or sets the module size. It's measured in inches.
			/// </summary>
			[Category("Symbology - Aztec Code"), 
			Description("Gets or sets the module size. It's measured in inches.")]
			public float AztecCodeModuleSize {set{bc.AztecCodeModuleSize=value;this.Refresh();}}
			
			/// <summary>
			/// Gets or sets the Aztec Code Format to use on that symbology.
			/// </summary>
			[Category("Symbology - Aztec Code"),
			Description("Gets or sets the Aztec Code Format to use on that symbology.")]
			public AztecCodeFormat AztecCodeFormat {set{bc.AztecCodeFormat=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the Error Correction Percentage to apply for Aztec Code symbology. Default is 23.
			/// </summary>
			[Category("Symbology - Aztec Code"),
			Description("Gets or sets the Error Correction Percentage to apply for Aztec Code symbology. Default is 23.")]
			public int AztecCodeErrorCorrection {set{bc.AztecCodeErrorCorrection=value;this.Refresh();}}

			/// <summary>
			/// Gets or sets the Aztec Code Rune value. It must be a value from 0 to 255 and is available for Aztec Code Compact Format only.
			/// </summary>
			[Category("Symbology - Aztec Code"),
			Description("Gets or sets the Aztec Code Rune value. It must be a value from 0 to 255 and is available for Aztec Code Compact Format only.")]
			public int AztecCodeRune {set{bc.AztecCodeRune=value;this.Refresh();}}
		
		#endregion

		#endregion


		#region "Protected Properties"
		#endregion

		#region "Public Properties"
		#endregion
		#endregion

		#region "Methods"
		#region "Private Methods"
		#endregion

		#region "Protected Methods"
		#endregion

		#region "Public Methods"

		/// <summary>
		/// Saves the barcode image as a stream with a specific format.
		/// </summary>
		/// <param name="stream">Stream class to which to save the barcode image to.</param>
		/// <param name="format">Format that applies to the image.</param>		
		public void Save(System.IO.Stream stream, System.Drawing.Imaging.ImageFormat format)
		{
			// An unlicensed Save throws rather than writing an empty stream.
			if (!_cfLicenseValidated)
				throw new Exception("License error: This component should be licensed. Please visit Neodynamic's web site at: http://www.barcodevendor.example/EmbeddedControls");
			
			// imgBitmap stays null until the first licensed, unsuspended resize or paint. In that
			// case nothing is written and no error is raised.
			if (imgBitmap != null)
			{
				imgBitmap.Save(stream, format);
			}
		}

		/// <summary>
		/// Saves the barcode image to a file in a specific format.
		/// </summary>
		/// <param name="fileName">File name where the barcode image is saved to.</param>
		/// <param name="format">Format that applies to the image.</param>		
		public void Save(string fileName, System.Drawing.Imaging.ImageFormat format)
		{
			if (!_cfLicenseValidated)
				throw new Exception("License error: This component should be licensed. Please visit Neodynamic's web site at: http://www.barcodevendor.example/EmbeddedControls");

			// As with the stream overload, nothing is saved before the first image has been
			// generated.
			if (imgBitmap != null)
			{
				imgBitmap.Save(fileName, format);
			}

		}

		/// <summary>
		/// Suspend painting the Barcode Control until the ResumeDrawing method is called.
		/// </summary>
		public void SuspendDrawing()
		{
			// Without a licence, suspending is a no-op.
			if (!_cfLicenseValidated)
				return;
			
			_drawingSuspended = true;
		}

		/// <summary>
		/// Resume painting the Barcode Control after painting is suspended by a call to the SuspendDrawing method.
		/// </summary>
		public void ResumeDrawing()
		{
			if (!_cfLicenseValidated)
				return;

			_drawingSuspended = false;
			// This queues a repaint, which regenerates the image with the current settings.
			this.Invalidate();
		}

		#endregion

		#endregion

		#region "Delegates"
		#endregion

		#region "Operators"
		#endregion

		#region "Event Handlers"

		/// <summary>
		/// All drawing happens here rather than in OnPaint. The off-screen image is generated anew
		/// at the client size, so settings changed since the last paint are shown, and then drawn
		/// 1:1 onto ClientRectangle.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (!_cfLicenseValidated)
				return;

			if (_drawingSuspended)
				return;

			// The background is cleared to BackColor before the image is drawn over it.
			e.Graphics.Clear(this.BackColor);
			GenerateBarcode();

			// A copy is drawn and disposed straight after. The original image is only read for its
			// width and height.
			using (Image cloneImgBitmap = (Image)imgBitmap.Clone())
			{
				e.Graphics.DrawImage(cloneImgBitmap, this.ClientRectangle, new Rectangle(0, 0, imgBitmap.Width, imgBitmap.Height), GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// This is left empty and base.OnPaint is not called, so handlers attached to the Paint
		/// event are not raised.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
		}

		/// <summary>
		/// base.OnResize is not called, so the Resize event is not raised for this control.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if (!_cfLicenseValidated)
				return;

			if (_drawingSuspended)
				return;

			// The property setters store their value and then call Refresh, whose paint regenerates
			// the image. Generating here as well keeps the image current for Save on a control that
			// is not shown.
			GenerateBarcode();
		}

		#endregion

		#region Barcode Control License
		/// <summary>
		/// LicenseOwner and LicenseKey both pass their value with this string to
		/// ValidateComponentLicense. Each one overwrites the shared flag, so whichever is set last
		/// decides.
		/// </summary>
		private static string _Barcode2DLicense="<LICENSE-DATA-PLACEHOLDER>";


		/// <summary>
		/// Sets the license owner.
		/// </summary>
		public static string LicenseOwner{set{_cfLicenseValidated = Neodynamic.CF.Barcode2D.AssemblyLicense.ValidateComponentLicense(value,_Barcode2DLicense);}}
        /// <summary>
		/// Sets the license key.
		/// </summary>
		public static string LicenseKey{set{_cfLicenseValidated = Neodynamic.CF.Barcode2D.AssemblyLicense.ValidateComponentLicense(value,_Barcode2DLicense);}}

		#endregion

		/// <summary>
		/// This holds the scale factor from the most recent generation. It is 0 before any image
		/// has been made.
		/// </summary>
		float imgScale = 0;
		void GenerateBarcode()
		{
			// Only one off-screen image is kept per control, so the previous one and its Graphics
			// are released before a new one is created at the current client size.
			if (gBitmap != null)
				gBitmap.Dispose();
			if (imgBitmap != null)
				imgBitmap.Dispose();

			//create an Image for Barcode to draw on
			imgBitmap = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
			gBitmap = Graphics.FromImage(imgBitmap);

			//create a small image used to measure the barcode
			Bitmap imgMeasure = new Bitmap(40, 40);
			Graphics gMeasure = Graphics.FromImage(imgMeasure);

			//set Barcode rendering options
			gBitmap.Clear(this.BackColor);
			// Anti-aliasing is set on the image's Graphics, so it applies to everything drawn into
			// the barcode image.
			gBitmap.SmoothingMode = SmoothingMode.AntiAlias;

			//define renderWidth and renderHeight based on Barcode size and Container rendering size and scale factor
			renderWidth = bc.getBarcodeWidth(gMeasure);
			renderHeight = bc.getBarcodeHeight(gMeasure);
			gMeasure.Dispose();
			imgMeasure.Dispose();

			//scale is calculated based on the smaller scale factor (width or height)
			float scaleW = imgBitmap.Width / renderWidth;
			// Worked example: a 200x100 client and a 50x40 measured barcode give scaleW = 4 and
			// scaleH = 2.5.
			float scaleH = imgBitmap.Height / renderHeight;

			// Taking the smaller factor keeps the whole barcode inside the image. With the numbers
			// above, imgScale is 2.5, the barcode becomes 125x100, and it fills the height while
			// leaving 75 units of width unused.
			imgScale = (scaleW < scaleH) ? scaleW : scaleH;

			//create a matrix for scaling transformation
			Matrix ctm = new Matrix();
			ctm.Scale(imgScale, imgScale); //Apply same scale factor for X and Y so the barcode is not distorted
			// This transform applies to every later drawing call on gBitmap, including those made
			// through gBarcode, because both refer to the same Graphics.
			gBitmap.Transform = ctm;
			ctm.Dispose();
		

			//Set Barcode specific rendering options
			bc.NarrowBarPixelWidth = gBitmap.DpiX * bc.X * imgScale; //define narrow bar width based on Barcode image resolution and user spec.
			// This is the barcode size after scaling, in the same units as renderWidth. In the
			// example above, 50 * 2.5 = 125.
			bc.ImageWidth = renderWidth * imgScale;
			bc.ImageHeight = renderHeight * imgScale;
			
			// gBarcode is the same Graphics object as gBitmap, not a copy, so the scale transform
			// and the clear below act on the off-screen image.
			gBarcode = gBitmap;

			//Set default rendering quality
			bc.FontRenderingHint = TextRenderingHint.SystemDefault;

			//Clear the Barcode's Image
			gBarcode.Clear(this.BackColor);

			//Generate Barcode
			switch (bc.Symbology)
			{
				// Only these six symbologies draw anything. Any other value leaves the image
				// cleared to BackColor.
				case Symbology2D.PDF417:
					bc.PDF417();
					break;
				case Symbology2D.MicroPDF417:
					bc.MicroPDF417();
					break;
				case Symbology2D.Code16k:
					bc.Code_16k();
					break;
				case Symbology2D.QRCode:
					bc.QRCode();
					break;
				case Symbology2D.DataMatrix:
					bc.DataMatrix();
					break;
				case Symbology2D.AztecCode:
					bc.Aztec();
					break;
			}
		}

	}
}
