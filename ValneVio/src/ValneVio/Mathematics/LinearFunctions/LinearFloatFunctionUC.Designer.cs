using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.Mathematics.LinearFunctions
{
    partial class LinearFloatFunctionUC
    {
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LinearFloatFunctionUC
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = StringTable.aft(614196999);
            this.Size = new Size(316, 220);
            this.Paint += new PaintEventHandler(OnControlPaint);
            this.MouseMove += new MouseEventHandler(OnControlMouseMove);
            this.MouseDoubleClick += new MouseEventHandler(OnControlMouseDoubleClick);
            this.MouseDown += new MouseEventHandler(OnControlMouseDown);
            this.Resize += new System.EventHandler(OnControlResize);
            this.MouseUp += new MouseEventHandler(OnControlMouseUp);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
