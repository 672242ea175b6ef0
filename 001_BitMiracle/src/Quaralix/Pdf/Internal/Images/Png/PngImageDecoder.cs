/*
 * Turns PNG image rows into one packed sample buffer that is written to dest in a single call.
 * Decode stores the image size and mask callback, then runs decodeDataChunk once for a plain image
 * or seven times for Adam7 interlacing. Each pass reads rows through PngPredictorDecoder, unpacks
 * them to one int per component, and places the leading color components at their real x and y in
 * m_outputBytes. The same unpacked row then goes to the mask callback. The output buffer is
 * created on the first row and covers the full image.
 */
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Codecs;

namespace BitMiracle.Quaralix.Pdf.Internal.Images.Png
{
    internal class PngImageDecoder
    {
        /// <summary>
        /// Gets every unpacked row with the pass's x offset and step, the image y and the pass
        /// width, so a second buffer can be filled at the same pixel positions as the color
        /// samples.
        /// </summary>
        public delegate void SetMaskBytesFunc(int[] unpackedRow, int offsetX, int step, int y, int width, int bytesPerPixel);

        private readonly PngPredictorDecoder m_decoder;
        private Stream m_imageStream;
        private byte[] m_outputBytes;
        private int m_imageWidth;
        private int m_imageHeight;
        private SetMaskBytesFunc m_maskFunc;
        private int m_decodedBytesPerPixel;

        public PngImageDecoder(int componentCount, int bitsPerComponent, int bytesPerPixel, int width)
        {
            m_decoder = new PngPredictorDecoder(
                componentCount, bitsPerComponent, bytesPerPixel, width);
        }

        public void Decode(
            Stream src, Stream dest, PngColorType colorType, SetMaskBytesFunc maskFunc,
            PngInterlacingScheme interlaceMethod, int imageWidth, int imageHeight)
        {
            m_imageStream = src;
            m_imageWidth = imageWidth;
            m_imageHeight = imageHeight;
            m_maskFunc = maskFunc;
            // Gray, indexed and gray-with-alpha keep 1 component per pixel in the output, RGB and
            // RGB-with-alpha keep 3; only these leading components of each pixel are copied.
            m_decodedBytesPerPixel = getBytesPerPixel(colorType);

            // Adam7 passes are given as x offset, y offset, x step, y step, with sizes rounded up
            // for partial blocks. For width 10, pass 1 fills columns 0 and 8 ((10+7)/8 = 2), pass
            // 2 fills column 4, and pass 3 fills columns 0, 4 and 8.
            if (interlaceMethod == PngInterlacingScheme.NoInterlace)
            {
                decodeDataChunk(0, 0, 1, 1, imageWidth, imageHeight);
            }
            else
            {
                /* Do dot_8x8 pass */
                decodeDataChunk(0, 0, 8, 8, (imageWidth + 7) / 8, (imageHeight + 7) / 8);

                /* Do checkerboard_8x8 pass */
                decodeDataChunk(4, 0, 8, 8, (imageWidth + 3) / 8, (imageHeight + 7) / 8);

                /* Do bars_8x4 pass */
                decodeDataChunk(0, 4, 4, 8, (imageWidth + 3) / 4, (imageHeight + 3) / 8);

                /* Do bricks_4x4 pass */
                decodeDataChunk(2, 0, 4, 4, (imageWidth + 1) / 4, (imageHeight + 3) / 4);

                /* Do bars_4x2 pass */
                decodeDataChunk(0, 2, 2, 4, (imageWidth + 1) / 2, (imageHeight + 1) / 4);

                /* Do checkerboard_2x2 pass */
                decodeDataChunk(1, 0, 2, 2, imageWidth / 2, (imageHeight + 1) / 2);

                /* Do bars_2x1 pass */
                decodeDataChunk(0, 1, 1, 2, imageWidth, imageHeight / 2);
            }

            dest.Write(m_outputBytes, 0, m_outputBytes.Length);
        }

