/*
 * Bit values for CJK blue zone state, each a distinct power of two.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_CJK_BLUE_FLAG
	{
		AF_CJK_BLUE_ACTIVE = 1,
		AF_CJK_BLUE_IS_TOP = 2,
		AF_CJK_BLUE_IS_RIGHT = 4,
		AF_CJK_BLUE_ADJUSTMENT = 8,
		AF_CJK_BLUE_FLAG_MAX = 9
	}
}
