namespace BitMiracle.FreeType.Classic
{
	/* Apple Unicode encodings */
	internal enum TT_APPLE_ID
	{
		/// <summary>
		/// Encoding identifiers for the Apple Unicode platform (platform 0).
		/// </summary>
		TT_APPLE_ID_DEFAULT = 0,

		TT_APPLE_ID_UNICODE_1_1 = 1,

		TT_APPLE_ID_ISO_10646 = 2,

		TT_APPLE_ID_UNICODE_2_0 = 3,

		/// <summary>
		/// Values 4 and 5 mark charmaps reaching beyond the BMP and variant-selector maps, so they
		/// need wider code handling than 0 to 3.
		/// </summary>
		TT_APPLE_ID_UNICODE_32 = 4, /* used by Apple to indicate */

		/* a non-BMP code point   */
		TT_APPLE_ID_VARIANT_SELECTOR = 5 /* used by Apple to store UVSes */

		/* in the Unicode character map */
	}
}
