/*
 * Delegate signature passing count stems for one dimension, read from coordinates at startIndex.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal delegate void T2_Hints_StemsFunc(
        PS_Hints hints,
        int dimension,
        int count,
        int[] coordinates, int startIndex);
}
