/*
 * Mutable holder for three text-data extraction settings: the mode, whether font encodings are
 * preferred, and whether neighbouring chunks are merged. Setters store values without checks, and
 * both flags stay false until set.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Text.Options
{
    internal class TextDataExtractionOptions
    {
        private TextDataExtractionMode m_mode;
        private bool m_preferFontEncodings;
        private bool m_mergeNeighbourTextChunks;

        public TextDataExtractionMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public bool PreferFontEncodings
        {
            get { return m_preferFontEncodings; }
            set { m_preferFontEncodings = value; }
        }

        public bool MergeNeighbourTextChunks
        {
            get { return m_mergeNeighbourTextChunks; }
            set { m_mergeNeighbourTextChunks = value; }
        }
    }
}
