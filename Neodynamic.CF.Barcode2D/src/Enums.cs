namespace Neodynamic.CF.Barcode2D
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
	/// The 2D barcode symbologies that Barcode2D draws.
	/// </summary>
	public enum Symbology2D
	{
		PDF417,
		MicroPDF417,
		Code16k,
		QRCode,
		DataMatrix,
		AztecCode,
	}

	/// <summary>
	/// The Code 16K modes: Mode 0, 1 and 2 start the data in code set A, B and C.
	/// </summary>
	public enum Code16k
	{
		Mode0,
		Mode1,
		Mode2,
	}

	/// <summary>
	/// The DataMatrix ECC 200 symbol size, rows by columns, or Auto for the smallest that holds the data.
	/// </summary>
	public enum DataMatrixFormat
	{
		Auto,
		Size10x10,
		Size12x12,
		Size14x14,
		Size16x16,
		Size18x18,
		Size20x20,
		Size22x22,
		Size24x24,
		Size26x26,
		Size32x32,
		Size36x36,
		Size40x40,
		Size44x44,
		Size48x48,
		Size52x52,
		Size64x64,
		Size72x72,
		Size80x80,
		Size88x88,
		Size96x96,
		Size104x104,
		Size120x120,
		Size132x132,
		Size144x144,
		Size8x18,
		Size8x32,
		Size12x26,
		Size12x36,
		Size16x36,
		Size16x48,
	}

	/// <summary>
	/// The DataMatrix encodation that the data starts in, or Auto for the encoder's choice.
	/// </summary>
	public enum DataMatrixEncoding
	{
		Auto,
		ASCII,
		C40,
		Text,
		X12,
		EDIFACT,
		Base256,
	}

	/// <summary>
	/// The PDF417 error correction level, or Auto for the encoder's choice.
	/// </summary>
	public enum Pdf417ErrorCorrection
	{
		Auto,
		Level0,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5,
		Level6,
		Level7,
		Level8,
	}

	/// <summary>
	/// The PDF417 compaction mode, or Auto for the encoder's choice.
	/// </summary>
	public enum Pdf417CompactionType
	{
		Auto,
		Text,
		Binary,
		Numeric,
	}

	/// <summary>
	/// The MicroPDF417 versions of ISO/IEC 24728, columns by rows, or Auto for the smallest that holds the data.
	/// </summary>
	public enum MicroPdf417Version
	{
		Auto,
		Col1Row11,
		Col1Row14,
		Col1Row17,
		Col1Row20,
		Col1Row24,
		Col1Row28,
		Col2Row8,
		Col2Row11,
		Col2Row14,
		Col2Row17,
		Col2Row20,
		Col2Row23,
		Col2Row26,
		Col3Row6,
		Col3Row8,
		Col3Row10,
		Col3Row12,
		Col3Row15,
		Col3Row20,
		Col3Row26,
		Col3Row32,
		Col3Row38,
		Col3Row44,
		Col4Row4,
		Col4Row6,
		Col4Row8,
		Col4Row10,
		Col4Row12,
		Col4Row15,
		Col4Row20,
		Col4Row26,
		Col4Row32,
		Col4Row38,
		Col4Row44,
	}

	/// <summary>
	/// The QR Code mode that the data must fit, or Auto for any data.
	/// </summary>
	public enum QRCodeEncoding
	{
		Auto,
		Numeric,
		AlphaNumeric,
		Byte,
	}

	/// <summary>
	/// The QR Code error correction level.
	/// </summary>
	public enum QRCodeErrorCorrectionLevel
	{
		L,
		M,
		Q,
		H,
	}

	/// <summary>
	/// The QR Code version, or Auto for the smallest that holds the data.
	/// </summary>
	public enum QRCodeVersion
	{
		Auto,
		V1,
		V2,
		V3,
		V4,
		V5,
		V6,
		V7,
		V8,
		V9,
		V10,
		V11,
		V12,
		V13,
		V14,
		V15,
		V16,
		V17,
		V18,
		V19,
		V20,
		V21,
		V22,
		V23,
		V24,
		V25,
		V26,
		V27,
		V28,
		V29,
		V30,
		V31,
		V32,
		V33,
		V34,
		V35,
		V36,
		V37,
		V38,
		V39,
		V40,
	}

	/// <summary>
	/// The Aztec Code format: compact or full-range layers, or Auto for the encoder's choice.
	/// </summary>
	public enum AztecCodeFormat
	{
		Auto,
		Compact,
		FullRange,
	}
}
