/*
 * Delegate signature that opens a new Type 1 hint record on hints.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T1_Hints_OpenFunc(PS_Hints hints);
}
