/*
 * Shows a Canvas1x1 child inside transformCanvas and lets the user pan and zoom it with the mouse
 * wheel, a mouse drag, a right click, or one- and two-finger touch. Every input path only changes
 * the values of zoomScrollbar, hScrollBar and vScrollBar and then calls changeScaling, which turns
 * those three values into the transformCanvas RenderTransform and a new RedrawContext.
 * constructRedrawContext then hands that context to the child's RC. Most handlers run between
 * pauseRendering and resumeRendering, which lock and unlock the child's redraw. Mouse and drag
 * events are passed on through public delegate fields while the lock is held.
 */
using ValneVio.Mathematics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValneVio.WPF.GUI {
    /// <summary>
    /// Defines which mouse button shall be used in order to move the canvas
    /// </summary>
    public enum MouseButtonType {
        RightButton,
        LeftButton,
        MiddleButton
    };


    /// <summary>
    /// Control which enables the user to zoom in and out (by the mouse wheel)
    /// as well as translate the canvas in the view using the middle mouse button.
    /// </summary>
    public partial class ScrollCanvas : UserControl {

        /// <summary>
        /// The zoom scrollbar value is used as an exponent of BASE, so each unit of zoom multiplies
        /// the scale by 1.05; a value of 20 gives about 1.05^20 ≈ 2.65.
        /// </summary>
        private const float BASE = 1.05f;
        /// <summary>
        /// Each wheel notch moves the zoom value by 4, which multiplies ZoomMult by about 1.05^4 ≈
        /// 1.22 before the value is clamped to the scrollbar range.
        /// </summary>
        private const double ZOOM_STEP = 4;

        /// <summary>
        /// Read only by the mouse wheel handler, through ZoomRequiresCtrl; the pinch gesture in
        /// zoomTouch ignores it.
        /// </summary>
        private bool ctrlRequiredToZoom;
        private MouseButtonType moovingMouseButton;
        private Canvas1x1 child;
        /// <summary>
        /// changeScaling replaces this object on every rescale, and constructRedrawContext passes
        /// it to the child. Until the first successful rescale, the child receives this default
        /// instance.
        /// </summary>
        private ValneVio.WPF.GUI.RedrawContext redrawContext = new RedrawContext();

        private BitmapImage backgroundImage;

        /// <summary>
        /// Added into the scale factor in changeScaling and zoomTouch as (baseZoom - 1), so the
        /// default of 1 adds nothing to the scale.
        /// </summary>
        private double baseZoom = 1;

        public ScrollCanvas() {
            InitializeComponent();
            canvasAttacher.SetScrollCanvas(this);
            MoovingMouseButton = MouseButtonType.MiddleButton;
        }

        /// <summary>
        /// Gets the scrollbar which holds the zoom value
        /// </summary>
        public ValueScrollbar ZoomBar {
            get { return zoomScrollbar; }
        }

        /// <summary>
        /// Sets or gets the displayed child canvas
        /// </summary>
        public Canvas1x1 ChildCanvas {
            // The child is stored even when childHost is null, but in that case it is neither
            // attached nor given a RedrawContext.
            set {
                child = value;
                if (childHost != null) {
                    childHost.Children.Clear();
                    childHost.Children.Add(child);
                    constructRedrawContext();
                }
            }
            get { return child; }
        }

        /// <summary>
        /// Sets the background image
        /// </summary>
        public BitmapImage BackgroundImage {
            set {
                // No separate constructRedrawContext call is needed here beyond the one below,
                // because RefreshBackground already ends with one.
                backgroundImage = value;
                RefreshBackground();
                constructRedrawContext();
            }
            get { return backgroundImage; }
        }

        public Brush Background2 {
            set { contentCanvas.Background = value; }
            get { return contentCanvas.Background; }
        }

        /// <summary>
        /// Sets the border brush of the  outer border
        /// </summary>
        public Brush BorderBrush {
            set { canvasBorder.BorderBrush = value; }
            get { return canvasBorder.BorderBrush; }
        }

        /// <summary>
        /// Sets the border thickness of the outer border
        /// </summary>
        public Thickness BorderThickness {
            set { canvasBorder.BorderThickness = value; }
            get { return canvasBorder.BorderThickness; }
        }

        /// <summary>
        /// Sets or gets the current zoom factor
        /// </summary>
        public double Zoom {
            set {
                // The value is clamped to the scrollbar's own range before it is stored, so the
                // scrollbar and changeScaling always see the same value.
                MathUtils.PutToRange(ref value, zoomScrollbar.MinValue, zoomScrollbar.MaxValue);
                zoomScrollbar.Value = value;
                changeScaling();
                constructRedrawContext();
            }
            get {
                return zoomScrollbar.Value;
            }
        }

        /// <summary>
        /// Sets or gets whether the canvas can be zoomed only if the ctrl button is pressed at the same time or not
        /// </summary>
        public bool ZoomRequiresCtrl {
            get { return ctrlRequiredToZoom; }
            set { ctrlRequiredToZoom = value; }
        }


        /// <summary>
        /// These scroll positions are mapped by changeScaling onto the scale centre. A value of 0.5
        /// keeps the view centred whatever the zoom.
        /// </summary>
        public double HScrlBarValue {
            get { return hScrollBar.Value; }
            set { hScrollBar.Value = value; }
        }
        public double VScrlBarValue {
            get { return vScrollBar.Value; }
            set { vScrollBar.Value = value; }
        }
        /// <summary>
        /// Reads the zoom multiplicator
        /// </summary>
        public double ZoomMult {
            // Uses the scrollbar value directly as the exponent, so a value of 0 gives 1 and a
            // value of 14 gives about 1.98. changeScaling uses value - 1 instead.
            get { return Math.Pow(BASE, zoomScrollbar.Value); }
        }

        /// <summary>
        /// Enables zooming by the mouse wheel if true.
        /// </summary>
        private bool zoomIsAllowed = true;
        /// <summary>
        /// Checked only in cnvsMain_MouseWheel; the pinch zoom in zoomTouch does not check it.
        /// </summary>
        public bool ZoomIsAllowed {
            get { return zoomIsAllowed; }
            set { zoomIsAllowed = value; }
        }


        /// <summary>
        /// Sets or gets the background color of the rectangle which changes its size
        /// </summary>
        public Brush TransformCanvasBackground {
            set { transformCanvas.Background = value; }
        }

        /// <summary>
        /// Sets the fixed zoom factor.
        /// </summary>
        public double BaseZoom {
            set {
                baseZoom = value;
                changeScaling();
                constructRedrawContext();
            }
            get {
                return baseZoom;
            }
        }

        /// <summary>
        /// Gets the width/height of a pixel (depending on if it is wider or higher
        /// The canvas' element has an absolute height of 1 [units], therefore the width/height
        /// is the measure of a pixel in the Canvas' Coordinate system.
        /// </summary>
        public double PixelSize {
            // The child spans one logical unit across the shorter side of the viewport. For a
            // 400x300 viewport at ZoomMult 2 this gives 1/(300*2) = 1/600. Before layout, when a
            // side is 0, the double division returns infinity.
            get {
                double minSide = Math.Min(contentCanvas.ActualWidth, contentCanvas.ActualHeight);
                double pixelSize = 1.0 / (minSide * ZoomMult);
                return pixelSize;
            }
        }

        /// <summary>
        /// Sets whether the Zoom scrollbar is visible or not
        /// </summary>
        public bool ZoomIsVisible {
            set {
                if(value == true) {
                    zoomScrollbar.Visibility = Visibility.Visible;
                } else {
                    zoomScrollbar.Visibility = Visibility.Collapsed;
                }
            }
            get {
                return zoomScrollbar.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets whether the horizontal and vertical scrollbars are visible or not
        /// </summary>
        public bool ScrollBarsAreVisible {
            set {
                if(value == true) {
                    vScrollBar.Visibility = Visibility.Visible;
                    hScrollBar.Visibility = Visibility.Visible;
                    // The right and bottom margins leave room for the vertical and horizontal
                    // scrollbars.
                    contentCanvas.Margin = new Thickness(0, 0, 16, 17);
                } else {
                    vScrollBar.Visibility = Visibility.Collapsed;
                    hScrollBar.Visibility = Visibility.Collapsed;
                    contentCanvas.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            get {
                return vScrollBar.Visibility == Visibility.Visible && hScrollBar.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Defines the used Button for moving the view
        /// </summary>
        public MouseButtonType MoovingMouseButton {
            get { return moovingMouseButton; }
            set { moovingMouseButton = value; }
        }

        /// <summary>
        /// Refreshes the BackgroundImage by recalculating its size and position, based on its
        /// current Aspect Ratio.
        /// </summary>
        public void RefreshBackground() {
            // Fits the image into the logical unit square and centres it along its shorter side.
            // For an 800x400 image, the width is 1, the height is 0.5 and the top is
            // (800-400)/800/2 = 0.25.
            if (backgroundImage != null) {
                backgroundImageView.Source = backgroundImage;
                double pictureWidth = backgroundImage.Width;
                double pictureHeight = backgroundImage.Height;
                if (pictureHeight < pictureWidth) { // it is wider
                    backgroundImageView.Width = 1;
                    backgroundImageView.Height = pictureHeight / pictureWidth;
                    Canvas.SetLeft(backgroundImageView, 0);
                    Canvas.SetTop(backgroundImageView, (pictureWidth - pictureHeight) / pictureWidth / 2);
                } else { // it is heigher or symetric
                    backgroundImageView.Width = pictureWidth / pictureHeight;
                    backgroundImageView.Height = 1;
                    Canvas.SetLeft(backgroundImageView, (pictureHeight - pictureWidth) / pictureHeight / 2);
                    Canvas.SetTop(backgroundImageView, 0);
                }
            } else {
                // Without an image, the view goes back to an empty unit square; its Canvas Left
                // and Top are left as they were.
                backgroundImageView.Source = null;
                backgroundImageView.Width = 1;
                backgroundImageView.Height = 1;
            }
            constructRedrawContext();
        }

        /// <summary>
        /// Registers the event handlers
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Touch.FrameReported is a static event, so both handlers are added on Loaded and
            // removed on Unloaded. Otherwise they would keep receiving frames after the control
            // leaves the tree.
            Touch.FrameReported += scrollTouch;
            Touch.FrameReported += zoomTouch;
            constructRedrawContext();
        }

        /// <summary>
        /// These public delegate fields have the same names as the inherited UIElement events and
        /// hide them. Assigning one with = replaces any earlier handler, and the handlers below
        /// call it while the child's redraw is locked.
        /// </summary>
        public System.Windows.Input.MouseButtonEventHandler MouseDown;
        public MouseEventHandler MouseMove;
        public MouseButtonEventHandler MouseUp;
        public DragEventHandler DragOver;
        public DragEventHandler Drop;
        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            Touch.FrameReported -= scrollTouch;
            Touch.FrameReported -= zoomTouch;
        }

        private void scrolling_SizeChanged(object sender, SizeChangedEventArgs e) {
            pauseRendering(true);
            changeScaling();
            resumeRendering();
        }

        /// <summary>
        /// A right click scrolls so that the clicked logical point moves to the middle of the
        /// viewport.
        /// </summary>
        private void cnvsMain_MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            if (child == null) {
                return;
            }
            pauseRendering(true);
            double zoom = ZoomMult;
            // This factor converts a logical offset into scrollbar units.
            double scrlZoom = 1 - 1 / zoom;
            Point clickPos = e.GetPosition(child);
            // centerPos is the logical point currently under the viewport centre, found through
            // the inverse of the current render transform. The distance from it to the click,
            // divided by scrlZoom, is the scrollbar shift; at ZoomMult 2, a 0.1 offset moves the
            // scrollbar by 0.2.
            Point centerPos = transformCanvas.RenderTransform.Inverse.Transform(new Point(contentCanvas.ActualWidth / 2, contentCanvas.ActualHeight / 2));
            // At ZoomMult 1 the factor is 0, so nothing scrolls and the division is skipped.
            if (scrlZoom != 0) {
                hScrollBar.Value -= (centerPos.X - clickPos.X) / scrlZoom;
                vScrollBar.Value -= (centerPos.Y - clickPos.Y) / scrlZoom;
            }
            changeScaling();
            resumeRendering();
        }

        private void cnvsMain_MouseDown(object sender, MouseButtonEventArgs e) {
            pauseRendering(true);
            bool translate = false;
            if (moovingMouseButton == MouseButtonType.MiddleButton) {
                translate = e.MiddleButton == MouseButtonState.Pressed;
            } else if (moovingMouseButton == MouseButtonType.LeftButton) {
                translate = e.LeftButton == MouseButtonState.Pressed;
            } else if (moovingMouseButton == MouseButtonType.RightButton) {
                translate = e.RightButton == MouseButtonState.Pressed;
            }
            if (translate) {
                // The drag anchor and the scroll values at the press are saved here so that
                // cnvsMain_MouseMove can measure the whole displacement from them.
                initMousePos = Mouse.GetPosition(transformCanvas);
                initVScroll = vScrollBar.Value;
                initHScroll = hScrollBar.Value;
                Mouse.Capture(null);
            }
            // The user handler is called for every button, not only for the one that drags.
            MouseDown?.Invoke(sender, e); // call a user defined operation
            resumeRendering();
        }

        private void cnvsMain_MouseMove(object sender, MouseEventArgs e) {
            bool translate = false;
            if (moovingMouseButton == MouseButtonType.MiddleButton) {
                translate = e.MiddleButton == MouseButtonState.Pressed;
            } else if (moovingMouseButton == MouseButtonType.LeftButton) {
                translate = e.LeftButton == MouseButtonState.Pressed;
            } else if (moovingMouseButton == MouseButtonType.RightButton) {
                translate = e.RightButton == MouseButtonState.Pressed;
            }
            if (translate) {
                // During a drag, false is passed to LockRedraw, while every other path here passes
                // true.
                pauseRendering(false);
                MouseMove?.Invoke(sender, e);
                // Restoring the scroll values from the press first means each move applies the
                // whole displacement since the press instead of adding to the previous move.
                // Moving the mouse left raises the value, which shifts the content left with the
                // pointer.
                hScrollBar.Value = initHScroll;
                vScrollBar.Value = initVScroll;
                double zoom = ZoomMult;
                double scrlZoom = 1 - 1 / zoom;
                var mousePos = Mouse.GetPosition(transformCanvas);
                if (scrlZoom != 0) {
                    hScrollBar.Value += (initMousePos.X - mousePos.X) / scrlZoom;
                    vScrollBar.Value += (initMousePos.Y - mousePos.Y) / scrlZoom;
                }
                resumeRendering();
            } else {
                pauseRendering(true);
                MouseMove?.Invoke(sender, e);
                resumeRendering();
            }
        }

        private void cnvsMain_MouseUp(object sender, MouseButtonEventArgs e) {
            pauseRendering(true);
            MouseUp?.Invoke(sender, e);
            // Capture is released only while the middle button still shows as pressed.
            if (e.MiddleButton == MouseButtonState.Pressed) {
                Mouse.Capture(null);
            }
            if (child != null) {
                // The child is redrawn after every mouse up, whether or not a drag took place.
                child.Redraw();
            }
            resumeRendering();
        }

        private void grdMain_DragOver(object sender, DragEventArgs e) {
            pauseRendering(true);
            DragOver?.Invoke(sender, e);
            resumeRendering();
        }

        private void cnvsMain_MouseWheel(object sender, MouseWheelEventArgs e) {
            if (child == null || !zoomIsAllowed) {
                return; // no displayed operation i.e. there is no scaling
            }
            {
                // Modifiers must equal Control exactly, so Ctrl+Shift with the wheel does not zoom
                // when Ctrl is required.
                if (ZoomRequiresCtrl && Keyboard.Modifiers != ModifierKeys.Control) {
                    return; // ctrl is requuired to zoom, but it is not pressed
                }
            }

            pauseRendering(true);
            double zoom = zoomScrollbar.Value;
            // Change zoom
            if (e.Delta > 0) {
                zoom += ZOOM_STEP;
            } else {
                zoom -= ZOOM_STEP;
            }
            MathUtils.PutToRange(ref zoom, zoomScrollbar.MinValue, zoomScrollbar.MaxValue);

            // fix offset if zoom center set to position of mouse
            {
                // Zooms around the mouse pointer. The logical point under the cursor is read
                // before and after rescaling, and the scrollbars are moved by the difference so
                // that the same point stays under the cursor. changeScaling must run in between so
                // that the second GetPosition sees the new transform.
                Point posBeforeWheeling = e.GetPosition(child);

                zoomScrollbar.Value = zoom;
                changeScaling();

                Point posAfterWheeling = e.GetPosition(child);

                double scrlZoom = 1 - 1 / ZoomMult;
                if (scrlZoom != 0) {
                    hScrollBar.Value = hScrollBar.Value + (posBeforeWheeling.X - posAfterWheeling.X) / scrlZoom;
                    vScrollBar.Value = vScrollBar.Value + (posBeforeWheeling.Y - posAfterWheeling.Y) / scrlZoom;
                }
            }

            // RefreshBackground replaces the RedrawContext with the stored one, so changeScaling
            // runs again afterwards to rebuild it with the corrected scroll values.
            RefreshBackground();

            changeScaling();
            resumeRendering();

        }

        private void cnvsMain_Drop(object sender, DragEventArgs e) {
            pauseRendering(true);
            Drop?.Invoke(sender, e);
            resumeRendering();
        }

        /// <summary>
        /// Scrollbar and zoom bar changes all lead to a rebuild of the transform, which is what
        /// makes setting HScrlBarValue, VScrlBarValue or the zoom bar move the view.
        /// </summary>
        private void zoomBar_ValueChanged(object sender, RoutedEventArgs e) {
            pauseRendering(true);
            changeScaling();
            resumeRendering();
        }

        private void scrollBarVertical_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            pauseRendering(true);
            changeScaling();
            resumeRendering();
        }

        private void scrollBarHorizontal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            pauseRendering(true);
            changeScaling();
            resumeRendering();
        }

        /// <summary>
        /// Refreshes the transformmatrix of the TransformCanvas and the RedrawContext
        /// which describes the visible part of the child canvas
        /// </summary>
        private void changeScaling() {
            // Before layout, or while the control is collapsed, the size is 0. In that case the
            // old transform and RedrawContext stay in place.
            if (contentCanvas.ActualWidth <= 0 || contentCanvas.ActualHeight <= 0) {
                return;
            }
            pauseRendering(true);
            TransformGroup newTransform;

            double zoom = zoomScrollbar.Value;
            double width = contentCanvas.ActualWidth;
            double height = contentCanvas.ActualHeight;
            double posX = hScrollBar.Value;
            double posY = vScrollBar.Value;

            double ma = Math.Min(width, height);
            // s is the number of pixels that one logical unit spans. For a 400x300 viewport with
            // zoom 1 and baseZoom 1, s = 300*(1.05^0 + 0) = 300.
            double s = ma * (Math.Pow(BASE, zoom - 1) + baseZoom - 1);
            // Maps a scroll position to the scale centre. At zoom value 1 the factor 1 - 1/1.05^0
            // is 0, so dx stays 0.5 and scrolling has no effect. At zoom 15 the factor is about
            // 0.495, so posX 1 gives dx ≈ 0.75.
            double dx = (posX - 0.5) * (1 - 1 / Math.Pow(BASE, zoom - 1)) + 0.5;
            double dy = (posY - 0.5) * (1 - 1 / Math.Pow(BASE, zoom - 1)) + 0.5;
            double ox = width / 2;
            double oy = height / 2;

            // The content is first scaled by s around (dx, dy) in logical units, then shifted by
            // half the viewport so that it sits around the viewport centre.
            newTransform = new TransformGroup();

            newTransform.Children.Add(
                new ScaleTransform(s, s, dx, dy)
            );

            newTransform.Children.Add(
                new TranslateTransform(ox, oy)
            );

            // The inverse maps the viewport corners (0,0) and (width,height) back into logical
            // coordinates, which gives the logical rectangle the child currently has to draw.
            GeneralTransform inverseTransform = newTransform.Inverse;

            redrawContext = new RedrawContext() {
                PixelSize = PixelSize,
                VisibleLogicalRect = new Rect(inverseTransform.Transform(new Point(0, 0)), inverseTransform.Transform(new Point(width, height))),
                WindowSize = new Size(contentCanvas.ActualWidth, contentCanvas.ActualHeight),
                LogicalToDisplay = newTransform.Clone(),
                DisplayToLogical = inverseTransform.Clone()
            };

            transformCanvas.RenderTransform = newTransform;
            // The layout is updated at once so that GetPosition calls made right after
            // changeScaling, as in the wheel handler, already use the new transform.
            transformCanvas.UpdateLayout();
            resumeRendering();
            constructRedrawContext();
        }

        /// <summary>
        /// This drag anchor is shared by the mouse drag and the one-finger touch pan.
        /// </summary>
        private Point initMousePos;
        private double initHScroll;
        private double initVScroll;

        /// <summary>
        /// The finger positions from the previous pinch frame, so that each frame scales by the
        /// change since the last one.
        /// </summary>
        private Point manipulationFristPos;
        private Point manipulationSecondPos;

        /// <summary>
        /// One finger pans the view in the same way as the mouse drag; frames with two or more
        /// touches are left to zoomTouch.
        /// </summary>
        private void scrollTouch(object sender, TouchFrameEventArgs e) {
            if (this == null) {
                return;
            }
            var touches = e.GetTouchPoints(transformCanvas);
            if (touches.Count < 1) {
                return;
            }
            if (touches.Count < 2) {
                // A touch Down saves the anchor and the scroll values; every other action moves
                // the view relative to them.
                if (touches[0].Action == TouchAction.Down) {
                    initMousePos = touches[0].Position;
                    initHScroll = hScrollBar.Value;
                    initVScroll = vScrollBar.Value;
                } else {
                    pauseRendering(false);
                    hScrollBar.Value = initHScroll;
                    vScrollBar.Value = initVScroll;
                    double zoom = ZoomMult;
                    double scrlZoom = 1 - 1 / zoom;
                    // Read again once the scrollbars are back at the press, so the finger is
                    // measured under the same transform as initMousePos, as the mouse drag does.
                    var mousePos = e.GetTouchPoints(transformCanvas)[0].Position;
                    if (scrlZoom != 0) {
                        hScrollBar.Value += (initMousePos.X - mousePos.X) / scrlZoom;
                        vScrollBar.Value += (initMousePos.Y - mousePos.Y) / scrlZoom;
                    }
                    resumeRendering();
                }
            }
        }

        /// <summary>
        /// With two fingers, the scale is multiplied by the ratio of the new finger distance to the
        /// old one, and the result is turned back into a zoom bar value.
        /// </summary>
        private void zoomTouch(object sender, TouchFrameEventArgs e) {
            if (this == null) {
                return;
            }
            var touches = e.GetTouchPoints(this);
            if (touches.Count < 2) {
                return;
            }
            // Each finger's start position is saved when it touches down, so the first move
            // compares against the press.
            if (touches[0].Action == TouchAction.Down) {
                manipulationFristPos = touches[0].Position;
            }

            if (touches[1].Action == TouchAction.Down) {
                manipulationSecondPos = touches[1].Position;
            }

            if (touches[0].Action == TouchAction.Move || touches[1].Action == TouchAction.Move) {
                double length = (manipulationSecondPos - manipulationFristPos).Length;
                double length2 = (touches[1].Position - touches[0].Position).Length;

                pauseRendering(true);
                double zoom = zoomScrollbar.Value;
                double height = contentCanvas.ActualHeight;
                double width = contentCanvas.ActualWidth;

                double ma = Math.Min(width, height);
                double s = ma * (Math.Pow(BASE, zoom - 1) + baseZoom - 1);
                // scalation = length2/(length/s) - s is s*(length2/length) - s, so s + scalation
                // is s times the distance ratio.
                double scalation = length2 / (length / s) - s;

                // Inverts the formula for s in changeScaling to find the zoom bar value. With ma
                // 300, baseZoom 1 and zoom 1, s is 300; if the fingers spread from 100 to 200
                // apart, s becomes 600 and c = log_1.05(2) + 1 ≈ 15.2.
                double c = Math.Log((s + scalation) / ma - baseZoom + 1, BASE) + 1;
                MathUtils.PutToRange(ref c, zoomScrollbar.MinValue, zoomScrollbar.MaxValue);
                zoomScrollbar.Value = c;
                changeScaling();

                RefreshBackground();

                changeScaling();
                resumeRendering();
                constructRedrawContext();

                // The current positions become the reference for the next frame, so the zoom
                // builds up frame by frame instead of from the first press.
                manipulationFristPos = touches[0].Position;
                manipulationSecondPos = touches[1].Position;
            }
        }

        private void grdMain_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// orders the mother canvas to pause its rendering
        /// </summary>
        /// <param name="pause"></param>
        private void pauseRendering(bool pause) {
            {
                // Passes the flag to the child's LockRedraw; nothing happens while no child is
                // set. Each call is paired with resumeRendering on the same path.
                if (child != null) {
                    child.LockRedraw(pause);
                }
            }
        }

        /// <summary>
        /// orders the mother canvass to resume its rendering
        /// </summary>
        private void resumeRendering() {
            {
                if (child != null) {
                    child.UnlockRedraw();
                }
            }
        }

        /// <summary>
        /// sets the current RedrawContext to the child Canvas.
        /// </summary>
        private void constructRedrawContext() {
            // Only hands over the context stored by changeScaling and computes nothing itself, so
            // the child receives the last successfully built context.
            if (child == null) {
                return;
            }

            child.RC = redrawContext;
        }
    }
}
