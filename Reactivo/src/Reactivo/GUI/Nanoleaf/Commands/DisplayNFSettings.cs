/*
 * Opens the settings dialog for the selected device, which edits the live object, and puts back a
 * clone taken before the dialog opened unless the dialog returns true.
 */
using System;
using System.Windows;
using Reactivo.Data.Devices.Nanoleaf;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class DisplayNFSettings : INFCommand
    {
        private NFContext context;

        public DisplayNFSettings()
        {
        }

        public void Execute(NFContext context)
        {
            var ndev = context.GetSelectedDevice();
            if (ndev == null) return;

            // The context is stored for OnSomeValueChanged, which the dialog calls on each edit so
            // the view redraws at once.
            this.context = context;
            var cln = (NanoleafDevice)ndev.Clone();

            var win = new NFDeviceSettWindow();
            win.Owner = context.ParentWindow;
            win.Device = ndev;
            win.SomeValueChanged = this.OnSomeValueChanged;

            var res = win.ShowDialog();
            // Both a null and a false dialog result count as cancel; the clone replaces the edited
            // device at the same index.
            if (res != true)
            {
                var idx = context.Data.Devices.IndexOf(ndev);
                context.Data.Devices[idx] = cln;

                context.CallDataChanged();
            }
        }

        private void OnSomeValueChanged(NFDeviceSettWindow win)
        {
            context.CallDataChanged();
        }
    }
}
