using BitMiracle.FreeType.Classic.Modules.TrueType;

namespace BitMiracle.FreeType.Classic.Modules.Sfnt
{
    // Return the horizontal metrics in font units for a given glyph.  If
    // `vertical' is true, the vertical metrics are returned instead.
    //
    // @Input:
    //   face     :: A handle to the source face.
    //   gindex   :: The glyph index.
    //   vertical :: If set to TRUE, return vertical metrics.
    //
    // @Output:
    //   abearing :: The bearing, either left- or top-side.
    //   aadvance :: The advance width resp. advance height.
    //
    internal delegate int TT_Get_Metrics_Func(TT_Face face, bool vertical, uint gindex, out short abearing, out int aadvance);
}
