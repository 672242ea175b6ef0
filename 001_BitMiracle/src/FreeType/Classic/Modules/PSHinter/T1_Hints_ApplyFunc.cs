/*
 * Delegate signature applying Type 1 hints to an outline; returns int status.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate int T1_Hints_ApplyFunc(
        PS_Hints hints,
        FT_Outline outline,
        PSH_Globals globals,
        FT_Render_Mode hint_mode);
}
