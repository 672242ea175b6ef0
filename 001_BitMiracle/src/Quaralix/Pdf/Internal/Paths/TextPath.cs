/*
 * Holds an ordered list of text drawing operations. Each TextPathOperation groups parsed text
 * chunks with the brush, pen and line parameters used to draw them. Operations are appended with
 * Add and read back by index.
 */
using System.Collections.Generic;

using BitMiracle.Quaralix.Pdf.Internal.Text.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal.Paths
{
    internal class TextPath
    {
        private List<TextPathOperation> m_operations = new List<TextPathOperation>();

        public int Count
        {
            get { return m_operations.Count; }
        }

        public TextPathOperation GetAt(int index)
        {
            return m_operations[index];
        }

        public void Add(TextPathOperation operation)
        {
            m_operations.Add(operation);
        }
    }

    /// <summary>
    /// A plain data holder. Nothing here sets or checks its properties, so any of them may stay
    /// null.
    /// </summary>
    internal class TextPathOperation
    {
        public IEnumerable<ParsedTextData> TextChunks
        {
            get;
            set;
        }

        public BrushInfoImpl Brush
        {
            get;
            set;
        }

        public PenInfoImpl Pen
        {
            get;
            set;
        }

        public LineParameters LineParameters
        {
            get;
            set;
        }
    }
}
