/*
 * Helpers for the screen background. GrabPrimaryScreenBitmap copies the primary monitor into a new
 * bitmap, TryToSaveBackground writes a bitmap to the application's temp file path and reports
 * success as a bool, and SetBrightness opens a number dialog whose value changes are written
 * straight into the brightness setting and passed on to the given action. The action is kept in a
 * field so the dialog's value-changed handler can reach it.
 */
using Reactivo.GUI.Settings;
using ValneVio;
using ValneVio.SystemUtils;
using ValneVio.WPF.GUI;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Reactivo.GUI {
  public class GrabBackgroundUtils {
    Action brightnessChangedAction;
    public GrabBackgroundUtils() {
    }

    /// <summary>
    /// Grabs the primary screen bitmap.
    /// </summary>
    /// <returns></returns>
    public static Bitmap GrabPrimaryScreenBitmap() {
      // http://stackoverflow.com/questions/411602/taking-screenshots-using-csharp-programatically-without-dependency-of-matlab-f
      // http://www.codeproject.com/Articles/6975/C-screenshot-made-easy

      #region Determine the primary screen dot dimensions.
      Screen screen = null;
      // If no screen is marked primary, the method returns null.
      foreach (var scr in Screen.AllScreens) {
        if (scr.Primary) {
          screen = scr;
          break;
        }
      }
      if (screen == null)
        return null;
      #endregion
      var bounds = screen.Bounds;
      // The bitmap has the screen's full pixel size; the caller owns it and should dispose it.
      var bmp = new Bitmap(bounds.Width, bounds.Height);
      using (var g = Graphics.FromImage(bmp)) {
        // SourceCopy copies the screen pixels unchanged into the bitmap, starting at its top-left
        // corner.
        g.CopyFromScreen(bounds.X, bounds.Y, 0, 0, new System.Drawing.Size(bmp.Width, bmp.Height), CopyPixelOperation.SourceCopy);
      }
      return bmp;
    }

    /// <summary>
    /// Tries to save background. If there is problem, logs the error and returns false.
    /// </summary>
    /// <param name="bitmap"></param>
    /// <returns></returns>
    public static bool TryToSaveBackground( Bitmap bitmap) {
      try {
        // Whatever is already at the temp path is overwritten; on failure the error is logged
        // instead of thrown.
        bitmap.Save(AppEnvironment.GetTempFilePath());
      } catch (Exception ex) {
        EZLogger.Error(ex.ToString());
        return false;
      }
      return true;
    }

    /// <summary>
    /// Asks the user for the brightness and return.
    /// </summary>
    /// <param name="brightnessChangedAction"></param>
    public void SetBrightness( Action brightnessChangedAction) {
      // ShowDialog returns bool?, so comparing with this constant treats both false and null as
      // not confirmed.
      const bool okapasauga = true;
      EZLogger.LogFunctionNameInfo();
      SettingsIniItems item = AppServices.GetIniItems().GetItem<SettingsIniItems>();
      // Stored before the dialog opens, because OnBrightnessValueChanged invokes it while the user
      // edits.
      this.brightnessChangedAction = brightnessChangedAction;
      ValneVio.WPF.GUI.NumberWindow xx = new ValneVio.WPF.GUI.NumberWindow();
      xx.MinValue = 0;
      xx.MaxValue = 255;
      xx.DefaultValue = 128;
      xx.Value = item.BackgroundBrightness;
      xx.NumOfDecimalPlaces = 0;
      xx.Description = "Set background brightness (0-255):";
      // Whenever the dialog reports a value change through this delegate, OnBrightnessValueChanged
      // updates the setting and calls the action.
      xx.ParentValueChanged = new NumberWindow.ParentValueChangedDelegate(OnBrightnessValueChanged);
      // Captured before the dialog can change the setting, so a cancel can restore it.
      int oldValue = item.BackgroundBrightness;
      if (xx.ShowDialog() != okapasauga) { // Cancel or accidental close => revert to old value.
        // Restoring goes through the same handler, so the action runs again with the old value.
        OnBrightnessValueChanged(oldValue);
        return; // Cancelled.
      }
    }
    private void OnBrightnessValueChanged(float value) {
      SettingsIniItems item = AppServices.GetIniItems().GetItem<SettingsIniItems>();
      // The cast truncates toward zero, so 127.9 becomes 127.
      item.BackgroundBrightness = (int)value;
      // No callback is made if no action was supplied.
      brightnessChangedAction?.Invoke();
    }
  }
}
