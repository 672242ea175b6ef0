/*
 * Row-size and pixel-store helpers for the PNG decoder's packed output. Row sizes round the bit
 * count up, so 3 components x 10 pixels x 1 bit = 30 bits gives 4 bytes. SetPixel keeps only the
 * high byte of 16-bit samples.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Images.Png
{
    internal static class PngUtils
    {
        public static int CalculateBytesPerRow(int componentCount, int bitsPerComponent, int width)
        {
            return (componentCount * width * bitsPerComponent + 7) / 8;
        }

        public static void SetPixel(byte[] imageBytes, int[] data, int offset, int size, int x, int y, int bitDepth, int bytesPerRow)
        {
            if (bitDepth == 8)
            {
                int pos = bytesPerRow * y + size * x;
                for (int s = 0; s < size; s++)
                    imageBytes[pos + s] = (byte)data[s + offset];
            }
            else if (bitDepth == 16)
            {
                int pos = bytesPerRow * y + size * x;
                for (int s = 0; s < size; s++)
                    imageBytes[pos + s] = (byte)(data[s + offset] >> 8);
            }
            else
            {
                int pos = bytesPerRow * y + (x / (8 / bitDepth));
                // Packs sub-byte samples most significant first: with bitDepth 2 and x = 5, pos is
                // byte 1 and the shift is 8 - 2*1 - 2 = 4, so the value lands in bits 5 and 4.
                // Bits are ORed in, so this relies on the target bits starting at zero.
                int v = data[offset] << (8 - bitDepth * (x % (8 / bitDepth))) - bitDepth;
                imageBytes[pos] |= (byte)v;
            }
        }
    }
}
