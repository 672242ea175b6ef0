/*
 * Macintosh script ids numbered 0 through 32, mostly one per script in declaration order.
 */
namespace BitMiracle.FreeType.Classic
{
	/*************************************************************************/
	/*                                                                       */
	/* Possible values of the `name' identifier field.                       */
	/*                                                                       */
	internal enum TT_MAC_ID
	{
		TT_MAC_ID_ROMAN = 0,
		TT_MAC_ID_JAPANESE = 1,
		TT_MAC_ID_TRADITIONAL_CHINESE = 2,
		TT_MAC_ID_KOREAN = 3,
		TT_MAC_ID_ARABIC = 4,
		TT_MAC_ID_HEBREW = 5,
		TT_MAC_ID_GREEK = 6,
		TT_MAC_ID_RUSSIAN = 7,
		TT_MAC_ID_RSYMBOL = 8,
		TT_MAC_ID_DEVANAGARI = 9,
		TT_MAC_ID_GURMUKHI = 10,
		TT_MAC_ID_GUJARATI = 11,
		TT_MAC_ID_ORIYA = 12,
		TT_MAC_ID_BENGALI = 13,
		TT_MAC_ID_TAMIL = 14,
		TT_MAC_ID_TELUGU = 15,
		TT_MAC_ID_KANNADA = 16,
		TT_MAC_ID_MALAYALAM = 17,
		TT_MAC_ID_SINHALESE = 18,
		TT_MAC_ID_BURMESE = 19,
		TT_MAC_ID_KHMER = 20,
		TT_MAC_ID_THAI = 21,
		TT_MAC_ID_LAOTIAN = 22,
		TT_MAC_ID_GEORGIAN = 23,
		TT_MAC_ID_ARMENIAN = 24,
		TT_MAC_ID_MALDIVIAN = 25,
		/// <summary>
		/// Shares 25 with Maldivian, so both names are one value: a switch cannot list both as
		/// cases, and converting 25 back to a name yields only one of them.
		/// </summary>
		TT_MAC_ID_SIMPLIFIED_CHINESE = 25,
		/// <summary>
		/// Values resume at 26, one above the shared 25.
		/// </summary>
		TT_MAC_ID_TIBETAN = 26,
		TT_MAC_ID_MONGOLIAN = 27,
		TT_MAC_ID_GEEZ = 28,
		TT_MAC_ID_SLAVIC = 29,
		TT_MAC_ID_VIETNAMESE = 30,
		TT_MAC_ID_SINDHI = 31,
		TT_MAC_ID_UNINTERP = 32
	}
}
