using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Return the horizontal kerning value between two glyphs.
    //
    // @Input ::
    //   face        :: A handle to the source face object.
    //   left_glyph  :: The left glyph index.
    //   right_glyph :: The right glyph index.
    //
    // @Return ::
    //   The kerning value.
    //
    internal delegate int TT_Face_GetKerningFunc(TT_Face face, uint left_glyph, uint right_glyph);
}
