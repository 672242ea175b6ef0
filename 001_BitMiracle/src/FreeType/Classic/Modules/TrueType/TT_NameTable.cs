using System;
using System.Globalization;
using System.Text;

namespace BitMiracle.FreeType.Classic.Modules.TrueType
{
    /// <summary>
    /// Name table entry, as defined in the 'name' table of a TrueType font.
    /// </summary>
    class TT_NameEntry
    {
        /// <summary>
        /// The name's platform ID.
        /// </summary>
        public ushort platformID;

        /// <summary>
        /// The name's encoding ID.
        /// </summary>
        public ushort encodingID;

        /// <summary>
        /// The name's language ID.
        /// </summary>
        public ushort languageID;

        /// <summary>
        /// The name's identifier.
        /// </summary>
        public ushort nameID;
        
        /// <summary>
        /// Name length in bytes.
        /// </summary>
        public ushort stringLength;
        
        /// <summary>
        /// Name offset from start of storage area (in bytes).
        /// </summary>
        public uint stringOffset;
        
        /// <summary>
        /// Name's string value (last byte must be 0).
        /// </summary>
        public byte[] stringValue;

        /// <summary>
        /// Name-record setters reuse the uint-then-truncate pattern; a negative raw value throws
        /// instead of wrapping.
        /// </summary>
        public static void ParsePlatformID(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.platformID = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseEncodingID(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.encodingID = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseLanguageID(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.languageID = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseNameID(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.nameID = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        public static void ParseStringLength(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.stringLength = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Kept as full uint because the offset is not truncated to 16 bits, unlike the other
        /// fields of the record.
        /// </summary>
        public static void ParseStringOffset(object obj, int index, object val)
        {
            TT_NameEntry profile = (TT_NameEntry)obj;
            profile.stringOffset = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// Returns the ASCII value of a given name table entry. This is only useful to extract ASCII 
        /// names from TrueType fonts.
        /// </summary>
        /// <param name="entry">The source name table entry.</param>
        /// <returns>The value.</returns>
        public static string tt_name_entry_ascii_from_utf16(TT_NameEntry entry)
        {
            // Length is in bytes and each UTF-16 unit takes two, so an odd length drops the final
            // byte; 11 bytes yield 5 characters.
            int len = entry.stringLength / 2;
            StringBuilder sb = new StringBuilder(len);

            // stringValue must be loaded and hold at least stringLength bytes, or the reader runs
            // past its end; a null buffer fails on the first read.
            byte[] buffer = entry.stringValue;
            int offset = 0;
            for (int i = 0; i < len; i++)
            {
                // Reads two bytes per step and advances offset by two, as the loop relies on it
                // doing.
                uint code = ByteArrayUtils.FT_NEXT_USHORT(buffer, ref offset);

                // some fonts are broken!
                if (code == 0)
                    break;

                // only use ASCII characters
                if (code < 32 || code > 127)
                    code = (uint)'?';

                sb.Append((char)code);
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Returns the ASCII value of a given name table entry. This is only useful to extract ASCII
        /// names from TrueType fonts. This works with _all_ TT_NameEntry records which pass
        /// TT_NameEntry_ascii_from_utf16.
        /// </summary>
        /// <param name="entry">The source name table entry.</param>
        /// <returns>The value.</returns>
        public static string tt_name_entry_ascii_from_other(TT_NameEntry entry)
        {
            // Here each byte is one character, so the loop length equals stringLength in bytes.
            int len = entry.stringLength;
            StringBuilder sb = new StringBuilder(len);

            byte[] buffer = entry.stringValue;
            int offset = 0;
            for (int i = 0; i < len; i++)
            {
                // Bytes are zero-extended, so values 128-255 fall into the '?' replacement below
                // rather than becoming negative.
                uint code = buffer[offset++];

                // some fonts are broken!
                if (code == 0)
                    break;

                // only use ASCII characters
                if (code < 32 || code > 127)
                    code = (uint)'?';

                sb.Append((char)code);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// 'name' table as defined in the TrueType specification.
    /// </summary>
    /// <remarks>This is the memory-based representation of the 'name' table.</remarks>
    class TT_NameTable
    {
        /// <summary>
        /// Format selector (must be 0).
        /// </summary>
        public ushort format;
        
        /// <summary>
        /// Number of name records.
        /// </summary>
        public uint numNameRecords;
        
        /// <summary>
        /// Offset to start of string storage (from start of table).
        /// </summary>
        public uint storageOffset;
        
        /// <summary>
        /// Table of name entries.
        /// </summary>
        public TT_NameEntry[] names = new TT_NameEntry[0];

        /// <summary>
        /// Stream object the name table is defined in.
        /// </summary>
        public FT_Stream stream;
        
        /// <summary>
        /// Format is stored as read; nothing here rejects a value other than 0.
        /// </summary>
        public static void ParseFormat(object obj, int index, object val)
        {
            TT_NameTable table = (TT_NameTable)obj;
            table.format = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Kept as uint; names starts empty and must be allocated separately from this count.
        /// </summary>
        public static void ParseNumNameRecords(object obj, int index, object val)
        {
            TT_NameTable table = (TT_NameTable)obj;
            table.numNameRecords = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseStorageOffset(object obj, int index, object val)
        {
            TT_NameTable table = (TT_NameTable)obj;
            table.storageOffset = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
    }
}
