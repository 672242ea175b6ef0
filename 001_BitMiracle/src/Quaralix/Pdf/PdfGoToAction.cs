using BitMiracle.Quaralix.Pdf.Internal.Actions;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// An action that shows a place in the same document. Made by
    /// <see cref="PdfDocument.CreateGoToPageAction"/>.
    /// </summary>
    public sealed partial class PdfGoToAction
    {
        private readonly GoToActionImpl m_action;

        internal PdfGoToAction(GoToActionImpl action)
        {
            m_action = action;
        }

        internal GoToActionImpl Impl
        {
            get { return m_action; }
        }
    }
}
