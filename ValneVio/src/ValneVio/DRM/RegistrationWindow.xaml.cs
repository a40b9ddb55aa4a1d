/*
 * WPF dialog that shows licence status and machine information and collects a serial key; the
 * caller reads WasClosing, Register and SerialKey after it closes to learn which button ended it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.DRM
{
    /// <summary>
    /// Логика взаимодействия для RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        private bool isRegistrating;
        private bool wasClosing;
        private string serialKey = string.Empty;

        public RegistrationWindow()
        {
            isRegistrating = false;
            wasClosing = false;
            InitializeComponent();
        }

        public bool WasClosing
        {
            get
            {
                return wasClosing;
            }
        }

        public bool Register
        {
            get
            {
                return isRegistrating;
            }
        }

        public string SerialKey
        {
            get
            {
                return serialKey;
            }
        }

        public Licence Licence
        {
            // Fills the info box by turning each byte of ComputerInfo into one char. When either
            // HoursToEnd or RemainingRunnings is zero, the close button is disabled, so the dialog
            // can only be left through the other buttons or the window itself.
            set
            {
                computerInfoBox.Text = string.Empty;
                foreach (byte c in value.ComputerInfo)
                    computerInfoBox.Text += ((char)c).ToString();

                if (value.HoursToEnd != 0 && value.RemainingRunnings != 0)
                    statusText.Text = value.DaysToEnd + "d " + value.RemainingRunnings + "rx";
                else
                {
                    closeButton.IsEnabled = false;
                    statusText.Text = "No runnings";
                }
            }
        }

        /// <summary>
        /// Closes without setting either flag, so the caller sees neither a registration nor a
        /// close request.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonLogIn_Click(object sender, RoutedEventArgs e)
        {
            isRegistrating = true;
            serialKey = serialKeyBox.Text;
            Close();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            wasClosing = true;
            Close();
        }
    }
}
