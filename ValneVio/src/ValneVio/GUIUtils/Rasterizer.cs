/*
 * Converts a line segment into the integer pixels that Bresenham's algorithm chooses and writes
 * such a pixel list into a bitmap through BitmapPointParser.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ValneVio.GUIUtils
{
    public static class Rasterizer
    {
        /// <summary>
        /// Appends Max(|w|, |h|) + 1 points, both endpoints included, to points without clearing
        /// it. Each step moves along the major axis and sometimes diagonally. For example,
        /// (0,0)-(4,2) yields (0,0), (1,1), (2,1), (3,2), (4,2). A zero-length segment yields one
        /// point.
        /// </summary>
        public static void GetBresenhamPoints(int x, int y, int x2, int y2, List<Point> points)
        {
            int w = x2 - x;
            int h = y2 - y;

            int dx1, dy1, dx2, dy2, longest, shortest, numerator;

            dx1 = dy1 = dx2 = dy2 = 0;

            if (w < 0)
                dx1 = -1;
            else if (w > 0)
                dx1 = 1;
            if (h < 0)
                dy1 = -1;
            else if (h > 0)
                dy1 = 1;

            if (w < 0)
                dx2 = -1;
            else if (w > 0)
                dx2 = 1;

            longest = Math.Abs(w);
            shortest = Math.Abs(h);

            if (longest <= shortest)
            {
                longest = Math.Abs(h);
                shortest = Math.Abs(w);
                if (h < 0)
                    dy2 = -1;
                else if (h > 0)
                    dy2 = 1;
                dx2 = 0;
            }
            // Starting the error at half the major length rounds each minor-axis step to the
            // nearest pixel.
            numerator = longest / 2;

            for (int i = 0; i <= longest; i++)
            {
                points.Add(new Point(x, y));
                numerator += shortest;
                if (numerator >= longest)
                {
                    numerator -= longest;
                    x += dx1;
                    y += dy1;
                }
                else
                {
                    x += dx2;
                    y += dy2;
                }
            }
        }

        public static void DrawPoints(List<Point> points, Bitmap btmp, Color c)
        {
            BitmapPointParser bmpp = new BitmapPointParser();
            bmpp.Init(btmp, true);
            for (int k = 0; k < points.Count; k++)
            {
                bmpp.SetColor(points[k].X, points[k].Y, c);
            }
            bmpp.Close();
        }

    }
}
