/*
 * Asks for confirmation, then deletes the selected Nanoleaf device and sends the device list to
 * the core. Nothing happens if no device is selected or the user answers No.
 */
using System.Windows;
using ValneVio.SystemUtils;
using ValneVio.GUIUtils;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class DeleteDevice : INFCommand
    {
        public DeleteDevice()
        {
        }

        public void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var ND = context.GetSelectedDevice();
            if (ND == null) return;

            var res = MessageBoxUtils.ShowYesNoQuesion($"Delete device {ND.DisplayName} ?", "Delete device");
            if (!res) return;

            context.Data.Devices.Remove(ND);
            context.RunCommand(new UpdateDevicesInCore());
            context.CallDataChanged();
        }
    }
}
