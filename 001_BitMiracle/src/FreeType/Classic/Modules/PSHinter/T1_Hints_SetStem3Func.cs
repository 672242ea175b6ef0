/*
 * Delegate signature giving a dimension and a stem3 group read from coords at index.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T1_Hints_SetStem3Func(
        PS_Hints hints,
        int dimension,
        int[] coords, int index);
}
