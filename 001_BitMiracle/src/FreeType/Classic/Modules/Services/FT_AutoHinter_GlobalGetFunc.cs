namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Get the global hints.
    //
    // @Input:
    //   hinter :: A handle to the source hinter object.
    //   face   :: A handle to the source face object.
    //
    // @Output:
    //   global_hints :: The global hints.
    //   global_len   :: The size of the global hints.
    //
    internal delegate void FT_AutoHinter_GlobalGetFunc(FT_Module hinter, FT_Face face, ref object global_hints, ref int global_len);
}
