using System;
using System.Drawing;

using ILayerFactory = BitMiracle.Quaralix.Pdf.Internal.IDocument;

/// <summary>
/// Class that provides lower level of GDI graphics rendering functionality
/// </summary>
internal class LayerGraphics
{
    private readonly Graphics canvas;
    private readonly PointF origin;
    private readonly PointF offset;

    public LayerGraphics(Graphics graphics): this(graphics, PointF.Empty, PointF.Empty)
    {
    }

    protected LayerGraphics(Graphics graphics, PointF origin, PointF offset)
    {
        // NOTE: don't check for a null Graphics in the constructor because
        // even garbage graphics (e.g NullGraphics) can be used in this module.
        // However we need to check for nulls in method that want graphics to
        // perform some actions.

        canvas = graphics;
        this.origin = origin;
        this.offset = offset;
    }

    /// <summary>
    /// Gets the <see cref="System.Drawing.Graphics"/>.
    /// </summary>
    /// <value>The <see cref="System.Drawing.Graphics"/>.</value>
    public Graphics Canvas
    {
        get { return canvas; }
    }

    /// <summary>
    /// Gets upper left corner of the bounding box in PDF units.
    /// </summary>
    /// <remarks>
    /// <para>
    /// For normal <see cref="System.Drawing.Graphics"/> (in other words, not a graphics layer) this property will be <see cref="PointF.Empty"/>.
    /// For graphics layer it will be the upper left of the bounding box used to create the graphics layer.
    /// </para>
    /// <para>
    /// Knowing the upper left corner can help to convert between PDF and device coordinate systems.
    /// </para>
    /// <para>
    /// Note that you should not use this property to move graphics origin.
    /// Instead change <see cref="System.Drawing.Graphics.PageUnit"/> or use <see cref="System.Drawing.Graphics.TranslateTransform(float, float)"/>
    /// </para>
    /// </remarks>
    /// <value>Upper left corner of the bounding box in PDF units.</value>
    public PointF Origin
    {
        get { return origin; }
    }

    /// <summary>
    /// Gets upper left corner of the bounding box in device units.
    /// </summary>
    /// <remarks>
    /// Typically this property will be not empty only for graphics layers because they should be
    /// drawn at arbitrary location. 
    /// </remarks>
    /// <value>Upper left corner of the bounding box in device units.</value>
    public PointF Offset
    {
        get { return offset; }
    }

    public static void ResetCanvas(Graphics graphics)
    {
        // The DPI scale is applied after the reset so it becomes the only transform on the
        // surface. Calling this again does not stack scales.
        graphics.ResetTransform();
        GraphicsHelper.ApplyDpiScale(graphics);
    }

    /// <summary>
    /// Clears this <see cref="System.Drawing.Graphics"/> and fills it with specified color.
    /// </summary>
    /// <param name="backgroundColor">The color that background of this <see cref="System.Drawing.Graphics"/> will be filled with.</param>
    /// <remarks>
    /// If <b>backgroundColor</b> is not specified (or is <see cref="System.Drawing.Color.Empty"/>) transparent color will be used.
    /// </remarks>
    public void ClearCanvas(System.Nullable<Color> backgroundColor = null)
    {
        Graphics graphics = Canvas;
        // Canvas may be null because the constructor accepts any graphics, so this returns without
        // drawing.
        if (graphics == null)
            return;

        System.Nullable<Color> color = backgroundColor;
        // A null colour becomes Color.Empty, which has zero alpha, so the surface is cleared to
        // transparent.
        graphics.Clear(color ?? Color.Empty);
    }

    /// <summary>
    /// Sets <see cref="Graphics"/> transformation matrix in device coordinates to identity matrix
    /// and translates origin to the upper left corner of the bounding box.
    /// </summary>
    public void ApplyOffsetTransform()
    {
        Graphics g = Canvas;
        if (g == null)
            return;

        // Reset first so the translation replaces any earlier transform instead of adding to it.
        // Calling this twice gives the same result.
        g.ResetTransform();
        // Offset is in device units and is scaled by the horizontal and vertical DPI separately,
        // so surfaces with non-square pixels get the right shift on each axis.
        g.TranslateTransform(-Offset.X * (float)GraphicsHelper.PixelsToPoints(g.DpiX), -Offset.Y * (float)GraphicsHelper.PixelsToPoints(g.DpiY));
    }

    /// <summary>
    /// Copies special graphics state properties from this graphics to another graphics.
    /// </summary>
    /// <param name="dest">The graphics to copy graphics state to.</param>
    /// <param name="multiplySrcTransform">
    /// if set to <c>true</c> <see cref="System.Drawing.Graphics.Transform"/> of the destination graphics
    /// will be multiplied with transformation matrix of the source graphics.
    /// </param>
    /// <remarks>
    /// <para>
    /// Depending on <b>multiplySrcTransform</b> flag multiplying source transform is equivalent to
    /// following rules:
    /// <list type="bullet">
    /// <item><description>
    ///    If <b>multiplySrcTransform</b> is <c>true</c> 'add' transformation represented by source graphics to
    ///    the point (0,0) in the destination graphics space. This effectively moves the origin to the upper left
    ///    corner of the source graphics.
    /// </description></item>
    /// <item><description>
    ///    If <b>multiplySrcTransform</b> is <c>false</c> default origin of (0,0) is used in the
    ///    destination graphics space.
    /// </description></item>
    /// </list>
    /// </para>
    /// <para>
    /// For drawing to normal (not layered) graphics use <c>LayerGraphics.ResetCanvas(Graphics)</c>
    /// to create source graphics with <c>multiplySrcTransform</c> is <c>true</c> and <see cref="System.Drawing.Graphics.ResetTransform()"/>
    /// followed by <c>LayerGraphics.ResetCanvas(Graphics)</c> to create source graphics with <c>multiplySrcTransform</c> is <c>false</c>.
    /// </para>
    /// </remarks>
    public void CopyStateTo(LayerGraphics dest, bool multiplySrcTransform, ILayerFactory factory)
    {
        // Returns early when source and destination share one Graphics, since applying the offset
        // transform to dest would reset the source's own transform before it is read. dest must
        // not be null.
        if (this == dest || Canvas == dest.Canvas)
            return;

        Graphics destGraphics = dest.Canvas;
        Graphics srcGraphics = Canvas;

        // Order matters: the destination is reset and shifted by its own offset first, then the
        // source offset is added back, and only then the source transform is multiplied in, so
        // source drawing lands relative to the destination's bounding box.
        dest.ApplyOffsetTransform();
        if (multiplySrcTransform)
            destGraphics.TranslateTransform(Offset.X * (float)GraphicsHelper.PixelsToPoints(srcGraphics.DpiX), Offset.Y * (float)GraphicsHelper.PixelsToPoints(srcGraphics.DpiY));

        // Multiplied after the translations, so the source transform is applied in the shifted
        // space and does not replace the offset.
        destGraphics.MultiplyTransform(srcGraphics.Transform);

        // PageUnit is copied after the transform is built. The offset translations were scaled
        // from the DPI alone, without reference to the page unit of either surface.
        destGraphics.PageUnit = srcGraphics.PageUnit;
        destGraphics.SmoothingMode = srcGraphics.SmoothingMode;
        destGraphics.InterpolationMode = srcGraphics.InterpolationMode;
        destGraphics.PixelOffsetMode = srcGraphics.PixelOffsetMode;
        destGraphics.TextRenderingHint = srcGraphics.TextRenderingHint;
        // The clip is copied last, after the transform and page unit, since the region is given in
        // the source's coordinate space.
        destGraphics.Clip = srcGraphics.Clip;
    }
}
