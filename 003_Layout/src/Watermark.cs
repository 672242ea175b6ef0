using System.Text;
using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Collects the debug trace of the current page: every traced node with the space it was offered
/// and what its measure returned.
/// </summary>
internal sealed class Watermark
{
    private readonly StringBuilder trace = new StringBuilder();
    private int page;

    public void StartPage()
    {
        page++;
        trace.Clear();
    }

    public void Record(LayoutNode node, PdfSize availableSize, LayoutResult result)
    {
        trace.Append("Page ").Append(page).Append(": ").Append(node.GetType().Name)
            .Append(" in ").Append(availableSize.Width.ToString("0.##")).Append('x').Append(availableSize.Height.ToString("0.##"))
            .Append(" -> ").Append(result.ToString()).AppendLine();
    }

    public string GetTrace()
    {
        return trace.ToString();
    }
}
