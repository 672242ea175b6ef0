namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* check whether a character variant is the default one */
	internal delegate int FT_CMap_CharVarIsDefaultFunc(FT_CMap cmap, uint char_code, uint variant_selector);
}
