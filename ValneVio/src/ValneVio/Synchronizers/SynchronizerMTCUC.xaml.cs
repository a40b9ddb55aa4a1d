/*
 * Panel that shows the synchronizer's last received time code and lets the user choose the input
 * device and the offset. A 100 ms DispatcherTimer refreshes the time. Device and offset changes go
 * straight to the SynchronizerMTC held in Synchronizer, which must be set before Loaded runs
 * because Loaded reads it. Index 0 of the combo is the none entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ValneVio.MIDI;
using ValneVio.SystemUtils;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Interaction logic for SynchronizerMTCUC.xaml
    /// </summary>
    public partial class SynchronizerMTCUC : SynchronizerUserControl
    {
        private SynchronizerMTC _sync;
        public SynchronizerMTCUC()
        {
            InitializeComponent();
        }
        public SynchronizerMTC Synchronizer { get { return _sync; } set { _sync = value; } }

        private Device[] _inputMidiDevices;

        private DispatcherTimer _timerShow;
        private void TimerInit()
        {
            _timerShow = new DispatcherTimer();
            _timerShow.Tick += new EventHandler(_timerShow_TimerTick);
            _timerShow.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _timerShow.Start();
        }
        /// <summary>
        /// Stopping the timer ends the ticks that read the synchronizer.
        /// </summary>
        protected override void CloseGUI()
        {
            if (_timerShow != null)
            {
                _timerShow.Stop();
                _timerShow = null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimerInit();

            deviceCombo.Items.Clear();

            timeEdit.TimeMs = _sync.TimeOffsetMs;

            // Get input devices.
            _inputMidiDevices = SynchronizerMTC.GetInputMidiDevices(true);

            // With no input devices the combo stays empty, not even holding the none entry.
            if (_inputMidiDevices == null)
                return;

            // Add none option.
            deviceCombo.Items.Add("--- none ---");

            // Add devices.
            foreach (Device device in _inputMidiDevices)
                deviceCombo.Items.Add(device.Name);

            // select current device
            if (_sync.MidiDevice == null)
            {
                deviceCombo.SelectedIndex = 0; // none
                return;
            }

            // look for current device
            foreach (String item in deviceCombo.Items)
            {
                if (item == _sync.MidiDevice.Name)
                {
                    deviceCombo.SelectedItem = item;
                    break;
                }
            }

            // current device is not in the list, so add and select it
            if (deviceCombo.SelectedItem == null)
            {
                // A device loaded by name but not present now is put right after the none entry,
                // so it stays visible and selected.
                deviceCombo.Items.Insert(1, _sync.MidiDevice.Name);
                deviceCombo.SelectedItem = _sync.MidiDevice.Name;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void _timerShow_TimerTick(object sender, EventArgs e)
        {
            if (_sync == null)
                return;

            timeDisplay.Text = MiscSystemUtils.ConvertTimeMsToString(_sync.LastReceivedTime);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handling only selections made through the open drop-down keeps the programmatic
            // selection in Loaded from changing the device.
            if (deviceCombo.IsDropDownOpen)
            {
                deviceCombo.IsDropDownOpen = false;

                // Index 0 (none), or -1 for no selection, detaches the device, which the
                // MidiDevice setter closes.
                if (deviceCombo.SelectedIndex <= 0)
                {
                    _sync.MidiDevice = null;
                    SynchronizerChanged();
                    return;
                }

                // Matching is done by name against the enumerated devices, so a name that was
                // inserted but is not present makes FindIndex return -1 and nothing changes.
                int deviceIndex = Array.FindIndex(_inputMidiDevices, device => device.Name == (string)deviceCombo.SelectedItem);
                if (deviceIndex < 0)
                    return;

                _sync.MidiDevice = _inputMidiDevices[deviceIndex];
                SynchronizerChanged();
            }
        }


        /// <summary>
        /// The offset is applied at once, with no SynchronizerChanged call.
        /// </summary>
        private void TimeEditOffset_ValueChanged(long timeMs)
        {
            _sync.TimeOffsetMs = timeMs;
        }

    }

}
