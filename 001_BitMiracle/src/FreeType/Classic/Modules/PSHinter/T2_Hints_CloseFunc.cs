/*
 * Delegate signature closing a Type 2 hint record at an end point.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate int T2_Hints_CloseFunc(
        PS_Hints hints,
        uint end_point);
}
