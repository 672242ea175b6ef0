/*
 * Collects the views (destinations) a document can show: the initial view first, then the views of
 * go-to and remote go-to actions found in outlines, AcroForm fields and annotations. Indirect view
 * arrays are kept once, matched by object ID; direct ones are added whenever met. The same
 * collection instance is reused between calls.
 */
using System.Linq;

using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Enumeration
{
    internal sealed class DocumentViewEnumerator
    {
        private readonly PdfDocumentImpl m_doc;
        private readonly DocumentViewCollection m_views = new DocumentViewCollection();

        public DocumentViewEnumerator(PdfDocumentImpl doc)
        {
            m_doc = doc;
        }

        public DocumentViewCollection GetViews()
        {
            // Clearing the reused collection means a collection returned by an earlier call is
            // refilled too.
            m_views.Clear();
            processInitialView();
            processOutlines(m_doc.OutlineRoot);
            processAcroformActions();
            processAnnotations();

            return m_views;
        }

        /// <summary>
        /// Only GoTo and RemoteGoTo actions yield a view; any other action, or null, yields null,
        /// which addViewIfNotAdded ignores.
        /// </summary>
        private static DocumentViewImpl getViewFromAction(ActionImpl action)
        {
            if (action == null)
                return null;

            GoToActionImpl go = action as GoToActionImpl;
            if (go != null)
                return go.View;

            RemoteGoToActionImpl remote = action as RemoteGoToActionImpl;
            if (remote != null)
                return remote.View;

            return null;
        }

        private void processInitialView()
        {
            // Added without the ID check, so the initial view is first when present and a later
            // action pointing at the same array is skipped.
            if (m_doc.InitialView != null)
                m_views.Add(m_doc.InitialView);
        }

        private void processOutlines(OutlineItemImpl root)
        {
            // Recurses through every outline item, including the root, depth first.
            DocumentViewImpl view = getViewFromAction(root.Action);
            addViewIfNotAdded(view);

            foreach (var child in root.Children)
                processOutlines(child);
        }

        private void processAcroformActions()
        {
            AnnotationEnumerator.EnumerateAcroform(m_doc, action =>
            {
                DocumentViewImpl view = getViewFromAction(action);
                addViewIfNotAdded(view);
            });
        }

        private void processAnnotations()
        {
            AnnotationEnumerator.EnumerateAnnotations(m_doc, action =>
            {
                DocumentViewImpl view = getViewFromAction(action);
                addViewIfNotAdded(view);
            });
        }

        private void addViewIfNotAdded(DocumentViewImpl view)
        {
            if (view == null)
                return;

            // A direct array has no identity to compare, so it is added even if an equal view
            // already exists.
            if (!view.Array.Indirect)
            {
                m_views.Add(view);
                return;
            }

            bool found = m_views.Any(existing => existing.Array.ID == view.Array.ID);
            if (!found)
                m_views.Add(view);
        }
    }
}
