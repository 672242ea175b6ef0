using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// The font descriptor of a font: metrics, style flags and the embedded font program. A font
    /// without a /FontDescriptor (one of the standard 14) gets a descriptor made from its name.
    /// </summary>
    internal partial class FontDescriptor
    {
        internal const int FixedPitchFlag = 1;
        internal const int SerifFlag = 2;
        internal const int SymbolicFlag = 4;
        internal const int ItalicFlag = 64;
        private const int ForceBoldFlag = 1 << 18;

        private static readonly string[] FontFileKeys = new string[] { "FontFile", "FontFile2", "FontFile3" };

        private readonly ICore m_provider;
        private readonly PdfDictionaryImpl m_dictionary;
        private readonly string m_fontName;
        private byte[] m_fontBytes;
        private bool m_fontBytesRead;

        /// <param name="provider">The document the descriptor belongs to.</param>
        /// <param name="dictionary">The /FontDescriptor dictionary, or null when the font has
        /// none.</param>
        /// <param name="fontName">The base font name, used where the dictionary says nothing.</param>
        public FontDescriptor(ICore provider, PdfDictionaryImpl dictionary, string fontName)
        {
            m_provider = provider;
            m_dictionary = dictionary;
            m_fontName = FontImpl.RemoveSubsetTag(fontName) ?? string.Empty;
        }

        public int Flags
        {
            get
            {
                if (m_dictionary == null)
                    return 0;

                return m_dictionary.GetOptionalInteger("Flags", 0, m_provider);
            }
        }

        public bool FixedPitch
        {
            get { return (Flags & FixedPitchFlag) != 0 || nameContains("Courier") || nameContains("Mono"); }
        }

        public bool Serif
        {
            get
            {
                if ((Flags & SerifFlag) != 0 || nameContains("Times") || nameContains("Serif") && !nameContains("Sans"))
                    return true;

                return false;
            }
        }

        public bool Bold
        {
            get
            {
                if ((Flags & ForceBoldFlag) != 0 || nameContains("Bold") || nameContains("Black") || nameContains("Heavy"))
                    return true;

                return m_dictionary != null && m_dictionary.GetOptionalNumber("FontWeight", 400, m_provider) >= 600;
            }
        }

        public bool Italic
        {
            get
            {
                if ((Flags & ItalicFlag) != 0 || nameContains("Italic") || nameContains("Oblique"))
                    return true;

                return m_dictionary != null && m_dictionary.GetOptionalNumber("ItalicAngle", 0, m_provider) != 0;
            }
        }

        /// <summary>
        /// The /FontBBox, in glyph space (thousandths of the font size); an empty box when it is
        /// missing.
        /// </summary>
        public PdfBox BBox
        {
            get
            {
                PdfArrayImpl box = m_dictionary != null ? m_dictionary.GetArray("FontBBox", m_provider) : null;
                if (box == null || box.Count != 4)
                    return new PdfBox(0, 0, 0, 0);

                return box.ToRectangle(m_provider);
            }
        }

        public double Ascent
        {
            get { return m_dictionary != null ? m_dictionary.GetOptionalNumber("Ascent", 0, m_provider) : 0; }
        }

        public double Descent
        {
            get { return m_dictionary != null ? m_dictionary.GetOptionalNumber("Descent", 0, m_provider) : 0; }
        }

        /// <summary>
        /// The width of codes that /Widths does not give (/MissingWidth, 0 by default).
        /// </summary>
        public int MissingWidth
        {
            get { return m_dictionary != null ? (int)m_dictionary.GetOptionalNumber("MissingWidth", 0, m_provider) : 0; }
        }

        /// <summary>
        /// True when the descriptor holds a font program.
        /// </summary>
        public bool IsEmbedded
        {
            get { return FontFile != null; }
        }

        /// <summary>
        /// The stream of the embedded font program (/FontFile, /FontFile2 or /FontFile3), or null.
        /// </summary>
        public PdfStreamImpl FontFile
        {
            get
            {
                if (m_dictionary == null)
                    return null;

                foreach (string key in FontFileKeys)
                {
                    PdfStreamImpl stream = m_dictionary.GetStream(key, m_provider);
                    if (stream != null)
                        return stream;
                }

                return null;
            }
        }

        /// <summary>
        /// The decoded bytes of the embedded font program, or null when no program is embedded or
        /// it cannot be read.
        /// </summary>
        public byte[] AvailableFontBytes
        {
            get
            {
                if (!m_fontBytesRead)
                {
                    m_fontBytesRead = true;
                    PdfStreamImpl stream = FontFile;
                    if (stream != null)
                    {
                        try
                        {
                            Stream decoded = stream.GetDecodedStream(m_provider);
                            decoded.Position = 0;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                decoded.CopyTo(ms);
                                m_fontBytes = ms.ToArray();
                            }
                        }
                        catch (PdfException)
                        {
                            m_fontBytes = null;
                        }
                    }
                }

                return m_fontBytes;
            }
        }

        /// <summary>
        /// Removes the font program from the descriptor. The program stream itself goes at save
        /// when nothing else uses it.
        /// </summary>
        public void Unembed()
        {
            if (m_dictionary == null)
                return;

            foreach (string key in FontFileKeys)
                m_dictionary.RemoveItem(key);

            m_fontBytes = null;
            m_fontBytesRead = false;
        }

        private bool nameContains(string part)
        {
            return m_fontName.IndexOf(part, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
