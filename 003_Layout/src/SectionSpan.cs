/// <summary>
/// A text piece that, when drawn, registers a pending link named SectionName over its whole Size,
/// shifted by Offset, and then draws its text through TextRunSpan.
/// </summary>
internal class SectionSpan : TextRunSpan
{
    private string sectionName;

    public SectionSpan(DocumentContext document, string str, string name)
        : base(document, str)
    {
        SectionName = name;
    }

    public string SectionName
    {
        get => sectionName;
        set => sectionName = value;
    }

    public override void Draw(RenderContext renderContext)
    {
        double dy = renderContext.Offset;
        renderContext.Canvas.Translate(0, dy);
        renderContext.Canvas.AddPendingLink(SectionName, renderContext.Size);
        renderContext.Canvas.Translate(0, -dy);
        base.Draw(renderContext);
    }
}
