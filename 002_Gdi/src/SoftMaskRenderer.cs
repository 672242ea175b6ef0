/*
 * Renders a soft mask's transparency group into a new bitmap and turns that bitmap into a
 * luminosity mask. The group is drawn through a GdiCanvas between a PushState with the mask's
 * initial matrix and a matching PopState. Each row is then locked in turn and composited over the
 * mask's background colour, and its luminance is written into the alpha byte. The caller owns the
 * returned bitmap; on any exception the bitmap is disposed before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Gdi;
using BitMiracle.Quaralix.Pdf.Internal.Images;

internal partial class SoftMaskRenderer
{
    private readonly PdfSize _size;
    private readonly float _dpiX, _dpiY;
    private readonly PdfMatrix _maskInitialMatrix;

    public SoftMaskRenderer(
        ImageSource document, PdfSize size, float dpiX, float dpiY, PdfMatrix maskInitialMatrix)
    {
        _document = document;
        _size = size;
        _dpiX = dpiX;
        _dpiY = dpiY;
        _maskInitialMatrix = maskInitialMatrix;
    }

    private Logger Logger =>
        Log.GetLogger(_document, "SoftMaskRenderer");

    public Bitmap BuildSoftMask(LayerData softMask)
    {
        var pdfDocument = _document.NativeDocument;

        var drawBitmap = GraphicsHelper.CreateBitmap(_size.ToSize(), _dpiX, _dpiY, pdfDocument);
        try
        {
            var maskGroup = softMask.GetGroup();

            using (var drawGraphics = Graphics.FromImage(drawBitmap))
            using (var drawer = new GdiCanvas(_document, drawGraphics, drawBitmap, true))
            {
                drawer.PushState(
                    new PdfSize((float)drawBitmap.Width, (float)drawBitmap.Height), _maskInitialMatrix);

                var context = new PdfPainterContext(pdfDocument);
                XObjectDrawer.Draw(
                    _document,
                    maskGroup.Dictionary,
                    drawer,
                    context,
                    default,
                    null,
                    DrawingParts.All);

                // Restore initial graphics state.
                drawer.PopState();
            }

            // For alpha masks the error is logged and the drawn bitmap is returned as is, with no
            // luminance step.
            if (softMask.IsAlpha)
            {
                Log.Error(Logger, "Alpha soft masks are not yet supported.");
                return drawBitmap;
            }

            var transferColor = GraphicsHelper.GetColorWithOpacity(softMask.GetBackgroundColor(), 100, pdfDocument);

            int iw = drawBitmap.Width;
            // One buffer, sized from the first locked row's stride, is reused for every row.
            byte[] ba = null;
            for (int i = 0; i < drawBitmap.Height; i++)
            {
                var rect = new Rectangle(0, i, iw, 1);
                using (var bitmapWrapper = new BitmapLocker(drawBitmap, rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb))
                {
                    if (ba == null)
                        ba = new byte[bitmapWrapper.ImageData.Stride];

                    Marshal.Copy(bitmapWrapper.ImageData.Scan0, ba, 0, ba.Length);

                    // Convert luminance values to mask.
                    for (int k = 0; k < iw * 4; k++)
                    {
                        int b = ba[k++];
                        int g = ba[k++];
                        int r = ba[k++];
                        int a = ba[k];

                        int bf = Combine(b, a, transferColor.B);
                        int rf = Combine(g, a, transferColor.G);
                        int gf = Combine(r, a, transferColor.R);

                        // Get the luminance' value.
                        byte gray = (byte)(0.3 * gf + 0.59 * rf + 0.11 * bf);

                        ba[k] = gray;
                    }

                    Marshal.Copy(ba, 0, bitmapWrapper.ImageData.Scan0, ba.Length);
                }
            }

            return drawBitmap;
        }
        catch
        {
            drawBitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Weights the background channel c by 255 minus alpha b and the drawn channel a by b, then
    /// sums the two, which composites the drawn pixel over the backdrop.
    /// </summary>
    private static int Combine(int a, int b, int c)
    {
        return ByteMath.MultiplyByte(255 - b, c) + ByteMath.MultiplyByte(b, a);
    }
}
