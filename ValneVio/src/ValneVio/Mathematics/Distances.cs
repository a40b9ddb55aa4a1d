/*
 * Plane geometry helpers in float and double, overloaded for System.Drawing PointF and Point and
 * for WPF Point. They measure the distance from a point to an infinite line or to a segment, test
 * whether a point lies within a tolerance of a segment, and compute squared distances. The point
 * overloads unpack coordinates and forward to the scalar versions. The segment routines rotate the
 * point so that the segment lies along the x axis. The squared distances avoid a square root and
 * are what the Bezier subdivision compares against its squared step size.
 */
using System;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;

namespace ValneVio.Mathematics {
    public class Distances {
        public Distances() {
        }

        // ПРЯМАЯ И ТОЧКА

        /// <summary>
        /// Расстояние точки от неограниченной прямой, заданной 2-мя точками
        /// </summary>
        public static float PtFromLineDistance(PointF p1, PointF p2, PointF p) {
            return PtFromLineDistance(p1.X, p1.Y, p2.X, p2.Y, p.X, p.Y);
        }

        public static double PtFromLineDistance(Point p1, Point p2, Point p) {
            return PtFromLineDistance(p1.X, p1.Y, p2.X, p2.Y, p.X, p.Y);
        }

        /// <summary>
        /// Расстояние точки от неограниченной прямой, заданной 2-мя точками
        /// </summary>
        public static float PtFromLineDistance(PointF p1, PointF p2, float ptx, float pty) {
            return PtFromLineDistance(p1.X, p1.Y, p2.X, p2.Y, ptx, pty);
        }

        /// <summary>
        /// Расстояние точки от неограниченной прямой, заданной 2-мя точками
        /// </summary>
        public static float PtFromLineDistance(float ax, float ay, float bx, float by, float ptx, float pty) {
            // Coincident endpoints define no line, so the distance to that single point is
            // returned instead of dividing by zero below.
            if (ax == bx && ay == by)
                return (float)Math.Sqrt(Math.Pow(ptx - ax, 2) + Math.Pow(pty - ay, 2));
            // The line is built as A·x + B·y + C = 0 with normal (−dy, dx), and |A·px + B·py + C|
            // is divided by |ab|. E.g. a(0,0), b(4,0) and p(1,3) give A = 0, B = 4, C = 0, so the
            // result is |12| / 4 = 3.
            PointF ab = new PointF(bx - ax, by - ay);
            float ab_m = (float)Math.Sqrt(ab.X * ab.X + ab.Y * ab.Y);
            float A = -ab.Y;
            float B = ab.X;
            float C = -(A * ax + B * ay);
            return Math.Abs(A * ptx + B * pty + C) / ab_m;
        }

        public static double PtFromLineDistance(double ax, double ay, double bx, double by, double ptx, double pty) {
            if (ax == bx && ay == by)
                return Math.Sqrt(Math.Pow(ptx - ax, 2) + Math.Pow(pty - ay, 2));
            Point ab = new Point(bx - ax, by - ay);
            double ab_m = (float)Math.Sqrt(ab.X * ab.X + ab.Y * ab.Y);
            double A = -ab.Y;
            double B = ab.X;
            double C = -(A * ax + B * ay);
            return Math.Abs(A * ptx + B * pty + C) / ab_m;
        }

        /// <summary>
        /// Расстояние точки от ограниченной прямой, заданной 2-мя точками
        /// </summary>
        public static double PtFromLineSegmentDistance(Point a, Point b, Point p) {
            return PtFromLineSegmentDistance(a.X, a.Y, b.X, b.Y, p.X, p.Y);
        }
        /// <summary>
        /// Расстояние точки от ограниченной прямой, заданной 2-мя точками
        /// </summary>
        public static double PtFromLineSegmentDistance(double ax, double ay, double bx, double by, double ptx, double pty) {
            if (ax == bx && ay == by)
                return Math.Sqrt(SquarePtDistance(ax, ay, ptx, pty));
            // Endpoints are swapped so that a has the smaller x. This leaves the segment unchanged
            // and makes bx − ax non-negative for the angle step.
            if (ax > bx) {
                double tmp = ax; ax = bx; bx = tmp;
                tmp = ay; ay = by; by = tmp;
            }
            // ang is the angle between ab and the x axis, made negative when a lies above b in y.
            // Rotating p − a by −ang then gives lX as the position along ab and lY as the offset
            // from it.
            double ang = Vectors.VectorAngleInRad(bx - ax, by - ay, 1, 0);
            if (ay > by) ang *= -1;
            double lX = ptx - ax;
            double lY = pty - ay;
            Vectors.Rotate(ref lX, ref lY, Math.Cos(-ang), Math.Sin(-ang));
            double maxLengthX = Vectors.VectorSize(bx - ax, by - ay);
            // If the projection falls between a and b, the offset is the answer; otherwise the
            // nearer endpoint's distance is. E.g. a(0,0), b(10,0) and p(13,4) project past b, so
            // the result is min(√185, 5) = 5.
            if (0 <= lX && lX <= maxLengthX)
                return Math.Abs(lY);
            else
                return Math.Min(Vectors.VectorSize(ptx - ax, pty - ay), Vectors.VectorSize(ptx - bx, pty - by));
        }
        /// <summary>
        /// Принадлежность точки отрезку с точностью maxDist
        /// </summary>
        public static bool IsPtCloseFromLineSegment(PointF a, PointF b, PointF p, float maxDist) {
            float outdist;
            return IsPtCloseFromLineSegment(a.X, a.Y, b.X, b.Y, p.X, p.Y, maxDist, out outdist);
        }

