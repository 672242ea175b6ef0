// Stand-in for the TIFF library (namespace BitMiracle.LibTiff.Classic): the calls into Debian's
// libtiff6 ("libtiff.so.6", libtiff 4.5) that the stand-in's Tiff class hands its work on to.
// TIFFGetField and TIFFSetField are variadic: they are called here with integer and pointer
// arguments only. Floating-point tag values go through TIFFVSetField with a va_list built in
// memory (see MakeDoubleArgumentList).
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.LibTiff.Classic
{
    internal static class LibTiffNative
    {
        private const string Library = "libtiff.so.6";
        private const string CLibrary = "libc.so.6";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr ReadWriteProc(IntPtr handle, IntPtr buffer, IntPtr size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ulong SeekProc(IntPtr handle, ulong offset, int whence);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CloseProc(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ulong SizeProc(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int MapProc(IntPtr handle, IntPtr basePointer, IntPtr size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UnmapProc(IntPtr handle, IntPtr basePointer, ulong size);

        // The va_list argument arrives as a pointer on x86-64 (an array type) and on arm64 (a
        // record larger than 16 bytes, passed by reference).
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ErrorHandlerExtR(IntPtr tif, IntPtr userData, IntPtr module, IntPtr format, IntPtr argumentList);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFOpenOptionsAlloc();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIFFOpenOptionsFree(IntPtr options);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIFFOpenOptionsSetErrorHandlerExtR(IntPtr options, ErrorHandlerExtR handler, IntPtr userData);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIFFOpenOptionsSetWarningHandlerExtR(IntPtr options, ErrorHandlerExtR handler, IntPtr userData);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
        public static extern IntPtr TIFFClientOpenExt(string name, string mode, IntPtr clientData,
            ReadWriteProc readProc, ReadWriteProc writeProc, SeekProc seekProc, CloseProc closeProc,
            SizeProc sizeProc, MapProc mapProc, UnmapProc unmapProc, IntPtr options);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void TIFFClose(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFFlush(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFGetVersion();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFGetField(IntPtr tif, uint tag, IntPtr value0, IntPtr value1, IntPtr value2);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFGetFieldDefaulted(IntPtr tif, uint tag, IntPtr value0, IntPtr value1, IntPtr value2);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFSetField(IntPtr tif, uint tag, IntPtr value0, IntPtr value1, IntPtr value2);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFVSetField(IntPtr tif, uint tag, IntPtr argumentList);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFIsTiled(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint TIFFNumberOfStrips(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFStripSize(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFScanlineSize(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFReadScanline(IntPtr tif, IntPtr buffer, uint row, ushort sample);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFWriteScanline(IntPtr tif, IntPtr buffer, uint row, ushort sample);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFReadEncodedStrip(IntPtr tif, uint strip, IntPtr buffer, IntPtr size);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFReadRawStrip(IntPtr tif, uint strip, IntPtr buffer, IntPtr size);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFWriteEncodedStrip(IntPtr tif, uint strip, IntPtr buffer, IntPtr size);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFReadEncodedTile(IntPtr tif, uint tile, IntPtr buffer, IntPtr size);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr TIFFWriteEncodedTile(IntPtr tif, uint tile, IntPtr buffer, IntPtr size);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFReadRGBAImageOriented(IntPtr tif, uint width, uint height, IntPtr raster, int orientation, int stopOnError);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFReadRGBAStrip(IntPtr tif, uint row, IntPtr raster);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFWriteDirectory(IntPtr tif);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int TIFFSetDirectory(IntPtr tif, uint directory);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint TIFFNumberOfDirectories(IntPtr tif);

        [DllImport(CLibrary, CallingConvention = CallingConvention.Cdecl)]
        public static extern int vsnprintf(IntPtr buffer, UIntPtr size, IntPtr format, IntPtr argumentList);

        /// <summary>
        /// Builds, in one block of unmanaged memory, a va_list whose one argument is
        /// <paramref name="value"/>, for TIFFVSetField. Free <paramref name="block"/> with
        /// Marshal.FreeHGlobal after the call.
        /// </summary>
        /// <remarks>
        /// x86-64 (System V): { gp_offset, fp_offset, overflow_arg_area, reg_save_area }; offsets
        /// past the register save area make va_arg read from the overflow area. arm64 (Linux,
        /// AAPCS64): { __stack, __gr_top, __vr_top, __gr_offs, __vr_offs }; offsets of 0 make
        /// va_arg read from __stack. Elsewhere va_list is a plain pointer to the arguments.
        /// </remarks>
        public static IntPtr MakeDoubleArgumentList(double value, out IntPtr block)
        {
            const int ListSize = 32;
            block = Marshal.AllocHGlobal(ListSize + 8);
            for (int i = 0; i < ListSize; i += 8)
                Marshal.WriteInt64(block, i, 0);

            IntPtr arguments = block + ListSize;
            Marshal.WriteInt64(arguments, BitConverter.DoubleToInt64Bits(value));

            Architecture architecture = RuntimeInformation.ProcessArchitecture;
            if (architecture == Architecture.X64)
            {
                Marshal.WriteInt32(block, 0, 48);
                Marshal.WriteInt32(block, 4, 176);
                Marshal.WriteIntPtr(block, 8, arguments);
                return block;
            }

            if (architecture == Architecture.Arm64)
            {
                Marshal.WriteIntPtr(block, 0, arguments);
                return block;
            }

            return arguments;
        }
    }
}
