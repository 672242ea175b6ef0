/*
 * Value type for an axis-aligned box whose corners are normalized at construction, so Left <=
 * Right, Bottom <= Top, and Width and Height are never negative. Static helpers convert to and
 * from PdfRectangle, either keeping the coordinates or flipping the y axis against a page height.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules",
        "SA1650:ElementDocumentationMustBeSpelledCorrectly")]
    internal struct PdfBoxImpl
    {
        private double m_left;
        private double m_bottom;
        private double m_right;
        private double m_top;

        /// <summary>
        /// Corners may come in any order: (10, 50, 0, 20) yields Left 0, Right 10, Bottom 20 and
        /// Top 50.
        /// </summary>
        public PdfBoxImpl(double x1, double y1, double x2, double y2)
        {
            if (x1 < x2)
            {
                m_left = x1;
                m_right = x2;
            }
            else
            {
                m_left = x2;
                m_right = x1;
            }

            if (y1 < y2)
            {
                m_bottom = y1;
                m_top = y2;
            }
            else
            {
                m_bottom = y2;
                m_top = y1;
            }
        }

        public double Left
        {
            get { return m_left; }
        }

        public double Bottom
        {
            get { return m_bottom; }
        }

        public double Right
        {
            get { return m_right; }
        }

        public double Top
        {
            get { return m_top; }
        }

        public double Width
        {
            get { return m_right - m_left; }
        }

        public double Height
        {
            get { return m_top - m_bottom; }
        }

        public PdfSize Size
        {
            get { return new PdfSize(this.Width, this.Height); }
        }

        public static PdfRectangle ToRectangle(PdfBoxImpl box)
        {
            return PdfRectangle.FromLTRB(box.Left, box.Bottom, box.Right, box.Top);
        }

        public static PdfBoxImpl FromRectangle(PdfRectangle rectangle)
        {
            return new PdfBoxImpl(rectangle.Left, rectangle.Bottom, rectangle.Right, rectangle.Top);
        }

        public static PdfRectangle ToPageRectangle(PdfBoxImpl box, double pageHeight)
        {
            // Flips y as pageHeight - y and swaps the roles of top and bottom; with a page height
            // of 800, a box spanning y 100 to 300 maps to 500 to 700.
            return PdfRectangle.FromLTRB(box.Left, pageHeight - box.Top, box.Right, pageHeight - box.Bottom);
        }

        public static PdfBoxImpl FromPageRectangle(PdfRectangle rectangle, double pageHeight)
        {
            // Reverse of ToPageRectangle; the constructor sorts the flipped values again, so the
            // result is normalized whatever their order.
            return new PdfBoxImpl(rectangle.Left, pageHeight - rectangle.Bottom, rectangle.Right, pageHeight - rectangle.Top);
        }

        public override string ToString()
        {
            // Formats with the current culture, so the decimal separator follows the thread's
            // settings.
            return string.Format(
                CultureInfo.CurrentCulture,
                "{{Left={0}, Bottom={1}, Right={2}, Top={3}}}",
                m_left,
                m_bottom,
                m_right,
                m_top);
        }
    }
}
