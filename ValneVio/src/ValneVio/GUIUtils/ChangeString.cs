/*
 * Dialog for editing one string. The constructor puts the text into the box; OK copies the box
 * back into TextToEdit and sets DialogResult.OK, while Escape closes with DialogResult.Cancel and
 * leaves TextToEdit unchanged. When UseStaticLocation is set, the dialog opens at the shared
 * static WindowDefaultLocation and stores its own position there on closing, so the next such
 * dialog reopens where the last one was left.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Simple Chnage string for UI. User can enter new name in this form and it returns. Can contain static location of user forms.
    /// </summary>
    public partial class ChangeString : Form
    {
        public bool UseStaticLocation { get { return useStaticLocation; } set { useStaticLocation = value; } }

        bool useStaticLocation = false;

        public ChangeString()
        {
            InitializeComponent();
            // textToEdit still holds its empty initial value here, so the parameterless form
            // starts with an empty box.
            textBoxName.Text = textToEdit;
        }

        public ChangeString(string textToEdit)
        {
            InitializeComponent();
            this.textToEdit = textToEdit;
            textBoxName.Text = textToEdit;
        }

        public ChangeString(string textToEdit,string windowName)
        {
            InitializeComponent();
            this.textToEdit = textToEdit;
            textBoxName.Text = textToEdit;
            this.windowName = windowName;
        }

        string textToEdit = string.Empty;
        string windowName = string.Empty;

        /// <summary>
        /// Shared by all instances; it is read on load and written on close only when
        /// UseStaticLocation is true.
        /// </summary>
        public static Point WindowDefaultLocation = new Point(100, 100);

        /// <summary>
        /// The title is taken from windowName at load time, so WindowName must be set before the
        /// form is shown. The text is preselected so that typing replaces it.
        /// </summary>
        private void ChangeString_Load(object sender, EventArgs e)
        {
            if (useStaticLocation)
            {
                StartPosition = FormStartPosition.Manual;
                Location = WindowDefaultLocation;
            }
            textBoxName.SelectAll();
            textBoxName.Focus();
            Text = windowName;
        }

        /// <summary>
        /// Getter and setter for text to be edited.
        /// </summary>
        public string TextToEdit
        {
            // The setter only stores the value, and the text box keeps what the constructor
            // passed; after OK this returns the edited text.
            get { return textToEdit; }
            set { textToEdit = value; }
        }

        /// <summary>
        /// Getter and setter for window name.
        /// </summary>
        public string WindowName
        {
            get { return windowName; }
            set { windowName = value; }
        }


        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            textToEdit = textBoxName.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ChangeString_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (useStaticLocation)
            {
                WindowDefaultLocation = Location;
            }
        }
    }
}
