/*
 * Opens a modal settings window for the single selected device. Each change is pushed to the
 * workspace as soon as it is made, and a full reinitialization runs after the dialog closes.
 */
using Reactivo.GUI.Settings.Undo;
using ValneVio.SystemUtils;
using Reactivo.Data.Devices;

namespace Reactivo.GUI.Settings.Commands
{
    class EditDevice : ISettCommand
    {
        /// <summary>
        /// Kept for OnDeviceChanged, which the window calls while the dialog is open.
        /// </summary>
        private SettContext sc;

        public EditDevice()
        {
        }

        /// <summary>
        /// Returns the device only when exactly one universe is selected and its number is a valid
        /// index into Devices; otherwise it returns null. Also used by DisplayDeviceWebSettings.
        /// </summary>
        public static ReactivoDevice GetSingleSelectedDevice(SettContext context)
        {
            if (context.BGContext.GetSelectionSet().GetUniverses().Count != 1)
                return null;


            int i = context.BGContext.GetSelectionSet().GetUniverses()[0].GetUniverse();
            if (!Arrays.IsInArrayRange(i, context.CurrentData.Devices))
                return null;

            return context.CurrentData.Devices[i];
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var rd = GetSingleSelectedDevice(context);
            if (rd == null)
                return;
            sc = context;

            var sw = new DeviceSettingsWindow() { RD = rd, DeviceChanged = OnDeviceChanged };
            sw.ShowDialog();

            // Runs however the dialog was closed, because the window has already written its edits
            // into the device.
            context.RunCommand(new UpdateWEDevices());
            context.RunCommand(new Init());
            context.InformAboutDataChanged();
        }

        private void OnDeviceChanged()
        {
            sc.RunCommand(new UpdateWEDevices());
        }
    }
}
