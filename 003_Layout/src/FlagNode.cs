using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Extends its content to the whole available height (FlagOne) and/or width (FlagTwo).
/// </summary>
internal sealed class FlagNode : LayoutComponentBase
{
    public FlagNode(DocumentContext context)
        : base(context)
    {
    }

    public bool FlagOne { get; set; }

    public bool FlagTwo { get; set; }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        LayoutResult result = ChildNode.Measure(availableSize);
        if (result.RequiresMoreSpace())
            return result;

        return result.WithSize(FlagTwo ? availableSize.Width : result.Width, FlagOne ? availableSize.Height : result.Height);
    }
}
