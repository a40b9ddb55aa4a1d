/*
 * Editing panel that shows a SynchronizerAudio's file path in fileNameText and lets the user pick
 * a new file. The Synchronizer property must be set before the control loads, because both the
 * Loaded handler and the browse handler read it directly.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ValneVio.Audio;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Interaction logic for SynchronizerAudioUC.xaml
    /// </summary>
    public partial class SynchronizerAudioUC : SynchronizerUserControl
    {
        /// <summary>
        /// synchronizer
        /// </summary>
        private SynchronizerAudio synchronizer;

        /// <summary>
        /// standard constructor
        /// </summary>
        public SynchronizerAudioUC()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// synchronizer
        /// </summary>
        public SynchronizerAudio Synchronizer
        {
            get
            {
                return synchronizer;
            }
            set
            {
                synchronizer = value;
            }
        }
        /// <summary>
        /// load synchronizer from state
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the text box once the control has loaded, using the synchronizer set earlier
            // through the property, as SynchronizerAudio.UC does.
            ShowSynchronizer();
        }
        /// <summary>
        /// closes gui
        /// </summary>
        protected override void CloseGUI()
        {
        }
        /// <summary>
        /// handles button to set audio file
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = "Pliki audio(*.WAV;*.OGG;*.MP3;*.WMA;*.VOB;*.MPG;*.MP4;*.AVI;*.DIVX;*.WMV)|*.WAV;*.OGG;*.MP3;*.WMA;*.VOB;*.MPG;*.MP4;*.AVI;*.DIVX;*.WMV|Wszystkie pliki (*.*)|*.*";
            ofd.FileName = synchronizer.AudioFile;
            ofd.Title = "Wybierz plik dźwiękowy";
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // The path is passed to the guard by ref, so the synchronizer receives it as the guard
            // leaves it. If validation fails, the current file stays.
            FileOpenGuard guard = new FileOpenGuard();
            string file = ofd.FileName;
            if (guard.ValidateFilePath(ref file))
            {
                synchronizer.AudioFile = file;
            }
            // Runs whether or not a file was set. The AudioFile setter empties the path when its
            // test graph cannot be built, so the text box can show an empty name after a failed
            // load. SynchronizerChanged is raised in either case.
            ShowSynchronizer();
            SynchronizerChanged();
        }
        /// <summary>
        /// sets synchronizer to GUI
        /// </summary>
        private void ShowSynchronizer()
        {
            fileNameText.Text = synchronizer.AudioFile;
        }
    }
}
