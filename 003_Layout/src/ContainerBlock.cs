using System;

using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Wraps a layout node as a single unsplittable piece of a line.
/// </summary>
internal class ContainerBlock : ez
{
    public bool CanSplit => false;
    public LayoutNode Block
    {
        get => _graphicsControl;
        set => _graphicsControl = value;
    }

    public void Visit(Action<LayoutNode> action)
    {
        action(Block);
    }

    public fn Measure(fm placementContext)
    {
        LayoutResult size = Block.Measure(placementContext.bpl);
        // Returns null when the block cannot be placed in the offered space.
        if (size.bcb())
        {
            return null;
        }

        int i = placementContext.bpk;
        // The next index advances past this block unless the measure reports bcd.
        int j = size.bcd() ? i : i + 1;
        return new fn(size.bqz, -size.bra, 0, 1, i, i, j, j);
    }

    public void Draw(RenderContext renderContext)
    {
        double dy = renderContext.Offset;
        // Shifts the canvas to the piece's offset and shifts it back afterwards, so later drawing
        // is unaffected.
        renderContext.Canvas.__n9c9f2ae96c0bbc0f4f78bd46(0, dy);
        Block.Draw(new PdfSize(renderContext.Size.Width, -dy));
        renderContext.Canvas.__n9c9f2ae96c0bbc0f4f78bd46(0, -dy);
    }

    private LayoutNode _graphicsControl = EmptyNode.blf;
}
