/*
 * Exposes the stroking state of a CanvasImpl as a pen. Every property reads or writes the matching
 * stroke setting on the canvas, so the pen keeps no values of its own and any change made through
 * the canvas shows up here, and the other way round. Opacity is stored on the canvas as a fraction
 * and presented here as a whole percentage. AsReadOnly freezes the current settings into a
 * PenInfoImpl, and Public returns the PdfPen wrapper built through a PublicMapper.
 */
using BitMiracle.Quaralix.Pdf.Internal.Colors;
using BitMiracle.Quaralix.Pdf.Internal.Patterns;
using BitMiracle.Quaralix.Pdf.PublicToInternal;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class PenImpl
    {
        private readonly PublicMapper<PdfPen> m_publicMapper;
        private readonly CanvasImpl m_canvas;

        internal PenImpl(CanvasImpl canvas)
        {
            m_canvas = canvas;
            // The factory passes this instance, so the PdfPen returned by Public is tied to this
            // pen and, through it, to the same canvas.
            m_publicMapper = new PublicMapper<PdfPen>(() =>
                                                      new PdfPen(this));
        }

        public PdfPen Public
        {
            get
            {
                return m_publicMapper.Public;
            }
        }

        public CanvasImpl Canvas
        {
            get
            {
                return m_canvas;
            }
        }

        /// <summary>
        /// There is no backing field: the getter and setter forward to the canvas, so two pens
        /// built on one canvas see each other's changes.
        /// </summary>
        public DashPatternImpl DashPattern
        {
            get
            {
                return m_canvas.LineDash;
            }

            set
            {
                m_canvas.LineDash = value;
            }
        }

        public PdfLineCap EndCap
        {
            get
            {
                return m_canvas.LineCap;
            }

            set
            {
                m_canvas.LineCap = value;
            }
        }

        public PdfLineJoin LineJoin
        {
            get
            {
                return m_canvas.LineJoin;
            }

            set
            {
                m_canvas.LineJoin = value;
            }
        }

        public double MiterLimit
        {
            get
            {
                return m_canvas.MiterLimit;
            }

            set
            {
                m_canvas.MiterLimit = value;
            }
        }

        public double Width
        {
            get
            {
                return m_canvas.LineWidth;
            }

            set
            {
                m_canvas.LineWidth = value;
            }
        }

        public PatternImpl Pattern
        {
            get
            {
                return m_canvas.PatternStroke;
            }

            set
            {
                m_canvas.PatternStroke = value;
            }
        }

        public ColorImpl Color
        {
            get
            {
                return m_canvas.ColorStroke;
            }

            set
            {
                m_canvas.ColorStroke = value;
            }
        }

        public int Opacity
        {
            get
            {
                // Rounded, so that a stored 0.29 reads back as 29 and not as 28.
                return (int)System.Math.Round(m_canvas.OpacityStroke * 100);
            }

            set
            {
                // Dividing by 100.0 keeps the division in floating point: 29 is stored as 0.29,
                // whereas integer division would store 0.
                m_canvas.OpacityStroke = value / 100.0;
            }
        }

        public PenInfoImpl AsReadOnly()
        {
            // Each property is read once when this is called, so later changes to the canvas do
            // not alter the width, cap, join, miter limit or opacity held by the result.
            return new PenInfoImpl(Width, Color, Pattern, Opacity, DashPattern, EndCap, LineJoin, MiterLimit);
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("{");
            if (Color != null)
            {
                sb.Append("Color = {");
                sb.Append(Color);
                sb.Append("}");
            }

            if (Pattern != null)
            {
                // Length is greater than 1 only when the color part was already written after the
                // opening brace, so the separator appears only between two parts. With both null
                // the result is "{}".
                if (sb.Length > 1)
                    sb.Append(", ");

                sb.Append("Pattern = {");
                sb.Append(Pattern);
                sb.Append("}");
            }

            sb.Append("}");

            return sb.ToString();
        }
    }
}
