/*
 * Signature building an FT_CMap from a class, ArrayOffset<byte> and charmap.
 */
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal delegate FT_CMap FT_CMap_CreateFunc(FT_CMap_Class clazz, ArrayOffset<byte> arr, FT_CharMap charmap);
}
