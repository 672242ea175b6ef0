namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	/// <summary>
	/// Indexes of script classes; new scripts go before the max member so it stays a count.
	/// </summary>
	internal enum AF_Script
	{
		AF_SCRIPT_DUMMY = 0,
		AF_SCRIPT_LATIN = 1,
		AF_SCRIPT_CJK = 2,
		AF_SCRIPT_INDIC = 3,

		/* add new scripts here */
		AF_SCRIPT_MAX /* do not remove */
	}
}
