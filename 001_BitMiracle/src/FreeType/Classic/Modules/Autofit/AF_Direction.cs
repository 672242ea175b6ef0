/*
 * Directions whose opposites are negations: left is -1, down is -2.
 */
namespace BitMiracle.FreeType.Classic.Modules.Autofit
{
	internal enum AF_Direction
	{
		AF_DIR_NONE = 4,
		AF_DIR_RIGHT = 1,
		AF_DIR_LEFT = -AF_DIR_RIGHT,
		AF_DIR_UP = 2,
		AF_DIR_DOWN = -AF_DIR_UP
	}
}
