namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Reset the global hints.
    //
    // @Input:
    //   hinter :: A handle to the source hinter object.
    //   face   :: A handle to the source face object.
    //
    internal delegate void FT_AutoHinter_GlobalResetFunc(FT_Module hinter, FT_Face face);
}
