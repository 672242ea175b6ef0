namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* return the glyph index of a given character code */
	internal delegate uint FT_CMap_CharIndexFunc(FT_CMap cmap, uint char_code);
}
