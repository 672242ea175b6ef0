/*
 * Marks a field with a physical width and height in millimeters or inches and turns them into
 * whole pixel counts at 72 per inch, rounded to nearest; the unit is checked once in the
 * constructor, so the getters only ever see those two units.
 */
using System;

namespace BitMiracle.Quaralix
{
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class SizeAttribute : Attribute
    {
        private double m_width;
        private double m_height;
        private SizeUnit m_unit;

        public SizeAttribute(SizeUnit unit, double width, double height)
        {
            // Any other unit value, such as one cast from an integer, is refused here.
            if (unit != SizeUnit.Millimeter && unit != SizeUnit.Inch)
                throw new ArgumentException("Only millimeters and inches are supported.");

            m_unit = unit;
            m_width = width;
            m_height = height;
        }

        public SizeUnit Unit { get { return m_unit; } }

        public int PixelWidth
        {
            get
            {
                double mm;
                if (m_unit == SizeUnit.Millimeter)
                    mm = m_width;
                else if (m_unit == SizeUnit.Inch)
                    mm = m_width * 25.4;
                else
                    throw new InvalidOperationException();

                // Inches are first taken to millimeters, so 8.5 in becomes 215.9 mm and 215.9 * 72
                // / 25.4 = 612; 210 mm gives 595.27, and adding 0.5 before truncation rounds that
                // to 595.
                return (int)(mm * 72.0 / 25.4 + 0.5);
            }
        }

        public int PixelHeight
        {
            get
            {
                double mm;
                if (m_unit == SizeUnit.Millimeter)
                    mm = m_height;
                else if (m_unit == SizeUnit.Inch)
                    mm = m_height * 25.4;
                else
                    throw new InvalidOperationException();

                return (int)(mm * 72.0 / 25.4 + 0.5);
            }
        }
    }

    /// <summary>
    /// The units a <see cref="SizeAttribute"/> takes its width and height in.
    /// </summary>
    internal enum SizeUnit
    {
        Millimeter,
        Inch
    }
}
