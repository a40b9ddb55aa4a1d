#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.WPF;

/// <summary>
/// Base class for tools that select, move and delete curves
/// </summary>
internal abstract class BaseCurveTool : Shell.ToolBase
{
    #region private fields
    /// <summary>
    /// Action type
    /// </summary>
    private enum PointerMode { NONE, MoveCurves, DrawBox, DerivedAction }
    private PointerMode m_ActionFlag = PointerMode.NONE;
    /// <summary>
    /// Mouse left-button-down position
    /// </summary>
    private Point m_LeftDownMousePos;
    /// <summary>
    /// Copies of all moved curves before change
    /// </summary>
    private List<BezierCurve> m_PreventiveListOfMovedPointSets = null;
    /// <summary>
    /// Rectangle of the selection box
    /// </summary>
    private Rect? m_PreventiveBoundingRect = null;
    /// <summary>
    /// Status message shown when the mouse is released
    /// </summary>
    private string m_LastName = string.Empty;
    #endregion

    #region protected abstract, virtual methods
    /// <summary>
    /// Draw the correct markers for the tool
    /// </summary>
    /// <param name="drawingContext"></param>
    protected abstract void DrawOverlay(DrawingContext drawingContext);
    /// <summary>
    /// Hook for derived tools to start their own action on mouse down
    /// </summary>
    /// <param name="pointer">State of the pointer</param>
    /// <returns>true if MouseDown was handled here</returns>
    protected virtual bool CanStartEdit(PointerState pointer)
    {
        return false;
    }
    /// <summary>
    /// Hook for the mouse move case of the derived action
    /// </summary>
    /// <param name="pointer"></param>
    protected virtual void OnDragging(PointerState pointer) { }
    /// <summary>
    /// Hook for the mouse up case of the derived action
    /// </summary>
    /// <param name="pointer"></param>
    protected virtual void OnDragEnded(PointerState pointer) { }
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">The context we belong to</param>
    public BaseCurveTool(ToolContext context) : base(context)
    {
    }
    #endregion

