/*
 * Holds a float setting and edits it through a ValueEditBox. GetUC pushes the stored value into
 * the box and listens for edits. Each edit copies the box value back and notifies SettingChanged,
 * and Close detaches that listener.
 */
using System;
using System.Windows.Forms;

namespace ValneVio.GUIUtils.UserSettings
{
	public class USFloat : UserSetting
	{
		private float _val = 0;
		private ValueEditBox _veb = new ValueEditBox();

        public USFloat() : base()
		{
			
		}

        public float Value
		{
			get
			{
				return _val;
			}
			set
			{
				_val = value;
			}
		}

        public ValueEditBox EditBox
		{
			get
			{
				return _veb;
			}
			set
			{
				_veb = value;
			}
		}

        public override Control GetUC()
		{
			// The box's Value setter raises no event, so this copy does not echo back through
			// _veb_ValueChanged.
			_veb.Value = _val;
            _veb.ValueChanged += _veb_ValueChanged;
			return _veb;
		}

        private void _veb_ValueChanged(object a, EventArgs b)
		{
			_val = _veb.Value;
			if (SettingChanged != null)
			{
				SettingChanged(this);
			}
		}

        public override void Close() {
            base.Close();
            _veb.ValueChanged -= _veb_ValueChanged; 
        }
    }
}
