// Stand-in for the JPEG 2000 library (namespace BitMiracle.OpenJpeg.NET): the calls into Debian's
// libopenjp2-7 ("libopenjp2.so.7", OpenJPEG 2.5) that the stand-in's decoder and encoder hand their
// work on to, and the native image records with the layout of openjpeg.h on 64-bit Linux
// (x86-64 and arm64 alike).
using System;
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    internal static class OpenJpegNative
    {
        private const string Library = "libopenjp2.so.7";

        /// <summary>sizeof(opj_dparameters_t).</summary>
        public const int DecoderParametersSize = 8252;

        /// <summary>The size of the buffer of a stream, OPJ_J2K_STREAM_CHUNK_SIZE.</summary>
        public const int StreamChunkSize = 0x100000;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate UIntPtr ReadWriteFunction(IntPtr buffer, UIntPtr count, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate long SkipFunction(long count, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SeekFunction(long position, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MessageFunction(IntPtr message, IntPtr clientData);

        /// <summary>opj_image_comp_t.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ImageComponent
        {
            public uint dx;
            public uint dy;
            public uint w;
            public uint h;
            public uint x0;
            public uint y0;
            public uint prec;
            public uint bpp;
            public uint sgnd;
            public uint resno_decoded;
            public uint factor;
            public IntPtr data;
            public ushort alpha;
        }

        /// <summary>opj_image_t.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Image
        {
            public uint x0;
            public uint y0;
            public uint x1;
            public uint y1;
            public uint numcomps;
            public int color_space;
            public IntPtr comps;
            public IntPtr icc_profile_buf;
            public uint icc_profile_len;
        }

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr opj_create_decompress(OPJ_CODEC_FORMAT format);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr opj_create_compress(OPJ_CODEC_FORMAT format);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_destroy_codec(IntPtr codec);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_set_error_handler(IntPtr codec, MessageFunction callback, IntPtr clientData);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_set_warning_handler(IntPtr codec, MessageFunction callback, IntPtr clientData);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_set_default_decoder_parameters(IntPtr parameters);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_setup_decoder(IntPtr codec, IntPtr parameters);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_read_header(IntPtr stream, IntPtr codec, out IntPtr image);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_decode(IntPtr codec, IntPtr stream, IntPtr image);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_end_decompress(IntPtr codec, IntPtr stream);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_set_default_encoder_parameters([In, Out] opj_cparameters_t parameters);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_setup_encoder(IntPtr codec, [In] opj_cparameters_t parameters, IntPtr image);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_start_compress(IntPtr codec, IntPtr image, IntPtr stream);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_encode(IntPtr codec, IntPtr stream);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern int opj_end_compress(IntPtr codec, IntPtr stream);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr opj_image_create(uint numcmpts, [In] opj_image_cmptparm_t[] cmptparms, OPJ_COLOR_SPACE clrspc);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_image_destroy(IntPtr image);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr opj_stream_create(UIntPtr bufferSize, int isInput);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_destroy(IntPtr stream);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_read_function(IntPtr stream, ReadWriteFunction function);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_write_function(IntPtr stream, ReadWriteFunction function);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_skip_function(IntPtr stream, SkipFunction function);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_seek_function(IntPtr stream, SeekFunction function);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_user_data(IntPtr stream, IntPtr data, IntPtr freeFunction);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        public static extern void opj_stream_set_user_data_length(IntPtr stream, ulong length);

        /// <summary>
        /// The components of a native image.
        /// </summary>
        public static ImageComponent[] GetComponents(IntPtr image, out Image header)
        {
            header = (Image)Marshal.PtrToStructure(image, typeof(Image));
            var result = new ImageComponent[header.numcomps];
            int size = Marshal.SizeOf(typeof(ImageComponent));
            for (int i = 0; i < result.Length; i++)
                result[i] = (ImageComponent)Marshal.PtrToStructure(header.comps + i * size, typeof(ImageComponent));

            return result;
        }
    }
}
