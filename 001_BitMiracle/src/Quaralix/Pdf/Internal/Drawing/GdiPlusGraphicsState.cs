/*
 * Pairs a blend mode with a soft mask in read-only fields fixed by the constructor.
 */
using BitMiracle.Quaralix.Pdf.Internal.Transparency;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class GdiPlusGraphicsState
    {
        public readonly PdfBlendMode BlendMode;
        public readonly SoftMask SoftMask;

        public GdiPlusGraphicsState(PdfBlendMode blendMode, SoftMask softMask)
        {
            BlendMode = blendMode;
            SoftMask = softMask;
        }
    }
}
