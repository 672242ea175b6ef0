using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Free a given SFNT table.
    //
    // @Input ::
    //   face :: A handle to source face object.
    //
    internal delegate void TT_Free_Table_Func(TT_Face face);
}
