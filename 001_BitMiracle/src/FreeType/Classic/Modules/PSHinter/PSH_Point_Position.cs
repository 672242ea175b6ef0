/*
 * Bit flags for a point's position relative to hints, starting at 0x10. This keeps them clear of
 * PSH_Point_Type's 1, 2 and 4.
 */
namespace BitMiracle.FreeType.Classic.Modules.PSHinter
{
    internal enum PSH_Point_Position
    {
        PSH_POINT_STRONG = 0x10,
        PSH_POINT_FITTED = 0x20,
        PSH_POINT_EXTREMUM = 0x40,
        PSH_POINT_POSITIVE = 0x80,
        PSH_POINT_NEGATIVE = 0x100,

        PSH_POINT_EDGE_MIN = 0x200,
        PSH_POINT_EDGE_MAX = 0x400
    }
}
