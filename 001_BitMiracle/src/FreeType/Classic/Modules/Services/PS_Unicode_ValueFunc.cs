namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the Unicode value corresponding to a given glyph name.
    //
    // @Input:
    //   glyph_name ::
    //     The glyph name.
    //
    // @Return:
    //   The corresponding Unicode value.
    //
    internal delegate uint PS_Unicode_ValueFunc(string glyph_name);
}
