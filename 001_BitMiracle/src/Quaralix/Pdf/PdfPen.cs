using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The stroke settings of a canvas. Changing a property changes how the canvas draws lines
    /// and outlines from then on.
    /// </summary>
    public sealed partial class PdfPen
    {
        private readonly CanvasImpl m_canvas;

        internal PdfPen(CanvasImpl canvas)
        {
            m_canvas = canvas;
        }

        /// <summary>
        /// The line width, in points.
        /// </summary>
        public double Width
        {
            get { return m_canvas.LineWidth; }
            set { m_canvas.LineWidth = value; }
        }

        /// <summary>
        /// The stroke colour.
        /// </summary>
        public PdfColor Color
        {
            get { return m_canvas.ColorStroke.Public; }
            set { m_canvas.ColorStroke = PdfColor.GetInternalColor(value); }
        }

        /// <summary>
        /// The stroke opacity in percent: 0 is invisible, 100 is opaque.
        /// </summary>
        public int Opacity
        {
            get { return (int)System.Math.Round(m_canvas.OpacityStroke * 100); }
            set { m_canvas.OpacityStroke = value / 100.0; }
        }

        /// <summary>
        /// The dash pattern of lines.
        /// </summary>
        public PdfDashPattern DashPattern
        {
            get { return m_canvas.LineDash.Public; }
            set { m_canvas.LineDash = value != null ? value.Impl : null; }
        }
    }
}
