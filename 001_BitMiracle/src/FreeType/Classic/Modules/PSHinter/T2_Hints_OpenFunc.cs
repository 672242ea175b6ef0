/*
 * Delegate signature that opens a new Type 2 hint record on hints.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T2_Hints_OpenFunc(PS_Hints hints);
}
