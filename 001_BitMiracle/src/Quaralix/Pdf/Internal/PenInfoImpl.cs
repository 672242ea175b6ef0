/*
 * Holds a fixed set of pen settings. The constructor stores the width, color, pattern, opacity
 * percentage, dash pattern, cap, join and miter limit in readonly fields, and the properties only
 * return them. PenImpl.AsReadOnly builds it from a live pen, and Public returns the PdfPenInfo
 * wrapper that a PublicMapper makes around this instance.
 */
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Patterns;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class PenInfoImpl
    {
        private readonly PublicMapper<PdfPenInfo> m_publicMapper;
        private readonly double m_width;
        private readonly DashPatternImpl m_dashPattern;
        private readonly PdfLineCap m_endCap;
        private readonly PdfLineJoin m_lineJoin;
        private readonly double m_miterLimit;
        private readonly ColorImpl m_color;
        private readonly PatternImpl m_pattern;
        private readonly int m_opacity;

        /// <summary>
        /// The parameter order matches the call in PenImpl.AsReadOnly. Width and miterLimit are
        /// both double, so a reordering that misses that call would swap them without a compile
        /// error.
        /// </summary>
        public PenInfoImpl(double width, ColorImpl color, PatternImpl pattern, int opacity, 
                    DashPatternImpl dashPattern, PdfLineCap endCap, PdfLineJoin lineJoin, double miterLimit)
        {
            m_width = width;
            m_dashPattern = dashPattern;
            m_endCap = endCap;
            m_lineJoin = lineJoin;
            m_miterLimit = miterLimit;
            m_color = color;
            m_pattern = pattern;
            m_opacity = opacity;

            m_publicMapper = new PublicMapper<PdfPenInfo>(() =>
                                                          new PdfPenInfo(this));
        }

        public PdfPenInfo Public
        {
            get
            {
                return m_publicMapper.Public;
            }
        }

        public double Width
        {
            get
            {
                return m_width;
            }
        }

        public DashPatternImpl DashPattern
        {
            get
            {
                return m_dashPattern;
            }
        }

        public PdfLineCap EndCap
        {
            get
            {
                return m_endCap;
            }
        }

        public PdfLineJoin LineJoin
        {
            get
            {
                return m_lineJoin;
            }
        }

        public double MiterLimit
        {
            get
            {
                return m_miterLimit;
            }
        }

        public ColorImpl Color
        {
            get
            {
                return m_color;
            }
        }

        public PatternImpl Pattern
        {
            get
            {
                return m_pattern;
            }
        }

        /// <summary>
        /// A whole percentage as read from PenImpl.Opacity, for example 50 for a stroke opacity of
        /// 0.5.
        /// </summary>
        public int Opacity
        {
            get
            {
                return m_opacity;
            }
        }

        /// <summary>
        /// Lists only width, color, pattern and opacity. A null color or pattern appends nothing,
        /// giving "Color = {}".
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("{");
            sb.Append("Width = ");
            sb.Append(Width);
            sb.Append(", Color = {");
            sb.Append(Color);
            sb.Append("}");
            sb.Append(", Pattern = {");
            sb.Append(Pattern);
            sb.Append("}");
            sb.Append(", Opacity = ");
            sb.Append(Opacity);
            sb.Append("}");

            return sb.ToString();
        }
    }
}
