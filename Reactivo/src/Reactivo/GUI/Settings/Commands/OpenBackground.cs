/*
 * Loads an image file as the background of both the draw canvas and the overlay scene. With no
 * Filename, it asks for one in a file dialog, and cancelling clears the background. A file picked
 * in the dialog is also saved through GrabBackgroundUtils.
 */
using ValneVio.SystemUtils;
using ValneVio.WPF;
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Reactivo.GUI.Settings.Commands
{
    class OpenBackground : ISettCommand
    {
        public OpenBackground()
        {
        }

        public string Filename { get; set; }

        public void Execute(SettContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var sw = (SettingsWindow)context.ParentWindow;

            bool newFile = false;

            if (string.IsNullOrEmpty(Filename))
            {
                if (!OpenNewFile(context))
                {
                    sw.drawCanvas.BackgrImage = null;
                    context.OverlayScene.SetBitmap(null);
                    return;
                }
                newFile = true;
            }

            var bmp = new BitmapImage();
            try
            {
                using (var stream = new FileStream(Filename, FileMode.Open))
                {
                    bmp.BeginInit();
                    bmp.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the using block can close
                    // the stream without losing the image or keeping the file locked.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                }
            }
            catch (Exception e)
            {
                // On a load error the previous background stays, since nothing has been assigned
                // yet.
                EZLogger.Error("Exception has been thrown while opening background: " + e.ToString());
                return;
            }

            sw.drawCanvas.BackgrImage = bmp;
            // The overlay gets its own bitmap converted from the same decoded source.
            context.OverlayScene.SetBitmap(WPFUtils.CreateBitmapFromBitmapSource(bmp));

            // Only a file chosen in the dialog is saved; an explicit Filename such as the temp
            // path is not saved again.
            if (newFile)
            {
                GrabBackgroundUtils.TryToSaveBackground(WPFUtils.CreateBitmapFromBitmapSource(bmp));
            }
        }

        /// <summary>
        /// Returns false if the dialog is cancelled. On OK it stores the path in Filename, so a
        /// second Execute on the same instance reuses that file.
        /// </summary>
        private bool OpenNewFile(SettContext context)
        {
            const bool yes = true;
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Multiselect = false;
            dlg.Filter = "Image Files|*.jpg;*.png;*.bmp;*.gif";

            // ShowDialog returns bool?, and comparing it with true treats both null and false as
            // cancel.
            if (dlg.ShowDialog(context.ParentWindow) != yes)
                return false;

            Filename = dlg.FileName;
            return true;
        }

    }
}
