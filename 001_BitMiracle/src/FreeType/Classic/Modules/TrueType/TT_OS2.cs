/*
 * Holds a font's OS/2 metrics record in memory and fills it one field per call through static
 * setters. Each setter takes the target as object, casts it to TT_OS2 (an InvalidCastException if
 * it is another type), converts the value with the invariant culture and stores it in one field.
 * All setters share the (object, int, object) shape, so they fit one delegate type. The index
 * argument matters only for the two array fields, where it picks the element; every other setter
 * ignores it. Fields whose setter is never called keep their default of zero.
 */
using System;
using System.Globalization;

namespace BitMiracle.FreeType.Classic.Modules.TrueType
{
    /// <summary>
    /// The 'OS/2' table as defined in the TrueType specification.
    /// </summary>
    /// <remarks>This is the memory-based representation of the 'OS/2'
    /// table.</remarks>
    class TT_OS2
    {
        /// <summary>
        /// The version is stored with no check, and nothing in this class ties it to which of the
        /// later, version-dependent fields get filled.
        /// </summary>
        public ushort version;
        public short xAvgCharWidth;
        public ushort usWeightClass;
        public ushort usWidthClass;
        public short fsType;
        public short ySubscriptXSize;
        public short ySubscriptYSize;
        public short ySubscriptXOffset;
        public short ySubscriptYOffset;
        public short ySuperscriptXSize;
        public short ySuperscriptYSize;
        public short ySuperscriptXOffset;
        public short ySuperscriptYOffset;
        public short yStrikeoutSize;
        public short yStrikeoutPosition;
        public short sFamilyClass;
        /// <summary>
        /// Always ten bytes; ParsePanose writes one element per call at the given index. Indices
        /// outside 0 to 9 throw IndexOutOfRangeException, and elements that are never written stay
        /// zero.
        /// </summary>
        public byte[] panose = new byte[10];
        public uint ulUnicodeRange1;
        public uint ulUnicodeRange2;
        public uint ulUnicodeRange3;
        public uint ulUnicodeRange4;
        /// <summary>
        /// Four characters, filled one at a time by ParseAchVendID; slots that are never written
        /// keep the null character.
        /// </summary>
        public char[] achVendID = new char[4];
        public ushort fsSelection;
        public ushort usFirstCharIndex;
        public ushort usLastCharIndex;
        public short sTypoAscender;
        public short sTypoDescender;
        public short sTypoLineGap;
        public ushort usWinAscent;
        public ushort usWinDescent;

        // only version 1 and higher:
        public uint ulCodePageRange1;
        public uint ulCodePageRange2;

        // only version 2 and higher:
        public short sxHeight;
        public short sCapHeight;
        public ushort usDefaultChar;
        public ushort usBreakChar;
        public ushort usMaxContext;

        /// <summary>
        /// The value is first converted to uint, which throws OverflowException for negative input.
        /// Then only the low 16 bits are kept in the default unchecked context, so 65536 would be
        /// stored as 0.
        /// </summary>
        public static void ParseVersion(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.version = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Signed fields are also converted through uint, so the input must be non-negative.
        /// Narrowing to short keeps the low 16 bits, so 65535 (0xFFFF) is stored as -1 and 32768 as
        /// -32768. The same pattern holds for every short field below.
        /// </summary>
        public static void ParseXAvgCharWidth(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.xAvgCharWidth = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsWeightClass(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usWeightClass = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsWidthClass(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usWidthClass = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseFSType(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.fsType = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSubscriptXSize(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySubscriptXSize = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSubscriptYSize(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySubscriptYSize = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSubscriptXOffset(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySubscriptXOffset = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSubscriptYOffset(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySubscriptYOffset = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSuperscriptXSize(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySuperscriptXSize = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSuperscriptYSize(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySuperscriptYSize = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSuperscriptXOffset(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySuperscriptXOffset = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYSuperscriptYOffset(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ySuperscriptYOffset = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYStrikeoutSize(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.yStrikeoutSize = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseYStrikeoutPosition(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.yStrikeoutPosition = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSFamilyClass(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sFamilyClass = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts through int and keeps the low 8 bits, so 300 stores 44 and -1 stores 255. The
        /// index selects the element of the fixed ten-byte array.
        /// </summary>
        public static void ParsePanose(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.panose[index] = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The four Unicode range words keep the full 32-bit value with no narrowing.
        /// Convert.ToUInt32 throws OverflowException for negative input or input above
        /// uint.MaxValue.
        /// </summary>
        public static void ParseUlUnicodeRange1(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulUnicodeRange1 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUlUnicodeRange2(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulUnicodeRange2 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUlUnicodeRange3(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulUnicodeRange3 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUlUnicodeRange4(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulUnicodeRange4 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert.ToChar turns a numeric value into the character with that code, so 65 gives 'A'.
        /// A string value must be exactly one character long. The index must be 0 to 3, the bounds
        /// of the four-element array.
        /// </summary>
        public static void ParseAchVendID(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.achVendID[index] = Convert.ToChar(val, CultureInfo.InvariantCulture);
        }

        public static void ParseFsSelection(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.fsSelection = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsFirstCharIndex(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usFirstCharIndex = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsLastCharIndex(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usLastCharIndex = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSTypoAscender(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sTypoAscender = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSTypoDescender(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sTypoDescender = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSTypoLineGap(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sTypoLineGap = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsWinAscent(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usWinAscent = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsWinDescent(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usWinDescent = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Like the Unicode ranges, both code page words keep all 32 bits.
        /// </summary>
        public static void ParseUlCodePageRange1(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulCodePageRange1 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUlCodePageRange2(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.ulCodePageRange2 = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The version 2 setters narrow to short or ushort in the same way as the earlier fields.
        /// </summary>
        public static void ParseSxHeight(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sxHeight = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSCapHeight(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.sCapHeight = (short)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsDefaultChar(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usDefaultChar = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseUsBreakChar(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usBreakChar = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// If this setter is never called, the field stays zero, and a stored zero looks the same
        /// as an unset field.
        /// </summary>
        public static void ParseUsMaxContext(object obj, int index, object val)
        {
            TT_OS2 table = (TT_OS2)obj;
            table.usMaxContext = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }
    }
}
