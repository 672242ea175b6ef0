namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // This function gets the PostScript glyph name of a glyph.
    //
    // @Input:
    //   face ::
    //     A handle to the parent face.
    //
    //   glyph_index ::
    //     The glyph index.
    //
    // @Return:
    //   The glyph name.
    internal delegate string FT_GlyphDict_GetNameFunc(FT_Face face, uint glyph_index);
}
