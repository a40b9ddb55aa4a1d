/*
 * Draws the curve editor canvas: every shape's strokes as LED strips with their lines, selection
 * colors, direction arrows and, for the selected curve, an LED count label on each segment.
 * DrawCurve fills one RenderState per call, with a strip width taken from the smallest LED spacing
 * in the scene, and swaps its curve, pen and selection flag per stroke before handing it to
 * DrawSegments, which draws the strips and then the linear segments over them. The other public
 * helpers draw handles, markers, arrows and off-screen bitmaps, and a circle bitmap is cached
 * statically for tiling LED dots.
 */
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

internal sealed class CurveRenderer
{
    /// <summary>
    /// Built by CreateDotBitmap on the first GetDotBitmap call and reused by every later draw,
    /// whatever brush those later calls pass.
    /// </summary>
    private static BitmapFrame dotBitmap;

    public static void DrawCurve(DrawingContext drawingContext, ToolContext context)
    {
        CanvasDrawStyles styles = context.GetDrawStyle();
        RenderState renderState = new RenderState();
        renderState.SetDrawingContext(drawingContext);
        // The strip width is the smallest spacing between neighbouring LEDs in any stroke, at most
        // 0.02 from GetMinimumSpacing, and is raised below to at least one pixel so strips never
        // get thinner than a pixel.
        renderState.SetScale(GetMinimumSpacing(context.GetShapes()));
        renderState.SetSettings(context.GetDrawStyle());

        if (renderState.GetScale() < context.GetDrawStyle().PixelSize)
        {
            renderState.SetScale(context.GetDrawStyle().PixelSize);
        }
        foreach (Curve shape in context.GetShapes())
        {
            bool isShapeSelected = context.ContainsShape(shape);
            Pen shapePen = isShapeSelected ? context.GetDrawStyle().GetVioletPen() : context.GetDrawStyle().GetSkyBluePen();
            LedLine previousPoint = null;
            foreach (BezierCurve stroke in shape.GetStrokes())
            {
                // For selected shapes, a line with an arrow joins the last point of the previous
                // stroke to the first point of this one, showing the order in which the strokes
                // follow each other.
                if (isShapeSelected && previousPoint != null)
                {
                    drawingContext.DrawLine(styles.GetOutlinePen(), previousPoint.GetMainPoint(), stroke.GetPoints()[0].GetMainPoint());
                    DrawArrows(drawingContext, previousPoint, stroke.GetPoints()[0], styles.GetOutlinePen(), styles.GetHandleSize());
                }
                bool isStrokeSelected = context.IsCurveSelected(shape, stroke);
                Pen strokePen = isStrokeSelected ? styles.GetAccentPen() : shapePen;
                renderState.SetSelected(isStrokeSelected);
                renderState.SetCurve(stroke);
                renderState.SetPen(strokePen);
                DrawSegments(renderState);
                if (isShapeSelected)
                {
                    DrawArrows(drawingContext, stroke, strokePen, styles.GetHandleSize());
                }
                previousPoint = stroke.GetPoints().Last();
            }
        }
        BezierCurve selectedCurve = context.GetSelectedCurve();
        if (selectedCurve == null)
        {
            return;
        }
        Typeface typeface = new Typeface(new FontFamily("Calibri"), FontStyles.Normal, FontWeights.Bold, default(FontStretch));
        CultureInfo culture = new CultureInfo("en-US");
        for (int i = 0; i < selectedCurve.GetPoints().Count - 1; i++)
        {
            styles.ToPixels(8d);
            (Point, Vector) labelPosition = GeometryUtils.GetPointAndDirection(selectedCurve[i], selectedCurve[i + 1], 0.5);
            int ledCount = selectedCurve[i].GetLedCount();
            // The first segment shows one more LED than its start point stores, the same count
            // DrawLedStrips uses for the first band; a stored 5 is shown as 6.
            if (i == 0)
            {
                ledCount++;
            }
            FormattedText label = new FormattedText(ledCount.ToString(), culture, FlowDirection.LeftToRight, typeface, styles.GetLargeHandleSize(), styles.GetWhiteBrush(), 1d);
            label.TextAlignment = TextAlignment.Center;
            // Moving the text up by half its baseline centers the label vertically on the
            // segment's midpoint, while TextAlignment.Center centers it horizontally.
            labelPosition.Item1.Y -= label.Baseline / 2d;
            drawingContext.DrawText(label, labelPosition.Item1);
        }
    }

