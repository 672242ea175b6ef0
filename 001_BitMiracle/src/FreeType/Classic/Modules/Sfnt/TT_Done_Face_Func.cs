using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Finalizes a given face object.
    //
    // @Input ::
    //   face :: The face object to destroy.
    //
    internal delegate void TT_Done_Face_Func(TT_Face face);
}
