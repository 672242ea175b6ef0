/*
 * Microsoft encoding ids 0 to 6, then UCS-4 at 10; 7 to 9 have no member.
 */
namespace BitMiracle.FreeType.Classic
{
	/* Microsoft encoding */
	internal enum TT_MS_ID
	{
		TT_MS_ID_SYMBOL_CS = 0,

		TT_MS_ID_UNICODE_CS = 1,

		TT_MS_ID_SJIS = 2,

		TT_MS_ID_GB2312 = 3,

		TT_MS_ID_BIG_5 = 4,

		TT_MS_ID_WANSUNG = 5,

		TT_MS_ID_JOHAB = 6,

		TT_MS_ID_UCS_4 = 10
	}
}