    /// <summary>
    /// Divides each segment's length by the gaps between its LEDs: a segment 0.1 long with 11 LEDs
    /// gives 0.1 / 10 = 0.01, which replaces the 0.02 start value. Start points with fewer than two
    /// LEDs and segments shorter than 0.0001 are skipped, so the divisor is never zero.
    /// </summary>
    private static double GetMinimumSpacing(List<Curve> shapes)
    {
        int i;
        double minimumSpacing = 0.02d;
        foreach (Curve shape in shapes)
        {
            foreach (BezierCurve stroke in shape.GetStrokes())
            {
                for (i = 0; i < stroke.GetPoints().Count - 1; i++)
                {
                    LedLine point = stroke.GetPoints()[i];
                    if (point.GetLedCount() >= 2)
                    {
                        Vector segment = stroke.GetPoints()[i + 1].GetMainPoint() - point.GetMainPoint();
                        double spacing = Vectors.VectorSize(segment);
                        if (!(spacing < 0.0001f))
                        {
                            spacing /= point.GetLedCount() - 1;
                            if (spacing < minimumSpacing)
                            {
                                minimumSpacing = spacing;
                            }
                        }
                    }
                }
            }
        }
        return minimumSpacing;
    }

    /// <summary>
    /// An empty stroke draws nothing, a lone point gets a small outlined square three pixels wide,
    /// and longer strokes get their LED strips first so the segment lines drawn after them stay on
    /// top.
    /// </summary>
    private static void DrawSegments(RenderState state)
    {
        if (state.GetCurve().GetPoints().Count == 0)
        {
            return;
        }
        if (state.GetCurve().GetPoints().Count == 1)
        {
            Point point = state.GetCurve().GetPoints()[0].GetMainPoint();
            state.GetDrawingContext().DrawRectangle(null, state.GetPen(), new Rect(point.X - state.GetPixelSize(), point.Y - state.GetPixelSize(), 3 * state.GetPixelSize(), 3 * state.GetPixelSize()));
            return;
        }
        DrawLedStrips(state);
        for (int i = 0; i < state.GetCurve().GetPoints().Count - 1; i++)
        {
            DrawSegment(state, i);
        }
    }

    public static void DrawEndpointMarkers(DrawingContext drawingContext, BezierCurve curve, Pen pen, double size)
    {
        if (curve.GetPoints().Count == 0)
        {
            return;
        }
        Point point = curve.GetPoints()[0].GetMainPoint();
        drawingContext.DrawRectangle(null, pen, new Rect(point.X - size, point.Y - size, 3 * size, 3 * size));
        point = curve.GetPoints().Last().GetMainPoint();
        drawingContext.DrawRectangle(null, pen, new Rect(point.X - size, point.Y - size, 3 * size, 3 * size));
    }

    private static void DrawSegment(RenderState state, int index)
    {
        LedLine start = state.GetCurve()[index];
        LedLine end = state.GetCurve()[index + 1];
        if (start.GetLineType() == LedLine.LineCurve.Linear)
        {
            state.GetDrawingContext().DrawLine(state.GetPen(), start.GetMainPoint(), end.GetMainPoint());
        }
    }

