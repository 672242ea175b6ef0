/*
 * Adobe encoding ids 0 to 3: standard, expert, custom, Latin-1.
 */
namespace BitMiracle.FreeType.Classic
{
	/* Adobe custom (format 20) */
	internal enum TT_ADOBE_ID
	{
		TT_ADOBE_ID_STANDARD = 0,

		TT_ADOBE_ID_EXPERT = 1,

		TT_ADOBE_ID_CUSTOM = 2,

		TT_ADOBE_ID_LATIN_1 = 3
	}
}
