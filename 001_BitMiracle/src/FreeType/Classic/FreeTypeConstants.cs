namespace BitMiracle.FreeType.Classic
{
	/// <summary>
	/// Fixed limits shared by the rasterizers and the Type 1 parsers.
	/// </summary>
	internal static class FreeTypeConstants
	{
		/**************************************************************
		*
		* The size of the "render pool" used by the scan-line
		* converters, in bytes.
		*/
		public const int FT_RENDER_POOL_SIZE = 16384;

        // The definitions below are found in T1 source files too many times
        public const int T1_MAX_DICT_DEPTH = 5;
		/// <summary>
		/// Upper bounds on nesting and stack depth while decoding Type 1 charstrings; values beyond
		/// these are limits, not sizes to grow into.
		/// </summary>
		public const int T1_MAX_SUBRS_CALLS= 16;
		public const int T1_MAX_CHARSTRINGS_OPERANDS = 256;
    }
}
