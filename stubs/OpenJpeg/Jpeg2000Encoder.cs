// Stand-in for the JPEG 2000 library's encoder (namespace BitMiracle.OpenJpeg.NET): writes an
// opj_image_t as a JP2 file or a bare codestream with the given opj_cparameters_t. The work is
// handed on to Debian's libopenjp2 ("libopenjp2.so.7": opj_setup_encoder, opj_start_compress,
// opj_encode, opj_end_compress) with its output in memory.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BitMiracle.OpenJpeg.NET
{
    public static partial class Jpeg2000Encoder
    {
        /// <summary>
        /// Encodes <paramref name="image"/> and writes the result to <paramref name="output"/>.
        /// Quality comes from <paramref name="parameters"/>: e.g. tcp_numlayers = 1,
        /// cp_disto_alloc = 1 and tcp_rates[0] = 20 for a 20:1 ratio; irreversible = 1 for the
        /// lossy wavelet.
        /// </summary>
        public static void Encode(opj_image_t image, opj_cparameters_t parameters, OPJ_CODEC_FORMAT format, Stream output)
        {
            IntPtr nativeImage = createNativeImage(image);
            try
            {
                using (var session = new OpenJpegSession(format, null))
                {
                    if (OpenJpegNative.opj_setup_encoder(session.Codec, parameters, nativeImage) == 0 ||
                        OpenJpegNative.opj_start_compress(session.Codec, nativeImage, session.Stream) == 0 ||
                        OpenJpegNative.opj_encode(session.Codec, session.Stream) == 0 ||
                        OpenJpegNative.opj_end_compress(session.Codec, session.Stream) == 0)
                    {
                        throw new InvalidOperationException("Failed to encode the JPEG 2000 image: " + session.Errors);
                    }

                    session.Data.WriteTo(output);
                }
            }
            finally
            {
                OpenJpegNative.opj_image_destroy(nativeImage);
            }
        }

        private static IntPtr createNativeImage(opj_image_t image)
        {
            var parameters = new opj_image_cmptparm_t[image.numcomps];
            for (int i = 0; i < parameters.Length; i++)
            {
                opj_image_comp_t component = image.comps[i];
                parameters[i].dx = component.dx;
                parameters[i].dy = component.dy;
                parameters[i].w = component.w;
                parameters[i].h = component.h;
                parameters[i].x0 = component.x0;
                parameters[i].y0 = component.y0;
                parameters[i].prec = component.prec;
                parameters[i].bpp = component.bpp;
                parameters[i].sgnd = component.sgnd;
            }

            IntPtr result = OpenJpegNative.opj_image_create(image.numcomps, parameters, image.color_space);
            if (result == IntPtr.Zero)
                throw new InvalidOperationException("Failed to create the JPEG 2000 image.");

            OpenJpegNative.Image header;
            OpenJpegNative.ImageComponent[] components = OpenJpegNative.GetComponents(result, out header);
            header.x0 = image.x0;
            header.y0 = image.y0;
            header.x1 = image.x1;
            header.y1 = image.y1;
            Marshal.StructureToPtr(header, result, false);

            int size = Marshal.SizeOf(typeof(OpenJpegNative.ImageComponent));
            for (int i = 0; i < components.Length; i++)
            {
                opj_image_comp_t component = image.comps[i];
                Marshal.Copy(component.data, 0, components[i].data, (int)(component.w * component.h));
                components[i].alpha = component.alpha;
                Marshal.StructureToPtr(components[i], header.comps + i * size, false);
            }

            return result;
        }
    }
}
