using BitMiracle.FreeType.Classic.Modules.PSNames;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the next glyph index and Unicode character code.
    //
    // @Input:
    //   unicodes ::
    //     A handle to the PS Unicode area.
    //
    // @InOut:
    //   unicode ::
    //     The character code.
    //
    // @Return:
    //   Glyph index.  0 means `undefined character code'.
    //
    internal delegate uint PS_Unicodes_CharNextFunc(PS_Unicodes unicodes, ref uint unicode);
}
