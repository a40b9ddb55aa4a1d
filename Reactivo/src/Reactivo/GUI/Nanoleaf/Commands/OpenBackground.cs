/*
 * Loads a JPG or PNG file as the Nanoleaf editor's background, either from a Filename that was set
 * or from a file the user picks.
 */
using System;
using ValneVio.SystemUtils;
using ValneVio.WPF;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Reactivo.GUI.Nanoleaf.Commands
{
    class OpenBackground : INFCommand
    {
        public OpenBackground()
        {
        }

        public string Filename { get; set; }

        public void Execute(NFContext context)
        {
            EZLogger.LogFunctionNameInfo();

            var win = (NanoleafSettWindow)context.ParentWindow;
            var isNewFile = false;

            // With no name set, a file dialog is shown; cancelling it clears the current
            // background.
            if (string.IsNullOrEmpty(this.Filename))
            {
                var res = OpenNewFile(context);
                if (res == false)
                {
                    win.drawCanvas.BackgrImage = null;
                    return;
                }

                isNewFile = true;
            }

            BitmapImage bi = new BitmapImage();
            try
            {
                // OnLoad reads the whole image during EndInit, so the stream can be closed by the
                // using block without losing the image.
                using (System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Open))
                {
                    bi.BeginInit();
                    bi.StreamSource = fs;
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                }
            }
            catch(Exception ex)
            {
                // If the file cannot be opened or decoded, the error is logged and the canvas
                // keeps its previous background.
                EZLogger.Error($"Error opening file, ex: {ex.ToString()}");
                return;
            }

            win.drawCanvas.BackgrImage = bi;

            // Only a file chosen in the dialog is converted to a System.Drawing bitmap and saved;
            // a file given by name is only displayed.
            if (isNewFile)
            {
                GrabBackgroundUtils.TryToSaveBackground(WPFUtils.CreateBitmapFromBitmapSource(bi));
            }
        }

        private bool OpenNewFile(NFContext context)
        {
            var dlg = new OpenFileDialog();
            dlg.Multiselect = false;
            // Offers three filters: both types together, JPG only and PNG only.
            dlg.Filter = "(*.jpg,*.png)|*.jpg;*.png|" + "(*.jpg)|*.jpg|" + "(*.png)|*.png";
            var res = dlg.ShowDialog(context.ParentWindow);
            if (res != true)
            {
                return false;
            }

            // The picked path is stored in Filename, so Execute then opens it.
            Filename = dlg.FileName;
            return true;
        }
    }
}
