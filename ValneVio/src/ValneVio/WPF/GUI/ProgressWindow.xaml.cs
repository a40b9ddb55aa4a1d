using System.Windows;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// Content-less window; any progress display must be supplied by the caller.
        /// </summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
