// Stand-in for the JPEG library (namespace BitMiracle.LibJpeg.Classic): the calls into Debian's
// libturbojpeg0 ("libturbojpeg.so.0", the TurboJPEG API of libjpeg-turbo 2.1) that the stand-in's
// compressor and decompressor hand their work on to.
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.LibJpeg.Classic
{
    internal static class TurboJpegNative
    {
        private const string Library = "libturbojpeg.so.0";

        // pixel formats
        public const int TJPF_RGB = 0;
        public const int TJPF_GRAY = 6;
        public const int TJPF_CMYK = 11;

        // chrominance subsampling
        public const int TJSAMP_444 = 0;
        public const int TJSAMP_420 = 2;
        public const int TJSAMP_GRAY = 3;

        // error codes
        public const int TJERR_WARNING = 0;

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr tjInitCompress();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr tjInitDecompress();

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tjDestroy(IntPtr handle);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tjCompress2(IntPtr handle, byte[] srcBuf, int width, int pitch, int height, int pixelFormat,
            ref IntPtr jpegBuf, ref UIntPtr jpegSize, int jpegSubsamp, int jpegQual, int flags);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tjDecompress2(IntPtr handle, byte[] jpegBuf, UIntPtr jpegSize, [Out] byte[] dstBuf,
            int width, int pitch, int height, int pixelFormat, int flags);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tjFree(IntPtr buffer);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr tjGetErrorStr2(IntPtr handle);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int tjGetErrorCode(IntPtr handle);

        /// <summary>
        /// The message of the last error or warning of <paramref name="handle"/>.
        /// </summary>
        public static string GetError(IntPtr handle)
        {
            return Marshal.PtrToStringAnsi(tjGetErrorStr2(handle));
        }
    }
}
