/*
 * Static helpers on WPF points: clamping a point into a rectangle and interpolating between two
 * points.
 */
using System.Windows;

namespace ValneVio.WPF
{
    /// <summary>
    /// Math utilities using WPF types.
    /// </summary>
    public class WPFMathUtils
    {
        public WPFMathUtils()
        {
        }

        /// <summary>
        /// Restricts point inside a rectangle.
        /// </summary>
        public static void PutToRect(ref Point pt, Rect rect)
        {
            // Each axis is clamped on its own, so a point above and left of the rectangle lands on
            // its top-left corner.
            if (pt.X < rect.Left)
            {
                pt.X = rect.Left;
            }

            if (pt.X > rect.Right)
            {
                pt.X = rect.Right;
            }

            if (pt.Y < rect.Top)
            {
                pt.Y = rect.Top;
            }

            if (pt.Y > rect.Bottom)
            {
                pt.Y = rect.Bottom;
            }
        }

        public static Point LinearInterpolation(Point p1, Point p2, double t)
        {
            // t = 0 gives p1, t = 1 gives p2; t outside 0..1 extrapolates.
            return new Point(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
        }
    }
}
