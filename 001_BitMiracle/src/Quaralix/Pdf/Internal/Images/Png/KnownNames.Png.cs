/*
 * Adds the Gamma name constant to the shared KnownNames class.
 */
namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static partial class KnownNames
    {
        public const string Gamma = "Gamma";
    }
}
