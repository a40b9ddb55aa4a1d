/*
 * Models a panel device: it holds connection values (address, token, name, serial), a panel layout
 * and a capture area, and turns them into frames, editor drawings, selectors and a renderer.
 * ConvertToFrame, Draw and GetSelectors share one placement pipeline. GetLayoutBoundingRect
 * collects every panel's ToShape outline, GetLayoutNormalizeMatrix maps that box onto the unit
 * square, and CaptureArea.Transform places the result in scene space. ResetCaptureArea fits the
 * capture area to the layout's aspect ratio inside the unit square. The curve id is fetched once
 * from workspace settings and then stored, so frames and selectors from one device agree on it.
 */
using Reactivo.Data.Devices.Nanoleaf.Communication.Layout;
using Reactivo.Data.Frames;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.GUI;
using ValneVio.Mathematics;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValneVio.WPF;
using ValneVio.Xml;
using Reactivo.Data.Devices.Nanoleaf.Communication;

namespace Reactivo.Data.Devices.Nanoleaf
{
    /// <summary>
    /// Represents a Nanoleaf Device
    /// </summary>
    public class NanoleafDevice : IDevice3RD
    {
        /// <summary>
        /// Default pixel diameter for new Devices
        /// </summary>
        public static int DefaultPixelDiameter { get; set; } = 50;

        /// <summary>
        /// DisplayName -> Nanoleaf
        /// </summary>
        public string DisplayName
        {
            get
            {
                return "Nanoleaf";
            }
        }

        /// <summary>
        /// IP Address of the Nanoleaf
        /// </summary>
        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        /// <summary>
        /// The Auth-token
        /// </summary>
        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }

        /// <summary>
        /// The Nanoleaf Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// The Serial Number of the Device
        /// </summary>
        public string Serial
        {
            get
            {
                return serial;
            }
            set
            {
                serial = value;
            }
        }

