/*
 * Base for layout nodes that hold exactly one child and also act as a layout container, so the
 * fluent extension methods can attach content to them. Measuring and drawing are forwarded to the
 * child, which starts as the shared empty node. The LayoutContainer wrapper is created on first
 * use and then reused.
 */
using System;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

abstract partial class LayoutComponentBase : LayoutNode, ILayoutContainer
{
    private LayoutNode child = EmptyNode.Instance;
    private LazyValue<LayoutContainer> lazyContainer;

    protected LayoutComponentBase(DocumentContext documentHandler)
    { 
        Document = documentHandler;
    }

    /// <summary>
    /// A reference to the document model.
    /// </summary>
    public DocumentContext Document { get; }

    /// <summary>
    /// Content of this element.
    /// </summary>
    public LayoutNode ChildNode
    {
        get { return child; }
        set { child = value; }
    }

    LayoutNode ILayoutContainer.Child
    {
        get { return ChildNode; }
        set { ChildNode = value; }
    }

    LayoutContainer ILayoutContainer.Container
    {
        get
        {
            // Even the lazy holder is built only on first access, so a component never used as a
            // container allocates neither.
            if (lazyContainer == null)
            {
                lazyContainer = new LazyValue<LayoutContainer>(CreateContainer);
            }
            
            return lazyContainer.Value;
        }
    }

    DocumentContext ILayoutContainer.Context
    {
        get { return Document; }
    }

    public override void ForEachChild(Action<LayoutNode> handler)
    {
        // The handler receives the child even when it is null or the empty node.
        handler(ChildNode);
    }

    public override void TransformChild(Func<LayoutNode, LayoutNode> replacer)
    {
        ChildNode = replacer(ChildNode);
    }

    public override LayoutResult Measure(PdfSize availableSize)
    {
        // A null child measures as an empty result and draws nothing.
        return ChildNode?.Measure(availableSize) ?? LayoutResult.Empty();
    }

    public override void Draw(PdfSize availableSize)
    {
        ChildNode?.Draw(availableSize);
    }

    private LayoutContainer CreateContainer()
    {
        return new LayoutContainer(this);
    }
}
