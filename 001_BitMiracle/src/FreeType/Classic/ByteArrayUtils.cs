/*
 * Reads fixed-size integers from byte arrays at a caller-given position. The PEEK readers assemble
 * 2, 3 or 4 bytes, most significant byte first, or least significant first for the _LE forms, and
 * they leave the position alone. Each NEXT reader calls the matching PEEK and then advances a ref
 * index by the number of bytes consumed, so a run of NEXT calls walks through a record field by
 * field. Overloads that take an ArrayOffset add its offset to the index, so the index they take
 * and advance is relative to that offset. The FT_BYTE and FT_INT8 helpers shift one byte into
 * place, and the readers OR those pieces together.
 */
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic
{
    internal static class ByteArrayUtils
    {
        /// <summary>
        /// Shifts one byte left by s bits with no sign extension. The cast to short wraps, so byte
        /// 0x80 with s = 8 gives -32768 when overflow checking is off.
        /// </summary>
        public static short FT_BYTE_I16(byte[] p, int index, short s)
        {
            return (short)(p[index] << s);
        }

        public static ushort FT_BYTE_UI16(byte[] p, int index, short s)
        {
            return (ushort)(p[index] << s);
        }

        public static int FT_BYTE_I32(byte[] p, int index, short s)
        {
            return p[index] << s;
        }

        /// <summary>
        /// Casting to uint before the shift keeps a byte of 0x80 or more, shifted by 24, from
        /// passing through a negative int.
        /// </summary>
        public static uint FT_BYTE_U32(byte[] p, int index, short s)
        {
            return (uint)p[index] << s;
        }

        /// <summary>
        /// Reads the byte as signed, so the shifted result keeps the sign: 0xFF with s = 8 gives
        /// -256. The signed readers use this form for their most significant byte.
        /// </summary>
        public static short FT_INT8_I16(byte[] p, int index, short s)
        {
            return (short)((sbyte)p[index] << s);
        }

        public static int FT_INT8_I32(byte[] p, int index, short s)
        {
            return (sbyte)p[index] << s;
        }

        /// <summary>
        /// Signed 16-bit big-endian read: bytes {0xFF, 0xFE} give (-256) | 0xFE = -2.
        /// </summary>
        public static short FT_PEEK_SHORT(byte[] p, int index)
        {
            return (short)(
                ByteArrayUtils.FT_INT8_I16(p, index, 8) |
                ByteArrayUtils.FT_BYTE_I16(p, index + 1, 0)
            );
        }

        public static ushort FT_PEEK_USHORT(byte[] p, int index)
        {
            return (ushort)((p[index] << 8) | p[index + 1]);
        }

        public static ushort FT_PEEK_USHORT(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_USHORT(p.buffer, p.offset + index);
        }

        public static uint FT_PEEK_ULONG(byte[] p, int index)
        {
            return (
                ByteArrayUtils.FT_BYTE_U32(p, index + 0, 24) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 1, 16) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 2, 8) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 3, 0)
            );
        }

        public static uint FT_PEEK_ULONG(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_ULONG(p.buffer, p.offset + index);
        }

        /// <summary>
        /// Signed 24-bit big-endian read. Only the first byte is sign-extended, so {0xFF, 0xFF,
        /// 0xFF} gives -1 and {0x01, 0x00, 0x00} gives 65536.
        /// </summary>
        public static int FT_PEEK_OFF3(byte[] p, int index)
        {
            return (
                ByteArrayUtils.FT_INT8_I32(p, index + 0, 16) |
                ByteArrayUtils.FT_BYTE_I32(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_I32(p, index + 2, 0)
            );
        }

        public static int FT_PEEK_OFF3(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_OFF3(p.buffer, p.offset + index);
        }

        /// <summary>
        /// Unsigned 24-bit big-endian read, in the range 0 to 0xFFFFFF.
        /// </summary>
        public static uint FT_PEEK_UOFF3(byte[] p, int index)
        {
            return (
                ByteArrayUtils.FT_BYTE_U32(p, index + 0, 16) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 2, 0)
            );
        }

        /// <summary>
        /// Little-endian signed 16-bit read. The byte at index + 1 is the signed high byte, so
        /// {0xFE, 0xFF} gives -2.
        /// </summary>
        public static short FT_PEEK_SHORT_LE(byte[] p, int index)
        {
            return (short)(
                ByteArrayUtils.FT_INT8_I16(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_I16(p, index + 0, 0));
        }

        public static short FT_PEEK_SHORT_LE(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_SHORT_LE(p.buffer, p.offset + index);
        }

        public static ushort FT_PEEK_USHORT_LE(byte[] p, int index)
        {
            return (ushort)(
                ByteArrayUtils.FT_BYTE_UI16(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_UI16(p, index + 0, 0)
            );
        }

        public static ushort FT_PEEK_USHORT_LE(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_USHORT_LE(p.buffer, p.offset + index);
        }

        public static uint FT_PEEK_ULONG_LE(byte[] p, int index)
        {
            return (
                ByteArrayUtils.FT_BYTE_U32(p, index + 3, 24) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 2, 16) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 0, 0)
            );
        }

        public static uint FT_PEEK_ULONG_LE(ArrayOffset<byte> p, int index)
        {
            return ByteArrayUtils.FT_PEEK_ULONG_LE(p.buffer, p.offset + index);
        }

        public static uint FT_PEEK_UOFF3_LE(byte[] p, int index)
        {
            return (
                ByteArrayUtils.FT_BYTE_U32(p, index + 2, 16) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 1, 8) |
                ByteArrayUtils.FT_BYTE_U32(p, index + 0, 0)
            );
        }

        /// <summary>
        /// Returns the byte reinterpreted as signed, so 0xFF becomes -1. If the index is past the
        /// end, the read throws before index is changed.
        /// </summary>
        public static sbyte FT_NEXT_CHAR(byte[] buffer, ref int index)
        {
            sbyte val = (sbyte)buffer[index];
            index += sizeof(sbyte);
            return val;
        }

        public static byte FT_NEXT_BYTE(byte[] buffer, ref int index)
        {
            byte val = buffer[index];
            index += sizeof(byte);
            return val;
        }

        public static byte FT_NEXT_BYTE(ArrayOffset<byte> data, ref int index)
        {
            byte val = data.buffer[data.offset + index];
            index += sizeof(byte);
            return val;
        }

        public static short FT_NEXT_SHORT(byte[] buffer, ref int index)
        {
            short val = ByteArrayUtils.FT_PEEK_SHORT(buffer, index);
            index += sizeof(short);
            return val;
        }

        public static ushort FT_NEXT_USHORT(byte[] buffer, ref int index)
        {
            ushort val = ByteArrayUtils.FT_PEEK_USHORT(buffer, index);
            index += sizeof(ushort);
            return val;
        }

        public static ushort FT_NEXT_USHORT(ArrayOffset<byte> data, ref int index)
        {
            ushort val = ByteArrayUtils.FT_PEEK_USHORT(data.buffer, data.offset + index);
            index += sizeof(ushort);
            return val;
        }

        /// <summary>
        /// The index advances by 3 because the value takes three bytes, not sizeof(uint).
        /// </summary>
        public static uint FT_NEXT_UOFF3(byte[] buffer, ref int index)
        {
            uint val = ByteArrayUtils.FT_PEEK_UOFF3(buffer, index);
            index += 3;
            return val;
        }

        public static uint FT_NEXT_UOFF3(ArrayOffset<byte> data, ref int index)
        {
            uint val = ByteArrayUtils.FT_PEEK_UOFF3(data.buffer, data.offset + index);
            index += 3;
            return val;
        }

        public static uint FT_NEXT_ULONG(byte[] buffer, ref int index)
        {
            uint val = ByteArrayUtils.FT_PEEK_ULONG(buffer, index);
            index += sizeof(uint);
            return val;
        }

        public static uint FT_NEXT_ULONG(ArrayOffset<byte> data, ref int index)
        {
            // Passes the relative index to the ArrayOffset PEEK overload, which adds data.offset
            // itself, so the offset is applied only once.
            uint val = ByteArrayUtils.FT_PEEK_ULONG(data, index);
            index += sizeof(uint);
            return val;
        }

        public static ushort FT_NEXT_USHORT_LE(ArrayOffset<byte> data, ref int index)
        {
            ushort val = ByteArrayUtils.FT_PEEK_USHORT_LE(data, index);
            index += sizeof(ushort);
            return val;
        }

        public static uint FT_NEXT_UOFF3_LE(ArrayOffset<byte> data, ref int index)
        {
            uint val = ByteArrayUtils.FT_PEEK_UOFF3_LE(data.buffer, data.offset + index);
            index += 3;
            return val;
        }

        public static uint FT_NEXT_ULONG_LE(ArrayOffset<byte> data, ref int index)
        {
            uint val = ByteArrayUtils.FT_PEEK_ULONG_LE(data, index);
            index += sizeof(uint);
            return val;
        }
    }
}
