/*
 * Platform ids 0 to 4 in order, plus Adobe at 7.
 */
namespace BitMiracle.FreeType.Classic
{
	/*************************************************************************/
	/*                                                                       */
	/* Possible values of the platform identifier code.                      */
	/*                                                                       */
	internal enum TT_PLATFORM
	{
		TT_PLATFORM_APPLE_UNICODE = 0,
		TT_PLATFORM_MACINTOSH = 1,
		TT_PLATFORM_ISO = 2, /* deprecated */
		TT_PLATFORM_MICROSOFT = 3,
		TT_PLATFORM_CUSTOM = 4,
		/// <summary>
		/// Sits at 7, so 5 and 6 have no member and Adobe cannot be reached by counting up from
		/// Custom.
		/// </summary>
		TT_PLATFORM_ADOBE = 7 /* artificial */
	}
}
