/*
 * Tests whether a point lies near a line segment, for hit testing such as clicks. It does this by
 * moving the segment's start to the origin and rotating the point so that the segment lies on the
 * x axis. Helpers give the squared or plain distance between WPF points or raw coordinates.
 */
using System;
using System.Windows;

namespace ValneVio.Mathematics
{

    /// <summary>
    /// WPFそのものじゃなく、WPFのPointに対する演算
    /// </summary>
    public static class WPFDistances
    {

        /// <summary>
        /// 線分までの距離を計算。クリック判定などに使う。
        /// </summary>
        /// <param name="ax"></param>
        /// <param name="ay"></param>
        /// <param name="bx"></param>
        /// <param name="by"></param>
        /// <param name="ptx"></param>
        /// <param name="pty"></param>
        /// <param name="maxDist">考慮する最大距離。デザインなどにあわせて決める。</param>
        /// <param name="dist">点と直線との距離。線分が短すぎる場合は点aとの距離。</param>
        public static bool IsPtCloseFromLineSegment(double ax, double ay, double bx, double by, double ptx, double pty, double maxDist, out double dist)
        {

            // A segment shorter than 1 (squared length below 1) is treated as the single point a,
            // so no direction is taken from a nearly zero vector.
            if (SquarePtDistance(ax, ay, bx, by) < 1)
            {
                dist = Math.Sqrt(SquarePtDistance(ax, ay, ptx, pty));
                return dist < maxDist;
            }
            else
            {
                //ax<=bxになるように端点を入れ替える。
                if (ax > bx)
                {
                    double temp = ax;
                    ax = bx;
                    bx = temp;
                    temp = ay;
                    ay = by;
                    by = temp;
                }
            }
            // The angle's sign follows the y direction from a to b, and its inverse rotation is
            // applied to the point below.
            double rotatedAngle = Vectors.VectorAngleInRad(bx - ax, by - ay, 1, 0);
            if (ay > by)
            {
                rotatedAngle = -rotatedAngle;
            }
            //点の回転だから原点を移動してから回転する。
            double rx = ptx - ax, ry = pty - ay;

            //line回転の逆回転
            Vectors.Rotate(ref rx, ref ry, Math.Cos(-rotatedAngle), Math.Sin(-rotatedAngle));

            //回転後は線分がx軸上にあるので、y座標の絶対値が直線との距離。
            dist = Math.Abs(ry);
            double lineLen = Vectors.VectorSize(bx - ax, by - ay);
            // The accepted region is a rectangle: within maxDist of the line and up to maxDist
            // past either end along it, while dist stays the perpendicular distance. Example with
            // a segment already on the x axis, a=(0,0), b=(10,0), pt=(12,1), maxDist=3: rx=12 and
            // ry=1, so dist=1, and 1 < 3 and 12 < 13 give true.
            return dist < maxDist && -maxDist < rx && rx < lineLen + maxDist;
        }

        /// <summary>
        /// 点と点の距離、二乗してないです
        /// </summary>
        public static double PtDistance(Point p1, Point p2)
        {
            return Math.Sqrt(SquarePtDistance(p1, p2));
        }

        /// <summary>
        /// 点と点の距離、2乗しています
        /// </summary>
        public static double SquarePtDistance(Point p1, Point p2)
        {
            return SquarePtDistance(p1.X, p1.Y, p2.X, p2.Y);
        }

        /// <summary>
        /// 点と点の距離、2乗してます
        /// </summary>
        public static double SquarePtDistance(double ax, double ay, double bx, double by)
        {
            // Sums the squared differences; PtDistance takes the root, and callers can compare
            // squared values without one.
            return Math.Pow(ax - bx, 2) + Math.Pow(ay - by, 2);
        }



    }
}
