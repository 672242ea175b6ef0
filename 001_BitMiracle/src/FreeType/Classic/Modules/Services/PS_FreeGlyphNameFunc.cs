namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Release a glyph name.
    //
    // @Input:
    //   data :: The glyph data.
    //   name :: The glyph name to release.
    //
    internal delegate void PS_FreeGlyphNameFunc(object data, string name);
}
