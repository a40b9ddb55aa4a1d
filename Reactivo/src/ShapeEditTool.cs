/*
 * Edits the points of the single curve that the shared ToolContext reports as selected. Clicks
 * pick, toggle or drag points, and a drag over empty space draws a rubber band that selects every
 * point inside it. Selected point indices live in the secondary channels of the first selection
 * entry, so rendering, dragging and rectangle selection all read and rewrite that one list. A drag
 * keeps a clone of the curve taken at its start and moves points from that snapshot each time, so
 * deltas never accumulate. OnMouseDown sets dragMode, OnMouseMove acts on it, and OnMouseUp
 * reports status and resets all drag state.
 */
using Shell;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.WPF;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// 선택된 곡선의 점을 이동하고 선택하는 도구.
/// </summary>
internal sealed class ShapeEditTool : ToolBase
{
    /// <summary>
    /// None between gestures; the TryStart methods set it on mouse down and every mouse up clears
    /// it.
    /// </summary>
    private DragMode dragMode;
    /// <summary>
    /// Snapshot of the curve taken when a node drag starts; MoveSelectedNodes offsets each point
    /// from here, and it is null outside a drag.
    /// </summary>
    private BezierCurve originalCurve;
    /// <summary>
    /// Cursor position at drag start, or the snapped anchor when the grid is on; node moves and the
    /// rubber band are measured from it.
    /// </summary>
    private Point dragStart;
    private Rect selectionRect;
    /// <summary>
    /// Status message prepared when a node drag starts and raised only on mouse up.
    /// </summary>
    private string statusText = string.Empty;

    public ShapeEditTool(ToolContext owner) : base(owner)
    {
    }

    public override void DeletePressed()
    {
        SelectedPointRemover.RemoveSelectedPoints(GetOwner());
    }

    public override string Name
    {
        get
        {
            return StringTable.Get(1176692184);
        }
    }

    public override BitmapImage ToolIcon
    {
        get
        {
            return new BitmapImage(new Uri(StringTable.Get(1176692170), UriKind.Absolute));
        }
    }

