/*
 * Pulls the resolution unit and the X and Y resolution out of an EXIF block. ReadFrom checks for
 * the "Exif" signature, picks the byte order from the two characters at position 6, and checks for
 * the marker 0x2A at position 8. It then walks TIFF-style directories starting at position 14,
 * with every offset measured from position 6. processExifDirectory reads each 12-byte entry, hands
 * it to processTag, and follows sub-directory and next-directory links recursively. Reads past the
 * end yield -1 or 0 instead of throwing, and any bad count or offset abandons the current
 * directory.
 */
using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    internal class JpegExifData
    {
        /// <summary>
        /// Byte size of one value for each EXIF format code, indexed by the code itself (0 to 12);
        /// an entry's data size is this times its count.
        /// </summary>
        private static readonly int[] BytesPerFormat = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };
        private const int ExifStartMarker = 0x2A;
        private const int ResolutionUnitTag = 0x128;

        private const int XResolutionTag = 0x11A;
        private const int YResolutionTag = 0x11B;
        private const int ExifOffsetTag = 0x8769;
        private const int InteropOffset = 0xA005;

        private const int FormatByte = 1;
        private const int FormatString = 2;
        private const int FormatUShort = 3;
        private const int FormatULong = 4;
        private const int FormatURational = 5;
        private const int FormatSByte = 6;
        private const int FormatUndefined = 7;
        private const int FormatSShort = 8;
        private const int FormatSLong = 9;
        private const int FormatSRational = 10;
        private const int FormatSingle = 11;
        private const int FormatDouble = 12;
        private const int FormatCount = 12;

        /// <summary>
        /// Decides how readShort and readInt combine bytes: true takes the first byte as most
        /// significant, false takes the last. ReadFrom sets it from the order characters before the
        /// marker and the directories are read.
        /// </summary>
        private bool m_readAsLittleEndian = true;

        private byte[] m_bytes;
        /// <summary>
        /// Start positions of directories already walked during one ReadFrom call; a link back to
        /// one of them is ignored, so looping links cannot recurse forever.
        /// </summary>
        private HashSet<int> m_visitedDirectories;
        private float m_resolutionUnit;
        private float m_resolutionX;
        private float m_resolutionY;

        public JpegExifData()
        {
        }

        public float ResolutionUnit
        {
            get { return m_resolutionUnit; }
        }

        public float XResolution
        {
            get { return m_resolutionX; }
        }

        public float YResolution
        {
            get { return m_resolutionY; }
        }

        /// <summary>
        /// True when the bytes are at least four long and begin with "Exif"; nothing beyond the
        /// signature is checked.
        /// </summary>
        public static bool IsUsable(byte[] exifBytes)
        {
            return exifTagPresent(0, exifBytes);
        }

        public void ReadFrom(byte[] exifBytes)
        {
            m_bytes = exifBytes;
            // Results are reset first, so input rejected by the header checks leaves all three
            // properties at 0.
            m_resolutionUnit = 0;
            m_resolutionX = 0;
            m_resolutionY = 0;

            if (!exifTagPresent(0, m_bytes))
            {
                // not enough exif data
                return;
            }

            // "II" selects reading with the last byte most significant and "MM" the first; a null
            // result (fewer than eight bytes) matches neither and ends reading.
            string exifOrderTag = readExifOrderTag(6);
            if (exifOrderTag == "II")
            {
                m_readAsLittleEndian = false;
            }
            else if (exifOrderTag == "MM")
            {
                m_readAsLittleEndian = true;
            }
            else
            {
                // not a good sign
                return;
            }

            int startMarker = readShort(8);
            if (startMarker != ExifStartMarker)
            {
                // not a good sign
                return;
            }

            // The four bytes at position 10 hold the first directory's offset relative to position
            // 6. The directory at 14 (offset 8) is always walked, and an offset such as 20 also
            // walks the one at 14 + 20 - 8 = 26.
            int firstOffset = readInt(FormatSRational);
            m_visitedDirectories = new HashSet<int>();
            processExifDirectory(14, 6, exifBytes.Length - 4);

            if (firstOffset > 8)
                processExifDirectory(14 + firstOffset - 8, 6, exifBytes.Length - 4);
        }

        private static bool exifTagPresent(int pos, byte[] bytes)
        {
            // Requires four bytes from pos, so an array shorter than four bytes returns false here
            // instead of throwing in GetString.
            if (pos < 0 || bytes.Length - 4 < pos)
                return false;

            string s = StringUtils.Latin1Encoding.GetString(bytes, pos, 4);
            if (s != "Exif")
                return false;

            return true;
        }

        private string readExifOrderTag(int pos)
        {
            if (pos < 0 || m_bytes.Length - 2 < pos)
                return null;

            return StringUtils.Latin1Encoding.GetString(m_bytes, pos, 2);
        }

        // Start: index to start of directory, must be followed by 2 byte entry count
        // offsetBase: Offset to add to all offset values.
        // exifLength: size of the EXIF marker.
        private void processExifDirectory(int start, int offsetBase, int exifLength)
        {
            // HashSet.Add returns false for a start that was already seen, which ends this call
            // before anything is read.
            if (!m_visitedDirectories.Add(start))
            {
                // directory already processed
                return;
            }

            // readShort yields -1 past the end, which the negative check catches. The whole entry
            // table must end within offsetBase + exifLength: with start 14 and 3 entries it spans
            // positions 14 to 52.
            int entryCount = readShort(start);
            if (entryCount < 0 || start + 2 + entryCount * 12 > offsetBase + exifLength)
            {
                // bogus directory doing this
                return;
            }

            for (int i = 0; i < entryCount; i++)
            {
                // Each entry is 12 bytes: tag (2), format (2), count (4), then a 4-byte field that
                // holds either the value or an offset to it.
                int entryOffset = start + 2 + 12 * i;

                int tag = readShort(entryOffset);
                int format = readShort(entryOffset + 2);
                int count = readInt(entryOffset + 4);

                // A format above 12, or -1 from a short read, ends the whole directory, including
                // later entries and the next-directory link.
                if (format < 0 || format - 1 >= FormatCount)
                {
                    // (-1) catches illegal zeros
                    return;
                }

                int valueStart = entryOffset + 8;
                // Computed as long so that a huge count cannot overflow. Data of at most 4 bytes
                // sits inline in the entry's last field, for example one unsigned short (2 bytes).
                // Larger data, such as one rational (8 bytes), lives at offsetBase plus the stored
                // offset.
                long bytesUsed = (long)count * BytesPerFormat[format];
                if (bytesUsed > 4)
                {
                    // Entry value offset 
                    int offset = readInt(entryOffset + 8);
                    // A negative offset, or data ending past exifLength, abandons the directory.
                    if (offset < 0 || offset + bytesUsed > exifLength)
                    {
                        // bogus value offset
                        return;
                    }

                    // Entry value offset
                    valueStart = offsetBase + offset;
                }

                processTag(tag, format, valueStart);

                // For the EXIF and interoperability pointer tags, the value is a 4-byte offset to
                // a nested directory. Offsets of 8 or less are skipped, and a target outside
                // offsetBase to offsetBase + exifLength abandons this directory.
                if (tag == ExifOffsetTag || tag == InteropOffset)
                {
                    int subdirOffset = readInt(valueStart);
                    if (subdirOffset > 8)
                    {
                        int subdirStartOffset = offsetBase + subdirOffset;
                        if (subdirStartOffset < offsetBase ||
                            subdirStartOffset > offsetBase + exifLength)
                        {
                            // bogus EXIF SubIFD offset
                            return;
                        }

                        processExifDirectory(subdirStartOffset, offsetBase, exifLength);
                    }
                }
            }

            // After the entries comes the link to the next directory, read here as a 16-bit value.
            // A value of 0 ends the chain, and -1 from a read past the end lands below offsetBase
            // and is rejected.
            int offsetVal = readShort(start + 2 + 12 * entryCount);
            if (offsetVal != 0)
            {
                // storing the values from first image
                int subdirStartOffset = offsetBase + offsetVal;
                if (subdirStartOffset < offsetBase ||
                    subdirStartOffset > offsetBase + exifLength)
                {
                    // bogus EXIF SubIFD offset
                    return;
                }

                processExifDirectory(subdirStartOffset, offsetBase, exifLength);
            }
        }

        /// <summary>
        /// Only the resolution unit, X resolution and Y resolution tags are kept; all other tags
        /// are ignored.
        /// </summary>
        private void processTag(int tag, int format, int valueStart)
        {
            switch (tag)
            {
                case ResolutionUnitTag:
                    // Unit codes 1 and 2 give a factor of 1, 3 gives 1/2.54, 4 gives 1/25.4 and 5
                    // gives 1/25400; any other code leaves the previous factor unchanged.
                    switch ((long)convertAnyFormat(valueStart, format))
                    {
                        case 1:
                            m_resolutionUnit = 1f;
                            break;
                        case 2:
                            m_resolutionUnit = 1f;
                            break;
                        case 3:
                            m_resolutionUnit = 1 / 2.54f;
                            break;
                        case 4:
                            m_resolutionUnit = 1 / 25.4f;
                            break;
                        case 5:
                            m_resolutionUnit = 1 / (1000 * 25.4f);
                            break;
                    }

                    break;
                // Assume 1 cm = 10 mm
                case XResolutionTag:
                    m_resolutionX = (float)convertAnyFormat(valueStart, format);
                    break;
                case YResolutionTag:
                    m_resolutionY = (float)convertAnyFormat(valueStart, format);
                    break;
            }
        }

        /// <summary>
        /// Returns an entry's first value as a double, with signed and unsigned codes sharing the
        /// same reads. Rationals divide numerator by denominator, so 72/1 gives 72 and a zero
        /// denominator gives 0. Strings, undefined, single and double formats give 0.
        /// </summary>
        private double convertAnyFormat(int valueStart, int format)
        {
            double value = 0;

            switch (format)
            {
                case FormatSByte:
                case FormatByte:
                    if (valueStart >= 0 && valueStart < m_bytes.Length)
                        value = m_bytes[valueStart];
                    break;
                case FormatSShort:
                case FormatUShort:
                    value = readShort(valueStart);
                    break;
                case FormatSLong:
                case FormatULong:
                    value = readInt(valueStart);
                    break;
                case FormatSRational:
                case FormatURational:
                    int n = readInt(valueStart);
                    int d = readInt(valueStart + 4);

                    if (d == 0)
                        value = 0;
                    else
                        value = ((double)n) / d;

                    break;
            }

            return value;
        }

        /// <summary>
        /// Returns -1 when pos is negative or falls within the last two bytes. With the flag true,
        /// bytes 0x01 0x02 give 0x0102 (258); with it false they give 0x0201 (513).
        /// </summary>
        private int readShort(int pos)
        {
            if (pos < 0 || pos >= m_bytes.Length - 2)
                return -1;

            int d0 = m_bytes[pos];
            int d1 = m_bytes[pos + 1];
            if (m_readAsLittleEndian)
                return (d0 << 8) + d1;

            return d0 + (d1 << 8);
        }

        /// <summary>
        /// Uses the same byte-order scheme over four bytes; a stored value of -1 reads the same as
        /// an out-of-range position.
        /// </summary>
        private int readInt(int pos)
        {
            if (pos < 0 || pos >= m_bytes.Length - 4)
                return -1;

            byte[] b = new byte[4];
            for (int i = 0; i < 4; ++i)
                b[i] = m_bytes[pos++];

            if (m_readAsLittleEndian)
                return (b[0] << 24) | ((b[1] & 0xff) << 16) | ((b[2] & 0xff) << 8) | (b[3] & 0xff);

            return (b[3] << 24) | ((b[2] & 0xff) << 16) | ((b[1] & 0xff) << 8) | (b[0] & 0xff);
        }
    }
}
