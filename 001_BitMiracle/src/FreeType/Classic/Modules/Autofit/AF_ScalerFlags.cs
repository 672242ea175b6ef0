using System;

namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	/// <summary>
	/// Bits combine; zero leaves all three hinting kinds enabled.
	/// </summary>
	[Flags]
	internal enum AF_ScalerFlags
	{
		AF_SCALER_FLAG_NO_HORIZONTAL = 1,
		/* disable horizontal hinting   */
		AF_SCALER_FLAG_NO_VERTICAL = 2,
		/* disable vertical hinting     */
		AF_SCALER_FLAG_NO_ADVANCE = 4
		/* disable advance hinting      */
	}
}
