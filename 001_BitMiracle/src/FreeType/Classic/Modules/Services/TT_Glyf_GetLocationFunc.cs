namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the location of a given glyph's data.
    //
    // @Input:
    //   face     :: A handle to the source face.
    //   gindex   :: The glyph index.
    //
    // @Output:
    //   psize    :: The size of the glyph data.
    //
    // @Return:
    //   The offset of the glyph data.
    //
    internal delegate uint TT_Glyf_GetLocationFunc(FT_Face face, uint gindex, out uint psize);
}
