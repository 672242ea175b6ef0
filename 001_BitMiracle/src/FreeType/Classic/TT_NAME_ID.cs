namespace BitMiracle.FreeType.Classic
{
	/* these constants are used in the `name_id' field of the */
	/* TT_NameEntryRec type (they correspond to the  TrueType */
	/* spec.)                                                 */
	internal enum TT_NAME_ID
	{
		/// <summary>
		/// Values are fixed by the font format and stored as-is in files, so they must not be
		/// renumbered.
		/// </summary>
		TT_NAME_ID_COPYRIGHT = 0,

		TT_NAME_ID_FONT_FAMILY = 1,

		TT_NAME_ID_FONT_SUBFAMILY = 2,

		TT_NAME_ID_UNIQUE_ID = 3,

		TT_NAME_ID_FULL_NAME = 4,

		TT_NAME_ID_VERSION_STRING = 5,

		TT_NAME_ID_PS_NAME = 6,

		TT_NAME_ID_TRADEMARK = 7,

		/* the following values are from the OpenType spec */
		TT_NAME_ID_MANUFACTURER = 8,

		TT_NAME_ID_DESIGNER = 9,

		TT_NAME_ID_DESCRIPTION = 10,

		TT_NAME_ID_VENDOR_URL = 11,

		TT_NAME_ID_DESIGNER_URL = 12,

		TT_NAME_ID_LICENSE = 13,

		/// <summary>
		/// Nothing is defined for 15, so a file record with that value maps to no member.
		/// </summary>
		TT_NAME_ID_LICENSE_URL = 14,

		/* number 15 is reserved */
		TT_NAME_ID_PREFERRED_FAMILY = 16,

		TT_NAME_ID_PREFERRED_SUBFAMILY = 17,

		TT_NAME_ID_MAC_FULL_NAME = 18,

		/* this is new in OpenType 1.3 */
		TT_NAME_ID_SAMPLE_TEXT = 19,

		/* this is new in OpenType 1.5 */
		TT_NAME_ID_CID_FINDFONT_NAME = 20,

		/* this is new in OpenType 1.6 */
		TT_NAME_ID_WWS_FAMILY = 21,

		/// <summary>
		/// Highest name ID listed here; larger IDs read from a font have no member.
		/// </summary>
		TT_NAME_ID_WWS_SUBFAMILY = 22
	}
}
