namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return the Macintosh glyph name at a given index.
    //
    // @Input:
    //   name_index ::
    //     The index of the Macintosh glyph name.
    //
    // @Return:
    //   The corresponding Macintosh glyph name.
    //
    internal delegate string PS_Macintosh_NameFunc(uint name_index);
}
