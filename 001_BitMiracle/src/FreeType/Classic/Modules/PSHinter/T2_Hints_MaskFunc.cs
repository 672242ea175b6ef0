/*
 * Delegate signature passing a hint mask of bit_count bits from bytes at offset, at end_point.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T2_Hints_MaskFunc(
        PS_Hints hints,
        uint end_point,
        uint bit_count,
        byte[] bytes, int offset);
}
