using BitMiracle.Quaralix.Streams;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Some additional methods for PNG.
    /// </summary>
    internal static class PngUtils
    {
        /// <summary>
        /// Calculates data size of one stride.
        /// </summary>
        /// <param name="componentCount">Number of color component.</param>
        /// <param name="bitsPerComponent">Bits per component.</param>
        /// <param name="width">Image width.</param>
        public static int CalculateBytesPerRow(int componentCount, int bitsPerComponent, int width)
        {
            // Rounds up to whole bytes, e.g. 3 components, width 5 and 1 bit give 15 bits, so 2
            // bytes. No per-row filter byte is included.
            return (componentCount * width * bitsPerComponent + 7) / 8;
        }

        /// <summary>
        /// Sets color of pixel with specified coordinates and color.
        /// </summary>
        /// <param name="imageBytes">Image bytes.</param>
        /// <param name="data">Color.</param>
        /// <param name="offset">Color data offset.</param>
        /// <param name="size">Size of color.</param>
        /// <param name="x">Absia of pixel.</param>
        /// <param name="y">Ordinate of pixel.</param>
        /// <param name="bitDepth">The bit depth of image.</param>
        /// <param name="bytesPerRow">Image data size of one stride.</param>
        public static void SetPixel(byte[] imageBytes, int[] data, int offset, int size, int x, int y, int bitDepth, int bytesPerRow)
        {
            setPixel(new ArrayBytes(imageBytes), data, offset, size, x, y, bitDepth, bytesPerRow);
        }

        /// <summary>
        /// Sets color of pixel with specified coordinates and color.
        /// You must to reserve memory for output png before using this method.
        /// </summary>
        /// <param name="imageBytes">Image bytes.</param>
        /// <param name="data">Color.</param>
        /// <param name="offset">Color data offset.</param>
        /// <param name="size">Size of color.</param>
        /// <param name="x">Absia of pixel.</param>
        /// <param name="y">Ordinate of pixel.</param>
        /// <param name="bitDepth">The bit depth of image.</param>
        /// <param name="bytesPerRow">Image data size of one stride.</param>
        public static void SetPixel(VirtualStream imageBytes, int[] data, int offset, int size, int x, int y, int bitDepth, int bytesPerRow)
        {
            // The stream is grown as needed when a position past its length is accessed.
            setPixel(new StreamBytes(imageBytes), data, offset, size, x, y, bitDepth, bytesPerRow);
        }

        private static void setPixel(IBytes imageBytes, int[] data, int offset, int size, int x, int y, int bitDepth, int bytesPerRow)
        {
            if (bitDepth == 8)
            {
                // Each pixel takes size bytes, e.g. bytesPerRow 30, y 2, x 3 and size 3 give index
                // 69.
                int i = bytesPerRow * y + size * x;
                for (int j = 0; j < size; j++)
                {
                    imageBytes[i + j] = (byte)data[j + offset];
                }
            }
            else if (bitDepth == 16)
            {
                int i = bytesPerRow * y + size * x;
                for (int j = 0; j < size; j++)
                {
                    // Only the high byte of each 16-bit sample is stored.
                    imageBytes[i + j] = (byte)(data[j + offset] >> 8);
                }
            }
            else
            {
                // bitDepth less than 8

                var currentPos = bytesPerRow * y + x / (8 / bitDepth);
                // Packs the sample most significant first, e.g. bitDepth 2 and x 5 give byte x / 4
                // = 1 and a left shift of 8 - (2 + 2) = 4. Because the bits are ORed in, the
                // target bits must start at zero and data[offset] must fit in bitDepth bits.
                var val = data[offset] << (8 - (bitDepth * (x % (8 / bitDepth)) + bitDepth));
                imageBytes[currentPos] |= (byte)val;
            }
        }

        private interface IBytes
        {
            byte this[int position] { get; set; }
        }

        private class ArrayBytes : IBytes
        {
            private byte[] m_bytes;

            public ArrayBytes(byte[] bytes)
            {
                m_bytes = bytes;
            }

            public byte this[int position]
            {
                get { return m_bytes[position]; }
                set { m_bytes[position] = value; }
            }
        }

        private class StreamBytes : IBytes
        {
            private VirtualStream m_stream;

            public StreamBytes(VirtualStream stream)
            {
                m_stream = stream;
            }

            public byte this[int position]
            {
                get
                {
                    // Reading past the end also grows the stream.
                    reallocIfNeed(position);
                    return m_stream.GetBuffer()[position];
                }

                set
                {
                    reallocIfNeed(position);
                    m_stream.GetBuffer()[position] = value;
                }
            }

            private void reallocIfNeed(int position)
            {
                // Grows to twice the needed length, e.g. position 99 on a 50-byte stream gives 200
                // bytes, so consecutive writes rarely resize.
                if (m_stream.Length < position + 1)
                    m_stream.Length = (position + 1) * 2;
            }
        }
    }
}
