using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The graphics state the content operators change: the CTM, the line settings (values as
    /// PdfLineCap and PdfLineJoin number them), colour spaces and colours, and what an ExtGState
    /// sets besides those. q pushes a copy; Q brings the saved one back.
    /// </summary>
    internal sealed partial class GraphicsState
    {
        public GraphicsState()
        {
            Ctm = PdfMatrix.Identity;
            LineWidth = 1;
            HorizontalScaling = 100;
            MiterLimit = 10;
            DashArray = new double[0];
            StrokeColorSpace = new GrayColorSpaceImpl();
            FillColorSpace = StrokeColorSpace;
            StrokeColor = new double[] { 0 };
            FillColor = new double[] { 0 };
            StrokeAlpha = 1;
            FillAlpha = 1;
            BlendMode = "Normal";
        }

        public PdfMatrix Ctm { get; set; }

        public double LineWidth { get; set; }
        public int LineCap { get; set; }
        public int LineJoin { get; set; }
        public double MiterLimit { get; set; }
        public double[] DashArray { get; set; }
        public double DashPhase { get; set; }

        public ColorSpaceImpl StrokeColorSpace { get; set; }
        public ColorSpaceImpl FillColorSpace { get; set; }
        public double[] StrokeColor { get; set; }
        public double[] FillColor { get; set; }

        /// <summary>
        /// The pattern name given to SCN/scn when the colour space is Pattern; null otherwise.
        /// </summary>
        public string StrokePattern { get; set; }
        public string FillPattern { get; set; }

        public double StrokeAlpha { get; set; }
        public double FillAlpha { get; set; }
        public string BlendMode { get; set; }

        /// <summary>
        /// The SMask entry of the last ExtGState that had one (a dictionary, or the name None).
        /// </summary>
        public PdfObjectImpl SoftMask { get; set; }

        public GraphicsState Clone()
        {
            // Arrays are replaced, never changed in place, so sharing them is safe.
            return (GraphicsState)MemberwiseClone();
        }
    }
}
