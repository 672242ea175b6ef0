namespace BitMiracle.Quaralix.Pdf.Internal.Fonts
{
	/// <summary>
	/// Values 0 to 15 form four families of four styles each. LastSubstitute is one past the last
	/// and serves as the count.
	/// </summary>
	enum FontSubstitute
	{
		LiberationSerif_BoldItalic = 0,
		LiberationSerif_Bold = 1,
		LiberationSerif_Italic = 2,
		LiberationSerif_Regular = 3,

		LiberationSans_BoldItalic = 4,
		LiberationSans_Bold = 5,
		LiberationSans_Italic = 6,
		LiberationSans_Regular = 7,

		Times_BoldItalic = 8,
		Times_Bold = 9,
		Times_Italic = 10,
		Times_Roman = 11,

		Helvetica_BoldOblique = 12,
		Helvetica_Bold = 13,
		Helvetica_Oblique = 14,
		Helvetica = 15,

		/// <summary>
		/// Keep this last and equal to the number of substitutes.
		/// </summary>
		LastSubstitute = 16
	}
}
