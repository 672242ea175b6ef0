namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the PostScript name of a given face.
    //
    // @Input:
    //   face ::
    //     A handle to the source face.
    //
    internal delegate string FT_PsName_GetFunc(FT_Face face);
}
