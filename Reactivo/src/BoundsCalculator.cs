/*
 * Computes the axis-aligned bounding rectangle of a shape's strokes. The shape overload hands its
 * strokes to the list overload, which unions the rectangle of each stroke. The per-stroke overload
 * walks consecutive point pairs: it uses the main points for linear segments and a De Casteljau
 * linearisation for curved ones. A null result means there were no points to measure.
 */
using System.Collections.Generic;
using System.Windows;
using ValneVio.Mathematics;
using ValneVio.WPF;


static class BoundsCalculator
{
    public static Rect? GetBounds(Curve shape, double bezierLinearizationThreshold)
    {
        return GetBounds(shape.GetStrokes(), bezierLinearizationThreshold);
    }

    /// <summary>
    /// Strokes without bounds are skipped, the first valid rectangle seeds the edges, and later
    /// ones are folded in. Example: strokes spanning (0,0)-(2,1) and (1,-1)-(3,0) give left 0,
    /// right 3, top -1 and bottom 1, so the result is Rect(0, -1, 3, 2).
    /// </summary>
    public static Rect? GetBounds(List<BezierCurve> device_lines, double bezierLinearizationThreshold)
    {
        double left = 0;
        double right = 0;
        double top = 0;
        double bottom = 0;
        bool isRectInited = false;
        foreach (BezierCurve polyline in device_lines)
        {
            Rect? polyline_rect = GetBounds(polyline, bezierLinearizationThreshold);
            if (!polyline_rect.HasValue)
            {
                continue;
            }
            if (!isRectInited)
            {
                left = polyline_rect.Value.Left;
                right = polyline_rect.Value.Right;
                top = polyline_rect.Value.Top;
                bottom = polyline_rect.Value.Bottom;
                isRectInited = true;
                continue;
            }
            MathUtils.SetToMin(ref left, polyline_rect.Value.Left);
            MathUtils.SetToMax(ref right, polyline_rect.Value.Right);
            MathUtils.SetToMin(ref top, polyline_rect.Value.Top);
            MathUtils.SetToMax(ref bottom, polyline_rect.Value.Bottom);
        }
        if (!isRectInited)
        {
            return null;
        }

        return new Rect(x: left, y: top, width: right - left, height: bottom - top);
    }

    public static Rect? GetBounds(BezierCurve polyline, double bezierLinearizationThreshold)
    {
        if (polyline == null || polyline.GetPointCount() == 0)
        {
            return null;
        }

        // Seeding from the first point means that a one-point stroke, which the pair loop below
        // never visits, still yields bounds at that point.
        double pline_min_x = polyline.GetPoints()[0].GetMainX();
        double pline_max_x = polyline.GetPoints()[0].GetMainX();
        double pline_min_y = polyline.GetPoints()[0].GetMainY();
        double pline_max_y = polyline.GetPoints()[0].GetMainY();

        for (int pointIndex = 0; pointIndex < polyline.GetPoints().Count - 1; pointIndex++)
        {
            LedLine p1 = polyline.GetPoints()[pointIndex];
            LedLine p2 = polyline.GetPoints()[pointIndex + 1];
            // Whether a segment is linear is decided only by the line type of its starting point.
            if (p1.GetLineType() == LedLine.LineCurve.Linear)
            {
                findPointsRange(p1.GetMainX(), ref pline_min_x, ref pline_max_x);
                findPointsRange(p2.GetMainX(), ref pline_min_x, ref pline_max_x);
                findPointsRange(p1.GetMainY(), ref pline_min_y, ref pline_max_y);
                findPointsRange(p2.GetMainY(), ref pline_min_y, ref pline_max_y);
                continue;
            }
            // Linearize the curve to find the extreme points
            List<Point> list;
            // The curve uses p1's outgoing handle and p2's incoming handle as control points. The
            // threshold sets how finely the curve is split, so bulges that reach past the end
            // points are included in the bounds.
            Bezier.WPFBezier4DeCasteljau(p1.GetMainPoint(), p1.GetRightPoint(), p2.GetLeftPoint(), p2.GetMainPoint(), bezierLinearizationThreshold, out list);
            list.ForEach(point =>
            {
                findPointsRange(point.X, ref pline_min_x, ref pline_max_x);
                findPointsRange(point.Y, ref pline_min_y, ref pline_max_y);
            });
        }

        return WPFUtils.PointsToRect(new Point(pline_min_x, pline_min_y), new Point(pline_max_x, pline_max_y));
    }

    /// <summary>
    /// The two tests run independently, so a value can extend either end of the range.
    /// </summary>
    private static void findPointsRange(double pos, ref double curr_min, ref double curr_max)
    {
        if (pos < curr_min)
        {
            curr_min = pos;
        }

        if (pos > curr_max)
        {
            curr_max = pos;
        }
    }
}