    public override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return;
        }
        CanvasDrawStyles styles = GetOwner().GetDrawStyle();
        // Indices of the selected points on the curve; these get red squares and joint handles,
        // and the rest get blue squares.
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        for (int i = 0; i < curve.GetPoints().Count; i++)
        {
            LedLine point = curve.GetPoints()[i];
            if (selected.Contains(i))
            {
                PathEditTool.DrawJoint(GetOwner(), i, curve, dc);
            }
            Brush brush = selected.Contains(i) ? styles.GetRedBrush() : styles.GetBlueBrush();
            // Each point is drawn as a square one snap size wide, centred on its main point.
            dc.DrawRectangle(brush, null, new Rect(
                point.GetMainX() - GetOwner().GetDrawStyle().GetSnapSize() / 2,
                point.GetMainY() - GetOwner().GetDrawStyle().GetSnapSize() / 2,
                GetOwner().GetDrawStyle().GetSnapSize(),
                GetOwner().GetDrawStyle().GetSnapSize()));
        }
        // The rubber-band rectangle is drawn only while a rectangle selection is in progress.
        if (dragMode == DragMode.Selecting)
        {
            dc.DrawRectangle(null, styles.GetSoftPinkPen(), selectionRect);
        }
    }

    /// <summary>
    /// Tries each gesture in priority order and stops at the first that applies; it returns true
    /// only when a drag mode was entered (node move or rectangle selection), and false for clicks
    /// that only change the selection.
    /// </summary>
    protected override bool OnMouseDown(PointerState state)
    {
        // Ctrl+click toggles one point and never starts a drag.
        if (state.GetControlPressed())
        {
            ToggleNodeSelection(state);
            GetOwner().RaiseRefreshRequested();
            return false;
        }
        // Pressing on a point that is already selected keeps the whole selection and moves it;
        // only otherwise is the selection narrowed to a single point.
        if (TryStartSelectedNodeDrag(state))
        {
            return true;
        }
        if (TryStartNodeDrag(state))
        {
            return true;
        }
        // When no point is hit, the path tool gets the click before the route and segment hit
        // tests are tried.
        PathEditTool pathTool = new PathEditTool(GetOwner());
        if (pathTool.HandleMouseDown(state))
        {
            return false;
        }
        if (ToolHitTesting.TrySelectNearestRoute(GetOwner(), state))
        {
            return false;
        }
        // A segment hit is followed by a route hit test at the same position.
        if (ToolHitTesting.TrySelectNearestSegment(GetOwner(), state))
        {
            ToolHitTesting.TrySelectNearestRoute(GetOwner(), state);
            return false;
        }
        // Only a click that hits nothing above can start a rubber band.
        if (TryStartRectangleSelection(state))
        {
            return true;
        }
        return false;
    }

    protected override void OnMouseMove(PointerState state)
    {
        if (dragMode == DragMode.None)
        {
            return;
        }
        if (dragMode == DragMode.MovingNodes)
        {
            // Points are moved from the snapshot using the snapped cursor, so when the drag
            // started on the grid the delta is measured between snapped positions.
            state.SetPosition(SnapToGrid(state.GetPosition()));
            MoveSelectedNodes(state);
        }
        if (dragMode == DragMode.Selecting)
        {
            UpdateRectangleSelection(state);
        }
        // Every active drag asks for a repaint, including moves that were clamped to zero.
        GetOwner().RaiseRefreshRequested();
    }

    protected override void OnMouseUp(PointerState state)
    {
        // After a node drag, the status text prepared at its start is reported.
        if (IsDragging() && dragMode != DragMode.Selecting)
        {
            GetOwner().RaiseStatusChanged(statusText);
        }
        // When a rubber band ends while IsDragging is false, the segment and route under the
        // cursor are selected; if no segment is hit, the whole selection is cleared.
        if (!IsDragging() && dragMode == DragMode.Selecting)
        {
            if (ToolHitTesting.TrySelectNearestSegment(GetOwner(), state))
            {
                ToolHitTesting.TrySelectNearestRoute(GetOwner(), state);
            }
            else
            {
                GetOwner().GetSelectionSet().ClearUniverses();
            }
            GetOwner().RaiseClearRequested();
        }
        // Drag state is reset on every release, whichever branch ran.
        originalCurve = null;
        dragMode = DragMode.None;
        statusText = string.Empty;
    }

    /// <summary>
    /// Wheel handling goes to a new PathEditTool bound to the same context.
    /// </summary>
    public override bool OnMouseWheel(PointerState state, MouseWheelEventArgs e)
    {
        return new PathEditTool(GetOwner()).OnMouseWheel(state, e);
    }

    /// <summary>
    /// 커서에서 가장 가까운 점의 선택을 켜거나 끈다.
    /// </summary>
    private void ToggleNodeSelection(PointerState state)
    {
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return;
        }
        // Finds the nearest point in model units, then gives up if that distance, converted to
        // device units, exceeds 8.
        int nearestIndex = -1;
        double nearestDistance = double.MaxValue;
        for (int i = 0; i < curve.GetPoints().Count; i++)
        {
            double distance = ShapeHitTest.Distance(curve[i].GetMainPoint(), state.GetPosition());
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestIndex = i;
            }
        }
        if (GetOwner().GetDrawStyle().ToDevice(nearestDistance) > 8)
        {
            return;
        }
        // A second Ctrl+click on the same point removes it; otherwise the point is appended, so
        // this path never adds a duplicate index.
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        if (selected.Contains(nearestIndex))
        {
            selected.Remove(nearestIndex);
            GetOwner().RaiseClearRequested();
            return;
        }
        selected.Add(nearestIndex);
        GetOwner().RaiseClearRequested();
    }

    /// <summary>
    /// 이미 선택된 점 위를 누르면 선택된 점들의 이동을 시작한다.
    /// </summary>
    private bool TryStartSelectedNodeDrag(PointerState state)
    {
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return false;
        }
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        bool found = false;
        Point anchor = default(Point);
        // Selected indices are checked in list order, and the first one within 8 device units
        // becomes the anchor, which is not always the nearest; out-of-range indices are skipped.
        for (int i = 0; i < selected.Count; i++)
        {
            if (Arrays.IsInArrayRange(selected[i], curve.GetPoints().Count))
            {
                int index = selected[i];
                double distance = ShapeHitTest.Distance(curve[index].GetMainPoint(), state.GetPosition());
                if (GetOwner().GetDrawStyle().ToDevice(distance) <= 8)
                {
                    anchor = curve[index].GetMainPoint();
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            return false;
        }
        statusText = StringTable.Get(1176692102);
        // With more than one point selected, a second string is appended to the status.
        if (selected.Count > 1)
        {
            statusText += StringTable.Get(1176691831);
        }
        originalCurve = curve.Clone();
        dragStart = state.GetPosition();
        // With the grid on, the anchor is snapped first. The cursor is shifted by the offset from
        // anchor to snap and MoveSelectedNodes is applied, which puts the anchor exactly on its
        // snapped spot: anchor (0.23, 0.41) snapped to (0.25, 0.40) gives offset (-0.02, 0.01) and
        // delta (0.02, -0.01). dragStart and the snapshot are then reset to this snapped state.
        if (GetOwner().GetEditState().GetUseGrid())
        {
            Point snapped = SnapToGrid(anchor);
            Vector offset = anchor - snapped;
            state.SetPosition(dragStart - offset);
            MoveSelectedNodes(state);
            dragStart = snapped;
            originalCurve = curve.Clone();
        }
        dragMode = DragMode.MovingNodes;
        return true;
    }

    /// <summary>
    /// 커서 근처의 점 하나를 선택하고 이동을 시작한다.
    /// </summary>
    private bool TryStartNodeDrag(PointerState state)
    {
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return false;
        }
        int nearestIndex = -1;
        double nearestDistance = double.MaxValue;
        Point anchor = default(Point);
        for (int i = 0; i < curve.GetPoints().Count; i++)
        {
            double distance = ShapeHitTest.Distance(curve[i].GetMainPoint(), state.GetPosition());
            // The loop breaks at the first point within 8 device units, so the lowest such index
            // wins rather than the nearest one.
            if (GetOwner().GetDrawStyle().ToDevice(distance) <= 8 && distance <= nearestDistance)
            {
                anchor = curve[i].GetMainPoint();
                nearestDistance = distance;
                nearestIndex = i;
                break;
            }
        }
        if (nearestIndex < 0)
        {
            return false;
        }
        // The selection is replaced by that single point before the drag begins.
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        selected.Clear();
        selected.Add(nearestIndex);
        GetOwner().RaiseClearRequested();
        statusText = StringTable.Get(1176692102);
        originalCurve = curve.Clone();
        dragStart = state.GetPosition();
        // Same grid pre-snap as in TryStartSelectedNodeDrag, applied to this single point.
        if (GetOwner().GetEditState().GetUseGrid())
        {
            Point snapped = SnapToGrid(anchor);
            Vector offset = anchor - snapped;
            state.SetPosition(dragStart - offset);
            MoveSelectedNodes(state);
            dragStart = snapped;
            originalCurve = curve.Clone();
        }
        dragMode = DragMode.MovingNodes;
        return true;
    }

    /// <summary>
    /// 선택된 점들을 0~1 범위 안에서 커서 이동량만큼 옮긴다. Shift를 누르면 한 축으로만 움직인다.
    /// </summary>
    private void MoveSelectedNodes(PointerState state)
    {
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return;
        }
        // Original positions of the selected points, read from the snapshot so that the clamp uses
        // where the points were at drag start.
        List<Point> originalPoints = new List<Point>();
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        for (int i = 0; i < selected.Count; i++)
        {
            int index = selected[i];
            if (Arrays.IsInArrayRange(index, originalCurve.GetPoints()))
            {
                originalPoints.Add((Point)originalCurve[index]);
            }
        }
        // When no selected index is valid there are no bounds, and nothing moves.
        Rect? bounds = WPFGeometry.GetBoundingRect(originalPoints);
        if (!bounds.HasValue)
        {
            return;
        }
        Rect rect = bounds.Value;
        // The allowed delta keeps the snapshot's bounding box inside 0..1 on both axes: points
        // spanning x 0.2 to 0.7 give a dx range of -0.2..0.3, so a cursor move of +0.5 is clamped
        // to +0.3.
        double minDx = -rect.X;
        double maxDx = 1 - rect.Right;
        double minDy = -rect.Y;
        double maxDy = 1 - rect.Bottom;
        double dx = state.GetPosition().X - dragStart.X;
        double dy = state.GetPosition().Y - dragStart.Y;
        MathUtils.PutToRange(ref dx, minDx, maxDx);
        MathUtils.PutToRange(ref dy, minDy, maxDy);
        Vector delta = new Vector(dx, dy);
        // Shift keeps only the larger component of the already clamped delta; when the magnitudes
        // are equal, the Y component is kept.
        if (state.GetShiftPressed())
        {
            if (Math.Abs(delta.X) > Math.Abs(delta.Y))
            {
                delta.Y = 0;
            }
            else
            {
                delta.X = 0;
            }
        }
        // Each point is set to its snapshot position plus the delta rather than nudged from where
        // it is now, so repeated moves during one drag never accumulate.
        for (int i = 0; i < selected.Count; i++)
        {
            int index = selected[i];
            if (Arrays.IsInArrayRange(index, curve.GetPoints()))
            {
                curve[index].MoveMainPoint(originalCurve[index].GetMainPoint() + delta);
            }
        }
    }

    /// <summary>
    /// Starts a zero-size rubber band at the cursor; it needs a selected curve because the
    /// selection it builds is that curve's point list.
    /// </summary>
    private bool TryStartRectangleSelection(PointerState state)
    {
        if (GetOwner().GetSelectedCurve() == null)
        {
            return false;
        }
        dragStart = state.GetPosition();
        dragMode = DragMode.Selecting;
        selectionRect = new Rect(dragStart.X, dragStart.Y, 0, 0);
        return true;
    }

    /// <summary>
    /// 사각형 안에 들어간 점들을 선택한다.
    /// </summary>
    private void UpdateRectangleSelection(PointerState state)
    {
        // The selection is rebuilt from scratch on every move, so points drop out of it when the
        // rectangle shrinks away from them.
        selectionRect = WPFUtils.PointsToRect(state.GetPosition(), dragStart);
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
        {
            return;
        }
        List<int> selected = GetOwner().GetSelectionSet()[0].GetSecondaryChannels();
        selected.Clear();
        for (int i = 0; i < curve.GetPoints().Count; i++)
        {
            if (selectionRect.Contains(curve[i].GetMainPoint()))
            {
                selected.Add(i);
            }
        }
        GetOwner().RaiseClearRequested();
    }

    /// <summary>
    /// Current gesture, kept in dragMode from mouse down to mouse up.
    /// </summary>
    private enum DragMode
    {
        None = 0,
        MovingNodes = 1,
        Selecting = 4
    }
}
