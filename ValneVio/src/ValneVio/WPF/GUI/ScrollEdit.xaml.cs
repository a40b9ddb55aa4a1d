using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Mathematics;
using ValneVio.WPF.GUI;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// This class represents the control created with WPF. WPF allows
    /// the sereparation of GUI and functionality. 
    /// </summary>
    public partial class ScrollEdit : UserControl
    {
        /// <summary>
        /// The delegate for calling to the final value change event handler 
        /// </summary>
        private EventHandler mValueChComm = null;

        /// <summary>  
        /// The delegate for calling to the event for preview mode
        /// </summary>
        private EventHandler mPreviewValueChComm = null;

        /// <summary>
        /// The displayed numeric value.
        /// </summary> 
        private float mValue;

        /// <summary>
        /// In case of mouse wheel scrolling, the value of the field is changed
        /// this way.
        /// </summary>
        private float mChange = 1.0f;

        /// <summary>
        /// The upper bound of Value; the setter rounds it to the current number of decimal places
        /// and lowers Value if it now lies above it.
        /// </summary>
        private float mMaxValue = 100.0f;
        private float mMinValue;
        /// <summary>
        /// Factor applied to Change when Ctrl is held during wheel scrolling, e.g. 1.0 * 10.0 gives
        /// a step of 10.
        /// </summary>
        private float mCtrlValueChange = 10.0f;
        /// <summary>
        /// Factor applied to Change when Shift is held, e.g. 1.0 * 0.1 gives a step of 0.1; Ctrl
        /// wins if both keys are down.
        /// </summary>
        private float mShiftValueChange = 0.1f;
        /// <summary>
        /// Value restored by a right mouse button release; it is rounded and clamped by the Value
        /// setter.
        /// </summary>
        private float mDefaultValue;

        /// <summary>
        /// Indicate the number of decimals after the decimal point. 0 indicates
        /// integer type.
        /// </summary>
        private int mNumOfDecimalPlaces = 1;

        private Color mBackgroundLeftColor = Colors.Black;
        private Color mBackgroundRightColor = Colors.Red;
        private Color mNumColor = Colors.White;
        /// <summary>
        /// Gradient angle in degrees passed to LinearGradientBrush.
        /// </summary>
        private double mAngleValue = 45.0;

        /// <summary>
        /// Optional appendix for the numeric value in the control. If this 
        /// is empty the numeric value will be displayed with no appendix.
        /// </summary>
        private String mValueAppendix = String.Empty;

        /// <summary>
        /// Create a new ScrollEdit object
        /// </summary>
        public ScrollEdit() {
            this.InitializeComponent();

            // Paints the gradient and number colour once, because the colour setters are not run
            // for the field defaults.
            this.UpdateBackground();
        }

        /// <summary>
        /// Event handler for the control. 
        /// It is called by the change of the control value.
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public event System.EventHandler ValueChanged
        {
            add
            {
                // Lock-free add: combine into a snapshot and publish it only if no other thread
                // replaced the delegate meanwhile, otherwise retry with the newer one.
                System.EventHandler handler = mValueChComm;
                System.EventHandler assumed;
                do
                {
                    assumed = handler;
                    System.EventHandler newHandler =
                        (System.EventHandler)System.Delegate.Combine(
                            assumed, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(
                            ref mValueChComm, newHandler, assumed);
                } while (assumed != handler);
            }
            remove
            {
                // Same compare-and-swap loop as add, so concurrent removals are never lost.
                System.EventHandler handler = mValueChComm;
                System.EventHandler assumed;
                do
                {
                    assumed = handler;
                    System.EventHandler newHandler =
                        (System.EventHandler)System.Delegate.Remove(
                            assumed, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(
                            ref mValueChComm, newHandler, assumed);
                } while (assumed != handler);
            }
        }

        /// <summary>
        /// Event handler for the control. 
        /// It is called by the change of the control value in preview mode.
        /// The left mouse button click gets into preview mode. This mode
        /// can be terminated by the right mouse button click. In this case
        /// the data value rollbacks to the previous value.
        /// </summary>
        public event System.EventHandler PreviewValueChanged
        {
            add
            {
                // Same lock-free compare-and-swap pattern as ValueChanged.
                System.EventHandler handler = mPreviewValueChComm;
                System.EventHandler assumed;
                do
                {
                    assumed = handler;
                    System.EventHandler newHandler =
                        (System.EventHandler)System.Delegate.Combine(
                            assumed, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(
                            ref mPreviewValueChComm, newHandler, assumed);
                } while (assumed != handler);
            }
            remove
            {
                System.EventHandler handler = mPreviewValueChComm;
                System.EventHandler assumed;
                do
                {
                    assumed = handler;
                    System.EventHandler newHandler =
                        (System.EventHandler)System.Delegate.Remove(
                            assumed, value);
                    handler =
                        System.Threading.Interlocked.CompareExchange(
                            ref mPreviewValueChComm, newHandler, assumed);
                } while (assumed != handler);
            }
        }

        #region Public Properties

        /// <summary>
        /// The displayed numeric value.
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public float Value
        {
            set {
                mValue = value;
                // Rounds before clamping, so with 1 decimal place 3.14 becomes 3.1 and then it is
                // kept inside [MinValue, MaxValue].
                mValue = (float)Math.Round(mValue, this.mNumOfDecimalPlaces);
                MathUtils.PutToRange(ref this.mValue, this.mMinValue,
                                     this.mMaxValue);
                // The setter only updates the label; raising ValueChanged is left to each caller.
                valueLabel.Content = this.mValue.ToString();

                if (!string.IsNullOrEmpty(this.mValueAppendix)) {
                    this.valueLabel.Content += this.mValueAppendix;
                }
            }

            get { return this.mValue; }
        }

        /// <summary>
        /// The minimum value covered by the control
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public float MinValue
        {
            get { return this.mMinValue; }
            set
            {
                mMinValue = value;
                // If the new minimum is above the current value, the value is pulled up to it
                // through the Value setter, which also refreshes the label.
                mMinValue = (float)Math.Round(mMinValue,
                                              this.mNumOfDecimalPlaces);
                if (this.Value < this.mMinValue) {
                    this.Value = this.mMinValue;
                }
            }
        }

        // The maximum value covered by the control
        [System.ComponentModel.Category("Value")]
        public float MaxValue
        {
            get { return this.mMaxValue; }
            set
            {
                mMaxValue = value;
                mMaxValue = (float)Math.Round(mMaxValue,
                                              this.mNumOfDecimalPlaces);
                // Pulls the value down to the new maximum through the Value setter.
                if (this.mMaxValue < Value) {
                    this.Value = this.mMaxValue;
                }
            }
        }

        /// <summary>
        /// The normal wheel moving changes the value with this change.
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public float Change
        {
            get { return this.mChange; }
            set { this.mChange = value; }
        }

        [System.ComponentModel.Category("Value")]
        public float CtrlValueChange
        {
            get { return this.mCtrlValueChange; }
            set { this.mCtrlValueChange = value; }
        }

        [System.ComponentModel.Category("Value")]
        public float ShiftValueChange
        {
            get { return this.mShiftValueChange; }
            set { this.mShiftValueChange = value; }
        }

        [System.ComponentModel.Category("Value")]
        public float DefaultValue
        {
            get { return this.mDefaultValue; }
            set { this.mDefaultValue = value; }
        }

        /// <summary>
        /// Indicate the number of decimals after the decimal point. 
        /// 0 indicates integer type.
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public int NumOfDecimalPlaces
        {
            get { return this.mNumOfDecimalPlaces; }
            set
            { 
                this.mNumOfDecimalPlaces = value; 
                // Keeps the decimal places in 0..5; the new count applies only to values set
                // later, the current value is not re-rounded.
                MathUtils.PutToRange(ref this.mNumOfDecimalPlaces, 0, 5);
            }
        }

        /// <summary>
        /// Optional appendix for the numeric value in the control. 
        /// If this is empty the numeric value will be displayed 
        /// with no appendix.
        /// </summary>
        [System.ComponentModel.Category("Value")]
        public string ValueAppendix
        {
            get { return this.mValueAppendix; }
            set
            {
                this.mValueAppendix = value;
                // Re-running the Value setter rebuilds the label text with the new appendix.
                this.Value = this.Value;
            }
        }

        /// <summary>
        /// Color of the left part of the background.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public Color BackgroundLeftColor
        {
            get { return this.mBackgroundLeftColor; }
            set
            {
                this.mBackgroundLeftColor = value;
                this.UpdateBackground();
            }
        }

        /// <summary>
        /// Color of the right part of the background.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public Color BackgroundRightColor
        {
            get { return this.mBackgroundRightColor; }
            set
            {
                this.mBackgroundRightColor = value;
                this.UpdateBackground();
            }
        }

        /// <summary>
        /// Angle for defining the orientation of the gradient.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public double Angle
        {
            get { return this.mAngleValue; }
            set
            {
                this.mAngleValue = value;
                this.UpdateBackground();
            }
        }

        /// <summary>
        /// Color of the number displayed in the middle of the control.
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public Color NumberColor
        {
            get { return this.mNumColor; }
            set
            {
                this.mNumColor = value;
                // Goes through UpdateBackground so the number colour also follows the greyed
                // disabled look.
                this.UpdateBackground();
            }
        }

        #endregion

        /// <summary>
        /// Sets the value and calls only the preview event handler.
        /// It's used for preview process when the mouse button does not
        /// released yet.
        /// </summary>
        public void SetPreviewValue(float value)
        {
            // Raises only the preview event; ValueChanged is left for the caller to confirm.
            this.Value = value;

            // Call to the invoke list
            if (this.mPreviewValueChComm != null) {
                this.mPreviewValueChComm.Invoke(this, null);
            }
        }

        /// <summary>
        /// Called when wheel is scrolled up or down.
        /// </summary>
        private void ScrollEdit_MouseWheel(object sender, 
                                           MouseWheelEventArgs e)
        {
            // A disabled control ignores the wheel so the displayed "N/A" is not overwritten.
            if (false == this.IsEnabled) {
                return;
            }

            float change = this.mChange;

            if (WPFUtils.IsCtrlDown == true) {
                change *= this.mCtrlValueChange;
            } else if (WPFUtils.IsShiftDown == true) {
                change *= this.mShiftValueChange;
            }

            // Only the sign of Delta matters: one notch and a fast flick change the value by the
            // same step.
            if (e.Delta > 0) {
                this.Value += change;
            } else {
                this.Value -= change;
            }
            
            // Call to the invoke list
            if (null != this.mValueChComm) {
                this.mValueChComm.Invoke(this, null);
            }
        }

        /// <summary>
        /// Called when right mouse button is clicked
        /// </summary>
        private void ScrollEdit_MouseRightButtonUp(object sender, 
                                                   MouseButtonEventArgs e)
        {
            if (false == this.IsEnabled) {
                return;
            }

            // Right click resets to DefaultValue and reports it as a final change.
            this.Value = this.mDefaultValue;
            
            // Call to the invoke list
            if (null != this.mValueChComm) {
                this.mValueChComm.Invoke(this, null);
            }
        }

        /// <summary>
        /// Called when the minus button is clicked.
        /// The value is decreased by the normal change.
        /// </summary>
        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the wheel and right click, the buttons have no IsEnabled check here and
            // ignore Ctrl and Shift.
            this.Value -= this.mChange;

            // Call to the invoke list
            if (null != this.mValueChComm) {
                this.mValueChComm.Invoke(this, null);
            }
        }

        /// <summary>
        /// This method updates the control background and the number 
        /// display with the given colors.
        /// </summary>
        private void UpdateBackground()
        {
            LinearGradientBrush oBr;

            if (this.IsEnabled) {
                oBr = new LinearGradientBrush(this.mBackgroundLeftColor,
                                              this.mBackgroundRightColor,
                                              this.mAngleValue);
                this.valueLabel.Foreground = new SolidColorBrush(this.mNumColor);
                // Re-applying Value restores the numeric text after the disabled state had
                // replaced it with "N/A".
                this.Value = this.mValue;
            } else {
                // Disabled look: each channel is averaged with mid grey, e.g. red 255 gives (128 +
                // 255) / 2 = 191 and 0 gives 64.
                Color leftColor = Color.FromArgb(255,
                                                 (byte)((128 +
                                                    this.mBackgroundLeftColor.R)
                                                    / 2),
                                                 (byte)((128 +
                                                    this.mBackgroundLeftColor.G)
                                                    / 2),
                                                 (byte)((128 +
                                                    this.mBackgroundLeftColor.B)
                                                    / 2));
                Color rightColor = Color.FromArgb(255,
                                                  (byte)((128 +
                                                    mBackgroundRightColor.R)
                                                    / 2),
                                                  (byte)((128 +
                                                    mBackgroundRightColor.G)
                                                    / 2),
                                                  (byte)((128 +
                                                    mBackgroundRightColor.B)
                                                    / 2));

                oBr = new LinearGradientBrush(leftColor, rightColor,
                                              this.mAngleValue);

                Color numColor = Color.FromArgb(255,
                                                (byte)((128 +
                                                    this.mNumColor.R) / 2),
                                                (byte)((128 +
                                                    this.mNumColor.G) / 2),
                                                (byte)((128 +
                                                    this.mNumColor.B) / 2));
                this.valueLabel.Foreground = new SolidColorBrush(numColor);
                this.valueLabel.Content = "N/A";
            }

            this.backgroundBorder.Background = oBr;
        }

        /// <summary>
        /// Called when the main element changes its size.
        /// </summary>
        private void ScrollEdit_SizeChanged(object sender, 
                                            SizeChangedEventArgs e)
        {
            // Font takes half the control height, e.g. 40 gives 20, with 6 as the lower limit for
            // very small controls.
            double fontSize = e.NewSize.Height / 2.0;
            if (fontSize < 6) {
                fontSize = 6;
            }
            this.valueLabel.FontSize = fontSize;
        }

        /// <summary>
        /// Called when the enable property of the control changes.
        /// If the control is disabled, the displayed element will become
        /// grey and user cannot modify the value any more.
        /// </summary>
        private void ScrollEdit_IsEnabledChanged(object sender, 
                                    DependencyPropertyChangedEventArgs e)
        {
            this.UpdateBackground();
        }

        /// <summary>
        /// Called when the plus button is clicked.
        /// The value is increased by the normal change.
        /// </summary>
        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            this.Value += this.mChange;
            
            // Call to the invoke list
            if (this.mValueChComm != null) {
                this.mValueChComm.Invoke(this, null);
            }
        }

        /// <summary>
        /// Instead of using scrollwheels or -/+ buttons, the value can be
        /// changed here.
        /// </summary>
        private void lblNum_MouseLeftButtonDown(object sender, 
                                                MouseButtonEventArgs e)
        {
            NumberWindow nw = new NumberWindow();
            nw.Owner = Window.GetWindow(this);

            // The limits are passed as int, so fractional bounds are cut toward zero, e.g. 0.5
            // becomes 0.
            nw.MinValue = (int)this.MinValue;
            nw.MaxValue = (int)this.MaxValue;
            nw.Value = this.Value;
            nw.NumOfDecimalPlaces = this.NumOfDecimalPlaces;
            nw.BackgroundRightColor = this.BackgroundRightColor;
            nw.MouseWheelStepSize = 0.05f;

            // PointFromScreen of the screen origin gives minus this control's screen position, so
            // -pt is the control's top-left corner on screen.
            Point pt = PointFromScreen(new Point(0, 0));
            // Centres the pop-up horizontally on the click point and places it just below the
            // control.
            nw.RealLeft = -pt.X + e.GetPosition(this).X - nw.Width / 2.0;
            nw.RealTop = -pt.Y + this.ActualHeight;

            double maxX = SystemParameters.PrimaryScreenWidth;
            if (maxX < (nw.Left + nw.RealWidth)) {
                nw.RealLeft = maxX - nw.RealWidth;
            } else if (nw.RealLeft < -pt.X) {
                nw.RealLeft = -pt.X;
            }

            double maxY = SystemParameters.PrimaryScreenHeight;
            // Assumes a taskbar 30 pixels high at the bottom of the primary screen.
            maxY -= 30; // height of the taskbar
            if (maxY < (nw.Top + nw.Height)) {
                nw.Top = maxY - nw.Height;
            }

            // While the pop-up is open its changes are shown live through the preview path.
            nw.ParentValueChanged = SetPreviewValue;

            nw.Left = WPFUtils.AdjustWindowLeftToScreen(nw);
            nw.Top = WPFUtils.AdjustWindowTopToScreen(nw);

            bool? result = nw.ShowDialog();
            // OK raises the final ValueChanged; any other result raises the preview event only,
            // leaving the rollback to the subscribers.
            if ((result.HasValue == true) && (result.Value == true)) {
                if (null != this.mValueChComm) {
                    this.mValueChComm.Invoke(this, null);
                }
            } else {
                if (null != this.mPreviewValueChComm) {
                    this.mPreviewValueChComm.Invoke(this, null);
                }
            }
        }
    }
}
