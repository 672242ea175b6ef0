/*
 * Plain data record for one hint: position, length, flag bits.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal class PS_Hint
    {
        public int pos;
        public int len;
        public uint flags;
    }
}