    #region overridden tool methods
    /// <summary>
    /// Remove all selected curves
    /// </summary>
    public override void DeletePressed()
    {
        // The selected curves are collected first because removing strokes while walking the
        // selection would shift the indexes it refers to.
        List<BezierCurve> selectedCurves = new List<BezierCurve>();
        ForEachSelectedPoint(delegate (int iElemIndex, Curve shape, object WorkerInput)
        {
            selectedCurves.Add(shape[iElemIndex]);
        }, null);
        foreach (Curve shape in GetOwner().GetShapes())
        {
            int i = 0;
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // stroke into slot i.
            while (i < shape.GetStrokes().Count)
            {
                if (selectedCurves.Contains(shape[i]))
                {
                    shape.GetStrokes().RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
        GetOwner().RaiseStatusChanged(StringTable.hr(1176691823));
        // The selection is cleared after deletion, since its indexes would now point at other
        // strokes or past the end.
        GetOwner().GetSelectionSet().ClearUniverses();
        GetOwner().RaiseClearRequested();
        GetOwner().RaiseRefreshRequested();
    }

    /// <summary>
    /// Draw the correct markers for the tool
    /// </summary>
    /// <param name="drawingContext"></param>
    public override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        CanvasDrawStyles styles = GetOwner().GetDrawStyle();

        // Draw the bounds of the selected curves, unless a selection box is drawn
        Rect? selectedBounds = GetCurvesBounds();
        // While a selection box is being drawn, the magenta bounds and the tool overlay are hidden
        // so only the box is shown.
        if (selectedBounds.HasValue && m_ActionFlag != PointerMode.DrawBox)
        {
            Rect bound = selectedBounds.Value;
            drawingContext.DrawRectangle(null, styles.GetMagentaPen(), bound);
        }
        if (m_ActionFlag != PointerMode.DrawBox)
        {
            DrawOverlay(drawingContext);
        }
        // Draw selection box ?
        if (m_ActionFlag == PointerMode.DrawBox && m_PreventiveBoundingRect.HasValue)
        {
            drawingContext.DrawRectangle(null, styles.GetSoftPinkPen(), m_PreventiveBoundingRect.Value);
        }
    }

    /// <summary>
    /// On Mouse-down observation
    /// </summary>
    /// <param name="pointer"></param>
    protected override bool OnMouseDown(PointerState pointer)
    {
        // Control-click toggles selection and returns false even when it changed the selection, so
        // no drag action starts.
        if (ToggleCurveSelection(pointer))
        {
            return false;
        }
        // Extra handling in derived tool?
        if (CanStartEdit(pointer))
        {
            // Once a derived tool accepts the press, the remaining move and box steps are skipped
            // and later moves go to OnDragging.
            m_ActionFlag = PointerMode.DerivedAction;
            return true;
        }
        // The order matters: a press near an already selected curve moves the whole selection,
        // before the nearest single element is tried.
        if (TryStartMoveOfSelection(pointer))
        {
            return true;
        }
        if (TryStartMoveOfNearest(pointer))
        {
            return true;
        }
        // The selection box is the last choice, used only when no curve is close enough to move.
        if (TryStartSelectionBox(pointer))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// On Mouse move observation
    /// </summary>
    /// <param name="pointer"></param>
    protected override void OnMouseMove(PointerState pointer)
    {
        // Moves without a started action, such as hovering, do nothing.
        if (m_ActionFlag == PointerMode.NONE)
        {
            return;
        }
        if (m_ActionFlag == PointerMode.MoveCurves)
        {
            MoveSelectedCurves(pointer);
        }
        if (m_ActionFlag == PointerMode.DrawBox)
        {
            UpdateSelectionBox(pointer);
        }
        if (m_ActionFlag == PointerMode.DerivedAction)
        {
            OnDragging(pointer);
            GetOwner().RaiseRefreshRequested();
        }
    }

    /// <summary>
    /// On Mouse-up observation
    /// </summary>
    /// <param name="pointer"></param>
    protected override void OnMouseUp(PointerState pointer)
    {
        // The pending status message is shown only after a real drag, not for a simple click.
        if (IsDragging() && m_ActionFlag != PointerMode.NONE)
        {
            GetOwner().RaiseStatusChanged(m_LastName);
        }
        if (m_ActionFlag == PointerMode.DerivedAction)
        {
            OnDragEnded(pointer);
        }
        // Click without drag in selection box mode: select the nearest element or nothing
        if (!IsDragging() && m_ActionFlag == PointerMode.DrawBox)
        {
            if (ToolHitTesting.TrySelectNearestSegment(GetOwner(), pointer))
            {
                ToolHitTesting.TrySelectNearestRoute(GetOwner(), pointer);
            }
            else
            {
                GetOwner().GetSelectionSet().ClearUniverses();
            }
            GetOwner().RaiseClearRequested();
        }
        // All per-drag state is reset here so the next press starts from NONE with no stale copies
        // or box.
        m_PreventiveListOfMovedPointSets = null;
        m_ActionFlag = PointerMode.NONE;
        m_LastName = string.Empty;
        m_PreventiveBoundingRect = null;
    }

    /// <summary>
    /// Mouse wheel is handled like in the path edit tool
    /// </summary>
    public override bool OnMouseWheel(PointerState pointer, MouseWheelEventArgs e)
    {
        return new PathEditTool(GetOwner()).OnMouseWheel(pointer, e);
    }
    #endregion

    #region private methods
    /// <summary>
    /// With control pressed: toggle selection of the curve nearest to the mouse
    /// </summary>
    private bool ToggleCurveSelection(PointerState pointer)
    {
        if (!pointer.GetControlPressed())
        {
            return false;
        }
        Trace.WriteLine(StringTable.hr(1176691795));
        // The search starts at double.MaxValue so the first curve always becomes the candidate.
        double minDist = double.MaxValue;
        Curve nearestShape = null;
        BezierCurve nearestCurve = null;
        foreach (Curve shape in GetOwner().GetShapes())
        {
            foreach (BezierCurve curve in shape.GetStrokes())
            {
                double currentDist = ShapeHitTest.DistanceToCurvePath(pointer.GetPosition(), curve, GetOwner().GetDrawStyle());
                // The negated comparison also accepts equal distances, so among ties the last
                // curve in the loop wins.
                if (!(currentDist > minDist))
                {
                    minDist = currentDist;
                    nearestShape = shape;
                    nearestCurve = curve;
                }
            }
        }
        // Distances are compared in device units, so the 8.0 pick radius stays the same on screen
        // whatever the zoom.
        if (GetOwner().GetDrawStyle().ToDevice(minDist) > 8.0 || nearestShape == null || nearestCurve == null)
        {
            Trace.WriteLine(StringTable.hr(1176691780));
            // This returns true even when no curve was hit, so a control-click never falls through
            // to moving or box selection.
            return true;
        }
        // Selection is kept per shape: each mapping holds the shape index as its universe and the
        // stroke indexes as its channels.
        UniverseMapping mapping = GetOwner().GetSelectionSet().GetUniverses().Find(m => m.GetUniverse() == GetOwner().GetShapes().IndexOf(nearestShape));
        if (mapping == null)
        {
            UniverseMapping newMapping = new UniverseMapping();
            newMapping.SetUniverse(GetOwner().GetShapes().IndexOf(nearestShape));
            // No mapping for this shape yet, so a new one is created holding just the picked
            // stroke.
            newMapping.GetChannels().Add(nearestShape.GetStrokes().IndexOf(nearestCurve));
            GetOwner().GetSelectionSet().GetUniverses().Add(newMapping);
            GetOwner().RaiseClearRequested();
            return true;
        }
        int curveIndex = nearestShape.GetStrokes().IndexOf(nearestCurve);
        Trace.WriteLine(StringTable.hr(1176691753) + curveIndex.ToString());
        if (mapping.GetChannels().Contains(curveIndex))
        {
            mapping.GetChannels().Remove(curveIndex);
        }
        else
        {
            mapping.GetChannels().Add(curveIndex);
        }
        Trace.WriteLine(mapping.GetChannels().Count.ToString());
        GetOwner().RaiseClearRequested();
        Trace.WriteLine(mapping.GetChannels().Count.ToString());
        return true;
    }

    /// <summary>
    /// Start moving if the mouse is near an already selected curve
    /// </summary>
    private bool TryStartMoveOfSelection(PointerState pointer)
    {
        foreach (UniverseMapping mapping in GetOwner().GetSelectionSet().GetUniverses())
        {
            // Mappings whose shape index is out of range are skipped, so a stale selection cannot
            // index past the shape list.
            if (!Arrays.IsInArrayRange(mapping.GetUniverse(), GetOwner().GetShapes()))
            {
                continue;
            }
            Curve shape = GetOwner().GetShapes()[mapping.GetUniverse()];
            for (int i = 0; i < shape.GetStrokes().Count; i++)
            {
                if (!mapping.GetChannels().Contains(i))
                {
                    continue;
                }
                BezierCurve curve = shape.GetStrokes()[i];
                double currentDist = ShapeHitTest.DistanceToCurvePath(pointer.GetPosition(), curve, GetOwner().GetDrawStyle());
                // The first selected curve within 8 device units starts a move of the whole
                // selection.
                if (!(GetOwner().GetDrawStyle().ToDevice(currentDist) > 8.0))
                {
                    // Start drag action
                    m_ActionFlag = PointerMode.MoveCurves;
                    SetAnchorPoint(pointer.GetPosition());
                    m_LastName = StringTable.hr(1176691723);
                    // Originals are saved at press time because every move rebuilds the curves
                    // from these copies, not from the already moved ones.
                    SaveOriginalCurves();
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Select the nearest element and start moving it
    /// </summary>
    private bool TryStartMoveOfNearest(PointerState pointer)
    {
        // Both calls must succeed; when the segment selection fails, the route call is not made.
        if (ToolHitTesting.TrySelectNearestSegment(GetOwner(), pointer) && ToolHitTesting.TrySelectNearestRoute(GetOwner(), pointer))
        {
            // Start drag action
            m_ActionFlag = PointerMode.MoveCurves;
            SetAnchorPoint(pointer.GetPosition());
            m_LastName = StringTable.hr(1176691723);
            SaveOriginalCurves();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Move all selected curves by the mouse motion
    /// </summary>
    private void MoveSelectedCurves(PointerState pointer)
    {
        // Bounds come from the saved originals, so the clamp below uses the position at press
        // time, not the current one.
        Rect? originalBounds = BoundsCalculator.GetBounds(m_PreventiveListOfMovedPointSets, GetOwner().GetDrawStyle().PixelSize);
        if (!originalBounds.HasValue)
        {
            return;
        }
        double new_off_x = pointer.GetPosition().X - GetAnchorPoint().X;
        double new_off_y = pointer.GetPosition().Y - GetAnchorPoint().Y;
        // Ensure we do not move out of the bounds
        Rect CurrR = originalBounds.Value;
        // The offset is clamped so the moved bounds stay inside 0..1; for X = 0.2 and Right = 0.7
        // the X offset stays in -0.2..0.3.
        MathUtils.PutToRange(ref new_off_x, -CurrR.X, 1.0 - CurrR.Right);
        MathUtils.PutToRange(ref new_off_y, -CurrR.Y, 1.0 - CurrR.Bottom);
        Vector DeltaMotion = new Vector(new_off_x, new_off_y);
        // Shift only motion:
        if (pointer.GetShiftPressed())
        {
            // With shift held, only the larger axis of motion is kept; a tie keeps the Y motion.
            if (Math.Abs(DeltaMotion.X) > Math.Abs(DeltaMotion.Y))
            {
                DeltaMotion.Y = 0;
            }
            else
            {
                DeltaMotion.X = 0;
            }
        }
        // Do pixel-round, if requested
        if (GetOwner().GetEditState().GetUseGrid())
        {
            // Rounding is done with Floor on the value scaled by lo(); with lo() = 100, 0.1234
            // gives 0.12 and -0.1234 gives -0.13.
            Point rounded_motion = new Point(Math.Floor(DeltaMotion.X * GetOwner().GetEditState().GetGridResolution()) / GetOwner().GetEditState().GetGridResolution(), Math.Floor(DeltaMotion.Y * GetOwner().GetEditState().GetGridResolution()) / GetOwner().GetEditState().GetGridResolution());
            DeltaMotion = (Vector)rounded_motion;
        }
        // Replace every selected curve by its moved original
        int copyIndex = 0;
        // copyIndex relies on ForEachSelectedPoint visiting curves in the same order as
        // SaveOriginalCurves stored them.
        ForEachSelectedPoint(delegate (int iElemIndex, Curve shape, object WorkerInput)
        {
            // Each stroke is replaced by a fresh clone of its original, so offsets never add up
            // over several mouse moves.
            shape.GetStrokes()[iElemIndex] = m_PreventiveListOfMovedPointSets[copyIndex++].Clone();
            shape.GetStrokes()[iElemIndex].GetPoints().ForEach(delegate (LedLine point)
            {
                point.MoveMainPoint(point.GetMainPoint() + DeltaMotion);
            });
        }, null);
        GetOwner().RaiseRefreshRequested();
    }

    /// <summary>
    /// Start drawing a selection box if the mouse is inside the canvas
    /// </summary>
    private bool TryStartSelectionBox(PointerState pointer)
    {
        // A box can only start inside the normalized 0..1 canvas area.
        if (!MathUtils.IsInRange(pointer.GetPosition().X, 0.0, 1.0) || !MathUtils.IsInRange(pointer.GetPosition().Y, 0.0, 1.0))
        {
            return false;
        }
        SetAnchorPoint(pointer.GetPosition());
        m_ActionFlag = PointerMode.DrawBox;
        m_PreventiveBoundingRect = new Rect(GetAnchorPoint().X, GetAnchorPoint().Y, 0.0, 0.0);
        return true;
    }

    /// <summary>
    /// Resize the selection box and select all curves touching it
    /// </summary>
    private void UpdateSelectionBox(PointerState pointer)
    {
        m_PreventiveBoundingRect = WPFUtils.PointsToRect(pointer.GetPosition(), GetAnchorPoint());
        // The selection is rebuilt from scratch on every move, so curves that leave the box are
        // deselected.
        GetOwner().GetSelectionSet().ClearUniverses();
        ForEachPoint(SelectCurveInBox, null);
        GetOwner().RaiseClearRequested();
    }

    /// <summary>
    /// Select the curve if its bounds touch the selection box
    /// </summary>
    private void SelectCurveInBox(int iElemIndex, Curve shape, object WorkerInput)
    {
        Rect? curveBounds = BoundsCalculator.GetBounds(shape[iElemIndex], GetOwner().GetDrawStyle().PixelSize);
        if (!curveBounds.HasValue)
        {
            return;
        }
        // The test uses the curve's bounding rectangle, so a curve is selected when its bounds
        // touch the box, even if the line itself does not.
        if (!WPFGeometry.AreRectsTouching(curveBounds.Value, m_PreventiveBoundingRect.Value))
        {
            return;
        }
        GetOwner().AddNodeSelection(shape, shape[iElemIndex]);
    }
    #endregion

    #region protected methods
    /// <summary>
    /// Bounding rectangle of all selected curves
    /// </summary>
    protected Rect? GetCurvesBounds()
    {
        Rect? bounds = null;
        // Curves without bounds are skipped; the result stays null when no selected curve has
        // bounds.
        ForEachSelectedPoint(delegate (int iElemIndex, Curve shape, object WorkerInput)
        {
            Rect? curveBounds = BoundsCalculator.GetBounds(shape[iElemIndex], GetOwner().GetDrawStyle().PixelSize);
            if (!curveBounds.HasValue)
            {
                return;
            }
            if (!bounds.HasValue)
            {
                bounds = curveBounds;
                return;
            }
            bounds = WPFGeometry.GetBoundingRect(bounds.Value, curveBounds.Value);
        }, null);
        return bounds;
    }

    /// <summary>
    /// Keep copies of all selected curves before change
    /// </summary>
    protected void SaveOriginalCurves()
    {
        m_PreventiveListOfMovedPointSets = new List<BezierCurve>();
        ForEachSelectedPoint(delegate (int iElemIndex, Curve shape, object WorkerInput)
        {
            m_PreventiveListOfMovedPointSets.Add(shape[iElemIndex].Clone());
        }, null);
    }

    protected string GetPendingMessage()
    {
        return m_LastName;
    }

    protected void SetPendingMessage(string message)
    {
        m_LastName = message;
    }

    protected Point GetAnchorPoint()
    {
        return m_LeftDownMousePos;
    }

    protected void SetAnchorPoint(Point point)
    {
        m_LeftDownMousePos = point;
    }

    protected List<BezierCurve> GetOriginalCurves()
    {
        return m_PreventiveListOfMovedPointSets;
    }

    protected bool IsEditing()
    {
        return m_ActionFlag != PointerMode.NONE;
    }
    #endregion
}
