/*
 * Geometry helpers for hit testing curves: distances from a point to another point, a segment or a
 * line, distances to cubic Bezier segments found by sampling them into short straight chords, line
 * intersection, polyline length, nearest-point searches and vector scaling. Curves are measured
 * segment by segment between consecutive main points. A segment is treated as cubic unless its
 * first point's line type is Linear, and then it uses the first point's right handle and the
 * second point's left handle as control points. Distances are in model units; the
 * IsWithinTolerance overloads and DistanceToBezier convert through DrawSettings so they can
 * compare against device-space sizes.
 */
using ValneVio.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

internal static class ShapeHitTest
{
    /// <summary>
    /// Threshold below which segment lengths and vector magnitudes are treated as zero.
    /// </summary>
    private const double Epsilon = 1e-6f;

    public static double DistanceToShape( Curve aItem, Point point)
    {
        // Smallest distance over every stroke of the shape; a shape with no strokes returns
        // double.MaxValue.
        double minDist = double.MaxValue;
        for ( int i = 0; i < aItem.GetStrokes().Count; i++ )
        {
            BezierCurve curve = aItem[i];
            minDist = Math.Min(minDist, ShapeHitTest.DistanceToCurve(curve, point));
        }
        return minDist;
    }


    public static double DistanceToCurve(BezierCurve polyline, Point point)
    {
        // An empty curve is never near anything, and a single point is measured directly;
        // otherwise each consecutive pair is flattened into 64 samples.
        if (polyline.GetPoints().Count == 0 )
        {
            return double.MaxValue;
        }
        if (polyline.GetPoints().Count == 1 )
        {
            return Distance( polyline.GetPoints()[0].GetMainPoint(), point); 
        }
        double minDist = double.MaxValue;
        for (int i = 0; i < polyline.GetPointCount() - 1; i++)
        {
            double dist = DistanceToCurveSegment(point, polyline[i], polyline[i + 1], 64);
            minDist = Math.Min(minDist, dist);
        }
        return minDist;
    }


    /// <summary>
    /// 거리가 가능이하인지 체크한다. 2016.02.09.
    /// </summary>
    public static bool IsWithinTolerance(Point point0, Point point1, DrawSettings drawSettings)
    {
        double d;
        return IsWithinTolerance(point0, point1, drawSettings, out d);
    }


    /// <summary>
    /// 점과 점 사이의 장치 좌표 거리의 제곱을 계산하여 64보다 작으면 가까운 것이다. 2017.11.13.
    /// </summary>
    public static bool IsWithinTolerance(Point point0, Point point1, DrawSettings drawSettings, out double distSq)
    {
        // Squared distance in device units, compared against 64, which is a radius of 8: device
        // offsets (4, 4) give 32 and pass, and (6, 6) give 72 and fail.
        Vector v = point0 - point1;
        distSq = Math.Pow(drawSettings.ToDevice(v.X), 2) + Math.Pow(drawSettings.ToDevice(v.Y), 2);
        return distSq < 64;
    }


    /// <summary>
    /// 점과 점사이의 거리가 배율맞추면 가까운 것인지.
    /// </summary>
    public static bool IsWithinTolerance(Point point0, Point point1, double distSq, DrawSettings drawSettings)
    {
        // Here the third argument acts as a radius in device units, because it is squared before
        // the comparison.
        Vector v = point0 - point1;
        return (Math.Pow(drawSettings.ToDevice(v.X), 2) + Math.Pow(drawSettings.ToDevice(v.Y), 2)) < distSq * distSq;
    }


    /// <summary>
    /// 점와 (0, 0) 사이의 거리를 계산. 2017.10.05.
    /// </summary>
    public static double Magnitude(Point point)
    {
        return ( Math.Sqrt( point.X * point.X + point.Y * point.Y ) );
    }


    /// <summary>
    /// 점과 다른 점의 거리를 구한다. 2017.10.05.
    /// </summary>
    public static double Distance(Point point0, Point point1)
    {
        return (Math.Sqrt((point1.X - point0.X) * (point1.X - point0.X) + (point1.Y - point0.Y) * (point1.Y - point0.Y)));
    }


