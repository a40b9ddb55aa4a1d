/*
 * Shows a modal message window with one chosen set of buttons and returns which button closed it.
 * Show builds the window, writes the message, makes the grid for the requested Buttons value
 * visible, then blocks in ShowDialog. Each click handler stores its Result in the shared result
 * field and closes the window, and Show reads that field once the dialog returns.
 */
using System.Windows;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// OK、OK/Cancel、Yes/No、Yes/No/Cancel、Save/Close/Cancel
    /// からボタンを選べるメッセージボックス
    /// </summary>
    public partial class AdvancedMsgBox : Window
    {
        /// <summary>
        /// 利用可能なボタンの組み合わせ
        /// </summary>
        public enum Buttons
        {
            /// <summary>
            /// Values start at 1, and a value outside this list matches no case in Show, so Show
            /// makes no button grid visible.
            /// </summary>
            OK = 1,
            OKCancel = 2,
            YesNo = 3,
            YesNoCancel = 4,
            SaveCloseCancel = 5
        }

        /// <summary>
        /// 実行結果
        /// </summary>
        public enum Result
        {
            /// <summary>
            /// Result is separate from Buttons: Cancel is returned by three handlers, one for each
            /// grid that has a Cancel button.
            /// </summary>
            OK = 0,
            Cancel,
            Yes,
            No,
            Save,
            Close,
        }

        public static Result Show(string message, Buttons button)
        {
            AdvancedMsgBox msg = new AdvancedMsgBox();
            msg.MessageText.Text = message;

            switch (button)
            {
                case Buttons.OK:
                    msg.OkButtonsGrid.Visibility = Visibility.Visible;
                    break;
                case Buttons.OKCancel:
                    msg.OkCancelGrid.Visibility = Visibility.Visible;
                    break;
                case Buttons.YesNo:
                    msg.YesNoGrid.Visibility = Visibility.Visible;
                    break;
                case Buttons.YesNoCancel:
                    msg.YesNoCancelGrid.Visibility = Visibility.Visible;
                    break;
                case Buttons.SaveCloseCancel:
                    msg.SaveCloseCancelGrid.Visibility = Visibility.Visible;
                    break;
            }

            // ShowDialog blocks until a handler or the window's own close ends the dialog, so
            // result is read only after the choice is made.
            msg.ShowDialog();
            return msg.result;
        }

        /// <summary>
        /// Starts as Cancel, so closing the window without pressing a button makes Show return
        /// Cancel.
        /// </summary>
        Result result = Result.Cancel;

        private AdvancedMsgBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the window height tied to the message text: text 40 units high gives a window
        /// height of 125.
        /// </summary>
        private void message_SizeChanged(object sender, SizeChangedEventArgs e) => this.Height = MessageText.ActualHeight + 85;

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            result = Result.OK;
            Close();
        }

        private void buttonOK1_Click(object sender, RoutedEventArgs e)
        {
            result = Result.OK;
            Close();
        }

        private void buttonCancel1_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Cancel;
            Close();
        }

        private void buttonYes1_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Yes;
            Close();
        }

        private void buttonNo1_Click(object sender, RoutedEventArgs e)
        {
            result = Result.No;
            Close();
        }

        private void buttonYes2_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Yes;
            Close();
        }

        private void buttonNo2_Click(object sender, RoutedEventArgs e)
        {
            result = Result.No;
            Close();
        }

        private void buttonCancel2_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Cancel;
            Close();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Save;
            Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Close;
            Close();
        }

        private void buttonCancel3_Click(object sender, RoutedEventArgs e)
        {
            result = Result.Cancel;
            Close();
        }
    }
}
