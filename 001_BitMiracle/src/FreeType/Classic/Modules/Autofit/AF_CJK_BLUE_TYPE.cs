/*
 * Numbers the CJK blue kinds; MAX equals their count, 2.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_CJK_BLUE_TYPE
	{
		AF_CJK_BLUE_TYPE_FILL = 0,
		AF_CJK_BLUE_TYPE_UNFILL = 1,
		AF_CJK_BLUE_TYPE_MAX = 2
	}
}
