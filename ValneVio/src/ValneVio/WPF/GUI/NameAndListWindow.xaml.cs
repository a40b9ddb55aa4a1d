/*
 * A modal dialog that asks for a text and for a choice from a string list. ShowDialog(ref, ref,
 * caller) places the window at the caller, seeds the text box and the preselected entry, and
 * blocks. While the window is open, the list box and GroupListItem handlers keep selectedItem
 * current, and OK_Click copies the text into the text field. Only a true result writes both values
 * back to the caller's references. Empty text is refused with a message box, and the window stays
 * open.
 */
using System.Windows;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// NameAndListWindow.xaml 的互動邏輯
    /// </summary>
    public partial class NameAndListWindow : Window
    {
        /// <summary>
        /// Taken from the constructor and copied into the list box only in Window_Loaded.
        /// </summary>
        private string[] list;
        //選択されているもの
        private string selectedItem = string.Empty;
        //テキスト
        private string text = string.Empty;

        public NameAndListWindow(string labelName, string[] list)
        {
            InitializeComponent();
            labelText.Text = labelName;
            this.list = list;
        }

        /// <summary>
        /// ウインドウを呼び出す
        /// </summary>
        /// <param name="text">テキストを渡す</param>
        /// <param name="caller">呼んでいるUC</param>
        /// <returns></returns>
        public bool? ShowDialog(ref string text, ref string selectedString, System.Windows.Controls.Control caller)
        {
            if (caller != null)
            {
                // The window is placed against the caller first and adjusted to the screen second;
                // each step reads the Left and Top just assigned to this window.
                Left = WPFUtils.AdjustWindowLeftToControl(this, caller);
                Top = WPFUtils.AdjustWindowTopToControl(this, caller);
                Left = WPFUtils.AdjustWindowLeftToScreen(this);
                Top = WPFUtils.AdjustWindowTopToScreen(this);
            }

            textBox.Text = text;
            selectedItem = selectedString ?? string.Empty;
            textBox.Focus();
            textBox.SelectAll();
            bool? ret = ShowDialog();
            // When the result is not true, a null selectedString comes back as an empty string. On
            // true, both references are overwritten with the dialog's values.
            selectedString = selectedString ?? string.Empty;
            if (ret == true)
            {
                text = this.text;
                selectedString = selectedItem;
            }
            return ret;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string item in list)
            {
                listBox.Items.Add(item);
            }
            // The caller's selection is preselected when given; otherwise the first entry gets selected; with
            // an empty list index 0 selects nothing.
            if (selectedItem != string.Empty)
            {
                listBox.SelectedItem = selectedItem;
            }
            else
            {
                listBox.SelectedIndex = 0;
            }
        }
        
        /// <summary>
        /// Entries shown as GroupListItem controls report their Title as the chosen value.
        /// </summary>
        private void GroupListItem_Active(object sender, RoutedEventArgs e)
        {
            selectedItem = ((GroupListItem)sender).Title;
        }
        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            selectedItem = (string)listBox.SelectedItem;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (textBox.Text == string.Empty)
            {
                MessageBox.Show(labelText.Text + "を入力してください。", string.Empty, MessageBoxButton.OK);
                return;
            }
            text = textBox.Text;
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
