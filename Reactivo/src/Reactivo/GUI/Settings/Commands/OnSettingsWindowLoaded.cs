/*
 * Prepares the settings window on load. It reloads the last background from the temp file and
 * attaches the overlay scene to the preview render loop. It then applies the stored background
 * brightness to the canvas and redraws it.
 */
using Reactivo.GUI.Preview;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class OnSettingsWindowLoaded : ISettCommand
    {
        public OnSettingsWindowLoaded()
        {
        }

        public void Execute(SettContext context)
        {
            // Filename is set, so no file dialog opens; if the file is missing or unreadable,
            // OpenBackground only logs the error.
            context.RunCommand(new OpenBackground() { Filename = AppEnvironment.GetTempFilePath() });

            // Set preview
            var prev = AppServices.GetRenderLoop();
            SceneRendererAttachment ptc = new SceneRendererAttachment();

            ptc.SetScene(context.OverlayScene);
            ptc.SetUseActiveScene(true);
            prev.Enqueue(ptc);

            var sw = (SettingsWindow)context.ParentWindow;

            SettingsIniItems sii = AppServices.GetIniItems().GetItem<SettingsIniItems>();
            sw.drawCanvas.Brightness = sii.BackgroundBrightness;
            sw.drawCanvas.Redraw();
        }
    }
}
