using System.Collections.Generic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// The mapping of a font's ToUnicode CMap: character codes to the Unicode text they stand for.
    /// </summary>
    internal partial class ToUnicodeStream
    {
        private readonly Dictionary<int, string> m_map = new Dictionary<int, string>();

        /// <summary>
        /// Reads the bfchar and bfrange mappings of a ToUnicode CMap program.
        /// </summary>
        public static ToUnicodeStream Parse(Stream stream)
        {
            return CMap.Parse(stream).Unicode;
        }

        public void Add(int code, string unicode)
        {
            m_map[code] = unicode;
        }

        public bool TryGetUnicode(int code, out string unicode)
        {
            return m_map.TryGetValue(code, out unicode);
        }
    }
}
