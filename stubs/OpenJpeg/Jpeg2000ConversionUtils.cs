// Stand-in for the JPEG 2000 library's Jpeg2000ConversionUtils (namespace BitMiracle.OpenJpeg.NET):
// the two tables of sample converters that fill an opj_image_t from rows of packed samples.
// Written here in managed code; nothing is handed on.
namespace BitMiracle.OpenJpeg.NET
{
    public static partial class Jpeg2000ConversionUtils
    {
        /// <summary>
        /// Unpacks <paramref name="length"/> unsigned samples, packed most significant bit first
        /// from byte <paramref name="srcIndex"/> of <paramref name="src"/>, into
        /// <paramref name="dst"/>.
        /// </summary>
        public delegate void convert_XXx32s_C1R(byte[] src, uint srcIndex, int[] dst, uint length);

        /// <summary>
        /// Splits <paramref name="length"/> pixels of interleaved samples in <paramref name="src"/>
        /// into the component planes <paramref name="dst"/>, from index <paramref name="offset"/>
        /// of each plane on.
        /// </summary>
        public delegate void convert_32s_CXPX(int[] src, int[][] dst, int offset, uint length);

        /// <summary>
        /// The unpackers, by bits per sample (1 to 8).
        /// </summary>
        public static readonly convert_XXx32s_C1R[] convert_XXu32s_C1R_LUT =
        {
            null, unpack(1), unpack(2), unpack(3), unpack(4), unpack(5), unpack(6), unpack(7), unpack(8),
        };

        /// <summary>
        /// The splitters, by number of components (1 to 4).
        /// </summary>
        public static readonly convert_32s_CXPX[] convert_32s_CXPX_LUT =
        {
            null, split(1), split(2), split(3), split(4),
        };

        private static convert_XXx32s_C1R unpack(int bits)
        {
            return (src, srcIndex, dst, length) =>
            {
                if (bits == 8)
                {
                    for (uint i = 0; i < length; i++)
                        dst[i] = src[srcIndex + i];

                    return;
                }

                long bit = (long)srcIndex * 8;
                for (uint i = 0; i < length; i++)
                {
                    int value = 0;
                    for (int k = 0; k < bits; k++, bit++)
                        value = (value << 1) | ((src[bit >> 3] >> (7 - (int)(bit & 7))) & 1);

                    dst[i] = value;
                }
            };
        }

        private static convert_32s_CXPX split(int components)
        {
            return (src, dst, offset, length) =>
            {
                for (int i = 0; i < length; i++)
                {
                    for (int c = 0; c < components; c++)
                        dst[c][offset + i] = src[i * components + c];
                }
            };
        }
    }
}
