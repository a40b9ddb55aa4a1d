/*
 * Sets up the Nanoleaf settings window once it has loaded. The saved background is loaded from the
 * temporary path, the stored brightness is applied, and clones of the workspace's Nanoleaf devices
 * are copied into the editor's data. Editing therefore works on copies.
 */
using System.Linq;
using System.Windows;
using Reactivo.GUI.Settings;
using ValneVio.SystemUtils;
using Reactivo.Data.Devices.Nanoleaf;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class OnSettWinLoaded : INFCommand
    {       
        public OnSettWinLoaded()
        {
        }

        public void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();

            // If the file cannot be opened, OpenBackground logs the error and the canvas stays
            // without a background.
            context.RunCommand(new OpenBackground() { Filename = AppEnvironment.GetTempFilePath() });

            var win = (NanoleafSettWindow)context.ParentWindow;
            var ini = AppServices.GetIniItems().GetItem<SettingsIniItems>();
            win.drawCanvas.Brightness = ini.BackgroundBrightness;
            win.drawCanvas.Redraw();

            AppServices.GetWorkspace().GetElem<Reactivo.Data.WEDevices3RD>().Devices
                .OfType<NanoleafDevice>()
                .ToList()
                .ForEach(d => context.Data.Devices.Add((NanoleafDevice)d.Clone()));

            context.CallDataChanged();
        }
    }
}
