/*
 * Edits a piecewise linear function by drawing its points in a screen rectangle and turning mouse
 * actions into changes to function.Points. Points live in the function's AreaRect and are mapped
 * to and from drawRect by PointLogicalToGUI and GUIPointToLogical, with Y flipped so larger values
 * sit higher. Dragging and the SelectedPoint setters clamp X between the neighbouring points and Y
 * to AreaRect, so an X-ordered list stays ordered. A double click adds a point through AddPoint
 * and a right click deletes the selected one. SetDrawArea should be called before drawing or hit
 * testing, as drawRect starts all zero.
 */
namespace ValneVio.Laser
{
    using global::System;
    using global::System.Drawing;
    using global::System.Linq;
    using global::ValneVio.GUIUtils;
    using global::ValneVio.Mathematics;

    internal class LinearFunctionEditor
    {
        private const Int32 HitTolerance = 10;

        private LinearFunction function;

        /// <summary>
        /// -1 means no point is selected; the index is checked against Points.Length before each
        /// use.
        /// </summary>
        private Int32 selectedIndex = -1;
        private Boolean dragging;
        private Rectangle drawRect;
        public static Color LineColor = Color.FromArgb(255, 180, 120, 0);
        public static Color SelectedPtColor = Color.Red;

        public LinearFunctionEditor(LinearFunction lFunc)
        {
            function = lFunc;
        }

        public Int32 SelectedPointX
        {
            get
            {
                // With no selection the getters report the area's left edge for X and its bottom
                // for Y.
                if (0 <= selectedIndex && selectedIndex < function.Points.Length) return function.Points[selectedIndex].X;
                return function.AreaRect.X;
            }
            set
            {
                if (0 <= selectedIndex && selectedIndex < function.Points.Length)
                {
                    Int32 minX, maxX;
                    minX = function.AreaRect.X;
                    maxX = function.AreaRect.Right;
                    // Neighbouring points bound X; the first and last points are bounded by the
                    // area's edges instead.
                    if (selectedIndex > 0) minX = function.Points[selectedIndex - 1].X;
                    if (selectedIndex < function.Points.Length - 1) maxX = function.Points[selectedIndex + 1].X;
                    MathUtils.PutToRange(ref value, minX, maxX);
                    function.Points[selectedIndex].X = value;
                }
            }
        }

        public Int32 SelectedPointY
        {
            get
            {
                if (0 <= selectedIndex && selectedIndex < function.Points.Length) return function.Points[selectedIndex].Y;
                return function.AreaRect.Bottom;
            }
            set
            {
                if (0 <= selectedIndex && selectedIndex < function.Points.Length)
                {
                    MathUtils.PutToRange(ref value, function.AreaRect.Y, function.AreaRect.Bottom);
                    function.Points[selectedIndex].Y = value;
                }
            }
        }

        public void SetDrawArea(Rectangle drawArea)
        {
            drawRect = drawArea;
        }

        public void Draw(Graphics gr)
        {
            var pen = new Pen(LineColor, 2);
            // With no points the function is drawn as a flat line along the bottom of drawRect.
            if (function.Points.Length == 0)
            {
                gr.DrawLine(pen, drawRect.X, drawRect.Bottom, drawRect.Right, drawRect.Bottom);
                return;
            }

            var pt = PointLogicalToGUI(function.Points[0]);
            // The curve is extended horizontally from the left edge to the first point and from
            // the last point to the right edge.
            gr.DrawLine(pen, drawRect.X, pt.Y, pt.X, pt.Y);
            for (Int32 i = 1;
                i < function.Points.Length;
                i++)
            {
                var next = PointLogicalToGUI(function.Points[i]);
                gr.DrawLine(pen, pt.X, pt.Y, next.X, next.Y);
                pt = next;
            }

            gr.DrawLine(pen, pt.X, pt.Y, drawRect.Right, pt.Y);
            var rectanglePen = new Pen(LineColor, 2);
            for (Int32 i = 0;
                i < function.Points.Length;
                i++)
            {
                var guiPoint = PointLogicalToGUI(function.Points[i]);
                if (i == selectedIndex)
                    rectanglePen.Color = SelectedPtColor;
                else
                    rectanglePen.Color = LineColor;
                // Each point gets a 4×4 marker centred on it, red when selected.
                gr.DrawRectangle(rectanglePen, guiPoint.X - 2, guiPoint.Y - 2, 4, 4);
            }

            if (0 <= selectedIndex && selectedIndex < function.Points.Length)
            {
                // The selected point's coordinates are drawn centred in the whole area in
                // half-transparent white.
                var text = String.Format(LaserStringTable2.LoadString(1611068718, 1680764153, 2067637796), SelectedPointX, SelectedPointY);
                var font = Utils.GetSafeFont(8, LaserStringTable2.LoadString(175817323, 1680764147, 2067637822), FontStyle.Bold);
                Brush brush = new SolidBrush(Color.FromArgb(128, 255, 255, 255));
                var format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                gr.DrawString(text, font, brush, drawRect, format);
            }
        }

