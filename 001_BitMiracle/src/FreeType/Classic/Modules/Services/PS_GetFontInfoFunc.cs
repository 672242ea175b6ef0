using BitMiracle.FreeType.Classic.Modules.Type1;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the `FontInfo' dictionary structure from a
    // given face.
    //
    // @Input:
    //   face ::
    //     The PostScript face.
    //
    // @Return:
    //   The corresponding structure.
    //
    internal delegate PS_FontInfo PS_GetFontInfoFunc(FT_Face face);
}
