/*
 * Removes the background image from the settings window's drawing canvas.
 */
namespace Reactivo.GUI.Nanoleaf.Commands
{
    class NFClearBackground : INFCommand
    {
        public NFClearBackground()
        {
        }

        public void Execute(NFContext context)
        {
            var win = (NanoleafSettWindow)context.ParentWindow;
            win.drawCanvas.BackgrImage = null;
        }
    }
}
