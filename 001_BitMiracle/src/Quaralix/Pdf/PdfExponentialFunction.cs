using BitMiracle.Quaralix.Pdf.Internal.Functions;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// An exponential interpolation function (type 2): C0 + x^N × (C1 − C0).
    /// </summary>
    public sealed partial class PdfExponentialFunction : PdfFunction
    {
        internal PdfExponentialFunction(ExponentialFunctionImpl function)
            : base(function)
        {
        }
    }
}
