using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal partial class StreamDecoder
    {
        partial void applyTiffPredictor(Stream data, Stream result, int colors, int bitsPerComponent, int columns, ref bool applied)
        {
            TiffPredictorDecoder decoder = new TiffPredictorDecoder(colors, bitsPerComponent, columns);
            decoder.Decode(data, result);
            applied = true;
        }
    }
}
