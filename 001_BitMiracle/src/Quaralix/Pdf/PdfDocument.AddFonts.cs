using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal;
using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf
{
    public sealed partial class PdfDocument
    {
        /// <summary>
        /// Identifies the document; a font of the document has the same value.
        /// </summary>
        internal string DocumentId
        {
            get { return InternalDocument.Id; }
        }

        /// <summary>
        /// Adds an installed font of the family and style. The font data comes from the
        /// <see cref="PdfConfigurationOptions.FontLoader"/> of the document's configuration, or,
        /// without one, from the fonts installed on this system.
        /// </summary>
        /// <param name="familyName">The font family, for example "Liberation Sans".</param>
        /// <param name="bold"><b>true</b> for a bold font.</param>
        /// <param name="italic"><b>true</b> for an italic font.</param>
        /// <param name="underline"><b>true</b> when text in the font is to be underlined.</param>
        /// <param name="strikeout"><b>true</b> when text in the font is to be struck out.</param>
        /// <returns>The font; adding the same family and style again gives the same font.</returns>
        /// <exception cref="UnsupportedFontException">No font of the family is found, or its data
        /// is not a TrueType or OpenType font.</exception>
        public PdfFont AddFont(string familyName, bool bold, bool italic, bool underline, bool strikeout)
        {
            if (familyName == null)
                throw new ArgumentNullException(nameof(familyName));

            PdfDocumentImpl document = InternalDocument;
            CreatedFont font = document.FindCreatedFont(familyName, bold, italic, underline, strikeout);
            if (font != null)
                return font.Public;

            IFontLoader loader = document.Configuration.FontLoader;
            byte[] data = loader != null
                ? loader.Load(familyName, bold, italic)
                : InstalledFonts.Load(familyName, bold, italic);

            if (data == null)
            {
                string fullName = familyName + (bold ? " Bold" : string.Empty) + (italic ? " Italic" : string.Empty);
                throw new UnsupportedFontException("Unable to load font '" + fullName + "'");
            }

            return document.AddTrueTypeFont(data, familyName, bold, italic, underline, strikeout).Public;
        }

        /// <summary>
        /// Adds a TrueType or OpenType font read from the stream, from its current position to its
        /// end (the first face of a collection).
        /// </summary>
        /// <param name="stream">A readable stream with the font data.</param>
        /// <returns>The font; the same data gives the same font.</returns>
        /// <exception cref="UnsupportedFontException">The data is not a TrueType or OpenType
        /// font.</exception>
        public PdfFont AddFont(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            return InternalDocument.AddTrueTypeFont(data.ToArray(), null, false, false, false, false).Public;
        }

        /// <summary>
        /// Adds a TrueType or OpenType font from the file (.ttf, .otf; the first face of a .ttc
        /// collection).
        /// </summary>
        /// <param name="fileName">The path of the font file.</param>
        /// <returns>The font; the same data gives the same font.</returns>
        /// <exception cref="UnsupportedFontException">The file is not a TrueType or OpenType
        /// font.</exception>
        public PdfFont AddFontFromFile(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException(nameof(fileName));

            byte[] data = File.ReadAllBytes(fileName);
            return InternalDocument.AddTrueTypeFont(data, null, false, false, false, false).Public;
        }

        /// <summary>
        /// Adds one of the standard 14 fonts. They need no font program in the document.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <returns>The font; adding it again gives the same font.</returns>
        public PdfFont AddFont(PdfBuiltInFont font)
        {
            return InternalDocument.AddBuiltInFont(font).Public;
        }
    }
}
