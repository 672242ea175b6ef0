/*
 * Wraps a JPEG 2000 stream as a single-frame image without decoding its pixels. The CSJ2K reader
 * is used only to check the header and to read the width, height, bit depth and component count.
 * The original bytes are then kept as the image data under the JPXDecode filter.
 */
using System.IO;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using CSJ2K;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Represents JPEG2000 image.
    /// </summary>
    internal class Jpeg2000Image : ImageFramesImpl
    {
        public Jpeg2000Image(IDocument doc)
            : base(doc)
        {
        }

        /// <summary>
        /// Copies the whole stream into memory and lets J2kImage check the header. Any exception
        /// during parsing is swallowed and reported as not JPEG 2000.
        /// </summary>
        public static bool ProbeFileMarker(VirtualStream stream)
        {
            try
            {
                using (var ms = new MemoryStream((int)stream.Length))
                {
                    stream.WriteTo(ms);

                    J2kImage j2k = new J2kImage(ms);
                    return j2k.HasValidHeader;
                }
            }
            catch
            {
            }

            return false;
        }

        public override void LoadFrame(int index)
        {
            // A JPEG 2000 image is treated as exactly one frame, so only index 0 is accepted.
            if (index != 0)
                throw new System.ArgumentOutOfRangeException("index");

            using (var ms = new MemoryStream((int)m_stream.Length))
            {
                m_stream.WriteTo(ms);

                J2kImage j2k = new J2kImage(ms);
                ActiveFrame.Image.BitsPerComponent = j2k.BitsPerComponent;
                ActiveFrame.Image.Height = j2k.Height;
                ActiveFrame.Image.Width = j2k.Width;
                ActiveFrame.Image.ComponentCount = j2k.ComponentCount;
                ActiveFrame.Image.AddDefaultColorSpaceIfNeeded();

                // The source bytes are stored unchanged with the JPXDecode filter, so a PDF reader
                // decodes them. The copy in ms serves only to read header values.
                BytesWrapper wrapper = new BytesWrapper(m_stream);
                ActiveFrame.Image.DictionaryStream.SetStream(wrapper, Filter.JPXDecode);
            }
        }
        
        protected override void constructFrames()
        {
        }
    }
}
