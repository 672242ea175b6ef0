using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Encodings;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// The metrics of one of the standard 14 fonts, in thousandths of the font size. The values
    /// are in BuiltInFontMetrics.Tables.cs.
    /// </summary>
    internal sealed partial class BuiltInFontMetrics
    {
        private const int FirstCode = 32;

        private static readonly Dictionary<PdfBuiltInFont, BuiltInFontMetrics> s_metrics =
            new Dictionary<PdfBuiltInFont, BuiltInFontMetrics>();

        private static readonly CharacterEncoding s_winAnsi = new CharacterEncoding("WinAnsiEncoding");

        private readonly string m_name;
        private readonly int m_flags;
        private readonly int m_ascent;
        private readonly int m_descent;
        private readonly int[] m_bbox;
        private readonly int m_underlinePosition;
        private readonly int m_underlineThickness;
        private readonly short[] m_widths;

        private BuiltInFontMetrics(string name, int flags, int ascent, int descent, int[] bbox,
            int underlinePosition, int underlineThickness, short[] widths)
        {
            m_name = name;
            m_flags = flags;
            m_ascent = ascent;
            m_descent = descent;
            m_bbox = bbox;
            m_underlinePosition = underlinePosition;
            m_underlineThickness = underlineThickness;
            m_widths = widths;
        }

        public static BuiltInFontMetrics Get(PdfBuiltInFont font)
        {
            lock (s_metrics)
            {
                BuiltInFontMetrics metrics;
                if (!s_metrics.TryGetValue(font, out metrics))
                {
                    metrics = create(font);
                    s_metrics.Add(font, metrics);
                }

                return metrics;
            }
        }

        /// <summary>
        /// The PostScript name of the font (its /BaseFont).
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// True for Symbol and ZapfDingbats, whose codes are those of their own encoding.
        /// </summary>
        public bool Symbolic
        {
            get { return (m_flags & FontDescriptor.SymbolicFlag) != 0; }
        }

        public int Ascent
        {
            get { return m_ascent; }
        }

        public int Descent
        {
            get { return m_descent; }
        }

        public PdfBox BBox
        {
            get { return new PdfBox(m_bbox[0], m_bbox[3], m_bbox[2], m_bbox[1]); }
        }

        public int UnderlinePosition
        {
            get { return m_underlinePosition; }
        }

        public int UnderlineThickness
        {
            get { return m_underlineThickness; }
        }

        /// <summary>
        /// The code of the character in the font's encoding (WinAnsiEncoding for the text fonts),
        /// or -1 when the font has no glyph for it.
        /// </summary>
        public int GetCode(int codePoint)
        {
            int code = -1;
            if (Symbolic)
            {
                code = codePoint;
            }
            else if ((codePoint >= 32 && codePoint <= 126) || (codePoint >= 160 && codePoint <= 255))
            {
                code = codePoint;
            }
            else if (codePoint > 0 && codePoint <= 0xFFFF)
            {
                string character = ((char)codePoint).ToString();
                if (s_winAnsi.CanEncode(character))
                    code = s_winAnsi.GetBytes(character)[0];
            }

            if (code < FirstCode || code > 255 || m_widths[code - FirstCode] == 0)
                return -1;

            return code;
        }

        /// <summary>
        /// The advance width of the glyph with the code; 0 for a code without a glyph.
        /// </summary>
        public int GetWidth(int code)
        {
            if (code < FirstCode || code > 255)
                return 0;

            return m_widths[code - FirstCode];
        }
    }
}
