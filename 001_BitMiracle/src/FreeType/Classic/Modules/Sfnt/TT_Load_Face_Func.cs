using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Second part of loading a SFNT font file.  Read all SFNT tables
    // and build the remaining fields in the face record.
    //
    // @Input ::
    //   stream     :: The input stream.
    //   face       :: A handle to the target face object.
    //   face_index :: The index of the face within the stream.
    //   num_params :: The number of additional parameters.
    //   parameters :: Optional additional parameters.
    //
    // @Return ::
    //   FreeType error code.  0 means success.
    //
    internal delegate int TT_Load_Face_Func(FT_Stream stream, TT_Face face, int face_index, int num_params, FT_Parameter[] parameters);
}