    /// <summary>
    /// 점과 점 사이의 거리. 2016.12.16.
    /// </summary>
    public static double Distance(LedLine point0, Point point1 )
    {
        return (Math.Sqrt((point1.X - point0.GetMainX()) * (point1.X - point0.GetMainX()) + (point1.Y - point0.GetMainY()) * (point1.Y - point0.GetMainY())));
    }


    /// <summary>
    /// 점과 점 사이의 거리. 2016.12.16.
    /// </summary>
    public static double Distance(LedLine point0, LedLine point1)
    {
        return (Math.Sqrt((point1.GetMainX() - point0.GetMainX()) * (point1.GetMainX() - point0.GetMainX()) + (point1.GetMainY() - point0.GetMainY()) * (point1.GetMainY() - point0.GetMainY())));
    }


    /// <summary>
    /// 두 선이 교차된되는 점을 cross에 저장한다.
    /// 서로 나누어 나누어 지지 않을때 false를 반환한다. 2018.05.14.
    /// </summary>
    public static bool TryIntersectLines(ref Point cross, Point p0, Point p1, Point p2, Point p3)
    {
        // Intersects the infinite lines through p0-p1 and p2-p3, not the segments. The denominator
        // is the cross product of the two directions and is zero for parallel or degenerate lines,
        // in which case cross is left unchanged.
        Vector s10 = p1 - p0;
        Vector s32 = p3 - p2;

        if ((s10.Y * s32.X - s32.Y * s10.X) != 0)
        {
            // s is the parameter along p2 to p3, so the result may lie outside either segment.
            double s = ((s10.X) * (p2.Y - p0.Y) + (s10.Y) * (p0.X - p2.X)) / (s10.Y * s32.X - s32.Y * s10.X);
            cross = new Point(p2.X + s32.X * s, p2.Y + s32.Y * s);

            return (true);
        }

        return false;
    }


    /// <summary>
    /// Polyline의 길이를 구한다.
    /// </summary>
    public static double CurveLength(BezierCurve aItem)
    {
        double retVal = 0;

        // Sums the straight distances between consecutive main points and ignores the Bezier
        // handles; fewer than two points give 0.
        for (int i = 0; i < aItem.GetPointCount() - 1; i++)
        {
            retVal += Distance(aItem.GetPoints()[i], aItem.GetPoints()[i + 1]);
        }

        return retVal;
    }


    /// <summary>
    /// Doesn't include Bezier feature.
    /// </summary>
    public static double DistanceToSegment(Point point, Point segFirst, Point segSecond)
    {
        // vector is the segment direction turned 90 degrees; lines along it through each endpoint
        // bound the strip in which the nearest spot lies inside the segment.
        Point vector = new Point(segFirst.Y - segSecond.Y, segSecond.X - segFirst.X);

        // ベクトル交差判定
        bool isCross = GeometryUtils.IsLeftOf(point, new Point(segFirst.X, segFirst.Y), new Point(segFirst.X + vector.X,
            segFirst.Y + vector.Y));

        // Outside the strip, past one end, the distance is to that endpoint; inside it, the
        // perpendicular height is used.
        if (!isCross) // point - 線分ベクトルで、交差しない場合
        {
            // (segEndK - segStartK) ベクトルを -90度回して線分との交差判定を行う
            if (GeometryUtils.IsLeftOf(point, new Point(segSecond.X, segSecond.Y), new Point(segSecond.X +
                vector.X, segSecond.Y + vector.Y)))
            {
                // 線分長を基に2点を使った三角形の面積から求めた高さを使用
                double length = ShapeHitTest.Distance(segFirst, segSecond);
                // A segment shorter than Epsilon returns 0 here.
                if (length < Epsilon)
                {
                    return (0);
                }
                return Math.Abs((segSecond.X - segFirst.X) * (segFirst.Y - point.Y) - (
                    segFirst.X - point.X) * (segSecond.Y - segFirst.Y)) / length;
            }
            return (ShapeHitTest.Distance(segSecond, point));
        }
        return (ShapeHitTest.Distance(segFirst, point));
    }


