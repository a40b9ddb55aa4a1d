/*
 * Static 2D vector helpers for System.Drawing points and for WPF Point and Vector: lengths, dot
 * products, angles between vectors, side tests, perpendiculars, projection parameters and
 * rotation. Most overloads convert their arguments and forward to the float or double scalar
 * versions. Each angle overload divides the dot product by the product of the lengths and passes
 * the cosine through MathUtils.PutToRange with bounds -1 and 1. It then returns the Acos in
 * radians, or 0 when the length product is below 0.0001.
 */
using System;
using System.Drawing;
using System.Windows;

namespace ValneVio.Mathematics
{
    public class Vectors
    {
        public Vectors()
        {
        }

        # region Drawing

        public static double VectorSize(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }

        public static float VectorSize(float x, float y)
        {
            return (float)Math.Sqrt(x * x + y * y);
        }

        public static double VectorSize(System.Drawing.Point pt)
        {
            // Goes through the float overload, so the double result has only float precision.
            return VectorSize((float)pt.X, (float)pt.Y);
        }

        public static float VectorSize(PointF pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        public static float VectorSizePointF(PointF pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        public static float DotProduct(float ax, float ay, float bx, float by)
        {
            return ax * bx + ay * by;
        }

        public static double DotProduct(double ax, double ay, double bx, double by)
        {
            return ax * bx + ay * by;
        }

        public static double DotProduct(Vector pt1, Vector pt2)
        {
            return pt1.X * pt2.X + pt1.Y * pt2.Y;
        }

        public static int DotProduct(System.Drawing.Point pt1, System.Drawing.Point pt2)
        {
            return pt1.X * pt2.X + pt1.Y * pt2.Y;
        }

        public static double VectorAngleInRad(int v1x, int v1y, int v2x, int v2y)
        {
            return VectorAngleInRad(new System.Drawing.Point(v1x, v1y), new System.Drawing.Point(v2x, v2y));
        }

        public static double VectorAngleInRad(System.Drawing.Point vec1, System.Drawing.Point vec2)
        {
            var size = VectorSize(vec1) * VectorSize(vec2);
            if (Math.Abs(size) < 0.0001f)
            {
                return 0.0d;
            }

            double cos = DotProduct(vec1, vec2) / size;
            // Math.Acos returns NaN outside -1..1, and rounding can carry the ratio slightly past
            // those bounds for near-parallel vectors.
            MathUtils.PutToRange(ref cos, -1.0d, 1.0d);
            return Math.Acos(cos);
        }

        public static double VectorAngleInRad(float v1x, float v1y, float v2x, float v2y)
        {
            double size = VectorSize(v1x, v1y) * VectorSize(v2x, v2y);
            if (Math.Abs(size) < 0.0001f)
            {
                return 0.0d;
            }

            double cos = DotProduct(v1x, v1y, v2x, v2y) / size;
            MathUtils.PutToRange(ref cos, -1.0d, 1.0d);
            return Math.Acos(cos);
        }

        public static double VectorAngleInRad(double v1x, double v1y, double v2x, double v2y)
        {
            var size = VectorSize(v1x, v1y) * VectorSize(v2x, v2y);
            if (Math.Abs(size) < 0.0001f)
            {
                return 0.0d;
            }

            double cos = DotProduct(v1x, v1y, v2x, v2y) / size;
            MathUtils.PutToRange(ref cos, -1.0d, 1.0d);
            return Math.Acos(cos);
        }

        #endregion

        #region Media

        public static double DotProduct(System.Windows.Point pt1, System.Windows.Point pt2)
        {
            return pt1.X * pt2.X + pt1.Y * pt2.Y;
        }

        public static double VectorSize(System.Windows.Point pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        public static double VectorSize(Vector pt)
        {
            return VectorSize(pt.X, pt.Y);
        }

        public static double VectorAngleInRad(System.Windows.Point vec1, System.Windows.Point vec2)
        {
            // WPF's explicit Point-to-Vector conversion lets this reuse the Vector overload.
            return VectorAngleInRad((Vector)vec1, (Vector)vec2);
        }

        public static double VectorAngleInRad(Vector vec1, Vector vec2)
        {
            double size = VectorSize(vec1) * VectorSize(vec2);
            if (Math.Abs(size) < 0.0001f)
            {
                return 0.0d;
            }

            double cos = DotProduct(vec1, vec2) / size;
            MathUtils.PutToRange(ref cos, -1.0d, 1.0d);
            return Math.Acos(cos);
        }

        #endregion

        public static bool V1IsLeftOfV2(System.Windows.Point v1, System.Windows.Point v2)
        {
            // Tests the sign of the 2D cross product v1.Y * v2.X - v1.X * v2.Y. For v1 = (0, 1)
            // and v2 = (1, 0) it is 1, giving true; parallel vectors give 0 and false.
            double pr = v1.Y * v2.X - v1.X * v2.Y;
            return pr > 0;
        }

        public static bool V1IsLeftOfV2(Vector v1, Vector v2)
        {
            double pr = v1.Y * v2.X - v1.X * v2.Y;
            return pr > 0;
        }

        public static bool V1IsLeftOfV2(float zx, float zy, float vx, float vy)
        {
            float pr = zy * vx - zx * vy;
            return pr > 0;
        }

        public static void MakeOrthogonal(ref float vectorX, ref float vectorY)
        {
            // Starts from the quarter-turn (-y, x). For that vector V1IsLeftOfV2 computes x * x +
            // y * y, which is above 0, so any nonzero finite input is flipped. The result is
            // (vectorY, -vectorX); for example, (1, 0) becomes (0, -1).
            float x = -vectorY;
            float y = vectorX;

            if (V1IsLeftOfV2(x, y, vectorX, vectorY))
            {
                x = -x;
                y = -y;
            }

            vectorX = x;
            vectorY = y;
        }

        /// <summary>
        /// Returns t such that A + t * (B - A) is the foot of the perpendicular from C onto line
        /// AB, so t in 0..1 means the foot lies on the segment. For A (0, 0), B (2, 0), C (1, 5):
        /// (1 * 2 + 5 * 0) / 4 = 0.5. When A equals B it returns -1.
        /// </summary>
        public static float OrthogonalProjectionParam(float ax, float ay, float bx, float by, float cx, float cy)
        {
            // http://wiki.gm.univ-mlv.fr/index.php/TD_4_C%C3%B4nes#Test_dans_le_cercle

            if (ax == bx && ay == by)
            {
                return -1;
            }

            float abx = bx - ax;
            float aby = by - ay;

            return ((cx - ax) * abx + (cy - ay) * aby) / (abx * abx + aby * aby);
        }

        public static float OrthogonalProjectionParam(PointF a, PointF b, PointF c)
        {
            return OrthogonalProjectionParam(a.X, a.Y, b.X, b.Y, c.X, c.Y);
        }

        public static void Rotate(ref float x, ref float y, float cosAngle, float sinAngle)
        {
            // Both results are computed from the old x and y before either is written back, giving
            // the usual rotation by the angle whose cosine and sine are passed in.
            float tx = x * cosAngle - y * sinAngle;
            float ty = x * sinAngle + y * cosAngle;

            x = tx;
            y = ty;
        }

        public static void Rotate(ref double x, ref double y, double cosAngle, double sinAngle)
        {
            double tx = x * cosAngle - y * sinAngle;
            double ty = x * sinAngle + y * cosAngle;

            x = tx;
            y = ty;
        }
    }
}
