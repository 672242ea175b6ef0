/*
 * Fixed-point trigonometry on angles held as 16.16 degrees, where a right angle is 90 << 16.
 * FT_Cos, FT_Sin and FT_Tan rotate a fixed starting vector with ft_trig_pseudo_rotate. FT_Atan2
 * scales its input with ft_trig_prenorm, turns it onto the x axis with ft_trig_pseudo_polarize,
 * and reads back the angle gathered on the way. Both CORDIC loops use only shifts and adds, and
 * the shared arctangent table supplies the angle of each step.
 */
using System;

using BitMiracle.FreeType.Classic.Utilities;

namespace BitMiracle.FreeType.Classic
{
    internal static class Trigon
    {
        public const long FT_ANGLE_PI = FT_ANGLE_PI2 * 2;
        public const long FT_ANGLE_2PI = FT_ANGLE_PI2 * 4;
        public const long FT_ANGLE_PI2 = (90L << 16);
        public const long FT_TRIG_COSCALE = 0x26DD3B6AL;
        private const long FT_TRIG_SCALE = 0x9B74EDA8L;

        private static readonly int[] ft_trig_arctan_table  = new int[FT_TRIG_MAX_ITERS] {
            2949120, 1740967, 919879, 466945, 234379, 117304, 58666, 29335, 
            14668, 7334, 3667, 1833, 917, 458, 229, 115, 57, 29, 14, 7, 4, 2, 1
        };

        private const int FT_TRIG_MAX_ITERS = 23;       /* for CORDIC */

        /// <summary>
        /// Multiplies the magnitude of val by FT_TRIG_SCALE and keeps the top 32 bits of the 64-bit
        /// product, building it from 16-bit halves in 32-bit arithmetic. The sign of val is
        /// restored at the end.
        /// </summary>
        public static int ft_trig_downscale(int val)
        {
            int s = val;
            val = (val >= 0) ? val : -val;

            uint v1 = (uint)val >> 16;
            uint v2 = (uint)(val & 0xFFFF);
            uint k1 = (uint)(FT_TRIG_SCALE >> 16);
            uint k2 = (uint)(FT_TRIG_SCALE & 0xFFFF);

            uint hi = k1 * v1;
            uint lo1 = k1 * v2 + k2 * v1;
            uint lo2 = (k2 * v2) >> 16;
            uint lo3 = Math.Max(lo1, lo2);
            lo1 += lo2;
            hi += lo1 >> 16;

            // The sum lo1 + lo2 wrapped past 2^32 exactly when it came out below the larger
            // addend. That carry is worth 0x10000 once lo1 has been shifted down by 16.
            if (lo1 < lo3)
                hi += 0x10000;

            val = unchecked((int)hi);
            return s >= 0 ? val : -val;
        }

        /* normalize a vector and return the shift that was applied */
        public static int ft_trig_prenorm(FT_Vector vec)
        {
            int sx = vec.X;
            int sy = vec.Y;

            int z = ((sx >= 0) ? sx : -sx) | ((sy >= 0) ? sy : -sy);

            int shift = 0;
            if (z >= 0x10000)
            {
                z >>= 16;
                shift += 16;
            }

            if (z >= 0x100)
            {
                z >>= 8;
                shift += 8;
            }

            if (z >= 0x10)
            {
                z >>= 4;
                shift += 4;
            }

            if (z >= 0x4)
            {
                z >>= 2;
                shift += 2;
            }

            if (z >= 0x2)
            {
                z >>= 1;
                shift += 1;
            }

            // Moves the highest set bit to position 27 and returns the signed shift. For example,
            // (1, 0) is shifted left 27 and 27 is returned, while (1 << 30, 0) is shifted right 3
            // and -3 is returned.
            if (shift <= 27)
            {
                shift = 27 - shift;
                vec.X = sx << shift;
                vec.Y = sy << shift;
            }
            else
            {
                shift -= 27;
                vec.X = sx >> shift;
                vec.Y = sy >> shift;
                shift = -shift;
            }

            return shift;
        }

