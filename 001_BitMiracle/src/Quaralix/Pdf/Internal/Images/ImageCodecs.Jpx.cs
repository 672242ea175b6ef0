/*
 * Decodes JPEG 2000 data with Jpeg2000Decoder into an interleaved 8-bit raster. It keeps up to
 * four colour components and rescales each from its precision and sign to 0..255. Each component
 * is stretched to the full image size by repeating its samples. Three-component sYCC data is then
 * converted in place by syccToRgb, which uses clampToByte for its rounding.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BitMiracle.Quaralix.Pdf.Internal.Objects;
using BitMiracle.OpenJpeg.NET;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    /// <summary>
    /// JPEG 2000 through the JPEG 2000 library.
    /// </summary>
    internal static partial class ImageCodecs
    {
        /// <summary>
        /// The samples of JPXDecode data, 8 bits per component (alpha components left out), in
        /// the colour space the data gives (sYCC made RGB).
        /// </summary>
        public static ImageRaster DecodeJpx(IDocument document, Stream data)
        {
            opj_image_t decoded;
            try
            {
                using (Jpeg2000Decoder decoder = new Jpeg2000Decoder(data))
                {
                    decoder.OpenAndReadHeader(true);
                    decoded = decoder.Decode();
                }
            }
            catch (InvalidDataException e)
            {
                throw new UnsupportedImageException("Failed to decode JPEG 2000 image data: " + e.Message, e);
            }

            List<opj_image_comp_t> components = new List<opj_image_comp_t>();
            foreach (opj_image_comp_t component in decoded.comps)
            {
                // Alpha components are skipped, and at most four colour components are kept, which
                // is the size of the largest device space chosen below (CMYK).
                if (component.alpha == 0 && components.Count < 4)
                    components.Add(component);
            }

            // Two colour components have no device space, so only the first is written and the
            // image is read as grey; one, three and four components map directly.
            int count = components.Count == 2 ? 1 : components.Count;
            if (count == 0)
                throw new UnsupportedImageException("The JPEG 2000 image has no colour components.");

            // The size is that of the image area on the reference grid, not of any component, so
            // subsampled components are stretched to it below.
            int width = (int)(decoded.x1 - decoded.x0);
            int height = (int)(decoded.y1 - decoded.y0);
            byte[] samples = new byte[width * height * count];
            for (int c = 0; c < count; c++)
            {
                opj_image_comp_t component = components[c];
                int dx = (int)Math.Max(1, component.dx);
                int dy = (int)Math.Max(1, component.dy);
                // For precision 12, max is 4095, and a signed component gets offset 2048, which
                // shifts -2048..2047 to 0..4095.
                int max = (1 << (int)component.prec) - 1;
                int offset = component.sgnd != 0 ? 1 << ((int)component.prec - 1) : 0;
                for (int y = 0; y < height; y++)
                {
                    // With dy 2, output rows 0 and 1 both read component row 0; the Min keeps the
                    // row from running past the component's last row.
                    int row = Math.Min((int)component.h - 1, y / dy);
                    for (int x = 0; x < width; x++)
                    {
                        int column = Math.Min((int)component.w - 1, x / dx);
                        int value = component.data[row * (int)component.w + column] + offset;
                        value = Math.Max(0, Math.Min(max, value));
                        // Rescales with rounding: a 12-bit 4095 gives (4095*255+2047)/4095 = 255,
                        // and 2048 gives 128.
                        samples[(y * width + x) * count + c] = (byte)(max == 255 ? value : (value * 255 + max / 2) / max);
                    }
                }
            }

            string colorSpace = count == 1 ? "DeviceGray" : (count == 4 ? "DeviceCMYK" : "DeviceRGB");
            // Only three-component data marked sYCC is converted; data in any other colour space
            // keeps its samples as decoded.
            if (count == 3 && decoded.color_space == OPJ_COLOR_SPACE.OPJ_CLRSPC_SYCC)
                syccToRgb(samples);

            ImageRaster raster = new ImageRaster(width, height, count, 8, samples);
            raster.ColorSpace = PdfNameImpl.CreateFromName(colorSpace);
            return raster;
        }

        private static void syccToRgb(byte[] samples)
        {
            for (int i = 0; i < samples.Length; i += 3)
            {
                // Chroma is centred on 128. For example, Y 100, Cb 128, Cr 228 gives R 240, G 29
                // (28.59 rounded) and B 100.
                double y = samples[i];
                double cb = samples[i + 1] - 128;
                double cr = samples[i + 2] - 128;
                samples[i] = clampToByte(y + 1.402 * cr);
                samples[i + 1] = clampToByte(y - 0.344136 * cb - 0.714136 * cr);
                samples[i + 2] = clampToByte(y + 1.772 * cb);
            }
        }

        /// <summary>
        /// Out-of-range results are clamped rather than wrapped, so 300 becomes 255; Math.Round
        /// rounds halves to even.
        /// </summary>
        private static byte clampToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
