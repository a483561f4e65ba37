/*
 * A Windows Forms control for the Compact Framework that shows a one-dimensional barcode by
 * passing its settings to an engine object and painting what the engine draws. Each property
 * setter forwards its value to the engine in bc and calls Invalidate, so the next paint rebuilds
 * the picture from the current settings. On every paint, and before every save, GenerateBarcode
 * makes a fresh off-screen bitmap the size of the client area. It asks the engine for the
 * barcode's size, scales gBarcode so that size fits the bitmap, and then asks the engine to draw.
 * SuspendDrawing and ResumeDrawing let a caller skip those rebuilds while changing many settings.
 */
namespace Neodynamic.CF.Barcode1D
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows.Forms;
    using System.ComponentModel;
    
    [DescriptionAttribute("Neodynamic Barcode Professional allows you to quickly and easily add linear (1D) barcodes into your .NET Compact Framework applications.")]
    [DefaultProperty("Code")]
    public class Barcode1D : System.Windows.Forms.Control
    {
        #region "Members"
        /// <summary>
        /// The engine draws through gBarcode, the Graphics of the off-screen image.
        /// </summary>
        internal Graphics gBarcode = null;
        /// <summary>
        /// Engine that holds every barcode setting and does the measuring and drawing. It is
        /// created once in the constructor and never replaced, so every property below can use it
        /// without a null check.
        /// </summary>
        internal Barcode bc = null;
        /// <summary>
        /// Off-screen image that OnPaint copies to the screen and Save writes out. GenerateBarcode
        /// disposes and replaces it on each call, so a reference to it held elsewhere goes stale
        /// after the next paint. It stays null until the first paint or save.
        /// </summary>
        private Image imgBitmap = null;
        /// <summary>
        /// True between SuspendDrawing and ResumeDrawing. It is a flag, not a counter, so one
        /// ResumeDrawing ends any number of SuspendDrawing calls.
        /// </summary>
        private bool _drawingSuspended = false;
        #endregion

        /// <summary>Creates the control and its engine.</summary>
        public Barcode1D()
        {
            // The control passes itself, so the engine is tied to this control and its gBarcode
            // field for its whole life.
            bc = new Barcode(this);
        }

        #region "Convenient Properties"
        public static string LicenseOwner
        {
            set
            {
                }
        }

        public static string LicenseKey
        {
            set
            {
                }
        }

        /// <summary>
        /// Only the setter is overridden, so reading Text still uses Control's own getter. The
        /// value set here goes to the engine as caption text, not as data to encode.
        /// </summary>
        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the additional text to show in the barcode image e.g.: Client ID. Note: This is not the value to encode.")]
        public override string Text
        {
            set
            {
                // Every setter below follows this pattern: hand the value to the engine, then
                // Invalidate. Invalidate only queues a repaint, so several setters called in a row
                // normally lead to one rebuild when the message loop next paints.
                bc.Text = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the bars' color of the barcode.")]
        public Color BarColor
        {
            set
            {
                bc.BarColor = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the barcode control border's color.")]
        public Color BorderColor
        {
            set
            {
                bc.BorderColor = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the barcode image border's width.")]
        public int BorderWidth
        {
            set
            {
                bc.BorderWidth = value; this.Invalidate();
                }	
        }

        /// <summary>
        /// Sizes in this group are given in inches. The engine turns them into drawing units when
        /// it renders, and the result is then scaled to fit the client area.
        /// </summary>
        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the bars' height of the barcode. It's measured in inches.")]
        public float BarHeight
        {
            set
            {
                bc.BarHeight = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the narrow bars' width of the barcode. In barcode terminology this is X value. It's measured in inches.")]
        public float BarWidth
        {
            set
            {
                bc.BarWidth = value; this.Invalidate();
                }	
        }

        /// <summary>
        /// Any limits on this value are kept by the engine, which receives it unchecked here.
        /// </summary>
        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the wide bars' width compared to the narrow bars' width. In barcode terminology this is N value.")]
        public int BarRatio
        {
            set
            {
                bc.BarRatio = value; this.Invalidate();
                }	

        }

        [CategoryAttribute("Symbology - Codabar"),
        TypeConverterAttribute(typeof(CodabarStartStopChar)),
        DescriptionAttribute("Gets or sets the start character for Codabar symbology. Possible values are: A, B, C or D.")]
        public CodabarStartStopChar CodabarStartChar
        {
            set
            {
                bc.CodabarStartChar = value; this.Invalidate();
                }	

        }


        [CategoryAttribute("Symbology - Codabar"),
        TypeConverterAttribute(typeof(CodabarStartStopChar)),
        DescriptionAttribute("Gets or sets the stop character for Codabar symbology. Possible values are: A, B, C or D.")]
        public CodabarStartStopChar CodabarStopChar
        {
            set
            {
                bc.CodabarStopChar = value; this.Invalidate();
                }	

        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets whether start and stop characters must be displayed in the barcode image.")]
        public bool DisplayStartStopChar
        {
            set
            {
                bc.DisplayStartStopChar = value; this.Invalidate();
                }                                  

        }            


        /// <summary>
        /// Setting Code never throws here even when the value does not suit the chosen symbology.
        /// Read IsCodeValid to check it against the current Symbology.
        /// </summary>
        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the value to encode.")]
        public string Code
        {
            set
            {
                bc.Code = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets whether checksum must be generated and attached to the value to encode.")]
        public bool AddChecksum
        {
            set
            {
                bc.AddChecksum = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets whether guard bars must be drawn.")]
        public bool GuardBar
        {
            set
            {
                bc.GuardBar = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the guard bars' height. It's measured in inches.")]
        public float GuardBarHeight
        {
            set
            {
                bc.GuardBarHeight = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Code 128"),
        TypeConverterAttribute(typeof(Code128)),
        DescriptionAttribute("Gets or sets the characters set to use in the Code 128 symbology. Possible values are: Auto, A, B or C.")]
        public Code128 Code128CharSet
        {
            set
            {
                bc.Code128CharSet = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Planet"),
        DescriptionAttribute("Gets or sets the tall bars' height of Planet symbology. It's measured in inches.")]
        public float PlanetHeightTallBar
        {
            set
            {
                bc.PlanetHeightTallBar = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Planet"),
        DescriptionAttribute("Gets or sets the short bars' height of Planet symbology. It's measured in inches.")]
        public float PlanetHeightShortBar
        {
            set
            {
                bc.PlanetHeightShortBar = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Postnet"),
        DescriptionAttribute("Gets or sets the tall bars' height of Postnet symbology. It's measured in inches.")]
        public float PostnetHeightTallBar
        {
            set
            {
                bc.PostnetHeightTallBar = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Postnet"),
        DescriptionAttribute("Gets or sets the short bars' height of Postnet symbology. It's measured in inches.")]
        public float PostnetHeightShortBar
        {
            set
            {
                bc.PostnetHeightShortBar = value; this.Invalidate();
                }	
        }

        /// <summary>
        /// Changing the symbology can change which of the symbology-specific properties below take
        /// effect. The engine decides this at render time, so they can be set in any order.
        /// </summary>
        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the barcode symbology to generate."),
        TypeConverterAttribute(typeof(Symbology1D))]
        public Symbology1D Symbology
        {
            set
            {
                bc.Symbology = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Barcode"),
        DescriptionAttribute("Gets or sets the quiet zone's width. It's measured in inches.")]
        public float QuietZoneWidth
        {
            set
            {
                bc.QuietZoneWidth = value; this.Invalidate();
                }	
        }     
        
        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets whether checksum value must be displayed after the value to encode in the barcode image.")]
        public bool DisplayChecksum
        {
            set
            {
                bc.DisplayChecksum = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets whether the value to encode must be displayed in the barcode image.")]
        public bool DisplayCode
        {
            set
            {
                bc.DisplayCode = value; this.Invalidate();
                }	
        }        

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the text alignment for Text property."),
        TypeConverterAttribute(typeof(Alignment))]
        public Alignment TextAlignment
        {
            set
            {
                bc.TextAlignment = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the text alignment for Code property."),
        TypeConverterAttribute(typeof(Alignment))]
        public Alignment CodeAlignment
        {
            set
            {
                bc.CodeAlignment = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Layout"),
        DescriptionAttribute("Gets or sets the height of the margin above the barcode bars. It's measured in inches.")]
        public float TopMargin
        {
            set
            {
                bc.TopMargin = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Layout"),
        DescriptionAttribute("Gets or sets the height of the margin below the barcode bars. It's measured in inches.")]
        public float BottomMargin
        {
            set
            {
                bc.BottomMargin = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Code 39 And Code 93"),
        DescriptionAttribute("Gets or sets whether the extended versions for Code 39 and/or Code 93 symbologies must be used.")]
        public bool Extended
        {
            set
            {
                bc.Extended = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the supplement type to use with EAN and UPC symbologies."),
        TypeConverterAttribute(typeof(Supplement))]
        public Supplement EanUpcSupplement
        {
            set
            {
                bc.EanUpcSupplement = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the height of the margin above the EAN/UPC supplement bars. It's measured in inches.")]
        public float EanUpcSupplementTopMargin
        {
            set
            {
                bc.EanUpcSupplementTopMargin = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the gap separation between the barcode and its supplement. It's measured in inches.")]
        public float EanUpcSupplementSeparation
        {
            set
            {
                bc.EanUpcSupplementSeparation = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the supplement value for EAN and UPC symbologies.")]
        public string EanUpcSupplementCode
        {
            set
            {
                bc.EanUpcSupplementCode = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - EAN And UPC"),
        DescriptionAttribute("Gets or sets the number system to use for UPC-E symbology."),
        TypeConverterAttribute(typeof(UpcE))]
        public UpcE UpcESystem
        {
            set
            {
                bc.UpcESystem = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Symbology - Postal 4-State"),
        DescriptionAttribute("Gets or sets the tracker bar's height. It's measured in inches.")]
        public float Postal4StateTrackerBarHeight
        {
            set
            {
                bc.Postal4StateTrackerBarHeight = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Postal 4-State"),
        DescriptionAttribute("Gets or sets the tracker bar's width. It's measured in inches.")]
        public float Postal4StateTrackerBarWidth
        {
            set
            {
                bc.Postal4StateTrackerBarWidth = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Symbology - Postal 4-State"),
        DescriptionAttribute("Gets or sets the gap spacing between bars. It's measured in inches.")]
        public float Postal4StateBarsSpacing
        {
            set
            {
                bc.Postal4StateBarsSpacing = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Postal 4-State"),
        DescriptionAttribute("Gets or sets whether start and stop characters must be added and drawn in the barcode image.")]
        public bool Postal4StateAddStartStopChar
        {
            set
            {
                bc.Postal4StateAddStartStopChar = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or set the bearer bars' type that must be drawn with the barcode image. Bearer bar is only available for 2 of 5, Code 128 and UCC.EAN 128 barcodes."),
        TypeConverterAttribute(typeof(BearerBarStyle))]
        public BearerBarStyle BearerBarStyle
        {
            set
            {bc.BearerBarStyle = value; this.Invalidate();}	
        }



        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets the bearer bars' width. It's measured in inches.")]
        public float BearerBarWidth
        {
            set
            {
                bc.BearerBarWidth = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Appearance"),
        DescriptionAttribute("Gets or sets whether light margin indicators must be displayed in the barcode image. Only available for EAN/UPC Symbologies.")]
        public bool DisplayLightMarginIndicator
        {
            set
            {
                bc.DisplayLightMarginIndicator = value; this.Invalidate();

                }	
        }




        /// <summary>
        /// Read-only and hidden from the property grid. It takes the engine's answer for the
        /// current Code and Symbology and calls no Invalidate, since reading it changes nothing.
        /// </summary>
        [BrowsableAttribute(false),
        DescriptionAttribute("Gets a value indicating whether the value to encode specified in the Code property is valid based on the Barcode Symbology specified in the Symbology property.")]
        public bool IsCodeValid 
        {
            get
            {
                    // The answer tracks later changes to Code or Symbology because it is read from
                    // the engine on each access.
                    return bc.IsCodeValid;
            }
        }

        [CategoryAttribute("Symbology - USPS FIM"),
        DescriptionAttribute("Gets or sets the USPS FIM pattern to use on that symbology."),
        TypeConverterAttribute(typeof(FIM))]
        public FIM UspsFimPattern
        {
            set
            {
                bc.UspsFimPattern = value; this.Invalidate();
                }

        }

        [CategoryAttribute("Symbology - USPS Horizontal Bars"),
        DescriptionAttribute("Gets or sets the number of horizontal bars to be drawn.")]
        public int UspsHorizontalBarsCount
        {
            set
            {
                bc.UspsHorizontalBarsCount = value; this.Invalidate();
                }

        }



        [CategoryAttribute("Symbology - Telepen"),
        DescriptionAttribute("Gets or sets the Telepen Encoding to use on that symbology."),
        TypeConverterAttribute(typeof(TelepenEncoding))]
        public TelepenEncoding TelepenEncoding
        {
            set
            {
                bc.TelepenEncoding = value; this.Invalidate();
                }
        }

        [CategoryAttribute("Symbology - Pharmacode"),
        DescriptionAttribute("Gets or sets the width of Pharmacode Thin Bars.")]
        public float PharmacodeThinBarWidth
        {
            set
            {
                bc.PharmacodeThinBarWidth = value; this.Invalidate();
                }	
        }


        [CategoryAttribute("Symbology - Pharmacode"),
        DescriptionAttribute("Gets or sets the width of Pharmacode Thick Bars.")]
        public float PharmacodeThickBarWidth
        {
            set
            {
                bc.PharmacodeThickBarWidth = value; this.Invalidate();
                }	
        }

        [CategoryAttribute("Symbology - Pharmacode"),
        DescriptionAttribute("Gets or sets the gap between Pharmacode bars.")]
        public float PharmacodeBarsSpacing
        {
            set
            {
                bc.PharmacodeBarsSpacing = value; this.Invalidate();
                }	
        }

        #endregion


        #region "Save"

        /// <summary>
        /// Writes the barcode to a caller-owned stream, which stays open afterwards. The image is
        /// the size of the control's client area, at least 1 by 1 pixels, and not the barcode's own
        /// measured size.
        /// </summary>
        public void Save(System.IO.Stream stream, System.Drawing.Imaging.ImageFormat format)
        {
            // Made anew, the image shows the current settings.
            GenerateBarcode();
            // Save works while drawing is suspended too, because GenerateBarcode does not check
            // _drawingSuspended.
            imgBitmap.Save(stream, format);
            }

        /// <summary>
        /// File.Create overwrites any existing file of that name. The using block closes the file
        /// even if rendering or encoding throws, though a partly written file may be left behind.
        /// </summary>
        public void Save(string fileName, System.Drawing.Imaging.ImageFormat format)
        {
            using (System.IO.Stream file = System.IO.File.Create(fileName))
                Save(file, format);
            }

        #endregion

        /// <summary>
        /// While suspended, setters still call Invalidate, but each resulting paint returns at
        /// once. This avoids a full bitmap rebuild per setting when many are changed together.
        /// </summary>
        public void SuspendDrawing()
        {
            _drawingSuspended = true;
            }

        /// <summary>
        /// The flag must be cleared before Invalidate, or the queued paint would return without
        /// drawing. One Invalidate then catches up on every change made while suspended.
        /// </summary>
        public void ResumeDrawing()
        {
            _drawingSuspended = false;
            this.Invalidate();
            }

        /// <summary>
        /// Leaving this empty is sound only because GenerateBarcode clears the bitmap with
        /// BackColor and the bitmap always spans the whole client area. If the image were ever
        /// smaller than the client area, the uncovered parts would show stale screen content.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Nothing: OnPaint's image covers the client area, so it does not flicker.
            }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Returning here also skips base.OnPaint, so Paint event handlers do not run while
            // drawing is suspended. Whatever was last on screen stays there.
            if (_drawingSuspended)
                return;
            // The bitmap is rebuilt on every paint, not only after a setting changes, so any
            // repaint, such as one after another window uncovers the control, costs a full render.
            GenerateBarcode();
            // Drawn at the origin with no scaling: the bitmap already matches ClientSize, because
            // GenerateBarcode read it just before.
            e.Graphics.DrawImage(imgBitmap, 0, 0);
            // Called after the barcode is drawn, so Paint event handlers draw on top of it.
            base.OnPaint(e);
            }

        protected override void OnResize(EventArgs e)
        {
            // Base first, so the Resize event is raised before the repaint request.
            base.OnResize(e);
            // The bitmap is built at client size, so a new size needs a new bitmap and a new
            // fitting scale.
            this.Invalidate();
            }

        /// <summary>
        /// Makes the image at client size: measures, scales to fit undistorted, draws.
        /// </summary>
        private void GenerateBarcode()
        {
            // The old Graphics goes before the bitmap it draws on. Both are released before
            // replacement so repeated paints do not pile up undisposed GDI objects.
            gBarcode?.Dispose();
            imgBitmap?.Dispose();
            // Math.Max(1, ...) keeps each side at least one pixel, because Bitmap rejects a zero
            // width or height, which a collapsed or hidden control can have. It also keeps the
            // numerators in the scale division at least 1, so dividing by a zero size gives
            // infinity rather than NaN.
            imgBitmap = new Bitmap(Math.Max(1, this.ClientSize.Width), Math.Max(1, this.ClientSize.Height));
            // The field must be set before either Render call, because the engine draws through
            // gBarcode.
            gBarcode = Graphics.FromImage(imgBitmap);
            // Painting the background here stands in for OnPaintBackground, which does nothing.
            gBarcode.Clear(this.BackColor);
            // First pass with false, which yields the size the barcode needs at scale 1. Nothing
            // is drawn to the bitmap yet, because no scale has been chosen.
            SizeF size = bc.Render(false);
            // The smaller of the two ratios keeps the barcode's proportions and fits both sides.
            // Example: a 300 by 100 client area and a 150 by 80 size give ratios 2 and 1.25, so
            // the scale is 1.25 and the barcode fills 187.5 by 100, leaving the right side blank.
            // It can scale up as well as down.
            float scale = Math.Min(imgBitmap.Width / size.Width, imgBitmap.Height / size.Height);
            // An empty layout has nothing to scale.
            if (!float.IsInfinity(scale))
                gBarcode.ScaleTransform(scale, scale);
            // Second pass with true draws through gBarcode. Any ScaleTransform applied above
            // stretches everything the engine draws. When the scale was infinite, it draws at
            // scale 1.
            bc.Render(true);
        }

        }
}
