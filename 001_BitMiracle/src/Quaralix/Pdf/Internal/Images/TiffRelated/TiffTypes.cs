/*
 * Defines sample conversion steps as distinct bits, except LAB_SignedToUnsigned which equals
 * SignedToUnsigned, and the three transcoding choices for TIFF data.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
	enum TiffSample
	{
		DoNothing = 0x00,
		ABGR_TO_RGB = 0x01,
		RGBA_TO_RGB = 0x02,
		RGBAA_TO_RGB = 0x04,
		YCBCR_TO_RGB = 0x08,
		YCBCR_TO_LAB = 0x10,
		RealizePalette = 0x20,
		SignedToUnsigned = 0x40,
		LAB_SignedToUnsigned = SignedToUnsigned,
		PlanarSeparateToContig = 0x100
	}

	enum TiffTranscode
	{
		Unknown = 0,
		UseRaw = 1,
		Encode = 2
	}
}
