using BitMiracle.FreeType.Classic.Modules.PSNames;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Build a PS Unicode area from the glyph names of `num_glyphs' glyphs.
    //
    // @InOut:
    //   unicodes        :: An empty PS Unicode area buffer.
    //
    // @Input:
    //   num_glyphs      :: The number of glyphs.
    //   get_glyph_name  :: The function to get a glyph name.
    //   free_glyph_name :: The function to free a glyph name.
    //   glyph_data      :: Client data to the `get_glyph_name' function.
    //
    // @Return:
    //   Error code.  0 means success.
    //
    internal delegate int PS_Unicodes_InitFunc(PS_Unicodes unicodes, uint num_glyphs, PS_GetGlyphNameFunc get_glyph_name, PS_FreeGlyphNameFunc free_glyph_name, object glyph_data);
}
