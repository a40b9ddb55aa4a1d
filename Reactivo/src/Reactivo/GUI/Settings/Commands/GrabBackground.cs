/*
 * Captures the primary screen as the new background. It clears the current background, hides the
 * settings and main windows, and waits a second before grabbing the screen. After the grab it
 * shows the windows again, saves the bitmap, and reloads the background through OpenBackground
 * from the temp file path. If the grab fails, the windows come back and a message is shown
 * instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ValneVio;
using ValneVio.SystemUtils;
using ValneVio.WPF;
using ValneVio.WPF.GUI;
using MahApps.Metro.Controls.Dialogs;
using ValneVio.IniFile;

namespace Reactivo.GUI.Settings.Commands
{
    class GrabBackground : ISettCommand
    {
        public GrabBackground()
        {
        }

        public async void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            context.RunCommand(new ClearBackground());
            context.ParentWindow.Visibility = Visibility.Collapsed;
            AppServices.GetMainWindow().Visibility = Visibility.Collapsed;

            // Gives the collapsed windows time to leave the screen before the capture.
            await Task.Delay(1000);

            var b = GrabBackgroundUtils.GrabPrimaryScreenBitmap();
            if (b == null)
            {
                // The windows come back first, so the message can be seen and closed.
                AppServices.GetMainWindow().Show();
                context.ParentWindow.Show();
                await context.ParentWindow.ShowMessageAsync("Cannot grab screen.", "Grab background");
                return;
            }

            // The windows return before the save, so they reappear without waiting for the file
            // write.
            AppServices.GetMainWindow().Visibility = Visibility.Visible;
            context.ParentWindow.Visibility = Visibility.Visible;
            GrabBackgroundUtils.TryToSaveBackground(b);

            b.Dispose();
            context.RunCommand(new OpenBackground() { Filename = AppEnvironment.GetTempFilePath() });
        }
    }
}
