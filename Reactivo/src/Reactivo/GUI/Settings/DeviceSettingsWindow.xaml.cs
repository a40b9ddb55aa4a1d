/*
 * Dialog that edits one device's serial and RGBW flag. Each change is written straight into the
 * device, and DeviceChanged is invoked after it. Assigning RD fills the controls, and the
 * updatingData flag stops the change handlers from writing back while the controls are being
 * filled.
 */
using ValneVio.IniFile;
using ValneVio.WPF.GUI;
using ValneVio.WPF.GUI.WindowUtils;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings
{
    /// <summary>
    /// Interaction logic for DeviceSettingsWindow.xaml
    /// </summary>
    public partial class DeviceSettingsWindow : Window
    {
        /// <summary>
        /// Invoked after every stored edit; EditDevice uses it to push the devices to the workspace
        /// while the dialog is open.
        /// </summary>
        public Action DeviceChanged;

        private ReactivoDevice rd;

        private bool updatingData;


        public DeviceSettingsWindow()
        {
            InitializeComponent();

        }

        internal ReactivoDevice RD { 
            get => rd; 
            set { 
                rd = value;
                UpdateDeviceData();
            }
        }

        private void UpdateDeviceData()
        {
            updatingData = true;
            seSerial.Value = rd.Serial;
            chbUseRGBW.IsChecked = rd.UseRGBW;
            updatingData = false;
        }

        private void ChbUseRGBW_Click(object sender, RoutedEventArgs e)
        {
            StoreValues();
        }

        private void OnSomeSEChanged(object sender, EventArgs e)
        {
            StoreValues();
        }

        private void BOk_Click(object sender, RoutedEventArgs e)
        {

            // No values are written here, because StoreValues has already copied each edit into
            // the device.
            DialogResult = true;
            Close();
        }

        private void StoreValues()
        {
            if (updatingData)
                return;

            // An indeterminate checkbox (null) leaves UseRGBW unchanged.
            if(chbUseRGBW.IsChecked.HasValue)
                rd.UseRGBW = chbUseRGBW.IsChecked.Value;
            // The serial editor's value is cast straight to int.
            rd.Serial = (int)seSerial.Value;
            DeviceChanged?.Invoke();
        }
    }
}
