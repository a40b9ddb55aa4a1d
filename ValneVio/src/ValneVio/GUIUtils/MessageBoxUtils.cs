/*
 * Thin wrappers around MessageBox.Show that fix the buttons and icon for info, error and question
 * boxes; each call blocks until the user closes the box.
 */
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public static class MessageBoxUtils
    {
        public static void ShowOKInfo(string messageBoxText, string caption)
        {
            MessageBox.Show(messageBoxText, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowErrorInfo(string messageBoxText, string caption)
        {
            MessageBox.Show(messageBoxText, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns true only for Yes; any other answer gives false.
        /// </summary>
        public static bool ShowYesNoQuesion(string messageBoxText, string caption)
        {
            return DialogResult.Yes == MessageBox.Show(messageBoxText, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Returns the raw result, so callers can tell Cancel apart from No.
        /// </summary>
        public static DialogResult ShowYesNoCancelQuesion(string messageBoxText, string caption)
        {
            return MessageBox.Show(messageBoxText, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
    }

}
