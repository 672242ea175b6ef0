using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfPage"/>.
    /// </summary>
    public static class PdfPageGdiExtensions
    {
        /// <summary>
        /// Draws a page on the specified drawing surface.
        /// </summary>
        /// <param name="page">The page to draw.</param>
        /// <param name="g">The drawing surface.</param>
        public static void Draw(this PdfPage page, Graphics g)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            
            if (g == null)
                throw new ArgumentNullException(nameof(g));

            ImageSource graphicsProvider = page.Document.ImageSource;
            
            // The scan for transparency features runs once, before the canvas exists, because its
            // result is passed into the canvas constructor.
            bool supported = IsBlendModeSupported(graphicsProvider, page.Contents);
            using (GdiCanvas canvas = new GdiCanvas(graphicsProvider, g, null, supported))
            {
                // The DPI scale is applied before the resolutions are read from the surface, and
                // those resolutions then go into the draw options.
                GraphicsHelper.ApplyDpiScale(g);
                PdfDrawOptions options = PdfDrawOptions.Create();
                options.HorizontalResolution = g.DpiX;
                options.VerticalResolution = g.DpiY;

                // The dictionary is disposed after the page is drawn, which releases whatever
                // items the canvas collected under the pushed state.
                using (DisposableDictionary<int> items = new DisposableDictionary<int>())
                {
                    canvas.PushState(items);
                    page.Draw(canvas, options);
                    return;
                }
            }
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter")]
        [SuppressMessage("Style", "IDE1006:Naming Styles")]
        private static bool IsBlendModeSupported(ImageSource g, PageObject contents)
        {
            // A single visited set is shared by the page and all its annotations, so a node that
            // has already been scanned is skipped when it comes up again.
            HashSet<PdfObjectRef> visited = new HashSet<PdfObjectRef>();
            if (IsBlendModeSupportedRecursive(g, ((PageDictionary)contents).Dictionary.Node, false, visited))
                return true;

            // Annotation appearance streams are scanned as well, because they can also use blend
            // modes or soft masks.
            foreach (AnnotationEntry annot in ((PageDictionary)contents).GetAnnotations())
            {
                ResourceRef ap = annot.Appearance;
                if (ap != null && IsBlendModeSupportedRecursive(g, ap.Target.Node, false, visited))
                    return true;
            }

            return false;
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter")]
        [SuppressMessage("Style", "IDE1006:Naming Styles")]
        private static bool IsBlendModeSupportedRecursive(
            ImageSource g, PdfObjectNode obj, bool isGroup, HashSet<PdfObjectRef> visited)
        {
            PdfObjectRef path = ((PdfObjectWrapper)obj).GetReference();
            // Only cyclic nodes that have already been visited are cut short, which keeps the
            // recursion from looping forever through Parent or XObject references.
            if (((PdfObjectWrapper)obj).IsCyclic && visited.Contains(path))
                return false; // no problems here

            visited.Add(path);

            // Inherited resources are reached through the Parent chain, so it is checked before
            // the node's own resources.
            PdfObjectNode parent = obj.TryGetElement("Parent", g);
            if (parent != null && IsBlendModeSupportedRecursive(g, parent, isGroup, visited))
                return true;

            // A form XObject that carries a Group dictionary counts as a transparency group, and
            // that alone is enough to turn blending support on.
            if (isGroup && obj.TryGetElement("Group", g) != null)
                return true;

            PdfObjectNode resources = obj.TryGetElement("Resources", g);
            if (resources == null)
                return false;

            ResourceWalker resourceDictionary = new ResourceWalker(obj, obj, resources, g);
            foreach (PdfObjectNode extGStateDict in resourceDictionary.ExtGState.Values())
            {
                GraphicsParameters parameters = new GraphicsParameters();
                parameters.Load(g, extGStateDict);
                // Any blend mode other than Normal, or any soft mask, means the canvas needs
                // blending support.
                if (parameters.BlendMode != null && parameters.BlendMode != PdfBlendMode.Normal)
                    return true;

                if (parameters.SoftMask != null)
                    return true;
            }

            foreach (XObjectEntry stream in resourceDictionary.XObject.Values())
            {
                // XObjects recurse with isGroup set, so their Group entries are detected. Patterns
                // recurse without it.
                if (IsBlendModeSupportedRecursive(g, stream, true, visited))
                    return true;
            }

            foreach (PdfObjectNode stream in resourceDictionary.Pattern.Values())
            {
                if (IsBlendModeSupportedRecursive(g, stream, false, visited))
                    return true;
            }

            return false;
        }
    }
}
