/*
 * A run of text in one style that measures how much of itself fits on a line and draws a chosen
 * glyph range. Measure lays out the glyphs once unless CacheLayout is false, skips leading spaces
 * where needed, and asks FindBreak for the last glyph shown and the first glyph of the remainder.
 * Draw uses that cached run, so Measure must come first. Drawing fills an optional background,
 * then the glyphs shifted for sub- or superscript, then underline and strikeout bars.
 */
using System;

using BitMiracle.Quaralix.Pdf;

internal class TextRunSpan : LineItem
{
    private const string Space = " ";
    private readonly DocumentContext document;
    private TextRun run;
    private string text;
    private TextStyleModel style = TextStyleModel.Default;

    public TextRunSpan(DocumentContext document, string text)
    {
        this.document = document;
        Text = text;
    }

    public bool IsEmpty => Text.Length == 0;

    public string Text
    {
        get => text;
        set => text = value;
    }

    public TextStyleModel Style
    {
        get => style;
        set => style = value;
    }

    protected virtual bool CacheLayout => true;

    public void Visit(Action<LayoutNode> action)
    {
    }

    public virtual LineMeasurement Measure(PlacementContext placementContext)
    {
        if (!CacheLayout)
        {
            run = null;
        }

        if (run == null)
        {
            PdfFont font = Style.GetFont();
            double fontSize = Style.GetScaledFontSize();
            TextDirection direction = Style.GetAlignment();
            // Character spacing is scaled by FontSize, which falls back to 16 when unset; a
            // spacing of 0.1 at size 10 gives 1.
            double spacing = Style.GetCharacterSpacing() * Style.FontSize.GetValueOrDefault(16);
            run = TextLayoutHelper.LayoutText(Text, font, fontSize, direction, spacing, document);
        }

        // Vertical extents come from the normal-script form of the style, so sub- and superscript
        // do not change them.
        GetAscentDescent(Style.WithNormalScript(), out double ascent, out double descent);

        int start = placementContext.StartIndex;
        // Leading spaces are skipped only when FirstInLine is set and FirstInBlock is not.
        if (!placementContext.FirstInBlock && placementContext.FirstInLine)
        {
            while (start < run.Count && run[start].Text == Space)
            {
                start++;
            }
        }

        // An empty run, or one with only skipped spaces left, yields a zero-width measurement with
        // no glyph indices.
        if (run.Count == 0 || start == run.Count)
        {
            return new LineMeasurement(0, ascent, descent, Style.GetLineSpacing());
        }

        // IndexAtOffset gives the last glyph that fits in the available width; a value below start
        // means not even one glyph fits, and that is reported as null.
        int end = run.IndexAtOffset(start, placementContext.AvailableSize.Width);
        if (end < start)
        {
            return null;
        }

        (int last, int next)? breakRange = FindBreak(run, start, end, placementContext.FirstInLine);
        if (breakRange == null)
        {
            return null;
        }

        return new LineMeasurement(run.MeasureSpan(start, breakRange.Value.last), ascent, descent, Style.GetLineSpacing(),
            start, breakRange.Value.last, breakRange.Value.next, run.Count - 1);
    }

    public virtual void Draw(RenderContext renderContext)
    {
        // A nonzero opacity on the style's stroke color fills the piece's area at Offset, behind
        // the text.
        PdfColor background = Style.GetStrokeColor(out int backgroundOpacity);
        if (backgroundOpacity != 0)
        {
            var origin = new PdfPoint(0, renderContext.Offset);
            var rect = new PdfRectangle(origin, renderContext.Size);
            renderContext.Canvas.FillRectangle(rect, background, backgroundOpacity);
        }

        if (run == null)
        {
            throw new InvalidOperationException("Inconsistent state of TextBlockSpan");
        }

        double baselineOffset = GetBaselineOffset(Style);
        StyledTextRun styledRun = CreateStyledRun(run, renderContext.StartIndex, renderContext.EndIndex, Style, baselineOffset);
        if (styledRun != null)
        {
            renderContext.Canvas.DrawText(styledRun);
        }

        if (Style.IsUnderline())
        {
            GetUnderlineMetrics(Style.WithNormalScript(), out double position, out double thickness);
            // A superscript underline stays at the normal position; other script positions follow
            // the baseline shift.
            double shift = Style.GetScriptPosition() == ScriptPosition.Superscript ? 0 : baselineOffset;
            DrawLine(renderContext, position + shift, thickness);
        }

        if (Style.IsStrikeout())
        {
            GetStrikeMetrics(Style.WithNormalScript(), out double position, out double thickness);
            thickness *= Style.GetScriptPosition() == ScriptPosition.Normal ? 1 : 0.625;
            DrawLine(renderContext, position + baselineOffset, thickness);
        }
    }

    /// <summary>
    /// Moves the baseline by a fraction of FontSize, which is 12 when unset: +0.1 for subscript and
    /// -0.35 for superscript. At size 20 that gives 2 and -7.
    /// </summary>
    private static double GetBaselineOffset(TextStyleModel style)
    {
        double fontSize = style.FontSize.GetValueOrDefault(12);
        ScriptPosition position = style.GetScriptPosition();

        double factor;
        switch (position)
        {
            case ScriptPosition.Normal:
                factor = 0;
                break;

            case ScriptPosition.Subscript:
                factor = 0.1;
                break;

            case ScriptPosition.Superscript:
                factor = -0.35;
                break;

            default:
                throw new InvalidOperationException(string.Format("Unexpected {0} value: {1}", "FontPosition", position));
        }

        return fontSize * factor;
    }

