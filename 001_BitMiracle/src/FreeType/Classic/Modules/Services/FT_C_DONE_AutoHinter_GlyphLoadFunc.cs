namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Load and auto-hint a glyph.
    //
    // @Input:
    //   hinter      :: A handle to the source auto-hinter module.
    //   slot        :: A handle to the destination glyph slot.
    //   size        :: A handle to the source face size object.
    //   glyph_index :: The source glyph index.
    //   load_flags  :: The load flags.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    internal delegate int FT_AutoHinter_GlyphLoadFunc(FT_Module hinter, FT_GlyphSlot slot, FT_Size size, uint glyph_index, int load_flags);
}
