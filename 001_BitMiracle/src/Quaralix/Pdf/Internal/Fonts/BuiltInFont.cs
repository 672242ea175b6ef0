using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// One of the standard 14 fonts added to the document. It is written as a simple Type1 font
    /// without a font program: the text fonts with WinAnsiEncoding, Symbol and ZapfDingbats with
    /// their own encoding (a character stands for the code with its number).
    /// </summary>
    internal sealed partial class BuiltInFont : CreatedFont
    {
        private readonly BuiltInFontMetrics m_metrics;

        public BuiltInFont(IDocument document, PdfBuiltInFont font)
            : base(document)
        {
            m_metrics = BuiltInFontMetrics.Get(font);
        }

        public override bool BuiltIn
        {
            get { return true; }
        }

        public override string Name
        {
            get { return m_metrics.Name; }
        }

        /// <summary>
        /// A standard font has no program to embed.
        /// </summary>
        public override bool IsEmbeddable()
        {
            return false;
        }

        public override double Ascent
        {
            get { return m_metrics.Ascent; }
        }

        public override double Descent
        {
            get { return m_metrics.Descent; }
        }

        public override PdfBox BBox
        {
            get { return m_metrics.BBox; }
        }

        public override bool GetUnderlineMetrics(out double position, out double thickness)
        {
            position = m_metrics.UnderlinePosition;
            thickness = m_metrics.UnderlineThickness;
            return true;
        }

        public override bool GetStrikeoutMetrics(out double position, out double thickness)
        {
            position = 0;
            thickness = 0;
            return false;
        }

        internal override bool HasGlyph(int codePoint)
        {
            return m_metrics.GetCode(codePoint) >= 0;
        }

        internal override double GetCharWidth(int codePoint)
        {
            int code = m_metrics.GetCode(codePoint);
            return code < 0 ? 0 : m_metrics.GetWidth(code);
        }

        /// <summary>
        /// One byte per character; a character the font has no glyph for gives code 0, which shows
        /// nothing.
        /// </summary>
        internal override byte[] EncodeText(string text)
        {
            List<byte> bytes = new List<byte>();
            foreach (int codePoint in GetCodePoints(text))
                bytes.Add((byte)Math.Max(m_metrics.GetCode(codePoint), 0));

            return bytes.ToArray();
        }

        protected override void writeObjects(PdfDictionaryImpl fontDictionary)
        {
            fontDictionary.AddName(KnownNames.Type, "Font");
            fontDictionary.AddName(KnownNames.Subtype, "Type1");
            fontDictionary.AddName(KnownNames.BaseFont, m_metrics.Name);
            if (!m_metrics.Symbolic)
                fontDictionary.AddName(KnownNames.Encoding, "WinAnsiEncoding");
        }
    }
}
