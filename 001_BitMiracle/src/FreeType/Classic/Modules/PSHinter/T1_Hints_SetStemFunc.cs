/*
 * Delegate signature giving a dimension and one stem read from coords at index.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T1_Hints_SetStemFunc(
        PS_Hints hints,
        int dimension,
        int[] coords, int index);
}
