/*
 * Data holders for Type 1 font dictionaries: Multiple Master blend settings, per-axis design maps,
 * font info strings and metrics, and the fsType value. Each Parse method is a static callback of
 * the shape (object target, int index, object value). It casts the target to its own class and
 * stores the value converted with the invariant culture, so the result does not depend on the
 * current locale. Only ParseDesignVector uses the index, as the slot to fill.
 */
using System;
using System.Globalization;

namespace BitMiracle.FreeType.Classic.Modules.Type1
{
    /// <summary>
    /// Multiple Master blend state. The arrays are sized by the limits below and allocated up
    /// front. The constructor fills design_map, font_infos, privates and bboxes. The weight vectors
    /// and the rows of design_pos stay null here.
    /// </summary>
    internal class PS_Blend
    {
        public const int T1_MAX_MM_DESIGNS = 16;
        public const int T1_MAX_MM_AXIS = 4;
        public const int T1_MAX_MM_MAP_POINTS = 20;

        public uint num_designs;          /* number of designs               */
        public uint num_axis;             /* number of axes                  */

        public int[] weight_vector;       /* weights of Multiple Master font */
        public int[] default_weight_vector;

        // instance-specific blend vector
        public uint num_default_design_vector;      /* from Multiple Master font info  */
        public uint[] default_design_vector = new uint[T1_MAX_MM_DESIGNS];   /* from Multiple Master font info  */

        public string[] axis_names = new string[T1_MAX_MM_AXIS];
        public int[][] design_pos = new int[T1_MAX_MM_DESIGNS][];

        // normalization data for each axis
        public PS_DesignMap[] design_map = new PS_DesignMap[T1_MAX_MM_AXIS];

        /* per-instance (sub-)font data  */
        public PS_FontInfo[] font_infos = new PS_FontInfo[T1_MAX_MM_DESIGNS + 1];
        public PS_Private[] privates = new PS_Private[T1_MAX_MM_DESIGNS + 1];
        public FT_BBox[] bboxes = new FT_BBox[T1_MAX_MM_DESIGNS + 1];

        public PS_Blend()
        {
            // Each call passes a factory lambda that builds a new object every time it runs.
            Utils.Initialize(design_map, () => new PS_DesignMap());
            Utils.Initialize(font_infos, () => new PS_FontInfo());
            Utils.Initialize(privates, () => new PS_Private());
            Utils.Initialize(bboxes, () => new FT_BBox());
        }

        /// <summary>
        /// Stores val into slot index of default_design_vector. An index of T1_MAX_MM_DESIGNS or
        /// more throws IndexOutOfRangeException, and a negative or non-numeric val makes
        /// Convert.ToUInt32 throw.
        /// </summary>
        public static void ParseDesignVector(object obj, int index, object val)
        {
            PS_Blend blend = (PS_Blend)obj;
            blend.default_design_vector[index] = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Records only the count; it does not resize or clear default_design_vector.
        /// </summary>
        public static void ParseDesignVectorLength(object obj, int index, object val)
        {
            PS_Blend blend = (PS_Blend)obj;
            blend.num_default_design_vector = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
    }

    internal class PS_DesignMap
    {
        public byte num_points;
        public int[] design_points;
        public int[] blend_points;
    }

    internal class PS_FontExtra
    {
        public ushort fs_type;

        /// <summary>
        /// Converts to int first and then casts. A value outside 0..65535 therefore keeps only its
        /// low 16 bits instead of raising an error when overflow checking is off.
        /// </summary>
        public static void ParseFSType(object obj, int index, object val)
        {
            PS_FontExtra fontExtra = (PS_FontExtra)obj;
            fontExtra.fs_type = (ushort)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }
    }

    internal class PS_FontInfo
    {
        public string version;
        public string notice;
        public string full_name;
        public string family_name;
        public string weight;

        public int italic_angle;          /* italic angle in 16.16 fixed       */
        public bool is_fixed_pitch;       /* true if fixed pitch               */

        public short underline_position;  /* underline position                */
        public ushort underline_thickness; /* underline thickness               */

        public static void ParseVersion(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.version = Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static void ParseNotice(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.notice = Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static void ParseFullName(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.full_name = Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static void ParseFamilyName(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.family_name = Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static void ParseWeight(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.weight = Convert.ToString(val, CultureInfo.InvariantCulture);
        }

        public static void ParseIsFixedPitch(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            // Convert.ToBoolean accepts a bool, a number (nonzero is true) or the strings True and
            // False. Any other text throws FormatException.
            fontInfo.is_fixed_pitch = Convert.ToBoolean(val, CultureInfo.InvariantCulture);
        }

        public static void ParseItalicAngle(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.italic_angle = Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUnderlinePosition(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            // As with fs_type, the int is narrowed by a cast, so an out-of-range value wraps
            // instead of throwing.
            fontInfo.underline_position = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUnderlineThickness(object obj, int index, object val)
        {
            PS_FontInfo fontInfo = (PS_FontInfo)obj;
            fontInfo.underline_thickness = (ushort)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }
    }
}
