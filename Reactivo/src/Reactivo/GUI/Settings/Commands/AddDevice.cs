/*
 * Adds Reactivo devices to the current settings data, either from a list found by a search or from
 * a serial the user types. Any serial and output pair already present is skipped. The device list
 * is then sorted, and device update and Init are rerun so the workspace and the shapes match the
 * new list.
 */
using System.Collections.Generic;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using ValneVio.WPF.GUI;
using Reactivo.Data.Devices;
using Reactivo.Data;

namespace Reactivo.GUI.Settings.Commands
{
    class AddDevice : ISettCommand
    {
        /// <summary>
        /// Static, so the dialog opens with the last serial entered during this run; it starts at
        /// 1.
        /// </summary>
        static int DefaultSerial = 1;

        public AddDevice()
        {
        }

        public static void AddDevices(List<DeviceEntry> nds, SettContext context)
        {
            var data = context.CurrentData;

            foreach (var nd in nds )
            {
                // Duplicates are matched on the pair, so serial 5 output 0 and serial 5 output 1
                // count as two devices.
                if (data.Devices.FirstOrDefault(d => d.Serial == nd.Serial && d.Output == nd.Output) == null)
                {
                    EZLogger.Info("Found new Reactivo device: " + nd.ToString());
                    data.Devices.Add(new ReactivoDevice() { Serial = nd.Serial, Output = nd.Output });
                }
            }

            // Sorting reorders Devices, so shape indices used as device indices are only valid after
            // Init below rebuilds the shapes.
            data.Devices.Sort((a, b) => a.SerialOutputIdentifier.CompareTo(b.SerialOutputIdentifier));

            context.RunCommand(new UpdateWEDevices());
            context.RunCommand(new Init());
            context.InformAboutDataChanged();
        }


        public void Execute(SettContext context)
        {
            const bool yes = true;
            EZLogger.LogFunctionNameInfo();
            // Zero decimal places and the 1 to 999999 range keep the later int cast exact.
            var nw = new NumberWindow() { NumOfDecimalPlaces = 0, MinValue = 1, MaxValue = 999999, Value = DefaultSerial };
            if (nw.ShowDialog() != yes)
                return;
            DefaultSerial = (int)nw.Value;

            var nds = new DeviceEntry();
            nds.Serial = DefaultSerial;
            // A manually entered device always uses output 0.
            nds.Output = 0;
            AddDevices(new List<DeviceEntry> { nds }, context);
        }
    }
}
