/*
 * Indexes the six Latin blue zones, capital, small and small-f; MAX, 6, gives their count for
 * sizing arrays.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_LATIN_BLUE_ZONE
	{
		AF_LATIN_BLUE_CAPITAL_TOP = 0,
		AF_LATIN_BLUE_CAPITAL_BOTTOM = 1,
		AF_LATIN_BLUE_SMALL_F_TOP = 2,
		AF_LATIN_BLUE_SMALL_TOP = 3,
		AF_LATIN_BLUE_SMALL_BOTTOM = 4,
		AF_LATIN_BLUE_SMALL_MINOR = 5,
		AF_LATIN_BLUE_MAX = 6
	}
}
