/*
 * Holds the fields of a TrueType horizontal header and fills them one at a time through static
 * setters that share one signature (target object, array index, boxed value), so a table-driven
 * reader can call any of them without knowing the concrete type. Each setter casts the target to
 * TT_HoriHeader, converts the value with invariant culture and narrows it to the field's width.
 * Only ParseReserved uses the index; the other setters ignore it.
 */
using System;

namespace BitMiracle.FreeType.Classic.Modules.TrueType
{
	internal class TT_HoriHeader
	{
		public int Version;
		public short Ascender;
		public short Descender;
		public short Line_Gap;
		public ushort advance_Width_Max;
		public short min_Left_Side_Bearing;
		public short min_Right_Side_Bearing;
		public short xMax_Extent;
		public short caret_Slope_Rise;
		public short caret_Slope_Run;
		public short caret_Offset;
		/// <summary>
		/// ParseReserved writes at the index it is given, so an index outside 0 to 3 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public short[] Reserved = new short[4];
		public short metric_Data_Format;
		public ushort number_Of_HMetrics;
		/// <summary>
		/// long_metrics and short_metrics are typed object, and no setter here assigns them.
		/// </summary>
		public object long_metrics;
		public object short_metrics;
		public static void ParseVersion(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			// Version is converted straight to int with no narrowing, so a value outside the int
			// range makes Convert throw OverflowException.
			me.Version = Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
		}
		public static void ParseAscender(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			// Signed fields are read as a 32-bit unsigned value and then cast to short, which in
			// an unchecked context keeps the low 16 bits. For example, 65535 becomes -1 and 65436
			// becomes -100. A negative input value throws OverflowException in Convert.ToUInt32
			// before the cast is reached.
			me.Ascender = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseDescender(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.Descender = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseLineGap(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.Line_Gap = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseAdvanceWidthMax(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.advance_Width_Max = (ushort)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseMinLeftSideBearing(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.min_Left_Side_Bearing = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseMinRightSideBearing(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.min_Right_Side_Bearing = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseXMaxExtent(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.xMax_Extent = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseCaretSlopeRise(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.caret_Slope_Rise = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseCaretSlopeRun(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.caret_Slope_Run = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseCaretOffset(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.caret_Offset = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseReserved(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.Reserved[index] = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseMetricDataFormat(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			me.metric_Data_Format = (short)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
		public static void ParseNumberOfHMetrics(object obj, int index, object val)
		{
			var me = (TT_HoriHeader)obj;
			// This count is kept unsigned, so 65535 stays 65535 rather than turning negative.
			me.number_Of_HMetrics = (ushort)(Convert.ToUInt32(val, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
