/*
 * Bit values 1, 2 and 4 marking Latin blue zone state.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_LATIN_BLUE_FLAG
	{
		AF_LATIN_BLUE_ACTIVE = 1,
		AF_LATIN_BLUE_TOP = 2,
		AF_LATIN_BLUE_ADJUSTMENT = 4,
		AF_LATIN_BLUE_FLAG_MAX = 5
	}
}
