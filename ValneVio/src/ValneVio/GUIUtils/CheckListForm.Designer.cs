namespace ValneVio.GUIUtils
{
    partial class CheckListForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.groupBoxOfListBox = new System.Windows.Forms.GroupBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBoxOfListBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkedListBox
            // 
            this.checkedListBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.checkedListBox.FormattingEnabled = true;
            this.checkedListBox.Location = new System.Drawing.Point(12, 19);
            this.checkedListBox.Name = "checkedListBox";
            this.checkedListBox.Size = new System.Drawing.Size(275, 244);
            this.checkedListBox.TabIndex = 0;
            // 
            // groupBoxOfListBox
            // 
            this.groupBoxOfListBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBoxOfListBox.Controls.Add(this.checkedListBox);
            this.groupBoxOfListBox.Location = new System.Drawing.Point(12, 12);
            this.groupBoxOfListBox.Name = "groupBoxOfListBox";
            this.groupBoxOfListBox.Size = new System.Drawing.Size(303, 278);
            this.groupBoxOfListBox.TabIndex = 1;
            this.groupBoxOfListBox.TabStop = false;
            this.groupBoxOfListBox.Text = "Items";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonOK.Location = new System.Drawing.Point(240, 296);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // CheckListForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(327, 326);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBoxOfListBox);
            this.Name = "CheckListForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form";
            this.Load += new System.EventHandler(this.CheckListForm_Load);
            this.groupBoxOfListBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.CheckedListBox checkedListBox;
        private System.Windows.Forms.GroupBox groupBoxOfListBox;
        private System.Windows.Forms.Button buttonOK;
    }
}
