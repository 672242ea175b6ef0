/*
 * Signature of a callback receiving an FT_CMap and returning nothing.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
	internal delegate void FT_CMap_DoneFunc(FT_CMap cmap);
}
