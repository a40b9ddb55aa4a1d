/*
 * A horizontal slider for a double between MinValue and MaxValue, with a thumb dragged across
 * trackGrid and a text readout of the value. Every write to Value goes through a range limit and
 * UpdateSlider, which moves the thumb and rewrites the text. User actions (drag, wheel,
 * right-click reset, number dialog) then raise the bubbling ValueChanged routed event, while plain
 * writes to Value do not. Dragging captures the mouse on left press, recomputes Value on each move
 * while captured, and releases on left button up.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for ValueScrollbar.xaml
    /// </summary>
    public partial class ValueScrollbar
    {

        /// <summary>
        /// _MouseWheelStepSize is the fraction of the whole range moved per wheel event; 0.1 moves
        /// a tenth of it.
        /// </summary>
        double _MinValue = 0, _MaxValue = 100, _DefaultValue = 50, _MouseWheelStepSize = 0.1f;
        int _NumOfDecimalPlaces = 1;
        Point mouseDelta;

        /// <summary>
        /// Sends changes that arrive through the dependency property, such as bindings, back
        /// through the Value setter so they are range-limited and redrawn too. If the limited value
        /// differs, SetValue runs this callback once more with an in-range value, which then leaves
        /// it unchanged.
        /// </summary>
        static void OnValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((ValueScrollbar)sender).Value = (double)e.NewValue;
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ValueScrollbar),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, OnValuePropertyChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ValueScrollbar));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public double MouseWheelStepSize
        {
            get { return _MouseWheelStepSize; }
            set { _MouseWheelStepSize = value; }
        }

        #region UI

        [System.ComponentModel.Category("Design")]
        public Brush BackgroundBrush
        {
            get { return backgroundBorder.Background; }
            set { backgroundBorder.Background = value; }
        }

        [System.ComponentModel.Category("Design")]
        public Brush ForegroundBrush
        {
            get { return thumbBorder.Background; }
            set { thumbBorder.Background = value; }
        }

        [System.ComponentModel.Category("Design")]
        public Brush TextBrush
        {
            get { return valueTextBlock.Foreground; }
            set { valueTextBlock.Foreground = value; }
        }

        [System.ComponentModel.Category("Design")]
        public Brush DescTextBrush
        {
            get { return descTextBlock.Foreground; }
            set { descTextBlock.Foreground = value; }
        }

        [System.ComponentModel.Category("Design")]
        public string DescText
        {
            get { return descTextBlock.Text; }
            set { descTextBlock.Text = value; }
        }

        [System.ComponentModel.Category("Design")]
        public HorizontalAlignment DescTextAlignment
        {
            get { return descTextBlock.HorizontalAlignment; }
            set { descTextBlock.HorizontalAlignment = value; }
        }

        [System.ComponentModel.Category("Design")]
        public double ButtonWidth
        {
            get { return sliderGrid.ColumnDefinitions[1].Width.Value; }
            set { sliderGrid.ColumnDefinitions[1].Width = new GridLength(value, GridUnitType.Pixel); }
        }

        #endregion

        #region Value
        [System.ComponentModel.Category("Value")]
        public double Value
        {
            get
            { return (double)GetValue(ValueProperty); }
            set
            {
                MathUtils.PutToRange(ref value, _MinValue, _MaxValue);
                SetValue(ValueProperty, value);
                UpdateSlider();
            }
        }

        [System.ComponentModel.Category("Value")]
        public double MinValue
        {
            get { return _MinValue; }
            // Changing a bound pulls DefaultValue inside it, but the current Value keeps its old
            // number until it is next written.
            set
            {
                _MinValue = value;
                if (_DefaultValue < _MinValue) _DefaultValue = _MinValue;
            }
        }

        [System.ComponentModel.Category("Value")]
        public double MaxValue
        {
            get { return _MaxValue; }
            set
            {
                _MaxValue = value;
                if (_MaxValue < _DefaultValue) _DefaultValue = _MaxValue;
            }
        }

        [System.ComponentModel.Category("Value")]
        public double DefaultValue
        {
            get { return _DefaultValue; }
            set { _DefaultValue = value; }
        }

        [System.ComponentModel.Category("Value")]
        public int NumOfDecimalPlaces
        {
            get => _NumOfDecimalPlaces;
            set
            {
                _NumOfDecimalPlaces = value;
                // Decimal places are passed through PutToRange with 0 and 5, the same cases
                // UpdateSlider formats.
                MathUtils.PutToRange(ref _NumOfDecimalPlaces, 0, 5);
            }
        }
        #endregion

        public ValueScrollbar()
        {
            InitializeComponent();
            // Column 1 starts at zero width, hiding its content until ButtonWidth is set.
            sliderGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
        }

        private void UserControl_Initialized(object sender, System.EventArgs e)
        {
            UpdateSlider();
        }

        /// <summary>
        /// A right click restores DefaultValue and counts as a user change.
        /// </summary>
        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Value = _DefaultValue;
            RaiseValueChangedEvent();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves count only while the mouse is captured, that is between a left press on this
            // control and the release.
            if (!IsMouseCaptured) return;

            Point p = e.GetPosition(trackGrid);
            // Subtracting mouseDelta keeps the pointer at the spot on the thumb where it was
            // grabbed. The travel width is the track minus the thumb, forced to 1 if it truncates
            // to 0 so the division never divides by zero. Example: range 0 to 100, track 220 and
            // thumb 20 give f = 200, so a thumb edge at 50 gives 0 + (int)(50 / 200 * 100) = 25.
            // The int cast keeps dragged values at whole steps above MinValue.
            p.X -= mouseDelta.X;
            double f = trackGrid.ActualWidth - thumbBorder.Width;
            if ((int)f == 0) f = 1;
            Value = _MinValue + (int)(p.X / f * (_MaxValue - _MinValue));
            RaiseValueChangedEvent();
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
        }

        public void UpdateSlider()
        {
            // f is the value's position in the range from 0 to 1. It stays 0 when MinValue equals
            // MaxValue, and it scales the thumb's left margin across the free track width.
            double f = 0;
            double diff = _MaxValue - _MinValue;
            if (diff != 0)
                f = (Value - _MinValue) / diff;

            Thickness m = thumbBorder.Margin;
            m.Left = f * (trackGrid.ActualWidth - thumbBorder.ActualWidth);
            thumbBorder.Margin = m;

            // The text is truncated, not rounded, to the chosen number of places. With two places,
            // 3.14159 becomes (int)314.159 / 100f = 3.14, and -2.567 becomes -2.56.
            if (_NumOfDecimalPlaces == 0)
                valueTextBlock.Text = ((int)(Value)).ToString();
            if (_NumOfDecimalPlaces == 1)
                valueTextBlock.Text = ((int)(Value * 10) / 10f).ToString();
            if (_NumOfDecimalPlaces == 2)
                valueTextBlock.Text = ((int)(Value * 100) / 100f).ToString();
            if (_NumOfDecimalPlaces == 3)
                valueTextBlock.Text = ((int)(Value * 1000) / 1000f).ToString();
            if (_NumOfDecimalPlaces == 4)
                valueTextBlock.Text = ((int)(Value * 10000) / 10000f).ToString();
            if (_NumOfDecimalPlaces == 5)
                valueTextBlock.Text = ((int)(Value * 100000) / 100000f).ToString();
        }

        void RaiseValueChangedEvent()
        {
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(ValueChangedEvent);
            this.RaiseEvent(routedEventArgs);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSlider();
        }

        /// <summary>
        /// The grab point is measured from the thumb. A press outside the thumb uses the thumb's
        /// centre, so the next move centres the thumb on the pointer.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDelta = e.GetPosition(thumbBorder);

            if (mouseDelta.X < 0 || thumbBorder.Width < mouseDelta.X)
                mouseDelta.X = thumbBorder.Width / 2;

            CaptureMouse();
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The step is the range times MouseWheelStepSize, truncated to an int. A range of 100
            // with 0.1 gives 10, while a range of 5 gives 0 and leaves the value as it is. Each
            // wheel event moves one step, whatever the size of e.Delta.
            int delta = (int)(((float)(MaxValue - MinValue)) * _MouseWheelStepSize);
            if (e.Delta < 0) Value -= delta;
            else if (0 < e.Delta) Value += delta;
            RaiseValueChangedEvent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens NumberWindow modally near the control's top-left corner in screen coordinates.
            // ParentValueChanged lets the dialog push values while it is open, and a true dialog
            // result applies its final Value once more.
            Point p = PointToScreen(new Point(10, 10));
            NumberWindow pw = new NumberWindow()
            {
                MinValue = _MinValue,
                MaxValue = _MaxValue,
                Value = (float)Value,
                RealLeft = p.X,
                RealTop = p.Y,
                ParentValueChanged = ParentValueChanged
            };
            pw.WindowStartupLocation = WindowStartupLocation.Manual;
            bool? b = pw.ShowDialog();
            if (b.HasValue && b.Value)
            {
                Value = pw.Value;
                RaiseValueChangedEvent();
            }
        }

        void ParentValueChanged(float value)
        {
            Value = value;
            RaiseValueChangedEvent();
        }
    }

}
