/*
 * Declares one Render call that draws a text chunk at a font size onto graphics output, using a
 * rendering mode, brush, pen and line parameters.
 */
using BitMiracle.Quaralix.Pdf.Internal.Drawing;
using BitMiracle.Quaralix.Pdf.Internal.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
	internal interface ITextRenderer
	{
		void Render(GraphicsOutput output, TextChunk text, double fontSize, PdfTextRenderingMode mode,
			BrushInfoImpl brush, PenInfoImpl pen, LineParameters lineParams);
	}
}
