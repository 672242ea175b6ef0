/*
 * Lists the length units an XFA measurement may use.
 */
namespace BitMiracle.Quaralix.Pdf.Internal.Annotations.XFA
{
    internal enum XfaUnit
    {
        Centimeter,
        Inch,
        Millimeter,
        Point,
        Em,
        Percentage
    }
}
