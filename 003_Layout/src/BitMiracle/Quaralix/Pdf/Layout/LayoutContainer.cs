using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace BitMiracle.Quaralix.Pdf.Layout;

/// <summary>
/// Represents a collection of settings for an element.
/// </summary>
/// <remarks>
/// It provides various options to specify items arrangement. User provides options and layout logic works automatically.
/// </remarks>
public class LayoutContainer
{
    /// <summary>
    /// Each container wraps one node; most methods wrap it in a new node and return that node's
    /// container, so settings apply to nested content.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Performance.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal readonly ILayoutContainer layoutRoot;

    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:Elements should be documented", Justification = "Reviewed.")]
    internal LayoutContainer(ILayoutContainer element)
    {
        layoutRoot = element;
    }

    /// <summary>
    /// Aligns content to the left.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignLeft()
    {
        // Alignment returns a new nested container, so content must be added to the returned
        // container, not to this one.
        return TextAlignExtensions.AlignLeft(layoutRoot).Container;
    }

    /// <summary>
    /// Aligns content to the center.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignCenter()
    {
        return TextAlignExtensions.AlignCenter(layoutRoot).Container;
    }

    /// <summary>
    /// Aligns content to the right.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignRight()
    {
        return TextAlignExtensions.AlignRight(layoutRoot).Container;
    }

    /// <summary>
    /// Aligns content to the top.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignTop()
    {
        return TextAlignExtensions.AlignTop(layoutRoot).Container;
    }

    /// <summary>
    /// Aligns content to the middle.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignMiddle()
    {
        return TextAlignExtensions.AlignMiddle(layoutRoot).Container;
    }

    /// <summary>
    /// Aligns content to the bottom.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer AlignBottom()
    {
        return TextAlignExtensions.AlignBottom(layoutRoot).Container;
    }

    /// <summary>
    /// Sets a size of the element which will designate forcing aspect ratio.
    /// </summary>
    /// <param name="ratio">The aspect ratio is the ratio of an element's width to its height.</param>
    /// <param name="option">One of the aspect ratio handling options.</param>
    /// <returns>The container for the nested content.</returns>
    /// <remarks>
    /// CSS role for the container: <c>aspect-ratio</c>.
    /// </remarks>
    public LayoutContainer AspectRatio(double ratio, AspectRatioMode option = AspectRatioMode.FitArea)
    {
        // The ratio is width divided by height, so 2 means twice as wide as tall; the value is
        // passed on without checks here.
        return LayoutExtensions.WithAspectRatio(layoutRoot, ratio, option).Container;
    }

    /// <summary>
    /// Specifies background color.
    /// </summary>
    /// <param name="color">The background color.</param>
    /// <param name="opacity">The opacity in percents.</param>
    /// <returns>The container for the nested content.</returns>
    /// <remarks>
    /// CSS role for the container: <c>background</c>.
    /// </remarks>
    public LayoutContainer Background(PdfColor color, int opacity = 100)
    {
        Guard.NotNull(color, nameof(color));
        // The color is checked here rather than further down; opacity is passed through unchecked.
        return LayoutExtensions.WithColor(layoutRoot, color, opacity).Container;
    }

    /// <summary>
    /// Specifies border of the content.
    /// </summary>
    /// <param name="handler">The handler invoked for customizing of border's appearance.</param>
    /// <returns>The container for the nested content.</returns>
    /// <remarks>
    /// CSS roles for the container: <c>border</c> and <c>padding</c>.
    /// </remarks>
    public LayoutContainer Border(Action<Border> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler gets a Border bound to the new spacing node's settings, so it sets both
        // border and padding.
        return SpacingExtensions.WithSpacing(layoutRoot, (c) => handler(c.Appearance)).Container;
    }

    /// <summary>
    /// Creates a column element.
    /// </summary>
    /// <param name="handler">The handler invoked for columns.</param>
    public void Column(Action<Column> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // This ends the chain: a column fills this container and nothing is returned.
        ScopedExtensions.Configure(layoutRoot, (c) => handler(c.Element));
    }

