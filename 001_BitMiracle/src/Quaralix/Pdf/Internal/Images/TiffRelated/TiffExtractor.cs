/*
 * Turns TIFF pages into data that can be embedded. TiffRawJpegExtractor joins the raw JPEG strips
 * of a page into one JPEG stream, and TiffConverter rewrites a page into another Tiff, either as
 * 8-bit color or as 1-bit black and white. The extractor builds everything in one byte buffer and
 * writes it to the output stream in one call. The buffer holds, in order, JPEGTABLES, then the
 * headers and scan data of strip 0, then the scan data of each later strip behind a restart
 * marker, then a final EOI. The converter sets or copies all output tags first and then calls one
 * pixel writer, chosen by target compression and by whether the source is old-style JPEG.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Images;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;
using BitMiracle.LibTiff.Classic.Internal;
using EncodedStream = BitMiracle.Quaralix.Streams.LibTiffStream;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated
{
    /// <summary>
    /// Describes one TIFF page: its directory index, its page number, a tiling flag, compression
    /// and photometric values, and an optional recompressed Tiff. Instances sort by PageNumber.
    /// </summary>
    internal class TiffPage : IComparable
    {
        public short PageDirectory;
        public int PageNumber;

        public bool Tiled;
        public Tiff Recompressed;

        public Compression Compression = Compression.NONE;
        public Photometric Photometric = Photometric.RGB;

        public int CompareTo(object obj)
        {
            TiffPage da = obj as TiffPage;

            // The subtraction gives a negative, zero or positive result as this page number is
            // smaller than, equal to or larger than the other, so sorting puts pages in ascending
            // order; for example, pages 3 and 7 give -4.
            return PageNumber - da.PageNumber;
        }
    }

    /// <summary>
    /// Rebuilds one contiguous JPEG stream from a TIFF whose strips each hold JPEG data. The three
    /// flags record which of SOI, SOF and SOS the JPEGTABLES header already supplied, so the copies
    /// taken from strip 0 skip those markers.
    /// </summary>
    internal class TiffRawJpegExtractor
    {
        private Tiff m_input;

        private EncodedStream m_outputStream;
        private bool m_sawSOI;
        private bool m_sawSOF;
        private bool m_sawSOS;

        /// <summary>
        /// The output JPEG is assembled here, with m_bufferOffset as the write position.
        /// fitsInBuffer always keeps the last two bytes free for the closing EOI.
        /// </summary>
        private byte[] m_buffer;
        private int m_bufferOffset;
        /// <summary>
        /// This row count replaces the height found in the copied SOF segment.
        /// </summary>
        private int m_height;

        public TiffRawJpegExtractor(Tiff input, EncodedStream output)
        {
            m_input = input;
            m_outputStream = output;
        }

        /// <summary>
        /// calculatedOutputSize bounds the assembled JPEG, and 100 spare bytes are added to it.
        /// Each call resets the flags and the buffer, so one instance can be run again.
        /// </summary>
        public void Extract(int calculatedOutputSize, int height)
        {
            m_sawSOF = false;
            m_sawSOI = false;
            m_sawSOS = false;

            m_buffer = new byte[calculatedOutputSize + 100];
            m_bufferOffset = 0;
            m_height = height;

            FieldValue[] result = m_input.GetField(TiffTag.JPEGTABLES);
            if (result != null)
            {
                // JPEGTABLES comes back as a count and a byte array. The tables form an
                // abbreviated JPEG stream that ends in a two-byte EOI. The checks require more
                // than a bare SOI and EOI, a count no larger than the array, and room in the
                // buffer.
                int count = result[0].ToInt();
                byte[] td = result[1].ToByteArray();
                if (count > 4 && td != null && count <= td.Length && count + 2 <= m_buffer.Length)
                {
                    System.Buffer.BlockCopy(td, 0, m_buffer, 0, count);
                    // Advancing by count - 2 drops the trailing EOI of the tables, so the strip
                    // segments appended next overwrite it and the stream continues.
                    m_bufferOffset += count - 2;
                    // Only the bytes copied so far are parsed, to learn which header markers the
                    // tables already provided.
                    processHeader(m_buffer, m_bufferOffset);
                }
            }

            int iNumberOfStrips = m_input.NumberOfStrips();
            result = m_input.GetField(TiffTag.STRIPBYTECOUNTS);
            int[] scount = result[0].ToIntArray();
            // All strips are read into one reusable buffer, sized by the largest byte count among
            // them.
            int maxStrip = 0;
            for (int i = 0; i < iNumberOfStrips; i++)
            {
                if (scount[i] > maxStrip)
                    maxStrip = scount[i];
            }

            byte[] strip = new byte[maxStrip];
            for (int i = 0; i < iNumberOfStrips; i++)
            {
                // A size of -1 reads the whole raw strip. Marker parsing is then bounded by the
                // returned length, not by the buffer size.
                int stripLength = m_input.ReadRawStrip(i, strip, 0, -1);
                // A strip that cannot be parsed, or that would overflow m_buffer, is reported
                // through Tiff.Error, and the loop goes on to the next strip.
                if (!processStrip(i, strip, stripLength))
                    Tiff.Error(Utils.getLibraryTagString(), "Can't process JPEG data in input file {0}", m_input.FileName());
            }

            // EOI marker: End of image
            m_buffer[m_bufferOffset++] = 0xff;
            m_buffer[m_bufferOffset++] = (byte)JPEG_MARKER.EOI;

            // The whole assembled stream is written in one piece, with this extractor passed as
            // the first argument.
            m_outputStream.Write(this, m_buffer, 0, m_bufferOffset);
        }

        /// <summary>
        /// Reads the big-endian 16-bit length stored after the marker code at markerPos. Under JPEG
        /// rules this length counts its own two bytes plus the payload, so the full segment,
        /// including its 0xFF prefix, is length + 2 bytes. For example, bytes 0x00 0x11 give 17.
        /// </summary>
        private static int payloadLength(byte[] jpegStrip, int markerPos)
        {
            return (jpegStrip[markerPos + 1] << 8) + jpegStrip[markerPos + 2];
        }

        /// <summary>
        /// Checks that both length bytes and the whole segment lie inside the strip. Because offset
        /// indexes the marker code, the segment spans offset - 1 to offset + length. For example,
        /// offset 1 with length 4 needs a stripLength of at least 6.
        /// </summary>
        private static bool markerFits(byte[] strip, int offset, int stripLength)
        {
            if (offset + 2 >= stripLength)
                return false;

            return offset + payloadLength(strip, offset) + 1 <= stripLength;
        }

        /// <summary>
        /// Returns true when count more bytes can be appended. Negative counts, which corrupt
        /// lengths can produce, are refused.
        /// </summary>
        private bool fitsInBuffer(int count)
        {
            // two bytes are kept for the EOI marker
            return count >= 0 && m_bufferOffset + count <= m_buffer.Length - 2;
        }

        /// <summary>
        /// Runs the libjpeg header reader over the copied tables only to set m_sawSOI, m_sawSOF and
        /// m_sawSOS. Nothing else read here is kept.
        /// </summary>
        private void processHeader(byte[] buffer, int length)
        {
            using (MemoryStream ms = new MemoryStream(length + 2))
            {
                ms.Write(buffer, 0, length);

                // Have to fake an EOI marker to stop libjpeg at the end of header.
                ms.WriteByte(0xff);
                ms.WriteByte((byte)JPEG_MARKER.EOI);
                ms.Position = 0;

                jpeg_error_mgr errorManager = new jpeg_error_mgr();
                jpeg_decompress_struct dec = new jpeg_decompress_struct(errorManager);
                dec.jpeg_stdio_src(ms);
                // Passing false lets a tables-only stream end at the fake EOI without requiring an
                // image to be present.
                dec.jpeg_read_header(false);
                // A scan number above zero means the tables already contained an SOS.
                m_sawSOS = dec.m_input_scan_number > 0;
                m_sawSOF = dec.m_marker.SawSOF();
                m_sawSOI = dec.m_marker.SawSOI();
            }
        }

        /// <summary>
        /// Walks the marker segments of one strip. offset always indexes a marker code byte, with
        /// the 0xFF at offset - 1, which is why it starts at 1. Each case first checks that its
        /// segment lies inside the strip and that any bytes to be copied fit in m_buffer, and
        /// returns false if not. Parsing returns true at an EOI, or after SOS, whose handler copies
        /// the rest of the strip. Running off the end without meeting either returns false.
        /// </summary>
        private bool processStrip(int stripNumber, byte[] strip, int stripLength)
        {
            int offset = 1;

            while (offset < stripLength)
            {
                switch ((JPEG_MARKER)strip[offset])
                {
                    case JPEG_MARKER.EOI:
                        return true;

                    case JPEG_MARKER.SOI:
                        // Only strip 0 copies the two-byte SOI, and only when the tables had none.
                        if (!m_sawSOI && stripNumber == 0 && !fitsInBuffer(2))
                            return false;

                        processSoiMarker(stripNumber, strip, ref offset);
                        break;

                    case JPEG_MARKER.SOF0: // Baseline sequential Huffman coding
                    case JPEG_MARKER.SOF1:
                    case JPEG_MARKER.SOF3:
                    case JPEG_MARKER.SOF9: // Extended sequential arithmetic coding
                    case JPEG_MARKER.SOF10: // Progressive arithmetic coding
                        if (!markerFits(strip, offset, stripLength))
                            return false;

                        // The SOF copy needs room for its own bytes, at least 12 of them because
                        // the handler reads byte 11 of the segment. It also needs 6 more bytes for
                        // the DRI segment that may follow.
                        if (!m_sawSOF && stripNumber == 0 && !fitsInBuffer(Math.Max(payloadLength(strip, offset) + 2, 12) + 6))
                            return false;

                        processSofMarker(stripNumber, strip, ref offset);
                        break;

                    case JPEG_MARKER.DHT:
                    case JPEG_MARKER.DQT:
                        if (!markerFits(strip, offset, stripLength))
                            return false;

                        // DHT and DQT segments from strip 0 are copied only while no SOS has been
                        // seen. Otherwise they are skipped.
                        if (!m_sawSOS && stripNumber == 0 && !fitsInBuffer(payloadLength(strip, offset) + 2))
                            return false;

                        processDxtMarker(stripNumber, strip, ref offset);
                        break;

                    case JPEG_MARKER.SOS:
                        if (!markerFits(strip, offset, stripLength))
                            return false;

                        // Requiring stripLength >= offset + length + 3 keeps the trailing copy
                        // count from going negative. The room check covers stripLength - offset -
                        // 1 bytes, the most that either SOS path appends.
                        if (offset + payloadLength(strip, offset) + 3 > stripLength || !fitsInBuffer(stripLength - offset - 1))
                            return false;

                        processSosMarker(stripNumber, strip, stripLength, ref offset);
                        // Everything after the SOS header is entropy-coded data that the handler
                        // copies in bulk, so parsing of this strip stops here.
                        return true;

                    default:
                        if (!markerFits(strip, offset, stripLength))
                            return false;

                        if (!fitsInBuffer(payloadLength(strip, offset) + 2))
                            return false;

                        // Any other marker segment is copied whole from every strip, not just from
                        // strip 0.
                        processUnimportantMarker(strip, ref offset);
                        break;
                }
            }

            return false;
        }

        /// Start Of Image marker
        private void processSoiMarker(int stripNumber, byte[] strip, ref int offset)
        {
            // SOI has no length field, so length stays 0 and the segment is just the two bytes
            // 0xFF and the code.
            int length = 0;

            if (!m_sawSOI && stripNumber == 0)
            {
                System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, length + 2);
                m_bufferOffset += length + 2;
            }

            offset += length + 2;
        }

        /// Start Of Frame marker
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1306:FieldNamesMustBeginWithLowerCaseLetter")]
        private void processSofMarker(int stripNumber, byte[] strip, ref int offset)
        {
            // An SOF already supplied by the tables, and the SOF of any later strip, is skipped by
            // advancing past the segment.
            int length = payloadLength(strip, offset);

            if (m_sawSOF || stripNumber != 0)
            {
                offset += length + 2;
                return;
            }

            int size_sof = length;
            System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, size_sof + 2);
            short samplingrate_x = 1;
            short samplingrate_y = 1;

            // Byte 11 of the copied segment is the sampling-factor byte of the first component.
            // Each nibble is raised to at least 1 and multiplied by 8 to give an MCU dimension in
            // pixels.
            short samplingrate_y1 = (short)(m_buffer[m_bufferOffset + 11] >> 4);
            short samplingrate_x1 = (short)(m_buffer[m_bufferOffset + 11] & 0xf);

            samplingrate_y = System.Math.Max(samplingrate_y1, samplingrate_y);
            samplingrate_x = System.Math.Max(samplingrate_x1, samplingrate_x);

            samplingrate_x = (short)(8 * samplingrate_x);
            samplingrate_y = (short)(8 * samplingrate_y);

            // when we are reading a file with rows per strip we need to give correct height in the SOF marker
            short height = (short)((m_buffer[m_bufferOffset + 5] << 8) + m_buffer[m_bufferOffset + 6]);
            short width = (short)((m_buffer[m_bufferOffset + 7] << 8) + m_buffer[m_bufferOffset + 8]);
            // stripsperimage counts the MCUs in the frame as encoded, rounding each dimension up.
            // For example, height 16, width 32 and sampling byte 0x21 give divisors 8 and 16, so
            // the count is 2 * 2 = 4.
            int stripsperimage = (height + samplingrate_x - 1) / samplingrate_x;
            stripsperimage *= (width + samplingrate_y - 1) / samplingrate_y;
            // The frame height has already been read, and is now overwritten with m_height from
            // Extract, so the single frame covers every strip appended later.
            m_buffer[m_bufferOffset + 5] = (byte)((m_height >> 8) & 0xff);
            m_buffer[m_bufferOffset + 6] = (byte)(m_height & 0xff);

            m_bufferOffset += size_sof + 2;
            offset += size_sof + 2;

            int numberOfStrips = m_input.NumberOfStrips();
            // With several strips, a DRI segment of length 4 follows the SOF. It sets the restart
            // interval to stripsperimage MCUs, matching the RST markers that processSosMarker
            // places between strips.
            if (numberOfStrips > 1)
            {
                m_buffer[m_bufferOffset++] = 0xff; // DRI ( Define Restart Interval
                m_buffer[m_bufferOffset++] = (byte)JPEG_MARKER.DRI;
                m_buffer[m_bufferOffset++] = 0;
                m_buffer[m_bufferOffset++] = 4;
                m_buffer[m_bufferOffset++] = (byte)((stripsperimage >> 8) & 0xff);
                m_buffer[m_bufferOffset++] = (byte)(stripsperimage & 0xff);
            }
        }

        /// Define Huffman Table marker
        private void processDxtMarker(int stripNumber, byte[] strip, ref int offset)
        {
            int length = payloadLength(strip, offset);
            if (!m_sawSOS && stripNumber == 0)
            {
                System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, length + 2);
                m_bufferOffset += length + 2;
            }

            offset += length + 2;
        }

        /// Start Of Scan marker
        private void processSosMarker(int stripNumber, byte[] strip, int stripLength, ref int offset)
        {
            // In strip 0, when the tables had no SOS, the scan header is kept. In every other case
            // the header is skipped and replaced by a restart marker.
            int length = payloadLength(strip, offset);
            if (!m_sawSOS && stripNumber == 0)
            {
                System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, length + 2);
                m_bufferOffset += length + 2;
                offset += length + 2;
            }
            else
            {
                m_buffer[m_bufferOffset++] = 0xff;

                // RST (Restart) marker is not exported in libjpeg
                // so we cannot use JPEG_MARKER enum here
                byte rst = (byte)(0xd0 | ((stripNumber - 1) % 8));
                // Restart markers cycle through 0xD0 to 0xD7: strip 1 gets 0xD0, strip 8 gets
                // 0xD7, and strip 9 gets 0xD0 again.
                m_buffer[m_bufferOffset++] = rst;
                offset += length + 2;
            }

            // copy the remaining bytes including EOI
            System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, stripLength - offset - 1);
            // Copying stripLength - offset - 1 bytes from offset - 1 stops two bytes short of the
            // strip end. For example, offset 20 after the header with stripLength 100 copies
            // indices 19 to 97 and leaves out 98 and 99. Extract writes the closing EOI once, at
            // the very end.
            m_bufferOffset += stripLength - offset - 1;
        }

        /// <summary>
        /// Processes the marker known to be unimportant for decoding
        /// the image and do not process it's contents.
        /// </summary>
        private void processUnimportantMarker(byte[] strip, ref int offset)
        {
            // Copies the full segment (0xFF, code, length and payload), then steps to the next
            // code byte.
            int length = payloadLength(strip, offset);
            System.Buffer.BlockCopy(strip, offset - 1, m_buffer, m_bufferOffset, length + 2);
            m_bufferOffset += length + 2;
            offset += length + 2;
        }
    }

    /// <summary>
    /// Re-encodes a TIFF page into another Tiff. Both entry points set the output tags first, then
    /// hand pixel writing to a private helper that throws PdfException when any read or write
    /// fails.
    /// </summary>
    internal class TiffConverter
    {
        public static void ConvertToCompressedRgb(Tiff inImage, Tiff outImage, Compression compression, int jpegQuality, int deflateQuality)
        {
            FieldValue[] result = inImage.GetField(TiffTag.IMAGEWIDTH);
            if (result == null)
                throw new PdfException("TIFF data is invalid.");

            int width = result[0].ToInt();

            result = inImage.GetField(TiffTag.IMAGELENGTH);
            if (result == null)
                throw new PdfException("TIFF data is invalid.");

            int height = result[0].ToInt();

            bool isOJpeg = false;
            result = inImage.GetField(TiffTag.COMPRESSION);
            if (result != null)
                isOJpeg = result[0].ToInt() == (int)Compression.OJPEG;

            copyField(inImage, outImage, TiffTag.SUBFILETYPE);
            outImage.SetField(TiffTag.IMAGEWIDTH, width);
            outImage.SetField(TiffTag.IMAGELENGTH, height);
            outImage.SetField(TiffTag.BITSPERSAMPLE, 8);
            outImage.SetField(TiffTag.COMPRESSION, compression);
            // For JPEG, the library is given RGB input and encodes it as YCbCr. The whole page
            // goes into one strip, and the tables stay inside the strip data rather than in
            // JPEGTABLES.
            if (compression == Compression.JPEG)
            {
                outImage.SetField(TiffTag.JPEGQUALITY, jpegQuality);
                outImage.SetField(TiffTag.JPEGCOLORMODE, JpegColorMode.RGB);
                outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.YCBCR);
                outImage.SetField(TiffTag.ROWSPERSTRIP, height);
                outImage.SetField(TiffTag.JPEGTABLESMODE, JpegTablesMode.NONE);
            }
            else if (compression == Compression.DEFLATE)
            {
                outImage.SetField(TiffTag.ZIPQUALITY, deflateQuality);
            }

            if (compression != Compression.JPEG)
                outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);

            copyField(inImage, outImage, TiffTag.FILLORDER);
            outImage.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);

            // More than three samples per pixel is taken as a sign of an alpha channel. A missing
            // or empty SAMPLESPERPIXEL counts as no alpha.
            bool hasNoAlphaChannel = true;
            result = inImage.GetField(TiffTag.SAMPLESPERPIXEL);
            if (result != null)
            {
                if (result.Length > 0)
                {
                    if (result[0].ToInt() > 3)
                        hasNoAlphaChannel = false;
                }
            }

            /* OJPEG doesn't seem to be able to produce an RGBA-shaped image */
            if (hasNoAlphaChannel || isOJpeg)
                outImage.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            else
            {
                // The fourth sample is declared as associated alpha.
                outImage.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                short[] extraSampleTypes = new short[] { (short)ExtraSample.ASSOCALPHA };
                outImage.SetField(TiffTag.EXTRASAMPLES, 1, extraSampleTypes);
            }

            copyField(inImage, outImage, TiffTag.XRESOLUTION);
            copyField(inImage, outImage, TiffTag.YRESOLUTION);
            copyField(inImage, outImage, TiffTag.RESOLUTIONUNIT);
            outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            outImage.SetField(TiffTag.SOFTWARE, Tiff.GetVersion());
            copyField(inImage, outImage, TiffTag.DOCUMENTNAME);

            // Untiled OJPEG pages are decoded through the codec. All other pages are read with
            // ReadRGBAImageOriented inside createRgbImage or createYCbCrImage.
            if (isOJpeg && !inImage.IsTiled())
                createRgbImageFromOJpeg(inImage, outImage, height);
            else if (compression != Compression.JPEG)
                createRgbImage(inImage, outImage, width, height, hasNoAlphaChannel);
            else
                createYCbCrImage(inImage, outImage, width, height, hasNoAlphaChannel);
        }

        /// <summary>
        /// Writes a 1-bit, one-sample MINISBLACK image, in which a set bit is white. A
        /// thresholdLevel of 0 asks for an automatic threshold.
        /// </summary>
        public static void ConvertToCcitt(Tiff inImage, Tiff outImage, Compression compression, int thresholdLevel)
        {
            FieldValue[] result = inImage.GetField(TiffTag.IMAGEWIDTH);
            if (result == null)
                throw new PdfException("TIFF data is invalid.");

            int width = result[0].ToInt();

            result = inImage.GetField(TiffTag.IMAGELENGTH);
            if (result == null)
                throw new PdfException("TIFF data is invalid.");

            int height = result[0].ToInt();

            copyField(inImage, outImage, TiffTag.SUBFILETYPE);
            outImage.SetField(TiffTag.IMAGEWIDTH, width);
            outImage.SetField(TiffTag.IMAGELENGTH, height);
            outImage.SetField(TiffTag.BITSPERSAMPLE, 1);
            outImage.SetField(TiffTag.COMPRESSION, compression);
            outImage.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);

            copyField(inImage, outImage, TiffTag.FILLORDER);
            outImage.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
            outImage.SetField(TiffTag.SAMPLESPERPIXEL, 1);

            copyField(inImage, outImage, TiffTag.XRESOLUTION);
            copyField(inImage, outImage, TiffTag.YRESOLUTION);
            copyField(inImage, outImage, TiffTag.RESOLUTIONUNIT);
            outImage.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            outImage.SetField(TiffTag.SOFTWARE, Tiff.GetVersion());
            copyField(inImage, outImage, TiffTag.DOCUMENTNAME);

            bool isOJpeg = false;
            result = inImage.GetField(TiffTag.COMPRESSION);
            if (result != null)
                isOJpeg = result[0].ToInt() == (int)Compression.OJPEG;

            if (isOJpeg && !inImage.IsTiled())
                createBiLevelImageFromOJpeg(inImage, outImage, width, height, thresholdLevel);
            else
                createBiLevelImage(inImage, outImage, width, height, thresholdLevel);
        }

        /// <summary>
        /// Copies only the first value of a tag, and copies nothing when the source lacks the tag.
        /// </summary>
        private static void copyField(Tiff inImage, Tiff outImage, TiffTag tag)
        {
            FieldValue[] result = inImage.GetField(tag);
            if (result != null)
                outImage.SetField(tag, result[0]);
        }

        /// <summary>
        /// Decodes every strip and joins them. A single strip returns the whole StripSize buffer,
        /// while with several strips only the bytes each read returns are appended. A read result
        /// of -1 throws.
        /// </summary>
        private static byte[] getAllStripBytes(Tiff inImage)
        {
            int numberOfStrips = inImage.NumberOfStrips();
            int stripSize = inImage.StripSize();
            if (numberOfStrips == 1)
            {
                byte[] result = new byte[stripSize];
                int stripLength = inImage.ReadEncodedStrip(0, result, 0, result.Length);
                if (stripLength == -1)
                    throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

                return result;
            }

            using (MemoryStream destination = new MemoryStream(stripSize * numberOfStrips))
            {
                byte[] buffer = new byte[stripSize];
                for (int strip = 0; strip < numberOfStrips; strip++)
                {
                    int stripLength = inImage.ReadEncodedStrip(strip, buffer, 0, buffer.Length);
                    if (stripLength == -1)
                        throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

                    destination.Write(buffer, 0, stripLength);
                }

                return destination.ToArray();
            }
        }

        /// <summary>
        /// Switches the OJPEG codec to RGB output for the read and switches it back in finally,
        /// even on failure. All decoded bytes are written as strip 0 of an output whose single
        /// strip spans the page.
        /// </summary>
        private static void createRgbImageFromOJpeg(Tiff inImage, Tiff outImage, int height)
        {
            OJpegCodec codec = inImage.m_currentCodec as OJpegCodec;
            codec.ForceProcessedRgbOutput(true);
            try
            {
                outImage.SetField(TiffTag.ROWSPERSTRIP, height);
                byte[] result = getAllStripBytes(inImage);
                if (outImage.WriteEncodedStrip(0, result, 0, result.Length) < 0)
                    throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
            }
            finally
            {
                codec.ForceProcessedRgbOutput(false);
            }
        }

        private static void createRgbImage(Tiff inImage, Tiff outImage, int width, int height, bool skipAlphaChannel)
        {
            // The division catches int overflow in width * height. For example, 70000 * 70000
            // wraps around, so dividing back does not give height and the call throws. Zero sizes
            // are refused first, which also avoids a division by zero.
            int pixelsCount = width * height;
            if (width == 0 || height == 0 ||  pixelsCount / width != height)
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            // The raster holds one int per pixel, top row first, with red in the low byte, then
            // green, blue and alpha.
            int[] raster = new int[pixelsCount];
            if (!inImage.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT, false))
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            int scanlineSize;
            if (skipAlphaChannel)
                scanlineSize = width * 3;
            else
                scanlineSize = width * 4;

            byte[] buffer = new byte[scanlineSize];
            for (int row = 0; row < height; ++row)
            {
                int offset = row * width;
                int k = 0;
                // Without alpha, each int is unpacked low byte first into three bytes. With alpha,
                // the four bytes of each int are block-copied as they lie in memory.
                if (skipAlphaChannel)
                {
                    for (int col = 0; col < width; col++)
                    {
                        int pixel = raster[offset++];
                        buffer[k++] = (byte)pixel;
                        buffer[k++] = (byte)(pixel >> 8);
                        buffer[k++] = (byte)(pixel >> 16);
                    }
                }
                else
                    System.Buffer.BlockCopy(raster, offset * 4, buffer, 0, scanlineSize);

                if (!outImage.WriteScanline(buffer, row))
                    throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
            }
        }

        private static void createYCbCrImage(Tiff inImage, Tiff outImage, int width, int height, bool skipAlphaChannel)
        {
            int pixelsCount = width * height;
            if (width == 0 || height == 0 ||  pixelsCount / width != height)
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            int[] raster = new int[pixelsCount];
            if (!inImage.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT, false))
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            // Without alpha, the whole page is packed into one RGB buffer and written as strip 0,
            // matching the ROWSPERSTRIP of height set for JPEG.
            if (skipAlphaChannel)
            {
                byte[] buffer = new byte[width * height * 3];
                for (int row = 0; row < height; ++row)
                {
                    int offset = row * width;
                    int k = row * width * 3;
                    for (int col = 0; col < width; col++)
                    {
                        int pixel = raster[offset++];
                        buffer[k++] = (byte)pixel;
                        buffer[k++] = (byte)(pixel >> 8);
                        buffer[k++] = (byte)(pixel >> 16);
                    }
                }

                if (outImage.WriteEncodedStrip(0, buffer, buffer.Length) < 0)
                    throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
            }
            else
            {
                int scanlineSize = width * 4;
                byte[] buffer = new byte[scanlineSize * height];
                for (int row = 0; row < height; ++row)
                {
                    int offset = row * scanlineSize;
                    System.Buffer.BlockCopy(raster, offset, buffer, offset, scanlineSize);
                    if (outImage.WriteEncodedStrip(0, buffer, buffer.Length) < 0)
                        throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
                }
            }
        }

        /// <summary>
        /// Converts every pixel to gray, picks a threshold, and packs one bit per pixel into rows
        /// that are written as strip 0.
        /// </summary>
        private static void createBiLevelImage(Tiff inImage, Tiff outImage, int width, int height, int thresholdLevel)
        {
            int pixelsCount = width * height;
            if (width == 0 || height == 0 ||  pixelsCount / width != height)
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            int[] raster = new int[pixelsCount];
            if (!inImage.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT, false))
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");

            // Calculate the threshold
            uint minGrayLevel = uint.MaxValue;
            uint maxGrayLevel = 0;
            for (int i = 0; i < raster.Length; ++i)
            {
                int pixel = raster[i];
                byte r = (byte)pixel;
                byte g = (byte)(pixel >> 8);
                byte b = (byte)(pixel >> 16);
                // Gray is 0.3 R + 0.59 G + 0.11 B, truncated. It overwrites the raster entry so
                // the packing loop reads gray values. For example, R 200, G 100, B 50 give 124.5,
                // which is stored as 124.
                byte gray = (byte)(r * 0.3 + g * 0.59 + b * 0.11);

                if (gray < minGrayLevel)
                    minGrayLevel = gray;

                if (gray > maxGrayLevel)
                    maxGrayLevel = gray;

                raster[i] = gray;
            }

            uint threshold = (uint)thresholdLevel;
            // A zero level uses the midpoint of the darkest and brightest gray; for example, min
            // 20 and max 200 give 110.
            if (thresholdLevel == 0)
                threshold = (maxGrayLevel + minGrayLevel) / 2;

            int scanlineSize = outImage.ScanlineSize();
            // The scanline size of a 1-bit row is rounded up to whole bytes, so every row starts
            // on a byte boundary.
            byte[] buffer = new byte[scanlineSize * height];

            for (int row = 0; row < height; ++row)
            {
                int k = row * scanlineSize;
                int offset = row * width;
                int col = 0;
                while (col < width)
                {
                    byte compressedEigthPixels = 0;
                    for (int i = 0; i < 8 && col < width; i++, ++col)
                    {
                        int pixel = raster[offset + col];
                        // Pixels at or above the threshold set their bit, filling from bit 7
                        // downward. A width of 10 uses two bytes per row, and the second byte
                        // holds only bits 7 and 6.
                        if ((uint)pixel >= threshold)
                            compressedEigthPixels |= (byte)(1 << (7 - i));
                    }

                    buffer[k++] = compressedEigthPixels;
                }
            }

            if (outImage.WriteEncodedStrip(0, buffer, buffer.Length) < 0)
                throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
        }

        /// <summary>
        /// Follows the same steps as createBiLevelImage, but works on RGB bytes decoded by the
        /// OJPEG codec, whose RGB output is switched on only for this call.
        /// </summary>
        private static void createBiLevelImageFromOJpeg(Tiff inImage, Tiff outImage, int width, int height, int thresholdLevel)
        {
            OJpegCodec codec = inImage.m_currentCodec as OJpegCodec;
            codec.ForceProcessedRgbOutput(true);
            try
            {
                outImage.SetField(TiffTag.ROWSPERSTRIP, height);
                byte[] buffer = getAllStripBytes(inImage);

                // Calculate the threshold
                uint minGrayLevel = uint.MaxValue;
                uint maxGrayLevel = 0;
                int k = 0;
                int l = 0;
                // Each RGB triplet becomes one gray byte stored at l. Because l trails k, the
                // conversion reuses the buffer in place, and afterwards the first third of the
                // buffer holds the gray image.
                while (k < buffer.Length)
                {
                    byte r = buffer[k++];
                    byte g = buffer[k++];
                    byte b = buffer[k++];
                    byte gray = (byte)(r * 0.3 + g * 0.59 + b * 0.11);

                    if (gray < minGrayLevel)
                        minGrayLevel = gray;

                    if (gray > maxGrayLevel)
                        maxGrayLevel = gray;

                    buffer[l++] = gray;
                }

                uint threshold = (uint)thresholdLevel;
                if (thresholdLevel == 0)
                {
                    threshold = (maxGrayLevel + minGrayLevel) / 2;
                }

                int scanlineSize = outImage.ScanlineSize();
                byte[] result = new byte[scanlineSize * height];
                for (int row = 0; row < height; ++row)
                {
                    int i = row * scanlineSize;
                    int offset = row * width;
                    int col = 0;

                    while (col < width)
                    {
                        byte compressedEigthPixels = 0;
                        for (int bit = 0; bit < 8 && col < width; ++bit, ++col)
                        {
                            // Gray bytes are indexed as row * width + col within that packed front
                            // part of the buffer.
                            int pixel = buffer[offset + col];
                            if ((uint)pixel >= threshold)
                                compressedEigthPixels |= (byte)(1 << (7 - bit));
                        }

                        result[i++] = compressedEigthPixels;
                    }
                }

                if (outImage.WriteEncodedStrip(0, result, result.Length) < 0)
                    throw new PdfException("Failed to convert TIFF page to one of the supported formats. Please send as the file for review.");
            }
            finally
            {
                // Restores the codec's normal output even when decoding or writing throws.
                codec.ForceProcessedRgbOutput(false);
            }
        }
    }
}
