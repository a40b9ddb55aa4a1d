/*
 * Shows a fixed dialog that lists each UserSetting as a row, with its name in a label on the left
 * half and its GetUC control on the right half. An OK button is centered below the rows, and the
 * window height is fitted to them. On load every setting's SettingChanged is set to
 * OnSomeSettingChanged, so that delegate must be assigned before the form is shown. On close each
 * setting's delegate is cleared and its Close is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace ValneVio.GUIUtils.UserSettings
{
	public class UserSettingsForm : Form
	{
		private int _rowHeigth = 30;
		private int _rowsDist = 4;
		private int _margin = 10;
		private List<UserSetting> _settings = new List<UserSetting>();
		public UserSetting.DSettingChanged OnSomeSettingChanged;
		private int _labelWidthInRatio = 0;
		private System.ComponentModel.IContainer components = null;
		private Button btnOK;

        public UserSettingsForm()
		{
			InitializeComponent();
		}

        public List<UserSetting> Settings
		{
			get
			{
				return _settings;
			}
			set
			{
				_settings = value;
			}
		}

        private void UserSettingsForm_Load(object a, EventArgs b)
		{
			int y = _rowsDist;

			foreach (UserSetting s in _settings)
			{
				s.SettingChanged = OnSomeSettingChanged;

				Label lbl = new Label();
				lbl.Text = s.Name;
                lbl.Location = new Point(_margin, y);
                lbl.Size = new Size(this.Width / 2 - _margin, _rowHeigth);
                lbl.TextAlign = ContentAlignment.MiddleLeft;
				this.Controls.Add(lbl);

				Control uc = s.GetUC();
                // For a form Width of 420, labels span x 10 to 210 and each control starts at x
                // 210 and is 190 wide.
                Rectangle r = new Rectangle(this.Width / 2 + _labelWidthInRatio, y, this.Width / 2 - _labelWidthInRatio - 20, _rowHeigth);
				uc.Location = new Point(r.X, r.Y);
				uc.Size = new Size(r.Width, r.Height);
				this.Controls.Add(uc);

				// Rows start 4 pixels down and step 34 apart, so two settings sit at y 4 and 38
				// and leave y at 72, putting the button at 77.
				y += _rowHeigth + _rowsDist;
			}
			btnOK.Location = new Point((this.Width - btnOK.Width) / 2, y + 5);
			y += 5 + btnOK.Height;

			//adjust the form's height
            {
                {
                    Rectangle r = this.RectangleToScreen(this.ClientRectangle);
                    // The gap between the client area's top on screen and the window's top is the
                    // title bar and border, added so the client area holds the rows, the button
                    // and 15 pixels of spacing.
                    int borderHeight = r.Top - this.Top;
                    this.Height = borderHeight + y + 15;
                }
			}


		}

		private void UserSettingsForm_FormClosed(object a, FormClosedEventArgs b)
		{
			foreach (UserSetting s in _settings)
			{
				s.SettingChanged = null;
                s.Close();
			}
		}

		private void btnOK_Click(object a, EventArgs b)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(175, 422);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// UserSettingsForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(403, 480);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UserSettingsForm";
			this.ShowInTaskbar = false;
			this.Text = "UserSettingsForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.UserSettingsForm_FormClosed);
			this.Load += new System.EventHandler(this.UserSettingsForm_Load);
			this.ResumeLayout(false);
		}

	}
}
