/*
 * Signature taking an FT_CMap and ArrayOffset<byte>, returning an int.
 */
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal delegate int FT_CMap_InitFunc(FT_CMap cmap, ArrayOffset<byte> arr);
}
