/*
 * A WinForms control for editing a LinearFunction with the mouse. It leaves hit testing, editing
 * and drawing to a LinearFunctionEditor that wraps the function. Drawing goes into an off screen
 * bitmap, which is rebuilt on every resize and copied to the screen in one call, and the
 * background is never painted. Mouse handlers pass events to the editor, repaint and raise
 * PointChanged. A drag begins when the editor reports dragging on a left press: the control then
 * captures the mouse, and moves are passed on only while it is captured.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.Laser
{
    public class LinearFunctionUC : UserControl
    {
        /// <summary>
        /// PointChanged is raised with null event arguments.
        /// </summary>
        EventHandler _pointChanged;
        /// <summary>
        /// Stays null until a resize with a non-zero size, and painting does nothing while it is
        /// null.
        /// </summary>
        Bitmap _bitmap;

        Color _backColor = Color.Black;
        LinearFunctionEditor _engine;
        bool _dragging = false;

        private System.ComponentModel.IContainer components = null;

        public LinearFunctionUC()
        {
            InitializeComponent();
        }

        public event EventHandler PointChanged
        {
            add { _pointChanged += value; }
            remove { _pointChanged -= value; }
        }

        /// <summary>
        /// Write only. The editor draws inside a rectangle inset by one pixel on each side. Setting
        /// null detaches the editor without calling Invalidate.
        /// </summary>
        public LinearFunction Function 
        {
            set
            {
                if(value == null)
                {
                    _engine = null;
                    return;
                }

                _engine = new LinearFunctionEditor(value);
                _engine.SetDrawArea(new Rectangle(1, 1, Width - 2, Height - 2));
                Invalidate();
            }
        }

        /// <summary>
        /// Returns 0 while no function is attached, and the setter is ignored in that case.
        /// </summary>
        public int SelectedPointX
        {
            get
            {
                if (_engine == null)
                    return 0;

                return _engine.SelectedPointX;
            }

            set { if (_engine != null) _engine.SelectedPointX = value; }
        }

        public int SelectedPointY
        {
            get
            {
                if (_engine == null)
                    return 0;

                return _engine.SelectedPointY;
            }

            set { if (_engine != null) _engine.SelectedPointY = value; }
        }

        //----------------------------------
        private void LinearFunctionUC_Paint(object sender, PaintEventArgs e)
        {
            if (_bitmap == null)
                return;

            Graphics graph = Graphics.FromImage(_bitmap);
            graph.Clear(_backColor);
            graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (_engine != null)
                _engine.Draw(graph);

            // The finished bitmap is copied in a single call, which is why background painting is
            // switched off.
            e.Graphics.DrawImage(_bitmap, 0, 0);
        }

        private void LinearFunctionUC_Resize(object sender, EventArgs e)
        {
            // A Bitmap cannot have a zero dimension, so a collapsed control drops its bitmap and
            // painting stops.
            if (Size.Width == 0 || Size.Height == 0)
            {
                _bitmap = null;
                return;
            }

            _bitmap = new Bitmap(Size.Width, Size.Height);

            if (_engine != null)
                _engine.SetDrawArea(new Rectangle(1, 1, Size.Width - 2, Size.Height - 2));

            Invalidate();
        }

        private void LinearFunctionUC_MouseDown(object sender, MouseEventArgs e)
        {
            if (_engine == null)
                return;

            if (e.Button == MouseButtons.Left)
            {
                // The editor reports whether a drag began; capturing the mouse keeps moves coming
                // even when the pointer leaves the control.
                _engine.LButtonDn(new Point(e.X, e.Y), out _dragging);
                if (_dragging)
                    Capture = true;
            }
            if (e.Button == MouseButtons.Right)
            {
                _engine.RButtonDn(new Point(e.X, e.Y));
                OnPointChanged();
            }
            Invalidate();
            OnPointChanged();
        }

        private void LinearFunctionUC_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves matter only during a drag, that is while the mouse is captured.
            if (_engine == null || !Capture)
                return;

            _engine.MouseMove(new Point(e.X, e.Y));
            Invalidate();
            OnPointChanged();
        }

        private void LinearFunctionUC_MouseUp(object sender, MouseEventArgs e)
        {
            if (_engine == null)
                return;

            _engine.MouseUp(new Point(e.X, e.Y));

            // Releasing capture ends the drag, so later moves are ignored until the next left
            // press.
            Capture = false;
            _dragging = false;
            OnPointChanged();
        }

        private void LinearFunctionUC_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_engine == null)
                return;

            _engine.LButtonDblClk(new Point(e.X, e.Y));
            Invalidate();
            OnPointChanged();
        }

        //---------------------------
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // do not paint background
        }

        void OnPointChanged()
        {
            // Handlers receive this control as sender and null instead of an EventArgs object.
            if (_pointChanged != null)
                _pointChanged(this, null);
        }

        //---------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: sets a default size of 316 by 220 and wires the paint, resize and mouse
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LinearFunctionUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "LinearFunctionUC";
            this.Size = new System.Drawing.Size(316, 220);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.LinearFunctionUC_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.LinearFunctionUC_MouseMove);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.LinearFunctionUC_MouseDoubleClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LinearFunctionUC_MouseDown);
            this.Resize += new System.EventHandler(this.LinearFunctionUC_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LinearFunctionUC_MouseUp);
            this.ResumeLayout(false);
        }
    }

}
