/*
 * Rotates the selected strokes around the center of their bounding box by dragging one of four
 * corner handles. CanStartEdit picks the handle under the pointer and saves the original curves;
 * OnDragging turns the pointer's angle around the center into a rotation and rebuilds each
 * selected stroke from its saved original, so rotations never pile up across drag events.
 * DrawOverlay shows the handles only while no drag is running.
 */
using System;
using System.Collections.Generic;
using ValneVio.Editor;
using ValneVio.Mathematics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

internal sealed class RotateTool : BaseCurveTool
{
    /// <summary>
    /// Null until a handle is picked; then holds that handle with its center and the current angle
    /// in radians.
    /// </summary>
    private RotationState? rotationState;

    public RotateTool(ToolContext context) : base(context)
    {
    }

    public override string Name => "Rotate";

    public override BitmapImage ToolIcon => new BitmapImage(new Uri(@"pack://application:,,,/Reactivo;component/Resources/Images/Rotate.png", UriKind.Absolute));

    protected override void DrawOverlay(DrawingContext drawingContext)
    {
        Rect? curvesBounds = GetCurvesBounds();
        if (!curvesBounds.HasValue)
        {
            return;
        }
        if (IsEditing())
        {
            return;
        }
        Rect bounds = curvesBounds.Value;
        CanvasDrawStyles styles = GetOwner().GetDrawStyle();
        // Each corner dot is a filled circle with a radius of 10 pixels, twice the size passed
        // here.
        DrawCorner(drawingContext, bounds.TopLeft, 5d * styles.PixelSize);
        DrawCorner(drawingContext, bounds.TopRight, 5d * styles.PixelSize);
        DrawCorner(drawingContext, bounds.BottomLeft, 5d * styles.PixelSize);
        DrawCorner(drawingContext, bounds.BottomRight, 5d * styles.PixelSize);
    }

    private void DrawCorner(DrawingContext drawingContext, Point corner, double size)
    {
        drawingContext.DrawEllipse(GetOwner().GetDrawStyle().GetPinkBrush(), null, corner, 2d * size, 2d * size);
    }

    protected override bool CanStartEdit(PointerState pointer)
    {
        Rect? curvesBounds = GetCurvesBounds();
        if (!curvesBounds.HasValue) 
        {
            return false;
        }

        Rect bounds = curvesBounds.Value;
        // The center is fixed here when the drag starts and stored in the handle, so the drag
        // keeps turning around it even as the bounds change.
        Point center = new Point(bounds.X + bounds.Width / 2d, bounds.Y + bounds.Height / 2d);
        List<RotationHandle> handles = new List<RotationHandle>();
        handles.Add(new RotationHandle(bounds.TopLeft, center, true, true));
        handles.Add(new RotationHandle(bounds.TopRight, center, true, true));
        handles.Add(new RotationHandle(bounds.BottomLeft, center, true, true));
        handles.Add(new RotationHandle(bounds.BottomRight, center, true, true));
        foreach (RotationHandle candidate in handles)
        {
            // The first handle within the hit tolerance of the pointer wins, and the angle starts
            // at 0 from default(RotationState).
            if (ShapeHitTest.IsWithinTolerance(candidate.handle, pointer.GetPosition(), (DrawSettings)GetOwner().GetDrawStyle()))
            {
                RotationState state = default(RotationState);
                state.SetHandle(candidate);
                rotationState = state;
                SetPendingMessage("Rotating...");
                SaveOriginalCurves();
                return true;
            }
        }
        return false;
    }

    protected override void OnDragging(PointerState pointer)
    {
        RotateCallback callback = new RotateCallback();
        callback.owner = this;
        if (!rotationState.HasValue) 
        {
            return;
        }

        RotationState state = rotationState.Value;
        // The angle between center-to-handle and center-to-pointer is unsigned, so its sign is
        // flipped when the handle vector lies left of the pointer vector.
        Vector handleVector = state.GetHandle().handle - state.GetHandle().center;
        Vector pointerVector = pointer.GetPosition() - state.GetHandle().center;
        state.angle = Vectors.VectorAngleInRad(handleVector, pointerVector);
        if (Vectors.V1IsLeftOfV2(handleVector, pointerVector))
        {
            state.angle = -state.angle;
        }
        if (pointer.GetShiftPressed()) 
        {
            double degrees = MathUtils.RadToDeg(state.angle);
            // With Shift held, snaps to the nearest step of 22.5 degrees: 50 degrees gives 45.
            degrees = Math.Round(degrees / 22.5, MidpointRounding.AwayFromZero) * 22.5;
            state.angle = MathUtils.DegToRad(degrees);
        }
        // RotationState is a struct inside a Nullable, so the changed copy must be written back
        // for RotateCurve to see the new angle.
        rotationState = state;
        // Resetting to 0 on each drag event makes index walk GetOriginalCurves in the order
        // ForEachSelectedPoint reports strokes, so both must visit the selected strokes in the
        // same order.
        callback.index = 0;
        ForEachSelectedPoint(callback.ApplyRotation, null);
    }

    /// <summary>
    /// Main, left and right points are rotated together, so each point keeps its shape relative to
    /// its neighbours.
    /// </summary>
    private void RotateCurve(BezierCurve curve)
    {
        curve.GetPoints().ForEach(delegate(LedLine line)
        {
            Point mainPoint = RotateAroundCenter(line.GetMainPoint(), rotationState.Value);
            Point leftPoint = RotateAroundCenter(line.GetLeftPoint(), rotationState.Value);
            Point rightPoint = RotateAroundCenter(line.GetRightPoint(), rotationState.Value);
            line.MoveMainPoint(mainPoint);
            line.SetLeftPoint(leftPoint);
            line.SetRightPoint(rightPoint);
        });
    }

    /// <summary>
    /// Shifts the point to coordinates relative to the handle's center, rotates it by the stored
    /// angle and shifts it back; with center (10, 10), the point (12, 10) is rotated as the offset
    /// (2, 0).
    /// </summary>
    private static Point RotateAroundCenter(Point point, RotationState state)
    {
        double offsetX = point.X - state.GetHandle().center.X;
        double offsetY = point.Y - state.GetHandle().center.Y;
        Vectors.Rotate(ref offsetX, ref offsetY, Math.Cos(state.angle), Math.Sin(state.angle));
        point.X = offsetX + state.GetHandle().center.X;
        point.Y = offsetY + state.GetHandle().center.Y;
        return point;
    }
    #region Nested Types

    private sealed class RotateCallback
    {
        public RotateTool owner;

        public int index;

        internal void ApplyRotation(int strokeIndex, Curve shape, object arg)
        {
            // The stroke is first replaced by a clone of its saved original and only then rotated,
            // so each drag event applies the whole angle to the untouched shape.
            shape.GetStrokes()[strokeIndex] = owner.GetOriginalCurves()[index++].Clone();
            owner.RotateCurve(shape.GetStrokes()[strokeIndex]);
        }
    }

    private struct RotationHandle
    {
        public Point handle;

        public Point center;

        public bool isRotatable;

        public bool isEnabled;

        public RotationHandle(Point handlePoint, Point centerPoint, bool rotatable, bool enabled)
        {
            handle = handlePoint;
            center = centerPoint;
            isRotatable = rotatable;
            isEnabled = enabled;
        }
    }

    private struct RotationState
    {
        public double angle;

        private RotationHandle handle;

        public RotationHandle GetHandle()
        {
            return handle;
        }

        public void SetHandle(RotationHandle rotationHandle)
        {
            handle = rotationHandle;
        }
    }
    #endregion
}
