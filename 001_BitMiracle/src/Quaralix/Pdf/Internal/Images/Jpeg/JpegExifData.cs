using System.Collections.Generic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg
{
    internal class JpegExifData
    {
        // constants from "http://www.exif.org/Exif2-2.PDF"
        // some references:
        // http://msdn.microsoft.com/en-us/library/ms534416.aspx  <-- least information
        // http://www.exif.org/tag_errors_mail.html                <-- more information
        // http://www.exif.org/Exif2-1.PDF                         <-- PDF formats
        // http://www.exif.org/Exif2-2.PDF                         <-- PDF format
        // http://www.exif.org/tag_mapping_11-08-04excel.xls       <-- Excel spreadsheet with all constant information
        private const int ExifStartMarker = 0x002A; // indicates start of the exif data (0x002A)
        private const int ResolutionUnitTag = 0x128; // the tag for resoltution units (inches or cm)
        private const int XResolutionTag = 0x011A; // the tag for horizontal resolution
        private const int YResolutionTag = 0x011B; // the tag for vertical resolution
        private const int OrientationTag = 0x0112; // the tag for orientation (1 to 8, 1 is upright)
        private const int ColorspaceTag = unchecked((int)0xA001); // the tag for colorspace
        private const int ExifOffsetTag = unchecked((int)0x8769); // offset to private exif tag section
        private const int InteropOffset = unchecked((int)0xA005); // offset to interoperability exif tag section

        // exif format types
        private const int FormatByte = 1;    // no interpretation, can have multiple values
        private const int FormatString = 2;    // single string with format null-terminated-string
        private const int FormatUShort = 3;    // unsigned 16-bit value, can have multiple values
        private const int FormatULong = 4;    // unsigned 32-bit value, can have multiple values
        private const int FormatURational = 5;    // unsigned 64-bit value, can have multiple values
        private const int FormatSByte = 6;    // no interpretation, can have multiple values
        private const int FormatUndefined = 7;    // no interpretation, single value
        private const int FormatSShort = 8;    // signed 16-bit value, can have multiple values
        private const int FormatSLong = 9;    // signed 32-bit value, can have multiple values
        private const int FormatSRational = 10;   // signed 64-bit value, can have multiple values
        private const int FormatSingle = 11;   // single precision floating point value
        private const int FormatDouble = 12;   // double precision floating point value
        private const int FormatCount = 12;   // the total number of exif formats

        /// <summary>
        /// Gets list of bytes per each type of EXIF tag.
        /// </summary>
        private static readonly int[] BytesPerFormat =
        {
            0,  // unused
            1,  // unsigned byte
            1,  // ascii string
            2,  // unsigned short
            4,  // unsigned long
            8,  // unsigned rational
            1,  // signed byte
            1,  // undefined
            2,  // signed short
            4,  // signed long
            8,  // signed rational
            4,  // single float
            8   // double float
        };

        private byte[] m_bytes;
        private HashSet<int> m_visitedDirectories;

        // Information about the interoperability we're currently reading
        private bool m_readingInteroperabilityTag;

        private float m_resolutionUnit;
        private float m_resolutionX;
        private float m_resolutionY;
        private uint m_colorspace;
        private int m_orientation;
        private string m_interoperabilityIndex;

        private bool m_readAsLittleEndian = true;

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
        /// Gets the EXIF orientation of the stored pixels: 1 (upright) to 8, or 0 when absent.
        /// </summary>
        public int Orientation
        {
            get { return m_orientation; }
        }

        public bool IsStandardRgb
        {
            get { return m_colorspace == 1 || (m_colorspace == 0xFFFF && m_interoperabilityIndex == "R98" + '\0'); }
        }

        public bool IsAdobeRgb
        {
            get { return m_colorspace == 0xFFFF && m_interoperabilityIndex == "R03" + '\0'; }
        }

        public static bool IsUsable(byte[] exifBytes)
        {
            return exifTagPresent(0, exifBytes);
        }

        public void ReadFrom(byte[] exifBytes)
        {
            m_bytes = exifBytes;
            m_resolutionUnit = 0;
            m_resolutionX = 0;
            m_resolutionY = 0;

            if (!exifTagPresent(0, m_bytes))
                return;

            // The next two bytes indicate what byte order is to follow; either big endian
            // or little endian so read the BigEndian as string
            string exifOrder = readExifOrderTag(6);

            if (exifOrder == "II")
            {
                // byte stream is in little endian style
                m_readAsLittleEndian = false;
            }
            else if (exifOrder == "MM")
            {
                // byte stream is big endian
                m_readAsLittleEndian = true;
            }
            else
            {
                // invalid byte stream
                return;
            }

            // Following 2 bytes contain 2A00 as start identifier
            int startMarker = readShort(8);

            if (startMarker != ExifStartMarker)
                return;

            // The long at 10 contains the offset to the first exif directory which is indicated as the return value
            // it is the offset relative to the beginning of the exif identifier
            int offset = readInt(10);

            // go to the first directory passed to this fuction, in this directory we expect the orientation tag
            // the fuction will call itself recursively
            m_visitedDirectories = new HashSet<int>();
            processExifDirectory(14, 6, exifBytes.Length - 4);

            // if going to the offset is not 8, then we have something that needs processing
            // normally this will be just a reserved filled directory with a couple of times fF or 0.
            // but some camera show very specific info here like colorspace and some additional resolution info
            // this tags are processed if present.
            if (offset > 8)
                processExifDirectory(14 + offset - 8, 6, exifBytes.Length - 4);
        }

        private static bool exifTagPresent(int pos, byte[] bytes)
        {
            string exifStart = StringUtils.Latin1Encoding.GetString(bytes, pos, 4);
            if (exifStart != "Exif")
                return false;

            return true;
        }

        private string readExifOrderTag(int pos)
        {
            return StringUtils.Latin1Encoding.GetString(m_bytes, pos, 2);
        }

        private void processExifDirectory(int start, int offsetBase, int exifLength)
        {
            // Tracking visited starts stops loops when directory offsets point back at each other.
            if (!m_visitedDirectories.Add(start))
                return;

            int numberOfTags = readShort(start);

            if (start + 2 + (numberOfTags * 12) > offsetBase + exifLength)
                return;

            for (int i = 0; i < numberOfTags; ++i)
            {
                int dirStart = start + 2 + 12 * i;

                int tag = readShort(dirStart);
                int format = readShort(dirStart + 2);
                int components = readInt(dirStart + 4);

                if (format - 1 >= FormatCount)
                    return;

                int valueStart = dirStart + 8;
                int byteCount = components * BytesPerFormat[format];

                if (byteCount > 4)
                {
                    int dataOffset = readInt(dirStart + 8);

                    // If it's bigger than 4 bytes, the dir entry contains an offset
                    if (dataOffset + byteCount > exifLength)
                        return;

                    valueStart = offsetBase + dataOffset;
                }

                // We are now ready to process the tag
                processTag(tag, format, valueStart);

                // Check for offset tags that are outside the base Exif directory.
                // If we got them then process the data accordingly.
                if (tag == ExifOffsetTag || tag == InteropOffset)
                {
                    // Offset to a sub Exif IFD has been detected. Read the tag
                    // value and recursively process the sub Exif IFD.

                    int subdirOffset = readInt(valueStart);
                    if (subdirOffset > 8)
                    {
                        int subStart = offsetBase + subdirOffset;

                        if (subStart < offsetBase || subStart > offsetBase + exifLength)
                            return;
                        this.m_readingInteroperabilityTag = tag == InteropOffset;
                        processExifDirectory(subStart, offsetBase, exifLength);
                        this.m_readingInteroperabilityTag = false;
                    }
                }
            }

            // In addition to entries in this directory, an Exif IFD may contain a link to
            // another IFD. If present, read it and recursively process this IFD as well.
            int finalLinkOffset = readShort(start + 2 + 12 * numberOfTags);

            if (finalLinkOffset != 0)
            {
                int finalLinkStart = offsetBase + finalLinkOffset;

                if (finalLinkStart < offsetBase || finalLinkStart > offsetBase + exifLength)
                    return;

                processExifDirectory(finalLinkStart, offsetBase, exifLength);
            }
        }

        private void processTag(int tag, int format, int valueStart)
        {
            switch (tag)
            {
                case 1: // interoperability tag
                    if (m_readingInteroperabilityTag && valueStart + 4 < m_bytes.Length)
                        m_interoperabilityIndex = StringUtils.Latin1Encoding.GetString(m_bytes, valueStart, 4);
                    break;

                case ResolutionUnitTag: // resolution unit
                    switch ((int)convertAnyFormat(valueStart, format))
                    {
                        case 1:
                            m_resolutionUnit = 1;
                            break;

                        case 2:
                            m_resolutionUnit = 1;
                            break;

                        case 3:
                            m_resolutionUnit = 0.39370078f;
                            break;

                        case 4:
                            m_resolutionUnit = 0.03937008f;
                            break;

                        case 5:
                            m_resolutionUnit = 3.937008e-05f;
                            break;
                    }

                    break;

                case XResolutionTag: // image X resolution
                    m_resolutionX = (float)convertAnyFormat(valueStart, format);
                    break;

                case YResolutionTag: // image Y resolution
                    m_resolutionY = (float)convertAnyFormat(valueStart, format);
                    break;

                case ColorspaceTag: // colorspace type
                    m_colorspace = (uint)convertAnyFormat(valueStart, format);
                    break;

                case OrientationTag: // image orientation
                    m_orientation = (int)convertAnyFormat(valueStart, format);
                    break;
            }
        }

        // This convert value for tags where tags data format is "Any".
        private double convertAnyFormat(int valueStart, int format)
        {
            double convertedValue = 0;

            switch (format)
            {
                case FormatByte:
                case FormatSByte:
                    convertedValue = m_bytes[valueStart];
                    break;

                case FormatUShort:
                case FormatSShort:
                    convertedValue = readShort(valueStart);
                    break;

                case FormatULong:
                case FormatSLong:
                    convertedValue = readInt(valueStart);
                    break;

                case FormatURational:
                case FormatSRational:
                    int num = readInt(valueStart);
                    int den = readInt(valueStart + 4);

                    if (den == 0)
                        convertedValue = 0;
                    else
                        convertedValue = (double)num / (double)den;

                    break;
            }

            return convertedValue;
        }

        private int readShort(int pos)
        {
            if (pos + 2 >= m_bytes.Length)
                return -1;

            int a = m_bytes[pos + 0];
            int b = m_bytes[pos + 1];

            if (m_readAsLittleEndian)
                return (a << 8) + b;

            return a + (b << 8);
        }

        private int readInt(int pos)
        {
            if (pos + 4 >= m_bytes.Length)
                return -1;

            var bytes = new byte[4];
            for (int i = 0; i < 4; i++)
                bytes[i] = m_bytes[pos++];

            if (m_readAsLittleEndian)
                return bytes[0] << 24 | (bytes[1] & 255) << 16 | (bytes[2] & 255) << 8 | bytes[3] & 255;

            return bytes[3] << 24 | (bytes[2] & 255) << 16 | (bytes[1] & 255) << 8 | bytes[0] & 255;
        }
    }
}
