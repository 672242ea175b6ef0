/*
 * Tells Type 1 hint sets from Type 2, numbered 1 and 2.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal enum PS_Hint_Type
    {
        PS_HINT_TYPE_1 = 1,
        PS_HINT_TYPE_2 = 2
    }
}
