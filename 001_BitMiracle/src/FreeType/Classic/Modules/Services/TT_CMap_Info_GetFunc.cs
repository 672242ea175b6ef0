using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Retrieve CMap information.
    //
    // @Input:
    //   charmap ::
    //     The CharMap handle.
    //
    // @Output:
    //   cmap_info ::
    //     Information on 'charmap'.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    internal delegate int TT_CMap_Info_GetFunc(FT_CharMap charmap, TT_CMapInfo cmap_info);
}
