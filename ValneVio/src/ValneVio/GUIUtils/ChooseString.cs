/*
 * A modal dialog that shows a list of strings in a list box and reports which one the user picked.
 * The constructors store the strings, the preselected index and the optional sort flag. On Load
 * the strings are copied into the list box and the preselection is applied. On FormClosing the
 * chosen index and text are saved for Selected and SelectedString. OK and double-click close with
 * DialogResult.OK only while an item is selected, and Cancel closes with DialogResult.Cancel. The
 * last window position is kept in a static field, so the next dialog opens where the previous one
 * was closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class ChooseString : Form
    {
        private List<string> mStrings = new List<string>();
        /// <summary>
        /// -1 means no preselection; after closing it holds the list box index, which is also -1
        /// when nothing was selected.
        /// </summary>
        private int mSelected = -1;

        private bool mSorted;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox mGroupBox;
        private System.Windows.Forms.ListBox mListBox;
        private System.Windows.Forms.Button mOKButton;
        private System.Windows.Forms.Button mCancelButton;

        public ChooseString(string windowName, string groupName, ArrayList strings, int selected)
        {
            mStrings = new List<string>();
            // The foreach casts each element to string, so a non-string element throws
            // InvalidCastException here.
            foreach (string s in strings)
                mStrings.Add(s);

            InitializeComponent();
            Text = windowName;
            mGroupBox.Text = groupName;
            mSelected = selected;
        }

        /// <summary>
        /// use this to allow sorting.
        /// this function will not return the correct selected index
        /// it will return -1
        /// </summary>
        public ChooseString(string windowName, string groupName, ArrayList strings, int selected, bool sorted)
            : this(windowName, groupName, strings, selected)
        {
            mSorted = sorted;
            // This runs after the chained constructor has called InitializeComponent, but before
            // Load adds the items, so they are sorted as they are inserted.
            mListBox.Sorted = mSorted;
        }

        public ChooseString(string windowName, string groupName, List<string> strings, int selected)
        {
            // Only the caller's list reference is stored, so changes made to that list before Load
            // appear in the dialog.
            mStrings = strings;
            InitializeComponent();
            Text = windowName;
            mGroupBox.Text = groupName;
            mSelected = selected;
        }


        /// <summary>
        /// use this to allow sorting.
        /// this function will not return the correct selected index
        /// it will return -1
        /// </summary>
        public ChooseString(string windowName, string groupName, List<string> strings, int selected, bool sorted)
            : this(windowName, groupName, strings, selected)
        {
            mSorted = sorted;
            mListBox.Sorted = mSorted;
        }

        /// <summary>
        /// rv -1 if Sorted==true
        /// </summary>
        public int Selected
        {
            get
            {
                // When the list is sorted, the list box index no longer matches the position in
                // the input list, so callers must use SelectedString instead.
                if (mSorted == true)
                    return -1;

                return mSelected;
            }
        }

        private string mSelectedString = string.Empty;

        public string SelectedString
        {
            get { return mSelectedString; }
        }
        /// <summary>
        /// This is shared by all instances and starts at (200, 200).
        /// </summary>
        private static Point sWindowLocation = new Point(200, 200);

        private void ChooseString_Load(object sender, EventArgs e)
        {
            Location = sWindowLocation;
            for (int i = 0; i < mStrings.Count; i++)
            {
                mListBox.Items.Add(mStrings[i]);
            }
            // The selected argument must be -1 or a valid index into the strings. When sorted, it
            // refers to the input order and is mapped to the item's sorted position: for input
            // {"b", "a"} with selected 0, "b" ends up at index 1.
            mListBox.SelectedIndex = (mSorted && mSelected >= 0) ? mListBox.Items.IndexOf(mStrings[mSelected]) : mSelected;
        }

        private void ChooseString_FormClosing(object sender, FormClosingEventArgs e)
        {
            sWindowLocation = this.Location;
            // This runs on every close, including Cancel, so Selected reflects the list box state
            // even when the dialog was cancelled. SelectedString stays empty when nothing is
            // selected.
            mSelected = mListBox.SelectedIndex;

            if (mListBox.SelectedIndex >= 0)
                mSelectedString = mListBox.Items[mListBox.SelectedIndex] as string;
        }

        private void mListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (mListBox.SelectedIndex < 0)
                return;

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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mGroupBox = new System.Windows.Forms.GroupBox();
            this.mListBox = new System.Windows.Forms.ListBox();
            this.mOKButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mGroupBox
            // 
            this.mGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mGroupBox.Controls.Add(this.mListBox);
            this.mGroupBox.Location = new System.Drawing.Point(12, 12);
            this.mGroupBox.Name = "mGroupBox";
            this.mGroupBox.Size = new System.Drawing.Size(251, 300);
            this.mGroupBox.TabIndex = 0;
            this.mGroupBox.TabStop = false;
            this.mGroupBox.Text = "grup-adi";
            // 
            // mListBox
            // 
            this.mListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mListBox.FormattingEnabled = true;
            this.mListBox.Location = new System.Drawing.Point(6, 19);
            this.mListBox.Name = "mListBox";
            this.mListBox.Size = new System.Drawing.Size(239, 264);
            this.mListBox.TabIndex = 0;
            this.mListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.mListBox_MouseDoubleClick);
            // 
            // mOKButton
            // 
            this.mOKButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mOKButton.Location = new System.Drawing.Point(269, 12);
            this.mOKButton.Name = "mOKButton";
            this.mOKButton.Size = new System.Drawing.Size(75, 23);
            this.mOKButton.TabIndex = 1;
            this.mOKButton.Text = "Ok";
            this.mOKButton.UseVisualStyleBackColor = true;
            this.mOKButton.Click += new System.EventHandler((a, b) =>
            {
                if (mListBox.SelectedIndex < 0)
                    return;

                DialogResult = DialogResult.OK;
                Close();
            });
            // 
            // mCancelButton
            // 
            this.mCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelButton.Location = new System.Drawing.Point(269, 41);
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.Size = new System.Drawing.Size(75, 23);
            this.mCancelButton.TabIndex = 1;
            this.mCancelButton.Text = "Cancel";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // ChooseString
            // 
            this.AcceptButton = this.mOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.ClientSize = new System.Drawing.Size(353, 323);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOKButton);
            this.Controls.Add(this.mGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseString";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChooseString_FormClosing);
            this.Load += new System.EventHandler(this.ChooseString_Load);
            this.mGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

       
    }
}
