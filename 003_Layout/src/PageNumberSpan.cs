/*
 * A text piece whose text is recomputed from the anchor registry through Formatter just before
 * each Measure and each Draw; a null result becomes an empty string.
 */
using System;

internal class PageNumberSpan : TextRunSpan
{
    public const string DefaultFormat = "123";

    private Func<AnchorRegistry, string> func = evaluator => DefaultFormat;

    public PageNumberSpan(DocumentContext document)
        : base(document, DefaultFormat)
    {
    }

    public Func<AnchorRegistry, string> Formatter
    {
        get => func;
        set => func = value;
    }

    /// <summary>
    /// With caching off, TextRunSpan.Measure rebuilds the glyphs on every call, because the text
    /// can change between calls.
    /// </summary>
    protected override bool CacheLayout => false;
    public override LineMeasurement Measure(PlacementContext placementContext)
    {
        UpdateText(placementContext.Anchors);
        return base.Measure(placementContext);
    }

    public override void Draw(RenderContext renderContext)
    {
        UpdateText(renderContext.Source);
        base.Draw(renderContext);
    }

    private void UpdateText(AnchorRegistry evaluator)
    {
        Text = Formatter.Invoke(evaluator) ?? string.Empty;
    }
}
