using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// The node behind a public <see cref="LayoutElement"/>.
/// </summary>
internal sealed class ElementCore : LayoutComponentBase
{
    private readonly LazyValue<LayoutElement> element;

    public ElementCore(DocumentContext context)
        : base(context)
    {
        element = new LazyValue<LayoutElement>(CreateElement);
    }

    public LayoutElement LayoutElement => element.Value;

    /// <summary>
    /// True when the content fits the size completely; the size it takes is given either way.
    /// </summary>
    public bool TryFit(PdfSize size, out PdfSize actualSize)
    {
        LayoutResult result = Measure(size);
        actualSize = (PdfSize)result;
        return result.IsComplete();
    }

    private LayoutElement CreateElement()
    {
        return new LayoutElement(this);
    }
}
