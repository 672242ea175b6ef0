namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // It is used to find Track Kerning given font size and degree.
    //
    // @Input:
    //   face ::
    //     A handle to the parent face object.
    //
    //   point_size ::
    //     The face's point size used to find track kern.
    //
    //   degree ::
    //     Track Kerning degree indicating loose/tight.
    //
    // @Output:
    //   akerning ::
    //     Kerning value (in font units) given the point size and degree.
    //
    // @Return:
    //   FreeType error code. 0 means success.
    internal delegate int FT_Kerning_TrackGetFunc(FT_Face face, int point_size, int degree, ref int akerning);
}
