/*
 * Provides the shared pointer behaviour for the Nanoleaf editing tools: selecting a device by
 * clicking inside its capture area, dragging the whole area, and passing presses near
 * tool-specific handles to subclasses. A left press picks a capture mode and snapshots the
 * device's capture area. Mouse moves then rebuild the area from that snapshot, directly or through
 * the subclass, and call Context.CallDataChanged. A left release ends the mode. Subclasses draw
 * handles in DrawChildControls and rely on GetBoundingRectPoints giving corners in top-left,
 * top-right, bottom-right, bottom-left order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Reactivo.Data.Devices;
using Reactivo.Data.Devices.Nanoleaf;
using ValneVio.Mathematics;
using WPFDrawing = System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf.Tools
{
    internal abstract class NFTMove : NFTool
    {
        /// <summary>
        /// Subclasses clear this to hide the red bounding rectangle drawn for each selected device.
        /// </summary>
        protected bool IsDrawingControlRect { get; set; } = true;
        public NFTMove(NFContext context) : base(context)
        {
        }

        public override void Delete()
        {
        }

        public override void Draw(DeviceDrawContext ddc)
        {
            base.Draw(ddc);

            foreach (var d in Context.Data.Devices)
            {
                if (Context.IsSelected(d))
                {
                    // Semi-transparent red; the same colour goes to DrawChildControls so the
                    // handles match the box.
                    var scb = new WPFDrawing.SolidColorBrush(WPFDrawing.Color.FromArgb(200, 255, 0, 0));
                    var p = new WPFDrawing.Pen(scb, ddc.PixelSize);

                    var pts = CaptureAreaToPts(d.CaptureArea);
     
                    var rect = ValneVio.WPF.WPFGeometry.GetBoundingRect(pts);
                    if (IsDrawingControlRect)
                    {
                        for (int i = 0; i < pts.Count; i++)
                        {
                            ddc.DrawContext.DrawRectangle(null, p, rect.Value);
                        }
                    }
                    DrawChildControls(new DrawChildControlsContext() { DeviceDraw = ddc, BoundaryPoints = pts, BoundaryRect = rect.Value, ControlsColor = scb.Color, Device = d });
                }
            }
        }

        protected abstract void DrawChildControls(DrawChildControlsContext cont);

        protected class DrawChildControlsContext
        {
            public DrawChildControlsContext()
            {
            }

            public DeviceDrawContext DeviceDraw { get; set; }
            public List<Point> BoundaryPoints { get; set; }
            public Rect BoundaryRect { get; set; }
            public WPFDrawing.Color ControlsColor { get; set; }
            public NanoleafDevice Device { get; set; }
        }

        /// <summary>
        /// Records what the current press is doing: nothing, dragging the whole area, or a subclass
        /// handle transform.
        /// </summary>
        private enum Capturing
        {
            None,
            Move,
            Child
        }
        private Capturing captureType = Capturing.None;
        /// <summary>
        /// Copy of the selected device's capture area taken at the press; moves transform this
        /// copy, so changes do not build up across mouse-move events.
        /// </summary>
        private CaptureArea startArea;

        protected virtual bool TryToStartChildTransform(ChildTransformContext cont)
        {
            return false;
        }

        protected virtual void MouseMoveChild(ChildTransformContext cont)
        {
        }

        protected virtual void MouseUpChild(ChildTransformContext cont)
        {
        }

        /// <summary>
        /// Order matters. With no selection, a press can only select and move a device. With a
        /// selection, a subclass handle wins first, then a press inside the bounding box moves the
        /// device, and otherwise another device under the pointer is selected and moved. Returns
        /// true when a capture mode was started.
        /// </summary>
        protected override bool OnLeftDown(PointerState mc)
        {
            var device = Context.GetSelectedDevice();
            if(device == null)
            {
                // A press on empty space also leaves nothing selected, because
                // TryToSelectOtherDevice clears the selection before searching.
                if(TryToSelectOtherDevice(mc.GetPosition()))
                {
                    device = Context.GetSelectedDevice();
                    if (device == null)
                        return false;

                    startArea = device.CaptureArea.Clone();
                    captureType = Capturing.Move;
                    return true;
                }
                return false;
            }

            var cont = new ChildTransformContext() { MouseInfo = mc, Device = device };
            if (TryToStartChildTransform(cont))
            {
                startArea = device.CaptureArea.Clone();
                captureType = Capturing.Child;
                return true;
            }
            else
            {
                var rect = ValneVio.WPF.WPFGeometry.GetBoundingRect(CaptureAreaToPts(device.CaptureArea));
                if (rect.Value.Contains(mc.GetPosition()))
                {
                    startArea = device.CaptureArea.Clone();
                    captureType = Capturing.Move;
                    return true;
                }

                if (TryToSelectOtherDevice(mc.GetPosition()))
                {
                    device = Context.GetSelectedDevice();
                    if (device == null)
                        return false;

                    startArea = device.CaptureArea.Clone();
                    captureType = Capturing.Move;
                    return true;
                }
            }

            return false;
        }

        protected override void OnMouseMove(PointerState mc)
        {
            var device = Context.GetSelectedDevice();
            if (device == null)
                return;

            if (captureType == Capturing.Move)
            {
                var rect = ValneVio.WPF.WPFGeometry.GetBoundingRect(CaptureAreaToPts(StartArea));
                if (!rect.HasValue)
                    return;

                // Clamps the drag so the box's left and top edges stay at or above -1 and its
                // right and bottom edges at or below 2; for a box with X = 0.2 and Right = 0.8, dx
                // is limited to -1.2 through 1.2.
                double minDX = -rect.Value.X - 1;
                double minDY = -rect.Value.Y - 1;
                double maxDX = 2 - rect.Value.Right;
                double maxDY = 2 - rect.Value.Bottom;

                // The offset is measured from StartMovePos and applied to the press-time area, not
                // added up per event.
                Vector delta = mc.GetPosition() - StartMovePos;
                double x = delta.X;
                double y = delta.Y;

                ValneVio.Mathematics.MathUtils.PutToRange(ref x, minDX, maxDX);
                ValneVio.Mathematics.MathUtils.PutToRange(ref y, minDY, maxDY);
                delta = new Vector(x, y);

                var area = StartArea.Clone();
                for (int i = 0; i < area.Points.Length; i++)
                    area.Points[i] += delta;

                device.CaptureArea = area;
                // Notifying after each step lets the view model redraw and update devices while
                // dragging.
                Context.CallDataChanged();
            }
            else if (captureType == Capturing.Child)
            {
                MouseMoveChild(new ChildTransformContext() { MouseInfo = mc, Device = device });
                // Subclasses change the device in MouseMoveChild; the notification is sent here on
                // their behalf.
                Context.CallDataChanged();
            }
        }

        protected override void OnLeftUp(PointerState mc)
        {
            if(captureType == Capturing.Child)
            {
                var device = Context.GetSelectedDevice();
                if (device != null)
                    MouseUpChild(new ChildTransformContext() { MouseInfo = mc, Device = device });
            }
            // Reset on every release, so moves without a new press do nothing.
            captureType = Capturing.None;
        }

        protected class ChildTransformContext
        {
            public ChildTransformContext()
            {
            }

            public PointerState MouseInfo { get; set; }
            public NanoleafDevice Device { get; set; }
        }

        /// <summary>
        /// Clears the selection, then selects the first device in list order whose capture area
        /// contains pos and raises the selection-changed callback; if none contains it, the
        /// selection stays empty and false is returned.
        /// </summary>
        private bool TryToSelectOtherDevice(System.Windows.Point pos)
        {
            Context.Selection.Clear();

            for (int i = 0; i < Context.Data.Devices.Count; i++)
            {
                var d = Context.Data.Devices[i];
                var devicePts = CaptureAreaToPts(d.CaptureArea);

                if(IsPtInRect(pos, devicePts))
                {
                    Context.Selection.SelectDevices(i);
                    Context.CallSelectionChanged();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the first four points into triangles 0-1-2 and 2-3-0, which together cover the
        /// quadrilateral when the diagonal from 0 to 2 lies inside it, as in any convex one.
        /// </summary>
        private bool IsPtInRect(Point pos, List<Point> rectPts)
        {
            // rectPts clockwise
            return Triangle.PointInTriangle(pos, rectPts[0], rectPts[1], rectPts[2]) || Triangle.PointInTriangle(pos, rectPts[2], rectPts[3], rectPts[0]);
        }

        /// <summary>
        /// Returns the box corners as top-left, top-right, bottom-right, bottom-left, or null when
        /// no box is formed; NFTRotate and NFTSize index into this order.
        /// </summary>
        protected List<Point> GetBoundingRectPoints(CaptureArea area)
        {
            var rect = GetBoundingRect(area);
            if (!rect.HasValue)
                return null;

            return new List<Point>()
            {
                rect.Value.TopLeft, rect.Value.TopRight, rect.Value.BottomRight, rect.Value.BottomLeft
            };
        }

        protected Rect? GetBoundingRect(CaptureArea area)
        {
            return ValneVio.WPF.WPFGeometry.GetBoundingRect(CaptureAreaToPts(area));
        }

        protected List<Point> CaptureAreaToPts(CaptureArea area)
        {
            var pts = new List<Point>();

            for (int i = 0; i < area.Points.Length; i++)
                pts.Add(area.Points[i]);

            return pts;
        }

        protected CaptureArea StartArea
        {
            get => startArea;
        }
    }
}
