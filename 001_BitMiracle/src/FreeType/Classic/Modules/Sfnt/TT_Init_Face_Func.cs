using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // First part of loading a SFNT font file.  Reads the font header and
    // the table directory.
    //
    // @Input:
    //   stream       :: The input document stream.
    //   face         :: A handle to the target face object.
    //   face_index   :: The index of the face within the stream.
    //   num_params   :: The number of additional parameters.
    //   parameters   :: Optional additional parameters.
    //
    // @Return:
    //   FreeType error code.  0 means success.
    //
    internal delegate int TT_Init_Face_Func(FT_Stream stream, TT_Face face, int face_index, int num_params, FT_Parameter[] parameters);
}
