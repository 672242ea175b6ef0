using System;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// Decoded image samples: Height rows of Width × ComponentCount samples of 1 or 8 bits, each
    /// row starting on a byte, with the colour space and decode array they are read through.
    /// </summary>
    internal sealed partial class ImageRaster
    {
        private readonly int m_width;
        private readonly int m_height;
        private readonly int m_componentCount;
        private readonly int m_bitsPerComponent;
        private readonly byte[] m_data;

        public ImageRaster(int width, int height, int componentCount, int bitsPerComponent, byte[] data)
        {
            if (bitsPerComponent != 1 && bitsPerComponent != 8)
                throw new ArgumentOutOfRangeException("bitsPerComponent");

            if (bitsPerComponent == 1 && componentCount != 1)
                throw new ArgumentOutOfRangeException("componentCount");

            m_width = width;
            m_height = height;
            m_componentCount = componentCount;
            m_bitsPerComponent = bitsPerComponent;
            m_data = data;
        }

        public int Width
        {
            get { return m_width; }
        }

        public int Height
        {
            get { return m_height; }
        }

        public int ComponentCount
        {
            get { return m_componentCount; }
        }

        public int BitsPerComponent
        {
            get { return m_bitsPerComponent; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        public int RowLength
        {
            get { return (m_width * m_componentCount * m_bitsPerComponent + 7) / 8; }
        }

        /// <summary>
        /// The colour space the samples are in; null for a stencil mask.
        /// </summary>
        public PdfObjectImpl ColorSpace { get; set; }

        /// <summary>
        /// The decode array the samples are read through; null for the default one.
        /// </summary>
        public PdfArrayImpl Decode { get; set; }

        /// <summary>
        /// Scales the samples to the new size. Each new sample is the average of the old
        /// samples its area covers; 1-bit samples stay 1-bit (a new pixel is set when at least
        /// half of its area is set), so bilevel images stay sharp.
        /// </summary>
        public ImageRaster Resize(int width, int height)
        {
            int count = m_componentCount;
            int[] x0 = new int[width + 1];
            for (int x = 0; x <= width; x++)
                x0[x] = (int)((long)x * m_width * 256 / width);

            int[] y0 = new int[height + 1];
            for (int y = 0; y <= height; y++)
                y0[y] = (int)((long)y * m_height * 256 / height);

            int newRowLength = (width * count * m_bitsPerComponent + 7) / 8;
            byte[] output = new byte[newRowLength * height];
            double[] sums = new double[count];
            int rowLength = RowLength;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Array.Clear(sums, 0, count);
                    double area = 0;
                    for (int sy = y0[y] >> 8; sy < m_height && (sy << 8) < y0[y + 1]; sy++)
                    {
                        double wy = overlap(sy, y0[y], y0[y + 1]);
                        for (int sx = x0[x] >> 8; sx < m_width && (sx << 8) < x0[x + 1]; sx++)
                        {
                            double w = wy * overlap(sx, x0[x], x0[x + 1]);
                            area += w;
                            for (int c = 0; c < count; c++)
                                sums[c] += w * getSample(sy * rowLength, sx * count + c);
                        }
                    }

                    for (int c = 0; c < count; c++)
                    {
                        double value = area > 0 ? sums[c] / area : 0;
                        if (m_bitsPerComponent == 1)
                        {
                            if (value >= 0.5)
                                output[y * newRowLength + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                        }
                        else
                        {
                            output[y * newRowLength + x * count + c] = (byte)Math.Round(value);
                        }
                    }
                }
            }

            ImageRaster resized = new ImageRaster(width, height, count, m_bitsPerComponent, output);
            resized.ColorSpace = ColorSpace;
            resized.Decode = Decode;
            return resized;
        }

        /// <summary>
        /// The samples widened to 8 bits (1-bit samples become 0 and 255).
        /// </summary>
        public ImageRaster To8Bit()
        {
            if (m_bitsPerComponent == 8)
                return this;

            byte[] output = new byte[m_width * m_height];
            int rowLength = RowLength;
            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                    output[y * m_width + x] = (byte)(getSample(y * rowLength, x) * 255);
            }

            ImageRaster result = new ImageRaster(m_width, m_height, 1, 8, output);
            result.ColorSpace = ColorSpace;
            result.Decode = Decode;
            return result;
        }

        /// <summary>
        /// The 8-bit samples with the decode array applied to them, for a format that is read
        /// without one.
        /// </summary>
        public ImageRaster WithDecodeApplied()
        {
            if (Decode == null || m_bitsPerComponent != 8 || Decode.Count < m_componentCount * 2)
                return this;

            double[] decode = new double[m_componentCount * 2];
            for (int i = 0; i < decode.Length; i++)
            {
                PdfNumberImpl number = Decode[i] as PdfNumberImpl;
                decode[i] = number != null ? number.RealValue : (i & 1);
            }

            byte[] output = new byte[m_data.Length];
            for (int i = 0; i < output.Length; i++)
            {
                int c = (i % RowLength) % m_componentCount;
                double value = decode[c * 2] + m_data[i] * (decode[c * 2 + 1] - decode[c * 2]) / 255;
                output[i] = (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
            }

            ImageRaster result = new ImageRaster(m_width, m_height, m_componentCount, 8, output);
            result.ColorSpace = ColorSpace;
            return result;
        }

        private int getSample(int rowStart, int index)
        {
            if (m_bitsPerComponent == 8)
                return m_data[rowStart + index];

            return (m_data[rowStart + (index >> 3)] >> (7 - (index & 7))) & 1;
        }

        /// <summary>
        /// The part of the source pixel (in 1/256 units) that lies between from and to.
        /// </summary>
        private static double overlap(int pixel, int from, int to)
        {
            int start = Math.Max(pixel << 8, from);
            int end = Math.Min((pixel + 1) << 8, to);
            return Math.Max(0, end - start) / 256.0;
        }
    }
}
