namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return true if a given face provides reliable PostScript glyph
    // names.  This is similar to using the @FT_HAS_GLYPH_NAMES macro,
    // except that certain fonts (mostly TrueType) contain incorrect
    // glyph name tables.
    //
    // When this function returns true, the caller is sure that the glyph
    // names returned by @FT_Get_Glyph_Name are reliable.
    //
    internal delegate bool PS_HasGlyphNamesFunc(FT_Face face);
}
