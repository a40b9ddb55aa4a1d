/*
 * Hosts the interactive drawing surface of the settings editor. Mouse button, move and wheel
 * events are packed into a PointerState and passed to the current tool of the SettContext, and
 * each button or move event then triggers a redraw. Redrawing renders into a single DrawingVisual,
 * which the class exposes as its only visual child. The tool draws first, and an optional grid of
 * dot markers is then laid over the visible logical area. Assigning a new SettContext also
 * triggers a redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValneVio;
using ValneVio.Mathematics;
using ValneVio.WPF;
using ValneVio.WPF.GUI;

namespace Reactivo.GUI.Settings
{
    class DrawCanvas : Canvas1x1
    {
        /// <summary>
        /// Visuals shown by this element; OnRedraw adds one DrawingVisual on its first run and
        /// reuses it afterwards.
        /// </summary>
        VisualCollection vc;
        /// <summary>
        /// The field initializer builds a SettContext when the canvas is constructed, and that
        /// constructor reads the workspace's device data.
        /// </summary>
        SettContext settContext = new SettContext();
        /// <summary>
        /// Reused pixel buffer for the grid overlay; GetForegroundImage re-initialises it to the
        /// window size on each redraw.
        /// </summary>
        BitmapSourceGenerator bsGrid = new BitmapSourceGenerator();

        public DrawCanvas()
            : base()
        {
            vc = new VisualCollection(this);
            // A non-null brush makes the whole area hit-testable, so mouse events arrive even
            // where nothing is drawn; alpha 1 keeps it practically invisible.
            Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
        }

        internal SettContext SettContext
        {
            get
            {
                return settContext;
            }
            set
            {
                settContext = value;
                Redraw();
            }
        }

        /// <summary>
        /// Capture is taken only when the left button is down and the tool reports it handled the
        /// press. Later move and up events then keep reaching the tool even if the pointer leaves
        /// the canvas, and the press is marked handled so it goes no further.
        /// </summary>
        void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var mci = GetMouseContext(e);
            if(mci.GetPressed() && settContext.CurrentTool.HandleMouseDown(mci))
            {
                CaptureMouse();
                
                e.Handled = true;
            }

            Redraw();
        }

        void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            settContext.CurrentTool.HandleMouseMove(GetMouseContext(e));

            Redraw();
        }

        /// <summary>
        /// Capture is released on every button release, whether or not the press took it.
        /// </summary>
        void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            settContext.CurrentTool.HandleMouseUp(GetMouseContext(e));

            ReleaseMouseCapture();

            Redraw();
        }

        /// <summary>
        /// The tool sees wheel input first; the base class handles it only when the tool returns
        /// false.
        /// </summary>
        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            var mci = GetMouseContext(e);
            if(settContext.CurrentTool.OnMouseWheel(mci, e) == false)
            {
                base.OnMouseWheel(e);
            }
        }

        PointerState GetMouseContext(System.Windows.Input.MouseEventArgs e)
        {
            var mc = new PointerState();

            mc.SetPosition(e.GetPosition(this));
            mc.SetPressed(e.LeftButton == System.Windows.Input.MouseButtonState.Pressed);
            // Each flag is set only when that key is the sole modifier held, so with Ctrl+Shift
            // all three flags are false.
            mc.SetControlPressed(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control);
            mc.SetAltPressed(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt);
            mc.SetShiftPressed(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift);
            return mc;
        }

        protected override void OnRedraw()
        {
            // Nothing is drawn until RC.PixelSize is finite and a context is present.
            if(Double.IsInfinity(RC.PixelSize) || settContext == null)
                return;

            if (vc.Count == 0)
                vc.Add(new DrawingVisual());

            // The tool context's draw style receives the current pixel size before the tool
            // renders.
            settContext.BGContext.GetDrawStyle().PixelSize = RC.PixelSize;
            // RenderOpen replaces the visual's previous content. The grid image is drawn after the
            // tool, so it appears on top.
            using (DrawingContext dc = (vc[0] as DrawingVisual).RenderOpen())
            {
                settContext.CurrentTool.OnRender(dc);
                var fgBitmap = GetForegroundImage();
                if (fgBitmap != null)
                    dc.DrawImage(fgBitmap, RC.VisibleLogicalRect);
            }
        }

        /// <summary>
        /// Together with GetVisualChild this exposes vc as the element's visual children; without
        /// them WPF would not render the DrawingVisual.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return vc.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= vc.Count)
                throw new ArgumentOutOfRangeException();

            return vc[index];
        }

        /// <summary>
        /// Returns a window-sized bitmap with one grey pixel at the centre of each grid box, or
        /// null when the grid is off or too dense to draw.
        /// </summary>
        BitmapSource GetForegroundImage()
        {
            if(!settContext.BGContext.GetEditState().GetUseGrid())
                return null;

            int imgWidth = (int)RC.WindowSize.Width;
            int imgHeight = (int)RC.WindowSize.Height;
            bsGrid.Init(imgWidth, imgHeight);

            int boxMinSize = settContext.BGContext.GetEditState().GetGridResolution();
            // Worked example: a grid resolution of 20 gives boxes 0.05 logical units wide.
            double boxLogSize = 1.0 / boxMinSize;
            int prefBoxCntX = (int)(RC.VisibleLogicalRect.Width / boxLogSize);
            // Each box needs at least 4 pixels of width. For example, a visible width of 1.0 at
            // resolution 20 gives 20 boxes, so the grid is drawn only when imgWidth is at least
            // 80.
            if(prefBoxCntX * 4 > imgWidth) // Too less horizontal space
                return null;

            // Iteration starts at the box index that contains the visible rectangle's top-left
            // corner.
            int boxYIdx = (int)(RC.VisibleLogicalRect.Y / boxLogSize);
            while(true)
            {
                double logicalY = boxYIdx * boxLogSize;

                int boxXIdx = (int)(RC.VisibleLogicalRect.X / boxLogSize);
                while(true)
                {
                    double logicalX = boxXIdx * boxLogSize;
                    // Each marker sits at the box centre, converted into display pixels.
                    var mPt = RC.LogicalToDisplay.Transform(new System.Windows.Point(logicalX + boxLogSize / 2, logicalY + boxLogSize / 2));
                    if(MathUtils.IsInRange(mPt.X, 0.0, imgWidth) && MathUtils.IsInRange(mPt.Y, 0.0, imgHeight))
                    {
                        // Byte offset of the pixel: row times stride, plus 4 bytes per pixel. The
                        // three colour bytes are all 128, so their order doesn't matter, and the
                        // fourth byte is set to 255.
                        int bitmapIdx = (int)mPt.Y * bsGrid.RawStride + (int)mPt.X * 4;
                        bsGrid.RawImage[bitmapIdx] = 128;
                        bsGrid.RawImage[bitmapIdx + 1] = 128;
                        bsGrid.RawImage[bitmapIdx + 2] = 128;
                        bsGrid.RawImage[bitmapIdx + 3] = 255;
                    }

                    ++boxXIdx;
                    // The loop stops after the first box whose start reaches the right edge, so
                    // the partly visible last column is still visited. Centres that fall outside
                    // the image are dropped by the range check above.
                    if(logicalX >= RC.VisibleLogicalRect.Right)
                        break;
                }

                ++boxYIdx;
                if(logicalY >= RC.VisibleLogicalRect.Bottom)
                    break;
            }

            return bsGrid.RenderBitmapSource();
        }
    }
}
