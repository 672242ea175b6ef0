/*
 * Single-bit Latin hinting options, so several can be OR-ed together.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_LatinHints_Type
	{
		AF_LATIN_HINTS_HORZ_SNAP = (1 << 0),
		AF_LATIN_HINTS_VERT_SNAP = (1 << 1),
		AF_LATIN_HINTS_STEM_ADJUST = (1 << 2),
		AF_LATIN_HINTS_MONO = (1 << 3)
	}
}