    /// <summary>
    /// Creates elements within a row.
    /// </summary>
    /// <param name="handler">The handler invoked for row.</param>
    public void Row(Action<Row> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // Rows are built through the handler and, like columns, return nothing.
        RowOps.AddRow(layoutRoot, (c) => handler(c.Element));
    }

    /// <summary>
    /// Places a generic component within a layout container.
    /// </summary>
    /// <param name="handler">The handler invoked for a component's container.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="handler"/> is null.
    /// </exception>
    public void Component(Action<LayoutContainer> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler fills an empty child that is attached to this container.
        handler(LayoutExtensions.AddEmpty(layoutRoot).Container);
    }

    /// <summary>
    /// Renders a component within a layout container.
    /// </summary>
    /// <param name="component">The component which generates content.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="component"/> is null.
    /// </exception>
    public void Component(ILayoutComponent component)
    {
        Guard.NotNull(component, nameof(component));
        // The component is attached as it is, and the layout calls it later to produce content.
        LayoutComponentExtensions.AddLayoutComponent(layoutRoot, component);
    }

    /// <summary>
    /// Renders a <see cref="LayoutElement"/> within a container.
    /// </summary>
    /// <param name="element">The element to render.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="element"/> is null.
    /// </exception>
    public void Element(LayoutElement element)
    {
        Guard.NotNull(element, nameof(element));
        // The element's core node is attached directly, so the same element should not be attached
        // twice.
        LayoutExtensions.AttachChild(layoutRoot, element.LayoutCore);
    }

    /// <summary>
    /// Custom layout providing our own model.
    /// </summary>
    /// <param name="handler">The handler.</param>
    /// <returns>The container for the nested content.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="handler"/> is null.
    /// </exception>
    public LayoutContainer Container(Func<LayoutContainer, LayoutContainer> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler must return a container; the root node of the returned container becomes the
        // nested content.
        return LayoutExtensions.Transform<ILayoutContainer>(layoutRoot, (c) => handler(c.Container).layoutRoot).Container;
    }

    /// <summary>
    /// Enables rendering content in <see cref="LayoutDirection.LeftToRight"/> direction.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ContentFromLeftToRight()
    {
        // Only the direction is set; alignment and other settings are not changed.
        return ModeExtensions.WithDefaultKind(layoutRoot).Container;
    }

    /// <summary>
    /// Enables rendering content in <see cref="LayoutDirection.RightToLeft"/> direction.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ContentFromRightToLeft()
    {
        return ModeExtensions.WithAlternateKind(layoutRoot).Container;
    }

    /// <summary>
    /// Specifies text style.
    /// </summary>
    /// <param name="textStyle">The text style which will be applied to descendant containers.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer TextStyle(TextStyle textStyle)
    {
        Guard.NotNull(textStyle, nameof(textStyle));
        // The style applies to descendant containers through the new node.
        return LayoutExtensions.WithTextStyle(layoutRoot, textStyle.State).Container;
    }

    /// <summary>
    /// Specifies text style.
    /// </summary>
    /// <param name="provider">The text style provider.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer TextStyle(Func<Typography, TextStyle> provider)
    {
        Guard.NotNull(provider, nameof(provider));
        // The provider receives the current typography while the layout runs, so it can build its
        // style from that typography.
        return LayoutExtensions.WithTextStyleFrom(layoutRoot, (t) => provider(t.RawTypography).State).Container;
    }

    /// <summary>
    /// Rotates the content to the left.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer RotateLeft()
    {
        return RotationOps.RotateLeft(layoutRoot).Container;
    }

    /// <summary>
    /// Rotates the content to the right.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer RotateRight()
    {
        return RotationOps.RotateRight(layoutRoot).Container;
    }

    /// <summary>
    /// Rotates the content by the specified angle.
    /// </summary>
    /// <param name="angle">The rotation angle.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Rotate(double angle)
    {
        // The angle is passed on unchanged; the unit is whatever the rotation code expects.
        return RotationOps.Rotate(layoutRoot, angle).Container;
    }

