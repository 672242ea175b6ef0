using System.Collections.Generic;
using BitMiracle.Quaralix.Pdf;

abstract class LayoutNode : ILayoutVisitable
{
    /// <summary>
    /// Does layout.
    /// </summary>
    /// <param name="availableSize">Size of the rectangle where content should be drawn.</param>
    public abstract LayoutResult Measure(PdfSize availableSize);

    /// <summary>
    /// Calls this element's content to arrange itself within the given rectangle.
    /// </summary>
    /// <param name="availableSize">Size of the rectangle where content should be drawn.</param>
    public abstract void Draw(PdfSize availableSize);

    public AnchorRegistry Anchors
    {
        get { return anchors; }
        set { anchors = value; }
    }

    public LayoutStyle Canvas
    {
        get { return canvas; }
        set { canvas = value; }
    }

    public virtual void Prepare()
    {            
    }

    public virtual void TransformChild(System.Func<LayoutNode, LayoutNode> replacer)
    {
    }

    /// <summary>
    /// Enumerates children of this element.
    /// </summary>
    /// <param name="handler">A handler for each child.</param>
    public virtual void ForEachChild(System.Action<LayoutNode> handler)
    {
    }

    /// <summary>
    /// Visits child elements one by one.
    /// </summary>
    /// <param name="processor">The processor method.</param>
    public void VisitAll(System.Action<LayoutNode> processor)
    {
        var queue = new Queue<LayoutNode>();
        queue.Enqueue(this);

        while (queue.Count > 0)
        {
            LayoutNode item = queue.Dequeue();
            // Children are queued before the processor runs, so replacing children inside the
            // processor does not change this walk; order is breadth first.
            item.ForEachChild(queue.Enqueue);

            processor(item);
        }
    }

    /// <summary>
    /// Each node starts with its own registry; callers that want a shared one must assign it.
    /// </summary>
    private AnchorRegistry anchors = new AnchorRegistry();
    private LayoutStyle canvas = DefaultStyles.Instance;
}
