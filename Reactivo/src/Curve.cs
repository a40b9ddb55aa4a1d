using ValneVio.Xml;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// A shape made of one or more strokes, saved under the name "Curve".
/// </summary>
public sealed class Curve
{
    [XmlStclSerialized(SaveName = "Curve")]
    private List<BezierCurve> strokes = new List<BezierCurve>();

    /// <summary>
    /// Compares stroke by stroke in order; the same strokes in a different order count as
    /// different.
    /// </summary>
    public static bool AreEqual(Curve b, Curve c)
    {
        if (b.strokes.Count != c.strokes.Count)
        {
            return false;
        }
        for (int d = 0; d < b.strokes.Count; d++)
        {
            if (!BezierCurve.SameShape(b.strokes[d], c.strokes[d]))
            {
                return false;
            }
        }
        return true;
    }

    [IndexerName("arc")]
    public BezierCurve this[int b]
    {
        get
        {
            return strokes[b];
        }
    }

    public List<BezierCurve> GetStrokes()
    {
        return strokes;
    }

    /// <summary>
    /// Sums the sample counts of the strokes, not their control points.
    /// </summary>
    public int CountPoints()
    {
        int b = 0;
        foreach (BezierCurve d in strokes)
        {
            b += d.GetSampleCount();
        }
        return b;
    }

    /// <summary>
    /// Returns the centre of the bounding box of the main points. With no points the extreme seeds
    /// stay unchanged and the result is not a real position.
    /// </summary>
    public Point GetCenter()
    {
        Point e = new Point(double.MaxValue, double.MaxValue);
        Point h = new Point(double.MinValue, double.MinValue);
        foreach (BezierCurve i in strokes)
        {
            foreach (LedLine b in i.GetPoints())
            {
                if (b.GetMainX() < e.X)
                {
                    e.X = b.GetMainX();
                }
                if (b.GetMainY() < e.Y)
                {
                    e.Y = b.GetMainY();
                }
                if (h.X < b.GetMainX())
                {
                    h.X = b.GetMainX();
                }
                if (h.Y < b.GetMainY())
                {
                    h.Y = b.GetMainY();
                }
            }
        }
        return new Point((h.X + e.X) / 2, (h.Y + e.Y) / 2);
    }

    public Curve Clone()
    {
        Curve b = new Curve();
        foreach (BezierCurve d in strokes)
        {
            b.GetStrokes().Add(d.Clone());
        }
        return b;
    }
}