        public static void ft_trig_pseudo_rotate(FT_Vector vec, int theta)
        {
            int x = vec.X;
            int y = vec.Y;

            // Each half turn is removed by negating the vector, which brings theta into (-90, 90]
            // degrees, within reach of the table steps.
            while (theta <= -FT_ANGLE_PI2)
            {
                x = -x;
                y = -y;
                theta += (int)FT_ANGLE_PI;
            }
            while (theta > FT_ANGLE_PI2)
            {
                x = -x;
                y = -y;
                theta -= (int)FT_ANGLE_PI;
            }
            int i = 0;
            // Each step turns the vector by the table angle for i, in whichever direction drives
            // theta toward zero. Over the run the vector also grows by a fixed factor, so it is
            // scaled as well as rotated.
            do
            {
                int v;
                if (theta < 0)
                {
                    v = x + (y >> i);
                    y = y - (x >> i);
                    x = v;
                    theta += ft_trig_arctan_table[i];
                }
                else
                {
                    v = x - (y >> i);
                    y = y + (x >> i);
                    x = v;
                    theta -= ft_trig_arctan_table[i];
                }
            }
            while (++i < FT_TRIG_MAX_ITERS);

            vec.X = x;
            vec.Y = y;
        }

        public static void ft_trig_pseudo_polarize(FT_Vector vec)
        {
            int theta = 0;
            int x = vec.X;
            int y = vec.Y;

            // A vector pointing left is first flipped through 180 degrees, and theta starts from
            // that half turn with a sign matching y. The loop then only has to cover the right
            // half plane.
            if (x < 0)
            {
                x = -x;
                y = -y;
                theta = (int)FT_ANGLE_PI;
            }

            if (y > 0)
                theta = -theta;

            int i = 0;
            do
            {
                int v;
                if (y > 0)
                {
                    v = x + (y >> i);
                    y = y - (x >> i);
                    x = v;
                    theta += ft_trig_arctan_table[i];
                }
                else
                {
                    v = x - (y >> i);
                    y = y + (x >> i);
                    x = v;
                    theta -= ft_trig_arctan_table[i];
                }
            }
            while (++i < FT_TRIG_MAX_ITERS);

            // Rounds the gathered angle to a multiple of 32 on its magnitude; for example, 45
            // becomes 32 and -45 becomes -32. X is left holding the scaled length, and Y receives
            // the angle.
            if (theta >= 0)
                theta = Calc.FT_PAD_ROUND(theta, 32);
            else
                theta = -Calc.FT_PAD_ROUND(-theta, 32);

            vec.X = x;
            vec.Y = theta;
        }

        public static int FT_Cos(int angle)
        {
            FT_Vector v = new FT_Vector();
            v.X = 0x9B74EDA;
            v.Y = 0;
            ft_trig_pseudo_rotate(v, angle);

            return v.X / 4096;
        }

        public static int FT_Sin(int angle)
        {
            return Trigon.FT_Cos((int)FT_ANGLE_PI2 - angle);
        }

        public static int FT_Tan(int angle)
        {
            FT_Vector v = new FT_Vector();
            v.X = 0x9B74EDA;
            v.Y = 0;
            Trigon.ft_trig_pseudo_rotate(v, angle);

            // The rotation's growth affects X and Y equally, so it cancels in the ratio.
            return Calc.FT_DivFix(v.Y, v.X);
        }

        // This is the main external angle computation function,
        // used by the library and outside programs to compute
        // the arc-tangent of a given vector
        public static int FT_Atan2(int dx, int dy)
        {
            if (dx == 0 && dy == 0)
                return 0;

            FT_Vector v = new FT_Vector();
            v.X = dx;
            v.Y = dy;
            // The returned shift is not needed, because scaling does not change the angle; prenorm
            // only gives the loop enough bits to work with.
            ft_trig_prenorm(v);
            ft_trig_pseudo_polarize(v);

            return v.Y;
        }
        
        /*
        * @Function:
        *   FT_Angle_Diff
        *
        * @Description:
        *   Return the difference between two angles.  The result is always
        *   constrained to the [-PI..PI] interval.
        *
        * @Input:
        *   angle1 ::
        *     First angle.
        *
        *   angle2 ::
        *     Second angle.
        *
        * @Return:
        *   Constrained value of `value2-value1'.
        */
        public static int FT_Angle_Diff(int angle1, int angle2)
        {
            int delta = angle2 - angle1;

            // In C#, % keeps the sign of the dividend, so a negative remainder is raised by a full
            // turn before folding into (-180, 180]. For example, angle1 = 10 and angle2 = 350
            // degrees give 340, which becomes -20.
            delta %= (int)FT_ANGLE_2PI;
            if (delta < 0)
                delta += (int)FT_ANGLE_2PI;

            if (delta > FT_ANGLE_PI)
                delta -= (int)FT_ANGLE_2PI;

            return delta;
        }
    }
}
