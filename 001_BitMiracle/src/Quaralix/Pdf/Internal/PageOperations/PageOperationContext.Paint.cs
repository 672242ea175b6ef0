using System.Collections.Generic;

using BitMiracle.FreeType.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// What the painter keeps for paths, text and optional content: the path being built and
    /// the clip waiting for its painting operator, the text matrices, the text clip, the
    /// marked-content sections that hide what they hold, and the matrix of the default space
    /// patterns are placed in.
    /// </summary>
    internal sealed partial class PageOperationContext
    {
        private readonly Stack<bool> m_markedContent = new Stack<bool>();
        private readonly Dictionary<FT_Face, Dictionary<int, PagePath>> m_glyphOutlines = new Dictionary<FT_Face, Dictionary<int, PagePath>>();
        private int m_hiddenSections;

        public PagePath Path { get; set; }

        /// <summary>
        /// The clip set by W (false) or W* (true) for the next painting operator; null when none.
        /// </summary>
        public bool? PendingClip { get; set; }

        public PdfMatrix TextMatrix { get; set; }
        public PdfMatrix TextLineMatrix { get; set; }

        /// <summary>
        /// The glyph outlines of the text-clipping rendering modes collected since BT, in user
        /// space.
        /// </summary>
        public PagePath TextClip { get; set; }

        /// <summary>
        /// The CTM of the page's (or form's) default space, where pattern matrices start.
        /// </summary>
        public PdfMatrix PatternMatrix { get; set; }

        /// <summary>
        /// The optional content groups hidden in the default configuration (by object).
        /// </summary>
        public HashSet<PdfObjectImpl> HiddenGroups { get; set; }

        /// <summary>
        /// The /Name entries of the hidden groups, as text.
        /// </summary>
        public HashSet<string> HiddenGroupNames { get; set; }

        /// <summary>
        /// True inside a marked-content section that optional content hides.
        /// </summary>
        public bool IsHidden
        {
            get { return m_hiddenSections != 0; }
        }

        public void BeginMarkedContent(bool hidden)
        {
            m_markedContent.Push(hidden);
            if (hidden)
                m_hiddenSections++;
        }

        public void EndMarkedContent()
        {
            if (m_markedContent.Count != 0 && m_markedContent.Pop())
                m_hiddenSections--;
        }

        public Dictionary<int, PagePath> GetGlyphOutlines(FT_Face face)
        {
            Dictionary<int, PagePath> outlines;
            if (!m_glyphOutlines.TryGetValue(face, out outlines))
            {
                outlines = new Dictionary<int, PagePath>();
                m_glyphOutlines.Add(face, outlines);
            }

            return outlines;
        }
    }
}
