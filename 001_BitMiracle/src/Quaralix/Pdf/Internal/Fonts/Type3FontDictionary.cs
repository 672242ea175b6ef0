using System.Collections.Generic;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Encodings;
using BitMiracle.Quaralix.Pdf.Internal.Fonts.Simple;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// A Type 3 font dictionary: glyphs are content-stream procedures (/CharProcs) named by the
    /// encoding's /Differences, drawn in glyph space (/FontMatrix).
    /// </summary>
    internal partial class Type3FontDictionary : SimpleFontDictionary
    {
        private Dictionary<char, int> m_type3Widths;

        public Type3FontDictionary(ICore provider, ParsedFont owner, PdfDictionaryImpl fontDictionary)
            : base(provider, owner, fontDictionary)
        {
        }

        protected Type3FontDictionary(ICore provider, FontImpl owner, Type3FontDictionary originalFont, CopiedIndirectObjects copiedObjects)
            : base(provider, owner, originalFont, copiedObjects)
        {
        }

        internal override ICharacterEncoding Encoding
        {
            get { return FontEncoding; }
        }

        /// <summary>
        /// Type 3 fonts have no font program.
        /// </summary>
        public override FT_Face Face
        {
            get { return null; }
        }

        /// <summary>
        /// The /FontMatrix: glyph space to text space (by default [0.001 0 0 0.001 0 0]).
        /// </summary>
        public double[] FontMatrix
        {
            get
            {
                PdfArrayImpl matrix = Dictionary.GetArray("FontMatrix", m_provider);
                if (matrix == null || matrix.Count != 6)
                    return new double[] { 0.001, 0, 0, 0.001, 0, 0 };

                return matrix.ToDoubles(m_provider);
            }
        }

        /// <summary>
        /// The resources the glyph procedures use, or null (then the page's resources apply).
        /// </summary>
        public PdfDictionaryImpl Resources
        {
            get { return Dictionary.GetDictionary("Resources", m_provider); }
        }

        /// <summary>
        /// The glyph procedure with the name, or null.
        /// </summary>
        public PdfStreamImpl GetCharProc(string glyphName)
        {
            PdfDictionaryImpl charProcs = Dictionary.GetDictionary("CharProcs", m_provider);
            if (charProcs == null || glyphName == null)
                return null;

            return charProcs.GetStream(glyphName, m_provider);
        }

        /// <summary>
        /// The glyph of a code: the name of its procedure in /CharProcs.
        /// </summary>
        internal override Glyph GetGlyph(byte code)
        {
            CharacterEncoding encoding = FontEncoding;
            string name = encoding != null ? encoding.GetGlyphName(code) : null;
            return new Glyph(name ?? ".notdef");
        }

        /// <summary>
        /// The width from /Widths, which is in glyph space, scaled by the /FontMatrix to
        /// thousandths of the font size.
        /// </summary>
        public override int GetCharWidth(char ch)
        {
            if (m_type3Widths == null)
            {
                m_type3Widths = new Dictionary<char, int>();
                PdfArrayImpl widths = Dictionary.GetArray("Widths", m_provider);
                double scale = FontMatrix[0] * 1000;
                for (int i = 0; widths != null && i < widths.Count; i++)
                {
                    double width = widths.GetReal(i, m_provider);
                    m_type3Widths[(char)(FirstChar + i)] = double.IsNaN(width) ? 0 : (int)System.Math.Round(width * scale);
                }
            }

            return ParserUtils.GetCharWidth(ch, (char)FirstChar, (char)LastChar, m_type3Widths, 0);
        }

        public override FontDictionary Copy(IDocument newDocument, FontImpl owner, CopiedIndirectObjects copiedObjects)
        {
            return new Type3FontDictionary(newDocument, owner, this, copiedObjects);
        }
    }
}
