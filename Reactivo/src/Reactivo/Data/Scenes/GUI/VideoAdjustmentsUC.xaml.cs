/*
 * Keeps a VideoAdjustments object and its on-screen controls in step by hand. UpdateGUI copies
 * every flag and value into the check boxes and sliders. The two handlers read all controls back
 * into the object and raise VAChanged. Slider positions are the stored values times 100, so a
 * Contrast of 0.75 shows as 75, and a slider at 40 stores 0.4.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Reactivo.Data.Scenes.GUI
{
    /// <summary>
    /// Interaction logic for VideoAdjustmentsUC.xaml
    /// </summary>
    public partial class VideoAdjustmentsUC : UserControl
    {
        /// <summary>
        /// Live model that the handlers edit in place; the getter hands out this same instance, not
        /// a copy.
        /// </summary>
        private VideoAdjustments va = new VideoAdjustments();

        public VideoAdjustmentsUC()
        {
            InitializeComponent();
        }

        public event EventHandler VAChanged;
        public VideoAdjustments Adjustments
        {
            get
            {
                return va;
            }
            set
            {
                va = value;
                // Refreshes the controls so a newly assigned object is shown at once.
                UpdateGUI();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the current object once the control has loaded.
            UpdateGUI();
        }

        private void UpdateGUI()
        {
            chbgContrast.IsChecked = va.ApplyContrast;
            vsContrast.Value = va.Contrast * 100;

            HueGroup.IsChecked = va.ApplyHue;
            HueScrollbar.Value = va.Hue * 100;

            chbgSaturation.IsChecked = va.ApplySaturation;
            vsSaturation.Value = va.Saturation * 100;

            chbgBrightness.IsChecked = va.ApplyBrightness;
            vsBrightness.Value = va.Brightness * 100;

            chbgColorChannelIntensity.IsChecked = va.ApplyChannelIntensity;
            vsRChannel.Value = va.RCHI * 100;
            vsGChannel.Value = va.GCHI * 100;
            vsBChannel.Value = va.BCHI * 100;
        }

        private void vs_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Every slider is read back, whichever one raised the event, so a single handler
            // serves all of them.
            va.Contrast = (float)vsContrast.Value / 100f;
            va.Hue = (float)HueScrollbar.Value / 100f;
            va.Saturation = (float)vsSaturation.Value / 100f;
            va.Brightness = (float)vsBrightness.Value / 100f;

            va.RCHI = (float)vsRChannel.Value / 100f;
            va.GCHI = (float)vsGChannel.Value / 100f;
            va.BCHI = (float)vsBChannel.Value / 100f;

            // Listeners get null event args and read the new state through Adjustments.
            VAChanged?.Invoke(this, null);
        }

        private void CheckedGroupBox_CheckedChanged(object sender, EventArgs e)
        {
            // All five flags are read again, whichever group box changed.
            va.ApplyContrast = (bool)chbgContrast.IsChecked;
            va.ApplyHue = (bool)HueGroup.IsChecked;
            va.ApplySaturation = (bool)chbgSaturation.IsChecked;
            va.ApplyBrightness = (bool)chbgBrightness.IsChecked;
            va.ApplyChannelIntensity = (bool)chbgColorChannelIntensity.IsChecked;

            VAChanged?.Invoke(this, null);
        }
    }
}
