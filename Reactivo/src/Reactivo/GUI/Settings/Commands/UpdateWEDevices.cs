/*
 * Hands the current device list to the workspace's WEDevices element and rerenders the scene, so
 * the preview reflects device edits.
 */
using Reactivo.Data;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings.Commands
{
    class UpdateWEDevices : ISettCommand
    {
        public UpdateWEDevices()
        {
        }

        public void Execute(SettContext context)
        {
            AppServices.GetWorkspace().GetElem<WEDevices>().Devices = context.CurrentData.Devices;
            new RenderSceneCommand().Execute();
        }
    }
}
