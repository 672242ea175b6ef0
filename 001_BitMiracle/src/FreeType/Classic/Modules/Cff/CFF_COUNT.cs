/*
 * Distinct bit values 0x80, 0x40 and 0x20, combinable by OR.
 */
namespace BitMiracle.FreeType.Classic.Modules.Cff
{
	internal enum CFF_COUNT
	{
		CFF_COUNT_CHECK_WIDTH = 0x80,
		CFF_COUNT_EXACT = 0x40,
		CFF_COUNT_CLEAR_STACK = 0x20
	}
}