        private static int getBytesPerPixel(PngColorType colorType)
        {
            switch (colorType)
            {
                case PngColorType.Grayscale:
                case PngColorType.Indexed:
                case PngColorType.GrayscaleAndAlpha:
                    return 1;

                case PngColorType.Rgb:
                case PngColorType.RgbAndAlpha:
                    return 3;
            }

            return 0;
        }

        private void decodeDataChunk(int offsetX, int offsetY, int stepX, int stepY, int chunkWidth, int chunkHeight)
        {
            byte[] row = m_decoder.CreateRow(chunkWidth);
            for (int row_i = 0, y = offsetY; row_i < chunkHeight; row_i++, y += stepY)
            {
                // Stops the pass early when the input runs out.
                if (m_imageStream.Position >= m_imageStream.Length)
                    break;

                // The previous row goes back in each time, since PNG filters can refer to the row
                // above within the same pass; each pass starts from a fresh row.
                row = m_decoder.ReadDecodeRow(m_imageStream, row);
                decodeRow(row, offsetX, stepX, y, chunkWidth);
            }
        }

        private void decodeRow(byte[] row, int offsetX, int step, int y, int width)
        {
            int[] unpackedRow = unpackRow(row);
            setImageBytes(unpackedRow, m_decodedBytesPerPixel, offsetX, step, y, width);
            m_maskFunc(unpackedRow, offsetX, step, y, width, m_decodedBytesPerPixel);
        }

        /// <summary>
        /// Below 8 bits each byte is split most significant bits first; with 2 bits, 0b11010010
        /// becomes 3, 1, 0, 2.
        /// </summary>
        private int[] unpackRow(byte[] row)
        {
            if (m_decoder.BitsPerComponent == 8)
            {
                // simplest case; bytes are bytes
                int[] d = new int[row.Length];
                for (int i = 0; i < d.Length; i++)
                    d[i] = row[i];
                return d;
            }

            if (m_decoder.BitsPerComponent == 16)
            {
                // 16 bits per component: two bytes per component
                int[] d = new int[row.Length / 2];
                for (int i = 0; i < d.Length; i++)
                    d[i] = (row[i * 2] << 8) + row[i * 2 + 1];
                return d;
            }

            // unpack the bits
            int[] data = new int[row.Length * 8 / m_decoder.BitsPerComponent];
            int pos = 0;
            int size = 8 / m_decoder.BitsPerComponent;
            int mask = (1 << m_decoder.BitsPerComponent) - 1;

            for (int i = 0; i < row.Length; i++)
            {
                for (int s = size - 1; s >= 0; s--)
                    data[pos++] = Utils.UShiftRight(row[i], m_decoder.BitsPerComponent * s) & mask;
            }

            return data;
        }

        private void setImageBytes(int[] unpackedRow, int bytesPerPixel, int offsetX, int step, int y, int width)
        {
            int curX = offsetX;
            int bitsPerComponent = m_decoder.BitsPerComponent;
            // 16-bit samples are stored as 8 bits, because SetPixel keeps the high byte, so the
            // row size is computed at 8 bits.
            if (bitsPerComponent == 16)
                bitsPerComponent = 8;

            int bytesPerRow = PngUtils.CalculateBytesPerRow(
                bytesPerPixel, bitsPerComponent, m_imageWidth);
            if (m_outputBytes == null)
                m_outputBytes = new byte[bytesPerRow * m_imageHeight];

            // The i-th pass pixel goes to column offsetX + i * step and is read from index
            // ComponentCount * i of the unpacked row.
            for (int i = 0; i < width; i++, curX += step)
            {
                PngUtils.SetPixel(
                    m_outputBytes, unpackedRow, m_decoder.ComponentCount * i,
                    bytesPerPixel, curX, y, m_decoder.BitsPerComponent, bytesPerRow);
            }
        }
    }
}
