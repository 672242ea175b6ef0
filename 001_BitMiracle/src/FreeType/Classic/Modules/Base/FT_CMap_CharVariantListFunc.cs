namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* return all variants defined for a given character */
	internal delegate int[] FT_CMap_CharVariantListFunc(FT_CMap cmap, uint char_code);
}
