/*
 * Immutable description of one styled piece of text for PdfPageDrawer.DrawText: the text
 * fragments, their horizontal offsets, the baseline origin, the font, the size, the color and the
 * opacity.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using BitMiracle.Quaralix.Pdf;

internal class StyledTextRun
{
    /// <summary>
    /// Each pair is a string and its X offset from the origin; DrawText places every fragment at
    /// Origin.X plus that offset.
    /// </summary>
    private readonly (string, double)[] fragments;
    private readonly PdfPoint origin;
    private readonly PdfFont font;
    private readonly double fontSize;
    private readonly PdfColor color;
    private readonly int opacity;

    public StyledTextRun(
        (string, double)[] fragments,
        PdfFont font,
        double fontSize,
        PdfPoint baseline,
        PdfColor color,
        int opacity)
    {
        this.fragments = fragments;
        this.font = font;
        this.fontSize = fontSize;
        origin = baseline;
        this.color = color;
        this.opacity = opacity;
    }

    public PdfPoint Origin
    {
        get { return origin; }
    }

    public PdfFont Font
    {
        get { return font; }
    }

    public double FontSize
    {
        get { return fontSize; }
    }

    public PdfColor Color
    {
        get { return color; }
    }

    public int Opacity
    {
        get { return opacity; }
    }

    /// <summary>
    /// An empty run makes DrawText return without touching the canvas.
    /// </summary>
    public bool IsEmpty()
    {
        return fragments.Length == 0;
    }

    [SuppressMessage("Design", "CA1024:Use properties where appropriate")]
    public IEnumerable<(string, double)> EnumerateRuns()
    {
        return fragments;
    }
}
