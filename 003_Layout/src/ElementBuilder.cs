/*
 * Renders a document description to a stream. The caller's callback fills a DocumentContext, whose
 * pages become one node tree. In debug mode each child in the tree is wrapped in a layer renderer,
 * and image children are always wrapped in ImageScaler. The tree is then laid out twice with a
 * shared AnchorRegistry, first with the no-op DefaultStyles and then with the real drawer. Each
 * pass binds the registry and drawer to every node, then measures and draws page after page until
 * the root reports completion.
 */
using BitMiracle.Quaralix.Pdf;
using BitMiracle.Quaralix.Pdf.Layout;
using System;
using System.IO;

internal static class ElementBuilder
{
    /// <summary>
    /// The stream is checked before any work. setInfo sees the info after layout and before Save,
    /// and the PdfDocument is disposed after saving.
    /// </summary>
    internal static void Render(Stream stream, Action<BitMiracle.Quaralix.Pdf.Layout.Document> buildDocument, Action<PdfInfo> setInfo, PdfConfigurationOptions configuration, PdfSaveOptions saveOptions, DocumentSettings settings)
    {
        EnsureStreamUsable(stream);
        using (PdfDocument pdf = new PdfDocument(configuration))
        {
            LayoutDocument<PdfPageDrawer>(new PdfPageDrawer(pdf, settings.MissingGlyphMapper), pdf, buildDocument, settings);
            if (setInfo != null)
                setInfo(pdf.Info);
            pdf.Save(stream, saveOptions);
        }
    }
    internal static void LayoutDocument<TDrawer>(TDrawer drawer, PdfDocument pdf, Action<BitMiracle.Quaralix.Pdf.Layout.Document> buildDocument, DocumentSettings settings) where TDrawer : LayoutStyle
    {
        DocumentContext context = new DocumentContext(pdf, settings.MissingGlyphMapper);
        buildDocument(context.Document);
        ContainerNode root = context.BuildLayout();
        // The trace exists only in debug mode; when it is null, every trace call does nothing.
        Watermark trace = settings.IsDebugEnabled ? AttachLayers(root) : null;
        WrapImages(root);
        AnchorRegistry anchors = new AnchorRegistry();
        // The first pass draws nothing but advances the registry page by page. CaptureTotalPages
        // runs between the passes, so the second, drawing pass works with what the first recorded.
        FitLayout<DefaultStyles>(anchors, DefaultStyles.Instance, root, trace);
        anchors.CaptureTotalPages();
        FitLayout<TDrawer>(anchors, drawer, root, trace);
        context.Finish();
    }
    internal static void FitLayout<TDrawer>(AnchorRegistry anchors, TDrawer drawer, ContainerNode root, Watermark trace) where TDrawer : LayoutStyle
    {
        // Must run for each pass, because it rebinds every node's Anchors and Canvas to this pass
        // and calls Prepare. The drawer's page index is reset so both passes count from the start.
        AttachPass(root, anchors, drawer);
        drawer.ResetPageIndex();
        int page = 1;
        while (true)
        {
            anchors.AdvancePage(page);
            trace?.StartPage();
            // The root is measured again for each page. Content needing three pages draws pages 1,
            // 2 and 3 and stops when the third result is complete.
            LayoutResult result = root.Measure(LayoutOptions.Default);
            // An overflow aborts the whole pass. ResolveLinks runs first so the drawer is closed
            // before the exception leaves.
            if (result.RequiresMoreSpace())
            {
                drawer.ResolveLinks();
                ThrowOverflow("Some element require more space than available. Analyze your layout to detect this element and fix its size constraints.");
            }
            try
            {
                drawer.BeginPage((PdfSize)result);
                root.Draw((PdfSize)result);
            }
            catch (Exception ex)
            {
                drawer.ResolveLinks();
                // PdfException and LayoutException leave unchanged. Anything else is wrapped in a
                // PdfException that keeps the original as its inner exception.
                if (ex is PdfException || ex is BitMiracle.Quaralix.Pdf.Layout.LayoutException)
                    throw;
                throw new PdfException("Unexpected exception during generation of PDF document: " + ex.Message, ex);
            }
            drawer.NextPage();
            if (result.IsComplete())
                break;
            page++;
        }
        // Also closes the drawer after a normal finish.
        drawer.ResolveLinks();

        void ThrowOverflow(string message)
        {
            // Without debug mode, the details carry a fixed hint instead of a trace.
            string details = trace?.GetTrace() ?? "The trace is available only when the debugging is enabled in PdfDocumentBuilder.";
            throw new BitMiracle.Quaralix.Pdf.Layout.LayoutException(message, details);
        }
    }
    internal static void AttachPass(this LayoutNode node, AnchorRegistry anchors, LayoutStyle target)
    {
        node.VisitAll(new Action<LayoutNode>(new PassAttacher()
        {
            pass = anchors,
            target = target
        }.Attach));
    }
    /// <summary>
    /// Orientation flows down the tree. A KindNode substitutes its own orientation for its
    /// child and stops the walk there, and a BorderElement records the inherited one. A null node
    /// is ignored.
    /// </summary>
    internal static void ApplyOrientation(this LayoutNode node, LayoutDirection orientation)
    {
        OrientationAttacher attacher = new OrientationAttacher();
        attacher.orientation = orientation;
        if (node == null)
            return;
        if (node is KindNode kind)
        {
            ApplyOrientation(kind.ChildNode, kind.Kind);
            return;
        }
        if (node is BorderElement border)
            border.Orientation = attacher.orientation;
        // Children are visited through Attach, which applies the same orientation to each of them.
        node.ForEachChild(new Action<LayoutNode>(attacher.Attach));
    }
    /// <summary>
    /// A ShapeElement takes the inherited style and stops the descent. A FontElement merges it into
    /// its own style. A TextStyleNode merges its style with the inherited one for everything below
    /// it.
    /// </summary>
    internal static void ApplyStyle(this LayoutNode node, TextStyleModel style)
    {
        StyleAttacher attacher = new StyleAttacher();
        attacher.style = style;
        if (node == null)
            return;
        if (node is ShapeElement shape)
        {
            shape.ApplyTextStyle(attacher.style);
            return;
        }
        // A FontElement keeps its merged style for itself only. Its children receive the inherited
        // style unless the node is also a TextStyleNode.
        if (node is FontElement font)
            font.Style = font.Style.MergeKeepingThis(attacher.style);
        if (node is TextStyleNode styleElement)
            attacher.style = styleElement.Style.MergeKeepingThis(attacher.style);
        node.ForEachChild(new Action<LayoutNode>(attacher.Attach));
    }
    private static void EnsureStreamUsable(Stream stream)
    {
        // Writability is checked before seekability, so a stream lacking both reports the write
        // requirement.
        if (!stream.CanWrite)
        {
            throw new ArgumentException("The library requires a Stream object with the 'write' capability available (the CanWrite flag). Please consider using the MemoryStream class.");
        }
        if (!stream.CanSeek)
        {
            throw new ArgumentException("The library requires a Stream object with the 'seek' capability available (the CanSeek flag). Please consider using the MemoryStream class.");
        }
    }

