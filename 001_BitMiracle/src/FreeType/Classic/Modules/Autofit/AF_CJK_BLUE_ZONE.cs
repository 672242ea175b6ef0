/*
 * Indexes four CJK blue zones; MAX, 4, sizes arrays over them.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_CJK_BLUE_ZONE
	{
		AF_CJK_BLUE_TOP = 0,
		AF_CJK_BLUE_BOTTOM = 1,
		AF_CJK_BLUE_LEFT = 2,
		AF_CJK_BLUE_RIGHT = 3,
		AF_CJK_BLUE_MAX = 4
	}
}
