/*
 * Delegate signature passing bit_count counter bits read from bytes at offset.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T2_Hints_CounterFunc(
        PS_Hints hints,
        uint bit_count,
        byte[] bytes, int offset);
}
