using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Services
{
    // Return a given SFNT table within a face.
    //
    // @Input:
    //   face :: A handle to the source.
    //
    //   tag  :: The index of the SFNT table.
    //
    // @Return:
    //   A type-less reference to the table.
    //
    //   Use a typecast according to `tag' to access the structure elements.
    //
    internal delegate object FT_SFNT_TableGetFunc(FT_Face face, FT_Sfnt_Tag tag);
}