    /// <summary>
    /// Each ImageElement's child is replaced by an ImageScaler that wraps it. The delegate is
    /// created once and reused.
    /// </summary>
    private static void WrapImages(ContainerNode root)
    {
        root.VisitAll(new Action<LayoutNode>(new ImageWrapper()
        {
            root = root
        }.Visit));
    }
    /// <summary>
    /// Every node's child is wrapped in a LayerRenderer, and all of them share one Watermark, which
    /// is returned to collect the trace.
    /// </summary>
    private static Watermark AttachLayers(ContainerNode root)
    {
        LayerWrapper layerWrapper = new LayerWrapper();
        layerWrapper.root = root;
        layerWrapper.layer = new Watermark();
        layerWrapper.root.VisitAll(new Action<LayoutNode>(layerWrapper.Visit));
        return layerWrapper.layer;
    }

    private sealed class PassAttacher
    {
        public AnchorRegistry pass;
        public LayoutStyle target;

        public void Attach(LayoutNode node)
        {
            node.Anchors = this.pass;
            node.Canvas = this.target;
            node.Prepare();
        }
    }

    private sealed class OrientationAttacher
    {
        public LayoutDirection orientation;

        public void Attach(LayoutNode node)
        {
            ApplyOrientation(node, this.orientation);
        }
    }

    private sealed class StyleAttacher
    {
        public TextStyleModel style;

        public void Attach(LayoutNode node)
        {
            ApplyStyle(node, this.style);
        }
    }

    private sealed class ImageWrapper
    {
        public ContainerNode root;
        public Func<LayoutNode, LayoutNode> wrapper;

        public void Visit(LayoutNode node)
        {
            if (!(node is ImageElement))
            {
                return;
            }
            node.TransformChild(this.wrapper ?? (this.wrapper = new Func<LayoutNode, LayoutNode>(this.Wrap)));
        }

        public LayoutNode Wrap(LayoutNode node)
        {
            return new ImageScaler(this.root.Document, node);
        }
    }

    private sealed class LayerWrapper
    {
        public ContainerNode root;
        public Watermark layer;
        public Func<LayoutNode, LayoutNode> wrapper;

        public void Visit(LayoutNode node)
        {
            node.TransformChild(this.wrapper ?? (this.wrapper = new Func<LayoutNode, LayoutNode>(this.Wrap)));
        }

        public LayoutNode Wrap(LayoutNode node)
        {
            return new LayerRenderer(this.root.Document, this.layer, node);
        }
    }
}