        /// <summary>
        /// Layout of the Panels
        /// </summary>
        public LayoutNF Layout
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
            }
        }

        /// <summary>
        /// DeviceIdentifier for Nanoleaf
        /// </summary>
        public DeviceIdentifier ID
        {
            get
            {
                // Built anew on each read with the current Serial as custom identifier, so the
                // identifier follows any later change to Serial.
                return new DeviceIdentifier() { Type = DeviceIdentifier.DevType.Nanoleaf, CustomIdentifier = Serial };
            }
        }

        /// <summary>
        /// The Capture Area of the Nanoleaf
        /// </summary>
        public CaptureArea CaptureArea
        {
            get
            {
                return captureArea;
            }
            set
            {
                captureArea = value;
            }
        }

        /// <summary>
        /// The PixelDiameter of the Pixels for Rendering
        /// </summary>
        public int PixelDiameter
        {
            get
            {
                return pixelDiameter;
            }
            set
            {
                pixelDiameter = value;
            }
        }

        /// <summary>
        /// The Gradient of the Pixels for Rendering
        /// </summary>
        public float Gradient
        {
            get
            {
                return gradient;
            }
            set
            {
                gradient = value;
            }
        }

        /// <summary>
        /// Converts the Device to a DeviceFrame
        /// </summary>
        /// <returns></returns>
        public DeviceFrame ConvertToFrame()
        {
            // With no layout or no panels there is nothing to place, and callers receive null
            // rather than an empty frame.
            if (layout == null || layout.positionData.Count == 0)
            {
                return null;
            }

            // Uses three colour channels (RGB), and the whole device becomes one curve holding a
            // single segment.
            var dFrame = new DeviceFrame(ID, 3);
            var seg = new DFSegment();

            var mat = GetLayoutNormalizeMatrix(layout, CaptureArea);
            if (mat == null)
            {
                return null;
            }

            // Adds one FramePoint per panel in positionData order, mapping each centroid from
            // layout space to the unit square and then into the capture area.
            // NanoleafRenderer.SendFrame pairs point i with positionData[i].panelId, so this order
            // must stay the layout's order.
            foreach (var pd in layout.positionData)
            {
                var fp = new FramePoint();
                fp.Pos = CaptureArea.Transform(mat.Value.Transform(pd.Centroid));
                fp.PixelDiameter = PixelDiameter;
                fp.Gradient = Gradient;
                seg.Points.Add(fp);
            }

            // Reading CurveID here assigns an id from workspace settings on first use.
            var curve = new DFCurve(CurveID);
            curve.Segments.Add(seg);

            dFrame.Curves.Add(curve);

            return dFrame;
        }

        /// <summary>
        /// Clones the Device
        /// </summary>
        /// <returns></returns>
        public IDevice3RD Clone()
        {
            var dev = new NanoleafDevice();
            dev.ip = ip;
            dev.token = token;
            dev.name = name;
            dev.serial = serial;
            // Strings are copied and layout and capture area are cloned, so editing the copy
            // leaves this device unchanged. curveID is not copied, so the clone fetches its own id
            // on first use.
            dev.layout = layout.Clone();

            dev.PixelDiameter = PixelDiameter;
            dev.Gradient = Gradient;
            dev.captureArea = captureArea.Clone();
            return dev;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Nanoleaf '" + name + "' S: '" + serial + "' IP: " + ip;
        }

        /// <summary>
        /// Draws the Device in the SceneEditor
        /// </summary>
        /// <param name="ddc"></param>
        public void Draw(DeviceDrawContext ddc)
        {
            // Sets the outline colour: grey, or a lighter grey when the device is selected.
            SolidColorBrush scb = new SolidColorBrush(Colors.Gray);
            if (ddc.IsSelected)
            {
                scb.Color = Color.FromArgb(255, 200, 200, 200);
            }


            Pen pe = new Pen(scb, 2.0 * ddc.PixelSize);

            // Sets the pen for the centroid crosses: grey, or white when selected.
            SolidColorBrush scb2 = new SolidColorBrush(Colors.Gray);
            if (ddc.IsSelected)
            {
                scb2.Color = Colors.White;
            }

            Pen pe2 = new Pen(scb2, 2.0 * ddc.PixelSize);

            // Half-transparent grey fill for the pixel discs drawn around selected centroids.
            SolidColorBrush bg = new SolidColorBrush(Color.FromArgb(128, 128, 128, 128));

            List<Point> allPts = new List<Point>();

            // allPts collects the outline points of all panels in order, and centroids collects
            // one entry per panel, so the two lists stay aligned panel by panel.
            var centroids = new List<Point>();
            foreach (var pd in layout.positionData)
            {
                pd.ToShape(layout.sideLength).ForEach(p => allPts.Add(p));
                centroids.Add(pd.Centroid);
            }

            // Same normalisation as ConvertToFrame and GetSelectors, so the drawn outlines line up
            // with the frame points and the selector.
            var mat = GetLayoutNormalizeMatrix(layout, CaptureArea);
            if (mat == null)
            {
                return;
            }

            // Reads the outline points three at a time and draws each group as a closed triangle.
            // Group k is matched with centroid k (i / 3). A trailing group of fewer than three
            // points is skipped by the inner check.
            for (int i = 0; i < allPts.Count; i += 3)
            {
                if (i + 3 <= allPts.Count)
                {
                    var p1 = CaptureArea.Transform(mat.Value.Transform(allPts[i]));
                    var p2 = CaptureArea.Transform(mat.Value.Transform(allPts[i + 1]));
                    var p3 = CaptureArea.Transform(mat.Value.Transform(allPts[i + 2]));

                    ddc.DrawContext.DrawLine(
                        pe,
                        p1, p2);

                    ddc.DrawContext.DrawLine(
                        pe,
                        p2, p3);

                    ddc.DrawContext.DrawLine(
                        pe,
                        p3, p1);

                    Point cen = CaptureArea.Transform(mat.Value.Transform(centroids[i / 3]));

                    if (ddc.IsSelected)
                    {
                        // PixelDiameter / 2 is integer division before scaling: a diameter of 51
                        // gives a radius of 25 background pixels.
                        double pxr = PixelDiameter / 2 * ddc.BackgroundPixelSize;
                        ddc.DrawContext.DrawEllipse(bg, null, cen, pxr, pxr);
                    }

                    // The half-length of the centroid cross is five times ddc.PixelSize.
                    double ps = ddc.PixelSize * 5;
                    //Pixel Centroids
                    ddc.DrawContext.DrawLine(
                        pe2,
                        new Point(cen.X - ps, cen.Y),
                        new Point(cen.X + ps, cen.Y));

                    ddc.DrawContext.DrawLine(
                        pe2,
                        new Point(cen.X, cen.Y - ps),
                        new Point(cen.X, cen.Y + ps));
                }
            }
        }

        /// <summary>
        /// Returns the BoundingRect
        /// </summary>
        /// <param name="pts"></param>
        /// <returns></returns>
        public static Rect? GetBoundingRect(List<Point> pts)
        {
            // A null or empty list has no bounds, so the method returns null.
            if (pts == null || pts.Count == 0)
            {
                return null;
            }

            // Seeding min and max with the first point avoids sentinel values.
            double minX = pts[0].X;
            double maxX = pts[0].X;
            double minY = pts[0].Y;
            double maxY = pts[0].Y;

            // Walks adjacent pairs, so every point is visited (most of them twice). With a single
            // point the loop runs zero times and the result is a zero-size rect at that point.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var p1 = pts[i];
                var p2 = pts[i + 1];

                UpdateMinMax(p1.X, ref minX, ref maxX);
                UpdateMinMax(p2.X, ref minX, ref maxX);

                UpdateMinMax(p1.Y, ref minY, ref maxY);
                UpdateMinMax(p2.Y, ref minY, ref maxY);
            }

            // Example: points (0,0), (2,5) and (-1,3) give corners (-1,0) and (2,5), a rect 3 wide
            // and 5 high.
            return WPFUtils.PointsToRect(new Point(minX, minY), new Point(maxX, maxY));
        }

        /// <summary>
        /// Updates the Min and Max with the value
        /// </summary>
        /// <param name="val"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private static void UpdateMinMax(double val, ref double min, ref double max)
        {
            // The two checks are independent, so one value can move min, max or neither.
            if (val < min)
            {
                min = val;
            }

            if (val > max)
            {
                max = val;
            }
        }

        /// <summary>
        /// Gets the Renderer for the Device
        /// </summary>
        /// <returns></returns>
        public IDevice3RDRenderer GetRenderer()
        {
            // The renderer gets copies of the connection values and its own clones of layout and
            // capture area, so later edits to this device do not reach it until UpdateToNewData
            // passes a new renderer.
            var rend = new NanoleafRenderer();
            rend.ID = ID;
            rend.IP = ip;
            rend.Token = token;
            rend.Serial = serial;
            rend.Layout = layout.Clone();

            rend.CaptureArea = this.CaptureArea.Clone();

            return rend;
        }

        /// <summary>
        /// Resets the CaptureArea of the Device to the Max
        /// </summary>
        public void ResetCaptureArea()
        {
            if (layout == null)
            {
                return;
            }

            //Square Layout
            //Cover max with capture main
            var lbr = GetLayoutBoundingRect(layout);
            // Without outline points there is no aspect ratio to fit, so the capture area is left
            // unchanged.
            if (lbr == null)
            {
                return;
            }

            var r = lbr.Value;
            Rect capArea = new Rect();
            // The longer side fills the unit square and the shorter side is centred. Example: a
            // 200 by 100 layout gives h = 0.5 and a capture rect (0, 0.25, 1, 0.5).
            if (r.Width > r.Height)
            {
                double h = r.Height / r.Width;
                capArea = new Rect(0, (1 - h) / 2.0, 1, h);
            }
            else
            {
                double w = r.Width / r.Height;
                capArea = new Rect((1 - w) / 2.0, 0.0, w, 1);
            }

            // Overwrites the existing four corners in place, in the order top-left, top-right,
            // bottom-right, bottom-left.
            CaptureArea.Points[0] = capArea.TopLeft;
            CaptureArea.Points[1] = capArea.TopRight;
            CaptureArea.Points[2] = capArea.BottomRight;
            CaptureArea.Points[3] = capArea.BottomLeft;
        }

        /// <summary>
        /// Returns the Normalize Matrix
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="transformToArea"></param>
        /// <returns></returns>
        private static Matrix? GetLayoutNormalizeMatrix(LayoutNF layout, CaptureArea transformToArea)
        {
            // Returns null whenever the layout has no outline points, and each caller then skips
            // its work.
            var lbr = GetLayoutBoundingRect(layout);
            if (lbr == null)
            {
                return null;
            }

            var r = lbr.Value;

            // First translates the box's top-left corner to the origin, then scales width and
            // height to 1. Example: box X=100, Y=50, W=200, H=100 maps (300,150) to (200,100) and
            // then to (1,1).
            var norm = new TranslateTransform(-r.X, -r.Y).Value * new ScaleTransform(1.0 / r.Width, 1.0 / r.Height).Value;

            return norm;
        }

        /// <summary>
        /// Returns the BoundingRect of the Layout
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        private static Rect? GetLayoutBoundingRect(LayoutNF layout)
        {
            // Guards against a null layout, null position data or no panels. Each of these gives
            // null.
            if (layout == null || layout.positionData == null || layout.positionData.Count == 0)
            {
                return null;
            }

            List<Point> allPts = new List<Point>();

            foreach (var pd in layout.positionData)
            {
                // The bounds come from every outline point of every panel, not just the centroids,
                // so the full panel shapes fit inside the unit square.
                pd.ToShape(layout.sideLength).ForEach(p => allPts.Add(p));
            }

            return GetBoundingRect(allPts);
        }

        /// <summary>
        /// Returns all ISelectors for the Device
        /// </summary>
        /// <returns></returns>
        public List<ISelectorObject> GetSelectors()
        {
            // One selector covers the whole device and addresses segment 0 of the device curve,
            // which matches the single segment built by ConvertToFrame.
            SelectorNanoleaf sel = new SelectorNanoleaf();

            sel.SA = new SegmentAddress(CurveID, 0);

            var mat = GetLayoutNormalizeMatrix(layout, CaptureArea);
            if (mat == null)
            {
                // Returns null, not an empty list, when the layout cannot be normalised.
                return null;
            }

            foreach (var pd in layout.positionData)
            {
                // Each centroid goes through the same transform as in ConvertToFrame, so the
                // selector marks sit on the frame points.
                var pt = CaptureArea.Transform(mat.Value.Transform(pd.Centroid));
                sel.Centroids.Add(pt);

                var pts = pd.ToShape(layout.sideLength);

                for (int i = 0; i < pts.Count; i++)
                {
                    // The list returned by ToShape is overwritten in place with scene coordinates
                    // before it is stored as that panel's outline.
                    pts[i] = CaptureArea.Transform(mat.Value.Transform(pts[i]));
                }

                sel.ShapePoints.Add(pts);
            }

            return new List<ISelectorObject>() { sel };
        }

        /// <summary>
        /// Returns the CurveIDs of the Device
        /// </summary>
        /// <returns></returns>
        public List<uint> GetCurveIDs()
        {
            // Always a single curve per device.
            return new List<uint>() { CurveID };
        }

        /// <summary>
        /// CurveID for the Device
        /// </summary>
        private uint CurveID
        {
            get
            {
                // Zero means no id has been assigned yet. Any other stored value is returned
                // unchanged.
                if (curveID != 0)
                {
                    return curveID;
                }

                // Takes the next id from the workspace settings and keeps it in the serialized
                // field, so it survives saving and loading.
                var wes = AppServices.GetWorkspace().GetElem<WESettings>();
                curveID = wes.NextCurveID;
                return curveID;
            }
        }

        //Definition
        [XmlStclSerialized(SaveName = "Layout")]
        private LayoutNF layout = null;

        /// <summary>
        /// Saved with the device. It stays 0 until CurveID is first read.
        /// </summary>
        [XmlStclSerialized(SaveName = "CurveID")]
        private uint curveID = 0;
        [XmlStclSerialized(SaveName = "IP")]
        private string ip = string.Empty;
        [XmlStclSerialized(SaveName = "Token")]
        private string token = string.Empty;
        [XmlStclSerialized(SaveName = "Name")]
        private string name = string.Empty;
        [XmlStclSerialized(SaveName = "Serial")]
        private string serial = string.Empty;
        [XmlStclSerialized(SaveName = "CaptureArea")]
        private CaptureArea captureArea = new CaptureArea();
        /// <summary>
        /// Captures DefaultPixelDiameter at construction time, so later changes to the default
        /// affect only devices created afterwards.
        /// </summary>
        [XmlStclSerialized(SaveName = "PixelDiameter")]
        private int pixelDiameter = DefaultPixelDiameter;
        /// <summary>
        /// Starts from the same default gradient that LedLine uses.
        /// </summary>
        [XmlStclSerialized(SaveName = "Gradient")]
        private float gradient = LedLine.GetDefaultGradient();
    }
}
