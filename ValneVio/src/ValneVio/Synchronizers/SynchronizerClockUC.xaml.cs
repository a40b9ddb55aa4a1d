using System.Windows;
using System.Windows.Controls;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Interaction logic for SynchronizerClockUC.xaml
    /// </summary>
    public partial class SynchronizerClockUC : SynchronizerUserControl
    {
        /// <summary>
        /// synchronizer
        /// </summary>
        private SynchronizerClock synchronizer;

        /// <summary>
        /// Initializes a new instance of the SynchronizerClockUC class
        /// </summary>
        public SynchronizerClockUC()
        {
            // The control only holds a reference to its synchronizer; the clock has no settings to
            // edit.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets synchronizer
        /// </summary>
        public SynchronizerClock Synchronizer
        {
            get
            {
                return synchronizer;
            }
            set
            {
                // Nothing is shown from this synchronizer, so the reference is only kept.
                synchronizer = value;
            }
        }
        /// <summary>
        /// empty method
        /// </summary>
        protected override void CloseGUI()
        {
        }
    }
}
