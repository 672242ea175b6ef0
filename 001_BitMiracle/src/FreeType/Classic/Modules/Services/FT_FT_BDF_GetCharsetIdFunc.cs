namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // This function returns the character set information for BDF fonts.
    //
    // @Input:
    //   face ::
    //     A handle to the input face.
    //
    // @Output:
    //   acharset_encoding ::
    //     Charset encoding.
    //
    //   acharset_registry ::
    //     Charset registry.
    //
    // @Return:
    //   FreeType error code.  0 means success.  Returns an error if no BDF
    //   font.
    internal delegate int FT_BDF_GetCharsetIdFunc(FT_Face face, out string acharset_encoding, out string acharset_registry);
}
