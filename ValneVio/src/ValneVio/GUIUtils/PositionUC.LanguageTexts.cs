/*
 * Keeps PositionUC's user-visible captions in one shared static array that callers can read and
 * edit, and copies them onto the context menu items at construction; index 4 is the prompt for the
 * typing dialog.
 */
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public partial class PositionUC : CustomDrawControl
    {
        private static string[] languageTexts = new string[]
        {
            "Center...",
            "Type..",
            "Copy..",
            "Paste..",
            "New text:"
        };

        public static string[] LanguageTexts
        {
            get { return languageTexts; }
        }

        private void InitLanguage()
        {
            changeCenterToolStripMenuItem.Text = LanguageTexts[0];
            typeToolStripMenuItem.Text = LanguageTexts[1];
            copyTolStripMenuItem.Text = LanguageTexts[2];
            pasteToolStripMenuItem.Text = LanguageTexts[3];
        }
    }
}
