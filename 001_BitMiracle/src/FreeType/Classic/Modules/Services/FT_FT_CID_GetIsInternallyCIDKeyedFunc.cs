namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // A function that returns TRUE if the face is internally keyed in CID.
    //
    // Input:
    //   face ::
    //     A handle to the input face.
    //
    // Return:
    //   The internally-CID-keyed property.
    internal delegate bool FT_CID_GetIsInternallyCIDKeyedFunc(FT_Face face);
}
