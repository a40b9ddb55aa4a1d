/*
 * Holds a color user setting, opaque black by default, edited through a ColorButton from GetUC.
 * The button's OnColorChanged copies its CenterColor into Value and raises SettingChanged. Close
 * unhooks the handler and releases the button.
 */
using ValneVio.GUIUtils;
using System.Windows.Forms;
using System.Drawing;

namespace ValneVio.GUIUtils.UserSettings
{
    public class USColor:UserSetting
    {
        private ColorButton colorButton;
        private Color color = Color.FromArgb(255, 0, 0, 0);

        public USColor()
        {

        }

        public Color Value
        {
            get
            {
                return color;
            }

            set
            {
                color = value;
            }
        }

        public override Control GetUC()
        {
            colorButton = new ColorButton();
            colorButton.CenterColor = Value;
            colorButton.OnColorChanged += HandleColorChanged;
            return colorButton;
        }

        /// <summary>
        /// The event passes no color, so the value is read back from the button.
        /// </summary>
        private void HandleColorChanged()
        {
            Value = colorButton.CenterColor;
            if (SettingChanged != null)
            {
                SettingChanged(this);
            }
        }

        public override void Close()
        {
            colorButton.OnColorChanged -= HandleColorChanged;
            colorButton = null;
        }
    }
}
