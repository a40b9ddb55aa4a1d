/*
 * Holds a boolean user setting edited through a CheckBox that GetUC creates. Each check change
 * copies the state into Value and raises SettingChanged. Close unhooks the handler and releases
 * the box.
 */
using System;
using System.Windows.Forms;
using ValneVio.SystemUtils;

namespace ValneVio.GUIUtils.UserSettings
{
    public class USCheck : UserSetting
    {
        private bool isChecked;
        private string checkText = string.Empty;
        private CheckBox checkBox;

        public USCheck()
        {

        }
        /// <summary>
        /// Changing this after GetUC does not update a box that is already shown.
        /// </summary>
        public bool Value
        {
            get
            {
                return isChecked;
            }

            set
            {
                isChecked = value;
            }
        }

        public string CheckText
        {
            get
            {
                return checkText;
            }

            set
            {
                checkText = value;
            }
        }

        public override Control GetUC()
        {
            // Each call builds a new box; Close acts only on the box from the latest call and
            // needs GetUC to have run first.
            checkBox = new CheckBox();
            checkBox.Checked = isChecked;
            checkBox.Text = checkText;
            checkBox.CheckedChanged += HandleCheckedChanged;
            return checkBox;
        }
        public override void Close()
        {
            checkBox.CheckedChanged -= HandleCheckedChanged;
            checkBox = null;
        }
        private void HandleCheckedChanged(object sender, EventArgs e)
        {
            isChecked = checkBox.Checked;
            if (SettingChanged != null)
            {
                SettingChanged(this);
            }
        }
    }
}
