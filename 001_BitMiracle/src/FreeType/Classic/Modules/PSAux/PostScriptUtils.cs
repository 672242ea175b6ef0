/*
 * Classifies characters and matches keywords while scanning PostScript text held in byte arrays.
 * IS_PS_DELIM joins the whitespace and special-character tests, and IS_PS_TOKEN uses it to require
 * that a matched keyword is followed by a delimiter.
 */
using System.Text;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal static class PostScriptUtils
    {
        public static bool IS_PS_NEWLINE(char ch)
        {
            return ((ch) == '\r' || (ch) == '\n');
        }

        public static bool IS_PS_SPACE(char ch)
        {
            // NUL is treated as whitespace along with space, CR, LF, tab and form feed.
            return ((ch) == ' ' || IS_PS_NEWLINE(ch) || (ch) == '\t' || (ch) == '\f' || (ch) == '\0');
        }

        public static bool IS_PS_SPECIAL(char ch)
        {
            return ((ch) == '/' || (ch) == '(' || (ch) == ')' || (ch) == '<' || (ch) == '>' ||
                    (ch) == '[' || (ch) == ']' || (ch) == '{' || (ch) == '}' || (ch) == '%');
        }

        public static bool IS_PS_DELIM(char ch)
        {
            return (IS_PS_SPACE(ch) || IS_PS_SPECIAL(ch));
        }

        public static bool IS_PS_DIGIT(char ch)
        {
            return ((ch) >= '0' && ch <= '9');
        }

        public static bool IS_PS_XDIGIT(char ch)
        {
            return (IS_PS_DIGIT(ch) ||
                ((ch) >= 'A' && (ch) <= 'F') ||
                ((ch) >= 'a' && (ch) <= 'f'));
        }

        /// <summary>
        /// The first byte is read before any bounds check, so currentPosition must be a valid index
        /// and token must be non-empty.
        /// </summary>
        public static bool IS_PS_TOKEN(byte[] block, int length, int currentPosition, string token)
        {
            if (block[currentPosition] != (byte)token[0])
                return false;

            // len reaches one byte past the token, to the byte that must be a delimiter. For
            // example, "def" at position 10 in a block of length 20 gives len 4, so block[13] is
            // tested and then bytes 10 to 12 are compared.
            int len = token.Length + 1;
            if ((currentPosition + len) != length)
            {
                if ((currentPosition + len) > length || !IS_PS_DELIM((char)block[currentPosition + len - 1]))
                    return false;
            }

            return Utils.GetString(block, currentPosition, len - 1) == token;
        }
    }
}