    /// <summary>
    /// Each non-empty segment becomes a band: a rectangle laid along the X axis from the start
    /// point, one strip width tall and segment length plus one strip width long, so it reaches half
    /// a width past both ends, then turned about the start point by the segment's angle.
    /// Zero-length segments get no band.
    /// </summary>
    private static void DrawLedStrips(RenderState state)
    {
        int i;
        LedLine start;
        List<(Rect, int, Point, double)> bands = new List<(Rect, int, Point, double)>();
        for (i = 0; i < state.GetCurve().GetPointCount() - 1; i++)
        {
            start = state.GetCurve()[i];
            Vector segment = state.GetCurve()[i + 1].GetMainPoint() - start.GetMainPoint();
            double length = segment.Length;
            if (!(length == 0))
            {
                Rect bandRect = new Rect(start.GetMainX() - state.GetScale() / 2, start.GetMainY() - state.GetScale() / 2, length + state.GetScale(), state.GetScale());
                double angleRad = Vectors.VectorAngleInRad(segment, new Vector(1, 0));
                // Negating the angle for segments that point toward negative Y turns the unsigned
                // angle to the X axis into the signed rotation RotateTransform needs.
                if (segment.Y < 0)
                {
                    angleRad = -angleRad;
                }
                double angleDeg = MathUtils.RadToDeg(angleRad);
                int ledCount = start.GetLedCount();
                if (i == 0)
                {
                    ledCount++;
                }
                bands.Add((bandRect, ledCount, (Point)start, angleDeg));
            }
        }
        // All shadows are drawn before any dots, so the shadow of an overlapping neighbouring band
        // cannot cover dots already drawn.
        foreach ((Rect, int, Point, double) band in bands)
        {
            state.GetDrawingContext().PushTransform(new RotateTransform(band.Item4, band.Item3.X, band.Item3.Y));
            state.GetDrawingContext().DrawRectangle(state.GetSettings().GetShadowBrush(), null, band.Item1);
            state.GetDrawingContext().Pop();
        }
        BitmapFrame dotImage = GetDotBitmap(state.GetSettings().GetFaintWhiteBrush());
        foreach ((Rect, int, Point, double) band in bands)
        {
            // The viewport is relative to the band, so the tile width (1 − height / width) / LEDs
            // equals segment length / LEDs in absolute terms. With length 0.08, strip width 0.02
            // and 4 LEDs the band is 0.1 wide and the tile is (1 − 0.2) / 4 = 0.2 of it, one 0.02
            // wide tile per LED, each dot fitted to the band height and left aligned in its tile.
            double tileWidth = (1d - (band.Item1.Height / band.Item1.Width)) / band.Item2;
            ImageBrush dotBrush = new ImageBrush(dotImage) { AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Center, Stretch = Stretch.Uniform, Viewport = new Rect(0, 0, tileWidth, 1), TileMode = TileMode.Tile };
            state.GetDrawingContext().PushTransform(new RotateTransform(band.Item4, band.Item3.X, band.Item3.Y));
            state.GetDrawingContext().DrawRectangle(dotBrush, null, band.Item1);
            state.GetDrawingContext().Pop();
        }
    }

    public static void DrawHandle(DrawingContext drawingContext, double scale, Pen pen, Point center)
    {
        double size = 8;
        Rect rect = new Rect(center.X - size / 2 * scale, center.Y - size / 2 * scale, size * scale, size * scale);
        drawingContext.DrawRectangle(null, pen, rect);
    }

