/*
 * Finds where two infinite lines, each given by two points, cross, using the determinant form of
 * the two-line intersection. Near-parallel lines, whose determinant is below 0.0001 in size,
 * return false and leave x and y at 0.
 */
using System;

namespace ValneVio.Mathematics
{
    public static class Lines
    {
        public static bool GetLinesIntersection(float x1, float y1, float x2, float y2, //line 1
                                  float x3, float y3, float x4, float y4, //line 2
                                  out float x, out float y)
        {
            x = 0;
            y = 0;

            float div = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);

            if ((Math.Abs(div) < 0.0001f)) return false;  // parallel

            x = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / div;
            y = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / div;
            return true;
        }
    }
}
