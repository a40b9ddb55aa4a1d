/*
 * Editor tool for drawing and extending curves point by point. A press can be taken by
 * PathEditTool; otherwise it grabs the nearest end point of a stroke in the selected shape,
 * selects a segment, or starts a new stroke at the pointer. The first drag move after a grab adds
 * a point beyond the grabbed end. Later moves drag that new point, with optional axis lock, grid
 * snapping and clamping to 0..1. m_editInProgress, m_editHappend and m_editBeginPoint carry this
 * state from press to release, where a status message is raised and the state is reset.
 */
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Shell;


sealed class CurveEditTool : ToolBase
{
    /// <summary>
    /// True from a press that grabbed or created a point until the release; mouse moves are ignored
    /// otherwise.
    /// </summary>
    bool m_editInProgress;
    /// <summary>
    /// Set once the first move has added a point, so later moves drag that point instead of adding
    /// more.
    /// </summary>
    bool m_editHappend;
    /// <summary>
    /// Pointer position at the press, used as the reference for Shift axis locking.
    /// </summary>
    Point? m_editBeginPoint;
    string m_editRevertText = string.Empty;

    public CurveEditTool(ToolContext context) : base(context)
    {
    }

    public override string Name { get { return "CreatePolyline"; } }

    public override System.Windows.Media.Imaging.BitmapImage ToolIcon
    {
        get
        {
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Reactivo;component/Resources/EditorPanel/CreatePolyline.png", UriKind.Absolute));
        }
    }

    /// <summary>
    /// Does nothing unless a node is selected. Removal then works on the whole selected index list.
    /// </summary>
    public override void DeletePressed()
    {
        BezierCurve curve;
        LedLine node;
        if (!GetOwner().TryGetSelectedNode(out curve, out node))
        {
            return;
        }
        SelectedPointRemover.RemoveSelectedPoints(GetOwner());
    }

    public override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        Curve shape = GetOwner().GetSelectedShape();
        if (shape == null)
        {
            return;
        }

