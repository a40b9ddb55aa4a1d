/*
 * Lets the user drag single corners of a selected device's capture area, reshaping it instead of
 * moving or scaling it as a whole. Drawing outlines the area and marks each corner with a square.
 * A press picks the nearest corner within reach, and each mouse move rebuilds the area from the
 * press-time snapshot with only that corner replaced.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Reactivo.Data.Devices;
using Reactivo.Data.Devices.Nanoleaf;
using WPFDrawing = System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf.Tools
{
    class NFTEnvelope : NFTMove
    {
        private int? ptIndex;

        public NFTEnvelope(NFContext context) : base(context)
        {
            // Turns off the base class's red bounding rectangle, so only the polygon outline and
            // the corner squares are drawn.
            IsDrawingControlRect = false;
        }

        public override string Name
        {
            get { return "Envelope"; }
        }

        public override BitmapImage ToolIcon
        {
            get { return new BitmapImage(new Uri("pack://application:,,,/Assets/Envelope.ico", UriKind.Absolute)); }
        }

        protected override void DrawChildControls(DrawChildControlsContext cont)
        {
            var pts = cont.Device.CaptureArea.PointsToList();

            var scb = new WPFDrawing.SolidColorBrush(cont.ControlsColor);
            var p = new WPFDrawing.Pen(scb, 2 * cont.DeviceDraw.PixelSize);

            double size = 8 * cont.DeviceDraw.PixelSize;
            for (int i = 0; i < pts.Count; i++)
            {
                // The modulo closes the outline: for four points the last edge joins point 3 back
                // to point 0.
                int j = (i + 1) % pts.Count;
                cont.DeviceDraw.DrawContext.DrawLine(p, pts[i], pts[j]);

                var vertex = new Rect(pts[i].X - size/2.0, pts[i].Y - size / 2.0, size, size);
                cont.DeviceDraw.DrawContext.DrawRectangle(scb, null, vertex);
            }
        }

        protected override bool TryToStartChildTransform(ChildTransformContext cont)
        {
            var pts = cont.Device.CaptureArea.PointsToList();

            // Reset first so that a press missing every corner leaves no stale index for
            // MouseMoveChild.
            ptIndex = null;
            double minDist = double.MaxValue;
            for (int i = 0; i < pts.Count; i++)
            {
                double dist = 0;
                if (ArePointsNear(pts[i], cont.MouseInfo.GetPosition(), out dist))
                {
                    if (dist < minDist)
                    {
                        minDist = dist;
                        ptIndex = i;
                    }
                }
            }

            return ptIndex != null;
        }

        protected override void MouseMoveChild(ChildTransformContext cont)
        {
            if (ptIndex == null)
                return;

            // Cloning StartArea and assigning a new object keeps every move relative to the press
            // and leaves the snapshot intact.
            var newArea = StartArea.Clone();
            newArea.Points[ptIndex.Value] = cont.MouseInfo.GetPosition();

            cont.Device.CaptureArea = newArea;
        }

        protected override void MouseUpChild(ChildTransformContext cont)
        {
            ptIndex = null;
        }
    }
}
