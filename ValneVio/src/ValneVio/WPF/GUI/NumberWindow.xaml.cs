/*
 * Dialog for entering one number, with a text box and a scroll control kept in step. Every text
 * change runs CheckText, which reverts edits with too many digits and checks the text against a
 * pattern chosen from the sign of the range and the allowed decimal places. Accepted text has its
 * whole part copied into the scroll control. Rejected or out-of-range text disables OK, sets a
 * tooltip and starts an animation pulsing the border between its normal and fault colours. Scroll
 * changes write their value back into the text box. A delegate set through ParentValueChanged
 * hears the value on each change and on OK, and hears the last set value on Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for NumberWindow.xaml
    /// </summary>
    public partial class NumberWindow : Window
    {
        /// <summary>
        /// Decimal places allowed in the text; 0 drops the decimal alternatives from CheckText's
        /// patterns, and the count adds to the digit limit there.
        /// </summary>
        private int _numOfDecimalPlaces = 1;
        /// <summary>
        /// The value last set through the Value property; Cancel reports it back to
        /// ParentValueChanged.
        /// </summary>
        private float _lastValue;
        /// <summary>
        /// The last accepted text. CheckText restores it when an edit breaks the length limit, and
        /// compares lengths with it to tell that something was inserted.
        /// </summary>
        private string _lastString = string.Empty;
        private readonly WPFAnimation _animation = new WPFAnimation();
        /// <summary>
        /// Step counter of the border animation, from 0 to 255; its parity picks the direction of
        /// the next step.
        /// </summary>
        private int _animationTimer;
        private bool _isUpdating;
        public delegate void ParentValueChangedDelegate(float value);
        private delegate void ChangeBorderColorDelegate(Color color);
        private ParentValueChangedDelegate _pValueChangedDelegate;

        public ParentValueChangedDelegate ParentValueChanged { set { _pValueChangedDelegate = value; } }

        #region BackgroundColor
        private Color _backgroundLeftColor = Colors.Black;
        private Color _backgroundRightColor = Colors.Gray;
        private Color _backgroundDisabledColor = Colors.White;
        private double _backgroundRadian = 45;
        private Color _borderFaultColor = Colors.Red;
        private Color _borderNormalColor = Colors.Black;
        #endregion


        #region propertys
        public double MouseWheelStepSize { get { return this.valueScrollbar.MouseWheelStepSize; } set { this.valueScrollbar.MouseWheelStepSize = value; } }

        public string Description { get { return valueScrollbar.DescText; } set { this.valueScrollbar.DescText = value; } }

        /// <summary>
        /// Parses the text with '.' as decimal separator regardless of culture; any parse failure,
        /// such as "", "-" or "abc", returns 0.
        /// </summary>
        public float Value
        {
            get
            {
                System.Globalization.NumberFormatInfo format = new System.Globalization.NumberFormatInfo();
                format.NumberDecimalSeparator = ".";
                try
                {
                    return (float)System.Convert.ToDouble(this.valueTextBox.Text, format);
                }
                catch
                {
                    return 0;
                }
            }
            // The scroll control gets the value truncated toward zero, so 2.9 shows 2 there while
            // the text keeps 2.9; the text is then focused and selected for overtyping.
            set
            {
                this.valueScrollbar.Value = (int)value;
                _lastValue = value;
                this._lastString = value + "";
                this.valueTextBox.Text = value + "";
                valueTextBox.Focus();
                valueTextBox.SelectAll();
            }
        }

        public double MinValue
        {
            get { return this.valueScrollbar.MinValue; }
            // Setting the minimum also makes its text the restore point for CheckText, and pulls
            // the scroll value up if it now lies below.
            set
            {
                this.valueScrollbar.MinValue = value;
                _lastString = this.valueScrollbar.MinValue + "";
                if (this.valueScrollbar.Value < this.valueScrollbar.MinValue)
                {
                    this.valueScrollbar.Value = this.valueScrollbar.MinValue;
                }
            }
        }

        public double MaxValue
        {
            get { return this.valueScrollbar.MaxValue; }
            set
            {
                this.valueScrollbar.MaxValue = value;
                if (this.valueScrollbar.MaxValue < this.valueScrollbar.Value)
                {
                    this.valueScrollbar.Value = this.valueScrollbar.MaxValue;
                }
            }
        }

        /// <summary>
        /// The setter runs the count through MathUtils.PutToRange with 0 and 5 as bounds.
        /// </summary>
        public int NumOfDecimalPlaces { get { return _numOfDecimalPlaces; } set { _numOfDecimalPlaces = value; MathUtils.PutToRange(ref _numOfDecimalPlaces, 0, 5); } }

        public double DefaultValue { get { return this.valueScrollbar.DefaultValue; } set { this.valueScrollbar.DefaultValue = value; } }
        #endregion

        #region Property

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
                return Width - 30;
            }
        }

        public double RealHeight
        {
            get
            {
                return Height - 45;
            }
        }

        /// <summary>
        /// Both colour setters rebuild the background at once.
        /// </summary>
        public Color BackgroundLeftColor
        {
            get
            {
                return _backgroundLeftColor;
            }
            set
            {
                _backgroundLeftColor = value;
                CreateBackground();
            }
        }

        public Color BackgroundRightColor
        {
            get
            {
                return _backgroundRightColor;
            }
            set
            {
                _backgroundRightColor = value;
                CreateBackground();
            }
        }

        #endregion

        public NumberWindow()
        {
            // The animation handlers are registered before the first CheckText below, which may
            // already start or stop the animation.
            this._animation.Init(AnimationGoingForeward, AnimationIsStopped);
            this.InitializeComponent();
            // CheckText runs once with the minimum as restore text, so the OK button and tooltip
            // match the initial text.
            _lastString = MinValue + "";
            CheckText();
            Loaded += OnLoaded;

            //Events
            this.valueScrollbar.ValueChanged += (a, b) =>
            {
                // Writing the text raises TextChanged and so CheckText, unless CheckText is
                // already running; the parent then hears the scroll value and the text is
                // reselected for typing.
                this.valueTextBox.Text = this.valueScrollbar.Value + "";
                if (_pValueChangedDelegate != null)
                    _pValueChangedDelegate((float)valueScrollbar.Value);
                if (!valueTextBox.IsFocused)
                    valueTextBox.Focus();
                valueTextBox.SelectAll();
            };
            this.valueTextBox.TextChanged += OnValueChanged;

            #region Init
            CreateBackground();
            #endregion
        }

        /// <summary>
        /// Centres the window on the mouse X given in the parent's coordinates and keeps it inside
        /// the primary screen's right edge and the parent's left edge. It holds 30 units back at
        /// the bottom, then lets WPFUtils adjust it to the screen.
        /// </summary>
        public void SetPosByMouseAndParentUC(Point mousePos, Control parentWindow)
        {
            Point pWindowBorder = parentWindow.PointFromScreen(new Point(0, 0));
            RealLeft = -pWindowBorder.X + mousePos.X - this.Width / 2;
            RealTop = -pWindowBorder.Y + this.ActualHeight;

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
            screenHeight -= 30;
            if (screenHeight < Top + Height)
            {
                Top = screenHeight - Height;
            }

            Left = WPFUtils.AdjustWindowLeftToScreen(this);
            Top = WPFUtils.AdjustWindowTopToScreen(this);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // The animation helper is released before the base close handling.
            _animation.Uninit();
            base.OnClosed(e);

        }

        //animation for Border
        private void AnimationGoingForeward(object a, System.EventArgs b)
        {

            // fact runs from 0 up to 255/256, blending each ARGB channel from the normal border
            // colour toward the fault colour.
            float fact = (float)_animationTimer / 256;
            Color color = Color.FromArgb((byte)((float)_borderNormalColor.A + (_borderFaultColor.A - _borderNormalColor.A) * fact), (byte)((float)_borderNormalColor.R + (_borderFaultColor.R - _borderNormalColor.R) * fact), (byte)((float)_borderNormalColor.G + (_borderFaultColor.G - _borderNormalColor.G) * fact), (byte)((float)_borderNormalColor.B + (_borderFaultColor.B - _borderNormalColor.B) * fact));
            outlineBorder.BorderBrush = new SolidColorBrush(color);

            // Even counts climb by 10 and odd ones fall by 10. From 0 the count goes 10, 20 … 250,
            // then 260 is capped to 255, which is odd and starts the fall 245, 235 … 5; -5 is
            // floored to 0, which is even and climbs again, so the border pulses.
            if (_animationTimer % 2 == 0)
            {
                _animationTimer += 10;
                if (_animationTimer > 255)
                {
                    _animationTimer = 255;
                }
            }
            else
            {
                _animationTimer -= 10;
                if (_animationTimer < 0)
                {
                    _animationTimer = 0;
                }
            }
        }

        private void AnimationIsStopped(object a, System.EventArgs b)
        {
            // Resetting the counter makes the next start begin at the normal colour.
            _animationTimer = 0;
            outlineBorder.BorderBrush = new SolidColorBrush(_borderNormalColor);
        }

        private void ChangeBorderColor(Color color)
        {
            outlineBorder.BorderBrush = new SolidColorBrush(color);
        }

        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.valueScrollbar.UpdateSlider();
        }

        private void BaOnButtonOk(object a, RoutedEventArgs b)
        {
            // OK re-checks the text, then hands the full parsed Value to the parent before closing
            // with true.
            CheckText();
            if (_pValueChangedDelegate != null)
                _pValueChangedDelegate(Value);
            this.DialogResult = true;
            this.Close();
        }

        private void BaOnButtonCancel(object a, RoutedEventArgs b)
        {
            // Cancel reports back the value last set through Value, so the parent ends with that
            // value after the live changes it heard while typing.
            if (_pValueChangedDelegate != null)
                _pValueChangedDelegate(_lastValue);
        }

        private void OnValueChanged(object a, TextChangedEventArgs b)
        {
            CheckText();
            if (_pValueChangedDelegate != null)
            {
                // The parent gets the scroll value, which CheckText updates only for accepted text
                // and only with its whole part.
                _pValueChangedDelegate((float)valueScrollbar.Value);
            }
        }

        /// <summary>
        /// Checks the data from Textbox to prevent entering incorrect data.
        /// </summary>
        private void CheckText()
        {
            // The guard is needed because the text writes below raise TextChanged, which calls
            // CheckText again.
            if (_isUpdating)
            {
                return;
            }
            _isUpdating = true;
            valueTextBox.Focus();
            int tmpCaretPosition = valueTextBox.SelectionStart;
            int tmpSelectionLength = valueTextBox.SelectionLength;
            // True when the caret is past the first position and the text grew longer than the
            // last accepted text, meaning something was inserted; signToRemove is then the
            // character left of the caret.
            bool hasSignRemovalAtFirstPosition = tmpCaretPosition != 0 && _lastString.Length < valueTextBox.Text.Length;
            char signToRemove = hasSignRemovalAtFirstPosition ? valueTextBox.Text[tmpCaretPosition - 1] : ' ';
            // Typing anything but a zero strips leading zeros that stand before a digit, e.g. "05"
            // becomes "5" and "-07" becomes "-7", moving the caret back one per removed character;
            // "0." and "0.5" keep their zero.
            if (hasSignRemovalAtFirstPosition && signToRemove != '0')
            {
                while (System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, "^0\\d"))
                {

                    valueTextBox.Text = valueTextBox.Text.Substring(1, valueTextBox.Text.Length - 1);
                    tmpCaretPosition--;
                    valueTextBox.SelectionStart = tmpCaretPosition;
                }
                while (System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, "^-0\\d"))
                {
                    valueTextBox.Text = "-" + valueTextBox.Text.Substring(2, valueTextBox.Text.Length - 2);
                    tmpCaretPosition--;
                    valueTextBox.SelectionStart = tmpCaretPosition;
                }
            }

            // digitsOfValue is the larger digit count of the whole parts of minimum and maximum,
            // and limits the whole digits of the text.
            int digitsOfMinValue = MathUtils.DigitsCount((int)valueScrollbar.MinValue);
            int digitsOfMaxValue = MathUtils.DigitsCount((int)valueScrollbar.MaxValue);
            int digitsOfValue = Math.Max(digitsOfMinValue, digitsOfMaxValue);
            string regEx;
            // A range with no negatives gets no minus-sign alternatives. A range crossing zero or
            // lying wholly below it also accepts a lone "-" and forms starting with "-." or "-,".
            // Decimal alternatives are added only when decimal places are allowed.
            if (valueScrollbar.MinValue >= 0)
            {
                if (_numOfDecimalPlaces <= 0)
                {
                    regEx = "^0|[1-9][0-9]{0,}$";
                }
                else
                {
                    regEx = "^0|[1-9][0-9]{0,}$|^[0-9][\\.,][0-9]{1,}$|^[1-9][0-9]{0,}[\\.,][0-9]{1,}$";
                }
            }
            else if (valueScrollbar.MaxValue >= 0)
            {
                if (_numOfDecimalPlaces <= 0)
                {
                    regEx = "^0|^-$|^-[\\.,][0-9]{0,}$|^[0-9]{1,}$|^-[1-9][0-9]{0,}$";
                }
                else
                {
                    regEx = "^0|^-$|^-[\\.,][0-9]{0,}$|^-[0-9][\\.,][0-9]{1,}$|^[0-9][\\.,][0-9]{1,}$|^-[1-9][0-9]{0,}[\\.,][0-9]{1,}$|^[1-9][0-9]{0,}[\\.,][0-9]{1,}$";
                }
            }
            else
            {
                if (_numOfDecimalPlaces <= 0)
                {
                    regEx = "^0|^-$|^-[1-9][0-9]{0,}$|^-[\\.,][0-9]{0,}$";
                }
                else
                {
                    regEx = "^0|^-$|^-[1-9][0-9]{0,}$|^-[\\.,][0-9]{0,}$|^-[0-9][\\.,][0-9]{1,}$|^-[1-9][0-9]{0,}[\\.,][0-9]{1,}$";
                }
            }

            // Commas become dots, so both separators can be typed and Value can parse with '.'.
            valueTextBox.Text = valueTextBox.Text.Replace(',', '.');

            valueTextBox.Select(tmpCaretPosition, tmpSelectionLength);
            bool lengthOk = false;
            // Digits, without minus and dots, may number at most digitsOfValue plus the decimal
            // places: with digitsOfValue 3 and one place, "-123.4" has 4 and passes, while
            // "123.45" has 5 and is reverted. When decimals are allowed, the text also needs a
            // character other than a dot or comma, so an empty box or a lone "." is reverted.
            if (valueTextBox.Text.Replace("-", string.Empty).Replace(".", string.Empty).Length <= digitsOfValue + _numOfDecimalPlaces)
            {
                if (_numOfDecimalPlaces <= 0)
                {
                    if (!System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, "^.*\\.,"))
                    {
                        lengthOk = true;
                    }
                }
                else
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, "^.*\\.,") || System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, "^.*[^,.]{1,}"))
                    {
                        lengthOk = true;
                    }
                }
            }
            if (!lengthOk)
            {
                // On revert, the caret steps back over the inserted character and is clamped to
                // the length of the restored text.
                if (hasSignRemovalAtFirstPosition)
                {
                    tmpCaretPosition--;
                }
                valueTextBox.Text = _lastString;
                if (tmpCaretPosition > valueTextBox.Text.Length)
                    tmpCaretPosition = valueTextBox.Text.Length;
                valueTextBox.SelectionStart = tmpCaretPosition;
            }
            // The restore point is updated before the pattern check, so text that passes the
            // length rule but fails the pattern still becomes what later reverts return to.
            _lastString = valueTextBox.Text;

            bool regExOk = System.Text.RegularExpressions.Regex.IsMatch(valueTextBox.Text, regEx);
            // The whole part must be non-empty and at most digitsOfValue long, with at most one
            // dot: "-.5" and "1.2.3" fail here.
            string[] parts = valueTextBox.Text.Replace("-", string.Empty).Split('.');
            if (parts.Length == 1 || parts.Length == 2)
            {
                regExOk &= parts[0].Length > 0 && parts[0].Length <= digitsOfValue;
            }
            else
            {
                regExOk = false;
            }
            // Rejected text leaves the scroll value unchanged, disables OK and starts the border
            // pulse.
            if (!regExOk)
            {
                valueTextBox.ToolTip = "value not accepted";
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                _animation.Start();
                valueTextBox.SelectionStart = tmpCaretPosition;
                _isUpdating = false;
                return;
            }

            // For a lone "-", the scroll goes to 0 and CheckToolTip judges the range with Value,
            // which parses "-" as 0.
            if (valueTextBox.Text == "-")
            {
                _lastString = "-";
                valueScrollbar.Value = 0;
                CheckToolTip();
                _isUpdating = false;
                return;
            }

            _lastString = valueTextBox.Text;
            // Accepted text moves the scroll control to its whole part, truncated toward zero:
            // "12.7" gives 12 and "-3.5" gives -3.
            valueScrollbar.Value = (int)Value;
            CheckToolTip();
            _isUpdating = false;
        }

        /// <summary>
        /// Checks whether value is within range and posts a tooltip if not.
        /// </summary>
        private bool CheckToolTip()
        {
            // Compares the full parsed Value, decimals included, with the scroll bounds: with a
            // maximum of 100, "100.5" fails here although the scroll shows 100. Only a value in
            // range clears the tooltips, stops the pulse and enables OK.
            if (Value < valueScrollbar.MinValue)
            {
                valueTextBox.ToolTip = ("Min value allowed: " + valueScrollbar.MinValue);
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                _animation.Start();
                return false;
            }
            else if (valueScrollbar.MaxValue < Value)
            {
                valueTextBox.ToolTip = ("Max value allowed: " + valueScrollbar.MaxValue);
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                _animation.Start();
                return false;
            }

            valueTextBox.ToolTip = null;
            okButton.ToolTip = null;
            _animation.Stop();
            outlineBorder.BorderBrush = new SolidColorBrush(_borderNormalColor);
            okButton.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Creates a new linear gradiant background according to the color properties
        /// </summary>
        private void CreateBackground()
        {
            LinearGradientBrush linearGradientBrush;
            // The disabled state blends each channel halfway toward 128, so black gives 64 and
            // gray (128) stays 128.
            if (IsEnabled)
            {
                // _backgroundRadian is passed as the gradient angle, which LinearGradientBrush
                // takes in degrees.
                linearGradientBrush = new LinearGradientBrush(_backgroundLeftColor, _backgroundRightColor, _backgroundRadian);
            }
            else
            {
                Color colorLeft = Color.FromArgb(255, (byte)((128 + _backgroundLeftColor.R) / 2), (byte)((128 + _backgroundLeftColor.G) / 2), (byte)((128 + _backgroundLeftColor.B) / 2));
                Color colorRight = Color.FromArgb(255, (byte)((128 + _backgroundRightColor.R) / 2), (byte)((128 + _backgroundRightColor.G) / 2), (byte)((128 + _backgroundRightColor.B) / 2));
                Color colorBorder = Color.FromArgb(255, (byte)((128 + _backgroundDisabledColor.R) / 2), (byte)((128 + _backgroundDisabledColor.G) / 2), (byte)((128 + _backgroundDisabledColor.B) / 2));

                linearGradientBrush = new LinearGradientBrush(colorLeft, colorRight, _backgroundRadian);

            }
            backgroundBorder.Background = linearGradientBrush;

        }
    }
}
