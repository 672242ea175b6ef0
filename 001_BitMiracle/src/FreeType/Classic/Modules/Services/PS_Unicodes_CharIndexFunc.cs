using BitMiracle.FreeType.Classic.Modules.PSNames;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the glyph index of a given Unicode character code.
    //
    // @Input:
    //   unicodes ::
    //     A handle to the PS Unicode area.
    //
    //   unicode ::
    //     The character code.
    //
    // @Return:
    //   Glyph index.  0 means `undefined character code'.
    //
    internal delegate uint PS_Unicodes_CharIndexFunc(PS_Unicodes unicodes, uint unicode);
}
