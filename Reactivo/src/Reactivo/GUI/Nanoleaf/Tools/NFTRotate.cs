/*
 * Rotates a selected device's capture area about the centre of its bounding box. Rotate icons are
 * drawn at the four box corners, and a press near one starts the rotation. Each mouse move turns
 * the press-time area by the angle between the press point and the pointer, as seen from that
 * centre, with Shift snapping to 22.5-degree steps. The icons and box are hidden while rotating
 * and shown again on release.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Reactivo.Data.Devices.Nanoleaf;
using ValneVio.Mathematics;
using WPFDrawing = System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf.Tools
{
    class NFTRotate : NFTMove
    {
        private BitmapImage rotateIcon;
        /// <summary>
        /// Icons turned by 90, 180, 270 and 360 degrees, one per box corner in
        /// GetBoundingRectPoints order, so index 0 goes with the top-left corner.
        /// </summary>
        private TransformedBitmap[] rotatedImages = new TransformedBitmap[4];
        private Point? startRotationPt = null;

        public NFTRotate(NFContext context) : base(context)
        {
            rotateIcon = new BitmapImage();
            rotateIcon.BeginInit();
            rotateIcon.UriSource = new Uri(@"pack://application:,,,/Assets/Rotate.ico");
            rotateIcon.EndInit();

            for (int i = 0; i < 4; i++)
            {
                var rot = new WPFDrawing.RotateTransform((i + 1) * 90);
                rotatedImages[i] = new TransformedBitmap(rotateIcon, rot);
            }
        }

        public override string Name
        {
            get { return "Rotate"; }
        }

        public override BitmapImage ToolIcon
        {
            get => new BitmapImage(new Uri("pack://application:,,,/Assets/Rotate.ico", UriKind.Absolute));
        }

        protected override void DrawChildControls(DrawChildControlsContext cont)
        {
            if (!IsDrawingControlRect)
                return;

            var boundary = GetBoundingRectPoints(cont.Device.CaptureArea);
            if (boundary == null)
                return;

            // Half the icon's pixel size, converted through DrawSettings.FromDevice, so each icon
            // is centred on its corner.
            double w = Context.DrawSettings.FromDevice(rotateIcon.PixelWidth / 2);
            double h = Context.DrawSettings.FromDevice(rotateIcon.PixelHeight / 2);
            for (int i = 0; i < boundary.Count; i++)
            {
                var pt = boundary[i];
                var bounds = new Rect(pt.X - w, pt.Y - h, w * 2, h * 2);
                cont.DeviceDraw.DrawContext.DrawImage(rotatedImages[i], bounds);
            }
        }

        protected override bool TryToStartChildTransform(ChildTransformContext cont)
        {
            var boundary = GetBoundingRectPoints(cont.Device.CaptureArea);
            if (boundary == null)
                return false;

            double minDist = double.MaxValue;
            startRotationPt = null;
            foreach (var pt in boundary)
            {
                double dist = 0;
                if (ArePointsNear(pt, cont.MouseInfo.GetPosition(), out dist))
                {
                    if (dist < minDist)
                    {
                        minDist = dist;
                        // Stores the pointer position, not the corner, so the first move starts at
                        // a zero angle and the area does not jump.
                        startRotationPt = cont.MouseInfo.GetPosition();
                        IsDrawingControlRect = false;
                    }
                }
            }
            return startRotationPt != null;
        }

        protected override void MouseMoveChild(ChildTransformContext cont)
        {
            if (startRotationPt == null)
                return;

            var startBoundary = GetBoundingRectPoints(StartArea);
            if (startBoundary == null)
                return;

            // Averaging the four corners of the press-time box gives its centre; for example,
            // corners (0,0), (1,0), (1,1) and (0,1) give (0.5, 0.5).
            Point center = new Point();
            startBoundary.ForEach(pt =>
            {
                center.X += pt.X;
                center.Y += pt.Y;
            });
            center.X /= startBoundary.Count;
            center.Y /= startBoundary.Count;

            Vector vec1 = startRotationPt.Value - center;
            Vector vec2 = cont.MouseInfo.GetPosition() - center;

            double angle = ValneVio.Mathematics.Vectors.VectorAngleInRad(vec1, vec2);
            // Flips the angle's sign when V1IsLeftOfV2 holds, so the turn follows the direction of
            // the drag.
            if (ValneVio.Mathematics.Vectors.V1IsLeftOfV2(vec1, vec2))
                angle = -angle;

            angle = ValneVio.Mathematics.MathUtils.RadToDeg(angle);

            // Snapping example: 30 degrees gives 30/22.5 = 1.33, rounded to 1, so 22.5; 34 degrees
            // gives 1.51, rounded to 2, so 45.
            if (cont.MouseInfo.GetShiftPressed())
                angle = Math.Round(angle / 22.5, MidpointRounding.AwayFromZero) * 22.5;

            // WPF matrices apply left to right to points, so this moves the centre to the origin,
            // rotates, and moves it back, giving a rotation about the centre.
            var mo =
                new WPFDrawing.TranslateTransform(-center.X, -center.Y).Value *
                new WPFDrawing.RotateTransform(angle).Value *
                new WPFDrawing.TranslateTransform(center.X, center.Y).Value;

            // Writes into the device's existing point array from StartArea each time, so the
            // result depends only on the current pointer position.
            for (int i = 0; i < cont.Device.CaptureArea.Points.Length; i++)
                cont.Device.CaptureArea.Points[i] = mo.Transform(StartArea.Points[i]);
        }

        protected override void MouseUpChild(ChildTransformContext cont)
        {
            IsDrawingControlRect = true;
            startRotationPt = null;
        }
    }
}
