using System.IO;

using BitMiracle.FreeType.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    internal abstract partial class FontDictionary
    {
        private static readonly object m_libraryLock = new object();
        private static FT_Library m_library;

        /// <summary>
        /// The FreeType face of the font program (the embedded one, else a substitute), or null
        /// for fonts without one (Type 3).
        /// </summary>
        public virtual FT_Face Face
        {
            get { return null; }
        }

        /// <summary>
        /// Makes a face from the embedded font program <paramref name="bytes"/>; where there is
        /// none, or FreeType cannot read it, from the substitute font that fits the style.
        /// </summary>
        /// <param name="bytes">The font program, or null.</param>
        /// <param name="serif">True for a serif substitute.</param>
        /// <param name="bold">True for a bold substitute.</param>
        /// <param name="italic">True for an italic substitute.</param>
        /// <param name="width">The width of the font's bounding box (unused by the choice of
        /// substitute).</param>
        protected FT_Face loadFace(byte[] bytes, bool serif, bool bold, bool italic, double width)
        {
            FT_Library library = getLibrary();
            FT_Face face;
            if (bytes != null && bytes.Length != 0)
            {
                int error = FT_Face.FT_New_Memory_Face(library, bytes, 0, out face);
                if (error == 0)
                    return face;

                Log.Warn(m_dictionary, "The embedded font program cannot be read (FreeType error {0}); a substitute is used", error);
            }

            FontSubstitute substitute = FontSubstitutes.Select(serif, bold, italic);
            byte[] substituteBytes = FontSubstitutes.Load(substitute, FontDescriptor.FixedPitch);
            if (substituteBytes == null)
                throw new UnsupportedFontException("No substitute font found for " + BaseFont);

            int rc = FT_Face.FT_New_Memory_Face(library, substituteBytes, 0, out face);
            if (rc != 0)
                throw new UnsupportedFontException("Unsupported or invalid font.");

            return face;
        }

        private static FT_Library getLibrary()
        {
            lock (m_libraryLock)
            {
                if (m_library == null)
                {
                    int error = FT_Library.FT_Init_FreeType(out m_library);
                    if (error != 0)
                        throw new FreeTypeException(error);
                }

                return m_library;
            }
        }
    }
}
