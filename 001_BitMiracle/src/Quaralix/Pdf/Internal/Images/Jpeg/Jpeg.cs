/*
 * Holds two libjpeg destinations. TiffDestinationManager takes decompressed JPEG rows and writes
 * them into a TIFF, one row per strip, choosing samples per pixel, photometric interpretation and
 * an optional palette from the decompressor's output colour space. Whatever is in Buffer is
 * written as the next row on each StoreScanline call, and Finish is called once at the end, which
 * also disposes OutputImage. VirtualStreamDestinationManager gathers compressed JPEG bytes in a
 * 4096-byte buffer and writes them to a .NET stream as the compressor calls init_destination,
 * empty_output_buffer and term_destination.
 */
using System;
using System.IO;
using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Jpeg
{
    #region TiffDestinationManager

    internal class TiffDestinationManager : IJpegDestinationManager
    {
        private Tiff m_tif;
        /// <summary>
        /// Row index passed to WriteScanline; it starts at 0 and grows by one per StoreScanline, so
        /// rows must be stored top to bottom.
        /// </summary>
        private int m_curOutputRow;
        /// <summary>
        /// Holds one output row of Output_width * Output_components bytes, e.g. 640 × 3 = 1920 for
        /// RGB, and is reused for every row.
        /// </summary>
        private byte[] m_buffer;

        #region constructor

        public TiffDestinationManager(jpeg_decompress_struct cinfo, TiffStream output, Compression compression)
        {
            // Only grayscale, RGB, CMYK and n-channel output map onto a TIFF layout below;
            // anything else is rejected before a buffer or TIFF is created.
            if ((cinfo.Out_color_space != J_COLOR_SPACE.JCS_GRAYSCALE) &&
                (cinfo.Out_color_space != J_COLOR_SPACE.JCS_RGB) &&
                (cinfo.Out_color_space != J_COLOR_SPACE.JCS_CMYK) &&
                (cinfo.Out_color_space != J_COLOR_SPACE.JCS_NCHANNEL))
            {
                throw new UnsupportedImageException("Failed to decompress JPEG image data.");
            }

            // Output_width and Output_components are computed by this call, so it must come before
            // the buffer is sized.
            cinfo.jpeg_calc_output_dimensions();
            m_buffer = new byte[cinfo.Output_width * cinfo.Output_components];
            m_curOutputRow = 0;

            LibTiffErrorHandler tiffErrorHandler = new LibTiffErrorHandler(new DocumentProblems());
            // Opens a TIFF for writing over the given output; LibTiff errors are routed through
            // LibTiffErrorHandler into a new DocumentProblems instance.
            m_tif = Tiff.ClientOpen("inMemory", "w", null, output, tiffErrorHandler);
            setTiffProperties(cinfo, compression);
        }

        #endregion

        #region IJpegDestinationManager Members

        public Tiff OutputImage
        {
            get { return m_tif; }
        }

        public byte[] Buffer
        {
            get { return m_buffer; }
        }

        public void StoreScanline()
        {
            m_tif.WriteScanline(m_buffer, m_curOutputRow);
            m_curOutputRow++;
        }

        /// <summary>
        /// Flushes pending data and then disposes the Tiff, so OutputImage cannot be written to
        /// afterwards.
        /// </summary>
        public void Finish()
        {
            m_tif.Flush();
            m_tif.Dispose();
        }
        #endregion

        #region supplementary routines

        /// <summary>
        /// Writes the directory tags: 8 bits per sample, contiguous planes, one row per strip to
        /// match the one-row writes in StoreScanline, and a layout chosen by output colour space.
        /// </summary>
        private void setTiffProperties(jpeg_decompress_struct cinfo, Compression compression)
        {
      	    // TIFF directory setup & write header

            m_tif.SetField(TiffTag.IMAGEWIDTH, cinfo.Output_width);
            m_tif.SetField(TiffTag.IMAGELENGTH, cinfo.Output_height);
            m_tif.SetField(TiffTag.BITSPERSAMPLE, 8);

            m_tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            m_tif.SetField(TiffTag.XRESOLUTION, cinfo.X_density);
            m_tif.SetField(TiffTag.YRESOLUTION, cinfo.Y_density);
            m_tif.SetField(TiffTag.COMPRESSION, compression);
            m_tif.SetField(TiffTag.ROWSPERSTRIP, 1);

            if (cinfo.Out_color_space == J_COLOR_SPACE.JCS_RGB)
            {
                // With colour quantization each pixel is a single colormap index, so the image
                // becomes a one-sample palette TIFF.
                if (cinfo.Quantize_colors) 
                {
                    // 1-channel, Palette image
                    m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                    setPalette(cinfo);
                }
                else
                {
                    // 3-channel, RGB image
                    m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                }
            }
            else if ((cinfo.Out_color_space == J_COLOR_SPACE.JCS_CMYK) ||
                (cinfo.Out_color_space == J_COLOR_SPACE.JCS_NCHANNEL))
            {
                // 4-channel, CMYK image
                // separated -> means 0 is white, rather than black
                m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 4); 
                m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.SEPARATED);
            }
            else
            {
                // other colorspaces use Palette output
                m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                setPalette(cinfo);
            }

            // The resolution unit tag is set only for dots per centimetre; other density units
            // leave it unset.
            if (cinfo.Density_unit == DensityUnit.DotsCm)
                m_tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.CENTIMETER); 
        }

        /// <summary>
        /// Builds the TIFF COLORMAP from the decompressor's colormap, widening each 8-bit entry to
        /// 16 bits by shifting left 8, e.g. 200 becomes 51200.
        /// </summary>
        private void setPalette(jpeg_decompress_struct cinfo)
        {
            byte[][] colormap = cinfo.Colormap;
            int numColors = cinfo.Actual_number_of_colors;
            // Falls back to the requested colour count when the actual count is zero.
            if (numColors == 0)
                numColors = cinfo.Desired_number_of_colors;

            // 8-bit samples need a full 1 << 8 entry colormap; unused entries stay zero.
            int paletteSize = Math.Max(numColors, 1 << 8);
            // With 16 colours the arrays still have 256 entries and entries 16 to 255 stay zero;
            // above 256 colours the arrays grow to fit.
            ushort[] red = new ushort[paletteSize];
            ushort[] green = new ushort[paletteSize];
            ushort[] blue = new ushort[paletteSize];

            if (colormap != null)
            {
                // With three components each channel has its own colormap row; otherwise row 0 is
                // copied into red, green and blue.
                if (cinfo.Out_color_components == 3)
                {
                    for (int i = 0; i < numColors; i++)
                    {
                        red[i] = (ushort)(colormap[0][i] << 8);
                        green[i] = (ushort)(colormap[1][i] << 8);
                        blue[i] = (ushort)(colormap[2][i] << 8);
                    }
                }
                else
                {
                    // grayscale
                    for (int i = 0; i < numColors; i++)
                    {
                        red[i] = (ushort)(colormap[0][i] << 8);
                        green[i] = (ushort)(colormap[0][i] << 8);
                        blue[i] = (ushort)(colormap[0][i] << 8);
                    }
                }
            }
            else
            {
                // bilevel shouldn't be here, but just in case
                for (int i = 0; i < numColors; i++)
                {
                    // Without a colormap, index i maps to gray level i, widened to 16 bits, e.g. 3
                    // becomes 768.
                    red[i] = (ushort)(i << 8);
                    green[i] = (ushort)(i << 8);
                    blue[i] = (ushort)(i << 8);
                }
            }

            m_tif.SetField(TiffTag.COLORMAP, red, green, blue);
        }

        #endregion
    }

    #endregion

    #region VirtualStreamDestinationManager

    /// <summary>
    /// The destination object for compression to a .NET stream.
    /// </summary>
    internal class VirtualStreamDestinationManager : jpeg_destination_mgr
    {
        private Stream m_stream;
        private byte[] m_buffer;

        #region constructor

        public VirtualStreamDestinationManager(Stream stream)
            : base()
        {
            m_stream = stream;
        }

        #endregion

        #region jpeg_destination_mgr members

        /// <summary>
        /// Called before compression: the stream is emptied and written from position 0, which
        /// needs a seekable stream, and the compressor gets a fresh 4096-byte buffer.
        /// </summary>
        public override void init_destination()
        {
            m_stream.Position = 0;
            m_stream.SetLength(0);

            const int BUFFER_SIZE = 4096;
            m_buffer = new byte[BUFFER_SIZE];
            initInternalBuffer(m_buffer, 0);
        }

        /// <summary>
        /// Called when the buffer is full: all 4096 bytes are written, the buffer is handed back
        /// empty, and true lets compression continue.
        /// </summary>
        public override bool empty_output_buffer()
        {
            m_stream.Write(m_buffer, 0, m_buffer.Length);
            initInternalBuffer(m_buffer, 0);
            return true;
        }

        public override void term_destination()
        {
            // Writes only the filled part of the last buffer, its length minus freeInBuffer, e.g.
            // 4096 − 1000 = 3096 bytes.
            m_stream.Write(m_buffer, 0, m_buffer.Length - freeInBuffer);
        }

        #endregion
    }

    #endregion
}
