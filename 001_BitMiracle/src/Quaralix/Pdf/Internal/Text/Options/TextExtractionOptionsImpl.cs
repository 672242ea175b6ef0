/*
 * Mutable holder for two text extraction settings, formatting and font-encoding preference; both
 * are false until set, and setters do no validation.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Text.Options
{
    internal class TextExtractionOptionsImpl
    {
        private bool m_withFormatting;
        private bool m_preferFontEncodings;

        public bool WithFormatting
        {
            get { return m_withFormatting; }
            set { m_withFormatting = value; }
        }

        public bool PreferFontEncodings
        {
            get { return m_preferFontEncodings; }
            set { m_preferFontEncodings = value; }
        }
    }
}
