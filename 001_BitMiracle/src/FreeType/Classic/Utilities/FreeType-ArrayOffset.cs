/*
 * ArrayOffset is a movable view into an array: a buffer reference plus a start offset, with an
 * indexer that reads and writes buffer[offset + index]. The copy constructor, Clone and Assign
 * copy only those two fields, so all copies share the same elements. ByteUtils tests bytes for
 * ASCII decimal and hexadecimal digits.
 */
using System;

namespace BitMiracle.FreeType.Classic.Utilities
{
    internal class ArrayOffset<T> : ICloneable
    {
        public T[] buffer;
        public int offset;

        public ArrayOffset()
        {
        }

        public ArrayOffset(T[] arr, int _offset)
        {
            buffer = arr;
            offset = _offset;
        }

        public ArrayOffset(ArrayOffset<T> arr)
        {
            buffer = arr.buffer;
            offset = arr.offset;
        }

        public virtual object Clone()
        {
            return new ArrayOffset<T>(this);
        }

        public T this[int index]
        {
            get { return buffer[offset + index]; }
            set { buffer[offset + index] = value; }
        }

        public void Assign(ArrayOffset<T> arr)
        {
            this.buffer = arr.buffer;
            this.offset = arr.offset;
        }

        /// <summary>
        /// After Reset, any indexed access fails until a buffer is assigned again.
        /// </summary>
        public void Reset()
        {
            buffer = null;
            offset = 0;
        }
    }

    internal static class ByteUtils
    {
        public static bool ft_isdigit(byte x) { return (x >= 48) && (x <= 57); }
        public static bool ft_isxdigit(byte x) { return (ft_isdigit(x) || (x >= 97 && x <= 102) || (x >= 65 && x <= 70)); }
    }
}
