using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Controls;
using ValneVio.Mathematics;
using System.Windows.Media.Imaging;

/// <summary>
/// Static renderer for LED strip curves on the 2D canvas: outlines, LED dot strips, direction
/// arrows and per-segment LED counts.
/// </summary>
internal sealed class CurveRenderer
{
    private static BitmapFrame dotBitmap;

    /// <summary>
    /// Draws every shape, then labels each segment of the selected curve with its LED count;
    /// returns early after the shapes when nothing is selected.
    /// </summary>
    public static void DrawCurve(DrawingContext b, ToolContext c)
    {
        CanvasDrawStyles d = c.GetDrawStyle();
        RenderState ep = new RenderState();
        ep.SetDrawingContext(b);
        // Strip thickness follows the tightest LED spacing of all shapes, so every strip is drawn
        // at the same width.
        ep.SetScale(GetMinimumSpacing(c.GetShapes()));
        ep.SetSettings(c.GetDrawStyle());

        // Clamp to one pixel so strips never shrink below a visible width when LEDs are packed
        // very closely.
        if (ep.GetScale() < c.GetDrawStyle().PixelSize)
        {
            ep.SetScale(c.GetDrawStyle().PixelSize);
        }
        foreach (Curve s in c.GetShapes())
        {
            bool w = c.ContainsShape(s);
            Pen ci = w ? c.GetDrawStyle().GetVioletPen() : c.GetDrawStyle().GetSkyBluePen();
            LedLine p = null;
            foreach (BezierCurve i in s.GetStrokes())
            {
                // Joins the end of the previous stroke to the start of this one, showing the order
                // in which strokes of the same shape are wired.
                if (w && p != null)
                {
                    b.DrawLine(d.GetOutlinePen(), p.GetMainPoint(), i.GetPoints()[0].GetMainPoint());
                    DrawArrows(b, p, i.GetPoints()[0], d.GetOutlinePen(), d.GetHandleSize());
                }
                bool y = c.IsCurveSelected(s, i);
                Pen z = y ? d.GetAccentPen() : ci;
                ep.SetSelected(y);
                ep.SetCurve(i);
                ep.SetPen(z);
                DrawSegments(ep);
                if (w)
                {
                    DrawArrows(b, i, z, d.GetHandleSize());
                }
                // Remembered so the next stroke of the same shape can be linked back to this end
                // point.
                p = i.GetPoints().Last();
            }
        }
        BezierCurve o = c.GetSelectedCurve();
        if (o == null)
        {
            return;
        }
        Typeface bg = new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Bold, default(FontStretch));
        CultureInfo by = new CultureInfo("en-US");
        // One label per segment, so a curve with N points gets N-1 labels.
        for (int e = 0; e < o.GetPoints().Count - 1; e++)
        {
            d.ToPixels(8d);
            (Point, Vector) cs = GeometryUtils.GetPointAndDirection(o[e], o[e + 1], 0.5);
            int @as = o[e].GetLedCount();
            if (e == 0)
            {
                // The first segment also counts its starting point; later segments share that
                // point with the previous one, so it is counted only once.
                @as++;
            }
            FormattedText x = new FormattedText(@as.ToString(), by, FlowDirection.LeftToRight, bg, d.GetLargeHandleSize(), d.GetWhiteBrush(), 1d);
            x.TextAlignment = TextAlignment.Center;
            // Shifts the text up by half its baseline so it sits roughly centred on the segment
            // midpoint.
            cs.Item1.Y -= x.Baseline / 2d;
            b.DrawText(x, cs.Item1);
        }
    }

    /// <summary>
    /// Returns the smallest distance between neighbouring LEDs over all segments, capped at 0.02.
    /// Example: 10 LEDs over a length of 0.09 gives 0.09 / 9 = 0.01.
    /// </summary>
    private static double GetMinimumSpacing(List<Curve> b)
    {
        int c;
        double d = 0.02d;
        foreach (Curve w in b)
        {
            foreach (BezierCurve e in w.GetStrokes())
            {
                for (c = 0; c < e.GetPoints().Count - 1; c++)
                {
                    LedLine h = e.GetPoints()[c];
                    // Segments with fewer than two LEDs have no gap between LEDs and would divide
                    // by zero below.
                    if (h.GetLedCount() >= 2)
                    {
                        Vector i = e.GetPoints()[c + 1].GetMainPoint() - h.GetMainPoint();
                        double o = Vectors.VectorSize(i);
                        // Skips near-zero-length segments so they cannot force the spacing down to
                        // zero.
                        if (!(o < 0.0001f))
                        {
                            o /= h.GetLedCount() - 1;
                            if (o < d)
                            {
                                d = o;
                            }
                        }
                    }
                }
            }
        }
        return d;
    }

    /// <summary>
    /// Draws one stroke: nothing when empty, a small square for a single point, otherwise the LED
    /// strip with its straight segments on top.
    /// </summary>
    private static void DrawSegments(RenderState b)
    {
        if (b.GetCurve().GetPoints().Count == 0)
        {
            return;
        }
        if (b.GetCurve().GetPoints().Count == 1)
        {
            Point c = b.GetCurve().GetPoints()[0].GetMainPoint();
            b.GetDrawingContext().DrawRectangle(null, b.GetPen(), new Rect(c.X - b.GetPixelSize(), c.Y - b.GetPixelSize(), 3 * b.GetPixelSize(), 3 * b.GetPixelSize()));
            return;
        }
        DrawLedStrips(b);
        for (int d = 0; d < b.GetCurve().GetPoints().Count - 1; d++)
        {
            DrawSegment(b, d);
        }
    }

    public static void DrawEndpointMarkers(DrawingContext b, BezierCurve c, Pen d, double e)
    {
        if (c.GetPoints().Count == 0)
        {
            return;
        }
        Point h = c.GetPoints()[0].GetMainPoint();
        b.DrawRectangle(null, d, new Rect(h.X - e, h.Y - e, 3 * e, 3 * e));
        h = c.GetPoints().Last().GetMainPoint();
        b.DrawRectangle(null, d, new Rect(h.X - e, h.Y - e, 3 * e, 3 * e));
    }

    private static void DrawSegment(RenderState b, int c)
    {
        LedLine d = b.GetCurve()[c];
        LedLine e = b.GetCurve()[c + 1];
        // Only straight segments get an outline here; other line types show only their LED strip.
        if (d.GetLineType() == LedLine.LineCurve.Linear)
        {
            b.GetDrawingContext().DrawLine(b.GetPen(), d.GetMainPoint(), e.GetMainPoint());
        }
    }

    /// <summary>
    /// Draws each segment as a rotated band: first all shadows, then all dot fills, so no shadow
    /// covers a neighbouring segment's dots.
    /// </summary>
    private static void DrawLedStrips(RenderState b)
    {
        int d;
        LedLine e;
        List<(Rect, int, Point, double)> i = new List<(Rect, int, Point, double)>();
        for (d = 0; d < b.GetCurve().GetPointCount() - 1; d++)
        {
            e = b.GetCurve()[d];
            Vector y = b.GetCurve()[d + 1].GetMainPoint() - e.GetMainPoint();
            double w = y.Length;
            // Zero-length segments have no direction, so they are skipped instead of producing an
            // undefined angle.
            if (!(w == 0))
            {
                // The band starts half a strip width before the first point and extends half a
                // width past the end, so its height equals the strip scale.
                Rect cs = new Rect(e.GetMainX() - b.GetScale() / 2, e.GetMainY() - b.GetScale() / 2, w + b.GetScale(), b.GetScale());
                double o = Vectors.VectorAngleInRad(y, new Vector(1, 0));
                // The angle between vectors has no sign; flipping it for upward vectors gives the
                // full rotation in both directions.
                if (y.Y < 0)
                {
                    o = -o;
                }
                double z = MathUtils.RadToDeg(o);
                int p = e.GetLedCount();
                // Matches the label count: only the first segment counts its start point.
                if (d == 0)
                {
                    p++;
                }
                i.Add((cs, p, (Point)e, z));
            }
        }
        foreach ((Rect, int, Point, double) h in i)
        {
            b.GetDrawingContext().PushTransform(new RotateTransform(h.Item4, h.Item3.X, h.Item3.Y));
            b.GetDrawingContext().DrawRectangle(b.GetSettings().GetShadowBrush(), null, h.Item1);
            b.GetDrawingContext().Pop();
        }
        BitmapFrame x = GetDotBitmap(b.GetSettings().GetFaintWhiteBrush());
        foreach ((Rect, int, Point, double) c in i)
        {
            // Tile width as a fraction of the band, leaving out one band height for the rounded
            // ends. Example: height 1, width 10, 9 LEDs gives (1 - 0.1) / 9 = 0.1.
            double bg = (1d - (c.Item1.Height / c.Item1.Width)) / c.Item2;
            ImageBrush by = new ImageBrush(x) { AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center, Stretch = Stretch.Uniform, Viewport = new Rect(0, 0, bg, 1), TileMode = TileMode.Tile };
            b.GetDrawingContext().PushTransform(new RotateTransform(c.Item4, c.Item3.X, c.Item3.Y));
            b.GetDrawingContext().DrawRectangle(by, null, c.Item1);
            b.GetDrawingContext().Pop();
        }
    }

    public static void DrawHandle(DrawingContext b, double c, Pen d, Point e)
    {
        double h = 8;
        // Square of side 8 times the scale, centred on the point.
        Rect i = new Rect(e.X - h / 2 * c, e.Y - h / 2 * c, h * c, h * c);
        b.DrawRectangle(null, d, i);
    }

    /// <summary>
    /// Renders a drawing callback off-screen into a bitmap of the given pixel size and DPI.
    /// </summary>
    public static BitmapSource RenderToBitmap(int b, int c, double d, Action<DrawingContext> e)
    {
        DrawingVisual h = new DrawingVisual();
        using (DrawingContext i = h.RenderOpen()) 
        {
            e.Invoke(i);
        }
        RenderTargetBitmap o = new RenderTargetBitmap(b, c, d, d, PixelFormats.Default);
        o.Render(h);
        return o;
    }

    public static void DrawArrows(DrawingContext b, BezierCurve c, Pen d, double e)
    {
        for (int h = 0; h < c.GetPoints().Count - 1; h++)
        {
            DrawArrows(b, c[h], c[h + 1], d, e);
        }
    }

    public static void DrawArrows(DrawingContext b, LedLine c, LedLine d, Pen e, double h)
    {
        (Point, Vector) w = GeometryUtils.GetPointAndDirection(c, d, 0.33);
        Point i = w.Item1;
        Vector o = w.Item2;
        ShapeHitTest.Normalize(ref o, h);
        // Each wing is the direction vector turned by a fixed angle either way, giving a symmetric
        // arrowhead.
        Point p = GeometryUtils.RotatePoint(o, 2.199114820062152d);
        Point s = GeometryUtils.RotatePoint(o, -2.199114820062152d);
        b.DrawLine(e, new Point(i.X + o.X, i.Y + o.Y), new Point(i.X + p.X, i.Y + p.Y));
        b.DrawLine(e, new Point(i.X + o.X, i.Y + o.Y), new Point(i.X + s.X, i.Y + s.Y));
    }

    public static void DrawPointMarker(DrawingContext b, LedLine c, Pen d, double e)
    {
        b.DrawEllipse(d.Brush, d, (Point)c, e, e);
    }

    public static void DrawStraightLine(DrawingContext b, LedLine c, LedLine d, Pen e)
    {
        b.DrawLine(e, c.GetMainPoint(), d.GetMainPoint());
    }

    /// <summary>
    /// The dot bitmap is made once and cached; later calls ignore the brush passed in.
    /// </summary>
    private static BitmapFrame GetDotBitmap(Brush b)
    {
        if (dotBitmap != null)
        {
            return dotBitmap;
        }
        CreateDotBitmap(b);
        return dotBitmap;
    }

    private static void CreateDotBitmap(Brush b)
    {
        DrawingVisual c = new DrawingVisual();
        DrawingContext e = c.RenderOpen();
        int d = 40;
        e.DrawEllipse(b, null, new Point(d / 2, d / 2), d / 2, d / 2);
        e.Close();
        // 40x40 pixels at 96 DPI with premultiplied alpha, so the space around the circle stays
        // transparent when tiled.
        RenderTargetBitmap h = new RenderTargetBitmap(d, d, 96, 96, PixelFormats.Pbgra32);
        h.Render(c);
        dotBitmap = BitmapFrame.Create(h);
        RenderOptions.SetBitmapScalingMode(dotBitmap, BitmapScalingMode.LowQuality);
    }

    #region Nested Types

    /// <summary>
    /// Per-stroke state passed to the drawing helpers; reused across strokes and changed through
    /// setters before each stroke.
    /// </summary>
    private sealed class RenderState
    {
        private DrawingContext drawingContext;

        private CanvasDrawStyles settings;

        private BezierCurve curve;

        private Pen pen;

        private double scale;

        private bool selected;

        public DrawingContext GetDrawingContext()
        {
            return drawingContext;
        }

        public void SetDrawingContext(DrawingContext b)
        {
            drawingContext = b;
        }

        public CanvasDrawStyles GetSettings()
        {
            return settings;
        }

        public void SetSettings(CanvasDrawStyles b)
        {
            settings = b;
        }

        public BezierCurve GetCurve()
        {
            return curve;
        }

        public void SetCurve(BezierCurve b)
        {
            curve = b;
        }

        public Pen GetPen()
        {
            return pen;
        }

        public void SetPen(Pen b)
        {
            pen = b;
        }

        public double GetPixelSize()
        {
            return settings.PixelSize;
        }

        public double GetScale()
        {
            return scale;
        }

        public void SetScale(double b)
        {
            scale = b;
        }

        public bool IsSelected()
        {
            return selected;
        }

        public void SetSelected(bool b)
        {
            selected = b;
        }
    }
    #endregion
}
