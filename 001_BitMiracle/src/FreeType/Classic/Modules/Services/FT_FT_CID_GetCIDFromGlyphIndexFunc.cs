namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // A function that returns the CID for a given glyph index.  Useful for
    // reverse-mapping glyph indices to CIDs.
    //
    // @Input:
    //   face ::
    //     A handle to the input face.
    //
    //   glyph_index ::
    //     The input glyph index.
    //
    // @Return:
    //   The CID as specified in the font.
    internal delegate int FT_CID_GetCIDFromGlyphIndexFunc(FT_Face face, uint glyph_index);
}
