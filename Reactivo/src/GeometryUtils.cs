/*
 * Plane geometry helpers for route editing: point rotation, angles, orientation tests,
 * point-in-shape tests, cubic Bezier evaluation and bounds, and Cohen-Sutherland clipping of a
 * segment against a rectangle. Routes are BezierCurve objects whose LedLine vertices each hold a
 * main point, left and right control points, a line type and an LED count. The segment from vertex
 * i to i + 1 uses vertex i's right control point, vertex i + 1's left control point, and vertex
 * i's line type. GetRouteBounds, ReverseRoute and MergeRoutes change these lists in place, and
 * MergeRoutes relies on how ReverseRoute moves per-segment data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Generic geometry functions.
/// </summary>
public sealed partial class GeometryUtils
{
    public GeometryUtils()
    {
    }

    /// <summary>
    /// Rotates about the origin by alpha radians with the standard rotation matrix; (1, 0) with
    /// alpha = PI/2 gives (0, 1), up to rounding.
    /// </summary>
    public static Point RotatePoint(Point p, double alpha)
    {
        return new Point(
            p.X * Math.Cos(alpha) - p.Y * Math.Sin(alpha),
            p.Y * Math.Cos(alpha) + p.X * Math.Sin(alpha));
    }

    public static Point RotatePoint(Vector p, double alpha)
    {
        return new Point(
            p.X * Math.Cos(alpha) - p.Y * Math.Sin(alpha),
            p.Y * Math.Cos(alpha) + p.X * Math.Sin(alpha));
    }

    /// <summary>
    /// Returns the unsigned angle between s and e as vectors from the origin, in 0..PI. The
    /// absolute dot product limits acos to 0..PI/2. The side test against s turned a quarter turn
    /// then picks either that value or PI minus it. Example: s = (1, 0), e = (-1, 1) gives dd =
    /// PI/4, the test is false, and 3*PI/4 is returned; e = (1, 1) returns PI/4.
    /// </summary>
    public static double GetAngle(Point s, Point e)
    {
        double dd;
        // Get the length of each vector.
        double as1 = ShapeHitTest.Magnitude(s);
        double as2 = ShapeHitTest.Magnitude(e);

        // If one has zero length, the angle is zero.
        if (as1 < 1.0e-06f || as2 < 1.0e-06f)
            return 0.0;

        // acos = arc --  wikipedia.org/wiki/Arccos
        // half a circle is only needed
        dd = Math.Acos(Math.Abs(s.X * e.X + s.Y * e.Y) / (as1 * as2));

        // Calculate angle.
        if (IsLeftOf(new Point(-s.Y, s.X), e))
            // angle is in the positive range
            return dd;

        // else
        // the angle is the supplementary -- less than 180 degrees
        return Math.PI - dd;
    }

    /// <summary>
    /// True when the cross product of p1 - p0 and p2 - p0 is strictly positive, so collinear points
    /// give false. p0 = (0, 0), p1 = (1, 0), p2 = (0, 1) gives 1, true; swapping p1 and p2 gives
    /// -1, false.
    /// </summary>
    public static bool IsLeftOf(Point p0, Point p1, Point p2)
    {
        return 0f < ((
            (p1.X - p0.X) * (p2.Y - p0.Y) -
            (p2.X - p0.X) * (p1.Y - p0.Y)));
    }

    /// <summary>
    /// True when point is on the same side of all three edges of triangle p1, p2, p3, in either winding.
    /// </summary>
    public static bool IsInTriangle(Point p1, Point p2, Point p3, Point point)
    {
        return IsLeftOf(point, p1, p2) && IsLeftOf(point, p2, p3) && IsLeftOf(point, p3, p1) ||
            !IsLeftOf(point, p1, p2) && !IsLeftOf(point, p2, p3) && !IsLeftOf(point, p3, p1);
    }

    /// <summary>
    /// Tests point against quad corners[0..3] in both windings; corners needs at least four points.
    /// </summary>
    public static bool IsInQuad(Point[] corners, Point point)
    {
        // check in one orientation
        if (!IsLeftOf(point, corners[0], corners[3]) &&
                IsLeftOf(point, corners[1], corners[2]) &&
                !IsLeftOf(point, corners[1], corners[0]) &&
                IsLeftOf(point, corners[2], corners[3]))
            return true;

        // check in other orientation
        if (!IsLeftOf(point, corners[3], corners[0]) &&
                IsLeftOf(point, corners[2], corners[1]) &&
                !IsLeftOf(point, corners[0], corners[1]) &&
                IsLeftOf(point, corners[3], corners[2]))
            return true;

        return false;
    }

    /// <summary>
    /// Treats p1-p2 and p3-p4 as parametric segments: s is the position along p1-p2 and t the
    /// position along p3-p4, and both must lie in 0..1. n is zero for parallel or collinear
    /// segments, which return false before any division.
    /// </summary>
    private static bool SegmentsIntersect(
        Point p1,
        Point p2,
        Point p3,
        Point p4)
    {
        float s, t;
        float d = (float)(
            (p1.Y - p3.Y) * (p4.X - p3.X) -
            (p1.X - p3.X) * (p4.Y - p3.Y));

        float n = (float)(
            (p2.X - p1.X) * (p4.Y - p3.Y) -
            (p2.Y - p1.Y) * (p4.X - p3.X));

        // check for parallel lines
        if (n == 0)
            return false;

        s = d / n;

        d = (float)(
            (p1.Y - p3.Y) * (p2.X - p1.X) -
            (p1.X - p3.X) * (p2.Y - p1.Y));

        t = d / n;

        if ((s < 0) || (s > 1) || (t < 0) || (t > 1))
            return false;

        return true;
    }

    /// <summary>
    /// Same test as the three-point IsLeftOf with p0 = a, p1 = the origin and p2 = b; GetAngle uses
    /// it to find on which side of a line through the origin e lies.
    /// </summary>
    public static bool IsLeftOf(Point a, Point b)
    {
        return 0f <
            ((0 - a.X) * (b.Y - a.Y) - (b.X - a.X) * (0 - a.Y));
    }

    public static bool IsLeftOf(Point p2, Vector vv)
    {
        return 0f <
            ((0 - p2.X) * (vv.Y - p2.Y) - (vv.X - p2.X) * (0 - p2.Y));
    }

    public static Point CubicBezierPoint(
        double spot,
        Point p0,
        Point p1,
        Point p2,
        Point p3)
    {
        // The Bernstein weights sum to 1: spot = 0 returns p0, spot = 1 returns p3, and spot = 0.5
        // weights the four points 0.125, 0.375, 0.375 and 0.125.
        double sub = 1.0 - spot;

        // Bernstein polynomials
        double b0 = sub * sub * sub,
                b1 = 3.0 * spot * sub * sub,
                b2 = 3.0 * spot * spot * sub,
                b3 = spot * spot * spot;

        return new Point(
            b0 * p0.X + b1 * p1.X + b2 * p2.X + b3 * p3.X,
            b0 * p0.Y + b1 * p1.Y + b2 * p2.Y + b3 * p3.Y);
    }

    public static Rect GetBezierBounds(Point p0, Point p1, Point p2, Point p3)
    {
        double xleft = double.MaxValue,
                ybottom = double.MaxValue,
                xright = double.MinValue,
                ytop = double.MinValue,
                spot;

        // The sampling step depends on the chord length from p0 to p3, not on the control points.
        double length = ShapeHitTest.Distance(p0, p3);

        // no bezier completion for 1 point
        if (length < 1.0e-06f)
            return new Rect(p0.X, p0.Y, 0, 0);

        // The step is at most 0.01 and shrinks for chords shorter than 1. A chord of 10 is sampled
        // at about 99 points; a chord of 0.5 steps by 0.005 and gives about 199. Sampling starts
        // after 0 and stops before 1, so the end points are left out here; GetRouteBounds adds
        // them through ExpandBoundsWithPoint.
        double increment = Math.Min(length * 0.01, 0.01);

        for (spot = increment; spot < 1.0; spot += increment)
        {
            Point point = CubicBezierPoint(spot, p0, p1, p2, p3);

            if (point.X < xleft)
                xleft = point.X;

            if (point.Y < ybottom)
                ybottom = point.Y;

            if (xright < point.X)
                xright = point.X;

            if (ytop < point.Y)
                ytop = point.Y;
        }

        // Built from the smallest and largest sampled coordinates, so Top holds the minimum Y and
        // Bottom the maximum, which is how ExpandBoundsWithSegment reads them.
        return new Rect(xleft, ybottom, xright - xleft, ytop - ybottom);
    }

    public static void ExpandBoundsWithPoint(
        ref double minX,
        ref double maxX,
        ref double minY,
        ref double maxY,
        LedLine dv)
    {
        // vertex can be outside bezier limits
        if (dv.GetMainX() < minX)
            minX = dv.GetMainX();

        if (dv.GetMainY() < minY)
            minY = dv.GetMainY();

        if (maxX < dv.GetMainX())
            maxX = dv.GetMainX();

        if (maxY < dv.GetMainY())
            maxY = dv.GetMainY();
    }

    public static void ExpandBoundsWithSegment(
        ref double minX,
        ref double maxX,
        ref double minY,
        ref double maxY,
        LedLine dv,
        LedLine dv2)
    {
        // Control points are taken in route order: this vertex's main and right points, then the
        // next vertex's left and main points. This is the same cubic that
        // GetBezierPointAndDirection builds.
        Rect bnd = GetBezierBounds(dv.GetMainPoint(), dv.GetRightPoint(), // p0, p1
            dv2.GetLeftPoint(), dv2.GetMainPoint());   // p2, p3

        // take into account the curvy nature of a bezier curve
        if (bnd.Left < minX)
            minX = bnd.Left;

        if (bnd.Top < minY)
            minY = bnd.Top;

        if (maxX < bnd.Right)
            maxX = bnd.Right;

        if (maxY < bnd.Bottom)
            maxY = bnd.Bottom;
    }

    public static Rect GetRouteBounds(BezierCurve cf)
    {
        double minX = double.MaxValue,
                minY = double.MaxValue,
                maxX = double.MinValue,
                maxY = double.MinValue;

        // get the boundary of the shape
        int i;
        // Every vertex is counted first. With no vertices the extremes keep their start values, so
        // at least one point is expected.
        for (i = 0; i < cf.GetPoints().Count; i++)
        {
            ExpandBoundsWithPoint(ref minX, ref maxX, ref minY, ref maxY, cf.GetPoints()[i]);
        }

        // Only segments whose start vertex is Curved add their sampled curve; a linear segment
        // lies between vertices that are already counted.
        for (i = 0; i < cf.GetPoints().Count - 1; i++)
        {
            if (cf.GetPoints()[i].GetLineType() == LedLine.LineCurve.Curved)
            {
                ExpandBoundsWithSegment(ref minX, ref maxX, ref minY, ref maxY,
                    cf.GetPoints()[i], cf.GetPoints()[i + 1]);
            }
        }

        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Reverses the vertex list in place. Each vertex carries the line type and LED count of the
    /// segment that leaves it. After the reversal, vertex i therefore takes these from vertex i +
    /// 1, which the forward loop has not yet changed. Its left and right controls are swapped
    /// because the direction of travel flips. The loop stops before the last vertex, which keeps
    /// its own values.
    /// </summary>
    public static void ReverseRoute(ref BezierCurve cf)
    {
        // reverse the vertex arrangement
        cf.GetPoints().Reverse();

        // rearrange vertexes back into a valid form
        for (int i = 0; i < cf.GetPointCount() - 1; i++)
        {
            cf.GetPoints()[i].SetLineType(cf.GetPoints()[i + 1].GetLineType());

            var swap = cf.GetPoints()[i].GetLeftPoint();
            cf.GetPoints()[i].SetLeftPoint(cf.GetPoints()[i].GetRightPoint());
            cf.GetPoints()[i].SetRightPoint(swap);
            cf.GetPoints()[i].SetLedCount(cf.GetPoints()[i + 1].GetLedCount());
        }
    }

    /// <summary>
    /// Joins e2 onto e1 at the ends nearest psel. It moves e2's vertex objects into e1, drops e2's
    /// joining vertex and removes e2 from routes; e2 is reversed in place when needed. Returns the
    /// index in e1 of the vertex at the joint. Example: both last vertices nearest psel, e1 with 4
    /// vertices and e2 with 3, gives a result of 3 and e1 ends with 6 vertices.
    /// </summary>
    public static int MergeRoutes(List<BezierCurve> routes,
        BezierCurve e1,
        BezierCurve e2,
        Point psel)
    {
        // distance between first vertex and hit point
        bool first = false;
        // first is true when e1 starts nearer psel than it ends, and first2 means the same for e2;
        // equal distances count as the end.
        if (ShapeHitTest.Distance(e1[0], psel) < ShapeHitTest.Distance(e1[e1.GetPointCount() - 1], psel))
            first = true;

        bool first2 = false;
        if (ShapeHitTest.Distance(e2[0], psel) < ShapeHitTest.Distance(e2[e2.GetPointCount() - 1], psel))
            first2 = true;

        int result;

        if (first && first2)
        {
            // Computed before insertion: e2.count - 1 vertices go in front, so e1's old first
            // vertex lands at this index.
            result = e2.GetPointCount() - 1;

            ReverseRoute(ref e2);
            // The reversed e2 ends at its former start, the joining vertex, which starting at
            // count - 2 leaves out; inserting backwards at 0 keeps e2's order.
            for (int i = e2.GetPointCount() - 2; 0 <= i; i--)
                e1.GetPoints().Insert(0, e2.GetPoints()[i]);
        }
        else if (!first && first2)
        {
            result = e1.GetPointCount() - 1;

            for (int i = 1; i < e2.GetPointCount(); i++)
                e1.GetPoints().Add(e2.GetPoints()[i]);
        }
        else if (first && !first2)
        {
            result = e2.GetPointCount() - 1;

            for (int i = e2.GetPointCount() - 2; 0 <= i; i--)
                e1.GetPoints().Insert(0, e2.GetPoints()[i]);
        }
        else
        {
            result = e1.GetPointCount() - 1;

            ReverseRoute(ref e2);
            for (int i = 1; i < e2.GetPointCount(); i++)
                e1.GetPoints().Add(e2.GetPoints()[i]);

            // ReverseRoute left e2's last vertex unswapped, and that vertex is now e1's last, so
            // its controls are swapped here.
            int s = e1.GetPointCount() - 1;
            var swap = e1.GetPoints()[s].GetLeftPoint();
            e1.GetPoints()[s].SetLeftPoint(e1.GetPoints()[s].GetRightPoint());
            e1.GetPoints()[s].SetRightPoint(swap);
        }

        // erase frame b
        routes.Remove(e2);

        ValneVio.SystemUtils.EZLogger.Info(StringTable.Get(1176692244));

        return result;
    }

    //
    // functions for the bezier curve
    //
    public static (Point, Vector) GetPointAndDirection(LedLine dv, LedLine dv2, double u)
    {
        // Linear segments interpolate the main points with u as the plain parameter, and the
        // direction is the full chord vector without normalizing.
        if (dv.GetLineType() == LedLine.LineCurve.Linear)
        {
            Point pt = new Point(
                ValneVio.Mathematics.MathUtils.LinearInterpolation(
                        dv.GetMainX(), dv2.GetMainX(), u),
                ValneVio.Mathematics.MathUtils.LinearInterpolation(
                        dv.GetMainY(), dv2.GetMainY(), u));

            Vector v = dv2.GetMainPoint() - dv.GetMainPoint();
            return (pt, v);
        }

        return GetBezierPointAndDirection(dv, dv2, u);
    }

    public static (Point, Vector) GetBezierPointAndDirection(LedLine dv, LedLine dv2, double u)
    {
        PathFigure figure = new PathFigure();

        figure.StartPoint = dv.GetMainPoint();
        figure.Segments.Add(
            new BezierSegment(
                dv.GetRightPoint(), dv2.GetLeftPoint(), dv2.GetMainPoint(), true));

        PathGeometry pg = new PathGeometry() {
                                            Figures = { figure },
        };

        Point point;
        Point tangent;
        // WPF takes u as a fraction of the path length rather than as the Bezier parameter, so u =
        // 0.5 is the point halfway along the curve.
        pg.GetPointAtFractionLength(u, out point, out tangent);

        return (point, (Vector)tangent);
    }

    /// <summary>
    /// Makes both components equal in size and keeps their signs by raising the smaller magnitude
    /// to the larger. (3, -1) becomes (3, -3) and (5, 0) becomes (5, 5), so the result lies on a
    /// 45-degree diagonal. A zero component counts as positive.
    /// </summary>
    public static Vector SnapVectorToAxis(Vector adjust)
    {
        if (adjust.X < 0)
        {
            if (adjust.Y < 0)
            {
                if (adjust.X < adjust.Y)
                    adjust.Y = adjust.X;
                else
                    adjust.X = adjust.Y;
            }
            else
            {
                if (-adjust.X < adjust.Y)
                    adjust.X = -adjust.Y;
                else
                    adjust.Y = -adjust.X;
            }
        }
        else
        {
            if (adjust.Y < 0)
            {
                if (adjust.X < -adjust.Y)
                    adjust.X = -adjust.Y;
                else
                    adjust.Y = -adjust.X;
            }
            else
            {
                if (adjust.X < adjust.Y)
                    adjust.X = adjust.Y;
                else
                    adjust.Y = adjust.X;
            }
        }

        return adjust;
    }

    //
    // Cohen Sutherland algorithm
    //   https://en.wikipedia.org/wiki/Cohen%E2%80%93Sutherland_algorithm
    //
    public static partial class LineClipper
    {
        /// <summary>
        /// Bottom and Right count as outside: Y equal to bnd.Bottom already gets Down, while Y
        /// equal to bnd.Top is inside. Each axis sets at most one bit.
        /// </summary>
        public static ClipRegionFlags GetOutcode(Rect bnd, Point p)
        {
            ClipRegionFlags result =
                ClipRegionFlags.Inside;

            if (bnd.Bottom <= p.Y)
                result |= ClipRegionFlags.Down;
            else if (p.Y < bnd.Top)
                result |= ClipRegionFlags.Up;

            if (bnd.Right <= p.X)
                result |= ClipRegionFlags.Right;
            else if (p.X < bnd.Left)
                result |= ClipRegionFlags.Left;

            return result;
        }

        /// <summary>
        /// a and b are local copies, so the caller's points stay unchanged; newa and newb are
        /// written only on acceptance, with the clipped end points.
        /// </summary>
        public static bool ClipSegment(ref Point newa, ref Point newb, Point a, Point b, Rect bnd)
        {
            // this shape is way too small
            if (ShapeHitTest.Distance(a, b) < 1.0e-6f)
                return false;

            ClipRegionFlags aa = GetOutcode(bnd, a);
            ClipRegionFlags bb = GetOutcode(bnd, b);
            bool result = false;

            while (true)
            {
                // both endpoints lie within, ok!
                if (aa == ClipRegionFlags.Inside &&
                    bb == ClipRegionFlags.Inside)
                {
                    result = true;
                    break;
                }

                //
                // both endpoints are outside
                // or
                // the line a-b cannot cross the inner rectangle
                // then quit - reject the line
                //
                if ((aa & bb) != 0)
                    break;

                // at least one endpoint is outside the clip rectangle
                // so pick it, we need to work on that end
                ClipRegionFlags pickup =
                    aa != ClipRegionFlags.Inside ? aa : bb;

                // Now find the intersection  ...
                // use formulas y = y0 + slope * (x - x0),
                //               x = x0 + (1 / slope) * (y - y0)
                Point intersection = new Point();

                // The AND test above ensures the other end point lies on the inner side of the
                // chosen edge, so the divisor (b.Y - a.Y) or (b.X - a.X) is never zero.
                if ((pickup & ClipRegionFlags.Down) != 0)
                {
                    // below the clip window
                    intersection.X = a.X +
                            (b.X - a.X) *
                            (bnd.Bottom - a.Y) /
                            (b.Y - a.Y);

                    // Placed one hundredth of the height inside the bottom edge, because
                    // GetOutcode counts Y equal to Bottom as Down; exactly at Bottom the point
                    // would keep its Down bit.
                    intersection.Y = bnd.Bottom - bnd.Height / 100.0;
                }
                else if ((pickup & ClipRegionFlags.Up) != 0)
                {
                    // above the clip window
                    intersection.X = a.X +
                            (b.X - a.X) *
                            (bnd.Top - a.Y) /
                            (b.Y - a.Y);

                    intersection.Y = bnd.Top;
                }
                else if ((pickup & ClipRegionFlags.Right) != 0)
                {
                    // to the right of the clip window
                    intersection.Y = a.Y +
                            (b.Y - a.Y) *
                            (bnd.Right - a.X) /
                            (b.X - a.X);

                    // Same reason for the right edge, which GetOutcode also counts as outside.
                    intersection.X = bnd.Right - bnd.Width / 100.0;
                }
                else if ((pickup & ClipRegionFlags.Left) != 0)
                {
                    // to the left of the clip window
                    intersection.Y = a.Y +
                            (b.Y - a.Y) *
                            (bnd.Left - a.X) /
                            (b.X - a.X);

                    intersection.X = bnd.Left;
                }

                // Now we move outside point to intersection point to
                // clip and get ready for next pass.
                // (change a or b and not both)
                if (pickup == aa)
                {
                    a.X = intersection.X;
                    a.Y = intersection.Y;
                    aa = GetOutcode(bnd, a);
                }
                if (pickup == bb)
                {
                    b.X = intersection.X;
                    b.Y = intersection.Y;
                    bb = GetOutcode(bnd, b);
                }
            }

            if (result)
            {
                // accept
                newa.X = a.X;
                newa.Y = a.Y;
                newb.X = b.X;
                newb.Y = b.Y;
                return true;
            }

            // reject
            return false;
        }
    }

    /// <summary>
    /// Row-major 2x2 matrix: elements holds a, b in the first row and c, d in the second, and
    /// Transform returns (a*x + b*y, c*x + d*y). The parameterless constructor and Identity both
    /// give the identity matrix.
    /// </summary>
    public sealed class Matrix2x2
    {
        public double[] elements = new double[4];

        public Matrix2x2()
        {
            elements[0] = 1.0f;
            elements[1] = 0.0f;

            elements[2] = 0.0f;
            elements[3] = 1.0f;
        }

        public Matrix2x2(double a, double b, double c, double d)
        {
            elements[0] = a;
            elements[1] = b;

            elements[2] = c;
            elements[3] = d;
        }

        public static Matrix2x2 Identity()
        {
            // this is the identity matrix
            return new Matrix2x2(1, 0,
                                 0, 1);
        }

        public Point Transform(Point p)
        {
            return new Point(elements[0] * p.X + elements[1] * p.Y,
                elements[2] * p.X + elements[3] * p.Y);
        }

        public Point Transform(Vector p)
        {
            return new Point(elements[0] * p.X + elements[1] * p.Y,
                elements[2] * p.X + elements[3] * p.Y);
        }
    }
}

/// <summary>
/// Region code of a point against a clip rectangle (Cohen-Sutherland); Inside is no bit set.
/// </summary>
[Flags]
public enum ClipRegionFlags
{
    Inside = 0,
    Left = 1,
    Right = 2,
    /// <summary>
    /// Down and Up follow WPF's downward Y axis: Down is set at or past Rect.Bottom, the larger Y.
    /// </summary>
    Down = 4,
    Up = 8
}
