/*
 * Draws PDF page content onto a System.Drawing Graphics surface by turning path, image, shading,
 * pattern and graphics-state operations into calls on a GraphicsDeviceState wrapper. Three stacks
 * hold state: graphicsStates keeps save/restore snapshots of the device settings and transform,
 * blendStates keeps blend mode and knockout pairs pushed alongside deviceState.mv and popped
 * alongside mw, and clipStates keeps clip scopes that decide whether anything is drawn at all.
 * Next to the device transform, a separate ctm field accumulates the PDF-space matrix so that
 * patterns can be placed from it. One of the two page-setup methods must run before drawing,
 * because they record the page size and push the first blend snapshot, which the page-finish
 * method pops before disposing the device state. Tiling patterns are either replayed tile by tile
 * on this surface or rendered once into a bitmap by a nested renderer and then stamped across the
 * area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Owns the GraphicsDeviceState it builds around the supplied Graphics, plus an image cache;
/// Dispose releases both.
/// </summary>
internal class PdfGraphicsRenderer : PdfContentPainterBase, IDisposable
{
    /// <summary>
    /// preserveTransparency is kept as knockout: when it is set and the device state's xa flag is
    /// on, ApplyExtGState turns a missing or Normal blend mode into Darken. CreatePatternState is
    /// handed to the device state as a factory, so each pattern state it builds reads pageSize and
    /// ctm as they are at that moment, not as they were at construction.
    /// </summary>
    public PdfGraphicsRenderer(PdfDocumentHandle doc, Graphics gr, Bitmap page, bool preserveTransparency)
    {
        graphicsStates = new Stack<GraphicsStateSnapshot>();
        blendStates = new Stack<BlendStateSnapshot>();
        clipStates = new Stack<PdfClipScope>();
        // Drawing stays enabled until a pushed clip scope reports itself invisible.
        isVisible = true;

        if (gr == null)
            throw new ArgumentNullException("gr");

        document = doc;
        deviceState = new GraphicsDeviceState(gr, page, CreatePatternState);
        imageCache = new Cache<PdfImageObject>();
        shadingRenderer = new ShadingRenderer(doc);

        knockout = preserveTransparency;
    }

    /// <summary>
    /// Gets the device state associated with this renderer.
    /// </summary>
    public GraphicsDeviceState RenderState
    {
        get { return deviceState; }
    }

    public float DpiX
    {
        get { return deviceState.wp; }
    }

    public float DpiY
    {
        get { return deviceState.wq; }
    }

    public bool IsEnabled
    {
        get { return flag; }
        set { flag = value; }
    }

    /// <summary>
    /// Releases all resources used by this <see cref="PdfGraphicsRenderer" />.
    /// </summary>
    public void Dispose()
    {
        // deviceState is already null once the page-finish method has run, so it is only disposed
        // when still present.
        if (deviceState != null)
        {
            deviceState.Dispose();
            deviceState = null;
        }

        imageCache.Dispose();
    }

    /// <summary>
    /// When set, this cache is searched first by GetImage and receives decoded images with a
    /// non-negative id; images taken from it are reported as shared, so DrawImage never disposes
    /// them.
    /// </summary>
    public void SetPageCache(Cache<int> cache)
    {
        pageCache = cache;
    }

    /// <summary>
    /// Prepares the canvas to draw on the page.
    /// </summary>
    /// <param name="size">The size of the page.</param>
    /// <param name="clip">Whether drawing is clipped to the page.</param>
    public void __nafc5a2e1e17ab40646e751d5(PdfSize size, bool clip)
    {
        // ctm is seeded from the device transform ww, then the flip matrix (1,0,0,-1,0,H) is
        // applied with skipDirtyUpdate false so it enters both ctm and the device transform. It
        // maps (x, y) to (x, H - y): on a page 792 high, the bottom-left origin (0, 0) becomes (0,
        // 792) and the top edge y = 792 becomes 0.
        ApplyBaseTransform(size, clip);
        ctm = MatrixConverter.ui(deviceState.ww);
        __n8485bc9f7c06e2699641bbc4(new PdfMatrix(1, 0, 0, -1, 0, size.Height), skipDirtyUpdate: false);
    }

    /// <summary>
    /// Unlike the other setup method, ctm is not reseeded from the device transform here; baseRot
    /// is multiplied into whatever ctm already holds.
    /// </summary>
    public void Prepare(PdfSize size, bool clip, PdfMatrix baseRot)
    {
        ApplyBaseTransform(size, clip);
        __n8485bc9f7c06e2699641bbc4(baseRot, skipDirtyUpdate: false);
    }

    public void __nb24b97c238263921b485702c()
    {
        // Calls deviceState.mk, pops the blend snapshot pushed by ApplyBaseTransform, calls
        // imageCache.fm, and then disposes the device state. After this, only Dispose is
        // meaningful, and it skips the nulled device state.
        deviceState.mk();

        __n1abfdd3667bf3ca3e4d6adbf();

        imageCache.fm();
        deviceState.Dispose();
        deviceState = null;
        clipped = false;
        isVisible = true;
    }

    public void __n1b5f4b33d1a3fd85661c075a(PdfPaintInfo paint)
    {
    }

    #region Graphics state operators

    /// <summary>
    /// Calls deviceState.mv and records the current xb and xa so that the matching pop can write
    /// them back.
    /// </summary>
    public void __ndaac1b6f8f58c5d647113772()
    {
        deviceState.mv();

        var s = new BlendStateSnapshot(deviceState.xb, deviceState.xa);
        blendStates.Push(s);
    }

    public void __n1abfdd3667bf3ca3e4d6adbf()
    {
        // Popping an empty stack does nothing, so the cleanup loops in the tile fill cannot
        // underflow.
        if (blendStates.Count == 0)
            return;

        // The saved pair goes back through ApplyExtGState before deviceState.mw is called, so the
        // knockout substitution rule applies to restored values too.
        var tgs = blendStates.Pop();
        ApplyExtGState(tgs.uf, tgs.ug);

        deviceState.mw();
    }

    public void __n212c4258ae8b210ba7f6879f(__nde7c11de13c6abce2fe9df65 egs)
    {
        // Null members of egs leave the current blend mode and knockout flag unchanged.
        ApplyExtGState(egs.__nf5f5dfa21fe4b9119a22ef64, egs.__n42a0be5f7b8fe531de3052a9);
    }

    public void __n2b99e13c97ea326dbd4d3417(PdfClipOperation operation)
    {
        deviceState.mn(operation);
    }

    public void __n5cab784683ec873572cb5eac()
    {
        deviceState.mo();
    }

    public void __n9b83d69ec070790c3051a811()
    {
        deviceState.mp();
    }

    public void __nf74ba42a8b48b22a73760526()
    {
        // The snapshot holds ws, wu, wr and ww but not ctm, so ctm is unaffected by save and
        // restore.
        GraphicsStateSnapshot state = SaveDrawingState();
        graphicsStates.Push(state);
    }

    public void __n3557c4ac5c0992313167089e()
    {
        // Stack.Pop throws InvalidOperationException on an empty stack, so each restore needs a
        // matching save. The snapshot's di is disposed right after it is written back, so a
        // snapshot can be restored only once.
        var state = graphicsStates.Pop();
        RestoreDrawingState(state);
        state.di.Dispose();
    }

    public void __n8485bc9f7c06e2699641bbc4(PdfMatrix matrix, bool skipDirtyUpdate)
    {
        // Premultiplying (matrix × ctm) makes the new matrix act in the current user space.
        // skipDirtyUpdate true changes only the device transform, as the image drawing method does
        // for its unit-square mapping.
        if (!skipDirtyUpdate)
            ctm = PdfMatrix.Multiply(matrix, ctm);

        // The NumberComparer.vw checks pick a route. If they hold for M12 and M21 against 0, and
        // for M11 and M22 against 1, only the offsets go to ms. If they hold for M12 and M21
        // against 0 and for both offsets against 0, only M11 and M22 go to mr. Every other matrix
        // goes to mq.
        if (NumberComparer.vw(matrix.M12, 0) && NumberComparer.vw(matrix.M21, 0))
        {
            if (NumberComparer.vw(matrix.M11, 1) && NumberComparer.vw(matrix.M22, 1))
            {
                deviceState.ms((float)matrix.OffsetX, (float)matrix.OffsetY);
                return;
            }

            if (NumberComparer.vw(matrix.OffsetX, 0) && NumberComparer.vw(matrix.OffsetY, 0))
            {
                deviceState.mr((float)matrix.M11, (float)matrix.M22);
                return;
            }
        }

        // The temporary GDI Matrix is prepended and disposed immediately after mq returns.
        using (Matrix xf = MatrixConverter.uh(matrix))
            deviceState.mq(xf, MatrixOrder.Prepend);
    }
    #endregion

    #region Path filling and clipping operators

    /// <summary>
    /// Paints and/or clips path using specified parameters.
    /// </summary>
    /// <param name="pb">The parameters used to paint the path.</param>
    public void __na55fcc1f576d5d172641c307(PdfPathOperation pb, bool hitTest)
    {
        // The path is built in device terms with PathBuilder.uj and deviceState.ww, painted first,
        // and only then used as a clip when pb carries a clip fill rule. This way a path that both
        // paints and clips is not clipped by itself.
        PdfRectangle boundingRect = default(PdfRectangle);
        using (var path = new GraphicsPath())
        {
            PathBuilder.uj(pb, path, deviceState.ww);
            FillPath(pb, path);

            if (pb.__nf5f5dfa21fe4b9119a22ef64.HasValue)
            {
                // If PdfClipBounds yields a bounding rectangle and the PdfGeometry test on the
                // current transform is false, the rectangle is mapped through that transform. A
                // clip whose mapped bounds pass the page on all four sides is not applied at all.
                if (PdfClipBounds.__n5af0acca57065538ce20fc86(pb, ref boundingRect))
                {
                    PdfMatrix current = MatrixConverter.ui(deviceState.ww);

                    if (!PdfGeometry.__nbd7333b06d436e7cae2560e0(current))
                    {
                        PdfRectangle transformed = PdfGeometry.__nd22ac7780c3e6822dc147a2d(boundingRect, current);
                        if (transformed.Left < 0 && transformed.Top < 0 &&
                            transformed.Right > pageSize.Width && transformed.Bottom > pageSize.Height)
                        {
                            return;
                        }
                    }
                }

                // The cast assumes the PDF fill rule has the same numeric values as GDI FillMode.
                path.FillMode = (FillMode)pb.__nf5f5dfa21fe4b9119a22ef64.Value;
                deviceState.mx(path, CombineMode.Intersect);
            }
        }
    }
    #endregion

    public void __nd7c66b3ec4a2a98c8d95995e(__neacd2f8c0e8dc2d2dad55c8d g)
    {
        // The view wraps the live clipStates stack, so later pushes and pops show through it.
        g.__nbc07fdc0d074166add6118ab = new ClipStateView(clipStates);
    }

    public void __na567f14e29bb680b616c1290(PdfDocumentHandle g, IEnumerable<__neacd2f8c0e8dc2d2dad55c8d> @as)
    {
        shadingRenderer.vi(@as, this);
    }

    public void __n224eebfafd6e760753a4a938(PdfImageObject image, PdfPaintInfo fillColor, PdfPatternObject fillPattern,
        int alpha, int options)
    {
        if (!isVisible)
            return;

        using (new PainterScope(this, false))
        {
            // With the image's width w and height h, this maps pixel (x, y) to (x / w, 1 - y / h).
            // For a 200×100 image, (0, 0) goes to (0, 1) and (200, 100) goes to (1, 0), which puts
            // the image in the unit square with its top row at y = 1. skipDirtyUpdate keeps ctm
            // unchanged.
            var worldTransform = new PdfMatrix(1 / image.__n3750e03a0135a49769112a84, 0, 0, -1 / image.__nac604c3ff41ee254e6d5d064, 0, 1);
            __n8485bc9f7c06e2699641bbc4(worldTransform, skipDirtyUpdate: true);

            DrawImage(image, fillColor, fillPattern, alpha);
        }
    }

    public void __n7114e6ccef59ef576e7e9cd6(PdfDocumentHandle doc, PdfShadingSource pageRect, PdfRenderTarget rotation,
        __n2d32bcbe0a734b870e0fcb14 fitPolicy, bool overlapsContent)
    {
        if (overlapsContent)
            return;

        // The renderer's own document field is used, together with the rectangle derived from
        // pageRect.
        PdfShadingRenderer.__nd3bff2f46df9d97c71c9e1e2(document,
            pageRect.__nbd7333b06d436e7cae2560e0(), this, rotation, fitPolicy);
    }

    public void __n0415a61bd5cdafebbe015e79(PdfShadingOperation g)
    {
        if (!isVisible)
            return;

        // Shadings are skipped entirely while an enclosing clip scope is invisible.
        ShadingPainter.sa(deviceState, g);
    }

    public virtual void __na3e00005a6700fecc49fcf11(PdfClipScope @do)
    {
        // Null scopes are pushed as well, so each push has a matching pop. On push, visibility can
        // only be narrowed, never restored.
        clipStates.Push(@do);
        if (@do != null)
            isVisible &= @do.__ne6cd5317c9bee6b0421207e1;
    }

    public virtual void __nb3c5fb57c631af30bff8db12()
    {
        if (clipStates.Count > 0)
        {
            clipStates.Pop();
            // Visibility is recomputed over all remaining scopes, with null counting as visible,
            // so an invisible outer scope stays in force after an inner one is popped.
            isVisible = clipStates.All(d => d == null || d.__ne6cd5317c9bee6b0421207e1);
        }
    }

    internal void FillPath(PdfPathOperation pb, GraphicsPath path)
    {
        // Nothing is drawn when pb has no draw mode or when a clip scope has hidden output.
        if (!pb.__nd22ac7780c3e6822dc147a2d.HasValue || !isVisible)
            return;

        PdfDrawMode drawMode = pb.__nd22ac7780c3e6822dc147a2d.Value;
        // For FillAndStroke the fill runs first so the stroke lies on top. The fill needs pb's
        // fill mode, and the stroke needs pb's line settings; .Value throws
        // InvalidOperationException if either is null.
        if (drawMode == PdfDrawMode.Fill || drawMode == PdfDrawMode.FillAndStroke)
            FillPath(path, pb.__n2ea3194cddcc1440ce9a69e7, pb.__n42a0be5f7b8fe531de3052a9, pb.__n50a0f223bb57b1cd177bbcc7, pb.__nffdd50dda2e596e1a951fe52.Value);

        if (drawMode == PdfDrawMode.Stroke || drawMode == PdfDrawMode.FillAndStroke)
            DrawPath(path, pb.__na6e6d93557fd8f8dac766a7b, pb.__nbc4142b606ddbf000b649052, pb.__n31f3e944208936b5ff53cfaf, pb.__n42bd1dde214cb91c1c829313.Value);
    }

    #region Private methods

    /// <summary>
    /// Butt maps to Flat and ProjectingSquare to Square; any value outside the three named cases
    /// throws.
    /// </summary>
    private static LineCap GetLineCap(PdfLineCap cap)
    {
        switch (cap)
        {
            case PdfLineCap.Butt:
                return LineCap.Flat;

            case PdfLineCap.Round:
                return LineCap.Round;

            case PdfLineCap.ProjectingSquare:
                return LineCap.Square;

            default:
                throw new InvalidOperationException("This exception should never be thrown.");
        }
    }

    /// <summary>
    /// Any value other than Miter, Round or Bevel throws.
    /// </summary>
    private static LineJoin GetLineJoin(PdfLineJoin join)
    {
        switch (join)
        {
            case PdfLineJoin.Miter:
                return LineJoin.Miter;

            case PdfLineJoin.Round:
                return LineJoin.Round;

            case PdfLineJoin.Bevel:
                return LineJoin.Bevel;

            default:
                throw new InvalidOperationException("This exception should never be thrown.");
        }
    }

    private void ApplyBaseTransform(PdfSize size, bool clip)
    {
        // pageSize feeds the off-page clip test and CreatePatternState. The pushed blend snapshot
        // is the one the page-finish method pops, and wr is set to Point, which
        // ApplyPatternScaling compares against Pixel.
        clipped = clip;
        pageSize = size;
        if (clip)
            deviceState.mj(size);

        __ndaac1b6f8f58c5d647113772();
        deviceState.wr = GraphicsUnit.Point;
    }

    private GraphicsStateSnapshot SaveDrawingState()
    {
        return new GraphicsStateSnapshot
        {
            df = deviceState.ws,
            dg = deviceState.wu,
            dh = deviceState.wr,
            di = deviceState.ww
        };
    }

    private void RestoreDrawingState(GraphicsStateSnapshot state)
    {
        // ws, wu and wr are written only when they differ, while ww is always assigned.
        if (deviceState.ws != state.df)
            deviceState.ws = state.df;

        if (deviceState.wu != state.dg)
            deviceState.wu = state.dg;

        if (deviceState.wr != state.dh)
            deviceState.wr = state.dh;

        deviceState.ww = state.di;
    }

    private void ApplyExtGState(PdfBlendMode? blendMode, bool? isKnockout)
    {
        // A null isKnockout leaves xa as it is, and the current xa then decides the Darken
        // substitution. Example: on a knockout renderer with xa true, a blend of null or Normal
        // becomes Darken, while Multiply is kept.
        if (isKnockout != null)
            deviceState.xa = isKnockout.Value;

        if (knockout && deviceState.xa)
        {
            if (blendMode == null || blendMode == PdfBlendMode.Normal)
                blendMode = PdfBlendMode.Darken;
        }

        if (blendMode != null)
            deviceState.xb = blendMode.Value;
    }

    private float[] GetDashArray(double[] dash, double multiplier, Matrix ctm)
    {
        // An empty dash array returns null, so StrokePath leaves the pen's dash pattern untouched.
        if (dash.Length == 0)
            return null;

        int length = dash.Length;
        // An odd count is padded by one slot, which is later filled with a copy of the last real
        // element. For example, [2, 1, 4] becomes four entries ending in 4, 4.
        if (dash.Length % 2 == 1)
            length++;

        // GDI+ pen dash lengths are multiples of the pen width, so PDF lengths are divided by the
        // width (multiplier). A width of zero or less keeps the factor at 1.
        double val = multiplier > 0 ? 1 / multiplier : 1;

        // device "dash" should be at least 1 pixel for non-antialiased lines so scale "dash" up
        // when necessary
        var dh = PdfGeometry.__n54f6c2c8befae0d0c8ac7725(MatrixConverter.ui(ctm), GdiHelper.fv(DpiX));
        // When the condition holds, dh replaces the factor. Example: a width of 2 with multiplier
        // × dh at least 1 gives a factor of 0.5, so [6, 3] becomes [3, 1.5].
        if (multiplier * dh < 1)
            val = dh;

        var array = new float[length];
        for (int i = 0; i < dash.Length; i++)
        {
            double dv = dash[i];
            dv *= val;
            // Each scaled element is raised to at least 0.5.
            array[i] = dv > 0.5 ? (float)dv : 0.5f;
        }

        if (length > dash.Length)
            array[length - 1] = array[length - 2];

        return array;
    }

    private void DrawImage(PdfImageObject hdl, PdfPaintInfo fillColor, PdfPatternObject maskPattern, int alpha)
    {
        PdfSize imageSize = new PdfSize((float)hdl.__n3750e03a0135a49769112a84, (float)hdl.__nac604c3ff41ee254e6d5d064);
        // The image's size is mapped through the current device transform. When NumberComparer.vw
        // holds for either mapped dimension against 0, nothing is drawn or decoded.
        PdfSize deviceSize = PdfGeometry.__n258cf5fc0db750e348b7ab62(imageSize, MatrixConverter.ui(deviceState.ww)).Size;
        if (NumberComparer.vw(deviceSize.Width, 0) || NumberComparer.vw(deviceSize.Height, 0))
            return;

        bool shared = false;
        ImageSource image = null;
        try
        {
            image = GetImage(hdl, out shared);

            // When the image's flag is set and the bitmap is 1- or 8-bit indexed, the pixels are
            // not drawn. GdiHelper.gd turns the bitmap into a path, which is then filled with the
            // given color or pattern.
            if (hdl.__n2ea3194cddcc1440ce9a69e7)
            {
                PixelFormat format = image.wb.PixelFormat;
                if (format == PixelFormat.Format1bppIndexed || format == PixelFormat.Format8bppIndexed)
                {
                    using (var path = new GraphicsPath())
                    {
                        GdiHelper.gd(image.wb, path);
                        FillPath(path, fillColor, maskPattern, alpha, PdfFillMode.Alternate);
                    }

                    return;
                }
            }

            // wu is set to Half and left that way after drawing.
            deviceState.wu = PixelOffsetMode.Half;
            Bitmap bitmap = image.wb;
            // When the declared size is smaller than the decoded bitmap on both axes, the bitmap
            // is drawn into the declared size with HighQualityBicubic, and wt is then restored.
            // Example: a 400×400 bitmap declared as 100×100 is drawn into 100×100; a 50×50 bitmap
            // declared as 100×100 is drawn at 50×50. alpha is a percentage, so 50 is passed as
            // 0.5.
            if (imageSize.Width < bitmap.Width && imageSize.Height < bitmap.Height)
            {
                var oldMode = deviceState.wt;

                deviceState.wt = InterpolationMode.HighQualityBicubic;
                deviceState.ne(bitmap, 0f, 0f, (float)imageSize.Width, (float)imageSize.Height, alpha / 100f);

                deviceState.wt = oldMode;
                return;
            }

            deviceState.ne(bitmap, 0f, 0f, bitmap.Width, bitmap.Height, alpha / 100f);
        }
        catch (Exception ex)
        {
            // Errors are logged with the image dictionary's value and not rethrown, so one bad
            // image does not stop the page.
            Log.__n8b9794607bbcacfe485db95b(ex, "Failed to draw image {DictionaryStream}", new object[] { ((PdfDictionary)hdl.__nc1f2b4b3c8d9f1c2cb5cc969).__naa52cd823b66ae2f51565341() });
        }
        finally
        {
            // Only images that no cache holds are disposed here.
            if (!shared && image != null)
                image.Dispose();
        }
    }

    /// <summary>
    /// Both line ends share one cap. The stroke width doubles as the dash multiplier, because GDI+
    /// measures dash lengths in widths. A null dash result leaves the pen's existing pattern in
    /// place.
    /// </summary>
    private void StrokePath(Pen pen, __ndee2b1549702ff763192f979 settings, Matrix baseCtm)
    {
        pen.Width = (float)settings.__naa52cd823b66ae2f51565341;
        pen.StartCap = GetLineCap(settings.__n02b12c6625d8eb937a299901);
        pen.EndCap = pen.StartCap;
        pen.LineJoin = GetLineJoin(settings.__n8b9794607bbcacfe485db95b);
        pen.DashOffset = (float)settings.__n54f6c2c8befae0d0c8ac7725.__n02b12c6625d8eb937a299901;

        float[] dash = GetDashArray(settings.__n54f6c2c8befae0d0c8ac7725.__naa52cd823b66ae2f51565341, settings.__naa52cd823b66ae2f51565341, baseCtm);
        if (dash != null)
            pen.DashPattern = dash;
    }

    private void FillPath(GraphicsPath path, PdfPaintInfo paint, PdfPatternObject fillPattern, int alpha, PdfFillMode fillMode)
    {
        if (paint != null && paint.__n02b12c6625d8eb937a299901 != null && paint.__n02b12c6625d8eb937a299901.__nf1591e394a918bc6d9b0b9e5)
            return;

        // The cast assumes PdfFillMode values match GDI FillMode.
        path.FillMode = (FillMode)fillMode;
        // A color without a pattern fills with a solid brush; with neither, a warning is logged
        // and nothing is drawn.
        if (paint != null && fillPattern == null)
        {
            using (var brush = new SolidBrush(GdiHelper.gc(paint, alpha)))
                deviceState.mz(brush, path);

            return;
        }

        if (fillPattern == null)
        {
            Log.__n216a6bbd2653609466e44d1a("Have no color or pattern to fill the path.", new object[0]);
            return;
        }

        // The pushed blend snapshot is popped in finally, on every return path, which matches the
        // clip intersection made next.
        __ndaac1b6f8f58c5d647113772();
        try
        {
            deviceState.mx(path, CombineMode.Intersect);

            var pattern = fillPattern as PdfSolidPaintSource;
            if (pattern != null)
            {
                // Both pattern kinds run under ApplyPatternScaling with the pattern's matrix, so
                // their content is placed from ctm rather than from the current device transform.
                ApplyPatternScaling(((PdfPatternObject)pattern).__n42dc869db5c3559c5d8cc69d, () => Fill(pattern, paint));
                return;
            }

            var shadingPattern = fillPattern as PdfShadingPattern;
            if (shadingPattern != null)
            {
                var shading = shadingPattern.__nd3bff2f46df9d97c71c9e1e2;
                if (shading != null)
                    ApplyPatternScaling(((PdfPatternObject)shadingPattern).__n42dc869db5c3559c5d8cc69d, () => __n0415a61bd5cdafebbe015e79(shading));
                return;
            }

            Log.__nbd7333b06d436e7cae2560e0("{Dictionary} specifies unsupported pattern type.", (PdfDictionary)fillPattern.__nf939d209cfac8eb27d06f2b6, new object[0]);
        }
        finally
        {
            __n1abfdd3667bf3ca3e4d6adbf();
        }
    }

    private void DrawPath(GraphicsPath path, PdfPaintInfo strokeColor, PdfPatternObject strokePattern, int alpha, __ndee2b1549702ff763192f979 settings)
    {
        if (strokeColor != null && strokeColor.__n02b12c6625d8eb937a299901 != null && strokeColor.__n02b12c6625d8eb937a299901.__nf1591e394a918bc6d9b0b9e5)
            return;

        // A color with no pattern strokes directly with a configured pen; a tiling pattern goes to
        // the widening overload below.
        if (strokeColor != null && strokePattern == null)
        {
            using (var pen = new Pen(GdiHelper.gc(strokeColor, alpha)))
            {
                StrokePath(pen, settings, deviceState.ww);
                deviceState.my(pen, path);
            }

            return;
        }

        var ce = strokePattern as PdfSolidPaintSource;
        if (ce != null)
        {
            DrawPath(path, ce, strokeColor, alpha, settings);
            return;
        }

        if (strokePattern == null)
        {
            Log.__n216a6bbd2653609466e44d1a("Have no color or pattern to stroke the path.", new object[0]);
            return;
        }

        Log.__nbd7333b06d436e7cae2560e0("{Dictionary} specifies unsupported pattern type.", (PdfDictionary)strokePattern.__nf939d209cfac8eb27d06f2b6, new object[0]);
    }

    /// <summary>
    /// A pattern stroke is turned into an area: the cloned path is widened by the configured pen
    /// with flatness 0.001, the widened outline becomes the clip, and the tiles are then filled
    /// through it.
    /// </summary>
    private void DrawPath(GraphicsPath path, PdfSolidPaintSource pattern, PdfPaintInfo paint, int alpha, __ndee2b1549702ff763192f979 settings)
    {
        __ndaac1b6f8f58c5d647113772();
        try
        {
            using (var pen = new Pen(GdiHelper.gc(paint, alpha)))
            {
                StrokePath(pen, settings, deviceState.ww);

                using (var temp = (GraphicsPath)path.Clone())
                {
                    try
                    {
                        temp.Widen(pen, deviceState.ww, 0.001f);
                    }
                    catch (OutOfMemoryException ex)
                    {
                        // If Widen throws OutOfMemoryException, the stroke is logged and skipped;
                        // the blend snapshot is still popped in finally.
                        Log.__naa52cd823b66ae2f51565341(ex, "GraphicsPath.Widen thrown OutOfMemoryException.", new object[0]);
                        return;
                    }

                    using (new PainterScope(this, false))
                    {
                        // deviceState.mu is called with null before clipping to the widened
                        // outline.
                        deviceState.mu(null);
                        deviceState.mx(temp, CombineMode.Intersect);
                        ApplyPatternScaling(((PdfPatternObject)pattern).__n42dc869db5c3559c5d8cc69d, () => Fill(pattern, paint));
                    }
                }
            }
        }
        finally
        {
            __n1abfdd3667bf3ca3e4d6adbf();
        }
    }

    private void ApplyPatternScaling(PdfMatrix @do, Action action)
    {
        // ctm is turned into a GDI Matrix for deviceState.mu, and that Matrix is disposed right
        // after the call.
        using (var clip = MatrixConverter.uh(ctm))
            deviceState.mu(clip);

        // ctm is saved because the pattern matrix is multiplied into it below, and the finally
        // block puts it back, so the pattern's matrix does not leak into later operations.
        var vt = ctm;
        try
        {
            __n8485bc9f7c06e2699641bbc4(@do, skipDirtyUpdate: false);

            // Under a Pixel page unit, UnitConverter.kr is applied to (1, 1) for
            // GraphicsUnit.Point at the renderer's DPI, and the results go to mr.
            if (deviceState.wr == GraphicsUnit.Pixel)
            {
                var s = new UnitConverter(GraphicsUnit.Point, DpiX, DpiY);

                float h = 1;
                float v = 1;
                s.kr(ref h, ref v);
                deviceState.mr(h, v);
            }

            action();
        }
        finally
        {
            ctm = vt;
        }
    }

    private void Fill(PdfSolidPaintSource pattern, PdfPaintInfo paint)
    {
        // The paint is given to the builder twice, once with true and once with false. The
        // pattern's content is then rendered into a collector that yields ctx, a target that can
        // be replayed. ctx also fills tileFlag, which decides whether crisp rendering is needed.
        var collector = new PdfTileCollector();
        var builder = new PdfTilingPatternBuilder();
        builder.__n5af0acca57065538ce20fc86(paint, true);
        builder.__n5af0acca57065538ce20fc86(paint, false);

        PdfTilePattern tilePattern = pattern.__n5af0acca57065538ce20fc86().__n216a6bbd2653609466e44d1a(builder);
        var target = new PdfRenderTarget();
        PdfShadingRenderer.__nd3bff2f46df9d97c71c9e1e2(document, tilePattern, collector, target, default(__n2d32bcbe0a734b870e0fcb14));

        PdfTileTarget ctx = collector.__nd3bff2f46df9d97c71c9e1e2();

        var tileFlag = new PdfTileFlag();
        ctx.__nd3bff2f46df9d97c71c9e1e2(tileFlag);
        bool preserveCrispRender = tileFlag.__nd3bff2f46df9d97c71c9e1e2();

        var grid = new PdfTileGrid(pattern.__nc1f2b4b3c8d9f1c2cb5cc969, pattern.__n9c9f2ae96c0bbc0f4f78bd46, pattern.__nbc07fdc0d074166add6118ab, pattern.__nac604c3ff41ee254e6d5d064);
        RectangleF area = deviceState.wy;
        // The tile grid is laid over the rectangle deviceState.wy to get the range of tiles that
        // must be drawn.
        PdfTileRange outer = grid.__nd3bff2f46df9d97c71c9e1e2(new PdfRectangle(area.X, area.Y, area.Width, area.Height));
        // Tiles are drawn directly when the PdfGeometry test on the pattern matrix holds, when the
        // range's count member is below 25, when the product of the two pattern size values is
        // above 2500 (for example 60 × 50 = 3000), or when crisp rendering is requested. Otherwise
        // one tile is rendered into a bitmap and stamped.
        if (PdfGeometry.__nbd7333b06d436e7cae2560e0(((PdfPatternObject)pattern).__n42dc869db5c3559c5d8cc69d) || outer.__n54f6c2c8befae0d0c8ac7725 < 25
            || pattern.__nc1f2b4b3c8d9f1c2cb5cc969 * pattern.__n9c9f2ae96c0bbc0f4f78bd46 > 50 * 50
            || preserveCrispRender)
        {
            // for small backing bitmaps use simple approach to maintain crisp rendering
            Fill(pattern, outer, ctx, preserveCrispRender);
        }
        else
        {
            Parallelize(pattern, outer, ctx);
        }
    }

    private void Fill(PdfSolidPaintSource pattern, PdfTileRange tileRange, PdfTileTarget ctx, bool preserveCrispRender)
    {
        // Crisp tiles switch ws to None before the snapshot is taken, so each restore keeps that
        // setting.
        if (preserveCrispRender)
            deviceState.ws = SmoothingMode.None;

        GraphicsStateSnapshot origin = SaveDrawingState();

        float tw = (float)pattern.__nbc07fdc0d074166add6118ab;
        float th = (float)pattern.__nac604c3ff41ee254e6d5d064;

        int h = tileRange.__n8b9794607bbcacfe485db95b - tileRange.__n02b12c6625d8eb937a299901 + 1;
        // The column rectangle spans all rows of the range. Example: tw = 10, th = 20 and rows 2
        // through 4 give h = 3 and the rectangle (j × 10, 40, 10, 60).
        var rc = new RectangleF(0, tileRange.__n02b12c6625d8eb937a299901 * th, tw, h * th);

        for (int j = tileRange.__n216a6bbd2653609466e44d1a; j <= tileRange.__naa52cd823b66ae2f51565341; ++j)
        {
            rc.X = j * tw;
            // A column whose rectangle does not overlap the region from wx is skipped whole. The
            // region is disposed when the using block ends.
            using (var clip = deviceState.wx)
            {
                clip.Intersect(rc);
                if (clip.IsEmpty(deviceState.wo))
                    continue;
            }

            for (int k = tileRange.__n02b12c6625d8eb937a299901; k <= tileRange.__n8b9794607bbcacfe485db95b; ++k)
            {
                // Blend snapshots pushed while ctx replays, and not popped by it, are popped here
                // so that the stack returns to its depth before the tile.
                int we = blendStates.Count;

                deviceState.ms(j * tw, k * th);
                ctx.__nd3bff2f46df9d97c71c9e1e2(this);

                while (blendStates.Count > we)
                    __n1abfdd3667bf3ca3e4d6adbf();

                // Restoring origin after each tile undoes the offset passed to ms, so each tile
                // starts from the same transform.
                RestoreDrawingState(origin);
            }
        }

        origin.di.Dispose();
    }

    private void Parallelize(PdfSolidPaintSource pattern, PdfTileRange patternTiles, PdfTileTarget ctx)
    {
        // The absolute diagonal of the pattern matrix gives the tile bitmap scale; rotation or
        // shear terms are not used.
        double w = Math.Abs(((PdfPatternObject)pattern).__n42dc869db5c3559c5d8cc69d.M11);
        double h = Math.Abs(((PdfPatternObject)pattern).__n42dc869db5c3559c5d8cc69d.M22);

        double width = pattern.__nc1f2b4b3c8d9f1c2cb5cc969 + 1;
        double height = pattern.__n9c9f2ae96c0bbc0f4f78bd46 + 1;
        var size = new PdfSize(width * w, height * h);

        // Example: size values 40 and 30 with M11 = 2 and M22 = -2 give an 82×62 bitmap, later
        // drawn into 41×31. Each side is at least 1 pixel.
        int bitmapWidth = Math.Max((int)size.Width, 1);
        int bitmapHeight = Math.Max((int)size.Height, 1);

        using (var tile = new Bitmap(bitmapWidth, bitmapHeight, PixelFormat.Format32bppArgb))
        {
            // At 72 DPI with PageUnit Point, one point equals one bitmap pixel.
            tile.SetResolution(72, 72);
            using (var tileGr = Graphics.FromImage(tile))
            {
                tileGr.SmoothingMode = SmoothingMode.HighQuality;
                tileGr.PageUnit = GraphicsUnit.Point;

                // The nested renderer shares the document and the knockout setting. It renders the
                // tile once, and the bitmap is then stamped for every cell of the range.
                using (var gdi = new PdfGraphicsRenderer(document, tileGr, tile, knockout))
                {
                    gdi.deviceState.mr((float)w, (float)h);
                    ctx.__nd3bff2f46df9d97c71c9e1e2(gdi);

                    GraphicsStateSnapshot origin = SaveDrawingState();

                    float tw = (float)pattern.__nbc07fdc0d074166add6118ab;
                    float th = (float)pattern.__nac604c3ff41ee254e6d5d064;

                    for (int j = patternTiles.__n216a6bbd2653609466e44d1a; j <= patternTiles.__naa52cd823b66ae2f51565341; ++j)
                    {
                        for (int k = patternTiles.__n02b12c6625d8eb937a299901; k <= patternTiles.__n8b9794607bbcacfe485db95b; ++k)
                        {
                            deviceState.ms(j * tw, k * th);

                            deviceState.nd(tile, 0f, 0f, (float)width, (float)height);

                            RestoreDrawingState(origin);
                        }
                    }

                    origin.di.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Gets the decoded image.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <param name="shared">if set to <c>true</c> returned image is part of cache and should not be disposed.</param>
    /// <returns>Decoded image.</returns>
    private ImageSource GetImage(PdfImageObject image, out bool shared)
    {
        // The lookup order is: pageCache by id; then, only for id -1, imageCache keyed by the
        // image object; otherwise the image is decoded. Example: id 7 with no pageCache is decoded
        // on every call and returned as unshared, so the caller disposes it.
        int id = ((PdfDictionary)image.__nc1f2b4b3c8d9f1c2cb5cc969).__nd3bff2f46df9d97c71c9e1e2;
        ImageSource bitmap;
        if (pageCache != null && pageCache.fn(id, out bitmap))
        {
            shared = true;

            return bitmap;
        }

        ImageSource tmp;
        if (id == -1 && imageCache.fn(image, out tmp))
        {
            shared = true;

            return tmp;
        }

        ImageSource result = GdiHelper.gb(document, image, false);
        // A decoded image goes to pageCache when it exists and the id is non-negative, or to
        // imageCache when the id is -1. Any other case is unshared.
        if (pageCache != null && id >= 0)
        {
            pageCache.fo(id, result);
            shared = true;
        }
        else if (id == -1)
        {
            imageCache[image] = result;
            shared = true;
        }
        else
        {
            shared = false;
        }

        return result;
    }

    private PatternRenderState CreatePatternState()
    {
        // Fields are read when the device state calls this factory, so the state reflects the
        // current ctm and page size.
        return new PatternRenderState(document, pageSize, DpiX, DpiY, ctm, knockout);
    }

    #endregion

    private static readonly __n43ed835d8b842400c616ab0a Log = new __n43ed835d8b842400c616ab0a("GraphicsOutput");

    /// <summary>
    /// Pushed and popped in pairs by the save and restore operators; each snapshot's di is disposed
    /// on restore.
    /// </summary>
    private readonly Stack<GraphicsStateSnapshot> graphicsStates;
    /// <summary>
    /// One entry is pushed per blend save, including the one ApplyBaseTransform pushes for the
    /// page.
    /// </summary>
    private readonly Stack<BlendStateSnapshot> blendStates;
    /// <summary>
    /// May contain null scopes; visibility is computed over every entry.
    /// </summary>
    private readonly Stack<PdfClipScope> clipStates;

    private PdfDocumentHandle document;

    private GraphicsDeviceState deviceState;

    private readonly Cache<PdfImageObject> imageCache;
    private readonly ShadingRenderer shadingRenderer;
    private PdfSize pageSize;
    private Cache<int> pageCache;
    /// <summary>
    /// The PDF-space matrix, updated by the transform method unless skipDirtyUpdate is set.
    /// ApplyPatternScaling saves and restores it, and it is used to position pattern content.
    /// </summary>
    private PdfMatrix ctm;
    private bool clipped;

    private bool isVisible;
    private bool flag;
    private readonly bool knockout;
}
