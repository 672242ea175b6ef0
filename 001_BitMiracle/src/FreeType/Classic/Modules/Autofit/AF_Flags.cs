using System;

namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	/// <summary>
	/// Point flags combine bitwise; point type, extrema, round, touch and interpolation flags
	/// occupy separate bits.
	/// </summary>
	[Flags]
	internal enum AF_Flags
	{
		AF_FLAG_NONE = 0,
		/* point type flags */
		AF_FLAG_CONIC = (1 << 0),
		AF_FLAG_CUBIC = (1 << 1),
		/// <summary>
		/// Equals 3, so a non-zero result of masking with this means the point is an off-curve
		/// control point of either kind.
		/// </summary>
		AF_FLAG_CONTROL = (AF_FLAG_CONIC | AF_FLAG_CUBIC),

		/* this point is an extrema in the `x' or `y' axis, respectively */
		AF_FLAG_EXTREMA_X = (1 << 2),
		AF_FLAG_EXTREMA_Y = (1 << 3),

		AF_FLAG_ROUND_X = (1 << 4),
		AF_FLAG_ROUND_Y = (1 << 5),

		/* the point has been touched in the `x' or `y' direction */
		AF_FLAG_TOUCH_X = (1 << 6),
		AF_FLAG_TOUCH_Y = (1 << 7),

		AF_FLAG_WEAK_INTERPOLATION = (1 << 8),

		/* this point is an inflection point */
		AF_FLAG_INFLECTION = (1 << 9)
	}
}
