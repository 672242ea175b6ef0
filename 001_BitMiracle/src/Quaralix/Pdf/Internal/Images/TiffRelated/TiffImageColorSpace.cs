/*
 * Color space codes for TIFF images; each nonzero value is a distinct power of two.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
	enum TiffImageColorSpace
	{
		Unknown = 0x00,
		Bilevel = 0x01,
		Gray = 0x02,
		RGB = 0x04,
		CMYK = 0x08,
		LAB = 0x10,
		Palette = 0x1000,

		CalGray = 0x20,
		CalRGB = 0x40,
		ICCBased = 0x80
	}
}
