/*
 * Holds a font's PCLT record in memory, filled field by field through static setters. Each setter
 * casts the target object to TT_PCLT and stores one converted value. The numeric setters share the
 * (object, int, object) shape and ignore the index. The three text setters instead take a byte
 * buffer with an offset and count and turn that range into a string via Utils.GetString.
 */
using System;
using System.Globalization;
using System.Text;

namespace BitMiracle.FreeType.Classic.Modules.TrueType
{
    /// <summary>
    /// The TrueType 'PCLT' table, only used by PCL5 and PCL6 drivers.
    /// </summary>
    class TT_PCLT
    {
        public int Version;
        public uint FontNumber;
        public ushort Pitch;
        public ushort xHeight;
        public ushort Style;
        public ushort TypeFamily;
        public ushort CapHeight;

        /// <summary>
        /// Starts as the empty string, so the text fields are not null before their setters run.
        /// </summary>
        public string TypeFace = string.Empty;

        public string CharacterComplement = string.Empty;

        public string FileName = string.Empty;
        public sbyte StrokeWeight;
        public sbyte WidthType;
        public byte SerifStyle;
        public byte Reserved;

        public static void ParseVersion(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            // Convert.ToInt32 throws OverflowException for values above int.MaxValue, so the
            // version must fit the signed 32-bit range.
            table.Version = Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseFontNumber(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.FontNumber = Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParsePitch(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.Pitch = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseXHeight(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.xHeight = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseStyle(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.Style = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseTypeFamily(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.TypeFamily = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseCapHeight(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.CapHeight = (ushort)Convert.ToUInt32(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The buffer range from offset for count bytes is passed to Utils.GetString unchanged;
        /// nothing is trimmed here.
        /// </summary>
        public static void ParseTypeFace(object obj, byte[] buffer, int offset, int count)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.TypeFace = Utils.GetString(buffer, offset, count);
        }

        public static void ParseCharacterComplement(object obj, byte[] buffer, int offset, int count)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.CharacterComplement = Utils.GetString(buffer, offset, count);
        }

        public static void ParseFileName(object obj, byte[] buffer, int offset, int count)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.FileName = Utils.GetString(buffer, offset, count);
        }

        public static void ParseStrokeWeight(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            // Convert.ToSByte throws OverflowException outside -128 to 127, unlike the byte
            // setters below, which narrow silently.
            table.StrokeWeight = Convert.ToSByte(val, CultureInfo.InvariantCulture);
        }

        public static void ParseWidthType(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.WidthType = Convert.ToSByte(val, CultureInfo.InvariantCulture);
        }

        public static void ParseSerifStyle(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            // Keeps the low 8 bits of the int, so 256 stores 0 and -1 stores 255.
            table.SerifStyle = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }

        public static void ParseReserved(object obj, int index, object val)
        {
            TT_PCLT table = (TT_PCLT)obj;
            table.Reserved = (byte)Convert.ToInt32(val, CultureInfo.InvariantCulture);
        }
    }
}
