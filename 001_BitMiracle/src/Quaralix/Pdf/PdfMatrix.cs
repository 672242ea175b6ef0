using System;
using System.Globalization;

namespace BitMiracle.Quaralix.Pdf
{
    /// <summary>
    /// A 3x3 affine transformation matrix, of which the six numbers a b c d e f of the PDF
    /// notation are kept: M11 M12 M21 M22 OffsetX OffsetY. Points are row vectors, so a point
    /// (x, y) maps to (x * M11 + y * M21 + OffsetX, x * M12 + y * M22 + OffsetY).
    /// </summary>
    /// <remarks>
    /// The default value of the structure is the identity matrix.
    /// </remarks>
    public partial struct PdfMatrix
    {
        private double m_m11;
        private double m_m12;
        private double m_m21;
        private double m_m22;
        private double m_offsetX;
        private double m_offsetY;

        /// <summary>
        /// False for the default value, whose fields are all zero and which stands for the
        /// identity matrix.
        /// </summary>
        private bool m_set;

        /// <summary>
        /// Creates a matrix from its six numbers a b c d e f.
        /// </summary>
        public PdfMatrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            m_m11 = m11;
            m_m12 = m12;
            m_m21 = m21;
            m_m22 = m22;
            m_offsetX = offsetX;
            m_offsetY = offsetY;
            m_set = true;
        }

        /// <summary>
        /// The matrix that leaves points where they are.
        /// </summary>
        public static PdfMatrix Identity
        {
            get { return new PdfMatrix(1, 0, 0, 1, 0, 0); }
        }

        /// <summary>
        /// The first number (a): the X scale.
        /// </summary>
        public double M11
        {
            get { return m_set ? m_m11 : 1; }
            set { ensureSet(); m_m11 = value; }
        }

        /// <summary>
        /// The second number (b).
        /// </summary>
        public double M12
        {
            get { return m_m12; }
            set { ensureSet(); m_m12 = value; }
        }

        /// <summary>
        /// The third number (c).
        /// </summary>
        public double M21
        {
            get { return m_m21; }
            set { ensureSet(); m_m21 = value; }
        }

        /// <summary>
        /// The fourth number (d): the Y scale.
        /// </summary>
        public double M22
        {
            get { return m_set ? m_m22 : 1; }
            set { ensureSet(); m_m22 = value; }
        }

        /// <summary>
        /// The fifth number (e): the X translation.
        /// </summary>
        public double OffsetX
        {
            get { return m_offsetX; }
            set { ensureSet(); m_offsetX = value; }
        }

        /// <summary>
        /// The sixth number (f): the Y translation.
        /// </summary>
        public double OffsetY
        {
            get { return m_offsetY; }
            set { ensureSet(); m_offsetY = value; }
        }

        /// <summary>
        /// True for the matrix that leaves points where they are.
        /// </summary>
        public bool IsIdentity
        {
            get
            {
                return M11 == 1 && m_m12 == 0 && m_m21 == 0 && M22 == 1 && m_offsetX == 0 && m_offsetY == 0;
            }
        }

        /// <summary>
        /// The determinant of the 2x2 part; zero for a matrix that cannot be inverted.
        /// </summary>
        public double Determinant
        {
            get { return M11 * M22 - m_m12 * m_m21; }
        }

        /// <summary>
        /// Returns first × second: the transformation that applies <paramref name="first"/>, then
        /// <paramref name="second"/>.
        /// </summary>
        public static PdfMatrix Multiply(PdfMatrix first, PdfMatrix second)
        {
            double a11 = first.M11, a12 = first.M12, a21 = first.M21, a22 = first.M22;
            double ax = first.OffsetX, ay = first.OffsetY;
            double b11 = second.M11, b12 = second.M12, b21 = second.M21, b22 = second.M22;

            return new PdfMatrix(
                a11 * b11 + a12 * b21,
                a11 * b12 + a12 * b22,
                a21 * b11 + a22 * b21,
                a21 * b12 + a22 * b22,
                ax * b11 + ay * b21 + second.OffsetX,
                ax * b12 + ay * b22 + second.OffsetY);
        }

        /// <summary>
        /// Returns first × second; see <see cref="Multiply(PdfMatrix, PdfMatrix)"/>.
        /// </summary>
        public static PdfMatrix operator *(PdfMatrix first, PdfMatrix second)
        {
            return Multiply(first, second);
        }

        /// <summary>
        /// Replaces this matrix with the product of this matrix and <paramref name="matrix"/>
        /// (this one applied first).
        /// </summary>
        public void Multiply(PdfMatrix matrix)
        {
            this = Multiply(this, matrix);
        }

        /// <summary>
        /// Replaces this matrix with its inverse.
        /// </summary>
        /// <exception cref="InvalidOperationException">The matrix cannot be inverted (its
        /// determinant is zero).</exception>
        public void Invert()
        {
            double det = Determinant;
            if (det == 0 || double.IsNaN(det) || double.IsInfinity(det))
                throw new InvalidOperationException("The matrix cannot be inverted.");

            double m11 = M11, m12 = m_m12, m21 = m_m21, m22 = M22;
            double dx = m_offsetX, dy = m_offsetY;

            this = new PdfMatrix(
                m22 / det,
                -m12 / det,
                -m21 / det,
                m11 / det,
                (m21 * dy - m22 * dx) / det,
                (m12 * dx - m11 * dy) / det);
        }

        /// <summary>
        /// Maps the point through the matrix.
        /// </summary>
        public PdfPoint Transform(double x, double y)
        {
            return new PdfPoint(
                x * M11 + y * m_m21 + m_offsetX,
                x * m_m12 + y * M22 + m_offsetY);
        }

        /// <summary>
        /// Maps the point through the matrix.
        /// </summary>
        public PdfPoint Transform(PdfPoint point)
        {
            return Transform(point.X, point.Y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PdfMatrix))
                return false;

            PdfMatrix other = (PdfMatrix)obj;
            return M11 == other.M11 && M12 == other.M12 && M21 == other.M21 && M22 == other.M22 &&
                   OffsetX == other.OffsetX && OffsetY == other.OffsetY;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + M11.GetHashCode();
                hash = hash * 23 + M12.GetHashCode();
                hash = hash * 23 + M21.GetHashCode();
                hash = hash * 23 + M22.GetHashCode();
                hash = hash * 23 + OffsetX.GetHashCode();
                return hash * 23 + OffsetY.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{{M11={0}, M12={1}, M21={2}, M22={3}, OffsetX={4}, OffsetY={5}}}",
                M11, M12, M21, M22, OffsetX, OffsetY);
        }

        private void ensureSet()
        {
            if (m_set)
                return;

            m_m11 = 1;
            m_m22 = 1;
            m_set = true;
        }
    }
}
