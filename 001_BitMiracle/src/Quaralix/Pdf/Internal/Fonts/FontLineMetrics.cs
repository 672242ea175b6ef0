using System;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// Font box, underline and strikeout metrics of a font in glyph space, and the small
    /// geometry helpers that go with them.
    /// </summary>
    internal static partial class FontLineMetrics
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Transforms the point (x, y) by the matrix.
        /// </summary>
        public static void TransformPoint(PdfMatrix matrix, double x, double y, out double resultX, out double resultY)
        {
            resultX = x * matrix.M11 + y * matrix.M21 + matrix.OffsetX;
            resultY = x * matrix.M12 + y * matrix.M22 + matrix.OffsetY;
        }

        /// <summary>
        /// The box that holds every glyph of the font, in glyph space.
        /// </summary>
        public static PdfBox GetFontBox(PdfFont font)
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
        public static void GetUnderlineMetrics(PdfFont font, out double? position, out double? thickness)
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
        public static void GetStrikeoutMetrics(PdfFont font, out double? position, out double? thickness)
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
        public static bool AreClose(double first, double second)
        {
            return Math.Abs(first - second) < Tolerance;
        }
    }
}
