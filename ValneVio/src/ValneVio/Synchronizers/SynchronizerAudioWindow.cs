/*
 * Modal WinForms dialog opened by SynchronizerAudio.DisplaySettingsDialog, which sets SA before
 * ShowDialog and reads WasChanged afterwards. Picking a file runs CheckAndSetFile. Files the
 * checker flags, and non-WAV files not already open as WAV, are used only after the user agrees to
 * a conversion. That conversion runs on a BackgroundWorker while a ProgressWindow is shown; other
 * files are assigned directly. ShowFileName refreshes the label and sets WasChanged only when the
 * text changes after the form has loaded.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows;

using ValneVio.Audio;
using ValneVio.WPF.GUI;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Window to display synchronizer configuration
    /// </summary>
    public class SynchronizerAudioWindow : Form
    {
        /// <summary>
        /// was this window loaded?
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// flag if was changed
        /// </summary>
        private bool wasChanged;
        /// <summary>
        /// synchronizer to show
        /// </summary>
        private SynchronizerAudio synchronizer;
        /// <summary>
        /// regards manipulations with files
        /// </summary>
        private AudioFileChecker fileChecker = new AudioFileChecker();
        /// <summary>
        /// selected file name
        /// </summary>
        private string fileName;
        /// <summary>
        /// background worker
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// window
        /// </summary>
        private ProgressWindow progressWindow;
        private System.ComponentModel.IContainer components;
        private Button okButton;
        private GroupBox audioFileGroup;
        private Button selectButton;
        private Label fileLabel;

        /// <summary>
        /// creates new instance
        /// </summary>
        public SynchronizerAudioWindow()
        {
            InitializeComponent();
            // Starts false. Assigning SA before the form loads never sets it, because ShowFileName
            // checks isLoaded.
            this.WasChanged = false;
        }
        /// <summary>
        /// on form load
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // From here on, a label change made by ShowFileName counts as a user change.
            isLoaded = true;
            base.OnLoad(e);
        }
        /// <summary>
        /// OnClosed event
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Closes a progress window left open if the dialog closes while a conversion is still
            // running.
            if(progressWindow != null)
            {
                progressWindow.Close();
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// sets Synchronizer to show
        /// </summary>
        public SynchronizerAudio SA
        {
            get
            {
                return synchronizer;
            }
            set
            {
                synchronizer = value;
                // Runs before OnLoad when set from DisplaySettingsDialog, so the label shows the
                // current file without marking a change.
                ShowFileName();
            }
        }
        /// <summary>
        /// handles button
        /// </summary>
        private void SelectButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Filter = "Pliki audio(*.WAV;*.OGG;*.MP3;*.WMA;*.VOB;*.MPG;*.MP4;*.AVI;*.DIVX;*.WMV)|*.WAV;*.OGG;*.MP3;*.WMA;*.VOB;*.MPG;*.MP4;*.AVI;*.DIVX;*.WMV|Wszystkie pliki (*.*)|*.*";
            ofd.FileName = synchronizer.AudioFile;
            ofd.Title = "Wybierz plik dźwiękowy";
            if(ofd.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Kept in a field because the conversion path in Worker_DoWork may rewrite it before
            // it is assigned.
            fileName = ofd.FileName;
            CheckAndSetFile();
        }
        /// <summary>
        /// checks the selected file; uses it or offers its conversion
        /// </summary>
        private void CheckAndSetFile()
        {
            // Answering No to either question leaves the synchronizer's file as it was. Only a Yes
            // starts StartConversion, and only the last branch assigns the file at once.
            if(fileChecker.IsFromYowrima(this.fileName))
            {
                if(System.Windows.MessageBox.Show("Plik został utworzony przez program DJ Mix Master firmy Yowrima." + Environment.NewLine + "Konwertować go na plik zwykły i użyć?", "Import z DJ Mix Master", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    StartConversion();
                }
            }
            else if (!fileChecker.IsWaveFile(this.fileName) && !WaveDisplay.IsOpenedWavFile(this.fileName))
            {
                if (System.Windows.MessageBox.Show("Właściwy plik - nie jest plikiem WAV. Kozystanie z niego może jednak powodować problemy, w tym nierównomierną pracę z innymi elementami prezentacji." + Environment.NewLine + "Konwertować go na plik zwykły i użyć?", "Import z DJ Mix Master", MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    StartConversion();
                }
            }
            else
            {
                synchronizer.AudioFile = this.fileName;
                ShowFileName();
            }
        }
        private void StartConversion()
        {
            // Disabled so a second conversion cannot start while the worker is busy. Handlers are
            // attached for each run and detached in Worker_RunWorkerCompleted, so repeated
            // conversions do not stack them.
            this.selectButton.Enabled = false;
            this.worker.DoWork += Worker_DoWork;
            this.worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            if (progressWindow != null)
            {
                progressWindow.Close();
                progressWindow = null;
            }
            progressWindow = new ProgressWindow();
            progressWindow.Show();
            worker.RunWorkerAsync();
        }
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaches the handlers StartConversion attached, re-enables selection and closes the
            // progress window. It then assigns fileName as ConvertFileToNew left it, and the
            // AudioFile setter reloads the wave display and tests the graph.
            worker.DoWork -= Worker_DoWork;
            worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            this.selectButton.Enabled = true;
            worker.Dispose();
            if (progressWindow != null)
            {
                progressWindow.Close();
                progressWindow = null;
            }
            synchronizer.AudioFile = fileName;
            ShowFileName();
        }
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string s = string.Empty;
            // Runs on the worker thread. fileName is passed by ref, so a converted path replaces
            // the chosen one in the shared field that the completion handler reads. A failure only
            // shows the message s.
            if(!fileChecker.ConvertFileToNew(ref fileName, out s))
            {
                System.Windows.MessageBox.Show(s, "nie udało się zmienić pliku", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        private void ShowInfo(string m)
        {
            System.Windows.MessageBox.Show(m, string.Empty, MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
        /// <summary>
        /// shows the file name
        /// </summary>
        private void ShowFileName()
        {
            // The old text is kept so WasChanged is set only on a real change. The placeholder
            // matches the designer's initial label text, so an empty file on first show counts as
            // no change.
            string old = this.fileLabel.Text;
            if (String.IsNullOrEmpty(synchronizer.AudioFile))
            {
                this.fileLabel.Text = "(brak pliku)";
            }
            else
            {
                this.fileLabel.Text = synchronizer.AudioFile;
            }
            if (old != this.fileLabel.Text && this.isLoaded)
            {
                this.WasChanged = true;
            }
            return;
        }
        /// <summary>
        /// was changed
        /// </summary>
        public bool WasChanged
        {
            get
            {
                return this.wasChanged;
            }
            set
            {
                this.wasChanged = value;
            }
        }
        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components when disposing explicitly; the base Form disposes the
            // child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.audioFileGroup = new GroupBox();
            this.fileLabel = new Label();
            this.selectButton = new Button();
            this.audioFileGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // btOk
            // 
            this.okButton.Location = new System.Drawing.Point(472, 120);
            this.okButton.Name = "btOk";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "Zamknij";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler((sender, e) =>
            {
                this.Close();
            });
            // 
            // gbAudioFile
            // 
            this.audioFileGroup.Controls.Add(this.selectButton);
            this.audioFileGroup.Controls.Add(this.fileLabel);
            this.audioFileGroup.Location = new System.Drawing.Point(12, 12);
            this.audioFileGroup.Name = "gbAudioFile";
            this.audioFileGroup.Size = new System.Drawing.Size(535, 93);
            this.audioFileGroup.TabIndex = 1;
            this.audioFileGroup.TabStop = false;
            this.audioFileGroup.Text = "Plik z dźwiękiem";
            // 
            // label1
            // 
            this.fileLabel.Location = new System.Drawing.Point(18, 31);
            this.fileLabel.Name = "label1";
            this.fileLabel.Size = new System.Drawing.Size(413, 35);
            this.fileLabel.TabIndex = 0;
            this.fileLabel.Text = "(brak pliku)";
            // 
            // button1
            // 
            this.selectButton.Location = new System.Drawing.Point(437, 31);
            this.selectButton.Name = "button1";
            this.selectButton.Size = new System.Drawing.Size(75, 23);
            this.selectButton.TabIndex = 1;
            this.selectButton.Text = "Wybierz";
            this.selectButton.UseVisualStyleBackColor = true;
            this.selectButton.Click += SelectButton_Click;
            // 
            // SynchronizerAudioWindow
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(559, 155);
            this.Controls.Add(this.audioFileGroup);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SynchronizerAudioWindow";
            this.Text = "SynchronizerAudioWindow";
            this.audioFileGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
