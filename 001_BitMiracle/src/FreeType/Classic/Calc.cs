/*
 * Fixed-point arithmetic helpers: 16.16 multiply, divide, rounding and square root, 26.6 pixel
 * rounding, padding to multiples, and conversions to and from floating point. Also here are corner
 * tests on direction vectors and 2x2 matrix and vector transforms built on FT_MulFix, FT_DivFix
 * and FT_MulDiv. The signed multiply and divide routines strip the signs, work on magnitudes in
 * 64-bit intermediates, and then put the sign back, so rounding is symmetric about zero. The
 * matrix routines change their argument in place, and given null they do nothing or return an
 * error code.
 */
using System;

using BitMiracle.FreeType.Classic.Internal;
using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic
{
    internal static class Calc
    {
        /// <summary>
        /// Bit-by-bit square root. Each of the 24 passes brings in the next two bits of x, then
        /// zeros once x is used up, and decides one result bit, so the result is sqrt(x * 65536),
        /// again in 16.16. Example: x = 0x40000 (4.0) gives 0x20000 (2.0). Zero or negative x
        /// returns 0.
        /// </summary>
        public static int FT_SqrtFixed(int x)
        {
            uint r = 0;
            if (x > 0)
            {
                uint root = 0;
                uint x1 = (uint) x;
                int count = 24;
                do
                {
                    root = (root << 2) | ((x1 >> 30) & 3);
                    x1 <<= 2;
                    r <<= 1;

                    uint divisor = (r << 1) + 1;
                    if (root >= divisor)
                    {
                        root -= divisor;
                        r++;
                    }
                }
                while (--count != 0);
            }

            return (int)r;
        }
        
        public static int FT_MulDiv(int a, int b, int c)
        {
            int s = 1;
            if (a < 0)
            {
                a = -a;
                s = -1;
            }

            if (b < 0)
            {
                b = -b;
                s = -s;
            }

            if (c < 0)
            {
                c = -c;
                s = -s;
            }

            // Rounds to nearest by adding half the divisor: a = 3, b = 5, c = 4 gives (15 + 2) / 4
            // = 4, where FT_MulDiv_No_Round gives 3. A zero divisor yields 0x7FFFFFFF with the
            // combined sign instead of throwing.
            long d = (c > 0) ? (((long)a * (long)b + (c >> 1)) / c) : 0x7FFFFFFFL;
            int result = (int)d;
            return (s > 0) ? result : -result;
        }

        public static int FT_MulDiv_No_Round(int a, int b, int c)
        {
            int s = 1;
            if (a < 0)
            {
                a = -a;
                s = -1;
            }

            if (b < 0)
            {
                b = -b;
                s = -s;
            }

            if (c < 0)
            {
                c = -c;
                s = -s;
            }

            long d = (c > 0) ? (((long)a * (long)b) / c) : 0x7FFFFFFFL;
            int result = (int)d;
            return (s > 0) ? result : -result;
        }

        public static int FT_MulFix(int a, int b)
        {
            int s = 1;
            if (a < 0)
            {
                a = -a;
                s = -1;
            }

            if (b < 0)
            {
                b = -b;
                s = -s;
            }

            // Adds 0x8000 before dropping the 16 fraction bits, so the product is rounded: 0x18000
            // (1.5) times 0x20000 (2.0) gives 0x30000 (3.0).
            long b1 = ((long)a * (long)b + 0x8000L) >> 16;
            int c = (int)b1;
            return (s > 0) ? c : -c;
        }

        /// <summary>
        /// Divides in 16.16. The dividend is shifted left 16 and half of b is added for rounding,
        /// so 0x30000 / 0x20000 gives 0x18000. Division by zero yields 0x7FFFFFFF with the sign of
        /// a.
        /// </summary>
        public static int FT_DivFix(int a, int b)
        {
            int s = 1;
            if (a < 0)
            {
                a = -a;
                s = -1;
            }

            if (b < 0)
            {
                b = -b;
                s = -s;
            }

            // compute result directly
            uint c = (b != 0) ? (uint)((((long)a << 16) + (b >> 1)) / b) : 0x7fffffff;
            return (int)((s < 0) ? -c : c);
        }

        /// <summary>
        /// Rounds half away from zero to a whole 16.16 value: 0x18000 (1.5) becomes 0x20000, and
        /// -0x18000 becomes -0x20000. Negative inputs are rounded on their magnitude so that the
        /// mask does not floor them.
        /// </summary>
        public static int FT_RoundFix(int a)
        {
            // with default implementation, x >> 16 performs floor(), not round()
            return (a >= 0) ? ((a + 0x8000) & unchecked((int)0xFFFF0000)) : -((-a + 0x8000) & unchecked((int)0xFFFF0000));
        }

        public static int FT_MIN(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static int FT_ABS(int number)
        {
            return Math.Abs(number);
        }

        public static int FT_PAD_ROUND(int x, int n)
        {
            return FT_PAD_FLOOR(x + (n / 2), n);
        }

        /// <summary>
        /// Clears the low bits of x. When n is a power of two, this gives the largest multiple of n
        /// not above x: FT_PAD_FLOOR(13, 8) = 8, FT_PAD_CEIL(13, 8) = 16 and FT_PAD_ROUND(13, 8) =
        /// FT_PAD_FLOOR(17, 8) = 16.
        /// </summary>
        public static int FT_PAD_FLOOR(int x, int n)
        {
            if (n < -Int32.MaxValue)
                throw new ArgumentOutOfRangeException("n", "n must be greater than Int32.MinValue");

            return (int)(x & ~(n - 1));
        }

        public static int FT_PAD_CEIL(int x, int n)
        {
            if (n < -Int32.MaxValue)
                throw new ArgumentOutOfRangeException("n", "n must be greater than Int32.MinValue");

            return FT_PAD_FLOOR((x + (n - 1)), n);
        }

        /// <summary>
        /// A 26.6 value has 64 units per pixel, so masking off the low 6 bits floors it to a whole
        /// pixel. For example, FT_PIX_ROUND(96) = 128 and FT_PIX_CEIL(65) = 128.
        /// </summary>
        public static int FT_PIX_FLOOR(int x)
        {
            return x & ~63;
        }

        public static int FT_PIX_ROUND(int x)
        {
            if (x > 2147483615)
                throw new ArgumentOutOfRangeException("x", "x must be less than or equal to (Int32.MaxValue - 32)");

            return Calc.FT_PIX_FLOOR(x + 32);
        }

        public static int FT_PIX_CEIL(int x)
        {
            if (x > 2147483584)
                throw new ArgumentOutOfRangeException("x", "x must be less than or equal to (Int32.MaxValue - 63)");

            return Calc.FT_PIX_FLOOR(x + 63);
        }

        public static int INT_TO_FIXED(int number)
        {
            return number << 16;
        }

        public static int FIXED_TO_INT(int number)
        {
            return Calc.FT_RoundFix(number) >> 16;
        }

        public static int DoubleToFixed16_16(double number)
        {
            return (int)(number * 65536.0);
        }

        public static double DoubleFromFixed16_16(int number16_16)
        {
            return number16_16 / 65536.0;
        }

        public static int DoubleToFixed26_6(double number)
        {
            return (int)(number * 64.0);
        }

        public static double DoubleFromFixed26_6(int number26_6)
        {
            return number26_6 / 64.0;
        }

        public static float FloatFromFixed26_6(int number26_6)
        {
            return number26_6 / 64.0f;
        }

        /// <summary>
        /// Returns a value whose sign is the sign of the cross product in_x * out_y - in_y * out_x.
        /// When a component is zero, the result is read from a single coordinate. Otherwise the
        /// cross product is formed in 64 bits so it cannot overflow, and is reduced to -1, 0 or 1.
        /// </summary>
        public static int ft_corner_orientation(int in_x, int in_y, int out_x, int out_y)
        {
            if (in_y == 0)
            {
                return (in_x >= 0) ? out_y : -out_y;
            }
            else if (in_x == 0)
            {
                return (in_y >= 0) ? -out_x : out_x;
            }
            else if (out_y == 0)
            {
                return (out_x >= 0) ? -in_y : in_y;
            }
            else if (out_x == 0)
            {
                return (out_y >= 0) ? in_x : -in_x;
            }
            else // hard case
            {
                long delta = (long)in_x * (long)out_y - (long)in_y * (long)out_x;
                return (delta == 0) ? 0 : 1 - 2 * ((delta < 0) ? 1 : 0);
            }
        }

        /// <summary>
        /// Treats a corner as flat when the detour through it, measured with Manhattan lengths, is
        /// under 1/16 of the direct length. Input (10, 0) and output (10, 0) give 10 + 10 - 20 = 0
        /// &lt; 1, so the corner is flat. A reversal to output (-10, 0) gives 20 &lt; 0, so it is
        /// not flat.
        /// </summary>
        public static bool ft_corner_is_flat(int in_x, int in_y, int out_x, int out_y)
        {
            int ax = in_x;
            int ay = in_y;

            if (ax < 0)
                ax = -ax;

            if (ay < 0)
                ay = -ay;

            int d_in = ax + ay;

            ax = out_x;
            if (ax < 0)
                ax = -ax;

            ay = out_y;
            if (ay < 0)
                ay = -ay;

            int d_out = ax + ay;

            ax = out_x + in_x;
            if (ax < 0)
                ax = -ax;

            ay = out_y + in_y;
            if (ay < 0)
                ay = -ay;

            int d_corner = ax + ay;

            return (d_in + d_out - d_corner) < (d_corner >> 4);
        }        

        /// <summary>
        /// Replaces b with a times b. All four entries are computed before any is stored, so
        /// passing the same matrix as both arguments still gives its square.
        /// </summary>
        public static void FT_Matrix_Multiply(FT_Matrix a, FT_Matrix b)
        {
            if (a == null || b == null)
                return;

            int xx = Calc.FT_MulFix(a.XX, b.XX) + Calc.FT_MulFix(a.XY, b.YX);
            int xy = Calc.FT_MulFix(a.XX, b.XY) + Calc.FT_MulFix(a.XY, b.YY);
            int yx = Calc.FT_MulFix(a.YX, b.XX) + Calc.FT_MulFix(a.YY, b.YX);
            int yy = Calc.FT_MulFix(a.YX, b.XY) + Calc.FT_MulFix(a.YY, b.YY);

            b.XX = xx;
            b.XY = xy;
            b.YX = yx;
            b.YY = yy;
        }

        /// <summary>
        /// Inverts in place by dividing the swapped diagonal and the negated off-diagonal entries
        /// by the determinant. XX and YY are saved first because each new diagonal entry needs the
        /// other old one. A zero determinant leaves the matrix unchanged and returns
        /// FT_Err_Invalid_Argument.
        /// </summary>
        public static int FT_Matrix_Invert(FT_Matrix matrix)
        {
            if (matrix == null)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            /* compute discriminant */
            int delta = Calc.FT_MulFix(matrix.XX, matrix.YY) - Calc.FT_MulFix(matrix.XY, matrix.YX);

            if (delta == 0)
                return (int)FT_Error.FT_Err_Invalid_Argument;

            matrix.XY = -Calc.FT_DivFix(matrix.XY, delta);
            matrix.YX = -Calc.FT_DivFix(matrix.YX, delta);

            int xx = matrix.XX;
            int yy = matrix.YY;

            matrix.XX = Calc.FT_DivFix(yy, delta);
            matrix.YY = Calc.FT_DivFix(xx, delta);

            return (int)FT_Error.FT_Err_Ok;
        }

        public static void FT_Matrix_Multiply_Scaled(FT_Matrix a, FT_Matrix b, int scaling)
        {
            if (a == null || b == null)
                return;

            // A scaling of 0x7F00 or more returns with no change. Below that, 65536 * scaling
            // stays within int.
            if (scaling >= 0x7f00)
                return;

            int divider = 65536 * scaling;

            int xx = Calc.FT_MulDiv(a.XX, b.XX, divider) + Calc.FT_MulDiv(a.XY, b.YX, divider);
            int xy = Calc.FT_MulDiv(a.XX, b.XY, divider) + Calc.FT_MulDiv(a.XY, b.YY, divider);
            int yx = Calc.FT_MulDiv(a.YX, b.XX, divider) + Calc.FT_MulDiv(a.YY, b.YX, divider);
            int yy = Calc.FT_MulDiv(a.YX, b.XY, divider) + Calc.FT_MulDiv(a.YY, b.YY, divider);

            b.XX = xx;
            b.XY = xy;
            b.YX = yx;
            b.YY = yy;
        }

        public static void FT_Vector_Transform_Scaled(FT_Vector vector, FT_Matrix matrix, int scaling)
        {
            if (vector == null || matrix == null)
                return;

            if (scaling >= 0x7F00)
                return;

            int divider = 65536 * scaling;

            int xz = Calc.FT_MulDiv(vector.X, matrix.XX, divider) + Calc.FT_MulDiv(vector.Y, matrix.XY, divider);
            int yz = Calc.FT_MulDiv(vector.X, matrix.YX, divider) + Calc.FT_MulDiv(vector.Y, matrix.YY, divider);

            vector.X = xz;
            vector.Y = yz;
        }
    }
}
