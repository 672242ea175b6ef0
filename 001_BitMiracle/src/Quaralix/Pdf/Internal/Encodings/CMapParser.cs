using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Core;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// Reads the operators of a CMap program (an embedded CMap or a ToUnicode stream):
    /// codespace ranges, CID mappings (cidchar, cidrange), Unicode mappings (bfchar, bfrange),
    /// usecmap and /WMode.
    /// </summary>
    internal static partial class CMapParser
    {
        private enum TokenKind
        {
            Hex,
            Literal,
            Name,
            Number,
            ArrayStart,
            ArrayEnd,
            Keyword,
        }

        private struct Token
        {
            public TokenKind Kind;
            public byte[] Bytes;
            public string Text;
        }

        public static void Parse(Stream stream, CMap cmap)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                data = ms.ToArray();
            }

            List<Token> tokens = tokenize(data);
            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                if (token.Kind != TokenKind.Keyword)
                    continue;

                switch (token.Text)
                {
                    case "begincodespacerange":
                        for (i++; i + 1 < tokens.Count && !isKeyword(tokens[i], "endcodespacerange"); i += 2)
                        {
                            if (tokens[i].Kind == TokenKind.Hex && tokens[i + 1].Kind == TokenKind.Hex)
                                cmap.AddCodespaceRange(tokens[i].Bytes, tokens[i + 1].Bytes);
                        }
                        break;

                    case "begincidchar":
                        for (i++; i + 1 < tokens.Count && !isKeyword(tokens[i], "endcidchar"); i += 2)
                        {
                            int cid;
                            if (tokens[i].Kind == TokenKind.Hex && tryGetInt(tokens[i + 1], out cid))
                                cmap.AddCidRange(tokens[i].Bytes, tokens[i].Bytes, cid);
                        }
                        break;

                    case "begincidrange":
                        for (i++; i + 2 < tokens.Count && !isKeyword(tokens[i], "endcidrange"); i += 3)
                        {
                            int cid;
                            if (tokens[i].Kind == TokenKind.Hex && tokens[i + 1].Kind == TokenKind.Hex && tryGetInt(tokens[i + 2], out cid))
                                cmap.AddCidRange(tokens[i].Bytes, tokens[i + 1].Bytes, cid);
                        }
                        break;

                    case "beginbfchar":
                        for (i++; i + 1 < tokens.Count && !isKeyword(tokens[i], "endbfchar"); i += 2)
                        {
                            if (tokens[i].Kind != TokenKind.Hex)
                                continue;

                            string unicode = toUnicode(tokens[i + 1]);
                            if (unicode != null)
                                cmap.AddUnicode(toCode(tokens[i].Bytes), unicode);
                        }
                        break;

                    case "beginbfrange":
                        for (i++; i + 2 < tokens.Count && !isKeyword(tokens[i], "endbfrange"); i += 3)
                        {
                            if (tokens[i].Kind != TokenKind.Hex || tokens[i + 1].Kind != TokenKind.Hex)
                                continue;

                            int low = toCode(tokens[i].Bytes);
                            int high = toCode(tokens[i + 1].Bytes);
                            if (tokens[i + 2].Kind == TokenKind.ArrayStart)
                            {
                                // an array of destinations, one per code
                                int j = i + 3;
                                for (int code = low; j < tokens.Count && tokens[j].Kind != TokenKind.ArrayEnd; j++, code++)
                                {
                                    string unicode = toUnicode(tokens[j]);
                                    if (unicode != null && code <= high)
                                        cmap.AddUnicode(code, unicode);
                                }

                                // the array took the place of one operand
                                i = j - 2;
                            }
                            else if (tokens[i + 2].Kind == TokenKind.Hex)
                            {
                                string start = utf16(tokens[i + 2].Bytes);
                                if (start.Length == 0)
                                    continue;

                                // The last character of the destination goes up with the code.
                                string prefix = start.Substring(0, start.Length - 1);
                                char last = start[start.Length - 1];
                                for (int code = low; code <= high && code - low <= 0xFFFF; code++)
                                    cmap.AddUnicode(code, prefix + (char)(last + (code - low)));
                            }
                        }
                        break;

                    case "usecmap":
                        if (i > 0 && tokens[i - 1].Kind == TokenKind.Name)
                            cmap.UseCMap = tokens[i - 1].Text;
                        break;

                    case "def":
                        int wmode;
                        if (i > 1 && tokens[i - 2].Kind == TokenKind.Name && tokens[i - 2].Text == "WMode" && tryGetInt(tokens[i - 1], out wmode))
                            cmap.WMode = wmode;
                        break;
                }
            }
        }

        private static bool isKeyword(Token token, string keyword)
        {
            return token.Kind == TokenKind.Keyword && token.Text == keyword;
        }

        private static bool tryGetInt(Token token, out int value)
        {
            value = 0;
            if (token.Kind != TokenKind.Number)
                return false;

            double number;
            if (!double.TryParse(token.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return false;

            value = (int)number;
            return true;
        }

        private static int toCode(byte[] bytes)
        {
            int code = 0;
            foreach (byte b in bytes)
                code = (code << 8) | b;

            return code;
        }

        private static string toUnicode(Token token)
        {
            if (token.Kind == TokenKind.Hex)
                return utf16(token.Bytes);

            if (token.Kind == TokenKind.Name)
                return GlyphNames.ToUnicode(token.Text);

            return null;
        }

        private static string utf16(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length / 2 + 1);
            for (int i = 0; i + 1 < bytes.Length; i += 2)
                sb.Append((char)((bytes[i] << 8) | bytes[i + 1]));

            // a single byte stands for itself
            if (bytes.Length == 1)
                sb.Append((char)bytes[0]);

            return sb.ToString();
        }

        private static List<Token> tokenize(byte[] data)
        {
            List<Token> tokens = new List<Token>();
            int pos = 0;
            while (pos < data.Length)
            {
                byte b = data[pos];
                if (PdfParserImpl.IsWhitespace(b))
                {
                    pos++;
                }
                else if (b == '%')
                {
                    while (pos < data.Length && data[pos] != '\n' && data[pos] != '\r')
                        pos++;
                }
                else if (b == '<' && pos + 1 < data.Length && data[pos + 1] == '<')
                {
                    pos += 2;
                }
                else if (b == '>' && pos + 1 < data.Length && data[pos + 1] == '>')
                {
                    pos += 2;
                }
                else if (b == '<')
                {
                    pos++;
                    List<byte> bytes = new List<byte>();
                    int high = -1;
                    while (pos < data.Length && data[pos] != '>')
                    {
                        int digit = PdfStringImpl.HexValue(data[pos++]);
                        if (digit < 0)
                            continue;

                        if (high < 0)
                        {
                            high = digit;
                        }
                        else
                        {
                            bytes.Add((byte)((high << 4) | digit));
                            high = -1;
                        }
                    }

                    if (high >= 0)
                        bytes.Add((byte)(high << 4));

                    pos++;
                    tokens.Add(new Token { Kind = TokenKind.Hex, Bytes = bytes.ToArray() });
                }
                else if (b == '(')
                {
                    int depth = 1;
                    int start = ++pos;
                    while (pos < data.Length && depth > 0)
                    {
                        if (data[pos] == '\\')
                            pos++;
                        else if (data[pos] == '(')
                            depth++;
                        else if (data[pos] == ')')
                            depth--;

                        pos++;
                    }

                    tokens.Add(new Token { Kind = TokenKind.Literal, Text = Encoding.ASCII.GetString(data, start, System.Math.Max(0, pos - start - 1)) });
                }
                else if (b == '[' || b == ']')
                {
                    tokens.Add(new Token { Kind = b == '[' ? TokenKind.ArrayStart : TokenKind.ArrayEnd });
                    pos++;
                }
                else if (b == '{' || b == '}' || b == '>' || b == ')')
                {
                    pos++;
                }
                else
                {
                    int start = pos;
                    if (b == '/')
                        pos++;

                    while (pos < data.Length && !PdfParserImpl.IsWhitespace(data[pos]) && !PdfParserImpl.IsDelimiter(data[pos]))
                        pos++;

                    if (b == '/')
                    {
                        tokens.Add(new Token { Kind = TokenKind.Name, Text = Encoding.ASCII.GetString(data, start + 1, pos - start - 1) });
                    }
                    else
                    {
                        if (pos == start)
                            pos++;

                        string text = Encoding.ASCII.GetString(data, start, pos - start);
                        bool number = (b >= '0' && b <= '9') || b == '-' || b == '+' || b == '.';
                        tokens.Add(new Token { Kind = number ? TokenKind.Number : TokenKind.Keyword, Text = text });
                    }
                }
            }

            return tokens;
        }
    }
}
