// Stand-in for the TIFF library's Tiff class (namespace BitMiracle.LibTiff.Classic): reading and
// setting tag values. GetField hands on to libtiff's TIFFGetField with pointer arguments; SetField
// to TIFFSetField with integer and pointer arguments, and, for the floating-point tags (the
// resolutions), to TIFFVSetField with a va_list built in memory, so no floating-point value is
// passed to a variadic function. Values are shaped as the callers read them: one FieldValue for a
// number or string; count and array for EXTRASAMPLES and JPEGTABLES; three arrays for COLORMAP;
// one int[] for STRIPBYTECOUNTS.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.LibTiff.Classic
{
    public partial class Tiff
    {
        private enum FieldKind
        {
            Integer,
            Float,
            Text,
            StripCounts,
            ColorMap,
            ExtraSamples,
            JpegTables,
        }

        private static FieldKind kindOf(TiffTag tag)
        {
            switch (tag)
            {
                case TiffTag.XRESOLUTION:
                case TiffTag.YRESOLUTION:
                    return FieldKind.Float;

                case TiffTag.DOCUMENTNAME:
                case TiffTag.SOFTWARE:
                    return FieldKind.Text;

                case TiffTag.STRIPBYTECOUNTS:
                    return FieldKind.StripCounts;

                case TiffTag.COLORMAP:
                    return FieldKind.ColorMap;

                case TiffTag.EXTRASAMPLES:
                    return FieldKind.ExtraSamples;

                case TiffTag.JPEGTABLES:
                    return FieldKind.JpegTables;

                default:
                    return FieldKind.Integer;
            }
        }

        /// <summary>
        /// Gets the value of <paramref name="tag"/> in the current directory, or null when the tag
        /// is not set.
        /// </summary>
        public FieldValue[] GetField(TiffTag tag)
        {
            IntPtr values = Marshal.AllocHGlobal(3 * 8);
            try
            {
                for (int i = 0; i < 3; i++)
                    Marshal.WriteInt64(values, i * 8, 0);

                int found = LibTiffNative.TIFFGetField(handle(), (uint)tag, values, values + 8, values + 16);
                throwPending();
                if (found == 0)
                    return null;

                return readValues(tag, values);
            }
            finally
            {
                Marshal.FreeHGlobal(values);
            }
        }

        /// <summary>
        /// Sets <paramref name="tag"/> in the current directory. Numbers and enumeration values for
        /// number tags; a string for text tags; three ushort[] (red, green, blue) for COLORMAP;
        /// count and short[] for EXTRASAMPLES; count and byte[] for JPEGTABLES. A FieldValue from
        /// GetField stands for its value.
        /// </summary>
        public bool SetField(TiffTag tag, params object[] value)
        {
            object[] args = new object[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                FieldValue field = value[i] as FieldValue;
                args[i] = field != null ? field.Value : value[i];
            }

            int result;
            switch (kindOf(tag))
            {
                // Any tag that kindOf does not list is passed as one integer. LibTiff.Net's
                // SetField handles each tag by its own type.
                case FieldKind.Integer:
                    result = LibTiffNative.TIFFSetField(handle(), (uint)tag, (IntPtr)Convert.ToInt64(args[0]), IntPtr.Zero, IntPtr.Zero);
                    break;

                case FieldKind.Float:
                    result = setDoubleField(tag, Convert.ToDouble(args[0]));
                    break;

                case FieldKind.Text:
                    IntPtr text = Marshal.StringToHGlobalAnsi(Convert.ToString(args[0]));
                    try
                    {
                        result = LibTiffNative.TIFFSetField(handle(), (uint)tag, text, IntPtr.Zero, IntPtr.Zero);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(text);
                    }

                    break;

                case FieldKind.ColorMap:
                    result = setColorMap(args);
                    break;

                case FieldKind.ExtraSamples:
                    result = setCountedArray(tag, Convert.ToInt32(args[0]), toShorts(args[1]), 2);
                    break;

                case FieldKind.JpegTables:
                    result = setCountedArray(tag, Convert.ToInt32(args[0]), (byte[])args[1], 1);
                    break;

                default:
                    // Strip byte counts are libtiff's to write.
                    result = 0;
                    break;
            }

            throwPending();
            return result != 0;
        }

        private int getFieldDefaulted(TiffTag tag)
        {
            IntPtr values = Marshal.AllocHGlobal(8);
            try
            {
                Marshal.WriteInt64(values, 0);
                LibTiffNative.TIFFGetFieldDefaulted(handle(), (uint)tag, values, IntPtr.Zero, IntPtr.Zero);
                throwPending();
                return Marshal.ReadInt32(values);
            }
            finally
            {
                Marshal.FreeHGlobal(values);
            }
        }

        private FieldValue[] readValues(TiffTag tag, IntPtr values)
        {
            switch (kindOf(tag))
            {
                case FieldKind.Float:
                    float[] single = new float[1];
                    Marshal.Copy(values, single, 0, 1);
                    return new FieldValue[] { new FieldValue(single[0]) };

                case FieldKind.Text:
                    return new FieldValue[] { new FieldValue(Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(values))) };

                case FieldKind.StripCounts:
                    // libtiff gives one 64-bit count per strip.
                    int strips = NumberOfStrips();
                    long[] counts = new long[strips];
                    Marshal.Copy(Marshal.ReadIntPtr(values), counts, 0, strips);
                    int[] result = new int[strips];
                    for (int i = 0; i < strips; i++)
                        result[i] = (int)counts[i];

                    return new FieldValue[] { new FieldValue(result) };

                case FieldKind.ColorMap:
                    int entries = 1 << GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
                    FieldValue[] map = new FieldValue[3];
                    for (int c = 0; c < 3; c++)
                    {
                        short[] channel = new short[entries];
                        Marshal.Copy(Marshal.ReadIntPtr(values, c * 8), channel, 0, entries);
                        map[c] = new FieldValue(toUShorts(channel));
                    }

                    return map;

                case FieldKind.ExtraSamples:
                    int samples = (ushort)Marshal.ReadInt16(values);
                    short[] types = new short[samples];
                    if (samples > 0)
                        Marshal.Copy(Marshal.ReadIntPtr(values, 8), types, 0, samples);

                    return new FieldValue[] { new FieldValue(samples), new FieldValue(types) };

                case FieldKind.JpegTables:
                    int length = Marshal.ReadInt32(values);
                    byte[] tables = new byte[length];
                    if (length > 0)
                        Marshal.Copy(Marshal.ReadIntPtr(values, 8), tables, 0, length);

                    return new FieldValue[] { new FieldValue(length), new FieldValue(tables) };

                default:
                    // 16-bit tags fill two bytes, 32-bit tags and pseudo-tags four.
                    int number = is16Bit(tag) ? (ushort)Marshal.ReadInt16(values) : Marshal.ReadInt32(values);
                    return new FieldValue[] { new FieldValue(number) };
            }
        }

        private static bool is16Bit(TiffTag tag)
        {
            switch (tag)
            {
                case TiffTag.BITSPERSAMPLE:
                case TiffTag.COMPRESSION:
                case TiffTag.PHOTOMETRIC:
                case TiffTag.FILLORDER:
                case TiffTag.ORIENTATION:
                case TiffTag.SAMPLESPERPIXEL:
                case TiffTag.PLANARCONFIG:
                case TiffTag.RESOLUTIONUNIT:
                    return true;

                default:
                    return false;
            }
        }

        private int setDoubleField(TiffTag tag, double value)
        {
            IntPtr block;
            IntPtr list = LibTiffNative.MakeDoubleArgumentList(value, out block);
            try
            {
                return LibTiffNative.TIFFVSetField(handle(), (uint)tag, list);
            }
            finally
            {
                Marshal.FreeHGlobal(block);
            }
        }

        private int setColorMap(object[] args)
        {
            // libtiff copies 2^BitsPerSample entries of each channel, so shorter tables are padded.
            int entries = 1 << GetField(TiffTag.BITSPERSAMPLE)[0].ToInt();
            short[][] channels = new short[3][];
            for (int c = 0; c < 3; c++)
            {
                short[] given = toShorts(args[c]);
                channels[c] = new short[entries];
                Array.Copy(given, channels[c], Math.Min(given.Length, entries));
            }

            unsafe
            {
                fixed (short* red = channels[0], green = channels[1], blue = channels[2])
                    return LibTiffNative.TIFFSetField(handle(), (uint)TiffTag.COLORMAP, (IntPtr)red, (IntPtr)green, (IntPtr)blue);
            }
        }

        private int setCountedArray(TiffTag tag, int count, Array array, int elementSize)
        {
            if (count < 0 || count * elementSize > Buffer.ByteLength(array))
                return 0;

            GCHandle pinned = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                return LibTiffNative.TIFFSetField(handle(), (uint)tag, (IntPtr)count, pinned.AddrOfPinnedObject(), IntPtr.Zero);
            }
            finally
            {
                pinned.Free();
            }
        }

        private static short[] toShorts(object array)
        {
            ushort[] unsigned = array as ushort[];
            if (unsigned == null)
                return (short[])array;

            short[] result = new short[unsigned.Length];
            Buffer.BlockCopy(unsigned, 0, result, 0, unsigned.Length * 2);
            return result;
        }

        private static ushort[] toUShorts(short[] array)
        {
            ushort[] result = new ushort[array.Length];
            Buffer.BlockCopy(array, 0, result, 0, array.Length * 2);
            return result;
        }
    }
}
