namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Load any font table into client memory.
    //
    // @Input:
    //   face ::
    //     The face object to look for.
    //
    //   tag ::
    //     The tag of table to load.  Use the value 0 if you want to
    //     access the whole font file.
    //
    //   offset ::
    //     The starting offset in the table (or the file if
    //     tag == 0).
    //
    //   length ::
    //     The number of bytes to load.
    //
    //   buffer ::
    //     The target buffer.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    internal delegate int FT_SFNT_TableLoadFunc(FT_Face face, long tag, int offset, byte[] buffer, ref int length);
}
