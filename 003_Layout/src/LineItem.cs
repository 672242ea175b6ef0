using System;

/// <summary>
/// One piece of a text line: a run of text or an inline element.
/// </summary>
internal interface LineItem
{
    /// <summary>
    /// True when the piece has no content of its own.
    /// </summary>
    bool IsEmpty { get; }

    void Visit(Action<LayoutNode> action);

    /// <summary>
    /// Measures the part of the piece that fits, starting at the context's index; null when
    /// nothing fits.
    /// </summary>
    LineMeasurement Measure(PlacementContext placementContext);

    void Draw(RenderContext renderContext);
}
