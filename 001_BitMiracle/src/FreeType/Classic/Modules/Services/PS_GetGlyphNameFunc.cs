namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Retrieve the glyph name from the glyph data.
    //
    // @Input:
    //   data         :: The glyph data.
    //   string_index :: The index to the glyph data.
    //
    // @Return:
    //   The glyph name.
    //
    internal delegate string PS_GetGlyphNameFunc(object data, uint string_index);
}
