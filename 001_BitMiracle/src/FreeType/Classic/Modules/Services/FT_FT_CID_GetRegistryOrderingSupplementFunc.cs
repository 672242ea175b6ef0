namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // This function returns the Registry, Ordering and Supplement of a
    // CID-keyed font.
    //
    // @Input:
    //   face ::
    //     A handle to the input face.
    //
    // @Output:
    //   registry ::
    //     The registry.
    //
    //   ordering ::
    //     The ordering.
    //
    //   supplement ::
    //     The supplement.
    internal delegate void FT_CID_GetRegistryOrderingSupplementFunc(FT_Face face, out string registry, out string ordering, out int supplement);
}
