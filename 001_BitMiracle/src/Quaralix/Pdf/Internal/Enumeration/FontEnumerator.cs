/*
 * One instance per EnumerateFonts call keeps the IDs of resource holders already walked, so a
 * page, appearance stream or form XObject shared by several pages or nested forms is walked once.
 * For each page, its own resources are read first, then the appearance streams of its annotations;
 * form XObjects found in any resources are entered recursively. A PdfException thrown by the
 * callback for one font is logged and passed to the document's OnError, and the walk goes on with
 * the next font.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Enumeration
{
    /// <summary>
    /// Calls onFont once per font of every page resource dictionary, with the fonts dictionary that
    /// holds it, and descends into XObjects and the appearance streams of the pages' annotations.
    /// </summary>
    internal sealed class FontEnumerator
    {
        private static readonly LogWrapper Log = new LogWrapper("FontEnumerator");

        private readonly IDocument m_doc;
        private readonly Action<PdfDictionaryImpl, PdfDictionaryImpl> m_onFont;
        /// <summary>
        /// Shared across all pages of one call; it also stops the recursion when an XObject's
        /// resources lead back to a form already being walked.
        /// </summary>
        private readonly List<int> m_processedObjects = new List<int>();

        private FontEnumerator(IDocument doc, Action<PdfDictionaryImpl, PdfDictionaryImpl> onFont)
        {
            m_doc = doc;
            m_onFont = onFont;
        }

        public static void EnumerateFonts(IDocument doc, Action<PdfDictionaryImpl, PdfDictionaryImpl> onFont)
        {
            FontEnumerator instance = new FontEnumerator(doc, onFont);
            foreach (PdfDictionaryImpl page in doc.GetPageDictionaries())
            {
                instance.enumerateFontsInResources(page);
                instance.enumerateFontsInAnnotations(page);
            }
        }

        private void enumerateFontsInAnnotations(PdfDictionaryImpl page)
        {
            // Pages without /Annots contribute only their own resources.
            PdfArrayImpl annotations = page.GetArray("Annots", m_doc);
            if (annotations == null)
                return;

            foreach (PdfObjectImpl item in annotations)
            {
                PdfDictionaryImpl annotation = m_doc.GetDictionary(item);
                // Annotation entries that are not dictionaries, or have no /AP dictionary, are
                // skipped.
                PdfDictionaryImpl appearances = annotation != null ? annotation.GetDictionary("AP", m_doc) : null;
                if (appearances == null)
                    continue;

                // Each of /N, /R and /D is a form or a dictionary of forms by state.
                foreach (PdfObjectImpl value in appearances.Values)
                {
                    // Resolving the indirect reference is what lets a single appearance stream be
                    // told apart from a dictionary of streams keyed by state.
                    PdfObjectImpl appearance = m_doc.GetDirectObject(value);
                    if (appearance is PdfStreamImpl)
                    {
                        enumerateFontsInResources((PdfStreamImpl)appearance);
                        continue;
                    }

                    PdfDictionaryImpl states = appearance as PdfDictionaryImpl;
                    if (states == null)
                        continue;

                    foreach (PdfObjectImpl state in states.Values)
                    {
                        // State entries that do not resolve to a stream are skipped.
                        PdfStreamImpl form = m_doc.GetStream(state);
                        if (form != null)
                            enumerateFontsInResources(form);
                    }
                }
            }
        }

        private void enumerateFontsInResources(PdfDictionaryImpl dict)
        {
            // The ID is checked and recorded before Create, so a holder with no resources is also
            // recorded and never examined again.
            if (m_processedObjects.Contains(dict.ID))
                return;

            m_processedObjects.Add(dict.ID);

            ResourceDictionary resDictionary = ResourceDictionary.Create(m_doc, dict);
            if (resDictionary == null)
                return; // no font resources

            // The fonts dictionary is fetched once and passed with every font, so the callback
            // knows which dictionary holds that font.
            PdfDictionaryImpl fonts = resDictionary.getFonts(m_doc);

            foreach (PdfDictionaryImpl font in resDictionary.EnumerateFonts(m_doc))
            {
                try
                {
                    m_onFont(fonts, font);
                }
                catch (PdfException e)
                {
                    // Invariant culture keeps the message text the same whatever the current
                    // culture is.
                    string message = string.Format(CultureInfo.InvariantCulture, "Failed to parse font {0}", font.GetIdString());
                    Log.Error(font, message, e);
                    m_doc.OnError(message);
                }
            }

            // resources in embedded pdf documents
            foreach (PdfStreamImpl xobject in resDictionary.EnumerateXObjects(m_doc))
                enumerateFontsInResources(xobject); // go into recursion
        }
    }
}
