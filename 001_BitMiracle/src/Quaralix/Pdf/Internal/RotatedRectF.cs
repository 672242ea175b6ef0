/*
 * Holds an axis-aligned rectangle given by its bottom-left corner and size, together with a
 * rotation angle and a required color.
 */
using BitMiracle.Quaralix.Pdf.Internal.Colors;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal class RotatedRectF
    {
        private double m_left;
        private double m_bottom;
        private double m_width;
        private double m_height;
        private double m_rotateAngle;
        private ColorImpl m_color;

        public RotatedRectF(double left, double bottom, double width, double height, double rotateAngle, ColorImpl color)
        {
            if (color == null)
                throw new System.ArgumentNullException("color");

            m_left = left;
            m_bottom = bottom;
            m_width = width;
            m_height = height;
            m_rotateAngle = rotateAngle;
            m_color = color;
        }

        public double Left
        {
            get { return m_left; }
        }

        public double Top
        {
            // For example, bottom 20 with height 40 gives a top of 60.
            get { return m_bottom + m_height; }
        }

        public double Angle
        {
            get { return m_rotateAngle; }
        }

        public ColorImpl Color
        {
            get { return m_color; }
        }

        public PdfRectangle ToRect()
        {
            // Builds the rectangle from its top edge with a negated height; with left 10, bottom
            // 20, width 30 and height 40, this gives (10, 60, 30, -40). The angle and color are
            // not included.
            return new PdfRectangle(Left, Top, m_width, -m_height);
        }
    }
}
