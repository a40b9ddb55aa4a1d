using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValneVio.WPF.GUI {
    /// <summary>
    /// UserControl combining a DipSwitch and a ScrollEdit control
    /// </summary>
    public partial class ScrlEditWithDipSwitch : UserControl {

        public delegate void ValueChangeHandler(int value);

        /// <summary>
        /// This event is triggered if the value has been changed
        /// </summary>
        public event ValueChangeHandler ValueChanged;

        /// <summary>
        /// Both child controls exist once this returns; the dip switch is not wired to this control
        /// until Loaded.
        /// </summary>
        public ScrlEditWithDipSwitch() {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the off-background color of the DipSwitch
        /// </summary>
        public Color DipSwitchBackgroundColor {
            set { dipSwitch.BackgroundColor = value; }
            get { return dipSwitch.BackgroundColor; }
        }

        /// <summary>
        /// Sets the foreground color of the DipSwitch
        /// </summary>
        public Color DipSwitchForegroundColor {
            set { dipSwitch.ForegroundColor = value; }
            get { return dipSwitch.ForegroundColor; }
        }

        /// <summary>
        /// Sets the minimum value of the control
        /// </summary>
        public int MinValue {
            // MinValue and MaxValue are read back as int, so a fractional limit on the slider is
            // truncated when read here.
            set { scrollEdit.MinValue = value; }
            get { return (int)scrollEdit.MinValue; }
        }

        /// <summary>
        /// Sets Number of Switch of control
        /// </summary>
        public int NumOfSwitch {
            // Write-only, since the setter only forwards to the dip switch and no getter exists.
            set { dipSwitch.NumOfSwitch = value; }
        }

        /// <summary>
        /// Sets the maximum value of the control
        /// </summary>
        public int MaxValue {
            set { scrollEdit.MaxValue = value; }
            get { return (int)scrollEdit.MaxValue; }
        }

        /// <summary>
        /// Sets height of scroll edit
        /// </summary>
        public int ScrlEditHeight {
            set { scrollEdit.Height = value; }
        }

        /// <summary>
        /// Sets the left background Color of the slider
        /// </summary>
        public Color BackgroundLeftColor {
            set { scrollEdit.BackgroundLeftColor = value; }
            get { return scrollEdit.BackgroundLeftColor; }
        }

        /// <summary>
        /// Sets the right background color of the slider
        /// </summary>
        public Color BackgroundRightColor {
            set { scrollEdit.BackgroundRightColor = value; }
            get { return scrollEdit.BackgroundRightColor; }
        }

        /// <summary>
        /// Sets the default value of the ScrollEdit Control
        /// </summary>
        public float DefaultValue {
            set { scrollEdit.DefaultValue = value; }
            get { return scrollEdit.DefaultValue; }
        }

        /// <summary>
        /// Sets the value of the control
        /// </summary>
        public float Value {
            // The slider is set first and the switches get the truncated integer, so 3.7 shows as
            // 3 on the switches.
            set {
                scrollEdit.Value = value;
                dipSwitch.Value = (int)value;
            }
            get { return scrollEdit.Value; }
        }

        /// <summary>
        /// Sets the change which is to be applied to the value
        /// </summary>
        public float Change {
            set { scrollEdit.Change = value; }
            get { return scrollEdit.Change; }
        }

        /// <summary>
        /// Sets the number of digits which are displayed after the point
        /// </summary>
        public int NumOfDecimalPlaces {
            set { scrollEdit.NumOfDecimalPlaces = value; }
            get { return scrollEdit.NumOfDecimalPlaces; }
        }

        /// <summary>
        /// Sets the Width of scrollEdit
        /// </summary>
        public double ScrollEditWidth {
            set { scrollEdit.Width = value; }
            get { return scrollEdit.Width; }
        }

        /// <summary>
        /// The switches follow the slider, and listeners always get the integer part of the slider
        /// value.
        /// </summary>
        private void ScrlEdit_ValueChanged(object sender, System.EventArgs e) {
            dipSwitch.Value = (int)scrollEdit.Value;
            ValueChanged?.Invoke((int)scrollEdit.Value);
        }

        /// <summary>
        /// Subscribing here rather than in the constructor means switch changes made before Loaded
        /// are never copied to the slider.
        /// </summary>
        private void MyScrlEdit_Loaded(object sender, RoutedEventArgs e) {
            dipSwitch.ValueChanged += DipSwitch_ValueChanged;

            // Brings the switches in line with any Value set before the control was loaded.
            dipSwitch.Value = (int)scrollEdit.Value;
        }

        /// <summary>
        /// A switch pattern outside the slider limits is snapped back: with MaxValue 100 and
        /// switches reading 127, both controls are set to 100.
        /// </summary>
        private void DipSwitch_ValueChanged(int value) {
            if(value > scrollEdit.MaxValue) {
                dipSwitch.Value = (int)scrollEdit.MaxValue;
                scrollEdit.Value = scrollEdit.MaxValue;
            }
            else if (value < scrollEdit.MinValue) {
                dipSwitch.Value = (int)scrollEdit.MinValue;
                scrollEdit.Value = scrollEdit.MinValue;
            }
            else { scrollEdit.Value = value; }

            // Raised for every switch change, including one that was clamped back to a limit.
            ValueChanged?.Invoke((int)scrollEdit.Value);
        }
    }
}
