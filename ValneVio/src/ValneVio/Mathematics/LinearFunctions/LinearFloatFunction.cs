/*
 * Holds a float piecewise linear curve that, unlike the byte version, interpolates on each
 * GetValue call by scanning its points. It also holds a Windows Forms control that edits such a
 * curve. The control wraps the assigned function in a LinearFunctionEditor and hands it mouse
 * positions from press, move, release and double-click. It passes the editor the Graphics of an
 * off-screen bitmap, which is then copied to the screen. The bitmap is recreated on each resize,
 * the editor then also receives the client rectangle less a one-pixel border, and PointChanged
 * follows mouse actions.
 */
namespace ValneVio.Mathematics.LinearFunctions
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Xml;
    using Xml;

    public class LinearFloatFunction
    {
        public LinearFloatFunction(RectangleF areaRect)
        {
            // With no points, GetValue returns area.Y until AddPoint or Load supplies some.
            area = areaRect;
        }

        public RectangleF AreaRect
        {
            get
            {
                return area;
            }
        }

        /// <summary>
        /// The curve is flat at the first Y left of the first point, flat at the last Y right of
        /// the last point, and linear in between. With points (0, 0) and (10, 5), x = 4 gives 0 +
        /// (4 / 10) * 5 = 2. The scan assumes controlPoints is sorted by X.
        /// </summary>
        public float GetValue(float x)
        {
            if (controlPoints.Length == 0)
            {
                return area.Y;
            }

            if (x <= controlPoints[0].X)
            {
                return controlPoints[0].Y;
            }

            int i = 0;
            while (i < controlPoints.Length && controlPoints[i].X < x)
            {
                i++;
            }

            if (i >= controlPoints.Length)
            {
                return controlPoints[controlPoints.Length - 1].Y;
            }

            float delta = controlPoints[i].X - controlPoints[i - 1].X;
            if (delta == 0)
            {
                return controlPoints[i - 1].Y;
            }

            return controlPoints[i - 1].Y + ((float)(x - controlPoints[i - 1].X) / delta) * (controlPoints[i].Y - controlPoints[i - 1].Y);
        }

        /// <summary>
        /// Bounds are inclusive, and a point outside leaves the curve unchanged. Below, i is the
        /// first index with X at least pt.X, so an equal X goes before the existing point and the
        /// array stays sorted.
        /// </summary>
        public bool AddPoint(PointF pt)
        {
            if (pt.X < area.X || area.Right < pt.X || pt.Y < area.Y || area.Bottom < pt.Y)
            {
                return false;
            }

            if (controlPoints.Length == 0)
            {
                controlPoints = new PointF[1];
                controlPoints[0] = pt;
                return true;
            }

            var tmp = new List<PointF>();
            if (pt.X < controlPoints[0].X)
            {
                tmp.Add(pt);
                tmp.AddRange(controlPoints);
                controlPoints = new PointF[tmp.Count];
                tmp.CopyTo(controlPoints);
                return true;
            }

            tmp.AddRange(controlPoints);
            int i = 0;
            while (i < controlPoints.Length && controlPoints[i].X < pt.X)
            {
                i++;
            }

            if (i < controlPoints.Length)
            {
                tmp.Insert(i, pt);
            }
            else
            {
                tmp.Add(pt);
            }

            controlPoints = new PointF[tmp.Count];
            tmp.CopyTo(controlPoints);
            return true;
        }

        public void Clear()
        {
            controlPoints = new PointF[0];
        }

        public void Save(XmlDocument doc, XmlElement parent)
        {
            XmlUtils.SaveRectangleF(doc, parent, StringTable.aft(614197209), area);
            for (int i = 0; i < controlPoints.Length; i++)
            {
                XmlUtils.SavePointF(doc, parent, StringTable.aft(614197218), controlPoints[i]);
            }
        }

        /// <summary>
        /// Reads only the direct children of parent and returns true only if at least one of them
        /// loads as the area rectangle, yet the points are replaced either way. Points are taken in
        /// document order, neither sorted nor checked against the area. The file must therefore
        /// list them by ascending X for GetValue to interpolate as it does for curves built with
        /// AddPoint.
        /// </summary>
        public bool Load(XmlNode parent)
        {
            List<PointF> points = new List<PointF>();
            int success = 0;
            PointF pt = default(PointF);
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (XmlUtils.TryToLoadRectangeF(child, StringTable.aft(614197209), ref area))
                {
                    success++;
                }

                if (XmlUtils.TryToLoadPointF(child, StringTable.aft(614197218), ref pt))
                {
                    points.Add(pt);
                }
            }

            controlPoints = new PointF[points.Count];
            points.CopyTo(controlPoints);
            return success >= 1;
        }

        public LinearFloatFunction Clone()
        {
            LinearFloatFunction function = new LinearFloatFunction(area);
            function.controlPoints = new PointF[controlPoints.Length];
            controlPoints.CopyTo(function.controlPoints, 0);
            return function;
        }

        /// <summary>
        /// Returns the internal array itself, so writes through it change this curve directly.
        /// </summary>
        internal PointF[] GetPoints()
        {
            return controlPoints;
        }

        /// <summary>
        /// Stores the caller's array as is, without copying or sorting. It must already be in
        /// ascending X order, and later edits to that array change this curve.
        /// </summary>
        internal void SetPoints(PointF[] points)
        {
            controlPoints = points;
        }

        private PointF[] controlPoints = new PointF[0];

        private RectangleF area = new RectangleF(0, 0, 0, 0);
    }

    [DefaultEvent("Change")]
    public partial class LinearFloatFunctionUC : System.Windows.Forms.UserControl
    {
        public LinearFloatFunctionUC()
        {
            InitializeComponent();
        }

        [Category("Change")]
        public event System.EventHandler PointChanged;

        /// <summary>
        /// Set-only. A non-null value gets a new editor, sized to the control less a one-pixel
        /// border, and a repaint. null drops the editor without a repaint; after that, the handlers
        /// and the selected-point properties do nothing.
        /// </summary>
        public LinearFloatFunction Function
        {
            set
            {
                if (value == null)
                {
                    editor = null;
                    return;
                }

                editor = new LinearFunctionEditor(value);
                editor.cra(new Rectangle(1, 1, Width - 2, Height - 2));
                Invalidate();
            }
        }

        public float SelectedPointX
        {
            get
            {
                if (editor == null)
                {
                    return 0f;
                }

                return editor.cqw();
            }

            set
            {
                if (editor == null)
                {
                    return;
                }

                editor.cqx(value);
            }
        }

        public float SelectedPointY
        {
            get
            {
                if (editor == null)
                {
                    return 0f;
                }

                return editor.cqy();
            }

            set
            {
                if (editor == null)
                {
                    return;
                }

                editor.cqz(value);
            }
        }

        /// <summary>
        /// Nothing is drawn until the first resize has created the buffer. Each frame is drawn into
        /// the bitmap and copied in one DrawImage, and the empty OnPaintBackground means no erase
        /// comes before it.
        /// </summary>
        private void OnControlPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (buffer == null)
            {
                return;
            }

            using (Graphics g = Graphics.FromImage(buffer))
            {
                g.Clear(backgroundColor);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                if (editor != null)
                {
                    editor.crb(g);
                }
            }

            e.Graphics.DrawImage(buffer, 0, 0);
        }

        private void OnControlResize(object sender, System.EventArgs e)
        {
            // The Bitmap constructor rejects a zero width or height, so at zero size the buffer is
            // dropped and painting is skipped until the control grows again.
            if (Size.Width == 0 || Size.Height == 0)
            {
                if (buffer != null)
                {
                    buffer.Dispose();
                }

                buffer = null;
                return;
            }

            if (buffer != null)
            {
                buffer.Dispose();
            }

            buffer = new Bitmap(Size.Width, Size.Height);
            if (editor != null)
            {
                editor.cra(new Rectangle(1, 1, Width - 2, Height - 2));
            }

            Invalidate();
        }

        /// <summary>
        /// On a left press the editor sets isDragging, and capture keeps move and release events
        /// arriving when the pointer leaves the control. A right press raises PointChanged here and
        /// again at the end, so one right click produces two events.
        /// </summary>
        private void OnControlMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (editor == null)
            {
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                editor.crd(new Point(e.X, e.Y), out isDragging);
                if (isDragging)
                {
                    Capture = true;
                }
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                editor.crg(new Point(e.X, e.Y));
                RaisePointChanged();
            }

            Invalidate();
            RaisePointChanged();
        }

        /// <summary>
        /// Runs on every move, with a button down or not, and raises PointChanged each time.
        /// </summary>
        private void OnControlMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (editor == null)
            {
                return;
            }

            editor.cre(new Point(e.X, e.Y));
            Invalidate();
            RaisePointChanged();
        }

        /// <summary>
        /// Capture and the drag flag are cleared whichever button was released.
        /// </summary>
        private void OnControlMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (editor == null)
            {
                return;
            }

            editor.crf(new Point(e.X, e.Y));
            Capture = false;
            isDragging = false;
            RaisePointChanged();
        }

        private void OnControlMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (editor == null)
            {
                return;
            }

            editor.crc(new Point(e.X, e.Y));
            Invalidate();
            RaisePointChanged();
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Handlers receive null event args.
        /// </summary>
        private void RaisePointChanged()
        {
            if (PointChanged != null)
            {
                PointChanged(this, null);
            }
        }

        private Color backgroundColor = Color.Black;

        private Bitmap buffer;

        private LinearFunctionEditor editor;

        private bool isDragging;
    }
}
