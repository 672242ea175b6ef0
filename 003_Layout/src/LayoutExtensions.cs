/*
 * Fluent builder methods that each create one layout node and install it as the single child of a
 * container through AttachChild. Most of them return the new node, so the next call nests inside
 * it and a chain builds one path down the tree. Methods that return void end the chain.
 * AttachChild refuses to replace any child except the empty placeholder.
 */
using System;
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;

static class LayoutExtensions
{
    /// <summary>
    /// Sets the content (child element) of the passed container.
    /// </summary>
    /// <typeparam name="T0">Type of container.</typeparam>
    /// <param name="self">The container.</param>
    /// <param name="content">The content (child element) of container.</param>
    public static T0 AttachChild<T0>(this ILayoutContainer self, T0 content) where T0 : LayoutNode
    {
        // A null child or an EmptyNode counts as free. Any other child means content was already
        // attached, so a second attach on the same container throws.
        if (self.Child != null && !(self.Child is EmptyNode))
        {
            throw new LayoutException("LayoutContainer can only have a single child element.");
        }

        // When a node is attached to itself, as the margin, flag and alignment helpers do when
        // they reuse an existing node, the child is left unchanged and the node is returned.
        if (self != content)
        {
            self.Child = content;
        }

        return content;
    }

    /// <summary>
    /// Sets the content (child element) of the passed container.
    /// </summary>
    /// <typeparam name="T0">Type of container.</typeparam>
    /// <param name="self">The container.</param>
    /// <param name="contentFunc">The callback that generates content (child element) of container.</param>
    public static void ApplyTo<T0>(this T0 self, Action<ILayoutContainer> contentFunc) where T0 : ILayoutContainer
    {
        // The callback writes into a new ContainerNode, so its own AttachChild calls fill that
        // node and self keeps the container as its only child.
        contentFunc(self.AddEmpty());
    }

    /// <summary>
    /// Sets the content (child element) of the passed container.
    /// </summary>
    /// <typeparam name="T0">Type of container.</typeparam>
    /// <param name="self">The container.</param>
    /// <param name="contentFunc">The callback that generates content (child element) of container.</param>
    public static ILayoutContainer Transform<T0>(this T0 self, Func<ILayoutContainer, ILayoutContainer> contentFunc) where T0 : ILayoutContainer
    {
        // Example: self receives empty container A; the callback may wrap A and return B; B then
        // receives empty container C, which is returned so later calls nest after what the
        // callback built.
        return contentFunc(self.AddEmpty()).AddEmpty();
    }

    public static ILayoutContainer WithAspectRatio(this ILayoutContainer self, double ratio, AspectRatioMode mode)
    {
        return self.AttachChild(new AspectRatioNode(self.Context, ratio, mode));
    }

    /// <summary>
    /// Transparency defaults to 100 when omitted.
    /// </summary>
    public static ILayoutContainer WithColor(this ILayoutContainer self, PdfColor color, int transparency = 100)
    {
        return self.AttachChild(new ColorNode(self.Context, color, transparency));
    }

    public static ILayoutContainer AddBlockOne(this ILayoutContainer self)
    {
        return self.AttachChild(new BlockOneNode(self.Context));
    }

    public static ILayoutContainer AddBlockTwo(this ILayoutContainer self)
    {
        return self.AttachChild(new BlockTwoNode(self.Context));
    }

    public static ILayoutContainer AddBlockThree(this ILayoutContainer self)
    {
        return self.AttachChild(new BlockThreeNode(self.Context));
    }

    /// <summary>
    /// Omitting the argument gives a DPI of 150.
    /// </summary>
    public static ILayoutContainer WithDpi(this ILayoutContainer self, double dpi = 150)
    {
        return self.AttachChild(new DpiNode(self.Context, dpi));
    }

    public static void AddDeferred(this ILayoutContainer self)
    {
        // DeferredNode is built without the document context, and nothing can be chained after it.
        self.AttachChild(new DeferredNode());
    }

    public static ILayoutContainer AddEmpty(this ILayoutContainer self)
    {
        return self.AttachChild(new ContainerNode(self.Context));
    }

    public static ILayoutContainer AddImage(this ILayoutContainer self, Uri link)
    {
        return self.AttachChild(new UriNode(self.Context, link));
    }

    public static ILayoutContainer AddText(this ILayoutContainer self, string destination)
    {
        return self.AttachChild(new TextNode(self.Context, destination));
    }

    public static ILayoutContainer AddTextRun(this ILayoutContainer self, string localDestination)
    {
        return self.AttachChild(new TextRunNode(self.Context, localDestination));
    }

    public static ILayoutContainer OrEmpty(this ILayoutContainer self, bool condition)
    {
        // When the condition is false, a detached ContainerNode is returned: calls chained on it
        // build a subtree that is never attached to self.
        if (!condition)
        {
            var c = new ContainerNode(self.Context);
            return c;
        }

        return self;
    }

    public static void AddHandler(this ILayoutContainer self, ElementRule content)
    {
        // Like AddDeferred, this ends the chain and passes no context to the node.
        self.AttachChild(new HandlerNode(content));
    }

    public static ILayoutContainer AddSpacer(this ILayoutContainer self)
    {
        return self.AttachChild(new SpacerNode(self.Context));
    }

    public static ILayoutContainer AddPageBreak(this ILayoutContainer self)
    {
        return self.AttachChild(new PageBreakNode(self.Context));
    }

    public static ILayoutContainer WithTextStyle(this ILayoutContainer self, TextStyleModel textStyle)
    {
        // The style must belong to this container's document context. A foreign style is rejected
        // before any node is attached.
        if (!textStyle.IsValidFor(self.Context))
            throw new ArgumentException("The specified object is from another document and can not be used in this document.", nameof(textStyle));

        return self.AttachChild(new TextStyleNode(self.Context, textStyle));
    }

    public static ILayoutContainer WithTextStyleFrom(this ILayoutContainer self, Func<TypographyModel, TextStyleModel> handler)
    {
        DocumentContext context = self.Context;
        // The factory receives the document's Decorations, and its result is checked the same way
        // as in WithTextStyle.
        TextStyleModel textStyle = handler(context.Decorations);
        if (!textStyle.IsValidFor(context))
            throw new ArgumentException("The specified object is from another document and can not be used in this document.", nameof(handler));

        return self.AttachChild(new TextStyleNode(context, textStyle));
    }

    public static ILayoutContainer AddSeparator(this ILayoutContainer self)
    {
        return self.AttachChild(new SeparatorNode(self.Context));
    }

    public static ILayoutContainer AddRule(this ILayoutContainer self)
    {
        return self.AttachChild(new RuleNode(self.Context));
    }
}
