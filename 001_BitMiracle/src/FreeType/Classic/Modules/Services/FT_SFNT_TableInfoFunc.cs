namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return information on a given SFNT table within a face.
    //
    // @Input:
    //   face ::
    //     A handle to the source.
    //
    //   idx ::
    //     The index of the SFNT table.
    //
    // @Output:
    //   tag ::
    //     The name tag of the SFNT table.
    //
    //   offset ::
    //     The offset of the table from the start of the file.
    //
    //   length ::
    //     The length of the table in file.
    //
    // @Return:
    //   FreeType error code.  0~means success.
    //
    internal delegate int FT_SFNT_TableInfoFunc(FT_Face face, int idx, ref long tag, ref int offset, ref int length);
}
