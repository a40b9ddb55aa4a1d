/*
 * Shows items as a checked list and returns the user's choices in CheckedItems. Load applies the
 * captions and builds the list from Items and CheckedItems, and OK writes the current check state
 * back index by index. Captions and lists are read only at Load, so they must be set before the
 * form is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Chech list were we can use check only one item in list
    /// </summary>
    public partial class CheckListForm : Form
    {
        string groupBoxItemsText = "Items";
        string formNameText = "Form";
        string bottonText = "OK";
        List<string> items = new List<string>();
        List<bool> checkedItems = new List<bool>();

        public CheckListForm()
        {
            InitializeComponent();
        }


        public List<string> Items { get => items; set => items = value; }
        public List<bool> CheckedItems { get => checkedItems; set => checkedItems = value; }
        public string GBItemsText { get => groupBoxItemsText; set => groupBoxItemsText = value; }
        public string FormNameText { get => formNameText; set => formNameText = value; }
        public string OKText { get => bottonText; set => bottonText = value; }

        private void CheckListForm_Load(object sender, EventArgs e)
        {
            groupBoxOfListBox.Text = GBItemsText;
            buttonOK.Text = bottonText;
            Text = formNameText;
            // A CheckedItems list whose length differs from Items is replaced by all-false
            // entries, so the indexes line up for the loop below and for OK; for example, 3 items
            // with 2 flags all start unchecked.
            if (checkedItems.Count != items.Count)
            {
                checkedItems.Clear();
                for (int i = 0; i < items.Count; i++)
                {
                    checkedItems.Add(false);
                }
            }
            for (int i = 0; i < items.Count; i++)
            {
                checkedListBox.Items.Add(items[i], checkedItems[i]);
            }

        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // All flags are cleared first and then each checked index is set, so unchecked boxes
            // come back false. Closing without OK leaves CheckedItems as it was.
            for (int i = 0; i < checkedItems.Count; i++)
            {
                checkedItems[i] = false;
            }
            foreach (int index in checkedListBox.CheckedIndices)
            {
                checkedItems[index] = true;
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
