using System.Collections.Generic;
using System.Runtime.CompilerServices;

using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// What the painter keeps while it walks a page: the graphics state stack, the form objects
    /// already made, and the forms being drawn now (so a form that draws itself stops). Images
    /// are kept per stream for as long as the stream lives, so an image stream drawn twice, on
    /// one page or on several, gives the same object.
    /// </summary>
    internal sealed partial class PageOperationContext
    {
        private static readonly ConditionalWeakTable<PdfStreamImpl, ImageImpl> ImagesByStream = new ConditionalWeakTable<PdfStreamImpl, ImageImpl>();

        private readonly Stack<GraphicsState> m_savedStates = new Stack<GraphicsState>();
        private readonly Dictionary<PdfStreamImpl, XObjectImpl> m_forms = new Dictionary<PdfStreamImpl, XObjectImpl>();
        private readonly HashSet<PdfStreamImpl> m_activeForms = new HashSet<PdfStreamImpl>();
        private GraphicsState m_state = new GraphicsState();

        public GraphicsState State
        {
            get { return m_state; }
        }

        public int StateDepth
        {
            get { return m_savedStates.Count; }
        }

        public void SaveState()
        {
            m_savedStates.Push(m_state.Clone());
        }

        /// <summary>
        /// A Q without its q is ignored: the state at the bottom of the stack stays.
        /// </summary>
        public bool RestoreState()
        {
            if (m_savedStates.Count == 0)
                return false;

            m_state = m_savedStates.Pop();
            return true;
        }

        /// <summary>
        /// Pops the states pushed since the depth was taken, so that a stream that leaves q
        /// unbalanced does not change the state of the stream that called it.
        /// </summary>
        public void RestoreToDepth(int depth)
        {
            while (m_savedStates.Count > depth)
                m_state = m_savedStates.Pop();
        }

        public ImageImpl GetImage(IDocument document, PdfStreamImpl stream)
        {
            return ImagesByStream.GetValue(stream, key => new ImageImpl(document, key));
        }

        public XObjectImpl GetForm(IDocument document, PdfStreamImpl stream)
        {
            XObjectImpl form;
            if (!m_forms.TryGetValue(stream, out form))
            {
                form = new XObjectImpl(document, stream);
                m_forms.Add(stream, form);
            }

            return form;
        }

        public bool BeginForm(PdfStreamImpl stream)
        {
            return m_activeForms.Add(stream);
        }

        public void EndForm(PdfStreamImpl stream)
        {
            m_activeForms.Remove(stream);
        }
    }
}
