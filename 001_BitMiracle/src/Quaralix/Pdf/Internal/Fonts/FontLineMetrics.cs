using System;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Font box, underline and strikeout metrics of a font in glyph space, and the small
    /// geometry helpers that go with them.
    /// </summary>
    internal static partial class __naff3b5bd8255039886215236
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Transforms the point (x, y) by the matrix.
        /// </summary>
        public static void __nbd7333b06d436e7cae2560e0(PdfMatrix matrix, double x, double y, out double resultX, out double resultY)
        {
            resultX = x * matrix.M11 + y * matrix.M21 + matrix.OffsetX;
            resultY = x * matrix.M12 + y * matrix.M22 + matrix.OffsetY;
        }

        /// <summary>
        /// The box that holds every glyph of the font, in glyph space.
        /// </summary>
        public static PdfBox __n216a6bbd2653609466e44d1a(PdfFont font)
        {
            CreatedFont created = font.Impl as CreatedFont;
            if (created != null)
                return created.BBox;

            return font.Impl.GetMainDictionary().FontDescriptor.BBox;
        }

        /// <summary>
        /// The underline position and thickness of the font in glyph space; both null when the
        /// font does not give them.
        /// </summary>
        public static void __naa52cd823b66ae2f51565341(PdfFont font, out double? position, out double? thickness)
        {
            position = null;
            thickness = null;
            CreatedFont created = font.Impl as CreatedFont;
            double p;
            double t;
            if (created != null && created.GetUnderlineMetrics(out p, out t))
            {
                position = p;
                thickness = t;
            }
        }

        /// <summary>
        /// The strikeout position and thickness of the font in glyph space; both null when the
        /// font does not give them.
        /// </summary>
        public static void __n02b12c6625d8eb937a299901(PdfFont font, out double? position, out double? thickness)
        {
            position = null;
            thickness = null;
            CreatedFont created = font.Impl as CreatedFont;
            double p;
            double t;
            if (created != null && created.GetStrikeoutMetrics(out p, out t))
            {
                position = p;
                thickness = t;
            }
        }

        /// <summary>
        /// True when the two numbers are equal within a small tolerance.
        /// </summary>
        public static bool __nd3bff2f46df9d97c71c9e1e2(double first, double second)
        {
            return Math.Abs(first - second) < Tolerance;
        }
    }
}
