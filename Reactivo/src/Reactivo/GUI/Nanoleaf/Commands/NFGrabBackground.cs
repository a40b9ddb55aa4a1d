/*
 * Captures the primary screen as the Nanoleaf editor's background. The current background is
 * cleared, both windows are hidden, and after a one-second delay the screen is captured. Both
 * windows are then shown again. On success the bitmap is saved and the background is reloaded from
 * the temporary file path; on failure an error message is shown.
 */
using System;
using MahApps.Metro.Controls.Dialogs;
using ValneVio.SystemUtils;
using ValneVio.WPF;
using System.Windows;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class NFGrabBackground : INFCommand
    {
        public NFGrabBackground()
        {
        }

        public async void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();

            context.RunCommand(new NFClearBackground());

            context.ParentWindow.Hide();
            AppServices.GetMainWindow().Hide();
            // The delay leaves time for both windows to disappear from the screen before the
            // capture.
            await System.Threading.Tasks.Task.Delay(1000);
            System.Drawing.Bitmap bmp = GrabBackgroundUtils.GrabPrimaryScreenBitmap();
            if (bmp == null)
            {
                // On failure both windows come back, so the message can be seen and closed, and
                // nothing is saved or loaded.
                AppServices.GetMainWindow().Show();
                context.ParentWindow.Show();
                await DialogManager.ShowMessageAsync(context.ParentWindow, "Error grabbing background", "Grabbing");
                return;
            }

            AppServices.GetMainWindow().Show();
            context.ParentWindow.Show();

            GrabBackgroundUtils.TryToSaveBackground(bmp);
            // The bitmap is disposed once it has been saved; the background is then loaded from
            // file, not from this bitmap.
            bmp.Dispose();

            context.RunCommand(new OpenBackground() { Filename = AppEnvironment.GetTempFilePath() });
        }
    }
}
