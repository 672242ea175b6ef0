/*
 * Renders one tile of a tiling pattern into an image and wraps it as a texture brush. The
 * pattern's canvas is painted at the requested resolution, using the pattern matrix without its
 * translation. The brush transform then undoes the resolution scaling.
 */
using System.Drawing;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;
using BitMiracle.Quaralix.Pdf.Internal.Text.Options;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class TextureBrushFactory
    {
        public static TextureBrush CreateBrush(TilingPatternImpl pattern, ColorImpl strokeColor, ColorImpl fillColor, double horizontalResolution, double verticalResolution)
        {
            using (ImageOutput output = new ImageOutput(null, PdfDrawFormat.Png, horizontalResolution, verticalResolution))
            {
                // The tile is widened to the step when the step exceeds the cell size, so gaps
                // between cells are kept. For example, Width 10 with XStep 15 gives 15, and with
                // XStep 8 it stays 10.
                PdfSize patternSize = new PdfSize(
                    pattern.Width + System.Math.Max(pattern.XStep - pattern.Width, 0),
                    pattern.Height + System.Math.Max(pattern.YStep - pattern.Height, 0));

                // Converts 72-unit space to device pixels, for example 144 dpi gives a factor of
                // 2.
                PdfMatrix scale = new PdfMatrix(horizontalResolution / 72.0, 0,
                                                0, verticalResolution / 72.0, 0, 0);

                // Only the linear part of the pattern matrix is applied.
                PdfMatrix rotate = pattern.Matrix;
                rotate.OffsetX = 0F;
                rotate.OffsetY = 0F;

                PdfMatrix final = PdfMatrix.Multiply(scale, rotate);
                PdfSize transformedSize = MatrixUtils.TransformSize(final, patternSize.Width, patternSize.Height);

                output.Initialize(transformedSize);
                output.TransformMatrix(final, false);

                PageOperationContext context = new PageOperationContext();
                CanvasPainter.Draw(pattern.Canvas, output, context, strokeColor, fillColor, new TextDataExtractionOptions());

                TextureBrush brush = output.CreateBrush();
                try
                {
                    // The inverse scale maps the rendered pixels back to 72-unit size, for example
                    // a factor of 0.5 at 144 dpi.
                    PdfMatrix brushMatrix = scale;
                    brushMatrix.Invert();

                    brush.Transform = MatrixUtils.ToMatrix(brushMatrix);
                    return brush;
                }
                catch
                {
                    // Disposes the brush if setting its transform fails. On success, the caller
                    // owns the brush.
                    if (brush != null)
                        brush.Dispose();

                    throw;
                }
            }
        }
    }
}
