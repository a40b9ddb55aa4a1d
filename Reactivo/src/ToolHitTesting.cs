/// <summary>
/// Extension methods on ToolContext that select by pointer position; distances are measured in
/// model units and compared against 8 after conversion to device units. TrySelectNearestSegment
/// selects a whole shape, and when several shapes are close it keeps the last one enumerated.
/// TrySelectNearestRoute looks only inside the selected shape and takes the curve with the smallest
/// distance, the first one on a tie. Both raise a clear request after selecting.
/// </summary>
internal static class ToolHitTesting
{
    public static bool TrySelectNearestSegment(
        this ToolContext context,
        PointerState pointer)
    {
        Curve db = null;

        foreach (Curve shape in context.GetShapes())
        {
            double length = ShapeHitTest.DistanceToShape(
                shape,
                pointer.GetPosition());

            // to device coords
            if (context.GetDrawStyle().ToDevice(length) < 8)
                db = shape;
        }

        if (db == null)
            return false;

        context.SelectNode(db, null, null);
        context.RaiseClearRequested();
        return true;
    }

    public static bool TrySelectNearestRoute(
        this ToolContext context,
        PointerState pointer)
    {
        Curve scen =
            context.GetSelectedShape();

        if (scen == null)
            return false;

        double dist = double.MaxValue;
        BezierCurve db = null;

        foreach (BezierCurve d in scen.GetStrokes())
        {
            double l = ShapeHitTest.DistanceToCurve(
                d,
                pointer.GetPosition());
            if (l < dist)
            {
                dist = l;
                db = d;
            }
        }

        // to device coords
        if (db == null || context.GetDrawStyle().ToDevice(dist) > 8)
            return false;

        context.SelectNode(scen, db, null);
        context.RaiseClearRequested();
        return true;
    }
}
