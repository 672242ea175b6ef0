/*
 * Point kinds, given as the separate bit values 1, 2 and 4.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal enum PSH_Point_Type
    {
        PSH_POINT_OFF = 1,
        PSH_POINT_SMOOTH = 2,
        PSH_POINT_INFLEX = 4
    }
}
