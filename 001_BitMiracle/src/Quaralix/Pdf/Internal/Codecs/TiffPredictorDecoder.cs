using System.IO;

using BitMiracle.LibTiff.Classic;

namespace BitMiracle.Quaralix.Pdf.Internal.Codecs
{
    /// <summary>
    /// This predictor is essential for pre-processing stream data
    /// before it is going to be used by different compression routines.
    /// 
    /// Decompresses image data using the Tiff predictor.
    /// </summary>
    internal class TiffPredictorDecoder
    {
        #region Private types
        private delegate void decodeRow(byte[] buffer, int offset, int count);
        #endregion

        #region Private data
        private int m_bitsPerComponent;
        private int m_stride;
        private int m_width;
        private int m_bytesPerRow;

        /// <summary>
        /// This delegate decodes a single row of data.
        /// </summary>
        private decodeRow m_decode;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TiffPredictorDecoder"/> class.
        /// </summary>
        ///
        /// <param name="componentCount">
        /// The number of colour components in each sample.
        /// </param>
        ///
        /// <param name="bitsPerComponent">
        /// The number of bits used to represent each color component in a sample.
        /// Valid values are 8, 16, and 32.
        /// </param>
        ///
        /// <param name="width">
        /// The width of the image from which the predictor was created in pixels.
        /// </param>
        public TiffPredictorDecoder(int componentCount, int bitsPerComponent, int width)
        {
            // Only whole-byte sizes are accepted, since the accumulators add bytes, shorts or
            // ints; any other value must fail here because setupDecode would otherwise leave
            // m_decode and m_bytesPerRow unset.
            if (bitsPerComponent != 8 && bitsPerComponent != 16 && bitsPerComponent != 32)
                throw new UnsupportedImageException("Unexpected bits per component count.");

            m_bitsPerComponent = bitsPerComponent;
            // The stride is the distance in components between a value and the one it is added to,
            // which is the next pixel's same component.
            m_stride = componentCount;
            m_width = width;

            setupDecode();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Calculates the output length of the source stream. 
        /// </summary>
        ///
        /// <param name="src">
        /// The source stream, which is passed
        /// </param>
        public long CalcOutputLength(Stream src)
        {
            // Trailing bytes that do not fill a whole row are left out, which matches the number
            // of rows Decode writes.
            var rows = (int)(src.Length / m_bytesPerRow);

            return rows * m_bytesPerRow;
        }

        /// <summary>
        /// Decodes the specified source stream and stores it
        /// in the destination stream applying the predictor logics.
        /// </summary>
        ///
        /// <param name="src">
        /// The source stream, Which will be decoded.
        /// </param>
        ///
        /// <param name="dest">
        /// Te destination stream, where the decoded data is saved.
        /// </param>
        public void Decode(Stream src, Stream dest)
        {
            byte[] buffer = new byte[m_bytesPerRow];

            src.Position = 0;
            int rows = (int)(src.Length / m_bytesPerRow);
            for (int i = 0; i < rows; i++)
            {
                // 1. Read the row straight from the stream.
                src.Read(buffer, 0, m_bytesPerRow);

                // 2. Convert to proper byte ordering.
                if (m_bitsPerComponent == 16)
                {
                    // Bytes to ShortArray.
                    short[] shortRow = Tiff.ByteArrayToShorts(buffer, 0, buffer.Length);
                    // The 16-bit row is swapped to the other byte order before accumulation, and
                    // horAcc16 then works on the shorts rebuilt from this buffer.
                    Tiff.SwabArrayOfShort(shortRow, shortRow.Length);
                    Tiff.ShortsToByteArray(shortRow, 0, shortRow.Length, buffer, 0);
                }
                
                // 3. Invoke the predictor function.
                m_decode(buffer, 0, buffer.Length);

                // PDF samples are big-endian: 16-bit values go back to that byte order.
                if (m_bitsPerComponent == 16)
                {
                    short[] shortRow = Tiff.ByteArrayToShorts(buffer, 0, buffer.Length);
                    Tiff.SwabArrayOfShort(shortRow, shortRow.Length);
                    Tiff.ShortsToByteArray(shortRow, 0, shortRow.Length, buffer, 0);
                }

                // 4. Place the decoded row into the destination stream.
                dest.Write(buffer, 0, buffer.Length);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Setups the decode.
        /// </summary>
        private void setupDecode()
        {
            switch (m_bitsPerComponent)
            {
                case 8:
                    m_decode = new decodeRow(horAcc8);
                    break;
                case 16:
                    m_decode = new decodeRow(horAcc16);
                    break;
                case 32:
                    m_decode = new decodeRow(horAcc32);
                    break;
                default:
                    return;
            }

            // Row length rounds up to whole bytes, for example 3 components × 10 pixels × 16 bits
            // = 480 bits = 60 bytes.
            m_bytesPerRow = (m_stride * m_width * m_bitsPerComponent + 7) / 8;
        }

        /// <summary>
        /// Handles Tiff predictor for bitsPerComponent = 8.
        /// </summary>
        ///
        /// <param name="buffer">
        /// The buffer containing values to be converted.
        /// </param>
        ///
        /// <param name="offset">
        /// Starting position in values array.
        /// </param>
        ///
        /// <param name="count">
        /// Count of values in byte array.
        /// </param>
        private void horAcc8(byte[] buffer, int offset, int count)
        {
            int cp = offset;

            // A row of one pixel or less has nothing to accumulate. The do-while loops below
            // assume at least one pixel after the first, which this check guarantees.
            if (count > m_stride)
            {
                count -= m_stride;

                // Three and four components are handled with running sums kept in locals; the
                // casts to byte wrap each sum modulo 256, just as the general loop does.
                if (m_stride == 3)
                {
                    int cr = buffer[cp];
                    int cg = buffer[cp + 1];
                    int cb = buffer[cp + 2];
                    do
                    {
                        count -= 3;
                        cp += 3;
                        cr += buffer[cp];
                        buffer[cp] = (byte)cr;
                        cg += buffer[cp + 1];
                        buffer[cp + 1] = (byte)cg;
                        cb += buffer[cp + 2];
                        buffer[cp + 2] = (byte)cb;
                    } while (count > 0);
                }
                else if (m_stride == 4)
                {
                    int cr = buffer[cp];
                    int cg = buffer[cp + 1];
                    int cb = buffer[cp + 2];
                    int ca = buffer[cp + 3];
                    do
                    {
                        count -= 4;
                        cp += 4;
                        cr += buffer[cp];
                        buffer[cp] = (byte)cr;
                        cg += buffer[cp + 1];
                        buffer[cp + 1] = (byte)cg;
                        cb += buffer[cp + 2];
                        buffer[cp + 2] = (byte)cb;
                        ca += buffer[cp + 3];
                        buffer[cp + 3] = (byte)ca;
                    } while (count > 0);
                }
                else
                {
                    do
                    {
                        for (int i = m_stride; i > 0; --i, cp++)
                            buffer[cp + m_stride] += buffer[cp];

                        count -= m_stride;
                    } while (count > 0);
                }
            }
        }

        /// <summary>
        /// Handles Tiff predictor for bitsPerComponent = 16.
        /// </summary>
        ///
        /// <param name="buffer">
        /// The buffer containing values to be converted.
        /// </param>
        ///
        /// <param name="offset">
        /// Starting position in values array.
        /// </param>
        ///
        /// <param name="count">
        /// Count of values in byte array.
        /// </param>
        private void horAcc16(byte[] buffer, int offset, int count)
        {
            // The shorts are a working copy, so the result must be written back into buffer at the
            // end; max counts shorts, not bytes.
            short[] values = Tiff.ByteArrayToShorts(buffer, offset, count);

            int cp = 0;
            int max = count / 2;
            if (max > m_stride)
            {
                max -= m_stride;

                do
                {
                    for (int i = m_stride; i > 0; --i, cp++)
                        values[cp + m_stride] += values[cp];

                    max -= m_stride;
                } while (max > 0);
            }

            Tiff.ShortsToByteArray(values, 0, count / 2, buffer, offset);
        }

        private void horAcc32(byte[] buffer, int offset, int count)
        {
            int[] values = Tiff.ByteArrayToInts(buffer, offset, count);

            int cp = 0;
            int max = count / 4;
            if (max > m_stride)
            {
                max -= m_stride;

                do
                {
                    // Int addition wraps on overflow in the default unchecked context, which
                    // matches the modular sums used for 8 and 16 bits.
                    for (int i = m_stride; i > 0; --i, cp++)
                        values[cp + m_stride] += values[cp];

                    max -= m_stride;
                } while (max > 0);
            }

            Tiff.IntsToByteArray(values, 0, count / 4, buffer, offset);
        }
        #endregion
    }
}
