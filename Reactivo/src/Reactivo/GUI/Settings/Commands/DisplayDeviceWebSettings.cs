using MahApps.Metro.Controls.Dialogs;
using Reactivo.Data;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using System.Diagnostics;
using System.Threading.Tasks;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings.Commands
{
    class DisplayDeviceWebSettings : ISettCommand
    {
        public DisplayDeviceWebSettings()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var rd = EditDevice.GetSingleSelectedDevice(context);
            if (rd == null)
                return;

            // Use the Search, without adding to the list.
            var cmd = new ItemCollector();
            AppServices.GetRenderLoop().Enqueue(cmd);

            // Polls once per second; the loop ends only when the collector reports loaded.
            while (!cmd.IsLoaded())
            {
                Task.Delay(1000).Wait();
            }

            if (!cmd.IsLoaded())
                return;

            bool found = false;
            foreach (var nd in cmd.GetItems())
            {
                // Matching is by serial alone, so each found item with that serial opens its own
                // page.
                if (nd.Serial == rd.Serial)
                {
                    Process.Start("http://" + nd.GetAddress().ToString());
                    found = true;
                }
            }

            if (!found)
                MessageBoxUtils.ShowErrorInfo("Cannot find Reactivo on Local Area Network", "Device not found");
        }
    }
}
