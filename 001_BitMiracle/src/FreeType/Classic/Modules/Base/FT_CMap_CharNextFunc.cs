/*
 * Signature taking a cmap and a code by ref, returning a uint.
 */
namespace BitMiracle.FreeType.Classic.Modules.Base
{
    internal delegate uint FT_CMap_CharNextFunc(FT_CMap cmap, ref uint achar_code);
}