    private static double ToUserSpace(double value, PdfMatrix matrix, double fontSize)
    {
        FontLineMetrics.TransformPoint(matrix, 0, value * fontSize, out double x, out double y);
        return y;
    }

    private static void GetAscentDescent(TextStyleModel style, out double ascent, out double descent)
    {
        PdfFont font = style.GetFont();
        PdfBox bounds = FontLineMetrics.GetFontBox(font);
        double fontSize = style.GetScaledFontSize();
        PdfMatrix matrix = font.TransformationMatrix;
        // The larger of the font's ascent and its box top, and the smaller of its descent and box
        // bottom, are mapped through the font matrix and negated.
        ascent = -ToUserSpace(Math.Max(font.Ascent, bounds.Top), matrix, fontSize);
        descent = -ToUserSpace(Math.Min(font.Descent, bounds.Bottom), matrix, fontSize);
    }

    private static void GetUnderlineMetrics(TextStyleModel style, out double position, out double thickness)
    {
        GetLineMetrics(style, FontLineMetrics.GetUnderlineMetrics, size => size * 0.1, out position, out thickness);
    }

    private static void GetStrikeMetrics(TextStyleModel style, out double position, out double thickness)
    {
        GetLineMetrics(style, FontLineMetrics.GetStrikeoutMetrics, size => size / 3, out position, out thickness);
    }

    private static void GetLineMetrics(TextStyleModel style, MetricsGetter getter, Func<double, double> defaultPosition,
        out double position, out double thickness)
    {
        PdfFont font = style.GetFont();
        double fontSize = style.GetScaledFontSize();
        // Defaults apply when the font gives no metrics: at size 12 the underline sits at -1.2 and
        // the strikeout at -4, both 0.6 thick.
        position = -defaultPosition.Invoke(fontSize);
        thickness = fontSize * 0.05;

        getter(font, out double? fontPosition, out double? fontThickness);
        // The font's values are used only when both are present; a font thickness close to zero
        // keeps the default thickness.
        if (fontPosition == null || fontThickness == null)
        {
            return;
        }

        PdfMatrix matrix = font.TransformationMatrix;
        position = -ToUserSpace(fontPosition.Value, matrix, fontSize);
        if (!FontLineMetrics.AreClose(fontThickness.Value, 0))
        {
            thickness = ToUserSpace(fontThickness.Value, matrix, fontSize);
        }
    }

    private static StyledTextRun CreateStyledRun(TextRun run, int start, int end, TextStyleModel style, double baselineOffset)
    {
        if (run.Count == 0)
        {
            return null;
        }

        if (start > end)
        {
            return null;
        }

        var glyphs = new (string, double)[end - start + 1];
        for (int i = start; i <= end; i++)
        {
            glyphs[i - start] = (run[i].Text, run[i].Offset);
        }

        PdfFont font = style.GetFont();
        double fontSize = style.GetScaledFontSize();
        PdfColor color = style.GetFillColor(out int opacity);
        // The origin's x cancels the anchor glyph's offset, so that glyph is drawn at x 0. The
        // anchor is the start glyph for a forward run and the end glyph otherwise.
        int anchor = run.IsForward ? start : end;
        var origin = new PdfPoint(-run[anchor].Offset, baselineOffset);
        return new StyledTextRun(glyphs, font, fontSize, origin, color, opacity);
    }

    private (int last, int next)? FindBreak(TextRun run, int start, int end, bool forceBreak)
    {
        // When end is the run's last glyph, the whole rest fits, and last and next are both end.
        if (end == run.Count - 1)
        {
            return (end, end);
        }

        // With kerning set, breaks may fall at any glyph.
        if (Style.IsKerning())
        {
            return (end, end + 1);
        }

        // A word that ends exactly at end and is followed by a space breaks there and skips that
        // space. In "ab cd" with end 1, last is 1 and next is 3.
        if (run[end].Text != Space && run[end + 1].Text == Space)
        {
            return (end, end + 2);
        }

        // Otherwise the scan looks back for a space within the line. In "ab cde" with end 4 it
        // stops at 2, giving last 1 and next 3.
        int i = end;
        for (; i >= start; i--)
        {
            if (run[i].Text == Space)
            {
                break;
            }
        }

        if (i > 1 && i >= start)
        {
            return (i - 1, i + 1);
        }

        // With no usable space, a piece that is first in its line is cut at end anyway; otherwise
        // null reports that no break fits.
        if (!forceBreak)
        {
            return null;
        }

        return (end, end + 1);
    }

    private void DrawLine(RenderContext renderContext, double position, double thickness)
    {
        var rect = new PdfRectangle(0, position, renderContext.Size.Width, thickness);
        PdfColor color = Style.GetFillColor(out int opacity);
        renderContext.Canvas.FillRectangle(rect, color, opacity);
    }

    private delegate void MetricsGetter(PdfFont font, out double? position, out double? thickness);
}
