// Stand-in for the TIFF library's Tiff class (namespace BitMiracle.LibTiff.Classic): the array
// helpers that the library's TIFF predictor decoder calls (the rest of the class is in
// TiffClient.cs and TiffFields.cs). Values are in the machine's byte order (little-endian on the
// platforms this runs on), as the TIFF library keeps them.
namespace BitMiracle.LibTiff.Classic
{
    public partial class Tiff
    {
        public static short[] ByteArrayToShorts(byte[] source, int srcOffset, int srcSize)
        {
            short[] result = new short[srcSize / 2];
            System.Buffer.BlockCopy(source, srcOffset, result, 0, result.Length * 2);
            return result;
        }

        public static int[] ByteArrayToInts(byte[] source, int srcOffset, int srcSize)
        {
            int[] result = new int[srcSize / 4];
            System.Buffer.BlockCopy(source, srcOffset, result, 0, result.Length * 4);
            return result;
        }

        public static void ShortsToByteArray(short[] source, int srcOffset, int srcCount, byte[] bytes, int offset)
        {
            System.Buffer.BlockCopy(source, srcOffset * 2, bytes, offset, srcCount * 2);
        }

        public static void IntsToByteArray(int[] source, int srcOffset, int srcCount, byte[] bytes, int offset)
        {
            System.Buffer.BlockCopy(source, srcOffset * 4, bytes, offset, srcCount * 4);
        }

        public static void SwabArrayOfShort(short[] array, int count)
        {
            for (int i = 0; i < count; i++)
                array[i] = (short)(((array[i] & 0xFF) << 8) | ((array[i] >> 8) & 0xFF));
        }
    }
}
