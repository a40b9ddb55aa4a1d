/*
 * Lets the user edit one float in a small tool window. The constructor stores the value, Load
 * writes it into the text box (and DialogName into the caption, if set), and OK parses the text
 * back into Value. A failed parse is swallowed and leaves the dialog open. Only a successful parse
 * sets DialogResult.OK and closes. Escape closes without that result, so callers should check
 * DialogResult before reading Value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class EditNumberForm : Form
    {
        string _dialogName;
        private IContainer components;
        private TextBox textBoxNumber;
        private Button buttonOK;
        float _value;

        public EditNumberForm(float value)
        {
            // Manual placement means the caller has to set Location before showing the form.
            StartPosition = FormStartPosition.Manual;
            InitializeComponent();

            _value = value;
        }

        public float Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private void EditNumberForm_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(DialogName))
            {
                Text = DialogName;
            }
            textBoxNumber.Text = _value.ToString();
            textBoxNumber.Select(0, 1000);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (msg.Msg == 0x100 || msg.Msg == 0x104)
            {
                if (keyData == Keys.Escape)
                {
                    Close();
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        public string DialogName
        {
            get { return _dialogName; }
            set { _dialogName = value; }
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
            textBoxNumber = new TextBox();
            buttonOK = new Button();
            SuspendLayout();
            // 
            // textBoxNumber
            // 
            textBoxNumber.Location = new Point(1, 1);
            textBoxNumber.Name = "textBoxNumber";
            textBoxNumber.Size = new Size(88, 20);
            textBoxNumber.TabIndex = 0;
            textBoxNumber.Text = "3.14";
            textBoxNumber.TextAlign = HorizontalAlignment.Right;
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(92, 0);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler((a, b) =>
            {
                bool ok = false;
                try
                {
                    _value = float.Parse(textBoxNumber.Text);
                    ok = true;
                }
                catch (Exception)
                {
                }
                // exit
                if (ok)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            });
            // 
            // EditNumberForm
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(170, 23);
            Controls.Add(buttonOK);
            Controls.Add(textBoxNumber);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "EditNumberForm";
            ShowInTaskbar = false;
            Text = "Set Value";
            Load += new EventHandler(EditNumberForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
