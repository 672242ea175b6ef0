namespace BitMiracle.Quaralix.Pdf.Internal.Core
{
    /// <summary>
    /// An object stored in an object stream: its number and the offset of its data from the
    /// start of the stream's object data.
    /// </summary>
    internal partial class ObjectInfo
    {
        private readonly int m_number;
        private readonly long m_offset;

        public ObjectInfo(int number, long offset)
        {
            m_number = number;
            m_offset = offset;
        }

        public int Number
        {
            get { return m_number; }
        }

        public long Offset
        {
            get { return m_offset; }
        }
    }
}
