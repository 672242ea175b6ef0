/*
 * One decoding frame: a byte buffer, the current read position, and an absolute end index.
 */
using T_Byte4 = System.UInt32;
using FT_Byte = System.Byte;

namespace BitMiracle.FreeType.Classic.Modules.PSAux
{
    internal class T1_Decoder_Zone
    {
        public FT_Byte[] block;
        public int length;
        public int currentPosition;
    }
}
