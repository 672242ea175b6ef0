using System;
using System.Collections.Generic;
using System.IO;

namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
    /// <summary>
    /// Writes TrueType font programs for embedding: a single face with all its tables, or a
    /// subset that keeps the outlines of the used glyphs only. A subset keeps the glyph ids (the
    /// other glyphs become empty), so a font shown with Identity-H and an identity CIDToGIDMap
    /// needs no new encoding; it has no cmap, name, OS/2 or post table, which a PDF viewer does
    /// not need.
    /// </summary>
    internal static partial class TrueTypeSubsetter
    {
        private static readonly string[] SubsetTables = new string[] { "cvt ", "fpgm", "glyf", "head", "hhea", "hmtx", "loca", "maxp", "prep" };

        private const int ArgsAreWords = 0x0001;
        private const int HaveScale = 0x0008;
        private const int MoreComponents = 0x0020;
        private const int HaveXYScale = 0x0040;
        private const int HaveTwoByTwo = 0x0080;

        /// <summary>
        /// The face as a font file of its own: the data as given for a single font, the face's
        /// tables for a face of a collection.
        /// </summary>
        public static byte[] GetWholeFont(TrueTypeFont font)
        {
            if (font.IsSingleFont)
                return font.Data;

            SortedDictionary<string, byte[]> tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string tag in font.TableTags)
                tables[tag] = font.GetTable(tag);

            return writeFont(tables, font.IsCff ? 0x4F54544Fu : 0x00010000u);
        }

        /// <summary>
        /// A font program with the outlines of the glyphs given, of glyph 0 and of the
        /// components of composite glyphs among them.
        /// </summary>
        public static byte[] Subset(TrueTypeFont font, ICollection<int> usedGlyphs)
        {
            SortedSet<int> keep = getGlyphsToKeep(font, usedGlyphs);

            MemoryStream glyf = new MemoryStream();
            byte[] loca = new byte[(font.NumGlyphs + 1) * 4];
            for (int gid = 0; gid < font.NumGlyphs; gid++)
            {
                writeUInt32(loca, gid * 4, (uint)glyf.Length);
                if (!keep.Contains(gid))
                    continue;

                byte[] glyph = font.GetGlyphData(gid);
                glyf.Write(glyph, 0, glyph.Length);
                while (glyf.Length % 4 != 0)
                    glyf.WriteByte(0);
            }

            writeUInt32(loca, font.NumGlyphs * 4, (uint)glyf.Length);

            SortedDictionary<string, byte[]> tables = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            foreach (string tag in SubsetTables)
            {
                byte[] table = font.GetTable(tag);
                if (table != null)
                    tables[tag] = table;
            }

            tables["glyf"] = glyf.ToArray();
            tables["loca"] = loca;

            // The new loca has long offsets.
            byte[] head = (byte[])tables["head"].Clone();
            head[50] = 0;
            head[51] = 1;
            tables["head"] = head;

            return writeFont(tables, 0x00010000u);
        }

        /// <summary>
        /// The glyphs a subset keeps: glyph 0, the used glyphs and, recursively, the components
        /// of composite glyphs.
        /// </summary>
        private static SortedSet<int> getGlyphsToKeep(TrueTypeFont font, ICollection<int> usedGlyphs)
        {
            SortedSet<int> keep = new SortedSet<int>();
            Stack<int> pending = new Stack<int>();
            pending.Push(0);
            foreach (int gid in usedGlyphs)
                pending.Push(gid);

            while (pending.Count > 0)
            {
                int gid = pending.Pop();
                if (gid < 0 || gid >= font.NumGlyphs || !keep.Add(gid))
                    continue;

                foreach (int component in getComponents(font.GetGlyphData(gid)))
                    pending.Push(component);
            }

            return keep;
        }

        private static List<int> getComponents(byte[] glyph)
        {
            List<int> components = new List<int>();
            if (glyph.Length < 10 || TrueTypeFont.ReadInt16(glyph, 0) >= 0)
                return components;

            int offset = 10;
            int flags;
            do
            {
                if (offset + 4 > glyph.Length)
                    break;

                flags = TrueTypeFont.ReadUInt16(glyph, offset);
                components.Add(TrueTypeFont.ReadUInt16(glyph, offset + 2));
                offset += 4;
                offset += (flags & ArgsAreWords) != 0 ? 4 : 2;
                if ((flags & HaveScale) != 0)
                    offset += 2;
                else if ((flags & HaveXYScale) != 0)
                    offset += 4;
                else if ((flags & HaveTwoByTwo) != 0)
                    offset += 8;
            }
            while ((flags & MoreComponents) != 0);

            return components;
        }

        private static byte[] writeFont(SortedDictionary<string, byte[]> tables, uint version)
        {
            int count = tables.Count;
            int entrySelector = 0;
            while ((2 << entrySelector) <= count)
                entrySelector++;

            int searchRange = (1 << entrySelector) * 16;
            int headerLength = 12 + count * 16;
            int length = headerLength;
            foreach (byte[] table in tables.Values)
                length += (table.Length + 3) & ~3;

            byte[] font = new byte[length];
            writeUInt32(font, 0, version);
            writeUInt16(font, 4, count);
            writeUInt16(font, 6, searchRange);
            writeUInt16(font, 8, entrySelector);
            writeUInt16(font, 10, count * 16 - searchRange);

            int headOffset = -1;
            int offset = headerLength;
            int index = 0;
            foreach (KeyValuePair<string, byte[]> pair in tables)
            {
                byte[] table = pair.Value;
                if (pair.Key == "head" && table.Length >= 12)
                {
                    // The whole-font checksum adjustment is computed with it set to 0.
                    writeUInt32(table, 8, 0);
                    headOffset = offset;
                }

                int r = 12 + index * 16;
                for (int i = 0; i < 4; i++)
                    font[r + i] = (byte)pair.Key[i];

                writeUInt32(font, r + 4, checksum(table));
                writeUInt32(font, r + 8, (uint)offset);
                writeUInt32(font, r + 12, (uint)table.Length);
                Buffer.BlockCopy(table, 0, font, offset, table.Length);
                offset += (table.Length + 3) & ~3;
                index++;
            }

            if (headOffset >= 0)
                writeUInt32(font, headOffset + 8, unchecked(0xB1B0AFBAu - checksum(font)));

            return font;
        }

        private static uint checksum(byte[] data)
        {
            uint sum = 0;
            for (int i = 0; i < data.Length; i += 4)
            {
                uint value = 0;
                for (int k = 0; k < 4; k++)
                {
                    value <<= 8;
                    if (i + k < data.Length)
                        value |= data[i + k];
                }

                sum = unchecked(sum + value);
            }

            return sum;
        }

        private static void writeUInt16(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        private static void writeUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }
    }
}
