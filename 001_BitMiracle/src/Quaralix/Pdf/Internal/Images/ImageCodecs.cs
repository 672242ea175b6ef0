using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// The image codecs behind the image model: decoding DCT, CCITT fax and JPX data, and
    /// encoding samples with Group 4 fax, JPEG and JPEG 2000.
    /// </summary>
    internal static partial class ImageCodecs
    {
        public static bool CanDecode(Filter codec)
        {
            return codec == Filter.DCTDecode || codec == Filter.CCITTFaxDecode || codec == Filter.JPXDecode;
        }

        /// <summary>
        /// The samples of DCT or CCITT fax data, in the layout the image dictionary gives.
        /// </summary>
        public static byte[] DecodeSamples(IDocument document, ImageImpl image, Stream data, Filter codec)
        {
            if (codec == Filter.CCITTFaxDecode)
                return decodeFax(document, image, data);

            if (codec == Filter.DCTDecode)
                return decodeDct(document, data);

            throw new UnsupportedImageException("Decoding " + codec + " images is not supported.");
        }

        /// <summary>
        /// The samples Flate-encoded, as a stream of the document.
        /// </summary>
        public static Stream EncodeFlate(IDocument document, byte[] samples)
        {
            Stream encoded = document.CreateStream(0);
            using (MemoryStream source = new MemoryStream(samples, false))
                FlateCodec.Encode(source, encoded);

            encoded.Position = 0;
            return encoded;
        }
    }
}