        /// <summary>
        /// Принадлежность точки отрезку с точностью maxDist
        /// </summary>
        public static bool IsPtCloseFromLineSegment(float ax, float ay, float bx, float by, float ptx, float pty, float maxDist) {
            float dist;
            return IsPtCloseFromLineSegment(ax, ay, bx, by, ptx, pty, maxDist, out dist);
        }
        /// <summary>
        /// Принадлежность точки отрезку с точностью maxDist
        /// </summary>
        /// <param name="dist">Расстояние до прямой</param>
        public static bool IsPtCloseFromLineSegment(float ax, float ay, float bx, float by, float ptx, float pty, float maxDist, out float dist) {
            // Endpoints less than 1 unit apart are treated as one point, and dist becomes the
            // distance from a.
            if (SquarePtDistance(ax, ay, bx, by) < 1.0f) {
                dist = (float)Math.Sqrt(SquarePtDistance(ax, ay, ptx, pty));
                return (dist < maxDist);
            }
            if (ax > bx) {
                float tmp = ax; ax = bx; bx = tmp;
                tmp = ay; ay = by; by = tmp;
            }
            float ang = (float)Vectors.VectorAngleInRad(bx - ax, by - ay, 1, 0);
            if (ay > by) ang *= -1;
            float lX = ptx - ax;
            float lY = pty - ay;
            Vectors.Rotate(ref lX, ref lY, (float)Math.Cos(-ang), (float)Math.Sin(-ang));
            float maxLengthX = Vectors.VectorSize(bx - ax, by - ay);
            dist = Math.Abs(lY);
            // The accepted region is a rectangle around the segment, maxDist wide on each side and
            // extended by maxDist past both ends, so corners beyond the ends pass too. E.g.
            // a(0,0), b(10,0), maxDist 3 and p(12,2) give lX = 12 < 13 and dist 2 < 3, so the
            // result is true. dist is the offset from the line through a and b, not from the
            // segment.
            return (dist < maxDist && (-maxDist < lX && lX < maxLengthX + maxDist));
        }

        /// <summary>
        /// Принадлежность точки отрезку с точностью maxDist
        /// </summary>
        public static bool IsPtCloseFromLineSegment(System.Drawing.Point a, System.Drawing.Point b, System.Drawing.Point p, double maxDist) {
            double outdist;
            return IsPtCloseFromLineSegment(a.X, a.Y, b.X, b.Y, p.X, p.Y, maxDist, out outdist);
        }
        /// <summary>
        /// Принадлежность точки отрезку с точностью maxDist
        /// </summary>
        /// <param name="dist">Расстояние до прямой</param>
        public static bool IsPtCloseFromLineSegment(double ax, double ay, double bx, double by, double ptx, double pty, double maxDist, out double dist) {
            // Double twin of the float version above, with the same under-1-unit shortcut and the
            // same rectangle test.
            if (SquarePtDistance(ax, ay, bx, by) < 1.0) {
                dist = (float)Math.Sqrt(SquarePtDistance(ax, ay, ptx, pty));
                return (dist < maxDist);
            }
            if (ax > bx) {
                double tmp = ax; ax = bx; bx = tmp;
                tmp = ay; ay = by; by = tmp;
            }
            double ang = Vectors.VectorAngleInRad(bx - ax, by - ay, 1, 0);
            if (ay > by) ang *= -1;
            double lX = ptx - ax;
            double lY = pty - ay;
            Vectors.Rotate(ref lX, ref lY, (float)Math.Cos(-ang), (float)Math.Sin(-ang));
            double maxLengthX = Vectors.VectorSize(bx - ax, by - ay);
            dist = Math.Abs(lY);
            return (dist < maxDist && (-maxDist < lX && lX < maxLengthX + maxDist));
        }

        // КВАДРАТ РАССТОЯНИЯ

        /// <summary>
        /// Находит квадрат расстояния между точками WPFPoint
        /// </summary>
        public static double WPFSquarePtDistance(Point p1, Point p2) {
            // Routes through the double scalar overload, giving the same value as
            // SquarePtDistance(Point, Point).
            return Distances.SquarePtDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// Находит квадрат расстояния между точками PointF
        /// </summary>
        public static double SquarePtDistance(PointF p1, PointF p2) {
            // PointF coordinates are float, so this resolves to the float overload and its result
            // is widened to double. SquarePointFDistance below does the same.
            return Distances.SquarePtDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static double SquarePointFDistance(PointF p1, PointF p2) {
            return Distances.SquarePtDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static double SquarePtDistance(PointF p, float x, float y) {
            return Distances.SquarePtDistance(p.X, p.Y, x, y);
        }

        /// <summary>
        /// Находит квадрат расстояния между точками A и B
        /// </summary>
        public static float SquarePtDistance(float ax, float ay, float bx, float by) {
            return ((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
        }

        public static double SquarePtDistance(double ax, double ay, double bx, double by) {
            return (Math.Pow(ax - bx, 2) + Math.Pow(ay - by, 2));
        }

        /// <summary>
        /// Находит квадрат расстояния между точками A и B
        /// </summary>
        public static int SquarePtDistance(int ax, int ay, int bx, int by) {
            // Uses integer arithmetic, so sums above int.MaxValue wrap unless the code runs in a
            // checked context.
            return ((ax - bx) * (ax - bx) + (ay - by) * (ay - by));
        }

        /// <summary>
        /// Находит квадрат расстояния между точками A и B
        /// </summary>
        public static double SquarePtDistance(Point p1, Point p2) {
            return (Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }
    }
}
