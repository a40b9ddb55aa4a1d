using System;
using System.Collections.Generic;
using ValneVio.Editor;
using ValneVio.Mathematics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// Tool that rotates the selected curves around the centre of their combined bounds by dragging a
/// corner handle.
/// </summary>
internal sealed class RotateTool : BaseCurveTool
{
    private RotationState? rotationState;

    public RotateTool(ToolContext b) : base(b)
    {
    }

    public override string Name => "Rotate";

    public override BitmapImage ToolIcon => new BitmapImage(new Uri(@"pack://application:,,,/Reactivo;component/Resources/Images/Rotate.png", UriKind.Absolute));

    protected override void DrawOverlay(DrawingContext b)
    {
        Rect? c = GetCurvesBounds();
        if (!c.HasValue)
        {
            return;
        }
        // Hides the corner markers while a rotation is underway.
        if (IsEditing())
        {
            return;
        }
        Rect d = c.Value;
        CanvasDrawStyles e = GetOwner().GetDrawStyle();
        DrawCorner(b, d.TopLeft, 5d * e.PixelSize);
        DrawCorner(b, d.TopRight, 5d * e.PixelSize);
        DrawCorner(b, d.BottomLeft, 5d * e.PixelSize);
        DrawCorner(b, d.BottomRight, 5d * e.PixelSize);
    }

    private void DrawCorner(DrawingContext b, Point c, double d)
    {
        b.DrawEllipse(GetOwner().GetDrawStyle().GetPinkBrush(), null, c, 2d * d, 2d * d);
    }

    protected override bool CanStartEdit(PointerState b)
    {
        Rect? c = GetCurvesBounds();
        if (!c.HasValue) 
        {
            return false;
        }

        Rect d = c.Value;
        // Rotation centre is the bounds centre at the moment the drag starts and stays fixed for
        // the whole drag.
        Point e = new Point(d.X + d.Width / 2d, d.Y + d.Height / 2d);
        List<RotationHandle> f = new List<RotationHandle>();
        f.Add(new RotationHandle(d.TopLeft, e, true, true));
        f.Add(new RotationHandle(d.TopRight, e, true, true));
        f.Add(new RotationHandle(d.BottomLeft, e, true, true));
        f.Add(new RotationHandle(d.BottomRight, e, true, true));
        foreach (RotationHandle g in f)
        {
            if (ShapeHitTest.IsWithinTolerance(g.handle, b.GetPosition(), (DrawSettings)GetOwner().GetDrawStyle()))
            {
                RotationState h = default(RotationState);
                h.SetHandle(g);
                rotationState = h;
                SetPendingMessage("Rotating...");
                // Originals are kept so each drag step rotates from the starting shape, which
                // avoids adding up rounding error.
                SaveOriginalCurves();
                return true;
            }
        }
        return false;
    }

    protected override void OnDragging(PointerState b)
    {
        RotateCallback c = new RotateCallback();
        c.owner = this;
        if (!rotationState.HasValue) 
        {
            return;
        }

        RotationState d = rotationState.Value;
        Vector e = d.GetHandle().handle - d.GetHandle().center;
        Vector f = b.GetPosition() - d.GetHandle().center;
        d.angle = Vectors.VectorAngleInRad(e, f);
        // Gives the angle a sign so the rotation follows the pointer's direction.
        if (Vectors.V1IsLeftOfV2(e, f))
        {
            d.angle = -d.angle;
        }
        if (b.GetShiftPressed()) 
        {
            double h = MathUtils.RadToDeg(d.angle);
            // With Shift held, snaps to the nearest step of 22.5 degrees: 50 degrees gives 45.
            h = Math.Round(h / 22.5, MidpointRounding.AwayFromZero) * 22.5;
            d.angle = MathUtils.DegToRad(h);
        }
        rotationState = d;
        // Resets the index into the saved originals, which are visited in the same order as the
        // selected strokes.
        c.index = 0;
        ForEachSelectedPoint(c.ApplyRotation, null);
    }

    /// <summary>
    /// Rotates the main point and both side points, so curve handles turn with their point.
    /// </summary>
    private void RotateCurve(BezierCurve b)
    {
        b.GetPoints().ForEach(delegate(LedLine c)
        {
            Point d = RotateAroundCenter(c.GetMainPoint(), rotationState.Value);
            Point e = RotateAroundCenter(c.GetLeftPoint(), rotationState.Value);
            Point f = RotateAroundCenter(c.GetRightPoint(), rotationState.Value);
            c.MoveMainPoint(d);
            c.SetLeftPoint(e);
            c.SetRightPoint(f);
        });
    }

    private static Point RotateAroundCenter(Point b, RotationState c)
    {
        double d = b.X - c.GetHandle().center.X;
        double e = b.Y - c.GetHandle().center.Y;
        Vectors.Rotate(ref d, ref e, Math.Cos(c.angle), Math.Sin(c.angle));
        b.X = d + c.GetHandle().center.X;
        b.Y = e + c.GetHandle().center.Y;
        return b;
    }
    #region Nested Types

    private sealed class RotateCallback
    {
        public RotateTool owner;

        public int index;

        internal void ApplyRotation(int b, Curve c, object d)
        {
            // Restores the stroke from its saved original before rotating, so the rotation is
            // absolute rather than stacked on the last step.
            c.GetStrokes()[b] = owner.GetOriginalCurves()[index++].Clone();
            owner.RotateCurve(c.GetStrokes()[b]);
        }
    }

    private struct RotationHandle
    {
        public Point handle;

        public Point center;

        public bool isRotatable;

        public bool isEnabled;

        public RotationHandle(Point b, Point c, bool d, bool e)
        {
            handle = b;
            center = c;
            isRotatable = d;
            isEnabled = e;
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

        public void SetHandle(RotationHandle b)
        {
            handle = b;
        }
    }
    #endregion
}
