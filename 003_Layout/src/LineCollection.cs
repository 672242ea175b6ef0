using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// The extent of a line of measured pieces relative to its baseline, with y growing downward: Top
/// (above the baseline, negative) and Bottom, widened to the line height, and the width of the
/// pieces together.
/// </summary>
internal class LineCollection
{
    private readonly TextLineElement[] _elements;
    private readonly double _maxHeight;
    private readonly double _maxLineHeight;
    private readonly double _top;
    private readonly double _bottom;
    private readonly double _width;

    [SuppressMessage("Performance", "CA1819:Properties should not return arrays")]
    public TextLineElement[] Lines => _elements;
    public double MaxHeight => _maxHeight;
    public double MaxLineHeight => _maxLineHeight;
    public double Top => _top;
    public double Bottom => _bottom;
    public double Width => _width;
    public LineCollection(TextLineElement[] elements)
    {
        _elements = elements;
        double top = double.MaxValue;
        double bottom = double.MinValue;

        foreach (TextLineElement element in elements)
        {
            LineMeasurement m = element.Measurement;
            _maxHeight = Math.Max(_maxHeight, m.Height);
            // Line height is the Height value times the LineHeight factor.
            _maxLineHeight = Math.Max(_maxLineHeight, m.Height * m.LineHeight);
            top = Math.Min(top, m.Ascent);
            bottom = Math.Max(bottom, m.Descent);
            _width = _width + m.Width;
        }

        // The bounds widen by half the gap between the line height and the largest height on each
        // side; for example line height 14 and height 10 add 2 above and below.
        _top = top - (_maxLineHeight - _maxHeight) / 2;
        _bottom = bottom + (_maxLineHeight - _maxHeight) / 2;
    }
}
