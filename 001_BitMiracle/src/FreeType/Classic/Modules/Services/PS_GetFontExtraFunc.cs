using BitMiracle.FreeType.Classic.Modules.Type1;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return a PS_FontExtra structure.  It is used for extra Type 1 data.
    //
    // @Input:
    //   face ::
    //     The PostScript font face.
    //
    // @Return:
    //   The PS_FontExtra structure in the face.
    internal delegate PS_FontExtra PS_GetFontExtraFunc(FT_Face face);
}
