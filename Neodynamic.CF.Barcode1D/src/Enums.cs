namespace Neodynamic.CF.Barcode1D
{
    /// <summary>
    /// Horizontal alignment of the text drawn with the barcode.
    /// </summary>
    public enum Alignment
    {
        Left,
        Center,
        Right,
    }

    /// <summary>
    /// The linear and postal barcode symbologies that Barcode1D draws.
    /// </summary>
    public enum Symbology1D
    {
        Codabar,
        Code39,
        Code93,
        Code128,
        UccEan128,
        Interleaved2of5,
        EAN13,
        EAN8,
        UPCA,
        UPCE,
        Postnet,
        Planet,
        RM4SCC,
        USPSFIM,
        USPSHorizontalBars,
        Telepen,
        Pharmacode,
    }

    /// <summary>
    /// The Codabar start and stop characters.
    /// </summary>
    public enum CodabarStartStopChar
    {
        A,
        B,
        C,
        D,
    }

    /// <summary>
    /// The Code 128 character set, or Auto for the encoder's choice.
    /// </summary>
    public enum Code128
    {
        Auto,
        A,
        B,
        C,
    }

    /// <summary>
    /// The EAN and UPC supplement (add-on) type.
    /// </summary>
    public enum Supplement
    {
        None,
        Digits2,
        Digits5,
    }

    /// <summary>
    /// The UPC-E number system.
    /// </summary>
    public enum UpcE
    {
        System0,
        System1,
    }

    /// <summary>
    /// The bearer bars drawn with the barcode.
    /// </summary>
    public enum BearerBarStyle
    {
        None,
        Frame,
        TopAndBottom,
    }

    /// <summary>
    /// The USPS facing identification mark pattern.
    /// </summary>
    public enum FIM
    {
        A,
        B,
        C,
        D,
    }

    /// <summary>
    /// The Telepen encoding: full ASCII or numeric digit pairs.
    /// </summary>
    public enum TelepenEncoding
    {
        ASCII,
        Numeric,
    }
}
