/*
 * Selects a page parsing mode: FullParse or ParseFirstHalf.
 */
namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal enum PageParsingMode
    {
        FullParse,
        ParseFirstHalf
    }
}
