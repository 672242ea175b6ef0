/*
 * Public font embedding choices; only FullFont is not marked obsolete, and the other two name
 * PdfFont methods to use instead.
 */
namespace BitMiracle.Quaralix.Pdf
{
	public enum PdfFontEmbedStyle
	{
		FullFont,

		[System.Obsolete("This value will be removed in the next release of Quaralix.Pdf. Please use PdfFont.RemoveUnusedGlyphs() method instead.")]
		UsedGlyphsOnly,

		[System.Obsolete("This value will be removed in the next release of Quaralix.Pdf. Please use PdfFont.Unembed() method instead.")]
		DoNotEmbed
	}
}
