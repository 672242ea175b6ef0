using BitMiracle.Quaralix.Pdf.Internal;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// The fill settings of a canvas, used to fill shapes and to show text. Changing a property
    /// changes how the canvas fills from then on.
    /// </summary>
    public sealed partial class PdfBrush
    {
        private readonly CanvasImpl m_canvas;

        internal PdfBrush(CanvasImpl canvas)
        {
            m_canvas = canvas;
        }

        /// <summary>
        /// The fill colour.
        /// </summary>
        public PdfColor Color
        {
            get { return m_canvas.ColorFill.Public; }
            set { m_canvas.ColorFill = PdfColor.GetInternalColor(value); }
        }

        /// <summary>
        /// The fill opacity in percent: 0 is invisible, 100 is opaque.
        /// </summary>
        public int Opacity
        {
            get { return (int)System.Math.Round(m_canvas.OpacityFill * 100); }
            set { m_canvas.OpacityFill = value / 100.0; }
        }
    }
}
