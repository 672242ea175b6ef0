using BitMiracle.Quaralix.Pdf.Internal.Fonts;

namespace BitMiracle.Quaralix.Pdf.Internal.PageOperations
{
    /// <summary>
    /// The text state (Tc, Tw, Tz, TL, Tf, Tr, Ts) and the CTM the soft mask was set under.
    /// </summary>
    internal sealed partial class GraphicsState
    {
        public double CharSpacing { get; set; }
        public double WordSpacing { get; set; }
        public double HorizontalScaling { get; set; }
        public double Leading { get; set; }
        public FontDictionary Font { get; set; }
        public double FontSize { get; set; }
        public int RenderingMode { get; set; }
        public double Rise { get; set; }

        public PdfMatrix SoftMaskMatrix { get; set; }

        /// <summary>
        /// The alpha, blend mode and soft mask a transparency group starts its content with.
        /// </summary>
        public void ResetTransparency()
        {
            StrokeAlpha = 1;
            FillAlpha = 1;
            BlendMode = "Normal";
            SoftMask = null;
        }

        /// <summary>
        /// The fill (or stroke) colour as RGB components from 0 to 1.
        /// </summary>
        public double[] GetRgb(bool stroke)
        {
            Colors.ColorSpaceImpl colorSpace = stroke ? StrokeColorSpace : FillColorSpace;
            double[] color = stroke ? StrokeColor : FillColor;
            double[] rgb = null;
            try
            {
                if (colorSpace != null && color != null && color.Length >= colorSpace.ComponentCount)
                    rgb = colorSpace.ToRgb(color);
            }
            catch (PdfException)
            {
                rgb = null;
            }

            return rgb != null && rgb.Length >= 3 ? rgb : new double[] { 0, 0, 0 };
        }

        /// <summary>
        /// True when the soft mask is a dictionary (the name None means no mask).
        /// </summary>
        public bool HasSoftMask
        {
            get { return SoftMask is Objects.PdfDictionaryImpl; }
        }
    }
}