    public static double DistanceToLine(Point point, Point segFirst, Point segSecond)
    {
        double len = ShapeHitTest.Distance(segFirst, segSecond);
        if (len < Epsilon)
        {
            return (0);
        }

        // Perpendicular distance to the infinite line, found as twice the triangle area over the
        // base: line (0,0)-(2,0) and point (1,3) give |2·(0-3)| / 2 = 3.
        return Math.Abs((segSecond.X - segFirst.X) * (segFirst.Y - point.Y) - (
            segFirst.X - point.X) * (segSecond.Y - segFirst.Y)) / len;
    }


    public static double SignedDistanceToLine(Point point, Point segFirst, Point segSecond)
    {
        double len = ShapeHitTest.Distance(segFirst, segSecond);
        if (len < Epsilon)
        {
            return (0);
        }

        // Same formula without Abs, so the sign tells the side: for line (0,0)-(2,0), point (1,3)
        // gives -3 and point (1,-3) gives 3.
        return (double)((segSecond.X - segFirst.X) * (double)(segFirst.Y - point.Y) - (
            segFirst.X - point.X) * (double)(segSecond.Y - segFirst.Y) ) / len;
    }


    public static double DistanceToSegment(Point point, LedLine segFirst, LedLine segSecond)
    {
        return (DistanceToSegment(point, new Point(segFirst.GetMainX(), segFirst.GetMainY()), new Point(segSecond.GetMainX(), segSecond.GetMainY())));
    }


    /// <summary>
    /// 베지어 곡선과 선분의 거리.
    /// </summary>
    public static double DistanceToBezier(Point point, LedLine segFirst, LedLine segSecond, DrawSettings drawSettings)
    {
        // The cubic runs from segFirst's main point, through its right handle and segSecond's left
        // handle, to segSecond's main point.
        PathFigure curveFigure = new PathFigure();
        curveFigure.StartPoint = segFirst.GetMainPoint();
        curveFigure.Segments.Add(new BezierSegment(segFirst.GetRightPoint(), segSecond.GetLeftPoint(), segSecond.GetMainPoint(), true));
        PathGeometry pathGeometry = new PathGeometry { Figures = { curveFigure } };

        double length = ShapeHitTest.Distance(segFirst, segSecond);
        // Sampling density follows the zoom: one sample per 10 device pixels of main-point chord
        // length, plus two. For example, length 0.5 and chordLength 0.05 give floor(10) + 2 = 12
        // samples.
        double chordLength = drawSettings.FromDevice(10);
        if (chordLength < Epsilon)
        {
            return 0;
        }
        int subdivisions = (int)Math.Floor(length / chordLength) + 2;
        Point beginPoint = default(Point);
        Point endPoint;
        double tangentFraction = 0;
        double shortestDist = double.MaxValue;
        double dist;
        for (int i = 0; i < subdivisions; i++)
        {
            // Samples are taken at fractions 1/n through n/n of the path length, and each
            // consecutive pair forms a chord that is tested with DistanceToSegment.
            tangentFraction = tangentFraction + (double)(1.0 / subdivisions);
            pathGeometry.GetPointAtFractionLength(tangentFraction, out endPoint, out Point tangentAtEndPoint);
            if (0 < i)
            {
                dist = ShapeHitTest.DistanceToSegment(point, beginPoint, endPoint);
                if (dist < shortestDist)
                {
                    shortestDist = dist;
                }
            }
            beginPoint = endPoint;
        }

        return (shortestDist);
    }


    public static double DistanceToCurveSegment(Point point, LedLine segFirst, LedLine segSecond, int divCnt)
    {
        // 베지어 곡선이 아니면 선분 거리를 그대로 구한다.
        if (segFirst.GetLineType() == LedLine.LineCurve.Linear)
        {
            return (DistanceToSegment(point, segFirst, segSecond));
        }

        // Curved segments are sampled into divCnt points, and the minimum over the divCnt - 1
        // chords is returned.
        List<Point> plist = FlattenBezier(segFirst.GetMainPoint(), segFirst.GetRightPoint(), segSecond.GetLeftPoint(), segSecond.GetMainPoint(), divCnt);
        double dist = double.MaxValue;
        for (int i = 0; i < plist.Count - 1; i++)
        {
            double d = ShapeHitTest.DistanceToSegment(point, plist[i], plist[i + 1]);
            if (dist > d)
            {
                dist = d;
            }
        }
        return (dist);
    }


