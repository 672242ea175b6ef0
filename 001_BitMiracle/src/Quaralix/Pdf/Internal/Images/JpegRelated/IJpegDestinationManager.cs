/*
 * Declares a JPEG output sink exposing a buffer, per-scanline storing and finishing.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated
{
	internal interface IJpegDestinationManager
	{
		byte[] Buffer { get; }

		void StoreScanline();
		void Finish();
	}
}
