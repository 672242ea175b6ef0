using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Gdi
{
    /// <summary>
    /// Contains extension methods for <see cref="PdfPage"/>.
    /// </summary>
    public static class PdfPageGdiExtensions
    {
        /// <summary>
        /// Draws a page on the specified drawing surface: a point of the page is a unit of the
        /// surface's transform (on an untransformed bitmap, a pixel).
        /// </summary>
        /// <param name="page">The page to draw.</param>
        /// <param name="g">The drawing surface.</param>
        public static void Draw(this PdfPage page, Graphics g)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            
            if (g == null)
                throw new ArgumentNullException(nameof(g));

            IDocument graphicsProvider = page.InternalPage.Document;
            
            // The scan for transparency features runs once, before the canvas exists, because its
            // result is passed into the canvas constructor.
            bool supported = IsBlendModeSupported(graphicsProvider, page.InternalPage);
            using (GdiCanvas canvas = new GdiCanvas(graphicsProvider, g, null, supported))
            {
                // The DPI scale is applied before the resolutions are read from the surface, and
                // those resolutions then go into the draw options, which scale the page from
                // points to pixels; with the DPI scale, a point of the page is a unit of the
                // Graphics.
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
        private static bool IsBlendModeSupported(IDocument g, PageImpl contents)
        {
            // A single visited set is shared by the page and all its annotations, so a node that
            // has already been scanned is skipped when it comes up again.
            HashSet<PdfObjectImpl> visited = new HashSet<PdfObjectImpl>();
            if (IsBlendModeSupportedRecursive(g, contents.Dictionary, false, visited))
                return true;

            // Annotation appearance streams are scanned as well, because they can also use blend
            // modes or soft masks.
            PdfArrayImpl annots = g.GetArray(contents.Dictionary["Annots"]);
            for (int i = 0; annots != null && i < annots.Count; i++)
            {
                PdfDictionaryImpl annot = g.GetDictionary(annots[i]);
                PdfDictionaryImpl appearances = annot != null ? g.GetDictionary(annot["AP"]) : null;
                PdfDictionaryImpl ap = appearances != null ? g.GetDictionary(appearances["N"]) : null;
                if (ap != null && IsBlendModeSupportedRecursive(g, ap, false, visited))
                    return true;
            }

            return false;
        }

        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:Element should begin with upper-case letter")]
        [SuppressMessage("Style", "IDE1006:Naming Styles")]
        private static bool IsBlendModeSupportedRecursive(
            IDocument g, PdfDictionaryImpl obj, bool isGroup, HashSet<PdfObjectImpl> visited)
        {
            // Nodes that have already been visited are cut short, which keeps the recursion from
            // looping forever through Parent or XObject references.
            if (!visited.Add(obj))
                return false; // no problems here

            // Inherited resources are reached through the Parent chain, so it is checked before
            // the node's own resources.
            PdfDictionaryImpl parent = g.GetDictionary(obj["Parent"]);
            if (parent != null && IsBlendModeSupportedRecursive(g, parent, isGroup, visited))
                return true;

            // A form XObject that carries a Group dictionary counts as a transparency group, and
            // that alone is enough to turn blending support on.
            if (isGroup && obj["Group"] != null)
                return true;

            PdfDictionaryImpl resources = g.GetDictionary(obj["Resources"]);
            if (resources == null)
                return false;

            ResourceDictionary resourceDictionary = new ResourceDictionary(obj, obj, resources);
            foreach (PdfDictionaryImpl extGStateDict in resourceDictionary.EnumerateExtGStates(g))
            {
                // Any blend mode other than Normal, or any soft mask, means the canvas needs
                // blending support.
                PdfObjectImpl blend = g.GetDirectObject(extGStateDict["BM"]);
                PdfArrayImpl blendArray = blend as PdfArrayImpl;
                if (blendArray != null && blendArray.Count > 0)
                    blend = g.GetDirectObject(blendArray[0]);

                PdfNameImpl blendName = blend as PdfNameImpl;
                if (blendName != null && blendName.Value != "Normal" && blendName.Value != "Compatible")
                    return true;

                if (g.GetDictionary(extGStateDict["SMask"]) != null)
                    return true;
            }

            foreach (PdfStreamImpl stream in resourceDictionary.EnumerateXObjects(g))
            {
                // XObjects recurse with isGroup set, so their Group entries are detected. Patterns
                // recurse without it.
                if (IsBlendModeSupportedRecursive(g, stream, true, visited))
                    return true;
            }

            foreach (PdfDictionaryImpl stream in resourceDictionary.EnumeratePatterns(g))
            {
                if (IsBlendModeSupportedRecursive(g, stream, false, visited))
                    return true;
            }

            return false;
        }
    }
}
