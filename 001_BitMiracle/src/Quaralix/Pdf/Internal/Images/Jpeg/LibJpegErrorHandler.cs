/*
 * Routes libjpeg diagnostics into this library: a fatal codec error becomes an
 * UnsupportedImageException carrying libjpeg's formatted message, so the work aborts through a
 * normal exception, while non-fatal messages are only logged as warnings.
 */
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg
{
    internal class LibJpegErrorHandler : BitMiracle.LibJpeg.Classic.jpeg_error_mgr
    {
        private static readonly LogWrapper Log = new LogWrapper("LibJpegErrorHandler");

        public override void error_exit()
        {
            string message = format_message();
            string formattedMessage = string.Format(CultureInfo.CurrentCulture, "Failed to process JPEG image: {0}", message);
            throw new UnsupportedImageException(formattedMessage);
        }

        public override void output_message()
        {
            string message = format_message();
            Log.Warn(message);
        }
    }
}
