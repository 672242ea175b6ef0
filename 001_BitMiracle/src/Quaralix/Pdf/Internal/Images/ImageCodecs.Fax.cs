/*
 * Runs CCITT fax data through the TIFF library in both directions. To decode, wrapInTiff builds a
 * minimal little-endian TIFF around the PDF fax bytes, with the compression chosen from K,
 * EncodedByteAlign and EndOfLine, and the rows are read back. To encode, a one-strip Group 4 TIFF
 * is written and its raw strip returned. ToBilevel passes a raster through two TIFFs and the CCITT
 * converter. OpenTiff rewinds its stream on every call, so a MemoryStream written and flushed in
 * one step can be reopened for reading in the next.
 */
using System;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Images.Extraction;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;
using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.Quaralix.Streams;
using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// CCITT fax through the TIFF library: PDF fax data is wrapped in a TIFF to be decoded, and
    /// Group 4 data is the strip of a TIFF written with that compression.
    /// </summary>
    internal static partial class ImageCodecs
    {
        /// <summary>
        /// Tag numbers of the TIFF T4Options and T6Options fields, which carry the fax coding
        /// options in the wrapper written by wrapInTiff.
        /// </summary>
        private const TiffTag T4Options = (TiffTag)292;
        private const TiffTag T6Options = (TiffTag)293;
        private const Compression CcittRle = (Compression)2;

        /// <summary>
        /// The samples of CCITTFaxDecode data: one bit per pixel, 0 black unless BlackIs1.
        /// </summary>
        private static byte[] decodeFax(IDocument document, ImageImpl image, Stream data)
        {
            PdfDictionaryImpl parms = image.DecodeParams;
            int k = 0;
            int columns = 1728;
            int rows = 0;
            bool blackIs1 = false;
            bool byteAlign = false;
            bool endOfLine = false;
            if (parms != null)
            {
                k = parms.GetOptionalInteger(KnownNames.K, 0, document);
                columns = parms.GetOptionalInteger(KnownNames.Columns, 1728, document);
                rows = parms.GetOptionalInteger(KnownNames.Rows, 0, document);
                blackIs1 = parms.GetOptionalBoolean(KnownNames.BlackIs1, false, document);
                byteAlign = parms.GetOptionalBoolean("EncodedByteAlign", false, document);
                endOfLine = parms.GetOptionalBoolean("EndOfLine", false, document);
            }

            // A Rows value of 0 or less falls back to the image height.
            if (rows <= 0)
                rows = image.Height;

            // Negative K stays Group 4. K >= 0 is Group 3: one-dimensional when K is 0, mixed 2-D
            // when K > 0.
            Compression compression = Compression.CCITTFAX4;
            int options = 0;
            if (k == 0 && byteAlign && !endOfLine)
            {
                // Modified Huffman: rows start on a byte and have no EOL codes.
                compression = CcittRle;
            }
            else if (k >= 0)
            {
                compression = Compression.CCITTFAX3;
                // Bit 0 of the T4 options marks 2-D coding (K > 0) and bit 2 marks byte-aligned
                // rows; for example, K = 4 with EncodedByteAlign gives 5.
                options = (k > 0 ? 1 : 0) | (byteAlign ? 4 : 0);
            }

            byte[] encoded = data.ToArray();
            // Rows are packed one bit per pixel, so the default 1728 columns give 216 bytes per
            // row.
            int rowLength = (columns + 7) / 8;
            byte[] result = new byte[rowLength * rows];
            using (MemoryStream tiffData = new MemoryStream(wrapInTiff(encoded, columns, rows, compression, options)))
            using (Tiff tif = OpenTiff(document, tiffData, "r"))
            {
                // The buffer is at least the library's scanline size so ReadScanline has room;
                // only rowLength bytes of each row are kept.
                byte[] row = new byte[Math.Max(rowLength, tif.ScanlineSize())];
                for (int y = 0; y < rows; y++)
                {
                    // A row that cannot be read stops decoding. Rows left unread stay zero, which
                    // is white both after the inversion below and as 0 under BlackIs1.
                    if (!tif.ReadScanline(row, y))
                        break;

                    Buffer.BlockCopy(row, 0, result, y * rowLength, rowLength);
                }
            }

            // The TIFF library gives 1 for black.
            if (!blackIs1)
            {
                for (int i = 0; i < result.Length; i++)
                    result[i] = (byte)~result[i];
            }

            return result;
        }

        /// <summary>
        /// A bilevel image of the samples, through the converter of TIFF pages to CCITT images:
        /// the samples are made grey and thresholded; 1 is white.
        /// </summary>
        public static ImageRaster ToBilevel(IDocument document, ImageRaster raster)
        {
            // Samples are widened to 8 bits with the decode array applied first, so the TIFF
            // written below holds plain 8-bit values.
            raster = raster.To8Bit().WithDecodeApplied();

            ImageImpl samplesImage = new ImageImpl(document);
            samplesImage.Width = raster.Width;
            samplesImage.Height = raster.Height;
            samplesImage.BitsPerComponent = 8;
            samplesImage.ComponentCount = raster.ComponentCount;
            samplesImage.AddDefaultColorSpaceIfNeeded();

            MemoryStream input = new MemoryStream();
            using (Tiff tif = OpenTiff(document, input, "w"))
            {
                // The extractor writes the samples uncompressed into the first TIFF, and Flush
                // must finish it before the stream is reopened for reading.
                BaseTiffExtractor extractor = BaseTiffExtractor.Create(samplesImage, new BytesWrapper(raster.Data), Filter.None);
                extractor.Save(tif, true);
                tif.Flush();
            }

            MemoryStream output = new MemoryStream();
            using (Tiff inImage = OpenTiff(document, input, "r"))
            using (Tiff outImage = OpenTiff(document, output, "w"))
            {
                // The converter reads the grey TIFF and writes the bilevel TIFF, uncompressed,
                // into output, which is then reopened and read row by row.
                TiffConverter.ConvertToCcitt(inImage, outImage, Compression.NONE, 0);
                outImage.Flush();
            }

            byte[] bits;
            using (Tiff tif = OpenTiff(document, output, "r"))
                bits = ReadScanlines(tif, (raster.Width + 7) / 8, raster.Height);

            ImageRaster result = new ImageRaster(raster.Width, raster.Height, 1, 1, bits);
            result.ColorSpace = PdfNameImpl.CreateFromName("DeviceGray");
            return result;
        }

        /// <summary>
        /// The 1-bit samples encoded with CCITT Group 4, to be decoded with BlackIs1 true (the
        /// samples come back as they are).
        /// </summary>
        public static Stream EncodeGroup4(IDocument document, ImageRaster raster)
        {
            MemoryStream tiffData = new MemoryStream();
            using (Tiff tif = OpenTiff(document, tiffData, "w"))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, raster.Width);
                tif.SetField(TiffTag.IMAGELENGTH, raster.Height);
                tif.SetField(TiffTag.BITSPERSAMPLE, 1);
                tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tif.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                tif.SetField(TiffTag.ROWSPERSTRIP, raster.Height);
                if (tif.WriteEncodedStrip(0, raster.Data, raster.Data.Length) < 0)
                    throw new PdfException("Failed to encode the image with Group 4 fax.");

                tif.Flush();
            }

            using (Tiff tif = OpenTiff(document, tiffData, "r"))
            {
                // The strip's byte count from the directory sizes the buffer; the raw read returns
                // the Group 4 codes without decoding them.
                int length = tif.GetField(TiffTag.STRIPBYTECOUNTS)[0].ToIntArray()[0];
                byte[] strip = new byte[length];
                int read = tif.ReadRawStrip(0, strip, 0, length);
                if (read < 0)
                    throw new PdfException("Failed to encode the image with Group 4 fax.");

                return document.CreateStream(strip);
            }
        }

        /// <summary>
        /// Opens the TIFF data from its start for reading ("r") or writing ("w").
        /// </summary>
        public static Tiff OpenTiff(IDocument document, Stream data, string mode)
        {
            // Rewinding lets a caller reopen a stream it has just written, as ToBilevel and
            // EncodeGroup4 do.
            data.Position = 0;
            Tiff tif = Tiff.ClientOpen("image", mode, null, new TiffAlwaysOpenStream(data), new LibTiffErrorHandler(new DocumentProblems(document.OnError)));
            if (tif == null)
                throw new UnsupportedImageException("TIFF data is invalid.");

            return tif;
        }

        /// <summary>
        /// The first rows of the current directory, each cut to the row length.
        /// </summary>
        public static byte[] ReadScanlines(Tiff tif, int rowLength, int height)
        {
            byte[] result = new byte[rowLength * height];
            byte[] row = new byte[Math.Max(rowLength, tif.ScanlineSize())];
            for (int y = 0; y < height; y++)
            {
                // Unlike in decodeFax, a row that fails to read is an error here, not the end of
                // the data.
                if (!tif.ReadScanline(row, y))
                    throw new UnsupportedImageException("TIFF data is invalid.");

                Buffer.BlockCopy(row, 0, result, y * rowLength, rowLength);
            }

            return result;
        }

        /// <summary>
        /// A little-endian TIFF with one strip of fax data.
        /// </summary>
        private static byte[] wrapInTiff(byte[] encoded, int columns, int rows, Compression compression, int options)
        {
            const int EntryCount = 10;
            // The strip follows the directory: an 8-byte header, a 2-byte count, ten 12-byte
            // entries and a 4-byte next-directory offset give 8 + 2 + 120 + 4 = 134.
            int dataOffset = 8 + 2 + EntryCount * 12 + 4;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // II with 42 marks a little-endian TIFF, matching BinaryWriter's byte order; the
                // first directory starts at offset 8, right after the header.
                writer.Write((byte)'I');
                writer.Write((byte)'I');
                writer.Write((ushort)42);
                writer.Write(8);
                writer.Write((ushort)EntryCount);
                // Entries are written in ascending tag order, as TIFF directories require; type 3
                // is SHORT and type 4 is LONG.
                writeEntry(writer, TiffTag.IMAGEWIDTH, 4, columns);
                writeEntry(writer, TiffTag.IMAGELENGTH, 4, rows);
                writeEntry(writer, TiffTag.BITSPERSAMPLE, 3, 1);
                writeEntry(writer, TiffTag.COMPRESSION, 3, (int)compression);
                writeEntry(writer, TiffTag.PHOTOMETRIC, 3, (int)Photometric.MINISWHITE);
                // Tag 273 (StripOffsets) points at the fax bytes written right after the
                // directory.
                writeEntry(writer, (TiffTag)273, 4, dataOffset);
                writeEntry(writer, TiffTag.SAMPLESPERPIXEL, 3, 1);
                writeEntry(writer, TiffTag.ROWSPERSTRIP, 4, rows);
                writeEntry(writer, TiffTag.STRIPBYTECOUNTS, 4, encoded.Length);
                // The options go to T6Options for Group 4 and to T4Options otherwise.
                writeEntry(writer, compression == Compression.CCITTFAX4 ? T6Options : T4Options, 4, options);
                // A next-directory offset of 0 ends the list after this single directory.
                writer.Write(0);
                writer.Write(encoded);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static void writeEntry(BinaryWriter writer, TiffTag tag, ushort type, int value)
        {
            writer.Write((ushort)tag);
            writer.Write(type);
            writer.Write(1);
            // Each entry is a tag, a type, a count of 1 and a 4-byte value field; a SHORT fills
            // the first two bytes of that field and the rest is zero.
            if (type == 3)
            {
                writer.Write((ushort)value);
                writer.Write((ushort)0);
            }
            else
            {
                writer.Write(value);
            }
        }
    }
}
