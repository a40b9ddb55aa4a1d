/*
 * Scales the selected curves by dragging handles on their bounding box. DrawOverlay marks four
 * corners and four edge midpoints of the box from GetCurvesBounds. CanStartEdit finds the handle
 * under the pointer, stores it with the opposite point as a fixed anchor, and snapshots the
 * original curves. OnDragging then derives scale factors from the snapped pointer and rebuilds
 * each selected stroke from its snapshot, scaling every LED line about the anchor. OnDragging does
 * nothing until CanStartEdit has set m_resizeState.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// resize current selection
/// </summary>
sealed class ResizeTool : BaseCurveTool
{
    /// <summary>
    /// start resize command
    /// </summary>
    /// <param name="host"></param>
    public ResizeTool(ToolContext host) : base(host)
    {

    }
    
    /// <summary>
    /// Name of command
    /// </summary>
    public override string Name
    {
        get { return "Rotate"; }
    }

    /// <summary>
    /// Tool icon
    /// </summary>
    public override BitmapImage ToolIcon
    {
        get 
        {
            return new BitmapImage(new System.Uri("pack://application:,,,/Reactivo;component/Resources/iRotate.png", System.UriKind.Absolute));
        }
    }

    /// <summary>
    /// Update view 
    /// </summary>
    /// <param name="dc"></param>
    protected override void DrawOverlay(DrawingContext dc)
    {
        // Get bounds of the selected curves
        var toMaps = GetCurvesBounds();
        // With no bounds, no handles are drawn.
        if (!toMaps.HasValue)
            return;
        Rect projection = toMaps.Value;

        var drawSettings = GetOwner().GetDrawStyle();

        // Corner handles have a half-size of 5 PixelSize, so they are 10 PixelSize wide; the edge
        // midpoint handles below use 3.
        _drawHandlePoint(dc, projection.TopLeft, 5 * drawSettings.PixelSize);
        _drawHandlePoint(dc, projection.TopRight, 5 * drawSettings.PixelSize);
        _drawHandlePoint(dc, projection.BottomLeft, 5 * drawSettings.PixelSize);
        _drawHandlePoint(dc, projection.BottomRight, 5 * drawSettings.PixelSize);

        _drawHandlePoint(dc, new Point(projection.X + projection.Width / 2, projection.Top), 3 * drawSettings.PixelSize);
        _drawHandlePoint(dc, new Point(projection.X + projection.Width / 2, projection.Bottom), 3 * drawSettings.PixelSize);
        _drawHandlePoint(dc, new Point(projection.Left, projection.Y + projection.Height / 2 ), 3 * drawSettings.PixelSize);
        _drawHandlePoint(dc, new Point(projection.Right, projection.Y + projection.Height / 2), 3 * drawSettings.PixelSize);



    }

    /// <summary>
    /// draw small rectangle to specified point
    /// </summary>
    /// <param name="dc"></param>
    /// <param name="toMapsCenter"></param>
    /// <param name="dR"></param>
    private void _drawHandlePoint(DrawingContext dc, Point toMapsCenter, double dR)
    {
        // The square is centred on the point with half-size dR; for example, centre (10,10) with
        // dR 2 gives the rect (8,8,4,4).
        Rect targetArea = new Rect(toMapsCenter.X - dR, toMapsCenter.Y - dR, 2 * dR, 2 * dR);
        dc.DrawRectangle(GetOwner().GetDrawStyle().GetPinkBrush(), null, targetArea);
    }
    /// <summary>
    /// invoked as mouse is down in map view
    /// </summary>
    /// <param name="ms"> Current pointer state </param>
    /// <returns></returns>
    protected override bool CanStartEdit(PointerState ms)
    {
        // Get bounds of the selected curves
        var toMaps = GetCurvesBounds();
        // With no bounds, no resize can start.
        if (!toMaps.HasValue)
            return false;
        Rect projection = toMaps.Value;
       
        // Calculate the points of projections which are used for measurements of scale for selections
        Point p00 = new Point(projection.Left, projection.Y + projection.Height / 2);
        Point p10 = new Point(projection.Right, projection.Y + projection.Height / 2);
        Point p01 = new Point(projection.X + projection.Width / 2, projection.Top);
        Point p11 = new Point(projection.X + projection.Width / 2, projection.Bottom);

        // Each segment pairs a grabbable handle (start) with the opposite point that stays fixed
        // (end). Corners scale both axes, the left and right midpoints scale only X, and the top
        // and bottom midpoints scale only Y.
        List<DragSegment> distToOtherPoints = new List<DragSegment>();

        // Calculate the chosen factor for selected rectangle
        distToOtherPoints.Add(new DragSegment(projection.TopLeft, projection.BottomRight,true,true));
        distToOtherPoints.Add(new DragSegment(projection.TopRight, projection.BottomLeft, true, true));
        distToOtherPoints.Add(new DragSegment(projection.BottomLeft, projection.TopRight, true, true));
        distToOtherPoints.Add(new DragSegment(projection.BottomRight, projection.TopLeft, true, true));
        distToOtherPoints.Add(new DragSegment(p00, p10, true,false));
        distToOtherPoints.Add(new DragSegment(p10, p00, true, false));
        distToOtherPoints.Add(new DragSegment(p01, p11, false, true));
        distToOtherPoints.Add(new DragSegment(p11, p01, false, true));

        // The first handle within tolerance wins. When the bounds are flat and handles coincide,
        // list order decides which axes are scaled.
        foreach (var item in distToOtherPoints)
        {
            if (ShapeHitTest.IsWithinTolerance( item.start, ms.GetPosition(), GetOwner().GetDrawStyle() ))
            {
                // A new ResizeState has zero scale factors until the first drag sets the allowed
                // axes.
                ResizeState state = new ResizeState();
                state.SetHandle(item);
                m_resizeState = state;
                SetPendingMessage("Rotate selected fittings with Shift, Left, right, Up and Down arrows");
                // The originals are snapshotted so every drag step scales from them rather than
                // from the previous step's result.
                SaveOriginalCurves();
                return true;
            }

        }
        return false;
    }

   /// <summary>
    /// user moves mose over the editor
   /// </summary>
   /// <param name="ms"></param>
    protected override void OnDragging(PointerState ms)
    {
        // Check for an active resize
        if (!m_resizeState.HasValue)
            return;

        // Snap the pointer to the grid
        ms.SetPosition(SnapToGrid(ms.GetPosition()));

        ResizeState state = m_resizeState.Value;

        // The anchor-to-handle vector is the original extent along each axis and is the divisor
        // for the scale factors.
        Vector sizeMousePoint = state.GetHandle().start - state.GetHandle().end;

        // A zero extent on a scaled axis would divide by zero, so the drag is ignored; for
        // example, a corner handle on a selection whose points all share one X.
        if (sizeMousePoint.X == 0 && state.GetHandle().allowX)
            return;
        if (sizeMousePoint.Y == 0 && state.GetHandle().allowY)
            return;

        // calculate scale factors 
        if (state.GetHandle().allowX)
        {
            var p = ms.GetPosition().X;
            // With the anchor at X 0 and the handle at X 100, a pointer at X 150 gives a scale of
            // 1.5. A pointer at X -100 gives -1, which mirrors the selection.
            state.SetScaleX((p - state.GetHandle().end.X) / sizeMousePoint.X);
        }

        if (state.GetHandle().allowY)
        {
            var p = ms.GetPosition().Y;
            state.SetScaleY((p - state.GetHandle().end.Y) / sizeMousePoint.Y);
        }

        // ResizeState is a struct, so the updated copy must be stored back for scaleLine to see
        // the new factors.
        m_resizeState = state;

        // Restore the original curves and scale them
        int itemIndex = 0;
        // itemIndex pairs the n-th visited stroke with the n-th saved original.
        ForEachSelectedPoint((index, curve, arg) =>
        {
            // Each stroke is replaced by a fresh clone of its original before scaling, so
            // successive drag events do not compound.
            curve.GetStrokes()[index] = GetOriginalCurves()[itemIndex++].Clone();
            scaleCurve(curve.GetStrokes()[index]);
        }, null);


    }

    /// <summary>
    /// Scale all points of the curve
    /// </summary>
    /// <param name="curve"></param>
    private void scaleCurve(BezierCurve curve)
    {
        curve.GetPoints().ForEach(scaleLine);
    }

    /// <summary>
    /// Scale all points of the line
    /// </summary>
    /// <param name="line"></param>
    private void scaleLine(LedLine line)
    {
        // MoveMainPoint also shifts the left and right points, but the following setters overwrite
        // them with their own scaled values. Calling MoveMainPoint after the setters would shift
        // those scaled points a second time.
        Point main = cPoint(line.GetMainPoint(), m_resizeState.Value);
        Point left = cPoint(line.GetLeftPoint(), m_resizeState.Value);
        Point right = cPoint(line.GetRightPoint(), m_resizeState.Value);
        line.MoveMainPoint(main);
        line.SetLeftPoint(left);
        line.SetRightPoint(right);
    }


        private static Point cPoint(Point p, ResizeState state)
        {
            // Each allowed axis is moved relative to the anchor, multiplied, and moved back. For
            // example, anchor X 10 with scale 2 maps X 15 to 20. Axes that are not allowed keep
            // their value.
            double X = p.X;
            double Y = p.Y;
            if (state.GetHandle().allowX)
            {
                X = (X - state.GetHandle().end.X);
                X *= state.GetScaleX();
                X = X + state.GetHandle().end.X;
            }

            if (state.GetHandle().allowY)
            {
                Y = (Y - state.GetHandle().end.Y);
                Y *= state.GetScaleY();
                Y = Y + state.GetHandle().end.Y;
            }
        return new Point(X, Y);
        }



    /// <summary>
    /// current calculate for scale factors
    /// </summary>
    private ResizeState? m_resizeState;

    /// <summary>
    /// Held in a nullable field, where null means no resize has been started.
    /// </summary>
    private struct ResizeState
    {
        private double scaleX;
        private double scaleY;
        private DragSegment handle;

        public double GetScaleX()
        {
            return scaleX;
        }

        public void SetScaleX(double value)
        {
            scaleX = value;
        }

        public double GetScaleY()
        {
            return scaleY;
        }

        public void SetScaleY(double value)
        {
            scaleY = value;
        }

        public DragSegment GetHandle()
        {
            return handle;
        }

        public void SetHandle(DragSegment value)
        {
            handle = value;
        }
    }

    /// <summary>
    /// start is the handle the pointer grabbed, end is the opposite fixed anchor, and allowX and
    /// allowY select which axes scale.
    /// </summary>
    private struct DragSegment
    {
        public Point start;
        public Point end;
        public bool   allowX;
        public bool   allowY;
        public DragSegment(Point mp,Point op, bool rx, bool ry)
        {
            start = mp;
            end = op;
            allowX = rx;
            allowY = ry;

        }
    }



}
