/*
 * Holds one off-screen layer: a bitmap, a Graphics that draws onto it and the parameters of a
 * transparency group. A Graphics exists only after CreateBitmap, so a layer built around a
 * supplied bitmap has none.
 */
using System;
using System.Drawing;

using BitMiracle.Quaralix.Pdf.Internal.Transparency;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class GraphicsLayer : IDisposable
    {
        public GraphicsLayer(Bitmap bitmap = null)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap
        {
            get;
            private set;
        }

        public Graphics Graphics
        {
            get;
            private set;
        }

        public TransparencyGroupParameters TransparencyParameters
        {
            get;
            set;
        }

        public void CreateBitmap(PdfSize pageSize, double resolutionX, double resolutionY)
        {
            Bitmap = GdiUtils.CreateBitmap(pageSize, resolutionX, resolutionY);
            Graphics = Graphics.FromImage(Bitmap);
        }

        public void Clear(Color? fillColor = null)
        {
            // With no color given, Color.Empty is used; its ARGB value is zero, so the layer
            // becomes fully transparent.
            if (Graphics != null)
                Graphics.Clear(fillColor ?? Color.Empty);
        }

        public void Dispose()
        {
            // Nothing is released unless both bitmap and Graphics exist, so a layer built around a
            // supplied bitmap leaves that bitmap undisposed.
            if (Bitmap == null || Graphics == null)
                return;

            Bitmap.Dispose();
            Bitmap = null;

            Graphics.Dispose();
            Graphics = null;
        }
    }
}
