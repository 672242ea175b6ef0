using System;
using System.Globalization;
using System.Text;

namespace BitMiracle.Quaralix.Pdf.Internal.Colors
{
    /// <summary>
    /// A colour in one of the device colour spaces: its components, each in 0..1, and the
    /// content-stream operator that sets it.
    /// </summary>
    internal abstract partial class ColorImpl
    {
        private readonly double[] m_components;

        protected ColorImpl(params double[] components)
        {
            m_components = new double[components.Length];
            for (int i = 0; i < components.Length; i++)
                m_components[i] = Math.Max(0, Math.Min(1, components[i]));
        }

        /// <summary>
        /// The operator that sets a fill colour in this colour space ("rg", "g" or "k"); the
        /// stroke operator is its upper-case form.
        /// </summary>
        protected abstract string FillOperator { get; }

        public double[] Components
        {
            get { return (double[])m_components.Clone(); }
        }

        public PdfColor Public
        {
            get { return createPublic(); }
        }

        /// <summary>
        /// The content-stream text that sets this colour for stroking or for filling, for example
        /// "1 0 0 RG".
        /// </summary>
        public string GetSetColorOperation(bool stroke)
        {
            StringBuilder sb = new StringBuilder();
            foreach (double c in m_components)
            {
                sb.Append(Math.Round(c, 4).ToString(CultureInfo.InvariantCulture));
                sb.Append(' ');
            }

            sb.Append(stroke ? FillOperator.ToUpperInvariant() : FillOperator);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            ColorImpl other = obj as ColorImpl;
            if (other == null || other.GetType() != GetType())
                return false;

            for (int i = 0; i < m_components.Length; i++)
            {
                if (m_components[i] != other.m_components[i])
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int hash = GetType().GetHashCode();
            foreach (double c in m_components)
                hash = hash * 31 + c.GetHashCode();

            return hash;
        }

        public override string ToString()
        {
            return GetSetColorOperation(false);
        }

        protected abstract PdfColor createPublic();
    }

    /// <summary>
    /// A DeviceRGB colour.
    /// </summary>
    internal partial class RgbColorImpl : ColorImpl
    {
        public RgbColorImpl(double red, double green, double blue)
            : base(red, green, blue)
        {
        }

        protected override string FillOperator
        {
            get { return "rg"; }
        }

        protected override PdfColor createPublic()
        {
            return new PdfRgbColor(this);
        }
    }

    /// <summary>
    /// A DeviceGray colour: 0 is black, 1 is white.
    /// </summary>
    internal partial class GrayColorImpl : ColorImpl
    {
        public GrayColorImpl(double gray)
            : base(gray)
        {
        }

        protected override string FillOperator
        {
            get { return "g"; }
        }

        protected override PdfColor createPublic()
        {
            return new PdfGrayColor(this);
        }
    }

    /// <summary>
    /// A DeviceCMYK colour.
    /// </summary>
    internal partial class CmykColorImpl : ColorImpl
    {
        public CmykColorImpl(double cyan, double magenta, double yellow, double black)
            : base(cyan, magenta, yellow, black)
        {
        }

        protected override string FillOperator
        {
            get { return "k"; }
        }

        /// <summary>
        /// Converts CMYK components in 0..1 into RGB components in 0..255.
        /// </summary>
        public static void ConvertCmykToRgb(double c, double m, double y, double k,
            out double red, out double green, out double blue)
        {
            red = 255 * (1 - c) * (1 - k);
            green = 255 * (1 - m) * (1 - k);
            blue = 255 * (1 - y) * (1 - k);
        }

        protected override PdfColor createPublic()
        {
            return new PdfCmykColor(this);
        }
    }
}
