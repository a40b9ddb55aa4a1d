using System;
using System.Collections.Generic;
using System.Windows;

namespace ValneVio.WPF
{
    public static class WPFGeometry
    {
        /// <summary>
        /// Basic WPF rectangle rule: may rectangles touch each other?
        /// </summary>
        public static bool AreRectsTouching(Rect r1, Rect r2)
        {
            // The comparisons are strict, so rectangles that only share an edge do not count as
            // touching. For example, one ending at x = 10 and another starting at x = 10 give
            // false.
            if (r1.Left < r2.Right && r1.Right > r2.Left && r1.Top < r2.Bottom && r1.Bottom > r2.Top)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a rectangle that totally encloses two other rectangles.
        /// </summary>
        public static Rect GetBoundingRect(Rect r1, Rect r2)
        {
            // l is a point being the minimum of rect.Left extrema and t is
            // a point being the minimum of top points.
            double l = Math.Min(r1.Left, r2.Left);
            // The result spans from the smallest left and top to the largest right and bottom of
            // the two rectangles. The gap between them is included.
            double r = Math.Max(r1.Right, r2.Right);
            double t = Math.Min(r1.Top, r2.Top);
            double b = Math.Max(r1.Bottom, r2.Bottom);
            return new Rect(l, t, r - l, b - t);
        }

        /// <summary>
        /// Gets a rectangle that totally encloses an array of points.
        /// </summary>
        public static Rect? GetBoundingRect(List<Point> pts)
        {
            // An empty list has no bounds, so null is returned.
            if (pts.Count == 0)
            {
                return null;
            }

            // l is a point being the minimum of rect.Left extrema and t is
            // a point being the minimum of top points.
            double l = pts[0].X;
            double r = pts[0].X;
            double t = pts[0].Y;
            double b = pts[0].Y;
            for (int i = 1; i < pts.Count; i++)
            {
                l = Math.Min(l, pts[i].X);
                r = Math.Max(r, pts[i].X);
                t = Math.Min(t, pts[i].Y);
                b = Math.Max(b, pts[i].Y);
            }
            // A single point gives a zero-size Rect at that point. Points on one line give a zero
            // width or height.
            return new Rect(l, t, r - l, b - t);
        }
    }
}
