/*
 * Reads the header and tag table of a big-endian ICC color profile held in a VirtualStream and
 * pulls out its color space and a few descriptive text tags. Each loading entry point resets state
 * with setDefaults, assigns m_data, then calls processFile, which runs readHeader and then
 * readTags in that order because both read from the stream's current position. readTags collects
 * every 12-byte tag entry first and only then seeks to each tag body in processTag. The text found
 * there is kept in five string fields. Loaders that throw do so when processing fails or IsValid
 * rejects the parsed header fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class IccProfile
    {
        /// <summary>
        /// Expected value of the 32-bit header field read at byte offset 36; readHeader stops early
        /// and IsValid fails when it differs.
        /// </summary>
        private const int MagicNumber = 0x61637370;

        /// <summary>
        /// Values are stored as four ASCII bytes packed big-endian into an int, so they compare
        /// directly with what read32 returns; the ColorN members are aliases with the same values
        /// as the MCH members.
        /// </summary>
        private enum ColorSpaceSignature : int
        {
            //  SpaceSignatures
            Undefined = 0,
            XYZ = 0x58595A20, // 'XYZ ',
            Lab = 0x4C616220, // 'Lab ',
            Luv = 0x4C757620, // 'Luv ',
            YCbCr = 0x59436272, // 'YCbr',
            Yxy = 0x59787920, // 'Yxy ',
            Rgb = 0x52474220, // 'RGB ',
            Gray = 0x47524159, // 'GRAY',
            Hsv = 0x48535620, // 'HSV ',
            Hls = 0x484C5320, // 'HLS ',
            Cmyk = 0x434D594B, // 'CMYK',
            Cmy = 0x434D5920, // 'CMY ',

            MCH2 = 0x32434C52, // '2CLR',
            MCH3 = 0x33434C52, // '3CLR',
            MCH4 = 0x34434C52, // '4CLR',
            MCH5 = 0x35434C52, // '5CLR',
            MCH6 = 0x36434C52, // '6CLR',
            MCH7 = 0x37434C52, // '7CLR',
            MCH8 = 0x38434C52, // '8CLR',
            MCH9 = 0x39434C52, // '9CLR',
            MCHA = 0x41434C52, // 'ACLR',
            MCHB = 0x42434C52, // 'BCLR',
            MCHC = 0x43434C52, // 'CCLR',
            MCHD = 0x44434C52, // 'DCLR',
            MCHE = 0x45434C52, // 'ECLR',
            MCHF = 0x46434C52, // 'FCLR',
            Named = 0x6e6d636c, // 'nmcl',
            Color2 = 0x32434C52, // '2CLR',
            Color3 = 0x33434C52, // '3CLR',
            Color4 = 0x34434C52, // '4CLR',
            Color5 = 0x35434C52, // '5CLR',
            Color6 = 0x36434C52, // '6CLR',
            Color7 = 0x37434C52, // '7CLR',
            Color8 = 0x38434C52, // '8CLR',
            Color9 = 0x39434C52, // '9CLR',
            Color10 = 0x41434C52, // 'ACLR',
            Color11 = 0x42434C52, // 'BCLR',
            Color12 = 0x43434C52, // 'CCLR',
            Color13 = 0x44434C52, // 'DCLR',
            Color14 = 0x45434C52, // 'ECLR',
            Color15 = 0x46434C52, // 'FCLR',
        }

        /// <summary>
        /// Some members share a value, such as BlueColorant and BlueMatrixColumn, so a cast from
        /// read32 matches both names; processTag switches only on members with distinct values.
        /// </summary>
        private enum TagSignature : int
        {
            AToB0 = 0x41324230, // 'A2B0'
            AToB1 = 0x41324231, // 'A2B1'
            AToB2 = 0x41324232, // 'A2B2'
            BlueColorant = 0x6258595A, // 'bXYZ'
            BlueMatrixColumn = 0x6258595A, // 'bXYZ'
            BlueTRC = 0x62545243, // 'bTRC'
            BToA0 = 0x42324130, // 'B2A0'
            BToA1 = 0x42324131, // 'B2A1'
            BToA2 = 0x42324132, // 'B2A2'
            CalibrationDateTime = 0x63616C74, // 'calt'
            CharTarget = 0x74617267, // 'targ'
            ChromaticAdaptation = 0x63686164, // 'chad'
            Chromaticity = 0x6368726D, // 'chrm'
            ColorantOrder = 0x636C726F, // 'clro'
            ColorantTable = 0x636C7274, // 'clrt'
            ColorantTableOut = 0x636C6F74, // 'clot'
            ColorimetricIntentImageState = 0x63696973, // 'ciis'
            Copyright = 0x63707274, // 'cprt'
            CrdInfo = 0x63726469, // 'crdi'
            Data = 0x64617461, // 'data'
            DateTime = 0x6474696D, // 'dtim'
            DeviceMfgDesc = 0x646D6E64, // 'dmnd'
            DeviceModelDesc = 0x646D6464, // 'dmdd'
            DeviceSettings = 0x64657673, // 'devs'
            DToB0 = 0x44324230, // 'D2B0'
            DToB1 = 0x44324231, // 'D2B1'
            DToB2 = 0x44324232, // 'D2B2'
            DToB3 = 0x44324233, // 'D2B3'
            BToD0 = 0x42324430, // 'B2D0'
            BToD1 = 0x42324431, // 'B2D1'
            BToD2 = 0x42324432, // 'B2D2'
            BToD3 = 0x42324433, // 'B2D3'
            Gamut = 0x67616D74, // 'gamt'
            GrayTRC = 0x6b545243, // 'kTRC'
            GreenColorant = 0x6758595A, // 'gXYZ'
            GreenMatrixColumn = 0x6758595A, // 'gXYZ'
            GreenTRC = 0x67545243, // 'gTRC'
            Luminance = 0x6C756d69, // 'lumi'
            Measurement = 0x6D656173, // 'meas'
            MediaBlackPoint = 0x626B7074, // 'bkpt'
            MediaWhitePoint = 0x77747074, // 'wtpt'
            NamedColor2 = 0x6E636C32, // 'ncl2'//ICCv4
            OutputResponse = 0x72657370, // 'resp'
            PerceptualRenderingIntentGamut = 0x72696730, // 'rig0'
            Preview0 = 0x70726530, // 'pre0'
            Preview1 = 0x70726531, // 'pre1'
            Preview2 = 0x70726532, // 'pre2'
            ProfileDescription = 0x64657363, // 'desc'
            ProfileSequenceDesc = 0x70736571, // 'pseq'
            ProfileSequceId = 0x70736964, // 'psid'
            Ps2CRD0 = 0x70736430, // 'psd0'
            Ps2CRD1 = 0x70736431, // 'psd1'
            Ps2CRD2 = 0x70736432, // 'psd2'
            Ps2CRD3 = 0x70736433, // 'psd3'
            Ps2CSA = 0x70733273, // 'ps2s'
            Ps2RenderingIntent = 0x70733269, // 'ps2i'
            RedColorant = 0x7258595A, // 'rXYZ'
            RedMatrixColumn = 0x7258595A, // 'rXYZ'
            RedTRC = 0x72545243, // 'rTRC'
            SaturationRenderingIntentGamut = 0x72696732, // 'rig2'
            ScreeningDesc = 0x73637264, // 'scrd'
            Screening = 0x7363726E, // 'scrn'
            Technology = 0x74656368, // 'tech'
            UcrBg = 0x62666420, // 'bfd '
            //ICCv4 New Tags
            ViewingCondDesc = 0x76756564,  // 'vued'
            ViewingConditions = 0x76696577, // 'view'
        }

        /// <summary>
        /// Identifies the type of a tag body; processTag reads it from the first four bytes at the
        /// tag's offset and only decodes Text and TextDescription.
        /// </summary>
        private enum TagTypeSignature : int
        {
            Chromaticity = 0x6368726D, // 'chrm'
            ColorantOrder = 0x636C726F, // 'clro'
            ColorantTable = 0x636C7274, // 'clrt'
            CrdInfo = 0x63726469, // 'crdi'
            Curve = 0x63757276, // 'curv'
            Data = 0x64617461, // 'data'
            DateTime = 0x6474696D, // 'dtim'
            DeviceSettings = 0x64657673, // 'devs'
            Lut16 = 0x6d667432, // 'mft2'
            Lut8 = 0x6d667431,  // 'mft1'
            LutAtoB = 0x6d414220, // 'mAB '
            LutBtoA = 0x6d424120, // 'mBA '
            Measurement = 0x6D656173, // 'meas'
            MultiLocalizedUnicode = 0x6d6c7563, // 'mluc'
            MultiProcessElement = 0x6D706574, // 'mpet'
            NamedColor2 = 0x6E636C32, // 'ncl2'
            ParametricCurve = 0x70617261, // 'para' 
            ProfileSequenceDesc = 0x70736571, // 'pseq'
            ProfileSequceId = 0x70736964, // 'psid'
            ResponseCurveSet16 = 0x72637332, // 'rcs2'
            S15Fixed16Array = 0x73663332, // 'sf32'
            Screening = 0x7363726E, // 'scrn'
            Signature = 0x73696720, // 'sig '
            Text = 0x74657874, // 'text'
            TextDescription = 0x64657363, // 'desc'
            U16Fixed16Array = 0x75663332, // 'uf32'
            UcrBg = 0x62666420, // 'bfd '
            UInt16Array = 0x75693136, // 'ui16'
            UInt32Array = 0x75693332, // 'ui32'
            UInt64Array = 0x75693634, // 'ui64'
            UInt8Array = 0x75693038, // 'ui08'
            ViewingConditions = 0x76696577, // 'view'
            XYZ = 0x58595A20, // 'XYZ ',
            XYZArray = 0x58595A20, // 'XYZ ',
        }

        /// <summary>
        /// One 12-byte entry of the tag table: signature, absolute offset from the start of the
        /// profile, and size in bytes of the tag body.
        /// </summary>
        private class Tag
        {
            public TagSignature Signature;
            public int Offset;
            public int Size;
        }

        /// <summary>
        /// Source of all reads; shared position state means every helper below moves the same
        /// cursor.
        /// </summary>
        private VirtualStream m_data;
        /// <summary>
        /// Byte count of the whole profile, used as the upper bound in tag-count, offset and
        /// string-length checks.
        /// </summary>
        private long m_dataLength;
        /// <summary>
        /// Raw header fields; all zero after setDefaults, which is what makes IsValid fail before a
        /// profile has been parsed.
        /// </summary>
        private uint m_size;
        private uint m_colorspace;
        private uint m_marker;
        private uint m_tagCount;

        /// <summary>
        /// Null on a default-constructed instance until readTags runs cleanStrings, then empty
        /// unless a matching text tag is found.
        /// </summary>
        private string m_copyright;
        private string m_description;
        private string m_deviceManufacturer;
        private string m_deviceModel;
        private string m_viewingConditions;

        // A small buffer for binary data manipulations
        private byte[] m_buffer = new byte[4];

        /// <summary>
        /// Creates an empty instance that IsValid rejects until Open or OpenDefault loads a
        /// profile.
        /// </summary>
        public IccProfile()
        {
            setDefaults();
        }

        /// <summary>
        /// Copies every field; the profile bytes are wrapped in a new BytesWrapper built from
        /// ToArray rather than reusing the original stream object.
        /// </summary>
        public IccProfile(IccProfile originalProfile)
        {
            if (originalProfile.m_data != null)
                m_data = new BytesWrapper(originalProfile.m_data.ToArray());

            m_dataLength = originalProfile.m_dataLength;
            m_size = originalProfile.m_size;
            m_colorspace = originalProfile.m_colorspace;
            m_marker = originalProfile.m_marker;
            m_tagCount = originalProfile.m_tagCount;

            m_copyright = originalProfile.m_copyright;
            m_description = originalProfile.m_description;
            m_deviceManufacturer = originalProfile.m_deviceManufacturer;
            m_deviceModel = originalProfile.m_deviceModel;
            m_viewingConditions = originalProfile.m_viewingConditions;

            m_buffer = new byte[originalProfile.m_buffer.Length];
            Array.Copy(originalProfile.m_buffer, m_buffer, m_buffer.Length);
        }

        /// <summary>
        /// Loads from a file and throws PdfException when the data is not a usable profile.
        /// </summary>
        public IccProfile(string fileName)
        {
            setDefaults();
            Open(fileName);
        }

        /// <summary>
        /// A zero-length array is rejected up front, before any read is attempted.
        /// </summary>
        public IccProfile(byte[] profileBytes)
        {
            if (profileBytes == null)
                throw new ArgumentNullException("profileBytes", "profileBytes cannot be a null reference (Nothing in Visual Basic).");

            if (profileBytes.Length == 0)
                throw new PdfException("Color profile is invalid.");

            setDefaults();
            m_data = new BytesWrapper(profileBytes);
            var isOk = processFile();

            // processFile can succeed while IsValid still fails, for example when the colorspace
            // field or the tag count is zero, so both are checked.
            if (!isOk || !IsValid())
                throw new PdfException("Color profile is invalid.");
        }

        /// <summary>
        /// The caller's stream is used directly and is later seeked from position 0, so its
        /// position changes.
        /// </summary>
        public IccProfile(VirtualStream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream", "stream cannot be a null reference (Nothing in Visual Basic).");

            setDefaults();
            m_data = stream;
            var isOk = processFile();

            if (!isOk || !IsValid())
                throw new PdfException("Color profile is invalid.");
        }

        /// <summary>
        /// m_colorspace holds the header field at offset 16, compared against the packed four-byte
        /// signature.
        /// </summary>
        public bool IsGray
        {
            get { return m_colorspace == (int)ColorSpaceSignature.Gray; }
        }

        public bool IsRgb
        {
            get { return m_colorspace == (int)ColorSpaceSignature.Rgb; }
        }

        public bool IsCmyk
        {
            get { return m_colorspace == (int)ColorSpaceSignature.Cmyk; }
        }

        public string Copyright
        {
            get { return m_copyright; }
        }

        public string Description
        {
            get { return m_description; }
        }

        public string DeviceManufacturer
        {
            get { return m_deviceManufacturer; }
        }

        public string DeviceModel
        {
            get { return m_deviceModel; }
        }

        public string ViewingConditions
        {
            get { return m_viewingConditions; }
        }

        /// <summary>
        /// Resets state before loading, so a failed Open leaves the instance unusable rather than
        /// holding the previous profile's header fields.
        /// </summary>
        public void Open(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("File name can't be null or empty");

            setDefaults();
            m_data = new BytesWrapper(fileName);
            var isOk = processFile();

            if (!isOk || !IsValid())
                throw new PdfException("Color profile is invalid.");
        }

        /// <summary>
        /// Loads the bundled sRGB profile resource through the same parse-and-validate path as the
        /// other loaders.
        /// </summary>
        public void OpenDefault()
        {
            setDefaults();
            m_data = new BytesWrapper(Resources.sRGB_Color_Space_Profile);
            var isOk = processFile();

            if (!isOk || !IsValid())
                throw new PdfException("Color profile is invalid.");
        }

        /// <summary>
        /// Checks only header fields: nonzero declared size, nonzero colorspace, the expected
        /// marker and at least one tag entry.
        /// </summary>
        public bool IsValid()
        {
            bool isValid = (m_size != 0);
            isValid &= (m_colorspace != 0);
            isValid &= (m_marker == MagicNumber);
            isValid &= (m_tagCount != 0);

            return isValid;
        }

        /// <summary>
        /// Returns the same stream the profile was parsed from, with its position left wherever
        /// parsing ended.
        /// </summary>
        public VirtualStream GetContents()
        {
            return m_data;
        }

        /// <summary>
        /// Leaves the five text fields unchanged; they are only reset by cleanStrings during
        /// readTags.
        /// </summary>
        protected void setDefaults()
        {
            m_data = null;
            m_dataLength = 0;

            m_size = 0;
            m_colorspace = 0;
            m_marker = 0;
            m_tagCount = 0;
        }

        protected void cleanStrings()
        {
            m_copyright = string.Empty;
            m_description = string.Empty;
            m_deviceManufacturer = string.Empty;
            m_deviceModel = string.Empty;
            m_viewingConditions = string.Empty;
        }

        /// <summary>
        /// Returns false for missing data, a bad marker or an implausible tag count; callers turn
        /// false into a PdfException.
        /// </summary>
        protected bool processFile()
        {
            if (m_data == null)
                return false;

            // The length comes from the array produced by ToArray, so it is the real data size,
            // not the size stored in the header.
            m_dataLength = m_data.ToArray().Length;

            // read the header
            var isOk = readHeader();
            if (!isOk)
                return false;

            // read the index
            isOk = readTags();
            if (!isOk)
                return false;

            return true;
        }

        /// <summary>
        /// Walks the fixed 128-byte header by summing reads and skips: 4+4+4+4 reach offset 16,
        /// colorspace 4, skip 4 and 12 reach 36, marker 4 gives 40, 16 more give 56, then 8, 4, 12,
        /// 4, 16 and 28 end at 128, where the tag count begins.
        /// </summary>
        protected bool readHeader()
        {
            if (m_data == null)
                return false;

            m_data.Seek(0, SeekOrigin.Begin);

            // Declared profile size; only tested for being nonzero.
            m_size = (uint)read32();
            skipBytes(4);
            skipBytes(4);
            skipBytes(4);
            m_colorspace = (uint)read32();
            skipBytes(4);
            skipBytes(12);
            // The cast from int keeps the bit pattern, so a value with the high bit set still
            // compares correctly as uint.
            m_marker = (uint)read32();

            if (m_marker != MagicNumber)
            {
                return false;
            }

            skipBytes(4);
            skipBytes(4);
            skipBytes(4);
            skipBytes(4);

            // - PCS illuminant
            skipBytes(8);

            skipBytes(4);
            skipBytes(12);
            skipBytes(4);
            skipBytes(16);
            skipBytes(28);
            // The cursor now sits at byte 128, which readTags relies on to read the tag count
            // without seeking.
            return true;
        }

        /// <summary>
        /// Must run right after readHeader, since it reads the tag count from the current position
        /// instead of seeking to it.
        /// </summary>
        protected bool readTags()
        {
            // A count above the bound below is rejected: a 4000-byte profile allows at most 4000 /
            // 12 = 333 entries, which blocks huge loops and allocations from a corrupt count.
            m_tagCount = (uint)read32();

            // each tag table entry takes 12 bytes
            if (m_tagCount > m_dataLength / 12)
                return false;

            // All entries are read before any tag body, because processTag seeks away from the
            // table and the sequential reads here would otherwise lose their place.
            var tagsArray = new List<Tag>();
            for (uint tagIndex = 0; tagIndex < m_tagCount; ++tagIndex)
            {
                var curTag = new Tag();
                curTag.Signature = (TagSignature)read32();
                curTag.Offset = read32();
                curTag.Size = read32();

                tagsArray.Add(curTag);
            }

            // Runs only after the tag table has been read successfully, so text from a previous
            // load is cleared just before new text is assigned.
            cleanStrings();
            for (int tagArrayIndex = 0; tagArrayIndex < tagsArray.Count; ++tagArrayIndex)
            {
                processTag(tagsArray[tagArrayIndex]);
            }

            return true;
        }

        /// <summary>
        /// Tags whose signature appears more than once overwrite earlier results, since entries are
        /// processed in table order.
        /// </summary>
        private void processTag(Tag tag)
        {
            if (tag == null)
                return;

            // The offset must leave room for the 4-byte type signature and the 4-byte reserved
            // field; e.g. with m_dataLength 1000, offsets above 992 are skipped silently.
            if (tag.Offset < 0 || tag.Offset > m_dataLength - 8)
                return;

            // Seek to tag offset
            m_data.Seek(tag.Offset, SeekOrigin.Begin);

            // A body type other than Text or TextDescription leaves tagString empty, so a known
            // tag with another type still sets its field to empty.
            var tagType = (TagTypeSignature)read32();
            var tagString = string.Empty;

            switch (tagType)
            {
                case TagTypeSignature.Text:
                    tagString = readTextTag(tag);
                    break;
                case TagTypeSignature.TextDescription:
                    tagString = readTextDescriptionTag();
                    break;
                default:
                    break;
            }

            switch (tag.Signature)
            {
                case TagSignature.Copyright:
                    m_copyright = tagString;
                    break;
                case TagSignature.ProfileDescription:
                    m_description = tagString;
                    break;
                case TagSignature.DeviceMfgDesc:
                    m_deviceManufacturer = tagString;
                    break;
                case TagSignature.DeviceModelDesc:
                    m_deviceModel = tagString;
                    break;
                case TagSignature.ViewingCondDesc:
                    m_viewingConditions = tagString;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called with the cursor just past the type signature.
        /// </summary>
        private string readTextTag(Tag tag)
        {
            var text = string.Empty;

            // Skip 4 bytes of reserved space
            read32();

            if (tag != null)
            {
                // The tag size includes the 4-byte type signature and the 4-byte reserved field,
                // so a 20-byte tag yields 12 bytes of text.
                var len = tag.Size - 4 - 4;
                text = readStr(len);
            }

            return text;
        }

        /// <summary>
        /// The length stored in the tag counts the bytes to read; readStr drops a trailing zero
        /// byte, so a length of 6 for "sRGB\0\0" returns "sRGB" plus one zero character.
        /// </summary>
        private string readTextDescriptionTag()
        {
            // Skip 4 bytes of reserved space
            read32();

            // Get the length of the text
            var textLength = read32();

            // Retrieve the string
            var text = readStr(textLength);

            return text;
        }

        /// <summary>
        /// Returns -1 when there is no stream; otherwise the bytes are combined most significant
        /// first.
        /// </summary>
        private int read32()
        {
            if (m_data == null) return -1;
            m_data.Read(m_buffer, 0, 4);
            // Byte 0 is shifted into the sign bit, so values at or above 0x80000000 come back as
            // negative ints; tag offsets like that are then rejected by processTag.
            return ((m_buffer[0] << 24) | ((m_buffer[1] & 0xff) << 16) | ((m_buffer[2] & 0xff) << 8) | (m_buffer[3] & 0xff));
        }

        /// <summary>
        /// Moves the cursor relative to its current position without reading, so header layout
        /// depends on these counts adding up exactly.
        /// </summary>
        private void skipBytes(int count)
        {
            if (m_data == null) return;
            m_data.Seek(count, SeekOrigin.Current);
        }

        /// <summary>
        /// Decodes with Latin-1, one character per byte, so the byte count equals the character
        /// count.
        /// </summary>
        private string readStr(int bytesCount)
        {
            // Zero, negative or longer-than-profile lengths from a corrupt tag return an empty
            // string instead of allocating.
            if (bytesCount <= 0 || bytesCount > m_dataLength)
                return string.Empty;

            byte[] str = new byte[bytesCount];
            m_data.Read(str, 0, bytesCount);

            // Only one terminating zero byte is removed; further zeros before it remain in the
            // result.
            if (str[bytesCount - 1] == 0)
                return StringUtils.Latin1Encoding.GetString(str, 0, bytesCount - 1);

            return StringUtils.Latin1Encoding.GetString(str);
        }
    }
}
