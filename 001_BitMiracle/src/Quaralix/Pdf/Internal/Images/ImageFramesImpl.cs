namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// The base of the image file readers (PNG, JPEG, JPEG 2000, TIFF), which turn the frames of
    /// an image file into images of a document.
    /// </summary>
    internal abstract partial class ImageFramesImpl
    {
        protected readonly IDocument m_document;

        protected ImageFramesImpl(IDocument document)
        {
            m_document = document;
        }
    }
}
