using System;
using System.Globalization;

using BitMiracle.FreeType.Classic.Modules.Services;

namespace BitMiracle.FreeType.Classic.Modules.Type1
{
	/// <summary>
	/// PS_Private describes a Type 1 font private dictionary
	/// (this corresponds to the equally-named structure defined in
	/// the Type 1 specification).
	/// </summary>
	/// <remarks>
	/// <para>
	/// This structure is returned by the Type 1 font driver through
	/// the <see cref="PS_GetFontPrivateFunc"/> service.
	/// </para>
	/// 
	/// <para>
	/// Of particular interest are the <see cref="blue_values"/>,
	/// <see cref="other_blues"/>, <see cref="family_blues"/>,
	/// <see cref="family_other_blues"/>, <see cref="standard_height"/>
	/// and <see cref="standard_width"/> fields.
	/// </para>
	/// </remarks>
	internal class PS_Private
	{
		public int unique_id;

		public int lenIV;

		/// <summary>
		/// The number or real entries in the <see cref="blue_values"/> array.
		/// </summary>
		public byte num_blue_values;

		/// <summary>
		/// The number or real entries in the <see cref="other_blues"/> array.
		/// </summary>
		public byte num_other_blues;

		/// <summary>
		/// Number or real entries in the <see cref="family_blues"/> array.
		/// </summary>
		public byte num_family_blues;

		/// <summary>
		/// The number or real entries in the <see cref="family_other_blues"/> array.
		/// </summary>
		public byte num_family_other_blues;

		/// <summary>
		/// A blue value tolerance constant used to suppress local
		/// extremum that are smaller than a given pixel measure.
		/// </summary>
		/// <seealso href="http://partners.adobe.com/public/developer/en/t1/5049.Type1_Supp.pdf"/>
		public int blue_scale;

		public int blue_shift;

		public int blue_fuzz;

		/// <summary>
		/// The number or real entries in the <see cref="snap_widths"/> array.
		/// </summary>
		public byte num_snap_widths;

		/// <summary>
		/// The number or real entries in the <see cref="snap_heights"/> array.
		/// </summary>
		public byte num_snap_heights;

		/// <summary>
		/// An array of bluevalues for the font.  Used to control overshoot; see
		/// section 5.6 of <see href="http://partners.adobe.com/public/developer/en/t1/T1_SPEC.PDF">PostScript Type 1 Font Format specification</see>.
		/// </summary>
		public short[] blue_values = new short[14];

		/// <summary>
		/// An array of blue values for elements outside the
		/// baseline, such as subscripts.
		/// </summary>
		public short[] other_blues = new short[10];

		/// <summary>
		/// An array of blue values for the same stem in related characters
		/// (upper and lower case ‘b’ and ‘d’, for example).
		/// </summary>
		public short[] family_blues = new short[14];

		/// <summary>
		/// An array of ‘otherBlues’ values for the same stem in related characters
		/// (upper and lower case ‘b’ and ‘d’, for example).
		/// </summary>
		public short[] family_other_blues = new short[10];

		/// <summary>
		/// Standard stem widths for the font.  Used to normalize stems to raster boundaries.
		/// </summary>
		public ushort[] standard_width = new ushort[1];

		/// <summary>
		/// Standard stem heights for the font.  Used to normalize stems to raster boundaries.
		/// </summary>
		public ushort[] standard_height = new ushort[1];

		/// <summary>
		/// An array of stem snap widths for the font.   Used to control stem hinting.
		/// </summary>
		public short[] snap_widths = new short[13];

		/// <summary>
		/// An array of stem snap heights for the font.   Used to control stem hinting.
		/// </summary>
		public short[] snap_heights = new short[13];

		/// <summary>
		/// A hinting node used when making small vertical features bold.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The 'ForceBold' flag indicates if all stems are to be heavier at small sizes.
		/// Values are false and true.
		/// </para>
		/// </remarks>
		/// <seealso href="http://partners.adobe.com/public/developer/en/t1/5049.Type1_Supp.pdf"/>
		public bool force_bold;

