using System;

using BitMiracle.Quaralix.Pdf;

/// <summary>
/// Wraps a layout node as a single unsplittable piece of a line.
/// </summary>
internal class ContainerBlock : LineItem
{
    public bool IsEmpty => false;
    public LayoutNode Block
    {
        get => _graphicsControl;
        set => _graphicsControl = value;
    }

    public void Visit(Action<LayoutNode> action)
    {
        action(Block);
    }

    public LineMeasurement Measure(PlacementContext placementContext)
    {
        LayoutResult size = Block.Measure(placementContext.AvailableSize);
        // Returns null when the block cannot be placed in the offered space.
        if (size.RequiresMoreSpace())
        {
            return null;
        }

        int i = placementContext.StartIndex;
        // A complete block ends at its own index, which ends it in the line; a block that goes on
        // moves the next index past it.
        int j = size.IsComplete() ? i : i + 1;
        return new LineMeasurement(size.Width, -size.Height, 0, 1, i, i, j, j);
    }

    public void Draw(RenderContext renderContext)
    {
        double dy = renderContext.Offset;
        // Shifts the canvas to the piece's offset and shifts it back afterwards, so later drawing
        // is unaffected.
        renderContext.Canvas.Translate(0, dy);
        Block.Draw(new PdfSize(renderContext.Size.Width, -dy));
        renderContext.Canvas.Translate(0, -dy);
    }

    private LayoutNode _graphicsControl = EmptyNode.Instance;
}
