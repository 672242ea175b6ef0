/*
 * Holds one record of integer font parameters (blue zone lists, snap widths and heights, stem
 * widths, width defaults, a subroutine offset and flags), filled one value at a time through
 * static setters. Each setter takes the target as Object and casts it to this class, so all of
 * them share one untyped callback shape. Array setters store a single element at a caller-given
 * index, while the matching Num setters store how many elements are meaningful. Nothing ties an
 * array to its count, so callers set both and keep the count within the array's length.
 */
using System;

using FT_Pos = System.Int32;
using FT_UInt = System.UInt32;
using FT_Int = System.Int32;
using FT_Byte = System.Byte;
using FT_UShort = System.UInt16;

namespace BitMiracle.FreeType.Classic.Modules.Cff
{

    /// <summary>
    /// Fields are public and written by the static setters below; an instance starts with zeroed
    /// scalars, false for force_bold and fixed-size zero-filled arrays.
    /// </summary>
    internal class CFF_Private
    {

        /// <summary>
        /// Counts of used entries in the four blue arrays; they never resize or clear those arrays.
        /// </summary>
        public FT_Byte num_blue_values;
        public FT_Byte num_other_blues;
        public FT_Byte num_family_blues;
        public FT_Byte num_family_other_blues;

        /// <summary>
        /// Fixed capacities: 14 for blue_values and family_blues, 10 for the other two; writing
        /// past them throws IndexOutOfRangeException.
        /// </summary>
        public FT_Int[] blue_values = new FT_Int[14];
        public FT_Int[] other_blues = new FT_Int[10];
        public FT_Int[] family_blues = new FT_Int[14];
        public FT_Int[] family_other_blues = new FT_Int[10];

        public FT_Int blue_scale;
        public FT_Int blue_shift;
        public FT_Int blue_fuzz;

        public FT_Int standard_width;
        public FT_Int standard_height;

        public FT_Byte num_snap_widths;
        public FT_Byte num_snap_heights;

        /// <summary>
        /// Both snap arrays hold at most 13 entries, with num_snap_widths and num_snap_heights
        /// giving how many are used.
        /// </summary>
        public FT_Int[] snap_widths = new FT_Int[13];
        public FT_Int[] snap_heights = new FT_Int[13];

        public Boolean force_bold;

        public FT_Int force_bold_threshold;
        public FT_Int lenIV;
        public FT_Int language_group;
        public FT_Int expansion_factor;

        public FT_Int initial_random_seed;
        /// <summary>
        /// Stored unsigned; ParseLocalSubrsOffset converts the parsed signed value.
        /// </summary>
        public FT_UInt local_subrs_offset;
        public FT_Int default_width;
        public FT_Int nominal_width;

        /// <summary>
        /// Writes one element, so a list of n values needs n calls with index 0 to n-1. A null obj
        /// passes the cast and then throws NullReferenceException, and an object of another type
        /// throws InvalidCastException.
        /// </summary>
        static public void ParseBlueValues(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.blue_values[index] = val;
        }

        /// <summary>
        /// The byte cast keeps only the low 8 bits in an unchecked context: 300 is stored as 44.
        /// </summary>
        static public void ParseNumBlueValues(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_blue_values = (FT_Byte)val;
        }

        static public void ParseOtherBlues(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.other_blues[index] = val;
        }

        static public void ParseNumOtherBlues(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_other_blues = (FT_Byte)val;
        }

        static public void ParseFamilyBlues(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.family_blues[index] = val;
        }

        static public void ParseNumFamilyBlues(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_family_blues = (FT_Byte)val;
        }

        static public void ParseFamilyOtherBlues(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.family_other_blues[index] = val;
        }

        static public void ParseNumFamilyOtherBlues(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_family_other_blues = (FT_Byte)val;
        }

        /// <summary>
        /// Same pattern as ParseBlueValues; index must stay below 13.
        /// </summary>
        static public void ParseSnapWidths(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.snap_widths[index] = val;
        }

        static public void ParseNumSnapWidths(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_snap_widths = (FT_Byte)val;
        }
        
        static public void ParseSnapHeights(Object obj, int index, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.snap_heights[index] = val;
        }

        static public void ParseNumSnapHeights(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.num_snap_heights = (FT_Byte)val;
        }

        static public void ParseBlueShift(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.blue_shift = val;
        }

        static public void ParseBlueFuzz(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.blue_fuzz = val;
        }

        static public void ParseStandardWidth(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.standard_width = val;
        }

        static public void ParseStandardHeight(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.standard_height = val;
        }

        static public void ParseLenIV(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.lenIV = val;
        }

        static public void ParseLanguageGroup(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.language_group = val;
        }

        static public void ParseInitialRandomSeed(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.initial_random_seed = val;
        }

        /// <summary>
        /// In an unchecked context a negative value wraps: -1 becomes 4294967295.
        /// </summary>
        static public void ParseLocalSubrsOffset(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.local_subrs_offset = (uint)val;
        }

        static public void ParseDefaultWidth(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.default_width = val;
        }

        static public void ParseNominalWidth(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.nominal_width = val;
        }

        /// <summary>
        /// Stored as the raw integer passed in, with no scaling applied here.
        /// </summary>
        static public void ParseBlueScale(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.blue_scale = val;
        }

        /// <summary>
        /// Any nonzero value sets the flag: 1, -1 and 5 all give true, and only 0 gives false.
        /// </summary>
        static public void ParseForceBold(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.force_bold = (val != 0) ? true : false;
        }

        /// <summary>
        /// Stored independently of force_bold; setting one never changes the other.
        /// </summary>
        static public void ParseForceBoldThreshold(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.force_bold_threshold = val;
        }

        static public void ParseExpansionFactor(Object obj, FT_Int val)
        {
            CFF_Private priv = (CFF_Private)obj;
            priv.expansion_factor = val;
        }
    }

}