    /// <summary>
    /// Scales the content on its width and height.
    /// </summary>
    /// <param name="value">The multiplier.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Scale(double value)
    {
        // One multiplier scales both axes; for example, 0.5 halves both width and height.
        return ScaleOps.Scale(layoutRoot, value).Container;
    }

    /// <summary>
    /// Scales the content horizontally.
    /// </summary>
    /// <param name="value">The multiplier.</param>
    /// <returns>The container for the nested content.</returns>
    /// <seealso cref="ScaleVertical(double)"/>
    public LayoutContainer ScaleHorizontal(double value)
    {
        return ScaleOps.ScaleHorizontal(layoutRoot, value).Container;
    }

    /// <summary>
    /// Scales the content vertically.
    /// </summary>
    /// <param name="value">The multiplier.</param>
    /// <returns>The container for the nested content.</returns>
    /// <seealso cref="ScaleHorizontal(double)"/>
    public LayoutContainer ScaleVertical(double value)
    {
        return ScaleOps.ScaleVertical(layoutRoot, value).Container;
    }

    /// <summary>
    /// Translates the content on specified deltas.
    /// </summary>
    /// <param name="offsetX">The horizontal translation offset.</param>
    /// <param name="offsetY">The vertical translation offset.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Translate(double offsetX, double offsetY)
    {
        return TranslateOps.Translate(layoutRoot, offsetX, offsetY).Container;
    }

    /// <summary>
    /// Translates the content on specified horizontal delta.
    /// </summary>
    /// <param name="offset">The horizontal translation offset.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer TranslateX(double offset)
    {
        // TranslateX and TranslateY call Translate with zero on the other axis, so TranslateX(10)
        // equals Translate(10, 0).
        return TranslateOps.Translate(layoutRoot, offset, 0).Container;
    }

    /// <summary>
    /// Translates the content on specified vertical delta.
    /// </summary>
    /// <param name="offset">The vertical translation offset.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer TranslateY(double offset)
    {
        return TranslateOps.Translate(layoutRoot, 0, offset).Container;
    }

    /// <summary>
    /// Creates a container with an image content.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <param name="mode">The fit mode.</param>
    public void Image(Image image, ImageContentMode mode = ImageContentMode.FitArea)
    {
        Guard.NotNull(image, nameof(image));
        // The raw image data is attached, so one Image may be reused in several containers.
        ImageOps.AddImage(layoutRoot, image.ImageData, mode);
    }

    /// <summary>
    /// Creates a group of inline elements.
    /// </summary>
    /// <param name="handler">The handler invoked for inline container.</param>
    /// <remarks>
    /// This is something similar to CSS role <c>display: inline</c>.
    /// </remarks>
    public void Inlined(Action<InlineContainer> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler is passed straight on, and the inline container is built inside that call.
        InlineOps.AddInline(layoutRoot, handler);
    }

    /// <summary>
    /// Creates layers to render content into.
    /// </summary>
    /// <param name="handler">A handler.</param>
    public void Layers(Action<LayerContainer> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        LayerOps.AddLayers(layoutRoot, (c) => handler(c.Raw));
    }

    /// <summary>
    /// Creates horizontal line.
    /// </summary>
    /// <param name="thickness">The line thickness in points.</param>
    /// <returns>A line.</returns>
    public Line LineHorizontal(double thickness)
    {
        // The returned Line lets the caller set color and dash pattern after the line is added.
        return LineOps.AddHorizontalLine(layoutRoot, thickness).Line;
    }

    /// <summary>
    /// Creates vertical line.
    /// </summary>
    /// <param name="thickness">The line thickness in points.</param>
    /// <returns>A line.</returns>
    public Line LineVertical(double thickness)
    {
        return LineOps.AddVerticalLine(layoutRoot, thickness).Line;
    }

    /// <summary>
    /// Renders elements if a condition is met.
    /// </summary>
    /// <param name="condition">If <c>true</c> then elements will be rendered.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ShowIf(bool condition)
    {
        // The condition is fixed when the layout is built; changing the variable later has no
        // effect.
        return LayoutExtensions.OrEmpty(layoutRoot, condition).Container;
    }

