/*
 * Renders one laser frame into an off-screen bitmap and turns mouse and wheel input into pan, zoom
 * and point selection. Frame coordinates, treated as a 65536-unit square centred on zero, go
 * through TransformPoint using the current offset, zoom and the bitmap size from SetBitmapSize.
 * Draw, hit testing in SelectPointAt and panning all share that one mapping. Paint does nothing
 * until SetBitmapSize has created a bitmap. Selection is held as an index into frame.Points and is
 * checked against the current frame before use.
 */
namespace ValneVio.Laser.LaserDebug
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Drawing;
    using global::System.Drawing.Drawing2D;
    using global::System.Linq;
    using global::System.Windows.Forms;

    internal class LFrameView
    {
        private const float DragSensitivityX = 10f;
        private const float DragSensitivityY = 10f;

        private LFrame frame;

        /// <summary>
        /// Set only by a left press that misses every point; cleared on any button release.
        /// </summary>
        private bool isDragging = false;
        private Bitmap bitmap;
        private Point dragStartPoint;
        private Point lastDragPoint;

        /// <summary>
        /// Pan in frame units, subtracted from each coordinate before the zoom is applied.
        /// </summary>
        private PointF offset = new PointF(0f, 0f);

        private float zoom = 1f;

        private FrameDisplayProps displayProps = new FrameDisplayProps();

        /// <summary>
        /// -1 means none; replacing Frame does not reset it, so it may lie past the end, which
        /// PointSelected checks.
        /// </summary>
        private Int32 selectedPointIndex = -1;

        public LFrameView()
        {
        }

        private Boolean PointSelected
        {
            get
            {
                if (!FrameValid) return false;
                if (0 <= selectedPointIndex &&
                    selectedPointIndex < frame.Points.Length)
                    return true;
                return false;
            }
        }
        private Boolean FrameValid => frame != null;
        internal FrameDisplayProps DisplayProps
        {
            get { return displayProps; }
            set { displayProps = value; }
        }

        internal LFrame Frame
        {
            get { return frame; }
            set { frame = value; }
        }

        internal Int32 SelectedPointIndex
        {
            get { return selectedPointIndex; }
            set { selectedPointIndex = value; }
        }

        /// <summary>
        /// A non-positive size drops the bitmap, which turns Paint into a no-op.
        /// </summary>
        public void SetBitmapSize(Int32 width, Int32 height)
        {
            if (width <= 0 || height <= 0)
            {
                bitmap = null;
                return;
            }

            bitmap = new Bitmap(width, height);
        }

        public void SelectNextPoint()
        {
            if (!FrameValid) return;
            // With no valid selection, including an index left over from a larger frame, selection
            // starts at 0; otherwise it advances and wraps from the last point to 0.
            if (!PointSelected)
            {
                selectedPointIndex = 0;
                return;
            }

            selectedPointIndex++;
            if (selectedPointIndex >= frame.Points.Length) selectedPointIndex = 0;
        }

        public void SelectPreviousPoint()
        {
            if (!FrameValid) return;
            // From -1 this goes to -2 and wraps to the last point; on an empty frame the result is
            // -1.
            selectedPointIndex--;
            if (selectedPointIndex < 0) selectedPointIndex = frame.Points.Length - 1;
        }

        public override String ToString()
        {
            if (!FrameValid) return DebugStringTable.DecodeDebugString(1956835875, 1680764135, 306365014);
            var result = frame.ToString();
            // The selected index and point are appended only when the index is in range for the
            // current frame.
            if (PointSelected)
                result = result + DebugStringTable.DecodeDebugString(770195682, 1680764149, 306365000) + selectedPointIndex +
                         DebugStringTable.DecodeDebugString(1203440208, 1680764147, 306364992) + frame.Points[selectedPointIndex];
            return result;
        }

        public void Paint(Graphics screenGraphics)
        {
            if (bitmap == null) return;
            // The whole bitmap is cleared to black on every paint, so nothing from the previous
            // frame remains.
            using (var graphics = Graphics.FromImage(bitmap))
                graphics.Clear(Color.Black);
            if (frame != null)
                Draw(bitmap);
            screenGraphics.DrawImage(bitmap, 0, 0);
        }

        /// <summary>
        /// Expects Frame to be set and the bitmap field to exist, since TransformPoint scales by
        /// that field's size rather than by the argument's; Paint meets both conditions.
        /// </summary>
        public void Draw(Bitmap bitmap)
        {
            var graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var pen = new Pen(Color.Black);
            var solidBrush = new SolidBrush(displayProps.pointsColor);
            SizeF size;
            var pointF = new PointF(0f, 0f);
            var pointF2 = new PointF(0f, 0f);
            var font = ValneVio.GUIUtils.Utils.GetSafeFont(20f);
            var solidBrush2 = new SolidBrush(displayProps.multiplierColor);
            var points = frame.Points;
            if (points.Length == 0)
            {
                graphics.Dispose();
                pen.Dispose();
                solidBrush.Dispose();
                solidBrush2.Dispose();
                font.Dispose();
                return;
            }
            // Runs one step past the end and wraps to index 0, so the last segment closes the
            // outline back to the first point; iteration 0 only records a start, so point 0's
            // marker and multiplier are drawn on the final pass.
            for (var i = 0;
                i <= points.Length;
                i++)
            {
                var index = i;
                if (index == points.Length) index = 0;
                pointF2.X = points[index].x;
                pointF2.Y = points[index].y;
                TransformPoint(ref pointF2);
                if (i == 0)
                {
                    pointF = pointF2;
                    continue;
                }

                if (displayProps.drawPoints)
                {
                    solidBrush.Color = displayProps.pointsColor;
                    size = displayProps.pointSize;
                    if (index == selectedPointIndex)
                    {
                        solidBrush.Color = displayProps.selectedPointColor;
                        size = displayProps.selectedPointSize;
                    }

                    graphics.FillRectangle(solidBrush, pointF2.X - size.Width / 2, pointF2.Y - size.Height / 2, size.Width, size.Height);
                }

                if (displayProps.drawMultipliers)
                {
                    var point = pointF2;
                    solidBrush2.Color = points[index].IsBlank
                        ? displayProps.blankMultiplierColor
                        : displayProps.multiplierColor;
                    // Blank points lift their multiplier label 10 pixels, and labels appear only
                    // for multipliers other than 1.
                    if (points[index].IsBlank) point.Y -= 10;
                    if (points[index].multiplier != 1)
                        graphics.DrawString(points[index].multiplier.ToString(), font, solidBrush2, point);
                }

                // A blank end point draws no segment but still becomes the start of the next one.
                if (points[index].IsBlank)
                {
                    pointF = pointF2;
                    continue;
                }

                // Each segment takes the colour of its end point.
                pen.Color = Color.FromArgb(points[index].r, points[index].g, points[index].b);
                graphics.DrawLine(pen, pointF, pointF2);
                pointF = pointF2;
            }

            graphics.Dispose();
            pen.Dispose();
            solidBrush.Dispose();
            solidBrush2.Dispose();
            font.Dispose();
        }

        /// <summary>
        /// The right button resets zoom and pan and returns false. A left press on a point selects
        /// it and returns false; a miss restores the previous selection, which SelectPointAt
        /// cleared first, and starts a drag, returning true.
        /// </summary>
        public bool MouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                zoom = 1f;
                offset = new PointF(0f, 0f);
                return false;
            }

            if (e.Button != MouseButtons.Left) return false;
            dragStartPoint = new Point(e.X, e.Y);
            var selectedPoint = selectedPointIndex;
            var pointSelected = SelectPointAt(dragStartPoint);
            if (pointSelected) return false;
            selectedPointIndex = selectedPoint;
            lastDragPoint = dragStartPoint;
            isDragging = true;
            return true;
        }

        public void MouseMove(MouseEventArgs e)
        {
            if (!isDragging) return;
            // Adding back the previous displacement and subtracting the new one nets -10 × (e.X -
            // lastDragPoint.X); for example a 5-pixel move right lowers offset.X by 50 frame
            // units, which shifts the drawing right because offset is subtracted in
            // TransformPoint.
            offset.X += DragSensitivityX * (lastDragPoint.X - dragStartPoint.X);
            offset.Y += DragSensitivityY * (lastDragPoint.Y - dragStartPoint.Y);
            offset.X -= DragSensitivityX * (e.X - dragStartPoint.X);
            offset.Y -= DragSensitivityY * (e.Y - dragStartPoint.Y);
            lastDragPoint = new Point(e.X, e.Y);
        }

        public void MouseUp(MouseEventArgs e)
        {
            isDragging = false;
        }

        public void MouseWheel(Int16 wheelDelta)
        {
            // A delta of 120 adds 24 to the zoom; a negative delta divides the zoom instead, so it
            // stays positive.
            zoom = wheelDelta >= 0 ? zoom + wheelDelta / 5f : zoom / (1f - wheelDelta / 5f);
        }

        private Boolean SelectPointAt(Point location)
        {
            selectedPointIndex = -1;
            if (frame == null || frame.TotalNumberOfPoints == 0) return false;
            var points = frame.Points;
            var pointF = new PointF(0f, 0f);
            for (var i = 0;
                i < points.Length;
                i++)
            {
                pointF.X = points[i].x;
                pointF.Y = points[i].y;
                TransformPoint(ref pointF);
                // A hit needs under 10 pixels on both axes in bitmap space, and the lowest index
                // wins when points overlap.
                if (Math.Abs(pointF.X - location.X) < 10f && Math.Abs(pointF.Y - location.Y) < 10f)
                {
                    selectedPointIndex = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Y is negated so positive frame Y points up, both axes scale by bitmap.Width to keep the
        /// aspect ratio, and Y is then re-centred vertically. Example with an 800×600 bitmap, zoom
        /// 1 and no pan: frame (0,0) gives X = 32768/65536×800 = 400 and Y = 400 − 400 + 300 = 300,
        /// the centre.
        /// </summary>
        private void TransformPoint(ref PointF point)
        {
            point.X = (point.X - offset.X) * zoom + 65536f / 2f;
            point.X = point.X / 65536f * bitmap.Width;
            point.Y = (-point.Y - offset.Y) * zoom + 65536f / 2f;
            point.Y = point.Y / 65536f * bitmap.Width;
            point.Y = point.Y - bitmap.Width / 2 + bitmap.Height / 2;
        }
    }
}
