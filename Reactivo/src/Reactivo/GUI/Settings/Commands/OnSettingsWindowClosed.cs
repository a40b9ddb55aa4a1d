/*
 * When the settings window closes, this queues a scene attachment with no scene and with
 * active-scene use turned on. That detaches the overlay scene from the preview render loop.
 */
using Reactivo.GUI.Preview;
using ValneVio.SystemUtils;

namespace Reactivo.GUI.Settings.Commands
{
    class OnSettingsWindowClosed : ISettCommand
    {
        public OnSettingsWindowClosed()
        {
        }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var prev = AppServices.GetRenderLoop();
            SceneRendererAttachment ptc = new SceneRendererAttachment();
            ptc.SetScene(null);
            ptc.SetUseActiveScene(true);
            prev.Enqueue(ptc);
        }
    }
}
