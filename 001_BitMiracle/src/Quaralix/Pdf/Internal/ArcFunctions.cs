/*
 * Computes ellipse and arc geometry for an ellipse given by its bounding rectangle, with angles in
 * radians. GetEllipseValues turns the rectangle into a centre and half-axes, and the other helpers
 * build on it. GetPointOnEllipse moves an arbitrary point onto the ellipse. GetStartAndSweepAngles
 * turns two points into a start angle and a signed sweep. The class keeps no state, and its
 * comparisons rely on small epsilon tolerances rather than exact equality.
 */
using System;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal static class ArcFunctions
    {
        /// <summary>
        /// Multiplies by pi/180, so 90 becomes pi/2.
        /// </summary>
        public static double FromDegreeToRadian(double angleDegrees)
        {
            return angleDegrees * Math.PI / 180;
        }

        /// <summary>
        /// Returns the input point when it already lies on the ellipse; otherwise returns the
        /// nearer of the two places where the line through the centre and the point meets the
        /// ellipse. For example, rectangle 0,0,4,2 has centre (2,1), a=2 and b=1; the point (6,1)
        /// gives delta 8/4=2, candidates (0,1) and (4,1), and (4,1) is returned.
        /// </summary>
        public static PdfPoint GetPointOnEllipse(double left, double top, double right, double bottom,
                                              double firstX, double firstY)
        {
            const double eps = 0.001;
            var resPoint = new PdfPoint(firstX, firstY);

            double centerX, centerY, a, b;
            GetEllipseValues(left, top, right, bottom, out centerX, out centerY, out a, out b);

            if (IsEllipseContainsPoint(left, top, right, bottom, firstX, firstY, eps))
            {
                return resPoint; //point is on ellipse
            }

            // A point at the centre defines no direction, so the right end of the horizontal axis
            // is taken.
            bool isHorizontal = Math.Abs(firstX - centerX) < eps && Math.Abs(firstY - centerY) < eps;

            if (isHorizontal)
            {
                resPoint.X = centerX + a;
                resPoint.Y = centerY;
            }
            else
            {
                double x1, x2, y11, y12, y21, y22;
                // When the point is vertically aligned with the centre, the line has no slope, so
                // the top and bottom of the ellipse are the candidates.
                bool isOneLine = Math.Abs(centerX - firstX) < eps;
                if (isOneLine)
                {
                    x1 = centerX;
                    x2 = centerX;
                    GetYForEllipse(left, top, right, bottom, centerX, out y11, out y12);
                }
                else if (Math.Abs(a) < eps && Math.Abs(b) < eps)
                {
                    x1 = x2 = centerX;
                    y11 = y12 = centerY;
                }
                else
                {
                    // Gives the x offset at which the line through the centre meets the ellipse,
                    // found by substituting the line into the ellipse equation.
                    double delta = Math.Abs(b*a*(centerX - firstX));
                    delta /= Math.Sqrt(Math.Pow(b*(centerX - firstX), 2) + Math.Pow(a*(centerY - firstY), 2));

                    x1 = centerX - delta;
                    x2 = centerX + delta;

                    GetLineThrough2Point(x1, centerX, centerY, firstX, firstY, eps, out y11);
                    GetLineThrough2Point(x2, centerX, centerY, firstX, firstY, eps, out y12);
                }

                // Of the two intersections on opposite sides of the centre, the one closer to the
                // original point wins.
                double distance1 = GetDistanceBetweenPoints(firstX, firstY, x1, y11);
                double distance2 = GetDistanceBetweenPoints(firstX, firstY, x2, y12);

                if (distance1 < distance2)
                {
                    resPoint.X = x1;
                    resPoint.Y = y11;
                }
                else
                {
                    resPoint.X = x2;
                    resPoint.Y = y12;
                }
            }

            return resPoint;
        }

        /// <summary>
        /// A sweep under 0.01 is treated as a full turn in the requested direction. The sign is
        /// then forced to match the direction: for start pi/2 and end 0, clockwise keeps -pi/2,
        /// while counterclockwise gives -pi/2+2pi = 3pi/2.
        /// </summary>
        public static void GetStartAndSweepAngles(double left, double top, double right, double bottom,
                                                     double firstX, double firstY, double secondX, double secondY,
                                                     bool clockwise, out double startAngle, out double sweepAngle)
        {
            double centerX = (left + right)/2;
            double centerY = (top + bottom)/2;

            startAngle = GetAngle(centerX, centerY, firstX, firstY);
            double endAngle = GetAngle(centerX, centerY, secondX, secondY);
            sweepAngle = endAngle - startAngle;

            const double absoluteDelta = 0.01;
            if (Math.Abs(sweepAngle) < absoluteDelta)
            {
                sweepAngle = clockwise ? -2*Math.PI : 2*Math.PI;
            }

            if (clockwise && sweepAngle > 0)
            {
                sweepAngle -= 2*Math.PI;
            }

            if (!clockwise && sweepAngle < 0)
            {
                sweepAngle += 2*Math.PI;
            }
        }

        /// <summary>
        /// Returns an angle in [0, 2pi) that grows as Y decreases. With the centre at (0,0): (1,-1)
        /// gives pi/4, (0,-1) gives pi/2, (-1,0) gives pi, (0,1) gives 3pi/2 and (1,1) gives 7pi/4.
        /// When X equals the centre, division by zero yields an infinite Atan argument, which gives
        /// pi/2 or 3pi/2.
        /// </summary>
        public static double GetAngle(double centerX, double centerY, double ellipsePointX, double ellipsePointY)
        {
            double angle;
            if (ellipsePointX > centerX)
            {
                if (ellipsePointY > centerY)
                    angle = 2*Math.PI - Math.Atan((ellipsePointY - centerY)/(ellipsePointX - centerX));
                else
                    angle = Math.Atan((ellipsePointY - centerY)/(centerX - ellipsePointX));
            }
            else
            {
                angle = Math.PI + Math.Atan((ellipsePointY - centerY)/(centerX - ellipsePointX));
            }

            return angle;
        }

        /// <summary>
        /// Solves the ellipse equation for y at the given x. If x lies outside the horizontal
        /// extent, delta becomes negative and Math.Sqrt returns NaN. A near-zero a is treated as a
        /// vertical segment spanning centre plus or minus b.
        /// </summary>
        public static void GetYForEllipse(double left, double top, double right, double bottom, double x, out double y1,
                                          out double y2)
        {
            double centerX, centerY, a, b;
            GetEllipseValues(left, top, right, bottom, out centerX, out centerY, out a, out b);

            double delta = Math.Pow(x - centerX, 2);
            if (Math.Abs(a) < 0.0001)
            {
                y1 = -b + centerY;
                y2 = b + centerY;
            }
            else
            {
                delta /= (a*a);
                delta = 1 - delta;
                delta *= b*b;

                y1 = -Math.Sqrt(delta) + centerY;
                y2 = Math.Sqrt(delta) + centerY;
            }
        }

        public static double GetDistanceBetweenPoints(double firstX, double firstY, double secondX, double secondY)
        {
            double part1 = Math.Pow(firstX - secondX, 2);
            double part2 = Math.Pow(firstY - secondY, 2);

            return Math.Sqrt(part1 + part2);
        }

        /// <summary>
        /// Evaluates the line through the two points at x. For (0,0), (2,2) and x=1, this gives
        /// (-2)/(-2)=1. Returns false with NaN when the two points share an x within eps.
        /// </summary>
        public static bool GetLineThrough2Point(double x, double firstX, double firstY, double secondX, double secondY, double eps,
                                                out double y)
        {
            if (Math.Abs(firstX - secondX) < eps)
            {
                y = double.NaN;
                return false;
            }

            y = x*(firstY - secondY) + secondY*firstX - firstY*secondX;
            y = y / (firstX - secondX);
            return true;
        }

        public static void GetEllipseValues(double left, double top, double right, double bottom, out double centerX,
                                            out double centerY, out double a, out double b)
        {
            centerX = (left + right)/2;
            centerY = (top + bottom)/2;

            //a and b that pow 2 and divide with x and y in standard ellipse equation
            a = centerX - left;
            // The half-axes are negative if the rectangle's edges are given in reverse order;
            // callers compare Math.Abs values or squares.
            b = centerY - top;
        }

        public static bool IsEllipseContainsPoint(double left, double top, double right, double bottom, double pointX,
                                                  double pointY, double eps)
        {
            double centerX, centerY, a, b;
            GetEllipseValues(left, top, right, bottom, out centerX, out centerY, out a, out b);

            // Degenerate ellipses are handled first to avoid dividing by a zero axis. A point
            // ellipse must match the centre, and a flat ellipse is treated as a segment along its
            // one axis.
            if (Math.Abs(a) < eps && Math.Abs(b) < eps)
            {
                return Math.Abs(pointY - centerY) < eps && Math.Abs(pointX - centerX) < eps;
            }

            if (Math.Abs(a) < eps && Math.Abs(b) > eps)
            {
                return (Math.Abs(pointY - centerY) - b <= eps) && Math.Abs(centerX - pointX) < eps;
            }

            if (Math.Abs(b) < eps && Math.Abs(a) > eps)
            {
                return (Math.Abs(pointX - centerX) - a <= eps) && Math.Abs(centerY - pointY) < eps;
            }

            double delta = Math.Pow(pointX - centerX, 2);
            delta /= (a*a);

            double lastVal = Math.Pow(pointY - centerY, 2);
            lastVal /= (b*b);

            if (Math.Abs(delta + lastVal - 1) < eps) //because of double precision (cannot drive to zero)
                return true;

            return false;
        }

        /// <summary>
        /// Adds or subtracts 360 until the integer part is in [0, 360). For example, -30 becomes
        /// 330 and 725 becomes 5. Because the cast truncates toward zero, values between -1 and 0
        /// come back unchanged.
        /// </summary>
        public static double TruncateAngle(double angleDegree)
        {
            double localAngle = angleDegree;

            while ((int)localAngle < 0 || (int)localAngle >= 360)
            {
                int oneOrMinusOne = (int)localAngle > 0 ? 1 : -1;
                localAngle -= oneOrMinusOne*360;
            }

            return localAngle;
        }
    }
}