		/// <summary>
		/// A hinting node used when making small vertical features bold.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The 'ExpansionFactor' key affects the weight of bold
		/// glyphs. Default value is 0.06.
		/// </para>
		/// </remarks>
		/// <seealso href="http://partners.adobe.com/public/developer/en/t1/5049.Type1_Supp.pdf"/>
		public int expansion_factor;

		/// <summary>
		/// A language group is an integer which is documented in
		/// Adobe's 5049.Typel_Supp.pdf document and previously in "Adobe Type 1 Font Format" Addison-Wesley, Appendix I, 300.
		/// </summary>
		/// <seealso href="http://partners.adobe.com/public/developer/en/t1/5049.Type1_Supp.pdf"/>
		public int language_group;

		public int password;

		/// <summary>
		/// Every Parse* method shares the (object, int, object) signature so it can be stored as a
		/// generic field callback. obj must be a PS_Private, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public static void ParseForceBold(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// Convert.ToBoolean takes "true" or "false" in any letter case for strings, and treats
			// any nonzero number as true.
			t.force_bold = Convert.ToBoolean(val, CultureInfo.InvariantCulture);
		}

		public static void ParseUniqueId(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.unique_id = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseLenIV(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.lenIV = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseExpansionFactor(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// Convert.ToInt32 rounds a fractional value to the nearest integer, with halves going
			// to even, so 2.5 becomes 2 and 3.5 becomes 4.
			t.expansion_factor = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseLanguageGroup(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.language_group = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParsePassword(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.password = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseBlueScale(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// A fractional input is rounded to an integer here, the same as in the other Int32
			// fields.
			t.blue_scale = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseBlueShift(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.blue_shift = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseBlueFuzz(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.blue_fuzz = Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseBlueValues(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// index must be 0..13, or the array store throws IndexOutOfRangeException. The
			// Int32-to-short cast keeps only the low 16 bits, so 40000 is stored as -25536.
			t.blue_values[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseBlueValuesLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// The byte cast keeps only the low 8 bits, so 256 becomes 0. The count is stored apart
			// from the array, and entries past it keep whatever they held.
			t.num_blue_values = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseOtherBlues(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// other_blues holds 10 slots, so index must be 0..9.
			t.other_blues[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseOtherBluesLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// Same 8-bit truncation as the blue_values count, for example 300 becomes 44.
			t.num_other_blues = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseFamilyBlues(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// family_blues holds 14 slots, so index must be 0..13.
			t.family_blues[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseFamilyBluesLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.num_family_blues = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseFamilyOtherBlues(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// family_other_blues holds 10 slots, so index must be 0..9.
			t.family_other_blues[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseFamilyOtherBluesLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.num_family_other_blues = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseStandardWidth(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// standard_width has a single slot, so only index 0 is accepted. The ushort cast wraps
			// negative input, so -1 becomes 65535.
			t.standard_width[index] = (ushort)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseStandardHeight(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// standard_height has a single slot: index 0 only, with the same ushort wrap.
			t.standard_height[index] = (ushort)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseMinFeature(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// min_feature holds two slots, so index must be 0 or 1.
			t.min_feature[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseSnapWidths(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// snap_widths holds 13 slots, so index must be 0..12. The count comes separately from
			// ParseSnapWidthsLength.
			t.snap_widths[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseSnapWidthsLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.num_snap_widths = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseSnapHeights(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			// snap_heights holds 13 slots, so index must be 0..12.
			t.snap_heights[index] = (short)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		public static void ParseSnapHeightsLength(object obj, int index, object val)
		{
			PS_Private t = (PS_Private)obj;
			t.num_snap_heights = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The minimum feature size is specified in user space.
		/// If a feature is determined to be aberrant (small) the
		/// aberrant construct is set to be twice the minimum feature
		/// size in absolute, device pixel values.  Default value is 50.
		/// </summary>
		/// <example>
		/// For 12 pt Times on a device with 300 dpi and no
		/// transformation, a feature size &lt; 0.5 pixel in width will
		/// be determined as aberrant. The scaled minimum feature
		/// size value will be 0.5.
		/// </example>
		/// <seealso href="http://partners.adobe.com/public/developer/en/t1/5049.Type1_Supp.pdf"/>
		public short[] min_feature = new short[2];
	}
}
