/*
 * Delegate signature closing a Type 1 hint record at an end point.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate int T1_Hints_CloseFunc(
        PS_Hints hints,
        uint end_point);
}