    /// <summary>
    /// Renders elements once and not on paginated content.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ShowOnce()
    {
        return LayoutExtensions.AddBlockOne(layoutRoot).Container;
    }

    /// <summary>
    /// Skips elements once.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer SkipOnce()
    {
        return LayoutExtensions.AddBlockTwo(layoutRoot).Container;
    }

    /// <summary>
    /// Disables attempts to split elements when they are too big to fit a page.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ShowEntire()
    {
        return LayoutExtensions.AddBlockThree(layoutRoot).Container;
    }

    /// <summary>
    /// Stops the layout if elements can't fit remaining page space.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer StopPaging()
    {
        return LayoutExtensions.AddSeparator(layoutRoot).Container;
    }

    /// <summary>
    /// Sets minimal height for elements.
    /// </summary>
    /// <param name="minHeight">The height which should be vacant after layout to render elements.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer EnsureSpace(double minHeight)
    {
        return LayoutExtensions.WithDpi(layoutRoot, minHeight).Container;
    }

    /// <summary>
    /// Extends containers frame to same as a initial frame.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Extend()
    {
        return FlagExtensions.WithBothFlags(layoutRoot).Container;
    }

    /// <summary>
    /// Extends containers frame vertically to same as a initial frame.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ExtendVertical()
    {
        return FlagExtensions.WithFlagOne(layoutRoot).Container;
    }

    /// <summary>
    /// Extends containers frame horizontally to same as a initial frame.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ExtendHorizontal()
    {
        return FlagExtensions.WithFlagTwo(layoutRoot).Container;
    }

