/*
 * A clickable toggle whose border background shows one of two brushes; each mouse press flips the
 * checked flag and calls Update, which repaints the border and re-attaches the content. The
 * Content and brush setters also call Update, but the IsChecked setter only stores the flag, so
 * the border shows a new value only after the next Update.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// A custom made toggle button.
    /// </summary>
    public partial class CustomToggleButton
    {
        #region Methods

        /// <summary>
        /// Updates the state of the control.
        /// </summary>
        private void Update()
        {
            // Checked picks checkedBrush (white by default); unchecked picks uncheckedBrush (grey
            // 196).
            border.Background = ischecked ? checkedBrush : uncheckedBrush;
            // Re-attaching on every call is what puts a newly set Content into the border.
            border.Child = content;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // No button check is made, so any mouse button toggles the state.
            ischecked = !ischecked;
            Update();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Determines whether or not this button is 'checked'.
        /// </summary>
        public bool IsChecked
        {
            get => ischecked;
            set => ischecked = value;
        }

        public UIElement Content
        {
            get => content;
            set
            {
                content = value;
                Update();
            }
        }
        public Brush CheckedBrush
        {
            get => checkedBrush;
            set
            {
                checkedBrush = value;
                Update();
            }
        }
        public Brush UncheckedBrush
        {
            get => uncheckedBrush;
            set
            {
                uncheckedBrush = value;
                Update();
            }
        }
        #endregion

        #region Variables

        bool ischecked = false;
        UIElement content;
        Brush checkedBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        Brush uncheckedBrush = new SolidColorBrush(Color.FromRgb(196, 196, 196));


        #endregion
        public CustomToggleButton()
        {
            InitializeComponent();
            // Square default size of 25 by 25.
            Width = Height = 25;
            ischecked = false;
        }
    }
}
