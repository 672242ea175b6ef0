using BitMiracle.Quaralix.Pdf.Internal.Colors;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A colour used to stroke or fill on a canvas. Two colours are equal when they are of the
    /// same kind and have the same components.
    /// </summary>
    public abstract partial class PdfColor
    {
        private readonly ColorImpl m_color;

        internal PdfColor(ColorImpl color)
        {
            m_color = color;
        }

        internal static ColorImpl GetInternalColor(PdfColor color)
        {
            if (color == null)
                return null;

            return color.m_color;
        }

        /// <summary>
        /// Determines whether the object is a colour of the same kind with the same components.
        /// </summary>
        public override bool Equals(object obj)
        {
            PdfColor other = obj as PdfColor;
            return other != null && m_color.Equals(other.m_color);
        }

        /// <summary>
        /// Returns a hash code of the colour's components.
        /// </summary>
        public override int GetHashCode()
        {
            return m_color.GetHashCode();
        }

        /// <summary>
        /// Returns the components of the colour as text.
        /// </summary>
        public override string ToString()
        {
            return m_color.ToString();
        }
    }

    /// <summary>
    /// A colour in the RGB colour space.
    /// </summary>
    public sealed partial class PdfRgbColor : PdfColor
    {
        /// <summary>
        /// Creates an RGB colour.
        /// </summary>
        /// <param name="red">The red component, 0..255.</param>
        /// <param name="green">The green component, 0..255.</param>
        /// <param name="blue">The blue component, 0..255.</param>
        public PdfRgbColor(int red, int green, int blue)
            : base(new RgbColorImpl(red / 255.0, green / 255.0, blue / 255.0))
        {
        }

        internal PdfRgbColor(RgbColorImpl color)
            : base(color)
        {
        }
    }

    /// <summary>
    /// A colour in the gray colour space.
    /// </summary>
    public sealed partial class PdfGrayColor : PdfColor
    {
        /// <summary>
        /// Creates a gray colour.
        /// </summary>
        /// <param name="gray">The gray level in percent: 0 is black, 100 is white.</param>
        public PdfGrayColor(int gray)
            : base(new GrayColorImpl(gray / 100.0))
        {
        }

        internal PdfGrayColor(GrayColorImpl color)
            : base(color)
        {
        }
    }

    /// <summary>
    /// A colour in the CMYK colour space.
    /// </summary>
    public sealed partial class PdfCmykColor : PdfColor
    {
        /// <summary>
        /// Creates a CMYK colour.
        /// </summary>
        /// <param name="cyan">The cyan component in percent, 0..100.</param>
        /// <param name="magenta">The magenta component in percent, 0..100.</param>
        /// <param name="yellow">The yellow component in percent, 0..100.</param>
        /// <param name="black">The black component in percent, 0..100.</param>
        public PdfCmykColor(int cyan, int magenta, int yellow, int black)
            : base(new CmykColorImpl(cyan / 100.0, magenta / 100.0, yellow / 100.0, black / 100.0))
        {
        }

        internal PdfCmykColor(CmykColorImpl color)
            : base(color)
        {
        }
    }
}
