/*
 * A control that shows a Position from 0 to 1 as a vertical line inside a bordered box, and lets
 * the user set it by clicking or dragging. Mouse down starts a drag and captures the mouse, moves
 * update Position from the pointer's x while dragging, and mouse up ends the drag. Painting goes
 * into a bitmap the size of the control, re-created on each non-zero Resize, which is then copied
 * to the screen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ValneVio.Mathematics;

namespace ValneVio.GUIUtils
{
    public class LineScrollBar : UserControl
    {
        
        /// <summary>
        /// Backing delegate for PositionChanged; it is raised only by mouse input, with null event
        /// args, and never by the Position setter.
        /// </summary>
        private EventHandler PositionChangedReceiver;
        float _position;
        Color _backgroundColor = Color.White, _lineColor = Color.Red;

        enum DragState
        {
            None,
            MouseDragging
        }
        DragState mouseState;
        private Bitmap _bitmap;
        private IContainer components;

        public LineScrollBar()
        {
            InitializeComponent();
            if (Size.Width != 0 && Size.Height != 0)
                _bitmap = new Bitmap(Size.Width, Size.Height);
        }

        public float Position
        {
            get { return _position; }
            set
            {
                _position = value; MathUtils.PutToRange(ref _position, 0, 1); Invalidate();
            }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value;  this.Invalidate(); }
        }

        public Color LineColor
        {
            get { return _lineColor; }
            set { _lineColor = value; this.Invalidate(); }
        }


        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Make sure not to paint background twice
        }


        private void LineScrollBar_MouseDown(object sender, MouseEventArgs e)
        {
            mouseState = DragState.MouseDragging;
            // Capture keeps move and up events arriving after the pointer leaves the control, so a
            // drag past an edge still updates and ends cleanly.
            Capture = true;
            UpdateByMouseMove(e.X);
            Invalidate();
        }

        private void LineScrollBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseState == DragState.MouseDragging)
            {
                UpdateByMouseMove(e.X);
                Invalidate();
            }
        }

        private void LineScrollBar_MouseUp(object sender, MouseEventArgs e)
        {
            Capture = false;
            mouseState = DragState.None;
        }


        private void UpdateByMouseMove(int x)
        {
            // Example: x 75 on a 150-wide bitmap gives 0.5. Needs the bitmap, which exists only
            // at a non-zero size, from construction or a Resize.
            _position = (float)x / _bitmap.Width;
            MathUtils.PutToRange(ref _position, 0, 1);
            if (PositionChangedReceiver != null)
                PositionChangedReceiver(this, null);
        }

        public event EventHandler PositionChanged
        {
            add { PositionChangedReceiver += value; }
            remove { PositionChangedReceiver -= value; }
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
        /// The line's x is 1 + position*(width-3), so on a 150-wide bitmap it runs from 1 to 148,
        /// inside the one-pixel border at 0 and 149.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PinControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PinControl";
            this.Size = new System.Drawing.Size(150, 33);
            this.Paint += new PaintEventHandler((a,b) =>
            {
                if (_bitmap == null)
                    return;

                var myGraph = Graphics.FromImage(_bitmap);
                myGraph.SmoothingMode = SmoothingMode.AntiAlias;

                myGraph.Clear(_backgroundColor);

                //Draw Line
                int x = 1 + (int)(_position * (_bitmap.Width - 3));
                var lineColorPen = new Pen(_lineColor);
                myGraph.DrawLine(lineColorPen, x, 0, x, _bitmap.Height);

                //Draw Border
                Pen borderPen = new Pen(Color.Black);
                myGraph.DrawRectangle(borderPen, 0, 0, _bitmap.Width - 1, _bitmap.Height - 1);

                b.Graphics.DrawImage(_bitmap, 0, 0);
            });

            this.MouseMove += new System.Windows.Forms.MouseEventHandler(LineScrollBar_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(LineScrollBar_MouseDown);
            this.Resize += new EventHandler((a,b) =>
            {
                if (Size.Width == 0 || Size.Height == 0)
                    return;
                _bitmap = new Bitmap(Size.Width, Size.Height);
            });
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(LineScrollBar_MouseUp);

            this.ResumeLayout(false);
        }
    }
}
