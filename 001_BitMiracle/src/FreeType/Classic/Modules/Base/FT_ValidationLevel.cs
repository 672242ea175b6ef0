/*
 * Validation strictness ordered default 0, tight 1, paranoid 2.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal enum FT_ValidationLevel
	{
		FT_VALIDATE_DEFAULT = 0,
		FT_VALIDATE_TIGHT = 1,
		FT_VALIDATE_PARANOID = 2
	}
}
