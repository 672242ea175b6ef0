namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* given a variant selector, return the list of */
	/* default characters for that variant selector */
	internal delegate int[] FT_CMap_VariantCharListFunc(FT_CMap cmap, uint variant_selector);
}
