/*
 * Holds a shape as an ordered list of Bezier strokes and offers equality, indexed access, point
 * counting, a bounding-box center and cloning. GetStrokes hands out the live list, so callers such
 * as the renderer and the rotate tool change this curve directly when they edit it.
 */
using ValneVio.Xml;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public sealed class Curve
{
    [XmlStclSerialized(SaveName = "Curve")]
    private List<BezierCurve> strokes = new List<BezierCurve>();

    /// <summary>
    /// Two curves are equal only when they have the same number of strokes and each pair at the
    /// same index passes BezierCurve.SameShape, so the same strokes in another order do not match.
    /// </summary>
    public static bool AreEqual(Curve first, Curve second)
    {
        if (first.strokes.Count != second.strokes.Count)
        {
            return false;
        }
        for (int i = 0; i < first.strokes.Count; i++)
        {
            if (!BezierCurve.SameShape(first.strokes[i], second.strokes[i]))
            {
                return false;
            }
        }
        return true;
    }

    [IndexerName("arc")]
    public BezierCurve this[int index]
    {
        get
        {
            return strokes[index];
        }
    }

    public List<BezierCurve> GetStrokes()
    {
        return strokes;
    }

    public int CountPoints()
    {
        int count = 0;
        foreach (BezierCurve stroke in strokes)
        {
            count += stroke.GetSampleCount();
        }
        return count;
    }

    /// <summary>
    /// Returns the center of the bounding box of every stroke's main points. With no points at all,
    /// min stays at double.MaxValue and max at double.MinValue, their sums are zero, and the result
    /// is (0, 0).
    /// </summary>
    public Point GetCenter()
    {
        Point min = new Point(double.MaxValue, double.MaxValue);
        Point max = new Point(double.MinValue, double.MinValue);
        foreach (BezierCurve stroke in strokes)
        {
            foreach (LedLine point in stroke.GetPoints())
            {
                if (point.GetMainX() < min.X)
                {
                    min.X = point.GetMainX();
                }
                if (point.GetMainY() < min.Y)
                {
                    min.Y = point.GetMainY();
                }
                if (max.X < point.GetMainX())
                {
                    max.X = point.GetMainX();
                }
                if (max.Y < point.GetMainY())
                {
                    max.Y = point.GetMainY();
                }
            }
        }
        return new Point((max.X + min.X) / 2, (max.Y + min.Y) / 2);
    }

    /// <summary>
    /// The copy gets its own new list filled with each stroke's Clone, so adding or replacing
    /// strokes in the copy leaves this curve's list untouched.
    /// </summary>
    public Curve Clone()
    {
        Curve clone = new Curve();
        foreach (BezierCurve stroke in strokes)
        {
            clone.GetStrokes().Add(stroke.Clone());
        }
        return clone;
    }
}
