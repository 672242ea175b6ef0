namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* return glyph variant of a given character */
	internal delegate uint FT_CMap_CharVarIndexFunc(FT_CMap cmap,
		FT_CMap unicode_cmap, uint char_code, uint variant_selector);
}