        shape.GetStrokes().ForEach(x => RenderCurve(x, drawingContext));
    }

    protected override bool OnMouseDown(PointerState e)
    {
        Curve shape = GetOwner().GetSelectedShape();
        // Without a selected shape a click can only select, and returning false leaves the mouse
        // uncaptured.
        if (shape == null)
        {
            ToolHitTesting.TrySelectNearestSegment(GetOwner(), e);
            ToolHitTesting.TrySelectNearestRoute(GetOwner(), e);
            return false;
        }

        PathEditTool pathTool = new PathEditTool(GetOwner());
        // Clicks that PathEditTool accepts are consumed without capture, so the handles it owns
        // take priority over end-point grabbing.
        if (pathTool.HandleMouseDown(e))
        {
            return false;
        }

        GetOwner().GetSelectionSet()[0].GetChannels().Clear();
        m_editInProgress = false;
        m_editHappend = false;

        // Both ends of every stroke compete for the closest hit. A tie also counts as closer, so a
        // later candidate wins, and a one-point stroke is tested twice for the same node.
        double min_distance = double.MaxValue;
        foreach (BezierCurve curve in shape.GetStrokes())
        {
            if (curve.GetPoints().Count == 0)
            {
                continue;
            }

            if (IsCloserEndPoint(0, curve, e.GetPosition(), ref min_distance))
            {
                GetOwner().SelectNode(shape, curve, 0);
                m_editInProgress = true;
                m_editBeginPoint = curve[0].GetMainPoint();
            }

            int lastIndex = curve.GetPoints().Count - 1;
            if (IsCloserEndPoint(lastIndex, curve, e.GetPosition(), ref min_distance))
            {
                GetOwner().SelectNode(shape, curve, lastIndex);
                m_editInProgress = true;
                m_editBeginPoint = curve[lastIndex].GetMainPoint();
            }
        }

        if (m_editInProgress)
        {
            m_editRevertText = StringTable.hr(1176692068);
            GetOwner().RaiseClearRequested();
            return true;
        }

        if (ToolHitTesting.TrySelectNearestSegment(GetOwner(), e))
        {
            ToolHitTesting.TrySelectNearestRoute(GetOwner(), e);
            return false;
        }

        Curve selected_shape = GetOwner().GetSelectedShape();
        if (selected_shape == null)
        {
            return false;
        }

        // Nothing was hit, so a new stroke with a single point at the pointer is added and
        // selected. The first drag then gives it its second point.
        BezierCurve new_curve = new BezierCurve(AppServices.GetWorkspace().GetElem<Reactivo.Data.WESettings>().NextCurveID);
        new_curve.GetPoints().Add(new LedLine(e.GetPosition()));
        selected_shape.GetStrokes().Add(new_curve);
        GetOwner().GetSelectionSet().ClearUniverses();
        GetOwner().SelectNode(shape, new_curve, 0);
        GetOwner().RaiseClearRequested();
        m_editRevertText = StringTable.hr(1176692052);
        m_editInProgress = true;
        m_editHappend = false;
        m_editBeginPoint = e.GetPosition();
        return true;
    }

    protected override void OnMouseMove(PointerState e)
    {
        if (!e.GetPressed() || !m_editInProgress)
        {
            return;
        }

        BezierCurve curve;
        Point newPos;
        List<int> selected_indices;
        Vector move_delta;

        // Axis lock keeps the larger component of the offset from the press point. Pressing at
        // (0.2, 0.2) and moving to (0.5, 0.3) gives a delta of (0.3, 0.1), so Y is zeroed and the
        // pointer becomes (0.5, 0.2).
        if (m_editBeginPoint.HasValue && e.GetShiftPressed())
        {
            // SnapToNearestAxis
            move_delta = e.GetPosition() - m_editBeginPoint.Value;
            if (Math.Abs(move_delta.X) > Math.Abs(move_delta.Y))
            {
                move_delta.Y = 0;
            }
            else
            {
                move_delta.X = 0;
            }
            e.SetPosition(m_editBeginPoint.Value + move_delta);
        }

        e.SetPosition(SnapToGrid(e.GetPosition()));
        // Snapping happens before clamping, so a snapped position outside 0..1 is still pulled
        // back into range.
        newPos = ClampToUnitArea(e);

        LedLine selected_node;
        if (!GetOwner().TryGetSelectedNode(out curve, out selected_node))
        {
            return;
        }

        selected_indices = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        if (!m_editHappend)
        {
            // Grabbing the first point of a stroke with more than one point extends the stroke at
            // its start, and the selection stays at index 0, which is now the new point. Any other
            // grab, including one on a one-point stroke, appends a point and moves the selection
            // to the new last index.
            if (selected_indices[0] == 0 && curve.GetPoints().Count > 1)
            {
                LedLine new_point = new LedLine();
                new_point.MoveMainPoint(newPos);
                curve.GetPoints().Insert(0, new_point);
            }
            else
            {
                LedLine new_point = new LedLine();
                new_point.MoveMainPoint(newPos);
                curve.GetPoints().Add(new_point);
                selected_indices.Clear();
                selected_indices.Add(curve.GetPoints().Count - 1);
                GetOwner().RaiseClearRequested();
            }
            m_editHappend = true;
            return;
        }

        // selected_node is fetched again on each move, so here it is the point that the first move
        // added.
        selected_node.MoveMainPoint(newPos);
        GetOwner().RaiseRefreshRequested();
    }

    public override bool OnMouseWheel(PointerState e, MouseWheelEventArgs wheelEvent)
    {
        return new PathEditTool(GetOwner()).OnMouseWheel(e, wheelEvent);
    }

    private Point ClampToUnitArea(PointerState e)
    {
        double x = e.GetPosition().X;
        double y = e.GetPosition().Y;
        MathUtils.PutToRange(ref x, 0, 1);
        MathUtils.PutToRange(ref y, 0, 1);
        return new Point(x, y);
    }

    /// <summary>
    /// The status text chosen at press time is raised only if an edit was started.
    /// </summary>
    protected override void OnMouseUp(PointerState e)
    {
        if (m_editInProgress)
        {
            GetOwner().RaiseStatusChanged(m_editRevertText);
        }
        m_editBeginPoint = null;
        m_editInProgress = false;
        m_editHappend = false;
    }

    /// <summary>
    /// Returns true and lowers min_distance only for a point that exists, lies within the draw
    /// style's hit tolerance, and is no farther away than the best match so far.
    /// </summary>
    private bool IsCloserEndPoint(int pointIndex, BezierCurve curve, Point position, ref double min_distance)
    {
        if (!Arrays.IsInArrayRange(pointIndex, curve.GetPoints()))
        {
            return false;
        }

        double distance;
        if (!ShapeHitTest.IsWithinTolerance(curve.GetPoints()[pointIndex].GetMainPoint(), position, GetOwner().GetDrawStyle(), out distance))
        {
            return false;
        }

        if (distance > min_distance)
        {
            return false;
        }

        min_distance = distance;
        return true;
    }

    /// <summary>
    /// Every point gets a joint. Only the first and last points get end handles, which are
    /// highlighted when their index is selected, so a one-point stroke draws a single handle.
    /// </summary>
    private void RenderCurve(BezierCurve curve, DrawingContext drawingContext)
    {
        if (curve.GetPoints().Count == 0)
        {
            return;
        }

        for (int pointIndex = 0; pointIndex < curve.GetPoints().Count; pointIndex++)
        {
            PathEditTool.DrawJoint(GetOwner(), pointIndex, curve, drawingContext);
        }

        Pen pen;
        List<int> selected_indices = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        LedLine first_point = curve.GetPoints()[0];
        pen = selected_indices.Contains(0) ? GetOwner().GetDrawStyle().GetHighlightPen() : GetOwner().GetDrawStyle().GetOutlinePen();
        CurveRenderer.DrawHandle(drawingContext, GetOwner().GetDrawStyle().PixelSize, pen, first_point.GetMainPoint());

        if (curve.GetPoints().Count < 2)
        {
            return;
        }

        LedLine last_point = curve.GetPoints().Last();
        pen = selected_indices.Contains(curve.GetPoints().Count - 1) ? GetOwner().GetDrawStyle().GetHighlightPen() : GetOwner().GetDrawStyle().GetOutlinePen();
        CurveRenderer.DrawHandle(drawingContext, GetOwner().GetDrawStyle().PixelSize, pen, last_point.GetMainPoint());
    }
}
