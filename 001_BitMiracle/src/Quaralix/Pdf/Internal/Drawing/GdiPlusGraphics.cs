/*
 * Draws through GDI+ onto an output Graphics and supports PDF blend modes, transparency groups and
 * soft masks by drawing into off-screen bitmap layers. A stack of layers keeps the page layer at
 * the bottom and adds one layer for each open transparency group. A separate blending layer takes
 * drawing while a non-Normal blend mode is active. Every drawing and state call goes through
 * changeActiveLayer, which picks the blending layer, the top group layer, or at page level both
 * the page layer and the output. Layers are merged downward with BitmapBlender when a blend mode
 * ends or a group closes, and the page layer is copied to the output once the stack is back to one
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

using BitMiracle.Quaralix.Pdf.Internal.Transparency;

namespace BitMiracle.Quaralix.Pdf.Internal.Drawing
{
    internal class GdiPlusGraphics : IDisposable
    {
        private static readonly LogWrapper Log = new LogWrapper("GdiPlusGraphics");

        /// <summary>
        /// Final drawing target; Dispose does not dispose it.
        /// </summary>
        private readonly Graphics m_outputGraphics;
        /// <summary>
        /// Receives drawing while a non-Normal blend mode is active; it has no bitmap or Graphics
        /// until PrepareToUseBlendModes creates them.
        /// </summary>
        private readonly GraphicsLayer m_blendingLayer;

        /// <summary>
        /// The bottom entry is the page layer built from the constructor's bitmap; each
        /// BeginTransparencyGroup pushes one more, so a count above one means a group is open.
        /// </summary>
        private Stack<GraphicsLayer> m_drawingLayers = new Stack<GraphicsLayer>();
        /// <summary>
        /// Snapshots for Save/Restore, kept apart from the layer stack, so a restore applies to
        /// whatever target is active at that time.
        /// </summary>
        private Stack<FullGraphicsState> m_graphicsStates = new Stack<FullGraphicsState>();
        /// <summary>
        /// Rendered mask bitmaps keyed by mask, reused across groups and disposed with this object.
        /// </summary>
        private Dictionary<SoftMask, Bitmap> m_softMaskCache = new Dictionary<SoftMask, Bitmap>();

        /// <summary>
        /// Mask applied to each group as it ends; its renderer is rebuilt whenever the mask
        /// changes.
        /// </summary>
        private SoftMask m_softMask;
        private SoftMaskRenderer m_softMaskRenderer;
        /// <summary>
        /// Any mode other than Normal sends drawing to m_blendingLayer until the mode changes
        /// again.
        /// </summary>
        private PdfBlendMode m_currentBlendMode = PdfBlendMode.Normal;

        public GdiPlusGraphics(Graphics gr, Bitmap bitmap)
        {
            m_outputGraphics = gr;

            // The supplied bitmap, which may be null, becomes the page layer; that layer's
            // Graphics stays null because GraphicsLayer creates one only in CreateBitmap.
            m_drawingLayers.Push(new GraphicsLayer(bitmap));
            m_blendingLayer = new GraphicsLayer();
        }

        public float DpiX
        {
            get { return m_outputGraphics.DpiX; }
        }

        public float DpiY
        {
            get { return m_outputGraphics.DpiY; }
        }

        public GraphicsUnit PageUnit
        {
            get { return ActiveGraphics.PageUnit; }
            // Like the other setters, this goes through changeActiveLayer so the page layer and
            // the output get the same setting.
            set { changeActiveLayer(g => g.PageUnit = value); }
        }

        public SmoothingMode SmoothingMode
        {
            get { return ActiveGraphics.SmoothingMode; }
            set { changeActiveLayer(g => g.SmoothingMode = value); }
        }

        public InterpolationMode InterpolationMode
        {
            get { return ActiveGraphics.InterpolationMode; }
            set { changeActiveLayer(g => g.InterpolationMode = value); }
        }

        public PixelOffsetMode PixelOffsetMode
        {
            get { return ActiveGraphics.PixelOffsetMode; }
            set { changeActiveLayer(g => g.PixelOffsetMode = value); }
        }

        public TextRenderingHint TextRenderingHint
        {
            get { return ActiveGraphics.TextRenderingHint; }
            set { changeActiveLayer(g => g.TextRenderingHint = value); }
        }

        public Matrix Transform
        {
            get { return ActiveGraphics.Transform; }
            set { changeActiveLayer(g => g.Transform = value); }
        }

        public RectangleF ClipBounds
        {
            get { return ActiveGraphics.ClipBounds; }
        }

        public RectangleF VisibleClipBounds
        {
            get { return ActiveGraphics.VisibleClipBounds; }
        }

        public PdfBlendMode BlendMode
        {
            get
            {
                return m_currentBlendMode;
            }

            set
            {
                if (value == m_currentBlendMode)
                    return;

                // from PdfBlendMode.Normal to one of supported modes
                if (m_currentBlendMode == PdfBlendMode.Normal)
                {
                    // Without PrepareToUseBlendModes there is no blending layer, so the request is
                    // logged and the mode stays Normal.
                    if (m_blendingLayer.Graphics == null)
                    {
                        Log.Warn("Unexpected blend mode {0}. Graphics in not ready to use blend modes", value);
                        return;
                    }

                    // The blending layer takes the current transform, clip and quality settings so
                    // drawing lands where it would have without blending.
                    copyState(ActiveGraphics, m_blendingLayer.Graphics);
                }
                else
                {
                    // Leaving a non-Normal mode, even for another non-Normal one, first merges
                    // what was drawn under the old mode into the top layer using that old mode.
                    BitmapBlender.BlendSeparable(
                        m_blendingLayer.Bitmap, DrawingLayer.Bitmap, m_currentBlendMode, null);

                    // Clearing to transparent keeps the next mode from blending the same pixels
                    // twice.
                    m_blendingLayer.Clear();

                    // At page level the merged result goes to the output at once; inside a group
                    // it waits for EndTransparencyGroup.
                    if (m_drawingLayers.Count == 1)
                        copyDrawingLayerToOutputGraphics();
                }

                // The mode is set before the copy below, so ActiveGraphics already resolves to the
                // non-blending target, which then picks up transform or clip changes made while
                // blending.
                m_currentBlendMode = value;

                // return to PdfBlendMode.Normal
                if (m_currentBlendMode == PdfBlendMode.Normal)
                    copyState(m_blendingLayer.Graphics, ActiveGraphics);
            }
        }

        public SoftMask SoftMask
        {
            get { return m_softMask; }
        }

        private GraphicsLayer DrawingLayer
        {
            get { return m_drawingLayers.Peek(); }
        }

        private Graphics ActiveGraphics
        {
            get
            {
                // Same priority as changeActiveLayer, but at page level only the output is
                // returned, not the page layer.
                if (m_currentBlendMode != PdfBlendMode.Normal)
                    return m_blendingLayer.Graphics;

                if (m_drawingLayers.Count > 1)
                    return DrawingLayer.Graphics;

                return m_outputGraphics;
            }
        }

        /// <summary>
        /// Disposes every stacked layer, the blending layer and the cached mask bitmaps, but not
        /// the output Graphics.
        /// </summary>
        public void Dispose()
        {
            foreach (var layer in m_drawingLayers)
                layer.Dispose();

            m_blendingLayer.Dispose();

            foreach (var bitmap in m_softMaskCache.Values)
                bitmap.Dispose();
        }

        public void PrepareToUseBlendModes(PdfSize pageSize)
        {
            // When both bitmaps exist the call only warns on a size mismatch; sizes are truncated
            // to int first, so a width of 612.9 matches a 612-pixel bitmap.
            if (DrawingLayer.Bitmap != null && m_blendingLayer.Bitmap != null)
            {
                // We expect that graphics is initialized with a size from getSize() call.
                if (DrawingLayer.Bitmap.Width != (int)pageSize.Width
                    || DrawingLayer.Bitmap.Height != (int)pageSize.Height)
                {
                    Log.Warn(
                        "Ignoring attempt to re-initialize graphics with different size (current is {0}, new is {1})",
                        DrawingLayer.Bitmap.Size, pageSize);
                }
            }
            else
            {
                // The blending bitmap is created at page size and resolution, and the page layer
                // gets a bitmap only if the constructor supplied none.
                m_blendingLayer.CreateBitmap(pageSize, DpiX, DpiY);
                copyState(ActiveGraphics, m_blendingLayer.Graphics);

                if (DrawingLayer.Bitmap == null)
                {
                    DrawingLayer.CreateBitmap(pageSize, DpiX, DpiY);
                    copyState(ActiveGraphics, DrawingLayer.Graphics);
                }
            }
        }

        public void FillBackground(Color color)
        {
            // With nothing to merge, the color is cleared straight into the active target or
            // targets.
            if (DrawingLayer.Bitmap == null || m_blendingLayer.Graphics == null)
            {
                changeActiveLayer(g => g.Clear(color));
                return;
            }

            // The blending layer serves as scratch: filled with the color, the page layer drawn
            // over it, then the result copied to the output, so page content sits on the new
            // background.
            copyState(ActiveGraphics, m_blendingLayer.Graphics);

            m_blendingLayer.Clear(color);
            copyBitmapToGraphics(DrawingLayer.Bitmap, m_blendingLayer.Graphics);
            copyBitmapToGraphics(m_blendingLayer.Bitmap, m_outputGraphics);

            // Returning the scratch layer to transparent keeps the background out of later
            // blending.
            m_blendingLayer.Clear();
        }

        public void BeginTransparencyGroup(TransparencyGroupParameters groupParams)
        {
            GraphicsLayer layer = new GraphicsLayer();
            try
            {
                // The group layer takes the size of the current top layer, which must already have
                // a bitmap; on any failure the new layer is disposed and the exception rethrown.
                PdfSize pageSize = new PdfSize(DrawingLayer.Bitmap.Size);
                layer.CreateBitmap(pageSize, DpiX, DpiY);
                // Inheriting the current state makes group content draw with the same transform
                // and clip.
                copyState(ActiveGraphics, layer.Graphics);
                
                layer.TransparencyParameters = groupParams;
                m_drawingLayers.Push(layer);
            }
            catch
            {
                layer.Dispose();
                throw;
            }
        }

        public void EndTransparencyGroup()
        {
            // The popped layer is disposed when the block ends, after its pixels are merged into
            // the layer below.
            using (var layer = m_drawingLayers.Pop())
            {
                // The soft mask is rendered or taken from the cache and applied to the group layer
                // only within its bounds, rounded to whole pixels.
                if (m_softMask != null)
                {
                    PdfRectangle bounds = m_softMaskRenderer.CalculateBounds(m_softMask);
                    Rectangle rectangle = Rectangle.Round(bounds.ToRectangleF());
                    Bitmap bitmap = renderSoftMask();

                    BitmapBlender.ApplySoftMask(bitmap, layer.Bitmap, rectangle);
                }

                // Fill opacity in 0..1 is scaled to a byte and truncated, e.g. 0.5 gives 127 and
                // 1.0 gives 255.
                byte opacity = (byte)(layer.TransparencyParameters.OpacityFill * 0xFF);
                BitmapBlender.BlendSeparable(
                    layer.Bitmap, DrawingLayer.Bitmap, layer.TransparencyParameters.BlendMode, opacity);

                // Closing the outermost group sends the page layer to the output.
                if (m_drawingLayers.Count == 1)
                    copyDrawingLayerToOutputGraphics();

                // do not lose important graphics state changes in subroutines
                if (m_currentBlendMode == PdfBlendMode.Normal && m_drawingLayers.Count == 1)
                    copyState(layer.Graphics, ActiveGraphics);
            }
        }

        public void ScaleTransform(float sx, float sy)
        {
            changeActiveLayer(
                g => g.ScaleTransform(sx, sy));
        }

        public void ResetTransform()
        {
            changeActiveLayer(
                g => g.ResetTransform());
        }

        public void Save()
        {
            // The snapshot comes from whichever Graphics is active at the time of the call.
            m_graphicsStates.Push(new FullGraphicsState(ActiveGraphics));
        }

        public void Restore()
        {
            // An unmatched Restore is ignored; the popped state goes to the target active now,
            // which may differ from the one it was saved from.
            if (m_graphicsStates.Count > 0)
            {
                FullGraphicsState state = m_graphicsStates.Pop();
                changeActiveLayer(g => state.ApplyTo(g));
            }
        }

        public void SetClip(GraphicsPath path, CombineMode mode)
        {
            changeActiveLayer(g => g.SetClip(path, mode));
        }

        public void SetSoftMask(SoftMask softMask, IDocument document, PdfSize pageSize, PdfMatrix globalTransformation)
        {
            // Setting the same mask again keeps the existing renderer; any other value drops it
            // and builds a new one, or none for null.
            if (m_softMask == softMask)
                return;

            m_softMask = softMask;
            m_softMaskRenderer = null;

            if (softMask != null)
                m_softMaskRenderer = new SoftMaskRenderer(document, pageSize, DpiX, DpiY, globalTransformation);
        }

        public void DrawPath(Pen pen, GraphicsPath path)
        {
            // GDI+ reports some invalid drawing input as OutOfMemoryException; it is logged and
            // the path skipped so rendering goes on.
            try
            {
                changeActiveLayer(g => g.DrawPath(pen, path));
            }
            catch (OutOfMemoryException x)
            {
                Log.Warn("Graphics.DrawPath throws OutOfMemoryException", x);
            }
        }

        public void FillPath(Brush brush, GraphicsPath path)
        {
            try
            {
                changeActiveLayer(g => g.FillPath(brush, path));
            }
            catch (OutOfMemoryException x)
            {
                Log.Warn("Graphics.FillPath throws OutOfMemoryException", x);
            }
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void FillRectangle(Brush brush, float x, float y, float width, float height)
        {
            // Rectangles with zero width or height are skipped before they reach GDI+.
            if (Utils.AreNumbersEqual(width, 0.0) || Utils.AreNumbersEqual(height, 0.0))
                return;

            changeActiveLayer(g => g.FillRectangle(brush, x, y, width, height));
        }

        public void DrawImage(Image image, float left, float top, float width, float height)
        {
            changeActiveLayer(g => g.DrawImage(image, left, top, width, height));
        }

        public void DrawImage(Image image, float left, float top, float width, float height, float opacity)
        {
            // At full opacity the plain overload is used, without ImageAttributes.
            if (Utils.AreNumbersEqual(opacity, 1.0))
            {
                DrawImage(image, left, top, width, height);
                return;
            }

            changeActiveLayer(
                g =>
                {
                    using (ImageAttributes imageAttr = new ImageAttributes())
                    {
                        // Used to set opacity
                        ColorMatrix colorMatrix = new ColorMatrix();
                        // Matrix33 scales alpha, so 0.5 halves every pixel's alpha and leaves
                        // color unchanged.
                        colorMatrix.Matrix33 = opacity;
                        imageAttr.SetColorMatrix(colorMatrix);

                        // The destination is truncated to whole units, e.g. left 10.7 and width
                        // 20.9 become 10 and 20, while the whole source image is read in pixels.
                        Rectangle rect = new Rectangle((int)left, (int)top, (int)width, (int)height);
                        g.DrawImage(
                            image, rect,
                            0, 0, image.Width, image.Height,
                            GraphicsUnit.Pixel, imageAttr);
                    }
                });
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF layoutRectangle, StringFormat format)
        {
            changeActiveLayer(g => g.DrawString(s, font, brush, layoutRectangle, format));
        }

        private static void copyState(Graphics source, Graphics destination)
        {
            // Copying a Graphics onto itself is skipped.
            if (source == destination)
                return;

            // Only transform, page unit, quality settings and clip are carried over.
            destination.Transform = source.Transform;
            destination.PageUnit = source.PageUnit;
            destination.SmoothingMode = source.SmoothingMode;
            destination.InterpolationMode = source.InterpolationMode;
            destination.PixelOffsetMode = source.PixelOffsetMode;
            destination.TextRenderingHint = source.TextRenderingHint;
            destination.Clip = source.Clip;
        }

        private static void copyBitmapToGraphics(Bitmap bitmap, Graphics graphics)
        {
            // State is saved and restored around the copy so the target's own transform and clip
            // are unchanged afterwards.
            GraphicsState savedState = graphics.Save();
            graphics.ResetTransform();

            // Reset clipping area - we need to draw the entire bitmap.
            Rectangle maxClipRect = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
            graphics.SetClip(maxClipRect, CombineMode.Replace);

            // Use same DPI for image drawing
            float sx = 72 / graphics.DpiX;
            float sy = 72 / graphics.DpiY;
            graphics.ScaleTransform(sx, sy);

            // Draw bitmap on target graphics
            graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);

            graphics.Restore(savedState);
        }

        private void copyDrawingLayerToOutputGraphics()
        {
            // A layer with no Graphics of its own, such as one built around the constructor's
            // bitmap, is not copied.
            if (DrawingLayer.Graphics == null)
                return;

            copyBitmapToGraphics(DrawingLayer.Bitmap, m_outputGraphics);
        }

        private Bitmap renderSoftMask()
        {
            Bitmap result;
            // Each mask is rendered once; the bitmap stays in the cache and is disposed by
            // Dispose.
            if (m_softMaskCache.TryGetValue(m_softMask, out result))
                return result;

            Bitmap renderResult = m_softMaskRenderer.Render(m_softMask);
            // If storing in the cache throws, the new bitmap is disposed before rethrowing.
            try
            {
                m_softMaskCache[m_softMask] = renderResult;
                return renderResult;
            }
            catch
            {
                renderResult.Dispose();
                throw;
            }
        }

        private void changeActiveLayer(Action<Graphics> action)
        {
            // A non-Normal blend mode takes precedence even inside a group.
            if (m_currentBlendMode != PdfBlendMode.Normal)
            {
                action(m_blendingLayer.Graphics);
            }
            else if (m_drawingLayers.Count > 1)
            {
                action(DrawingLayer.Graphics);
            }
            else
            {
                // At page level the page layer, when it has a Graphics, gets each call as well as
                // the output, keeping its pixels and state in step for later blending.
                if (DrawingLayer.Graphics != null)
                    action(DrawingLayer.Graphics);

                action(m_outputGraphics);
            }
        }
    }
}
