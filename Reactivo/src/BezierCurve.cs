using System;
using System.Collections.Generic;
using System.Windows;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.Xml;

/// <summary>
/// A curve made of Bezier points
/// </summary>
public sealed class BezierCurve
{
    #region private Fields
    /// <summary>
    /// Number of steps used to measure the length of a Bezier segment
    /// </summary>
    private const int InternalPointsIn4BezierMetricsComputation = 16;
    /// <summary>
    /// Total length of the curve
    /// </summary>
    private double m_TotalLength;
    /// <summary>
    /// Curve shall be used in reverse order on output
    /// </summary>
    [XmlStclSerialized(SaveName = "ReverseOrderOnOutput")]
    private bool mReverseOrderOnOutput = false;
    /// <summary>
    /// ID of the curve
    /// </summary>
    [XmlStclSerialized(SaveName = "CurveID")]
    private uint mID = 0;
    /// <summary>
    /// Length of each segment between two points
    /// </summary>
    private List<double> m_SegmentLengths = new List<double>();
    /// <summary>
    /// Points of the curve
    /// </summary>
    [XmlStclSerialized(SaveName = "BezierPt")]
    private List<LedLine> m_Points = new List<LedLine>();
    #endregion

    #region Constructors
    /// <summary>
    /// Create empty curve
    /// </summary>
    public BezierCurve()
    { }
    /// <summary>
    /// Create empty curve with an ID
    /// </summary>
    /// <param name="f_ID"></param>
    public BezierCurve(uint f_ID)
    {
        mID = f_ID;
    }
    #endregion

    /// <summary>
    /// Compare the geometry of two curves
    /// </summary>
    public static bool SameShape(BezierCurve A, BezierCurve B)
    {
        // Curves with different point counts are never the same shape.
        if (A.m_Points.Count != B.m_Points.Count)
        {
            return false;
        }
        for (int i = 0; i < A.m_Points.Count; i++)
        {
            if (A.m_Points[i].GetMainPoint() != B.m_Points[i].GetMainPoint())
            {
                return false;
            }
            // The last point starts no segment, so its line type and control points are not
            // compared.
            if (i == A.GetPoints().Count - 1)
            {
                break;
            }
            if (A.m_Points[i].GetLineType() != B.m_Points[i].GetLineType())
            {
                return false;
            }
            // Control points only matter for segments that are not linear.
            if (A.m_Points[i].GetLineType() != LedLine.LineCurve.Linear)
            {
                // Compare the control points of the segment
                if (A.m_Points[i].GetRightPoint() != B.m_Points[i].GetRightPoint())
                {
                    return false;
                }
                if (A.m_Points[i + 1].GetLeftPoint() != B.m_Points[i + 1].GetLeftPoint())
                {
                    return false;
                }
            }
        }
        return true;
    }

    internal List<LedLine> GetPoints()
    {
        return m_Points;
    }

    /// <summary>
    /// reverse order output
    /// </summary>
    public bool IsReversed()
    {
        return mReverseOrderOnOutput;
    }

    public void SetReversed(bool value)
    {
        mReverseOrderOnOutput = value;
    }

    internal int GetPointCount()
    {
        return m_Points.Count;
    }

    public LedLine this[int index]
    {
        get
        {
            return m_Points[index];
        }
    }

    public double GetTotalLength()
    {
        return m_TotalLength;
    }

    /// <summary>
    /// Sum of the samples of all segments
    /// </summary>
    public int GetSampleCount()
    {
        int count = 0;
        // The last point starts no segment, so its LED count is not added.
        for (int i = 0; i < m_Points.Count - 1; i++)
        {
            count += m_Points[i].GetLedCount();
        }
        return count;
    }

    /// <summary>
    /// Acquire CurveID
    /// </summary>
    public uint GetOrAssignCurveId()
    {
        // An ID of 0 means none has been assigned yet; once set, the ID is kept.
        if (mID > 0)
        {
            return mID;
        }
        // is new elem: get next local id:
        var tmp = AppServices.GetWorkspace().GetElem<Reactivo.Data.WESettings>();
        mID = tmp.NextCurveID;
        return mID;
    }

    /// <summary>
    /// Recompute segment lengths and total length
    /// </summary>
    public double RecalculateLength()
    {
        // Lengths are cached; GetPointAtFraction relies on this having been called after the
        // points last changed.
        m_SegmentLengths.Clear();
        m_TotalLength = 0;
        // With fewer than two points no segment is added and the total length stays 0.
        for (int i = 0; i < m_Points.Count - 1; i++)
        {
            // linear metrics or curve length
            if (m_Points[i].GetLineType() == LedLine.LineCurve.Linear)
            {
                m_SegmentLengths.Add(Math.Sqrt(Distances.WPFSquarePtDistance(m_Points[i].GetMainPoint(), m_Points[i + 1].GetMainPoint())));
            }
            else
            {
                m_SegmentLengths.Add(Bezier.WPFCount4BezierLength(InternalPointsIn4BezierMetricsComputation, m_Points[i].GetMainPoint(), m_Points[i].GetRightPoint(), m_Points[i + 1].GetLeftPoint(), m_Points[i + 1].GetMainPoint()));
            }
            m_TotalLength += m_SegmentLengths[i];
        }
        return m_TotalLength;
    }

