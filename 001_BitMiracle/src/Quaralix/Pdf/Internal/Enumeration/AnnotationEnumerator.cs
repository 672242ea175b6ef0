/*
 * Finds actions reachable from a document and hands each one to a callback, leaving collection and
 * deduplication to the caller. EnumerateAnnotations reports the catalog's additional actions, then
 * for each page its additional actions followed by those of its Link and Widget annotations.
 * EnumerateAcroform walks the /Fields tree depth first and reports each field's additional
 * actions. Nothing here removes duplicates, so an action reached by several paths is reported once
 * per path.
 */
using System;
using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Enumeration
{
    internal sealed class AnnotationEnumerator
    {
        public static void EnumerateAnnotations(PdfDocumentImpl doc, Action<ActionImpl> onAction)
        {
            PdfDictionaryImpl catalogDict = doc.m_file.GetCatalog().Dictionary;
            // Catalog-level additional actions are reported before any page is visited.
            var catalogActions = AdditionalActionHelper.GetAdditionalActions(doc, catalogDict);
            processActions(catalogActions, onAction);

            foreach (PdfDictionaryImpl page in doc.GetPageDictionaries())
            {
                var pageActions = AdditionalActionHelper.GetAdditionalActions(doc, page);
                processActions(pageActions, onAction);

                // A page without /Annots yields null here, which processAnnotations treats as no
                // annotations.
                PdfArrayImpl annotsArray = doc.GetArray(page["Annots"]);
                processAnnotations(doc, annotsArray, onAction);
            }
        }

        public static void EnumerateAcroform(PdfDocumentImpl doc, Action<ActionImpl> onAction)
        {
            PdfDictionaryImpl catalogDict = doc.m_file.GetCatalog().Dictionary;
            // A document without an AcroForm dictionary reports no field actions.
            PdfDictionaryImpl acroformDict = doc.GetDictionary(catalogDict["AcroForm"]);
            if (acroformDict == null)
                return;

            PdfArrayImpl array = doc.GetArray(acroformDict["Fields"]);
            // One visited set is created per call and passed down through the whole field
            // recursion.
            processActionsInArrayOfAcroformFields(doc, array, onAction, new System.Collections.Generic.HashSet<PdfDictionaryImpl>());
        }

        private static void processActions(System.Collections.Generic.IEnumerable<ActionImpl> actions, Action<ActionImpl> onAction)
        {
            // A null sequence stands for no additional actions and is ignored.
            if (actions == null)
                return;

            foreach (ActionImpl action in actions)
                onAction(action);
        }

        private static void processAnnotations(IDocument doc, PdfArrayImpl annotsArray, Action<ActionImpl> onAction)
        {
            if (annotsArray == null)
                return;

            foreach (PdfObjectImpl annot in annotsArray)
            {
                // Entries that do not resolve to a dictionary, or that lack a /Subtype name, are
                // skipped rather than treated as errors.
                PdfDictionaryImpl annotDict = doc.GetDictionary(annot);
                if (annotDict == null)
                    continue;

                PdfNameImpl subType = doc.GetName(annotDict["Subtype"]);
                if (subType == null)
                    continue;

                // Only Link and Widget annotations are examined: a Link gives just its /A action,
                // while a Widget gives its /A action plus its /AA entries, which is how field
                // trigger actions show up on pages.
                if (subType.Value == "Link")
                {
                    processAnnotationWithAction(doc, annotDict, onAction);
                }
                else if (subType.Value == "Widget")
                {
                    processAnnotationWithAction(doc, annotDict, onAction);
                    var actions = AdditionalActionHelper.GetAdditionalActions(doc, annotDict);
                    processActions(actions, onAction);
                }
            }
        }

        private static void processAnnotationWithAction(IDocument doc, PdfDictionaryImpl annotDict, Action<ActionImpl> onAction)
        {
            // Only an /A entry that resolves to a dictionary is used; if Create returns null for
            // it, the entry is dropped without notice.
            PdfDictionaryImpl actionDict = doc.GetDictionary(annotDict["A"]);
            if (actionDict == null)
                return;

            ActionImpl action = ActionImpl.Create(doc, actionDict);
            if (action == null)
                return;

            onAction(action);
        }

        /// <summary>
        /// Recurses into /Kids, so nested field hierarchies are covered. A field already visited
        /// is skipped, so /Kids that lead back to an ancestor end the walk.
        /// </summary>
        private static void processActionsInArrayOfAcroformFields(IDocument doc, PdfArrayImpl array, Action<ActionImpl> onAction, System.Collections.Generic.HashSet<PdfDictionaryImpl> visited)
        {
            if (array == null)
                return;

            foreach (PdfObjectImpl arrayElement in array)
            {
                PdfDictionaryImpl dict = doc.GetDictionary(arrayElement);
                if (!visited.Add(dict))
                    continue;

                // A field's own actions are reported before those of its kids, so parents come
                // before children in the callback order.
                var actions = AdditionalActionHelper.GetAdditionalActions(doc, dict);
                foreach (ActionImpl a in actions)
                    onAction(a);

                PdfArrayImpl kidsArray = doc.GetArray(dict["Kids"]);
                processActionsInArrayOfAcroformFields(doc, kidsArray, onAction, visited);
            }
        }
    }
}
