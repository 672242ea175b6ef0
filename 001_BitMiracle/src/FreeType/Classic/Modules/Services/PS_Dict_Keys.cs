namespace BitMiracle.FreeType.Classic.Modules.Services
{
    /// <summary>
    /// Keys for reading font dictionary fields, numbered from 0 in declaration order. The bracketed
    /// notes after each key give the type of value it reads.
    /// </summary>
    internal enum PS_Dict_Keys
    {
        PS_DICT_FONT_TYPE, // /FontType            [f]
        PS_DICT_FONT_MATRIX, // /FontMatrix          [fa]
        PS_DICT_FONT_BBOX, // /FontBBox            [fa]
        PS_DICT_PAINT_TYPE, // /PaintType           [f]
        PS_DICT_FONT_NAME, // /FontName            [n]
        PS_DICT_UNIQUE_ID, // /UniqueID            [u]
        /// <summary>
        /// Three keys share the CharString entry: one for the count, one for an entry's key and one
        /// for an entry's data. The same pattern of a count key followed by an item key applies to
        /// Subrs and to the blue and stem arrays.
        /// </summary>
        PS_DICT_NUM_CHAR_STRINGS, // /CharString          [di]
        PS_DICT_CHAR_STRING_KEY, // /CharString          [dk]
        PS_DICT_CHAR_STRING, // /CharString          [ds]
        PS_DICT_ENCODING_TYPE, // /Encoding            [e] (integer)
        PS_DICT_ENCODING_ENTRY, // /Encoding            [ea]

        PS_DICT_NUM_SUBRS, // /Subrs               [di]
        PS_DICT_SUBR, // /Subrs               [ds]

        // private dictionary entries
        PS_DICT_STD_HW, // /StdHW               [r]
        /// <summary>
        /// Keys from /StdHW on belong to the private dictionary.
        /// </summary>
        PS_DICT_STD_VW, // /StdVW               [r]
        /// <summary>
        /// A NUM_ key gives an array's length. The key after it reads one element, chosen by the
        /// idx argument of the value getter.
        /// </summary>
        PS_DICT_NUM_BLUE_VALUES, // /BlueValues          [ri]
        PS_DICT_BLUE_VALUE, // /BlueValues          [rr]
        PS_DICT_BLUE_FUZZ, // /BlueFuzz            [n]
        PS_DICT_NUM_OTHER_BLUES, // /OtherBlues          [ri]
        PS_DICT_OTHER_BLUE, // /OtherBlues          [rr]
        PS_DICT_NUM_FAMILY_BLUES, // /FamilyBlues         [ri]
        PS_DICT_FAMILY_BLUE, // /FamilyBlues         [rr]
        PS_DICT_NUM_FAMILY_OTHER_BLUES, // /FamilyOtherBlues    [ri]
        PS_DICT_FAMILY_OTHER_BLUE, // /FamilyOtherBlues    [rr]
        PS_DICT_BLUE_SCALE, // /BlueScale           [f]
        PS_DICT_BLUE_SHIFT, // /BlueShift           [f]
        PS_DICT_NUM_STEM_SNAP_H, // /StemSnapH           [ri]
        PS_DICT_STEM_SNAP_H, // /StemSnapH           [rr]
        PS_DICT_NUM_STEM_SNAP_V, // /StemSnapV           [ri]
        PS_DICT_STEM_SNAP_V, // /StemSnapV           [rr]
        PS_DICT_FORCE_BOLD, // /ForceBold           [n]
        PS_DICT_RND_STEM_UP, // /RndStemUp           [n]
        PS_DICT_MIN_FEATURE, // /MinFeature          [i]
        PS_DICT_LEN_IV, // /lenIV               [i]
        PS_DICT_PASSWORD, // /password            [i]
        PS_DICT_LANGUAGE_GROUP, // /LanguageGroup       [n]

        // conventionally strings
        PS_DICT_VERSION, // /version             [s]
        /// <summary>
        /// These keys read values conventionally stored as strings.
        /// </summary>
        PS_DICT_NOTICE, // /Notice              [s]
        PS_DICT_FULL_NAME, // /FullName            [s]
        PS_DICT_FAMILY_NAME, // /FamilyName          [s]
        PS_DICT_WEIGHT, // /Weight              [s]

        // conventionally in the font dictionary
        PS_DICT_IS_FIXED_PITCH, // /isFixedPitch        [t]
        /// <summary>
        /// These keys read values conventionally kept in the font dictionary.
        /// </summary>
        PS_DICT_UNDERLINE_POSITION, // /UnderlinePosition   [n]
        PS_DICT_UNDERLINE_THICKNESS, // /UnderlineThickness  [n]
        PS_DICT_FS_TYPE, // /FSType              [i]
        PS_DICT_ITALIC_ANGLE, // /ItalicAngle         [n]

        /// <summary>
        /// An alias of the last key, not a separate entry, so it equals the highest key value. Keys
        /// added after ItalicAngle must move this alias too.
        /// </summary>
        PS_DICT_MAX = PS_DICT_ITALIC_ANGLE
    }
}