    /// <summary>
    /// Returns a point of the curve according to a given fraction of its length
    /// </summary>
    /// <param name="percentage">Fraction of the length of the curve, limited to 0..1</param>
    /// <param name="point">The point corresponding to the asked fraction</param>
    public bool GetPointAtFraction(float percentage, out Point point)
    {
        // The fraction is clamped first, so out-of-range input gives the start or end point.
        MathUtils.PutToRange(ref percentage, 0.0f, 1.0f);

        if (m_Points.Count == 0)
        {
            point = new Point(0.0, 0.0);
            return false;
        }

        if (m_Points.Count == 1)
        {
            point = m_Points[0].GetMainPoint();
            return true;
        }

        double l = 0;
        double R = percentage * m_TotalLength;
        int i = 0;
        // The loop stops before the last segment, so any leftover length falls into the last
        // segment and t is clamped there.
        for (; i < m_SegmentLengths.Count - 1; i++)
        {
            // stop at the segment that contains the requested length
            if (l + m_SegmentLengths[i] > R)
            {
                break;
            }
            l += m_SegmentLengths[i];
        }

        double t = 0.0;
        // Segments shorter than 1e-4 give t = 0, so the division cannot blow up.
        if (m_SegmentLengths[i] > 9.999999747378752e-05)
        {
            t = (R - l) / m_SegmentLengths[i];
        }
        MathUtils.PutToRange(ref t, 0.0, 1.0);
        if (m_Points[i].GetLineType() == LedLine.LineCurve.Linear)
        {
            point = new Point(m_Points[i].GetMainX() + t * (m_Points[i + 1].GetMainX() - m_Points[i].GetMainX()), m_Points[i].GetMainY() + t * (m_Points[i + 1].GetMainY() - m_Points[i].GetMainY()));
        }
        else
        {
            point = new Point(Bezier.CubicBezier(t, m_Points[i].GetMainPoint().X, m_Points[i].GetRightPoint().X, m_Points[i + 1].GetLeftPoint().X, m_Points[i + 1].GetMainPoint().X),
                Bezier.CubicBezier(t, m_Points[i].GetMainPoint().Y, m_Points[i].GetRightPoint().Y, m_Points[i + 1].GetLeftPoint().Y, m_Points[i + 1].GetMainPoint().Y));
        }
        return true;
    }

    /// <summary>
    /// Reverse the direction of the curve
    /// </summary>
    public void ReverseDirection()
    {
        List<LedLine> converted_point_sets = new EnhancedList<LedLine>();
        // Inserting each clone at index 0 reverses the order without changing the original points.
        m_Points.ForEach(b => converted_point_sets.Insert(0, b.Clone()));
        for (int g = 0; g < m_Points.Count; g++)
        {
            LedLine pA = converted_point_sets[g];

            // Swap left and right control points
            Point PPt = pA.GetLeftPoint();
            pA.SetLeftPoint(pA.GetRightPoint());
            pA.SetRightPoint(PPt);

            // Set type of point to the successor
            if (g == m_Points.Count - 1)
            {
                pA.SetLineType(LedLine.LineCurve.Linear);
            }
            else
            {
                pA.SetLineType(converted_point_sets[g + 1].GetLineType());
            }
        }
        // Segment lengths are cleared but not recomputed, so RecalculateLength must be called
        // before using lengths again.
        m_SegmentLengths.Clear();
        m_Points = converted_point_sets;
    }

    /// <summary>
    /// Deep copy
    /// </summary>
    /// <returns></returns>
    public BezierCurve Clone()
    {
        BezierCurve originalElement = new BezierCurve();
        // Copy all points
        foreach (LedLine currPt in m_Points)
        {
            originalElement.m_Points.Add(currPt.Clone());
        }
        originalElement.mReverseOrderOnOutput = mReverseOrderOnOutput;
        // The clone computes its own lengths from the copied points, so it is ready for
        // GetPointAtFraction.
        originalElement.RecalculateLength();
        originalElement.mID = mID;
        return originalElement;
    }

    #region
    /// <summary>
    /// For printing...
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        return StringTable.hr(1176692474) + m_Points.Count.ToString();
    }
    #endregion
}
