/*
 * Provides a drawing surface whose mouse input and drawing are both handed to the tool currently
 * held in its NFContext. Each mouse event is turned into a PointerState with the position, the
 * left-button state and the modifier keys, passed to the tool, and followed by a redraw. The
 * picture is a single DrawingVisual, created lazily, which the tool renders into through a
 * DeviceDrawContext.
 */
using Reactivo.Data.Devices;
using ValneVio.WPF.GUI;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Reactivo.GUI.Nanoleaf
{
    class CanvasDevice3RD : Canvas1x1
    {
        private VisualCollection vc;
        public NFContext Context { get; set; } = new NFContext();

        public CanvasDevice3RD()
        {
            this.vc = new VisualCollection(this);
            // Alpha 1 makes the background almost invisible, but it is not null, so WPF hit-tests
            // the empty areas and they still receive mouse events.
            this.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 0, 0, 0));

            this.MouseDown += OnMouseDown;
            this.MouseMove += OnMouseMove;
            this.MouseUp += OnMouseUp;
        }


        #region Mouse handling

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var axs = GetMouseContext(e);
            // Only a left press goes to the tool; when the tool takes it, the mouse is captured so
            // moves and the release keep arriving after the pointer leaves the canvas.
            if (axs.GetPressed() && Context.CurrentTool.LeftMouseDown(axs))
            {
                this.CaptureMouse();
                e.Handled = true;
            }

            this.Redraw();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Context.CurrentTool.MouseMove(GetMouseContext(e));
            this.Redraw();
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Context.CurrentTool.LeftMouseUp(GetMouseContext(e));

            // Capture is released on every button release.
            this.ReleaseMouseCapture();
            this.Redraw();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            var mc = GetMouseContext(e);
            var b = Context.CurrentTool.MouseWheel(mc, e);
            // The wheel goes to the base class only when the tool does not handle it.
            if (!b)
            {
                base.OnMouseWheel(e);
            }
        }

        private PointerState GetMouseContext(MouseEventArgs e)
        {
            var axs = new PointerState();
            axs.SetPosition(e.GetPosition(this));
            axs.SetPressed((e.LeftButton == MouseButtonState.Pressed));
            // Each flag is set only when its key is the sole modifier held; Ctrl+Shift, for
            // example, sets neither the Control flag nor the Shift flag.
            axs.SetControlPressed((Keyboard.Modifiers == ModifierKeys.Control));
            axs.SetAltPressed((Keyboard.Modifiers == ModifierKeys.Alt));
            axs.SetShiftPressed((Keyboard.Modifiers == ModifierKeys.Shift));

            return axs;
        }

        #endregion


        #region These methods handle our children's visuals

        protected override void OnRedraw()
        {
            // Drawing is skipped while the pixel size is infinite.
            if (double.IsInfinity(RC.PixelSize))
            {
                return;
            }

            if (this.vc.Count == 0)
            {
                // The one visual is created on the first draw and reused after that, so vc holds
                // at most one child.
                this.vc.Add(new DrawingVisual());
            }

            using (var dc = (this.vc[0] as DrawingVisual).RenderOpen())
            {
                // The tool's draw settings get the current pixel size before each draw.
                Context.DrawSettings.PixelSize = RC.PixelSize;
                var ctx = new DeviceDrawContext()
                {
                    PixelSize = RC.PixelSize,
                    DrawContext = dc
                };
                Context.CurrentTool.Draw(ctx);
            }
        }

        /// <summary>
        /// These two overrides show the visual in vc to WPF as this element's only visual child.
        /// </summary>
        protected override int VisualChildrenCount => vc.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= this.vc.Count)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            return this.vc[index];
        }

        #endregion
    }
}
