namespace BitMiracle.FreeType.Classic.Modules.Base
{
	/* return all variant selectors defined in a charmap */
	internal delegate int[] FT_CMap_VariantListFunc(FT_CMap cmap);
}
