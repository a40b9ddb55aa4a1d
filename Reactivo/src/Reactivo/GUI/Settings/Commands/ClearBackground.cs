/*
 * Removes the background image from both the settings canvas and the overlay scene, so the two
 * views stay in step.
 */
using Reactivo.GUI.Settings;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class ClearBackground : ISettCommand
    {
        public ClearBackground()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();
            ((SettingsWindow)context.ParentWindow).drawCanvas.BackgrImage = null;
            context.OverlayScene.SetBitmap(null);
        }
    }
}
