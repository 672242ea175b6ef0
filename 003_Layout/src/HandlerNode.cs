/*
 * Calls the rule anew for every Measure and Draw, so the content can change with the available
 * size. Each node it returns gets this node's text style and the same anchors and canvas before it
 * is used.
 */
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Content created by a rule for the space at hand.
/// </summary>
internal sealed class HandlerNode : LayoutNode, FontElement
{
    private readonly ElementRule rule;

    public HandlerNode(ElementRule rule)
    {
        this.rule = rule;
    }

    public TextStyleModel Style { get; set; } = TextStyleModel.Default;

    public override LayoutResult Measure(PdfSize availableSize)
    {
        return Create(availableSize).Measure(availableSize);
    }

    public override void Draw(PdfSize availableSize)
    {
        Create(availableSize).Draw(availableSize);
    }

    private LayoutNode Create(PdfSize availableSize)
    {
        // A null from the rule is treated as empty content.
        LayoutNode node = rule(availableSize) ?? EmptyNode.Instance;
        ElementBuilder.ApplyStyle(node, Style);
        ElementBuilder.AttachPass(node, Anchors, Canvas);
        return node;
    }
}
