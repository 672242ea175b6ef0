// Stand-in for the managed FreeType port's flag and mode enumerations (namespace
// BitMiracle.FreeType.Classic), with FreeType's values, as libfreetype6 takes them.
using System;

namespace BitMiracle.FreeType.Classic
{
    /// <summary>
    /// The load flags of FT_Load_Glyph.
    /// </summary>
    [Flags]
    public enum FT_LOAD
    {
        FT_LOAD_DEFAULT = 0,
        /// <summary>Glyph metrics and outline stay in font units, unhinted.</summary>
        FT_LOAD_NO_SCALE = 1 << 0,
        FT_LOAD_NO_HINTING = 1 << 1,
        FT_LOAD_NO_BITMAP = 1 << 3
    }

    /// <summary>
    /// The character map encodings (four-letter tags) of FT_Select_Charmap.
    /// </summary>
    public enum FT_Encoding
    {
        FT_ENCODING_NONE = 0,
        FT_ENCODING_MS_SYMBOL = ('s' << 24) | ('y' << 16) | ('m' << 8) | 'b',
        FT_ENCODING_UNICODE = ('u' << 24) | ('n' << 16) | ('i' << 8) | 'c',
        FT_ENCODING_ADOBE_STANDARD = ('A' << 24) | ('D' << 16) | ('O' << 8) | 'B',
        FT_ENCODING_ADOBE_EXPERT = ('A' << 24) | ('D' << 16) | ('B' << 8) | 'E',
        FT_ENCODING_ADOBE_CUSTOM = ('A' << 24) | ('D' << 16) | ('B' << 8) | 'C',
        FT_ENCODING_ADOBE_LATIN_1 = ('l' << 24) | ('a' << 16) | ('t' << 8) | '1',
        FT_ENCODING_APPLE_ROMAN = ('a' << 24) | ('r' << 16) | ('m' << 8) | 'n'
    }
}
