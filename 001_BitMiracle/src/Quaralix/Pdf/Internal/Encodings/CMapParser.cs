/*
 * Parse copies the CMap program into memory, tokenizes it with the content-stream parser, and
 * hands the operands of each end operator to the CMap in groups of two or three. Codes must be
 * hexadecimal strings. An entry is skipped when an operand is missing or of the wrong kind, and an
 * unfinished group at the end is dropped. Unicode destinations are hex strings read as big-endian
 * UTF-16, or glyph names resolved through GlyphNames. Each bfrange goes through addBfRange, which
 * takes either an array of destinations or one start string that it counts up from.
 */
using System.IO;
using System.Text;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Pdf.Internal.PageOperations;
using BitMiracle.Quaralix.Pdf.Internal.Parsing;

namespace BitMiracle.Quaralix.Pdf.Internal.Encodings
{
    /// <summary>
    /// Reads the operators of a CMap program (an embedded CMap or a ToUnicode stream):
    /// codespace ranges, CID mappings (cidchar, cidrange), Unicode mappings (bfchar, bfrange)
    /// and /WMode. The program is read as a content stream: the entries of a block are the
    /// operands of its end operator.
    /// </summary>
    internal static partial class CMapParser
    {
        public static void Parse(Stream stream, CMap cmap)
        {
            // The source is copied in full and rewound, so parsing starts at position zero of the
            // copy whatever the source's position was.
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;

            foreach (PageOperation operation in ContentStreamParser.Parse(data, false, null))
            {
                int count = operation.OperandCount;
                switch (operation.Operator)
                {
                    case "endcodespacerange":
                        // Operands are taken in pairs while both items exist, so five operands
                        // give two ranges and the fifth is ignored.
                        for (int i = 0; i + 1 < count; i += 2)
                        {
                            byte[] low = getBytes(operation, i);
                            byte[] high = getBytes(operation, i + 1);
                            if (low != null && high != null)
                                cmap.AddCodespaceRange(low, high);
                        }
                        break;

                    case "endcidchar":
                        for (int i = 0; i + 1 < count; i += 2)
                        {
                            byte[] code = getBytes(operation, i);
                            PdfNumberImpl cid = operation.GetNumber(i + 1);
                            if (code != null && cid != null)
                                cmap.AddCidRange(code, code, (int)cid.IntValue);
                        }
                        break;

                    case "endcidrange":
                        // Operands come in triples: seven operands give two ranges, and the
                        // seventh is dropped.
                        for (int i = 0; i + 2 < count; i += 3)
                        {
                            byte[] low = getBytes(operation, i);
                            byte[] high = getBytes(operation, i + 1);
                            PdfNumberImpl cid = operation.GetNumber(i + 2);
                            if (low != null && high != null && cid != null)
                                cmap.AddCidRange(low, high, (int)cid.IntValue);
                        }
                        break;

                    case "endbfchar":
                        for (int i = 0; i + 1 < count; i += 2)
                        {
                            byte[] code = getBytes(operation, i);
                            string unicode = toUnicode(operation.GetOperand(i + 1));
                            if (code != null && unicode != null)
                                cmap.AddUnicode(CMap.ToCode(code), unicode);
                        }
                        break;

                    case "endbfrange":
                        for (int i = 0; i + 2 < count; i += 3)
                            addBfRange(cmap, operation, i);
                        break;

                    case "def":
                        // The key and value are the last two operands, so "/WMode 1 def" sets
                        // vertical writing, and any other def is ignored.
                        PdfNameImpl key = operation.GetName(count - 2);
                        PdfNumberImpl wmode = operation.GetNumber(count - 1);
                        if (key != null && key.Value == "WMode" && wmode != null)
                            cmap.WMode = (int)wmode.IntValue;
                        break;
                }
            }
        }

        private static void addBfRange(CMap cmap, PageOperation operation, int i)
        {
            byte[] lowBytes = getBytes(operation, i);
            byte[] highBytes = getBytes(operation, i + 1);
            if (lowBytes == null || highBytes == null)
                return;

            int low = CMap.ToCode(lowBytes);
            int high = CMap.ToCode(highBytes);
            PdfArrayImpl destinations = operation.GetOperand(i + 2) as PdfArrayImpl;
            if (destinations != null)
            {
                // an array of destinations, one per code
                for (int j = 0; j < destinations.Count && low + j <= high; j++)
                {
                    string unicode = toUnicode(destinations[j]);
                    if (unicode != null)
                        cmap.AddUnicode(low + j, unicode);
                }

                return;
            }

            byte[] startBytes = getBytes(operation, i + 2);
            if (startBytes == null)
                return;

            string start = utf16(startBytes);
            // An empty start string gives no mappings for the whole range.
            if (start.Length == 0)
                return;

            // The last character of the destination goes up with the code.
            string prefix = start.Substring(0, start.Length - 1);
            char last = start[start.Length - 1];
            // With start <00410042> and codes 5 to 7, the prefix is "A" and the last char is 'B',
            // so the codes map to "AB", "AC" and "AD". At most 65536 codes are mapped per range.
            for (int code = low; code <= high && code - low <= 0xFFFF; code++)
                cmap.AddUnicode(code, prefix + (char)(last + (code - low)));
        }

        /// <summary>
        /// The bytes of a hexadecimal string operand, or null for any other operand.
        /// </summary>
        private static byte[] getBytes(PageOperation operation, int index)
        {
            PdfStringImpl text = operation.GetOperand(index) as PdfStringImpl;
            return text != null && text.IsHex ? text.UnescapedBytes : null;
        }

        private static string toUnicode(PdfObjectImpl destination)
        {
            PdfStringImpl text = destination as PdfStringImpl;
            if (text != null)
                return text.IsHex ? utf16(text.UnescapedBytes) : null;

            PdfNameImpl name = destination as PdfNameImpl;
            return name != null ? GlyphNames.ToUnicode(name.Value) : null;
        }

        private static string utf16(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length / 2 + 1);
            // Bytes are read as big-endian pairs. An odd trailing byte after a pair is dropped:
            // three bytes give one character.
            for (int i = 0; i + 1 < bytes.Length; i += 2)
                sb.Append((char)((bytes[i] << 8) | bytes[i + 1]));

            // a single byte stands for itself
            if (bytes.Length == 1)
                sb.Append((char)bytes[0]);

            return sb.ToString();
        }
    }
}
