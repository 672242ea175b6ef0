using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Retrieve the nth PostScript glyph name from a TrueType font.
    //
    // @Input ::
    //   face :: The face object to query.
    //   idx  :: The glyph index.
    //
    // @Output ::
    //   PSname :: The glyph name.
    //
    //             You must not modify the returned string!
    //
    // @Return ::
    //   FreeType error code.  0 means success.
    //
    internal delegate int TT_Get_PS_Name_Func(TT_Face face, uint idx, out string PSname);
}
