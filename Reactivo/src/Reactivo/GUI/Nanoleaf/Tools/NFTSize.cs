/*
 * Scales a selected device's capture area by dragging a corner of its bounding box while the
 * opposite corner stays fixed. Square handles are drawn at the four corners. A press near one
 * records that corner, with the opposite corner as the pivot. Each mouse move scales the
 * press-time area about the pivot by the pointer's distance from the pivot compared with the
 * original corner's.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Reactivo.Data.Devices.Nanoleaf;
using WPFDrawing = System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf.Tools
{
    internal class NFTSize : NFTMove
    {
        /// <summary>
        /// Pairs a grabbed corner with the pivot and the axes that may change; every context built
        /// in TryToStartChildTransform enables both axes.
        /// </summary>
        private struct ResizeContext
        {
            public Point resizePtStart;        // point where user started
            public Point resizeOrigin;         // pivot 
            public bool resizeX;
            public bool resizeY;

            public ResizeContext(Point resizePtStart, Point resizeOrigin, bool resizeX, bool resizeY)
            {
                this.resizePtStart = resizePtStart;
                this.resizeOrigin = resizeOrigin;
                this.resizeX = resizeX;
                this.resizeY = resizeY;
            }
        }
        private struct SizeTransf
        {
            public double NewSizeX { get; set; }
            public double NewSizeY { get; set; }
            public ResizeContext Resize { get; set; }
        }

        /// <summary>
        /// Null when no corner is being dragged; set by TryToStartChildTransform and read on each
        /// mouse move.
        /// </summary>
        private SizeTransf? currentSizeTransf;

        public NFTSize(NFContext context) : base(context)
        {
        }

        public override string Name
        {
            get { return "Size"; }
        }

        public override BitmapImage ToolIcon
        {
            get => new BitmapImage(new Uri("pack://application:,,,/Assets/Move.ico", UriKind.Absolute));
        }

        protected override void DrawChildControls(DrawChildControlsContext cont)
        {
            var scb = new WPFDrawing.SolidColorBrush(cont.ControlsColor);

            var screenBoundary = GetBoundingRectPoints(cont.Device.CaptureArea);
            if (screenBoundary == null)
                return;

            screenBoundary.ForEach(pt =>
            {
                double r = cont.DeviceDraw.PixelSize * 8 / 2;
                var rect = new Rect(pt.X - r, pt.Y - r, 2 * r, 2 * r);
                cont.DeviceDraw.DrawContext.DrawRectangle(scb, null, rect);
            });
        }

        protected override bool TryToStartChildTransform(ChildTransformContext cont)
        {
            double minDist = double.MaxValue;
            var boundary = GetBoundingRectPoints(cont.Device.CaptureArea);
            if (boundary == null)
                return false;
            List<ResizeContext> resCtx = new List<ResizeContext>();
            // These indexes rely on GetBoundingRectPoints order, so index + 2 (mod 4) is the
            // diagonally opposite corner.
            resCtx.Add(new ResizeContext(boundary[0], boundary[2], true, true));    // TopLeft to BottomRight
            resCtx.Add(new ResizeContext(boundary[1], boundary[3], true, true));    // TopRight to BottomLeft
            resCtx.Add(new ResizeContext(boundary[2], boundary[0], true, true));    // BottomRight to TopLeft
            resCtx.Add(new ResizeContext(boundary[3], boundary[1], true, true));    // BottomLeft to TopRight

            currentSizeTransf = null;
            foreach (var rc in resCtx)
            {
                double dist = 0;
                if (ArePointsNear(rc.resizePtStart, cont.MouseInfo.GetPosition(), out dist))
                {
                    if (dist < minDist)
                    {
                        minDist = dist;
                        currentSizeTransf = new SizeTransf() { Resize = rc };
                    }
                }
            }
            return currentSizeTransf != null;
        }

        protected override void MouseMoveChild(ChildTransformContext cont)
        {
            if (currentSizeTransf == null)
                return;

            var st = currentSizeTransf.Value;
            Vector vec1 = st.Resize.resizePtStart - st.Resize.resizeOrigin;
            // A zero-width or zero-height box would divide by zero below, so the move is ignored.
            if (vec1.X == 0 && st.Resize.resizeX)
                return;
            if (vec1.Y == 0 && st.Resize.resizeY)
                return;

            // The scale factor is the pointer's offset from the pivot over the grabbed corner's
            // offset: pivot X 0, corner X 0.5 and pointer X 0.75 give 1.5, and a pointer past the
            // pivot gives a negative factor that mirrors the area.
            if (st.Resize.resizeX)
                st.NewSizeX = (cont.MouseInfo.GetPosition().X - st.Resize.resizeOrigin.X) / vec1.X;
            if (st.Resize.resizeY)
                st.NewSizeY = (cont.MouseInfo.GetPosition().Y - st.Resize.resizeOrigin.Y) / vec1.Y;

            // Moves the pivot to the origin, scales, and moves it back, so the pivot corner keeps
            // its position.
            WPFDrawing.Matrix mo =
                (new WPFDrawing.TranslateTransform(-st.Resize.resizeOrigin.X, -st.Resize.resizeOrigin.Y).Value) *
                (new WPFDrawing.ScaleTransform(st.NewSizeX, st.NewSizeY).Value) *
                (new WPFDrawing.TranslateTransform(st.Resize.resizeOrigin.X, st.Resize.resizeOrigin.Y).Value);

            // Transforms StartArea into the current point array each time, so scales do not
            // compound across moves.
            for (int i = 0; i < StartArea.Points.Length; i++)
                cont.Device.CaptureArea.Points[i] = mo.Transform(StartArea.Points[i]);
        }
    }
}
