/*
 * Modal prompt for a password under a label given by the caller. ShowDialog(Control) places the
 * window next to the caller control and inside the screen before showing it. OK stores a non-empty
 * password in TypedPassword and returns true, while an empty password or Cancel returns false.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for PasswordWindow.xaml
    /// </summary>
    public partial class PasswordWindow : Window
    {
        private string _typedPW;
        public string TypedPassword
        {
            get
            {
                return _typedPW;
            }
            set
            {
                _typedPW = value;
            }
        }

        public PasswordWindow(string labelName)
        {
            InitializeComponent();
            labelText.Text = labelName;
        }

        /// <summary>
        /// new hides Window.ShowDialog, so only calls through a PasswordWindow reference get this
        /// placement; a null caller keeps the default position.
        /// </summary>
        public new bool? ShowDialog(Control caller)
        {
            if (caller != null)
            {
                Left = WPFUtils.AdjustWindowLeftToControl(this, caller);
                Top = WPFUtils.AdjustWindowTopToControl(this, caller);
                Left = WPFUtils.AdjustWindowLeftToScreen(this);
                Top = WPFUtils.AdjustWindowTopToScreen(this);
            }
            passwordBox.Focus();
            return base.ShowDialog();
        }

        private void BaOnButtonOk(object a, RoutedEventArgs b)
        {
            // An empty entry leaves TypedPassword as it was.
            if (string.IsNullOrEmpty(passwordBox.Password))
            {
                this.DialogResult = false;
                this.Close();
                return;
            }
            _typedPW = passwordBox.Password;
            this.DialogResult = true;
            this.Close();
        }

        private void BaOnButtonCancel(object a, RoutedEventArgs b)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
