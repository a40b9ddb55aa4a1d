/*
 * Modal dialog that edits copies of the MTC offset and input device; after OK the caller reads
 * GetResultTimeMs and GetSelectedDevice. WasChanged records whether the offset or device selection
 * moved away from its starting value. An empty string item stands for no device.
 */
using ValneVio.MIDI;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Interaction logic for SynchronizerMTCWindow.xaml
    /// </summary>
    public partial class SynchronizerMTCWindow : Window
    {
        public SynchronizerMTCWindow(long timeMs, Device device)
        {
            _timeOffsetMs = timeMs;
            _device = device;

            InitializeComponent();

            // Clearing the flag after InitializeComponent discards anything that set it while the
            // XAML was built.
            WasChanged = false;
        }

        internal long GetResultTimeMs() { return _resultTimeMs; }
        internal Device GetSelectedDevice() { return _device; }
        public bool WasChanged { get; set; }

        private long _timeOffsetMs;
        private long _resultTimeMs;
        private Device _device;

        private Device[] _inputMidiDevices;

        internal void SetDialogTimeMs(long timeMs)
        {
            // WasChanged is set whenever the offset differs from the current one.
            if (timeMs != _timeOffsetMs)
                WasChanged = true;
            _timeOffsetMs = timeMs;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timeEdit.TimeMs = _timeOffsetMs;
            // Get input devices.
            _inputMidiDevices = SynchronizerMTC.GetInputMidiDevices(true);

            // With no input devices the combo stays empty, and OK then returns no device.
            if (_inputMidiDevices == null)
                return;

            // Add devices.
            deviceCombo.SelectedItem = null;
            deviceCombo.Items.Add(string.Empty); // none
            foreach (Device device in _inputMidiDevices)
                deviceCombo.Items.Add(device.Name);

            // select current device
            if (_device == null)
            {
                deviceCombo.SelectedItem = string.Empty; // none
                return;
            }

            // look for current device
            foreach (String item in deviceCombo.Items)
            {
                if (item == _device.Name)
                {
                    deviceCombo.SelectedItem = item;
                    break;
                }
            }

            // current device is not in the list, so add and select it
            if (deviceCombo.SelectedItem == null)
            {
                // A device from settings that is not present now is inserted after the empty entry
                // and selected.
                deviceCombo.Items.Insert(1, _device.Name);
                deviceCombo.SelectedItem = _device.Name;
            }
        }

        private void ComboBoxMIDIInDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Like SetDialogTimeMs, only a selection that differs from the current device sets WasChanged.
            if (this.IsLoaded && (string)deviceCombo.SelectedItem != (_device == null ? string.Empty : _device.Name))
                WasChanged = true;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The result is the last offset passed to SetDialogTimeMs.
            _resultTimeMs = _timeOffsetMs;
            _device = null;

            if (_inputMidiDevices != null)
            {
                foreach (Device device in _inputMidiDevices)
                {
                    // The selected name is looked up among the enumerated devices; the empty entry
                    // or an inserted name that is not present leaves _device null, and if names
                    // repeat the last match wins.
                    if (device.Name == (string)deviceCombo.SelectedItem)
                        _device = device;
                }
            }

            this.DialogResult = true;
            this.Close();
        }


    }
}
