/*
 * Snapshot of a Graphics object's interpolation, page unit, pixel offset, smoothing, text hint,
 * transform and clip, kept with the layer dictionary current when it was taken; Restore writes all
 * seven settings back.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using LayerData = BitMiracle.Quaralix.Pdf.Internal.Objects.PdfDictionaryImpl;

internal partial class FullGraphicsState
{
    private readonly LayerData? source;
    private readonly Region? clip;
    private readonly InterpolationMode interpolationMode;
    private readonly GraphicsUnit pageUnit;
    private readonly PixelOffsetMode pixelOffsetMode;
    private readonly SmoothingMode smoothingMode;
    private readonly TextRenderingHint textRenderingHint;
    private readonly Matrix transform;

    public FullGraphicsState(Graphics g, LayerData info)
    {
        interpolationMode = g.InterpolationMode;
        pageUnit = g.PageUnit;
        pixelOffsetMode = g.PixelOffsetMode;
        smoothingMode = g.SmoothingMode;
        textRenderingHint = g.TextRenderingHint;
        transform = g.Transform;
        clip = g.Clip;

        source = info;
    }

    public LayerData Source => source;

    public void Restore(Graphics g)
    {
        g.InterpolationMode = interpolationMode;
        g.PageUnit = pageUnit;
        g.PixelOffsetMode = pixelOffsetMode;
        g.SmoothingMode = smoothingMode;
        g.TextRenderingHint = textRenderingHint;
        // The transform is restored before the clip because GDI+ interprets a clip assigned to
        // Graphics.Clip through the current world transform, so the clip comes back in the same
        // coordinates it was read in.
        g.Transform = transform;
        g.Clip = clip;
    }
}
