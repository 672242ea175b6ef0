namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Free the global hints.
    //
    // @Input:
    //   hinter :: A handle to the source hinter object.
    //
    // @InOut:
    //   global :: A handle to the global hints.
    //
    internal delegate void FT_AutoHinter_GlobalDoneFunc(FT_Module hinter, object global);
}
