using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// The Unicode text of glyph names: the names of the predefined encodings, "uniXXXX"
    /// (one or more groups of four hex digits), "uXXXX" to "uXXXXXX", ligature names joined
    /// with "_", and names with a ".suffix".
    /// </summary>
    internal static partial class GlyphNames
    {
        private static readonly Dictionary<string, char> m_unicodes;

        static GlyphNames()
        {
            // here, not in the field's initializer: the table is in another part of the class,
            // and the initializers of the parts run in no set order
            m_unicodes = createTable();
        }

        /// <summary>
        /// The Unicode text of the glyph name, or null when the name is not known.
        /// </summary>
        public static string ToUnicode(string glyphName)
        {
            if (string.IsNullOrEmpty(glyphName))
                return null;

            char ch;
            if (m_unicodes.TryGetValue(glyphName, out ch))
                return ch.ToString();

            int dot = glyphName.IndexOf('.');
            if (dot > 0)
                return ToUnicode(glyphName.Substring(0, dot));

            if (dot == 0)
                return null;

            if (glyphName.IndexOf('_') > 0)
            {
                StringBuilder ligature = new StringBuilder();
                foreach (string part in glyphName.Split('_'))
                {
                    string text = ToUnicode(part);
                    if (text == null)
                        return null;

                    ligature.Append(text);
                }

                return ligature.ToString();
            }

            if (glyphName.Length >= 7 && (glyphName.Length - 3) % 4 == 0 && glyphName.StartsWith("uni", System.StringComparison.Ordinal))
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 3; i < glyphName.Length; i += 4)
                {
                    int value;
                    if (!tryParseHex(glyphName.Substring(i, 4), out value))
                        return null;

                    sb.Append((char)value);
                }

                return sb.ToString();
            }

            if (glyphName.Length >= 5 && glyphName.Length <= 7 && glyphName[0] == 'u')
            {
                int value;
                if (tryParseHex(glyphName.Substring(1), out value) && value <= 0x10FFFF && (value < 0xD800 || value > 0xDFFF))
                    return char.ConvertFromUtf32(value);
            }

            return null;
        }

        private static bool tryParseHex(string text, out int value)
        {
            // only upper-case hex digits are allowed in these names
            foreach (char c in text)
            {
                if (!(c >= '0' && c <= '9') && !(c >= 'A' && c <= 'F'))
                {
                    value = 0;
                    return false;
                }
            }

            return int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }

        private static Dictionary<string, char> createTable()
        {
            Dictionary<string, char> table = new Dictionary<string, char>(NameTable.Length / 2);
            for (int i = 0; i + 1 < NameTable.Length; i += 2)
                table[NameTable[i]] = (char)int.Parse(NameTable[i + 1], NumberStyles.HexNumber, CultureInfo.InvariantCulture);

            return table;
        }
    }
}
