/*
 * Builds one collection of the document's actions, in this order: the open action, then shared
 * scripts from the name dictionary, then actions on outline items, then AcroForm field actions,
 * then catalog, page and annotation actions that AnnotationEnumerator reports. An indirect action
 * reached by several paths is kept once, matched by object ID, while a direct action is added each
 * time it is reached.
 */
using System.Collections.Generic;
using System.Linq;

using BitMiracle.Quaralix.Pdf.Internal.Actions;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Enumeration
{
    internal sealed class ActionEnumerator
    {
        private readonly PdfDocumentImpl m_doc;
        private readonly ActionCollection m_actions = new ActionCollection();

        public ActionEnumerator(PdfDocumentImpl doc)
        {
            m_doc = doc;
        }

        public ActionCollection GetActions()
        {
            // The same collection instance is cleared and refilled on every call, so a collection
            // returned earlier changes when GetActions runs again.
            m_actions.Clear();
            if (m_doc.OnOpenDocument != null)
            {
                // The open action is added without the ID check, so when present it comes first,
                // and the check later skips it if outlines or annotations refer to the same
                // object.
                m_actions.Add(m_doc.OnOpenDocument);
            }

            processNameDictionary();
            processOutlines(m_doc.OutlineRoot);
            processAcroformActions();
            processAnnotations();

            return m_actions;
        }

        private void processNameDictionary()
        {
            m_doc.SharedScripts.ForEach(action =>
            {
                addActionIfNotAdded(action);
            });
        }

        private void processOutlines(OutlineItemImpl root)
        {
            // The root item's own action is checked too, and recursion depth follows outline
            // nesting.
            if (root.Action != null)
                addActionIfNotAdded(root.Action);

            foreach (var child in root.Children)
                processOutlines(child);
        }

        private void processAcroformActions()
        {
            AnnotationEnumerator.EnumerateAcroform(m_doc, action =>
            {
                addActionIfNotAdded(action);
            });
        }

        private void processAnnotations()
        {
            AnnotationEnumerator.EnumerateAnnotations(m_doc, action =>
            {
                addActionIfNotAdded(action);
            });
        }

        private void addActionIfNotAdded(ActionImpl action)
        {
            if (action == null)
                return;

            // Only indirect actions carry an ID worth comparing, so a direct action is added as
            // is, even if an equal one is already present.
            if (!action.Dictionary.Indirect)
            {
                m_actions.Add(action);
                return;
            }

            bool found = m_actions.Any(existing => existing.Dictionary.ID == action.Dictionary.ID);
            if (!found)
                m_actions.Add(action);
        }
    }
}
