/*
 * Delegate signature resetting Type 1 hints at the given end point.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T1_Hints_ResetFunc(
        PS_Hints hints,
        uint end_point);
}
