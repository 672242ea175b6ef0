using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Load a metrics table, which is a table with a horizontal and a vertical
    // version.
    //
    // @Input ::
    //   face     :: A handle to the target face object.
    //   stream   :: The input stream.
    //   vertical :: A boolean flag.
    //
    // @Return ::
    //   FreeType error code.  0 means success.
    //
    internal delegate int TT_Load_Metrics_Func(TT_Face face, FT_Stream stream, bool vertical);
}
