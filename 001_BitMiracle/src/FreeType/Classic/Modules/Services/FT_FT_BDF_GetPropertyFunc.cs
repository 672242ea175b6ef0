using BitMiracle.FreeType.Classic.Modules.Bdf;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // This function returns the value of the corresponding BDF `property'
    // associated with a face, if it exists.
    //
    // @Input:
    //   face ::
    //     A handle to the input face.
    //   prop_name ::
    //     The name to look for.
    //
    // @Output:
    //   aproperty ::
    //     The property.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    internal delegate int FT_BDF_GetPropertyFunc(FT_Face face, string prop_name, BDF_Property aproperty);
}
