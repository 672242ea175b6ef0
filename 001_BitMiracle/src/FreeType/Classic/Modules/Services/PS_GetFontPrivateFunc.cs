using BitMiracle.FreeType.Classic.Modules.Type1;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the `Private' dictionary structure from a
    // given face.
    //
    // @Input:
    //   face ::
    //     The PostScript face.
    //
    // @Return:
    //   The corresponding structure.
    //
    internal delegate PS_Private PS_GetFontPrivateFunc(FT_Face face);
}
