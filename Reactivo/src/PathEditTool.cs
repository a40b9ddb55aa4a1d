/*
 * Canvas tool for editing the segments of the selected route. The mouse wheel over a segment's
 * midpoint changes its LED count. A click there opens a dialog for LED count, pixel diameter and
 * gradient, and DrawJoint paints the highlight for one segment. The dialog applies values live
 * through ApplyDialogResult, which reads editedLine and isFirstLine, so EditLine sets both before
 * showing it. Values confirmed by wheel or dialog also become the defaults for new lines.
 */
using System;

internal sealed class PathEditTool : Shell.ToolBase
{
    /// <summary>
    /// Line that the open dialog edits; ApplyDialogResult writes to it.
    /// </summary>
    private LedLine editedLine;

    /// <summary>
    /// True when the edited line is the route's first segment, whose LED count is shown and stored
    /// shifted by one.
    /// </summary>
    private bool isFirstLine;

    public PathEditTool(ToolContext context)
        : base(context)
    {
    }

    /// <summary>
    /// Fills a capsule around the straight line from vertex index to the next vertex. Its radius is
    /// half the vertex's pixel diameter times the screen pixel size, so a diameter of 10 at pixel
    /// size 0.5 gives 2.5. The last vertex, or a next vertex at the same place, gets only a circle.
    /// The path starts behind pp along the segment, arcs to one side, runs to p1, arcs around its
    /// far end and comes back along the other side. It is filled with the selection brush and drawn
    /// with no pen.
    /// </summary>
    public static void DrawJoint(ToolContext context, int index, BezierCurve curve,
        System.Windows.Media.DrawingContext dc)
    {
        CanvasDrawStyles style = context.GetDrawStyle();
        System.Windows.Media.GeometryGroup group = new System.Windows.Media.GeometryGroup();
        System.Windows.Point pp = curve.GetPoints()[index].GetMainPoint();
        double radius = curve.GetPoints()[index].GetPixelDiameter() / 2 * style.GetPrimaryScreenPixelSize();

        double dist;

        System.Windows.Media.EllipseGeometry eg = new System.Windows.Media.EllipseGeometry(pp, radius, radius);

        if (index == curve.GetPoints().Count - 1)
        {
            group.Children.Add(eg);
            dc.DrawGeometry(style.GetSelectionStrokeBrush(), null, group);
            return;
        }

        System.Windows.Point p1 = curve.GetPoints()[index + 1].GetMainPoint();
        System.Windows.Vector vv = p1 - pp;
        dist = vv.Length;
        if (0.0 == dist)
        {
            group.Children.Add(eg);
            dc.DrawGeometry(style.GetSelectionStrokeBrush(), null, group);
            return;
        }
        vv.X = (vv.X / dist) * radius;
        vv.Y = (vv.Y / dist) * radius;

        System.Windows.Media.PathFigure pf = new System.Windows.Media.PathFigure();
        pf.StartPoint = pp - vv;

        System.Windows.Vector vn = ValneVio.Mathematics.MathUtils.RotateVectorCW(-Math.PI / 2.0, vv);

        System.Windows.Media.PathSegmentCollection ps = new System.Windows.Media.PathSegmentCollection();
        ps.Add(new System.Windows.Media.ArcSegment(pp + vn, new System.Windows.Size(radius, radius),
                0.0, false, System.Windows.Media.SweepDirection.Counterclockwise, true));

        ps.Add(new System.Windows.Media.LineSegment(p1 + vn, true));

        ps.Add(new System.Windows.Media.ArcSegment(p1 + vv, new System.Windows.Size(radius, radius),
                0.0, false, System.Windows.Media.SweepDirection.Counterclockwise, true));

        vn = ValneVio.Mathematics.MathUtils.RotateVectorCW(Math.PI / 2.0, vv);

        ps.Add(new System.Windows.Media.ArcSegment(p1 + vn, new System.Windows.Size(radius, radius),
                0.0, false, System.Windows.Media.SweepDirection.Counterclockwise, true));

        ps.Add(new System.Windows.Media.LineSegment(pp + vn, true));

        ps.Add(new System.Windows.Media.ArcSegment(pp - vv, new System.Windows.Size(radius, radius),
                0.0, false, System.Windows.Media.SweepDirection.Counterclockwise, true));

        pf.Segments = ps;
        pf.IsClosed = true;

        System.Windows.Media.PathFigureCollection pfc = new System.Windows.Media.PathFigureCollection();
        pfc.Add(pf);

        System.Windows.Media.PathGeometry pg = new System.Windows.Media.PathGeometry();
        pg.Figures = pfc;
        dc.DrawGeometry(style.GetSelectionStrokeBrush(), null, pg);
    }

