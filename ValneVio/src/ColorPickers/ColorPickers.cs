/*
 * Three WPF canvases and one view model for choosing a color. RedrawLockCanvas takes up no space
 * and locks or unlocks redraw on a scroll canvas's child canvas as it unloads or loads.
 * HsvColorWheel maps hue to an angle and saturation to the distance from the center.
 * HsvValueSlider maps brightness to a vertical position. Each picker keeps its own hue, saturation
 * and brightness and draws its background into a bitmap from those values. SetHSV takes a color
 * from outside without raising HsvChanged, while dragging with the mouse changes the values and
 * raises it. The selector or indicator is added as a child on Loaded, and every size change moves
 * it and redraws the background.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPickers
{
    /// <summary>
    /// An empty canvas that locks the redraw of a scroll canvas while it is unloaded.
    /// </summary>
    sealed class RedrawLockCanvas : System.Windows.Controls.Canvas
    {
        /// <summary>
        /// This stays null until SetScrollCanvas is called, and both event handlers do nothing
        /// while it is null.
        /// </summary>
        private ValneVio.WPF.GUI.ScrollCanvas scrollCanvas;

        /// <summary>
        /// Constructor
        /// </summary>
        public RedrawLockCanvas()
        {
            SetScrollCanvas(null);
            // With zero size the canvas takes no layout space and only serves to receive the
            // Loaded and Unloaded events.
            Width = 0;
            Height = 0;
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (GetScrollCanvas() == null)
                return;
            ValneVio.WPF.GUI.Canvas1x1 child = GetScrollCanvas().ChildCanvas;
            if (child == null)
                return;
            // When the canvas comes back into the visual tree, redraw is unlocked again on the
            // child that was locked at unload.
            child.UnlockRedraw();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (GetScrollCanvas() == null)
                return;
            ValneVio.WPF.GUI.Canvas1x1 child = GetScrollCanvas().ChildCanvas;
            if (child == null)
                return;
            // When the canvas leaves the visual tree, redraw of the scroll canvas's child is
            // locked so the child does not redraw while hidden.
            child.LockRedraw(true);
        }

        public ValneVio.WPF.GUI.ScrollCanvas GetScrollCanvas()
        {
            return scrollCanvas;
        }

        public void SetScrollCanvas(ValneVio.WPF.GUI.ScrollCanvas canvas)
        {
            scrollCanvas = canvas;
        }
    }

    /// <summary>
    /// A color wheel selecting hue and saturation.
    /// </summary>
    sealed class HsvColorWheel : System.Windows.Controls.Canvas, ValneVio.WPF.GUI.ColorControls.HSVAbstract
    {
        #region attributes
        /// <summary>
        /// This is raised with (hue, saturation, brightness) only after mouse input changes the
        /// color, never from SetHSV.
        /// </summary>
        public ValneVio.WPF.GUI.DSomeHSVChanged HsvChanged;
        private bool isDragging;
        /// <summary>
        /// Every component is in the range 0 to 1; all three start at 1.
        /// </summary>
        private double hue = 1;
        private double saturation = 1;
        private double brightness = 1;

        /// <summary>
        /// The selector drawn over the wheel
        /// </summary>
        private Ellipse selector = new Ellipse() { Fill = Brushes.Transparent, StrokeThickness = 1, Stroke = Brushes.Black, Width = 10, Height = 10 };
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HsvColorWheel()
        {
            MouseDown += new MouseButtonEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseButtonEventHandler(OnMouseUp);
            Loaded += new RoutedEventHandler(AddSelectorOnLoaded);
        }

        /// <summary>
        /// Set the current color
        /// </summary>
        public void SetHSV(double h, double s, double v)
        {
            // The inputs are clamped to 0..1 before they are compared and stored, so
            // brightnessChanged compares clamped values.
            ValneVio.Mathematics.MathUtils.PutToRange(ref h, 0, 1);
            ValneVio.Mathematics.MathUtils.PutToRange(ref s, 0, 1);
            ValneVio.Mathematics.MathUtils.PutToRange(ref v, 0, 1);
            bool brightnessChanged = v != brightness;
            hue = h;
            saturation = s;
            brightness = v;
            // The polar position is computed on a unit circle with y negated, because screen y
            // points down. For example, h=0.25 and s=1 give cos=0 and -sin=-1, which is the top
            // center of the wheel.
            double x = s * Math.Cos(h * 2 * Math.PI);
            double y = s * -Math.Sin(h * 2 * Math.PI);
            // The unit coordinates are scaled from -1..1 to 0..ActualWidth; ActualWidth scales
            // both axes. The selector is 10 px wide, so subtracting 5 centers it on the point.
            x = (x + 1) * ActualWidth / 2;
            y = (y + 1) * ActualWidth / 2;
            System.Windows.Controls.Canvas.SetLeft(selector, x - 5);
            System.Windows.Controls.Canvas.SetTop(selector, y - 5);
            selector.Fill = new SolidColorBrush() { Color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(h, s, v).ToWindowsMediaColor() };
            // Only brightness changes the wheel's pixels, so hue and saturation updates just move
            // the selector.
            if (brightnessChanged)
                RedrawWheel();
        }

        /// <summary>
        /// Update hue and saturation from a position over the wheel
        /// </summary>
        /// <param name="position">The mouse position</param>
        /// <param name="clampOutside">If false, positions too far outside the wheel are ignored</param>
        /// <returns>True if the color was updated</returns>
        private bool UpdateFromPoint(Point position, bool clampOutside)
        {
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width == 0 || height == 0)
                return false;

            // For a width of 200 the radius is 99.5, so the pixel (199.5, 99.5) normalizes to (1,
            // 0), which is hue 0 and saturation 1.
            double radius = ActualWidth / 2 - 0.5;
            ValneVio.Performance.Color color;
            Point normalized = new Point((position.X - radius) / radius, (position.Y - radius) / radius);
            // The out arguments write straight into the hue and saturation fields. Clicks that are
            // ignored below can therefore still change them.
            double distance = ComputeHueSaturation(out color, out hue, out saturation, ref normalized, brightness);
            // With clampOutside false, points are accepted up to one selector height beyond the
            // rim, measured relative to the control. A 10 px selector on a 200 px wheel gives a
            // limit of 1.05.
            if (!clampOutside && 1 + selector.ActualHeight / ActualHeight < distance)
                return false;

            // put the position back on the border of the wheel
            if (1 < distance)
            {
                position.X = normalized.X * radius + radius;
                position.Y = normalized.Y * radius + radius;
                distance = ComputeHueSaturation(out color, out hue, out saturation, ref normalized, brightness);
            }

            System.Windows.Controls.Canvas.SetLeft(selector, position.X - 5);
            System.Windows.Controls.Canvas.SetTop(selector, position.Y - 5);
            SolidColorBrush brush = new SolidColorBrush();
            color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(hue, saturation, brightness);
            brush.Color = color.ToWindowsMediaColor();
            selector.Fill = brush;
            // Listeners are notified after every accepted point, both on mouse down and on each
            // move while dragging.
            if (HsvChanged != null)
                HsvChanged(hue, saturation, brightness);
            return true;
        }

        public void AddSelectorOnLoaded(object sender, RoutedEventArgs e)
        {
            // The check keeps the selector from being added twice if Loaded fires again after the
            // control is reloaded.
            if (!Children.Contains(selector))
                Children.Add(selector);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // SetHSV places the selector again for the new size. It may already redraw if
            // brightness changed, and the explicit redraw below covers the case where it did not.
            SetHSV(hue, saturation, brightness);
            RedrawWheel();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only when the press lands on or near the wheel. Capturing the mouse
            // keeps move events coming when the pointer leaves the control.
            if (e.LeftButton == MouseButtonState.Pressed && UpdateFromPoint(Mouse.GetPosition(this), false))
            {
                isDragging = true;
                CaptureMouse();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
                UpdateFromPoint(Mouse.GetPosition(this), true);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The drag ends and capture is released on any button release, whether or not a drag
            // was active.
            isDragging = false;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Draw the wheel into the background
        /// </summary>
        private unsafe void RedrawWheel()
        {
            byte* pixel;
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (width == 0 || height == 0)
                return;

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height);
            System.Drawing.Imaging.BitmapData data = new System.Drawing.Imaging.BitmapData();
            bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb, data);
            // Both axes are normalized by half the width. For width 200, pixel (150, 100) becomes
            // (0.5, 0), which is saturation 0.5 and hue 0.
            int half = width / 2;
            for (int x = 0; x < width; x++)
            {
                // The outer loop walks columns: each column starts 4 bytes per pixel into the
                // first row and steps down one row by adding Stride.
                pixel = (byte*)data.Scan0 + x * 4;
                for (int y = 0; y < height; y++)
                {
                    ValneVio.Performance.Color color;
                    Point p = new Point((double)(x - half) / half, (double)(y - half) / half);
                    double h, s;
                    if (ComputeHueSaturation(out color, out h, out s, ref p, brightness) <= 1)
                    {
                        // Format32bppArgb stores bytes in memory as blue, green, red, alpha.
                        pixel[0] = color.B;
                        pixel[1] = color.G;
                        pixel[2] = color.R;
                        pixel[3] = 255;
                    }
                    else
                    {
                        // outside the wheel: transparent
                        pixel[0] = 255;
                        pixel[1] = 255;
                        pixel[2] = 255;
                        pixel[3] = 0;
                    }
                    pixel += data.Stride;
                }
            }
            bmp.UnlockBits(data);
            Background = new ImageBrush(ValneVio.WPF.WPFUtils.CreateBitmapSourceFromBitmap(bmp));
        }

        /// <summary>
        /// Compute the hue and saturation of a point relative to the wheel center (radius 1)
        /// </summary>
        /// <param name="color">The resulting color</param>
        /// <param name="hue">The resulting hue</param>
        /// <param name="saturation">The resulting saturation</param>
        /// <param name="point">The point, moved onto the border if outside the wheel</param>
        /// <param name="brightness">The brightness to use</param>
        /// <returns>The distance of the point from the center</returns>
        public static double ComputeHueSaturation(out ValneVio.Performance.Color color, out double hue, out double saturation, ref Point point, double brightness)
        {
            // The point's distance from the center is used directly as saturation. It is only
            // clamped back to 1 by the caller's second call after the point has been moved.
            double distance = Math.Sqrt(point.X * point.X + point.Y * point.Y);
            saturation = distance;
            double angle = 0;
            // At the exact center the angle stays 0, so hue is 0 and saturation is 0.
            if (distance != 0)
                angle = Math.Acos(point.X / distance);
            if (0 < point.Y)
                angle = 2 * Math.PI - angle;
            hue = angle / (2 * Math.PI);
            color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(hue, saturation, brightness);
            if (1 < distance)
            {
                // Points outside the unit circle are moved onto it along the same angle. The
                // returned distance is still the original one, so callers can tell that the point
                // was outside.
                point.X = Math.Cos(angle);
                point.Y = -Math.Sin(angle);
            }
            return distance;
        }

        /// <summary>
        /// Children are exposed as the visual children so that the selector added to Children is
        /// drawn and hit-tested.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return Children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // An index out of range returns null instead of throwing.
            if (0 <= index && index < Children.Count)
                return Children[index];
            return null;
        }
    }

    /// <summary>
    /// A color entry with a visibility state
    /// </summary>
    sealed class ColorItemViewModel
    {
        /// <summary>
        /// This defaults to false, so a new item reports Hidden until SetIsVisible(true) is called.
        /// </summary>
        private bool isVisible;
        private ValneVio.Performance.ColorRGBW color;

        public ColorItemViewModel(ValneVio.Performance.ColorRGBW color)
        {
            Color = color;
        }

        public bool GetIsVisible()
        {
            return isVisible;
        }

        public void SetIsVisible(bool visible)
        {
            isVisible = visible;
        }

        public ValneVio.Performance.ColorRGBW Color
        {
            get { return color; }
            set { color = value; }
        }

        public Visibility ItemVisibility
        {
            get
            {
                if (GetIsVisible())
                    return Visibility.Visible;
                // Hidden rather than Collapsed, so an invisible item still keeps its layout space.
                return Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// A vertical slider selecting the value (brightness) of a color.
    /// </summary>
    sealed class HsvValueSlider : System.Windows.Controls.Canvas, ValneVio.WPF.GUI.ColorControls.HSVAbstract
    {
        #region attributes
        /// <summary>
        /// This is raised only from mouse input, with the current hue and saturation and the new
        /// brightness.
        /// </summary>
        public ValneVio.WPF.GUI.DSomeHSVChanged HsvChanged;
        /// <summary>
        /// This counts gradient redraws and is only used in the console trace.
        /// </summary>
        private int redrawCount;
        private bool isDragging;
        private double brightness = 1;
        private double hue = 1;
        private double saturation = 1;

        /// <summary>
        /// The indicator drawn over the slider
        /// </summary>
        private Rectangle indicator = new Rectangle() { Fill = Brushes.Transparent, Stroke = Brushes.Black, StrokeThickness = 2, Width = 40, Height = 10 };
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public HsvValueSlider()
        {
            MouseDown += new MouseButtonEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseButtonEventHandler(OnMouseUp);
            Loaded += new RoutedEventHandler(AddIndicatorOnLoaded);
        }

        public void AddIndicatorOnLoaded(object sender, RoutedEventArgs e)
        {
            // The check keeps the indicator from being added twice when Loaded fires more than
            // once.
            if (!Children.Contains(indicator))
                Children.Add(indicator);
        }

        /// <summary>
        /// Set the current color
        /// </summary>
        public void SetHSV(double h, double s, double v)
        {
            ValneVio.Mathematics.MathUtils.PutToRange(ref h, 0, 1);
            ValneVio.Mathematics.MathUtils.PutToRange(ref s, 0, 1);
            ValneVio.Mathematics.MathUtils.PutToRange(ref v, 0, 1);
            // The gradient depends only on hue and saturation, so a change in brightness alone
            // only moves the indicator.
            bool colorChanged = h != hue || s != saturation;
            hue = h;
            saturation = s;
            brightness = v;
            // With brightness 1 the indicator is centered on the top edge, and with brightness 0
            // it is centered on the bottom edge.
            double top = (1 - v) * ActualHeight - indicator.Height / 2;
            System.Windows.Controls.Canvas.SetTop(indicator, top);
            indicator.Fill = new SolidColorBrush() { Color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(h, s, v).ToWindowsMediaColor() };
            if (colorChanged)
                RedrawGradient();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The indicator is 4 px wider than the slider and is shifted left by 2, so it sticks
            // out 2 px on each side.
            indicator.Width = ActualWidth + 4;
            System.Windows.Controls.Canvas.SetLeft(indicator, -2);
            SetHSV(hue, saturation, brightness);
            // This redraws explicitly because SetHSV redraws only when hue or saturation changes,
            // and a new size needs a new bitmap anyway.
            RedrawGradient();
        }

        /// <summary>
        /// Update the value from a vertical position
        /// </summary>
        private void SetValueFromY(double y)
        {
            // y is clamped to the pixel rows 0..height-1. With a height of 101, y=0 gives
            // brightness 1, y=50 gives 0.5 and y=100 gives 0.
            ValneVio.Mathematics.MathUtils.PutToRange(ref y, 0, ActualHeight - 1);
            brightness = (ActualHeight - y - 1) / (ActualHeight - 1);
            // The result is clamped once more so that listeners only ever receive a brightness in
            // 0..1.
            ValneVio.Mathematics.MathUtils.PutToRange(ref brightness, 0, 1);
            System.Windows.Controls.Canvas.SetTop(indicator, y - indicator.Height / 2);
            indicator.Fill = new SolidColorBrush() { Color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(hue, saturation, brightness).ToWindowsMediaColor() };
            if (HsvChanged != null)
                HsvChanged(hue, saturation, brightness);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Unlike the wheel, any left press on the slider is accepted and starts a drag;
                // capture keeps moves arriving outside the control.
                SetValueFromY(Mouse.GetPosition(this).Y);
                isDragging = true;
                CaptureMouse();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
                SetValueFromY(Mouse.GetPosition(this).Y);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any button release ends the drag and releases capture.
            isDragging = false;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Draw the value gradient into the background
        /// </summary>
        private unsafe void RedrawGradient()
        {
            byte* pixel;
            int height;
            int width = (int)ActualWidth;
            height = (int)ActualHeight;
            if (width == 0 || height == 0)
                return;

            Console.WriteLine("HsvValueSlider redraw " + redrawCount++);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height);
            System.Drawing.Imaging.BitmapData data = new System.Drawing.Imaging.BitmapData();
            bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb, data);
            // The bitmap is written column by column, moving one row down at a time by Stride, the
            // same as the wheel.
            for (int x = 0; x < width; x++)
            {
                pixel = (byte*)data.Scan0 + x * 4;
                for (int y = 0; y < height; y++)
                {
                    // Each row's brightness depends only on y. For a height of 100, the top row
                    // gets 0.99 and the bottom row gets 0.
                    double v = (height - y - 1) / ActualHeight;
                    ValneVio.Performance.Color color = ValneVio.WPF.GUI.ColorControls.HSV.HSVToColor(hue, saturation, v);
                    pixel[0] = color.B;
                    pixel[1] = color.G;
                    pixel[2] = color.R;
                    // All gradient pixels are opaque and are written in BGRA byte order.
                    pixel[3] = 255;
                    pixel += data.Stride;
                }
            }
            bmp.UnlockBits(data);
            Background = new ImageBrush(ValneVio.WPF.WPFUtils.CreateBitmapSourceFromBitmap(bmp));
        }

        protected override int VisualChildrenCount
        {
            get { return Children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // An index out of range returns null instead of throwing.
            if (0 <= index && index < Children.Count)
                return Children[index];
            return null;
        }
    }
}
