/*
 * Copies font, pattern, image and XObject resources from an original document into a target
 * document. Every method takes the same CopiedIndirectObjects map, so GetOrCopy can resolve an
 * object met more than once to its existing copy. Fonts are also registered with the target
 * document's fonts manager. A font is skipped when its main dictionary was already copied and the
 * target manager already knows that copy.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Fonts;
using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class ResourceCopier
    {
        private readonly IDocument m_document;
        private readonly IDocument m_originalDocument;

        public ResourceCopier(IDocument document, IDocument originalDocument)
        {
            m_document = document;
            m_originalDocument = originalDocument;
        }

        public void CopyFontsFrom(List<PdfDictionaryImpl> fonts, CopiedIndirectObjects copiedObjects)
        {
            foreach (PdfDictionaryImpl fontDictionary in fonts)
            {
                FontImpl originalFont = m_originalDocument.GetFontsManager().GetFontBy(fontDictionary);
                // A dictionary that the original document's fonts manager does not map to a font
                // is skipped and not copied.
                if (originalFont == null)
                    continue;

                FontImpl clonedFont;
                if (copiedObjects.ContainsKey(originalFont.GetMainDictionary().Dictionary))
                {
                    PdfDictionaryImpl clonedFontDictionary = copiedObjects.GetOrCopy(originalFont.GetMainDictionary().Dictionary);
                    if (clonedFontDictionary != null)
                    {
                        if (m_document.GetFontsManager().GetFontBy(clonedFontDictionary) != null)
                            continue;
                    }
                }

                // Also reached when the main dictionary was copied earlier but the target manager
                // has no font for that copy, so the font gets registered at this point.
                clonedFont = originalFont.CopyTo(m_document, copiedObjects);
                m_document.GetFontsManager().AddFont(clonedFont);
            }
        }

        public void CopyPatterns(List<PdfDictionaryImpl> originalPatterns, List<PdfDictionaryImpl> patterns, 
                CopiedIndirectObjects copiedObjects)
        {
            foreach (PdfDictionaryImpl pattern in originalPatterns)
            {
                PdfDictionaryImpl p = copiedObjects.GetOrCopy(pattern);
                // Copies are appended in the order of the originals, so index i in patterns
                // matches index i in originalPatterns.
                patterns.Add(p);
            }
        }

        public void CopyImages(ImageCollection originalImages, ImageCollection images, CopiedIndirectObjects copiedObjects)
        {
            foreach (ImageImpl image in originalImages)
                images.Add(new ImageImpl(m_document, image, copiedObjects));
        }

        public void CopyXObjects(XObjectCollection originalObjects, XObjectCollection objects, CopiedIndirectObjects copiedObjects)
        {
            foreach (XObjectImpl xo in originalObjects.List)
                objects.List.Add(xo.CopyTo(m_document, copiedObjects));
        }
    }
}
