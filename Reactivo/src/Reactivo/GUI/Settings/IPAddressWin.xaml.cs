/*
 * Dialog that edits an IPv4 address through four numeric fields. Setting Add, or loading the
 * window, copies the address bytes into the fields. Every field change rebuilds Add from all four
 * fields and raises IPChanged.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Reactivo.GUI.Settings
{
    /// <summary>
    /// Interaction logic for IPAddressWin.xaml
    /// </summary>
    public partial class IPAddressWin : Window
    {
        /// <summary>
        /// Optional callback, invoked after each user edit that rebuilds Add.
        /// </summary>
        public Action IPChanged;

        public IPAddressWin()
        {
            InitializeComponent();
        }

        public IPAddress Add { get { return add; } set { add = value; UpdateWindowValues(); } }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWindowValues();
        }

        void OnSomeSEChanged(object sender, EventArgs e)
        {
            StoreValues();
        }

        private void BOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void StoreValues()
        {
            if(updatingGUI)
                return;

            // The four field values, cast to bytes, become the address octets in order.
            add = new IPAddress(new byte[] { (byte)seIP1.Value, (byte)seIP2.Value, (byte)seIP3.Value, (byte)seIP4.Value });
            IPChanged?.Invoke();
        }

        void UpdateWindowValues()
        {
            // The flag is needed because each field write raises a change event. Without it,
            // StoreValues would rebuild Add from a half-updated set of fields and raise IPChanged
            // in the middle of the update.
            updatingGUI = true;

            var abs = add.GetAddressBytes();
            seIP1.Value = abs[0];
            seIP2.Value = abs[1];
            seIP3.Value = abs[2];
            seIP4.Value = abs[3];

            updatingGUI = false;
        }

        IPAddress add = IPAddress.Parse("127.0.0.1");
        bool updatingGUI = false;
    }
}
