/*
 * Calls GrabBackgroundUtils.SetBrightness with a callback. The callback reads the stored
 * brightness from the settings ini item and redraws the settings canvas with it.
 */
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class SetBrightness : ISettCommand
    {
        public SetBrightness()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            GrabBackgroundUtils gbu = new GrabBackgroundUtils();
            gbu.SetBrightness(() =>
            {
                SettingsIniItems sii = AppServices.GetIniItems().GetItem<SettingsIniItems>();
                var sw = (SettingsWindow)context.ParentWindow;
                sw.drawCanvas.Brightness = sii.BackgroundBrightness;
                sw.drawCanvas.Redraw();
            });
        }
    }
}
