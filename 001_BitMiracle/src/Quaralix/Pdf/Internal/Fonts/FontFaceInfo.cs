/*
 * Carries what InstalledFonts needs to pick and load one face: the path of the font file, the
 * face's index within that file, its family and typographic family names, and its bold and italic
 * flags, all set by the constructor.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// The names and style of one face of an installed font file.
    /// </summary>
    internal sealed partial class FontFaceInfo
    {
        public FontFaceInfo(string fileName, int faceIndex, string familyName, string typographicFamilyName, bool bold, bool italic)
        {
            FileName = fileName;
            FaceIndex = faceIndex;
            FamilyName = familyName;
            TypographicFamilyName = typographicFamilyName;
            Bold = bold;
            Italic = italic;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// Index 0 makes InstalledFonts.Load return the file's bytes whole; any other index makes
        /// it extract that face.
        /// </summary>
        public int FaceIndex { get; private set; }

        public string FamilyName { get; private set; }

        public string TypographicFamilyName { get; private set; }

        public bool Bold { get; private set; }

        public bool Italic { get; private set; }
    }
}