    /// <summary>
    /// 베지에 곡선의 선형근사식.
    /// </summary>
    public static List<Point> FlattenBezier(Point p0, Point p1, Point p2, Point p3, int divCount )
    {
        List<Point> lineList = new List<Point>();
        for (int n = 0; n < divCount; n++)
        {
            // t runs from 0 to 1 inclusive, so both endpoints are included: divCount 5 gives t =
            // 0, 0.25, 0.5, 0.75, 1.
            double t = (double)n / (double)(divCount - 1);

            lineList.Add( new Point (
                ValneVio.Mathematics.Bezier.CubicBezier(t, p0.X, p1.X, p2.X, p3.X), 
                ValneVio.Mathematics.Bezier.CubicBezier(t, p0.Y, p1.Y, p2.Y, p3.Y)));
        }

        return lineList;
    }


    public static double DistanceToCurvePath( Point point, BezierCurve aItem, DrawSettings drawSettings)
    {
        double shortestDist = double.MaxValue;
        double dist;

        // Like DistanceToCurve, except that curved segments go through DistanceToBezier, whose
        // sample count depends on the zoom rather than being a fixed 64.
        for (int i = 0; i < aItem.GetPointCount() - 1; i++)
        {
            if (aItem[i].GetLineType() == LedLine.LineCurve.Linear)
            {
                dist = ShapeHitTest.DistanceToSegment(point, aItem[i], aItem[i + 1]);
            }
            else
            {
                dist = ShapeHitTest.DistanceToBezier(point, aItem[i], aItem[i + 1], drawSettings);
            }
            if (dist < shortestDist)
            {
                shortestDist = dist;
            }
        }

        return (shortestDist);
    }


    /// <summary>
    /// 가장 가까운 거리의 점을 출력한다. 2018.01.10.
    /// </summary>
    public static Point NearestPoint( Point point, List<Point> pointList )
    {
        // An empty list returns (0, 0); on ties the earliest point wins because the comparison is
        // strict.
        Point retPoint = new Point(0, 0);
        double minDist = double.MaxValue;
        foreach ( Point p in pointList )
        {
            double dist = Distance( p, point );
            if ( dist < minDist )
            {
                minDist = dist;
                retPoint = p;
            }
        }

        return ( retPoint );
    }


    /// <summary>
    /// 가장 가까운 점의 인덱스를 출력한다. 2021.02.03.
    /// </summary>
    public static int IndexOfNearestPoint(Point point, List<Point> pointList)
    {
        // Returns -1 for an empty list; ties keep the lowest index.
        int index = -1;
        double minDist = double.MaxValue;
        for (int i = 0; i < pointList.Count; i++)
        {
            double dist = Distance(pointList[i], point);
            if (dist < minDist)
            {
                minDist = dist;
                index = i;
            }
        }

        return (index);
    }


    /// <summary>
    /// 수많은 점들에서 지정된 거리이내에 포함하는 점들을 찾아 서브셋을 출력한다. 2018.02.28.
    /// </summary>
    public static List<Point> PointsWithin(Point point, double distance, List<Point> pointList)
    {
        List<Point> retPoint = new List<Point>();
        foreach (Point p in pointList)
        {
            double dist = Distance(p, point);
            // The bound is inclusive, and points come back in their original order, duplicates
            // included.
            if (dist <= distance )
            {
                retPoint.Add(p);
            }
        }

        return (retPoint);
    }


    /// <summary>
    /// 벡터의 길이를 far로 맞춘다. 길이가 너무 작으면 그대로 둔다.
    /// </summary>
    public static void Normalize(ref Point v, double far)
    {
        double dist = Magnitude(v);

        // Vectors shorter than Epsilon are left as they are, which avoids dividing by a near-zero
        // length; a negative far reverses the direction.
        if ( dist >= Epsilon )
        {
            v.X *= far/dist;
            v.Y *= far/dist;
        }
    }


    /// <summary>
    /// 벡터의 길이를 far로 맞춘다. 길이가 너무 작으면 그대로 둔다.
    /// </summary>
    public static void Normalize(ref Vector v, double far)
    {
        // Same scaling for Vector, measured through the Point overload of Magnitude.
        double dist = Magnitude((Point)v);

        if ( dist >= Epsilon )
        {
            v.X *= far / dist;
            v.Y *= far / dist;
        }
    }
}
