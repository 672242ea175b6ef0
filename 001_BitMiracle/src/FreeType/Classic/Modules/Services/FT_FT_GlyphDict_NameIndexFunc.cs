namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // This function finds the glyph index from a given glyph name.
    //
    // @Input:
    //   face ::
    //     A handle to the parent face.
    //
    //   glyph_name ::
    //     The glyph name.
    //
    // @Output:
    //   none.
    //
    // @Return:
    //   Glyph index. 0 means `undefined character code'.
    internal delegate uint FT_GlyphDict_NameIndexFunc(FT_Face face, string glyph_name);
}
