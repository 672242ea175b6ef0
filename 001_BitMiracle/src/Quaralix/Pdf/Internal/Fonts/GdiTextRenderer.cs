/*
 * Draws the chunk's text string with GDI+ in Arial at the given size, filled with the brush color
 * and opacity under a y-flipped transform. The glyph data, rendering mode, pen and line parameters
 * are not used.
 */
using System.Drawing;

using BitMiracle.Quaralix.Pdf.Internal.Drawing;
using BitMiracle.Quaralix.Pdf.Internal.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    class GdiTextRenderer : ITextRenderer
    {
        public void Render(
            GraphicsOutput output, TextChunk text, double fontSize,
            PdfTextRenderingMode mode, BrushInfoImpl brush, PenInfoImpl pen,
            LineParameters lineParams)
        {
            using (GraphicsStateRestorer restorer = new GraphicsStateRestorer(output.Graphics))
            using (Font f = new Font("Arial", (float)fontSize))
            {
                output.Graphics.ScaleTransform(1, -1);
                Color c = GdiUtils.ConvertToGdiColor(brush.Color, brush.Opacity);
                using (SolidBrush gdiBrush = new SolidBrush(c))
                    output.Graphics.DrawString(text.Text, f, gdiBrush, 0, 0);
            }
        }
    }
}
