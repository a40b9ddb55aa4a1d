/*
 * Dialog for editing one SceneGrabber. Video adjustments are edited on a copy and pushed back into
 * the scene as a fresh copy on every change, with Changed fired so the caller can redraw live. The
 * name is written back only on OK, and closing after changes asks for confirmation. An advanced
 * button opens a per-segment editor whose changes are undone unless that dialog is confirmed.
 */
using MahApps.Metro.Controls.Dialogs;
using Reactivo.Data.IniFileItems;
using Reactivo.Data.Scenes.GUI;
using Reactivo.GUI;
using ValneVio.SystemUtils;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;

namespace Reactivo.Data.Scenes.Grabber
{
    /// <summary>
    /// Interaction logic for GrabberWindow.xaml
    /// </summary>
    public partial class GrabberWindow : ReactivoMetroWindow
    {
        public Action Changed;

        private SceneGrabber sg;

        /// <summary>
        /// Set once any adjustment changes and cleared on OK or a confirmed close; OnClosing
        /// prompts only while it is set.
        /// </summary>
        private bool askForClosing = false;

        public GrabberWindow()
        {
            InitializeComponent();
            LoadIcon(nameof(Reactivo) + ".Resources.IconGrabSetup.ico");
        }

        internal SceneGrabber SG
        {
            get
            {
                return sg;
            }
            set
            {
                sg = value;
                // The control edits a clone, so the scene's object changes only through VAChanged.
                videoAdjUC.Adjustments = sg.Adjustments.Clone();
                tbName.Text = sg.Name;
            }
        }

        private void VideoAdjUC_VAChanged(object sender, EventArgs e)
        {
            askForClosing = true;
            // Another clone, so later edits in the control reach the scene only through this
            // handler.
            sg.Adjustments = videoAdjUC.Adjustments.Clone();
            Changed?.Invoke();
        }

        protected override async void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!askForClosing)
            {
                return;
            }
            // Cancel must be set before the await, because the close decision is taken when this
            // method first returns.
            e.Cancel = true;


            MetroDialogSettings mds = new MetroDialogSettings
            {
                AffirmativeButtonText = "Close",
                NegativeButtonText = "Stay"
            };
            if (await this.ShowMessageAsync("Are you sure you want to close this window?", "If you select Cancel, all the changes will remain", style: MessageDialogStyle.AffirmativeAndNegative, settings: mds) == MessageDialogResult.Affirmative)
            {
                // Cleared so the second Close passes straight through without prompting again.
                askForClosing = false;
                Close();
            }
        }

        private void BAdvanced_Click(object sender, RoutedEventArgs e)
        {
            bool okStatus = true;
            List<SegmentVideoAdjustments> oldAdjs = new List<SegmentVideoAdjustments>();
            // Snapshot of clones taken before the child window edits the live list.
            sg.SegmentAdjustments.ForEach(s => { oldAdjs.Add(s.Clone()); });


            SegmentColorSettWindow win = new SegmentColorSettWindow();
            win.Owner = this;
            win.SegmentAdjustments = sg.SegmentAdjustments;
            win.Changed = Changed;
            // Any result but true, including closing the window, restores the snapshot and signals
            // the change.
            if (win.ShowDialog() != okStatus)
            {
                sg.SegmentAdjustments.Clear();
                oldAdjs.ForEach(oa =>
                {
                    sg.SegmentAdjustments.Add(oa);
                });
                Changed?.Invoke();
            }
        }

        private void BOK_Click(object sender, RoutedEventArgs e)
        {
            sg.Name = tbName.Text;
            // Cleared so OnClosing does not prompt after OK.
            askForClosing = false;
            DialogResult = true;
            Close();
        }
    }
}
