/*
 * A modal single-line text prompt whose label comes from the constructor. ShowDialog(ref text,
 * caller) positions the window at the caller and then within the screen, fills and selects the
 * text, and writes the entered text back only when the dialog returns true. OK refuses empty input
 * with a message box, and Cancel returns false, leaving the caller's text unchanged.
 */
using System.Windows;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// NameWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NameWindow : Window
    {
        //テキスト
        private string text = string.Empty;

        public NameWindow(string labelName)
        {
            InitializeComponent();
            labelText.Text = labelName;
        }

        /// <summary>
        /// ウインドウを呼び出す
        /// </summary>
        /// <param name="text">テキストを渡す</param>
        /// <param name="caller">呼んでいるUC</param>
        /// <returns></returns>
        public bool? ShowDialog(ref string text, System.Windows.Controls.Control caller)
        {
            if (caller != null)
            {
                Left = WPFUtils.AdjustWindowLeftToControl(this, caller);
                Top = WPFUtils.AdjustWindowTopToControl(this, caller);
                Left = WPFUtils.AdjustWindowLeftToScreen(this);
                Top = WPFUtils.AdjustWindowTopToScreen(this);
            }

            textBox.Text = text;
            textBox.Focus();
            textBox.SelectAll();
            bool? ret = ShowDialog();
            if (ret == true)
            {
                // Only OK_Click sets this.text and DialogResult true, and it does so only after
                // the emptiness check, so a true result carries non-empty text.
                text = this.text;
            }
            return ret;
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