    /// <summary>
    /// Replays the draw callback into a DrawingVisual and renders it into a width by height pixel
    /// bitmap at the given DPI; leaving the using block closes the context, so the drawing is
    /// complete before Render runs.
    /// </summary>
    public static BitmapSource RenderToBitmap(int width, int height, double dpi, Action<DrawingContext> draw)
    {
        DrawingVisual visual = new DrawingVisual();
        using (DrawingContext drawingContext = visual.RenderOpen()) 
        {
            draw.Invoke(drawingContext);
        }
        RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Default);
        bitmap.Render(visual);
        return bitmap;
    }

    public static void DrawArrows(DrawingContext drawingContext, BezierCurve curve, Pen pen, double size)
    {
        for (int i = 0; i < curve.GetPoints().Count - 1; i++)
        {
            DrawArrows(drawingContext, curve[i], curve[i + 1], pen, size);
        }
    }

    /// <summary>
    /// The arrowhead sits a third of the way along the segment: its tip is the position plus the
    /// direction vector after ShapeHitTest.Normalize with size, and its two wings are that vector
    /// rotated by the same angle in opposite directions, so the head is symmetric about the
    /// segment.
    /// </summary>
    public static void DrawArrows(DrawingContext drawingContext, LedLine start, LedLine end, Pen pen, double size)
    {
        (Point, Vector) pointAndDirection = GeometryUtils.GetPointAndDirection(start, end, 0.33);
        Point position = pointAndDirection.Item1;
        Vector direction = pointAndDirection.Item2;
        ShapeHitTest.Normalize(ref direction, size);
        Point firstWing = GeometryUtils.RotatePoint(direction, 2.199114820062152d);
        Point secondWing = GeometryUtils.RotatePoint(direction, -2.199114820062152d);
        drawingContext.DrawLine(pen, new Point(position.X + direction.X, position.Y + direction.Y), new Point(position.X + firstWing.X, position.Y + firstWing.Y));
        drawingContext.DrawLine(pen, new Point(position.X + direction.X, position.Y + direction.Y), new Point(position.X + secondWing.X, position.Y + secondWing.Y));
    }

    public static void DrawPointMarker(DrawingContext drawingContext, LedLine point, Pen pen, double radius)
    {
        drawingContext.DrawEllipse(pen.Brush, pen, (Point)point, radius, radius);
    }

    public static void DrawStraightLine(DrawingContext drawingContext, LedLine start, LedLine end, Pen pen)
    {
        drawingContext.DrawLine(pen, start.GetMainPoint(), end.GetMainPoint());
    }

    private static BitmapFrame GetDotBitmap(Brush brush)
    {
        if (dotBitmap != null)
        {
            return dotBitmap;
        }
        CreateDotBitmap(brush);
        return dotBitmap;
    }

    /// <summary>
    /// Paints a filled circle into a 40 × 40 pixel, 96 DPI Pbgra32 bitmap, whose alpha channel
    /// keeps the corners transparent when the dot is tiled, and marks the frame for low-quality
    /// scaling.
    /// </summary>
    private static void CreateDotBitmap(Brush brush)
    {
        DrawingVisual visual = new DrawingVisual();
        DrawingContext drawingContext = visual.RenderOpen();
        int size = 40;
        drawingContext.DrawEllipse(brush, null, new Point(size / 2, size / 2), size / 2, size / 2);
        drawingContext.Close();
        RenderTargetBitmap bitmap = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        dotBitmap = BitmapFrame.Create(bitmap);
        RenderOptions.SetBitmapScalingMode(dotBitmap, BitmapScalingMode.LowQuality);
    }

    #region Nested Types

    /// <summary>
    /// Carries what the stroke drawing methods share: the drawing context, styles and strip width
    /// are set once per DrawCurve call, while curve, pen and selection flag are replaced for every
    /// stroke. GetPixelSize reads from the styles, so SetSettings must run before it is used.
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

        public void SetDrawingContext(DrawingContext context)
        {
            drawingContext = context;
        }

        public CanvasDrawStyles GetSettings()
        {
            return settings;
        }

        public void SetSettings(CanvasDrawStyles styles)
        {
            settings = styles;
        }

        public BezierCurve GetCurve()
        {
            return curve;
        }

        public void SetCurve(BezierCurve newCurve)
        {
            curve = newCurve;
        }

        public Pen GetPen()
        {
            return pen;
        }

        public void SetPen(Pen newPen)
        {
            pen = newPen;
        }

        public double GetPixelSize()
        {
            return settings.PixelSize;
        }

        public double GetScale()
        {
            return scale;
        }

        public void SetScale(double newScale)
        {
            scale = newScale;
        }

        public bool IsSelected()
        {
            return selected;
        }

        public void SetSelected(bool isSelected)
        {
            selected = isSelected;
        }
    }
    #endregion
}
