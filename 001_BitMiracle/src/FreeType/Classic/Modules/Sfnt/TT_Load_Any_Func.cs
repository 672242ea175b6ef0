using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Load any font table into client memory.
    //
    // @Input:
    //   face ::
    //     The face object to look for.
    //
    //   tag ::
    //     The tag of the table to load.  Use the value 0 if you want
    //     to access the whole font file.
    //
    //   offset ::
    //     The starting offset in the table (or the file if
    //     tag == 0).
    //
    //   length ::
    //     The number of bytes to load.
    //
    // @Output:
    //   buffer ::
    //     The target buffer.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    // @Note:
    //   This function is useful to extract SFNT tables not
    //   currently recognized by FreeType.
    //
    internal delegate int TT_Load_Any_Func(TT_Face face, long tag, int offset, byte[] buffer, ref int length);
}
