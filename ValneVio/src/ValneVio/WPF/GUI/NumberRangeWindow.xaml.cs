/*
 * Dialog for picking a from/to pair inside a low/high range with two scroll controls, fromScroll
 * and toScroll. A caller stores values with SetValues, can place the window near the mouse with
 * SetPosByMouseAndParentUC, and reads From and To after OK. UpdateValues runs on Loaded and pushes
 * the range to the scroll controls. After that, user changes go through OnScrollValueChanged,
 * which keeps the pair ordered when FromMustBeLower is set and raises OnValuesChanged. _isUpdating
 * is set around every programmatic Value write in this class so those writes are not taken as user
 * input.
 */
using System.Windows;
using System.Windows.Controls;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for NumberRangeWindow.xaml
    /// </summary>
    public partial class NumberRangeWindow : Window
    {
        /// <summary>
        /// Called with no arguments after each user change to either scroll value, after any
        /// ordering correction; when null, nobody is told.
        /// </summary>
        public MiscSystemUtils.DVoid OnValuesChanged;

        /// <summary>
        /// When true (the default, exposed as FromMustBeLower), moving one thumb past the other
        /// drags the other along, so From never exceeds To through the scroll controls.
        /// </summary>
        private bool _isRelativeValueOnly = true;
        private bool _isUpdating;

        #region Rangemember
        private float _rangeLow;
        /// <summary>
        /// The range is 0 to 100 until SetValues passes other bounds.
        /// </summary>
        private float _rangeHigh = 100;
        private float _from;
        private float _to;
        public float RangeLow { get { return _rangeLow; } }
        public float RangeHigh { get { return _rangeHigh; } }
        public float From { get { return _from; } }
        public float To { get { return _to; } }
        public bool FromMustBeLower { get { return _isRelativeValueOnly; } set { _isRelativeValueOnly = value; } }
        #endregion

        #region propertys

        /// <summary>
        /// The getters add 15 to Left and Top and take 30 and 45 off Width and Height;
        /// SetPosByMouseAndParentUC places the window through these values.
        /// </summary>
        public double RealLeft
        {
            get
            {
                return this.Left + 15;
            }
            set
            {
                this.Left = value - 15;
            }
        }

        public double RealTop
        {
            get
            {
                return this.Top + 15;
            }
            set
            {
                this.Top = value - 25;
            }
        }


        public double RealWidth
        {
            get
            {
                return this.Width - 30;
            }
        }

        public double RealHeight
        {
            get
            {
                return this.Height - 45;
            }
        }

        #endregion

        public NumberRangeWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A null range argument keeps the stored bound and a given one replaces it; both values
        /// then go through PutToRange with those bounds before being stored and shown. The scroll
        /// controls' own minimum and maximum are set only in UpdateValues.
        /// </summary>
        public void SetValues(float from, float to, float? rangeLow = null, float? rangeHigh = null)
        {
            if (rangeLow == null)
            {
                rangeLow = _rangeLow;
            }
            else
            {
                _rangeLow = rangeLow.Value;
            }
            if (rangeHigh == null)
            {
                rangeHigh = _rangeHigh;
            }
            else
            {
                _rangeHigh = rangeHigh.Value;
            }

            MathUtils.PutToRange(ref from, rangeLow.Value, rangeHigh.Value);
            _from = from;
            MathUtils.PutToRange(ref to, rangeLow.Value, rangeHigh.Value);
            _to = to;
            // If these writes raise the scroll change event, OnScrollValueChanged returns at once,
            // so SetValues neither raises OnValuesChanged nor applies the ordering rule.
            _isUpdating = true;
            fromScroll.Value = _from;
            toScroll.Value = _to;
            _isUpdating = false;
        }

        /// <summary>
        /// Centres the window horizontally on the mouse X, given in the parent's coordinates, and
        /// puts its top at the parent's screen top plus this window's ActualHeight. pWindowBorder
        /// is the screen origin in the parent's coordinates, so its negation is the parent's screen
        /// position; with no scaling, a parent at screen x 100 gives -100 here.
        /// </summary>
        public void SetPosByMouseAndParentUC(Point mousePos, Control parentWindow)
        {
            Point pWindowBorder = parentWindow.PointFromScreen(new Point(0, 0));
            RealLeft = -pWindowBorder.X + mousePos.X - this.Width / 2;
            RealTop = -pWindowBorder.Y + this.ActualHeight;

            // A window that would run past the primary screen's right edge is moved back to end
            // there; otherwise it is kept from starting left of the parent's left edge.
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            if (screenWidth < Left + RealWidth)
            {
                RealLeft = screenWidth - RealWidth;
            }
            else if (RealLeft < -pWindowBorder.X)
            {
                RealLeft = -pWindowBorder.X;
            }

            double screenHeight = SystemParameters.PrimaryScreenHeight;
            // 30 units at the bottom of the primary screen are held back before the bottom check.
            screenHeight -= 30;
            if (screenHeight < Top + Height)
            {
                Top = screenHeight - Height;
            }

            // The WPFUtils adjustments run last, so they have the final say over the clamping
            // above.
            Left = WPFUtils.AdjustWindowLeftToScreen(this);
            Top = WPFUtils.AdjustWindowTopToScreen(this);
        }

        private void BaOnLoaded(object a, RoutedEventArgs b)
        {
            UpdateValues();
        }

        /// <summary>
        /// The sender decides which value changed. Example with FromMustBeLower set: From 30 and To
        /// 40, the user drags from to 55, so _from becomes 55, _to is raised to 55, and toScroll is
        /// moved there with _isUpdating set so that write does not come back in here;
        /// OnValuesChanged is then raised once.
        /// </summary>
        private void OnScrollValueChanged(object a, System.EventArgs b)
        {
            if (_isUpdating)
            {
                return;
            }
            if (a == this.fromScroll)
            {
                _from = fromScroll.Value;
                if (_isRelativeValueOnly && _to < _from)
                {
                    _to = _from;
                    _isUpdating = true; toScroll.Value = _to; _isUpdating = false;
                }
            }
            if (a == this.toScroll)
            {
                _to = toScroll.Value;
                if (_isRelativeValueOnly && _from > _to)
                {
                    _from = _to;
                    _isUpdating = true; fromScroll.Value = _from; _isUpdating = false;
                }
            }
            if (OnValuesChanged != null)
                OnValuesChanged();
        }

        private void BaOnButtonOk(object a, RoutedEventArgs b)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void BaOnButtonCancel(object a, RoutedEventArgs b)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Runs on Loaded and sets both controls' bounds from the stored range, then applies
        /// PutToRange to the stored values so that a range passed to SetValues before loading is
        /// reflected.
        /// </summary>
        private void UpdateValues()
        {
            _isUpdating = true;
            fromScroll.MinValue = _rangeLow;
            fromScroll.MaxValue = _rangeHigh;
            toScroll.MinValue = _rangeLow;
            toScroll.MaxValue = _rangeHigh;
            MathUtils.PutToRange(ref _from, _rangeLow, _rangeHigh);
            MathUtils.PutToRange(ref _to, _rangeLow, _rangeHigh);
            fromScroll.Value = _from;
            toScroll.Value = _to;
            _isUpdating = false;
        }
    }
}
