/*
 * A UserControl base class for double-buffered drawing. Subclasses override PaintBitmap to draw
 * into an offscreen bitmap, and the Paint handler then copies that bitmap to the screen in a
 * single DrawImage call. The bitmap and its Graphics are recreated at the control's size on every
 * resize, with a minimum of 10x10. Background erasing is suppressed because the copy covers the
 * whole client area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class CustomDrawControl : UserControl
    {
        private Bitmap memBitmap;            // For memory image
        Graphics memGraph;
        private System.ComponentModel.IContainer components;

        public CustomDrawControl()
        {
            // A 10x10 placeholder means memBitmap and memGraph are never null before the first
            // resize.
            memBitmap = new Bitmap(10, 10);
            memGraph = Graphics.FromImage(memBitmap);

            InitializeComponent();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // Calling OnResize here replaces the placeholder with a bitmap at the control's real
            // size.
            OnResize(e);   // Make new bitmap
            base.OnLoad(e);
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);

            int cx = this.Width;
            int cy = this.Height;

            // The size is clamped so a zero-size control still gets a valid bitmap: a 0x0 control
            // gets a 10x10 bitmap.
            if (cx < 10)
                cx = 10;
            if (cy < 10)
                cy = 10;

            // The old bitmap and Graphics are disposed before both are replaced, so memGraph
            // always draws into the current memBitmap.
            memBitmap.Dispose();
            memGraph.Dispose();

            memBitmap = new Bitmap(cx, cy);
            memGraph = Graphics.FromImage(memBitmap);

            //Need to repaint
            this.Invalidate();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CustomDrawControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CustomDrawControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CustomDrawControl_Paint);
            this.ResumeLayout(false);

        }

        private void CustomDrawControl_Paint(object sender, PaintEventArgs e)
        {
            // Perform all painting onto the memGraph graphics object
            PaintBitmap(memGraph, memBitmap);

            // Blit memBitmap to video display
            e.Graphics.DrawImage(memBitmap, 0, 0);
        }

        /// <summary>
        /// The same bitmap is passed on every paint, and it keeps its previous contents unless the
        /// override clears it.
        /// </summary>
        protected virtual void PaintBitmap(Graphics memGr, Bitmap bitmap)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
