/*
 * Walks a resource dictionary and registers what it finds on a canvas. Fonts go to the document's
 * font manager and to the canvas, image and form XObjects become canvas entries, and each
 * pattern's own resources are parsed recursively into the same canvas. Form XObjects are cached in
 * the caller's dictionary, so a stream shared by several resource dictionaries is parsed once. A
 * resource that fails is logged and reported through the document's error callback, and the
 * remaining resources are still processed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static class ResourceDictionaryParser
    {
        private static readonly LogWrapper Log = new LogWrapper("ResourceDictionaryParser");

        // Patterns whose resources are being parsed on this thread, so a pattern reached again
        // through its own resources is not parsed endlessly.
        [ThreadStatic]
        private static HashSet<Objects.PdfDictionaryImpl> patternsInProgress;

        /// <summary>
        /// Passing a null resource dictionary is allowed and does nothing. The cache passed in is
        /// shared by every nested form and pattern reached from here.
        /// </summary>
        public static void Parse(
            IDocument document, ResourceDictionary resources, CanvasImpl canvas,
            Dictionary<Objects.PdfStreamImpl, XObjectImpl> parsedFormDictionaries)
        {
            if (resources == null)
                return;

            processFonts(document, resources, canvas);
            processImages(document, resources, canvas);
            processXObjects(document, resources, canvas, parsedFormDictionaries);
            processPatterns(document, resources, canvas, parsedFormDictionaries);
        }

        private static void processFonts(IDocument document, ResourceDictionary resources, CanvasImpl canvas)
        {
            foreach (Objects.PdfDictionaryImpl dictionary in resources.EnumerateFonts(document))
            {
                try
                {
                    // The font is registered with both the document-wide manager and this canvas.
                    // Only PdfException is caught here, so other exception types propagate to the
                    // caller.
                    document.GetFontsManager().AddFont(dictionary);
                    canvas.AddFont(dictionary);
                }
                catch (PdfException e)
                {
                    string message = string.Format(CultureInfo.InvariantCulture,
                        "Failed to parse font {0}", dictionary.GetIdString());
                    Log.Error(dictionary, message, e);
                    document.OnError(message);
                }
            }
        }

        private static void processImages(IDocument document, ResourceDictionary resources, CanvasImpl canvas)
        {
            // Image and form XObjects come from the same enumeration, and each pass filters on
            // Subtype; entries whose name is null or has another value are skipped.
            foreach (Objects.PdfStreamImpl dictionary in resources.EnumerateXObjects(document))
            {
                Objects.PdfNameImpl subtype = document.GetName(dictionary["Subtype"]);
                if (subtype == null || subtype.Value != "Image")
                    continue;

                try
                {
                    Images.ImageImpl image = new Images.ImageImpl(document, dictionary);
                    canvas.AddImage(image);
                }
                catch (Exception e)
                {
                    string message = string.Format(CultureInfo.InvariantCulture,
                        "Failed to parse image {0}", dictionary.GetIdString());
                    Log.Error(dictionary, message, e);
                    document.OnError(message);
                }
            }
        }

        private static void processXObjects(
            IDocument document,
            ResourceDictionary resources,
            CanvasImpl canvas,
            Dictionary<Objects.PdfStreamImpl, XObjectImpl> parsedFormDictionaries)
        {
            foreach (Objects.PdfStreamImpl dictionary in resources.EnumerateXObjects(document))
            {
                // Skips a form whose stream is the canvas's own dictionary, so a form that lists
                // itself is not nested inside itself.
                if (ReferenceEquals(dictionary, canvas.Dictionary))
                    continue;

                Objects.PdfNameImpl subtype = document.GetName(dictionary["Subtype"]);
                if (subtype == null || subtype.Value != "Form")
                    continue;

                try
                {
                    XObjectImpl form;
                    // The form is added to the cache before Parse runs, so if the same stream is
                    // reached again through its own resources, the lookup finds it and no new
                    // parse begins.
                    if (!parsedFormDictionaries.TryGetValue(dictionary, out form))
                    {
                        form = new XObjectImpl(document, dictionary);
                        parsedFormDictionaries.Add(dictionary, form);
                        form.Parse(resources, parsedFormDictionaries);
                    }

                    canvas.AddXObject(form);
                    // Images found inside the form are also added to this canvas, so the outer
                    // canvas's image list includes nested ones.
                    foreach (BitMiracle.Quaralix.Pdf.Internal.Images.ImageImpl image in form.Canvas.Images)
                        canvas.AddImage(image);
                }
                catch (Exception e)
                {
                    string message = string.Format(CultureInfo.InvariantCulture, "Failed to parse XForm {0}", dictionary.GetIdString());
                    Log.Error(dictionary, message, e);
                    document.OnError(message);
                }
            }
        }

        private static void processPatterns(
            IDocument document,
            ResourceDictionary resources,
            CanvasImpl canvas,
            Dictionary<Objects.PdfStreamImpl, XObjectImpl> parsedFormDictionaries)
        {
            // A ThreadStatic field initializer would run on only one thread, so the set is created
            // lazily on each thread.
            if (patternsInProgress == null)
                patternsInProgress = new HashSet<Objects.PdfDictionaryImpl>();

            foreach (Objects.PdfDictionaryImpl dictionary in resources.EnumeratePatterns(document))
            {
                // Add returns false when this pattern is already being parsed further up the call
                // chain; it is then skipped.
                if (!patternsInProgress.Add(dictionary))
                    continue;

                try
                {
                    ResourceDictionary patternResources = ResourceDictionary.Create(document, dictionary);
                    // The pattern's fonts, images and forms are registered on the current canvas,
                    // not on a separate one.
                    if (patternResources != null)
                        ResourceDictionaryParser.Parse(document, patternResources, canvas, parsedFormDictionaries);
                }
                finally
                {
                    // Removing the entry in finally, even after an exception, lets the same
                    // pattern be parsed again when a different resource dictionary reaches it.
                    patternsInProgress.Remove(dictionary);
                }
            }
        }
    }
}
