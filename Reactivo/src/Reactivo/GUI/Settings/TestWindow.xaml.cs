using Reactivo.GUI.Settings;
using System.Windows;

namespace Reactivo.GUI.Settings
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        /// <summary>
        /// Empty window with no behaviour of its own.
        /// </summary>
        public TestWindow()
        {
            InitializeComponent();
        }
    }
}
