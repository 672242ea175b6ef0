/*
 * Converts decoded JPEG scanlines into an 8-bit TIFF written to a caller's stream, using one row
 * per strip. The constructor first rejects unsupported output color spaces. It then computes the
 * output dimensions, sizes a one-row buffer, opens the TIFF for writing through a wrapper that
 * never closes the stream, and writes the header tags. The decoder fills Buffer and calls
 * StoreScanline once per row, which writes the row at the current index and advances it. Finish
 * flushes and disposes the Tiff. LibTiff warnings go to the problems list, and LibTiff errors
 * throw.
 */
using System.IO;

using BitMiracle.LibJpeg.Classic;
using BitMiracle.LibTiff.Classic;
using BitMiracle.Quaralix.Pdf.Internal.Images.TiffRelated;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.JpegRelated
{
    /// <summary>
    /// Implements a destination manager that converts JPEG data to TIFF (TIFF will be open for writing after the manager is constructed).
    /// </summary>
    /// <remarks>
    /// Based on jpeg2tiff.c from jpeg6b software.
    /// </remarks>
    internal class TiffDestinationManager : IJpegDestinationManager
    {
        private Tiff m_tif;
        private int m_curOutputRow;
        private byte[] m_buffer;

        /// <summary>
        /// Defaults to uncompressed output.
        /// </summary>
        public TiffDestinationManager(jpeg_decompress_struct cinfo, Stream output, DocumentProblems problems)
            : this(cinfo, output, Compression.NONE, problems)
        {
        }

        public TiffDestinationManager(jpeg_decompress_struct cinfo, Stream output, Compression compression, DocumentProblems problems)
        {
            // Only these three spaces map to a TIFF photometric below, so any other output space
            // is rejected before a TIFF is opened.
            if (cinfo.Out_color_space != J_COLOR_SPACE.JCS_GRAYSCALE && cinfo.Out_color_space != J_COLOR_SPACE.JCS_RGB &&
                cinfo.Out_color_space != J_COLOR_SPACE.JCS_CMYK)
            {
                throw new PdfException("JPEG image data is invalid.");
            }

            // Output_width, Output_height and Output_components depend on this call, and both the
            // row buffer and the TIFF tags are built from them.
            cinfo.jpeg_calc_output_dimensions();
            // Holds one row of interleaved 8-bit samples. For example, a 640-pixel-wide RGB row
            // needs 1920 bytes, and a quantized row needs 640 bytes of palette indices.
            m_buffer = new byte[cinfo.Output_width * cinfo.Output_components];
            m_curOutputRow = 0;

            LibTiffErrorHandler errHandler = new LibTiffErrorHandler(problems);
            // The wrapper keeps the caller's stream open after the Tiff is disposed in Finish.
            m_tif = Tiff.ClientOpen("inMemory", "w", null, new TiffAlwaysOpenStream(output), errHandler);
            setTiffProperties(cinfo, compression);
        }

        public Tiff OutputImage
        {
            get
            {
                return m_tif;
            }
        }

        public byte[] Buffer
        {
            get
            {
                return m_buffer;
            }
        }

        /// <summary>
        /// Writes whatever Buffer holds now, so the caller must refill Buffer before each call.
        /// Rows go out top to bottom in call order.
        /// </summary>
        public void StoreScanline()
        {
            m_tif.WriteScanline(m_buffer, m_curOutputRow);
            ++m_curOutputRow;
        }

        public void Finish()
        {
            m_tif.Flush();
            m_tif.Dispose();
        }

        private void setTiffProperties(jpeg_decompress_struct cinfo, Compression compression)
        {
            m_tif.SetField(TiffTag.IMAGEWIDTH, cinfo.Output_width);
            m_tif.SetField(TiffTag.IMAGELENGTH, cinfo.Output_height);
            m_tif.SetField(TiffTag.BITSPERSAMPLE, 8);
            m_tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);

            // set up X/Y resolutions
            m_tif.SetField(TiffTag.XRESOLUTION, cinfo.X_density);
            m_tif.SetField(TiffTag.YRESOLUTION, cinfo.Y_density);

            m_tif.SetField(TiffTag.COMPRESSION, compression);

            // One row per strip matches the one-scanline-at-a-time writes in StoreScanline.
            m_tif.SetField(TiffTag.ROWSPERSTRIP, 1);

            if (cinfo.Out_color_space == J_COLOR_SPACE.JCS_RGB)
            {
                // Quantized RGB produces one color index per pixel, so the image is stored as a
                // single-sample palette image instead of three samples.
                if (cinfo.Quantize_colors)
                {
                    m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                    setPalette(cinfo);
                }
                else
                {
                    m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                    m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                }
            }
            else if (cinfo.Out_color_space == J_COLOR_SPACE.JCS_CMYK)
            {
                m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 4);
                m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.SEPARATED);
            }
            else
            {
                // Grayscale is also written as a palette image, and setPalette supplies either the
                // quantizer's gray map or a gray ramp.
                m_tif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                m_tif.SetField(TiffTag.PHOTOMETRIC, Photometric.PALETTE);
                setPalette(cinfo);
            }

            // Only centimeters are set explicitly. For any other density unit, the resolution unit
            // tag is left unset.
            if (cinfo.Density_unit == DensityUnit.DotsCm)
                m_tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.CENTIMETER);
        }

        private void setPalette(jpeg_decompress_struct cinfo)
        {
            byte[][] colormap = cinfo.Colormap;
            int colorCount = cinfo.Actual_number_of_colors;
            // Falls back to the requested color count when the actual count is zero.
            if (colorCount == 0)
                colorCount = cinfo.Desired_number_of_colors;

            // 8-bit samples need a full 1 << 8 entry colormap; unused entries stay zero.
            int paletteSize = System.Math.Max(colorCount, 1 << 8);
            ushort[] red = new ushort[paletteSize];
            ushort[] green = new ushort[paletteSize];
            ushort[] blue = new ushort[paletteSize];

            // jpeglib stores output in planar format -- expand it
            if (colormap != null)
            {
                // Three components means the colormap has separate red, green and blue planes.
                // Otherwise only plane 0 exists, and it is copied to all three channels.
                if (cinfo.Out_color_components == 3)
                {
                    for (int i = 0; i < colorCount; i++)
                    {
                        // Moves each 8-bit entry into the high byte of TIFF's 16-bit colormap
                        // values, so 200 becomes 51200.
                        red[i] = (ushort)(colormap[0][i] << 8);
                        green[i] = (ushort)(colormap[1][i] << 8);
                        blue[i] = (ushort)(colormap[2][i] << 8);
                    }
                }
                else
                {
                    // grayscale
                    for (int i = 0; i < colorCount; i++)
                    {
                        red[i] = (ushort)(colormap[0][i] << 8);
                        green[i] = (ushort)(colormap[0][i] << 8);
                        blue[i] = (ushort)(colormap[0][i] << 8);
                    }
                }
            }
            else
            {
                // Without a colormap, index i maps to gray level i, so entry 255 becomes 65280.
                for (int i = 0; i < colorCount; i++)
                {
                    red[i] = (ushort)(i << 8);
                    green[i] = (ushort)(i << 8);
                    blue[i] = (ushort)(i << 8);
                }
            }

            m_tif.SetField(TiffTag.COLORMAP, red, green, blue);
        }
    }
}
