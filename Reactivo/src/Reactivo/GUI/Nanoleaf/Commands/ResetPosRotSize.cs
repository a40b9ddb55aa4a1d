/*
 * Resets the selected device's capture area, then sends the devices to the core and notifies the
 * editor of the change.
 */
using Reactivo.Data;
using Reactivo.Data.Devices.Nanoleaf;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class ResetPosRotSize : INFCommand
    {
        public ResetPosRotSize()
        {
        }

        public void Execute(NFContext context)
        {
            var cts = context.GetSelectedDevice();
            if (cts == null) return;

            cts.ResetCaptureArea();

            context.RunCommand(new UpdateDevicesInCore());
            context.CallDataChanged();
        }
    }
}
