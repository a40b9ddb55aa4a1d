/*
 * Reads the panel layout from the selected Nanoleaf device over the network and stores it on that
 * device. An error box is shown when the device cannot be reached or returns no layout.
 */
using Reactivo.Data;
using Reactivo.Data.Devices.Nanoleaf;
using Reactivo.Data.Devices.Nanoleaf.Communication;
using Reactivo.Data.Devices.Nanoleaf.Communication.Layout;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class RefreshLayout : INFCommand
    {
        public RefreshLayout()
        {
        }

        public void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();
            var sel = context.GetSelectedDevice();
            if(sel == null)
            {
                return;
            }

            // The handler is built from the device's stored IP and token.
            var server = new NanoleafHandler
            {
                IP = sel.IP,
                Token = sel.Token
            };

            object obj;
            // GetInfo is used as a reachability check; the info it returns is not used.
            if (!server.GetInfo(out obj))
            {
                EZLogger.Info($"Device not reachable: {sel.ToString()}");
                MessageBoxUtils.ShowErrorInfo("Device not reachable. Check IP.", "Retrieving layout...");
                return;
            }

            LayoutNF layout = server.GetLayout();
            if(layout == null)
            {
                EZLogger.Info($"Error retrieving layout from device: {sel.ToString()}");
                MessageBoxUtils.ShowErrorInfo("Error retrieving layout.", "Retrieving layout...");
                return;
            }

            // The layout is replaced only on success; on either failure the old one remains. The
            // data-changed notification redraws and hands the devices to the core.
            sel.Layout = layout;
            context.CallDataChanged();
        }
    }
}