        public void LButtonDblClk(Point where)
        {
            // The test is half-open: Right and Bottom lie outside, so a click on those edges adds
            // nothing.
            if (where.X < drawRect.X || drawRect.Right <= where.X ||
                where.Y < drawRect.Y ||
                drawRect.Bottom <= where.Y)
                return;
            var ptLogical = GUIPointToLogical(where);
            function.AddPoint(ptLogical);
        }

        public void LButtonDn(Point where, out Boolean capture)
        {
            selectedIndex = -1;

            capture = false;
            for (Int32 i = 0;
                i < function.Points.Length;
                i++)
            {
                var guiPoint = PointLogicalToGUI(function.Points[i]);
                // The first point within under 10 pixels on both axes wins, and capture tells the
                // caller a drag has begun.
                if (Math.Abs(where.X - guiPoint.X) < 10 && Math.Abs(where.Y - guiPoint.Y) < 10)
                {
                    selectedIndex = i;
                    dragging = capture = true;
                    return;
                }
            }
        }

        public void MouseMove(Point where)
        {
            // Same clamping as the SelectedPointX and SelectedPointY setters, applied to the
            // pointer position converted to logical units.
            if (!dragging || selectedIndex < 0 || selectedIndex >= function.Points.Length) return;
            var pt = GUIPointToLogical(where);
            Int32 minX, maxX;
            Int32 newX, newY;
            minX = function.AreaRect.X;
            maxX = function.AreaRect.Right;
            if (selectedIndex > 0) minX = function.Points[selectedIndex - 1].X;
            if (selectedIndex < function.Points.Length - 1) maxX = function.Points[selectedIndex + 1].X;
            newX = pt.X;
            newY = pt.Y;
            MathUtils.PutToRange(ref newX, minX, maxX);
            MathUtils.PutToRange(ref newY, function.AreaRect.Y, function.AreaRect.Bottom);
            function.Points[selectedIndex].X = newX;
            function.Points[selectedIndex].Y = newY;
        }

        public void MouseUp(Point where)
        {
            dragging = false;
        }

        public void RButtonDn(Point where)
        {
            if (selectedIndex < 0 || selectedIndex >= function.Points.Length) return;
            // Removal builds a new array one shorter, copying the points before and after the
            // selected index, and leaves nothing selected.
            var newPts = new Point[function.Points.Length - 1];
            for (Int32 i = 0;
                i < selectedIndex;
                i++)
                newPts[i] = function.Points[i];
            for (Int32 i = selectedIndex + 1;
                i < function.Points.Length;
                i++)
                newPts[i - 1] = function.Points[i];
            function.Points = newPts;
            selectedIndex = -1;
        }

        /// <summary>
        /// Example with AreaRect (0,0,100,100) and drawRect (10,10,200,100): logical (50,25) gives
        /// x = 10 + 200×0.5 = 110 and y = 10 + 100×(1 − 0.25) = 85. The casts truncate toward zero.
        /// </summary>
        private Point PointLogicalToGUI(Point destPt)
        {
            Single fx = (Single)(destPt.X - function.AreaRect.X) / function.AreaRect.Width;
            Single x, y;
            x = drawRect.X + drawRect.Width * fx;
            fx = 1 - (Single)(destPt.Y - function.AreaRect.Y) / function.AreaRect.Height;
            y = drawRect.Y + drawRect.Height * fx;
            return new Point((Int32)x, (Int32)y);
        }

        /// <summary>
        /// Inverse of PointLogicalToGUI: GUI (110,85) maps back to (50,25) in the example above.
        /// The division is in Single, so an empty drawRect yields non-finite values rather than an
        /// exception.
        /// </summary>
        private Point GUIPointToLogical(Point pt)
        {
            Single fx = (Single)(pt.X - drawRect.X) / drawRect.Width;
            Single x;
            Single y;
            x = function.AreaRect.X + function.AreaRect.Width * fx;
            fx = 1 - (Single)(pt.Y - drawRect.Y) / drawRect.Height;
            y = function.AreaRect.Y + function.AreaRect.Height * fx;
            return new Point((Int32)x, (Int32)y);
        }
    }
}
