/*
 * Abstract base for one named setting shown in UserSettingsForm. Subclasses supply the editing
 * control through GetUC, undo their wiring in Close, and report edits through the SettingChanged
 * delegate field, which the form assigns directly.
 */
using System.Windows.Forms;

namespace ValneVio.GUIUtils.UserSettings
{
	public abstract class UserSetting
	{
		private string _name = string.Empty;
		/// <summary>
		/// Listeners
		/// </summary>
		public DSettingChanged SettingChanged;

        protected UserSetting()
		{
		}

        
        public abstract Control GetUC();

        public virtual void Close()
        {
            
        }

        /// <summary>
		/// Getter and setter of _name.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

        public delegate void DSettingChanged(UserSetting s);

	}
}