    /// <summary>
    /// Adds padding on all sides of the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Padding(double value)
    {
        return PaddingOps.Padding(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds horizontal padding to the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingHorizontal(double value)
    {
        return PaddingOps.PaddingHorizontal(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds vertical padding to the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingVertical(double value)
    {
        return PaddingOps.PaddingVertical(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds padding to the top side of the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingTop(double value)
    {
        return PaddingOps.PaddingTop(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds padding to the bottom side of the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingBottom(double value)
    {
        return PaddingOps.PaddingBottom(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds padding to the left side of the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingLeft(double value)
    {
        return PaddingOps.PaddingLeft(layoutRoot, value).Container;
    }

    /// <summary>
    /// Adds padding to the right side of the element.
    /// </summary>
    /// <param name="value">The padding in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer PaddingRight(double value)
    {
        return PaddingOps.PaddingRight(layoutRoot, value).Container;
    }

    /// <summary>
    /// Close current page and start a new one.
    /// </summary>
    public void PageBreak()
    {
        // This adds a node and returns nothing, so nothing can be nested under a page break.
        LayoutExtensions.AddDeferred(layoutRoot);
    }

    /// <summary>
    /// Specifies a hyperlink.
    /// </summary>
    /// <param name="url">The destination URL.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Hyperlink(Uri url)
    {
        Guard.NotNull(url, nameof(url));
        return LayoutExtensions.AddImage(layoutRoot, url).Container;
    }

    /// <summary>
    /// Creates a named section.
    /// </summary>
    /// <param name="sectionName">Name is any string value which can be used by <see cref="SectionLink(string)"/> later.</param>
    /// <returns>The container for the nested content.</returns>
    /// <remarks>
    /// Content of a section name isn't rendered.
    /// </remarks>
    /// <seealso cref="SectionLink(string)"/>
    public LayoutContainer Section(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        // The section name becomes a target that SectionLink and GetSectionPageNumber can look up;
        // it is not drawn.
        return LayoutExtensions.AddText(layoutRoot, sectionName).Container;
    }

    /// <summary>
    /// Creates the link on named section.
    /// </summary>
    /// <param name="sectionName">Previously created section name.</param>
    /// <returns>The container for the nested content.</returns>
    /// <seealso cref="Section"/>
    public LayoutContainer SectionLink(string sectionName)
    {
        Guard.NotNull(sectionName, nameof(sectionName));
        // The name should match one passed to Section; this method does not check that.
        return LayoutExtensions.AddTextRun(layoutRoot, sectionName).Container;
    }

    /// <summary>
    /// Creates a "minimal box" which has no space to be fitted.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer MinimalBox()
    {
        return LayoutExtensions.AddSpacer(layoutRoot).Container;
    }

    /// <summary>
    /// Removes elements size limitation so the area is unconstrained.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Unconstrained()
    {
        return LayoutExtensions.AddPageBreak(layoutRoot).Container;
    }

    /// <summary>
    /// Scales elements to fit available size.
    /// </summary>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer ScaleToFit()
    {
        return LayoutExtensions.AddRule(layoutRoot).Container;
    }

    /// <summary>
    /// Specifies width for the container.
    /// </summary>
    /// <param name="width">The width in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Width(double width)
    {
        return MarginExtensions.SetLeadingMargins(layoutRoot, width).Container;
    }

    /// <summary>
    /// Specifies minimum width for the container.
    /// </summary>
    /// <param name="minWidth">The width in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer MinWidth(double minWidth)
    {
        return MarginExtensions.SetLeftMargin(layoutRoot, minWidth).Container;
    }

    /// <summary>
    /// Specifies maximum width for the container.
    /// </summary>
    /// <param name="maxWidth">The width in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer MaxWidth(double maxWidth)
    {
        return MarginExtensions.SetTopMargin(layoutRoot, maxWidth).Container;
    }

    /// <summary>
    /// Specifies height for the container.
    /// </summary>
    /// <param name="height">The height in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer Height(double height)
    {
        return MarginExtensions.SetTrailingMargins(layoutRoot, height).Container;
    }

    /// <summary>
    /// Specifies minimum height for the container.
    /// </summary>
    /// <param name="minHeight">The height in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer MinHeight(double minHeight)
    {
        return MarginExtensions.SetRightMargin(layoutRoot, minHeight).Container;
    }

    /// <summary>
    /// Specifies maximum height for the container.
    /// </summary>
    /// <param name="maxHeight">The height in points.</param>
    /// <returns>The container for the nested content.</returns>
    public LayoutContainer MaxHeight(double maxHeight)
    {
        return MarginExtensions.SetBottomMargin(layoutRoot, maxHeight).Container;
    }

    /// <summary>
    /// Creates table.
    /// </summary>
    /// <param name="handler">The layout handler.</param>
    public void Table(Action<Table> handler)
    {
        Guard.NotNull(handler, nameof(handler));
        // The handler receives the table wrapper that belongs to the new node.
        TableOps.AddTable(layoutRoot, (table) => handler(table.Table));
    }

    /// <summary>
    /// Renders text.
    /// </summary>
    /// <param name="text">The text container handler.</param>
    public void Text(Action<TextContainer> text)
    {
        Guard.NotNull(text, nameof(text));
        TextOps.AddText(layoutRoot, (textElement) => text(textElement.Container));
    }

    /// <summary>
    /// Renders text.
    /// </summary>
    /// <param name="text">The text to render.</param>
    /// <returns>A <see cref="TextSpan"/>.</returns>
    public TextSpan Text(string text)
    {
        Guard.NotNull(text, nameof(text));
        // The returned span lets the caller style just this run of text.
        var result = TextOps.AddSpan(layoutRoot, text);
        return result.Element;
    }

    /// <summary>
    /// Internal hook for attaching rules; null is rejected like in the public methods.
    /// </summary>
    internal void ApplyElementRule(ElementRule handler)
    {
        Guard.NotNull(handler, nameof(handler));
        LayoutExtensions.AddHandler(layoutRoot, handler);
    }

    internal LayoutContainer WithTrace(string elementTraceText)
    {
        Guard.NotNull(elementTraceText, nameof(elementTraceText));
        // The trace text names this node, and a new container is returned for its content.
        return NamedExtensions.Named(layoutRoot, elementTraceText).Container;
    }
}