    public override string Name
    {
        get
        {
            return StringTable.Get(1176692036);
        }
    }

    public override void DeletePressed()
    {
    }

    public override bool OnMouseWheel(PointerState pointer,
        System.Windows.Input.MouseWheelEventArgs e)
    {
        // Any modifier key leaves the wheel to other handlers.
        if (pointer.GetControlPressed() || pointer.GetShiftPressed() || pointer.GetAltPressed())
            return false;

        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
            return false;

        // Each segment is hit-tested at its midpoint (u = 0.5) with a tolerance of 20, and the
        // first match wins.
        for (int i = 0; i < curve.GetPoints().Count - 1; i++)
        {
            // mouse is hovering over a line connecting 2 vertexes
            if (ShapeHitTest.IsWithinTolerance(
                    GeometryUtils.GetPointAndDirection(curve[i],
                            curve[i + 1], 0.5).Item1, pointer.GetPosition(), 20,
                    GetOwner().GetDrawStyle()))
            {
                int t = curve[i].GetLedCount();

                if (e.Delta > 0)
                    t++;
                else
                    t--;

                // Keeps the count within 1..10000, so scrolling down at 1 stays at 1.
                ValneVio.Mathematics.MathUtils.PutToRange(ref t, 1, 10000);

                curve[i].SetLedCount(t);

                // and keep track of the bezier selected
                Curve shape = GetOwner().GetSelectedShape();
                int index = 0;
                // index stays 0 when no shape is selected, and is -1 when the curve is not among
                // the shape's strokes.
                if (shape != null)
                    index = shape.GetStrokes().IndexOf(curve);

                // keep last led count as default
                LedLine.SetDefaultLedCount(t);

                GetOwner().RaiseTitleChanged(StringTable.Get(1176692012) + i + StringTable.Get(1176691981) + index.ToString());
                GetOwner().RaiseRefreshRequested();

                return true;
            }
        }

        // With no segment under the pointer, the base tool handles the wheel.
        return base.OnMouseWheel(pointer, e);
    }

    protected override bool OnMouseDown(PointerState pointer)
    {
        BezierCurve curve = GetOwner().GetSelectedCurve();
        if (curve == null)
            return false;

        for (int i = 0; i < curve.GetPoints().Count - 1; i++)
        {
            // mouse is hovering over a line connecting 2 vertexes
            if (ShapeHitTest.IsWithinTolerance(
                    GeometryUtils.GetPointAndDirection(curve[i],
                            curve[i + 1], 0.5).Item1, pointer.GetPosition(), 20,
                    GetOwner().GetDrawStyle()))
            {
                EditLine(curve[i], i == 0);
                return true;
            }
        }

        return false;
    }

    private void EditLine(LedLine line, bool isFirst)
    {
        editedLine = line;
        // The clone matters on cancel, because the dialog's live callback may already have changed
        // the line.
        LedLine backup = line.Clone();

        Shell.LedLineDefaultsDlg dialog =
            new Shell.LedLineDefaultsDlg();
        dialog.SetFirstValue(line.GetLedCount());
        dialog.SetSecondValue(line.GetPixelDiameter());
        dialog.SetScale(line.GetGradient());

        dialog.ApplyCallback = ApplyDialogResult;

        dialog.Owner = GetOwner().GetHostWindow();

        isFirstLine = isFirst;
        // The first segment shows one more than its stored count, with a minimum of 2, and
        // ApplyDialogResult subtracts 1 again: a stored 5 shows as 6, and entering 8 stores 7.
        if (isFirstLine)
        {
            dialog.SetFirstValue(line.GetLedCount() + 1);
            dialog.MinimumValue = 2;
        }

        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            line.SetLedCount(backup.GetLedCount());
            line.SetPixelDiameter(backup.GetPixelDiameter());
            line.SetGradient(backup.GetGradient());

            GetOwner().RaiseRefreshRequested();
            return;
        }

        // Confirmed values become the defaults for lines created later.
        LedLine.SetDefaultLedCount(editedLine.GetLedCount());
        LedLine.SetDefaultPixelDiameter(editedLine.GetPixelDiameter());
        LedLine.SetDefaultGradient(editedLine.GetGradient());

        GetOwner().RaiseStatusChanged(StringTable.Get(1176692220));
        GetOwner().RaiseRefreshRequested();
    }

    public void ApplyDialogResult(Shell.LedLineDefaultsDlg d)
    {
        if (isFirstLine)
        {
            editedLine.SetLedCount(d.GetFirstValue() - 1);
        }
        else
        {
            editedLine.SetLedCount(d.GetFirstValue());
        }

        editedLine.SetPixelDiameter(d.GetSecondValue());
        editedLine.SetGradient(d.GetScale());
        GetOwner().RaiseRefreshRequested();
    }
}
