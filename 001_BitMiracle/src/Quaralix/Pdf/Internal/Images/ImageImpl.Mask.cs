/*
 * Turns an image into a mask in one of two ways. ConvertToStencilMask thresholds the RGB pixels
 * from GetRgbPixels into Flate-encoded 1-bit samples and drops the old decode entries and masks.
 * SetMaskColor writes a colour-key /Mask array of sample ranges instead. For an indexed space it
 * searches the palette for the colour; otherwise it converts the colour to the image's component
 * count with toComponents and scales it to the sample range.
 */
using System;

using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal.Images
{
    internal partial class ImageImpl
    {
        /// <summary>
        /// Makes the image a stencil mask for another image: its light pixels (white in a
        /// bitonal image) become the masked-out ones, its dark pixels the painted ones.
        /// </summary>
        public void ConvertToStencilMask()
        {
            int width = Width;
            int height = Height;
            byte[] rgb = GetRgbPixels();
            // Rows are padded to whole bytes, so a width of 10 gives 2 bytes per row.
            int rowLength = (width + 7) / 8;
            byte[] bits = new byte[rowLength * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pixel = (y * width + x) * 3;
                    // This is integer-weighted luminance: RGB (200,100,50) gives
                    // (6000+5900+550)/100 = 124, which is under 128, so the bit stays 0.
                    int luminance = (rgb[pixel] * 30 + rgb[pixel + 1] * 59 + rgb[pixel + 2] * 11) / 100;
                    if (luminance >= 128)
                        bits[y * rowLength + (x >> 3)] |= (byte)(0x80 >> (x & 7));
                }
            }

            // The old DecodeParms and Decode described the previous data, so they are removed; the
            // cached mask images are cleared together with their entries.
            m_stream.SetStream(m_document, ImageCodecs.EncodeFlate(m_document, bits), Filter.FlateDecode);
            m_stream.RemoveItem(KnownNames.DecodeParms);
            m_stream.RemoveItem(KnownNames.Decode);
            m_stream.RemoveItem(KnownNames.Mask);
            m_stream.RemoveItem(KnownNames.SMask);
            m_maskImage = null;
            m_softMaskImage = null;
            ConvertToMask();
        }

        /// <summary>
        /// Masks out the pixels of the colour (a colour-key mask): the colour is given in the
        /// image's colour space as sample values; for a paletted image, the palette entry of the
        /// colour.
        /// </summary>
        public void SetMaskColor(ColorImpl color)
        {
            ColorSpaceImpl colorSpace = GetColorSpace();
            // Stencil masks and images with no readable colour space have no sample values to key
            // on.
            if (IsMask || colorSpace == null)
                throw new PdfException("A mask colour can only be set on a colour image.");

            // This is the sample range of the image; for an indexed image it also bounds the
            // palette indices searched.
            int maxValue = (1 << BitsPerComponent) - 1;
            PdfArrayImpl ranges = new PdfArrayImpl();
            if (colorSpace is IndexedColorSpaceImpl)
            {
                double[] rgb = toComponents(color.Components, 3);
                int index = -1;
                // Takes the first palette entry within half an 8-bit step of the colour in each
                // RGB channel; when none matches, the method returns and leaves the mask as it
                // was.
                for (int i = 0; i <= maxValue && index < 0; i++)
                {
                    double[] entry = colorSpace.ToRgb(new double[] { i });
                    if (Math.Abs(entry[0] - rgb[0]) < 0.5 / 255 && Math.Abs(entry[1] - rgb[1]) < 0.5 / 255 && Math.Abs(entry[2] - rgb[2]) < 0.5 / 255)
                        index = i;
                }

                if (index < 0)
                    return;

                // The range [index index] masks exactly one palette index.
                ranges.AddNumber(index);
                ranges.AddNumber(index);
            }
            else
            {
                foreach (double component in toComponents(color.Components, ComponentCount))
                {
                    // Components from 0 to 1 are scaled to sample values: 0.5 at 8 bits is 127.5,
                    // which Math.Round takes to the even 128.
                    int value = (int)Math.Round(component * maxValue);
                    ranges.AddNumber(value);
                    ranges.AddNumber(value);
                }
            }

            // Setting MaskColor clears the cached mask image and replaces any /Mask stream.
            MaskColor = ranges;
        }

        /// <summary>
        /// The colour's components (grey, RGB or CMYK) in a space of the count.
        /// </summary>
        private static double[] toComponents(double[] components, int count)
        {
            // When the count already matches, the same array is returned, not a copy.
            if (components.Length == count)
                return components;

            double[] rgb;
            // Grey is spread over three equal channels, and CMYK becomes RGB by multiplying each
            // channel by (1 - K); any other length is taken as RGB.
            if (components.Length == 1)
                rgb = new double[] { components[0], components[0], components[0] };
            else if (components.Length == 4)
                rgb = new double[] { (1 - components[0]) * (1 - components[3]), (1 - components[1]) * (1 - components[3]), (1 - components[2]) * (1 - components[3]) };
            else
                rgb = components;

            // Grey uses the same 30/59/11 weights as the stencil threshold.
            if (count == 1)
                return new double[] { rgb[0] * 0.3 + rgb[1] * 0.59 + rgb[2] * 0.11 };

            if (count == 4)
            {
                // K comes from the largest channel, and black (k = 1) is returned directly to
                // avoid dividing by zero. For example, RGB (1, 0.5, 0) gives k 0 and CMYK (0, 0.5,
                // 1, 0).
                double k = 1 - Math.Max(rgb[0], Math.Max(rgb[1], rgb[2]));
                if (k >= 1)
                    return new double[] { 0, 0, 0, 1 };

                return new double[] { (1 - rgb[0] - k) / (1 - k), (1 - rgb[1] - k) / (1 - k), (1 - rgb[2] - k) / (1 - k), k };
            }

            return rgb;
        }
    }
}
