/*
 * Maps character codes to glyph indices for one contiguous run of codes, stored as a first code
 * plus one glyph id per consecutive code, and reads, writes and sizes that table. ReadFrom and
 * WriteTo let the base class handle its part of the stream first, then share ReadWriteImpl for the
 * first code and entry count, then handle the glyph array. Lookups turn a code into an array
 * offset through getEntryIndexByFirstCode, and AddGlyphMapping grows the run at either end with
 * glyph 0 padding so the run stays contiguous.
 */
using System;
using System.Collections.Generic;

using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.FontLib
{
    internal class cmapFormat6 : cmapBase
    {
        private ushort m_firstCode;
        private ushort m_entryCount;
        /// <summary>
        /// Entry i holds the glyph for character code m_firstCode + i; AddGlyphMapping keeps
        /// m_entryCount equal to its length.
        /// </summary>
        private List<ushort> m_glyphIdArray = new List<ushort>();

        public cmapFormat6()
        {
            m_format = 6;
        }

        // ICopyable ---> //
        public override void Assign(cmapBase map)
        {
            var formatMap = map as cmapFormat6;
            if (formatMap != null)
            {
                // Self-assignment is skipped because clear() would otherwise empty the very list
                // about to be copied.
                if (this != formatMap)
                {
                    clear();
                    @set(formatMap);
                    m_firstCode = formatMap.m_firstCode;
                    m_entryCount = formatMap.m_entryCount;
                    // A new list is built so the two maps never share glyph storage.
                    m_glyphIdArray = new List<ushort>(formatMap.m_glyphIdArray);
                }
            }
            else
                throw new FontException("map has wrong type!");
        }

        // <--- ICopyable //

        // IRWStreamable --->//

        public override int ReadFrom(BinaryStream stream)
        {
            // Old entries are dropped first because the read glyphs are appended to the list, not
            // swapped in.
            clear();
            int nBytes = base.ReadFrom(stream);

            nBytes += ReadWriteImpl(stream, true);

            ushort[] glyphIdArrayTemp = stream.ReadUShortArray(m_entryCount);
            m_glyphIdArray.AddRange(glyphIdArrayTemp);
            // Each glyph id counts two bytes toward the returned total.
            nBytes += glyphIdArrayTemp.Length*2;

            return nBytes;
        }

        public override int WriteTo(BinaryStream stream)
        {
            int nBytes = base.WriteTo(stream);
            nBytes += ReadWriteImpl(stream, false);
            nBytes += stream.WriteUShortArray(m_glyphIdArray.ToArray());
            return nBytes;
        }

        public override int SizeOf()
        {
            int nSize = 0;
            nSize += base.SizeOf();
            nSize += 4; //1first+1count
            nSize += (m_glyphIdArray.Count)*2;
            return nSize;
        }

        // <---IRWStreamable//

        // IBaseMap --->//

        public override ushort GetGlyphIndex(ushort characterCode)
        {
            checkMap();
            ushort entryIndex = getEntryIndexByFirstCode(characterCode);

            // A code outside the run yields glyph 0.
            if (entryIndex >= m_entryCount)
                return 0;

            return m_glyphIdArray[entryIndex];
        }

        public override bool IsContainCharMapping(ushort characterCode)
        {
            ushort entryIndex = getEntryIndexByFirstCode(characterCode);
            return entryIndex < m_entryCount;
        }

        public override ushort GetCharacterCode(ushort glyphIndex)
        {
            checkMap();
            // Linear scan, so when several codes share a glyph the lowest code is returned; an
            // unmapped glyph gives 0.
            for (int i = 0; i < m_entryCount; ++i)
                if (m_glyphIdArray[i] == glyphIndex)
                    return (ushort) (m_firstCode + i);

            return 0;
        }

        public override void AddGlyphMapping(ushort characterCode, ushort glyphIndex)
        {
            checkMap();
            // For a code below the run, the run is extended downwards with glyph 0 entries.
            if (characterCode < m_firstCode)
            {
                m_glyphIdArray.InsertRange(0, new ushort[m_firstCode - characterCode]);
                m_firstCode = characterCode;
                m_entryCount = (ushort) m_glyphIdArray.Count;
            }

            ushort entryIndex = getEntryIndexByFirstCode(characterCode);

            // Example: first code 10 with three entries (codes 10 to 12); adding code 15 gives
            // index 5, so two zero entries are appended for codes 13 and 14, then the glyph,
            // leaving six entries.
            if (entryIndex < m_entryCount)
            {
                m_glyphIdArray[entryIndex] = glyphIndex;
            }
            else
            {
                // add 0-s
                ushort nCount = (ushort) (entryIndex - m_entryCount);
                for (ushort i = 0; i < nCount; ++i)
                    m_glyphIdArray.Add(0);

                m_glyphIdArray.Add(glyphIndex);
                m_entryCount = (ushort) m_glyphIdArray.Count;
            }
        }

        public override cmapBase Create()
        {
            return new cmapFormat6();
        }

        protected void clear()
        {
            m_glyphIdArray.Clear();
        }

        protected void checkMap()
        {
        }

        // <--- IBaseMap//

        private int ReadWriteImpl(BinaryStream stream, bool read)
        {
            int nBytes = 0;
            // The first code and entry count are two consecutive ushorts in both directions, so
            // reading and writing share this one order.
            if (read)
            {
                nBytes += stream.ReadUShort(out m_firstCode);
                nBytes += stream.ReadUShort(out m_entryCount);
            }
            else
            {
                nBytes += stream.WriteUShort(m_firstCode);
                nBytes += stream.WriteUShort(m_entryCount);
            }
            return nBytes;
        }

        private ushort getEntryIndexByFirstCode(ushort characterCode)
        {
            // A code below the run wraps to a large index, for example first code 100 and code 50
            // give 65485, which lies past the entries of a run of that size, so lookups report no
            // mapping.
            return characterCode >= m_firstCode
                ? (ushort) (characterCode - m_firstCode)
                : (ushort) (0xFFFF - m_firstCode + characterCode);
        }
    }
}
