/*
 * Starts the background-brightness adjustment and supplies a callback that applies the brightness
 * setting to the editor canvas and redraws it.
 */
using ValneVio.SystemUtils;
using ValneVio.WPF.GUI;
using Reactivo.GUI.Settings;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class NFSetBrightness : INFCommand
    {
        public NFSetBrightness()
        {
        }

        public void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var dlg = new GrabBackgroundUtils();
            dlg.SetBrightness(new System.Action(() =>
            {
                // The brightness is read again from the settings each time the callback runs.
                var sii = AppServices.GetIniItems().GetItem<SettingsIniItems>();
                var win = (NanoleafSettWindow)context.ParentWindow;
                win.drawCanvas.Brightness = sii.BackgroundBrightness;
                win.drawCanvas.Redraw();
            }));
        }
    }
}
