using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for Switch.xaml
    /// </summary>
    public partial class Switch : UserControl
    {
        /// <summary>
        /// Only the Active setter and the mouse handler change the state; no event is raised when
        /// it flips.
        /// </summary>
        private bool mActive;
        private Color mBackColor = Colors.Black;
        private Color mForeColor = Colors.White;

        /// <summary>
        /// Create a new Switch. Initialize all components.
        /// </summary>
        public Switch()
        {
            this.InitializeComponent();
        }

        public Color BackgroundColor
        {
            get { return this.mBackColor; }
            set
            {
                this.mBackColor = value;
                this.PropertyChanged();
            }
        }

        public Color ForegroundColor
        {
            get { return this.mForeColor; }
            set
            {
                this.mForeColor = value;
                this.PropertyChanged();
            }
        }

        /// <summary>
        /// The switch is this way on or off. 
        /// True meane the switch is ON, so the label is placed up,
        /// otherwise the label belongs to the lower half of the control.
        /// </summary>
        public bool Active
        {
            get { return this.mActive; }
            set
            {
                this.mActive = value;

                if (this.mActive == true)
                {
                    // Row 0 shows the slider at the top for ON, row 2 at the bottom for OFF; the
                    // label stays in row 1.
                    this.sliderGrid.SetValue(Grid.RowProperty, 0);
                }
                else
                {
                    this.sliderGrid.SetValue(Grid.RowProperty, 2);
                }
            }
        }

        /// <summary>
        /// Update foreground and background color of the inner parts
        /// of the control.
        /// </summary>
        private void PropertyChanged()
        {
            // Brushes are rebuilt on every call, so colours set before loading appear only once
            // Loaded runs this.
            this.Background = new SolidColorBrush(this.mBackColor);
            this.sliderGrid.Background = new SolidColorBrush(this.mForeColor);
            this.stateLabel.Foreground = new SolidColorBrush(this.mForeColor);
            this.borderBox.BorderBrush = new SolidColorBrush(this.mForeColor);
        }

        /// <summary>
        /// Change the switch's position when mouse left button
        /// is clicked on the control.
        /// </summary>
        private void UserControl_PreviewMouseUp(object sender, 
                                                MouseButtonEventArgs e)
        {
            if (this.mActive == true)
            {
                // Label up - > label down
                this.mActive = false;
                this.sliderGrid.SetValue(Grid.RowProperty, 2);
            }
            else
            {
                // Label down -> label up
                this.mActive = true;
                this.sliderGrid.SetValue(Grid.RowProperty, 0);
            }
        }

        /// <summary>
        /// Called when the switch is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Colours are applied here because the named parts are ready by the time the control
            // loads.
            PropertyChanged();
        }
    }
}
