// Stand-in for the TIFF library's FieldValue (namespace BitMiracle.LibTiff.Classic): one value of a
// tag as Tiff.GetField returns it (a number, a string or an array), which Tiff.SetField also
// accepts.
using System;

namespace BitMiracle.LibTiff.Classic
{
    public class FieldValue
    {
        private object m_value;

        internal FieldValue(object value)
        {
            m_value = value;
        }

        public object Value
        {
            get { return m_value; }
        }

        public int ToInt()
        {
            return Convert.ToInt32(m_value);
        }

        public byte[] ToByteArray()
        {
            return m_value as byte[];
        }

        public int[] ToIntArray()
        {
            return m_value as int[];
        }
    }
}
