/*
 * Tests whether a point lies inside a triangle by finding which side of each of the three edges
 * the point is on and requiring the same side for all three.
 */
using System.Windows;

namespace ValneVio.Mathematics
{
    public static class Triangle
    {
        public static bool PointInTriangle(Point pt, Point t1, Point t2, Point t3)
        {
            var d1 = Sign(pt, t1, t2) < 0.0d;
            var d2 = Sign(pt, t2, t3) < 0.0d;
            var d3 = Sign(pt, t3, t1) < 0.0d;

            return ((d1 == d2) && (d2 == d3));
        }

        public static double Sign(Point p1, Point p2, Point p3)
        {
            return (p1.X - p3.X) * (p2.Y - p3.Y) - (p2.X - p3.X) * (p1.Y - p3.Y);
        }
    }
}
