/*
 * Shows a float value with a strip of up and down arrows on its right, painted through an
 * off-screen bitmap. A left click on the number opens EditNumberForm to type a value, a left click
 * on the arrows steps it by ValueChange, the mouse wheel steps it while the pointer is over the
 * control, and a right click restores DefaultValue. Each of these raises ValueChanged; setting
 * Value in code raises nothing. Steps are wrapped when Cyclic is set and then passed to
 * MathUtils.PutToRange with the bounds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValneVio.Mathematics;


namespace ValneVio.GUIUtils
{
    public class ValueEditBox : UserControl
	{
        /// <summary>
        /// Carries the value at the time of the event. ValueChanged is a plain EventHandler, so
        /// listeners must cast the args to read it.
        /// </summary>
        public class VSEventArgs : EventArgs
        {
            private float _value = 0;

            public VSEventArgs() { }

            public VSEventArgs(float value) { _value = value; }

            public float Value { get { return _value; } set { _value = value; } }
        }

        private Color _backColor = Color.FromArgb(0, 0, 0);
        private Color _numColor = Color.FromArgb(255, 255, 255);
        private int _fontSize = 10;
        private int _archSize = 15;
        private float _min = 0;
        private float _max = 100;
        private float _val = 0;
        private float _valueChange = 0.1f;
        private float _def = 0;
        private int _numDecimalPlaces = 0;//number of decimal places
        private bool _cyclic = false;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Off-screen buffer sized to the control. It is null while the control is smaller than 20
        /// by 10, which makes Paint skip drawing.
        /// </summary>
        private Bitmap _bmp = null;
        /// <summary>
        /// Set by mouse movement over the control and cleared on leave; wheel messages change the
        /// value only while it is set.
        /// </summary>
        private bool _shiftOnFocus = false;
        private System.ComponentModel.IContainer components = null;


        public ValueEditBox()
        {
            InitializeComponent();
        }

        public Color BackgroundColor
        {
            set { _backColor = value; Invalidate(); }
            get { return _backColor; }
        }

        public float Min
        {
            set { _min = value; Invalidate(); }
            get { return _min; }
        }

        public float Max
        {
            set { _max = value; Invalidate(); }
            get { return _max; }
        }

        public float Value
        {
            set
            {
                // Checked against the current _min and _max only; changing Min or Max later does
                // not touch a stored value.
                MathUtils.PutToRange(ref value, _min, _max);
                _val = value;
                Invalidate();
            }
            get { return _val; }
        }

        public Color NumberColor
        {
            set { _numColor = value; Invalidate(); }
            get { return _numColor; }
        }

        public int FontSize
        {
            set { _fontSize = value; Invalidate(); }
            get { return _fontSize; }
        }

        public int ArrowsSize
        {
            set { _archSize = value; Invalidate(); }
            get { return _archSize; }
        }

        public float ValueChange
        {
            set { _valueChange = value; }
            get { return _valueChange; }
        }

        public int NumOfDecimalPlaces {
            set {
                MathUtils.PutToRange(ref value, 0, 100);
                _numDecimalPlaces = value;
                Invalidate();
            }
            get { return _numDecimalPlaces; }
        }

        /// <summary>
        /// The default is checked against the bounds when assigned, so set Min and Max first.
        /// </summary>
        public float DefaultValue {
            set
            {
                MathUtils.PutToRange(ref value, _min, _max);
                _def = value;
            }
            get { return _def; }
        }

        public bool Cyclic {
            set { _cyclic = value; }
            get { return _cyclic; }
        }

        private void ValueEditBox_Load(object a, EventArgs b)
        {
            // Creates the buffer at the initial size; Resize replaces it whenever the size
            // changes.
            _bmp = new Bitmap(this.Width, this.Height);
            Invalidate();
        }

        private void ValueEditBox_Resize(object a, EventArgs b)
        {
            if (this.Width < 20 || this.Height < 10)
            {
                _bmp = null;
                return;
            }

            _bmp = new Bitmap(this.Width, this.Height);
            Invalidate();
        }

        private void ValueEditBox_Paint(object a, PaintEventArgs b)
        {
            if (_bmp == null)
                return;

            // Each paint redraws the whole control into _bmp and then copies it with one
            // DrawImage, so a half-drawn frame never reaches the screen.
            var g = Graphics.FromImage(_bmp);
            g.Clear(_backColor);

            var p = new Pen(Color.FromArgb(0, 0, 0));
            g.DrawRectangle(p, 0, 0, _bmp.Width - 1, _bmp.Height - 1);




            // The number area is the control width minus the arrow strip, with text right-aligned
            // and centered vertically.
            var textRect = new RectangleF(1, 3, this.Width - _archSize, this.Height - 6);
            Brush b11 = new SolidBrush(_numColor);
            Font f11 = Utils.GetSafeFont(_fontSize);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Far;
            sf.LineAlignment = StringAlignment.Center;

            // Builds a fixed point format such as 0.00 for two decimal places.
            string format = "0.";
            for (int i = 0; i < _numDecimalPlaces; i++)
                format += "0";

			g.DrawString(_val.ToString(format), f11, b11, textRect, sf);



            
            // The arrow strip starts where the number area ends and is split by a line at half
            // height. The upper half holds the up triangle and the lower half the down triangle,
            // matching the halves MouseDown tests.
            Rectangle arching = new Rectangle((int)textRect.Width, 1, _archSize - 1, this.Height - 2);
            g.DrawRectangle(p, arching);
            Brush b1 = new SolidBrush(SystemColors.Control);
            g.FillRectangle(b1, arching);
            g.DrawLine(p, arching.X, arching.Y + this.Height / 2, arching.Right, arching.Y + this.Height / 2);

            Point p1 = new Point(arching.X + arching.Width / 4, arching.Y + 3 * (arching.Y + arching.Height / 2) / 4);
            Point p2 = new Point(arching.X + 3 * arching.Width / 4, arching.Y + 3 * (arching.Y + arching.Height / 2) / 4);
            Point p3 = new Point(arching.X + arching.Width / 2, arching.Y + arching.Height / 2 / 4);
            g.DrawLine(p, p1, p2);
            g.DrawLine(p, p2, p3);
            g.DrawLine(p, p3, p1);

            p1 = new Point(arching.X + arching.Width / 4, arching.Y + 5 * (arching.Y + arching.Height / 2) / 4);
            p2 = new Point(arching.X + 3 * arching.Width / 4, arching.Y + 5 * (arching.Y + arching.Height / 2) / 4);
            p3 = new Point(arching.X + arching.Width / 2, arching.Y + 7 * arching.Height / 2 / 4);
            g.DrawLine(p, p1, p2);
            g.DrawLine(p, p2, p3);
            g.DrawLine(p, p3, p1);

            b.Graphics.DrawImage(_bmp, 0, 0);
        }

        /// <summary>
        /// Left empty so the background is not erased before the bitmap is drawn, which avoids
        /// flicker since Paint covers the whole area.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // do not paint the background
        }

        private void ValueEditBox_MouseDown(object a, MouseEventArgs b)
        {
            if (b.Button == MouseButtons.Left)
            {
                // Clicks left of the arrow strip open the typing dialog, centered horizontally on
                // the click. Clicks on the strip step up in its top half and down in its bottom
                // half.
                if (b.X < this.Width - _archSize)
                {
                    EditNumberForm enf = new EditNumberForm(_val);
                    Point p = this.PointToScreen(new Point(b.X, b.Y));
                    enf.Location = new Point(p.X - enf.Width / 2, p.Y);
                    if (enf.ShowDialog() == DialogResult.OK)
                    {
                        _val = enf.Value;
                        MathUtils.PutToRange(ref _val, _min, _max);
                        Invalidate();
                        RaiseEvent();
                    }
                }
                else
                {
                    float factor = FactorByKeys(_valueChange);
                    if (b.Y < this.Height / 2)
                        _val += factor;
                    else
                        _val -= factor;
                    // Wrapping happens before the event so listeners see the final value.
                    CyclicWorkaround();
                    RaiseEvent();
                    Invalidate();
                }
            }

            if (b.Button == MouseButtons.Right) {
                // Raises ValueChanged even when the value already equals the default.
                _val = _def;
                Invalidate();
                RaiseEvent();
            }
        }

        private void ValueEditBox_MouseMove(object a, MouseEventArgs b)
        {
            //for the mouse wheel
            Focus();
            // Focus is taken on mouse movement so wheel messages reach this control, and the flag
            // then lets WndProc act on them.
            _shiftOnFocus = true;
        }

        private void ValueEditBox_MouseLeave(object sender, EventArgs e) {
            _shiftOnFocus = false;
        }

        //override winproc to handle mouse scroll wheel events
        protected override void WndProc(ref Message m)
        {
            const int WM_MOUSEWHEEL = 0x020A;
            if (m.Msg == WM_MOUSEWHEEL && _shiftOnFocus)
            {
                // The wheel distance is the signed high word of WParam, at 120 per notch. One
                // notch up gives delta 1 and one down gives -1, and partial turns under 120
                // truncate to 0.
                short delta = (short) ((long) m.WParam >> 16 & 0xffff);
                delta = (short) (delta / 120);
                float factor = FactorByKeys(_valueChange);
                if (delta > 0) {
                    _val += (delta * factor);
                }
                else {
                    _val += (delta * factor);
                }

                CyclicWorkaround();
                RaiseEvent();
                Invalidate();
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Shift alone divides the step by 10 and Control alone by 100, so a step of 0.1 becomes
        /// 0.01 or 0.001. The comparison is exact, so Shift and Control held together leave the
        /// full step.
        /// </summary>
        private float FactorByKeys(float factor) {
            float res = _valueChange;
            if (ModifierKeys == Keys.Shift) {
                res /= 10f;
            }

            if (ModifierKeys == Keys.Control) {
                res /= 100f;
            }

            return res;
        }

        private void RaiseEvent()
        {
            VSEventArgs e = new VSEventArgs(_val);
            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

        /// <summary>
        /// Wraps the value into the range by removing whole multiples of max - min. With min 0 and
        /// max 360, 370 becomes 10, -5 becomes 355, and 360 becomes 0. Without Cyclic the value
        /// only goes to PutToRange.
        /// </summary>
        private void CyclicWorkaround()
        {
            if (_cyclic)
            {
                _val -= _min;
                float delta = _max - _min;
                float mod = _val / delta;
                _val -= ((int)mod) * delta;
                if (_val < 0)
                    _val += delta;

                _val += _min;
            }

            //always cut the value in the end
            MathUtils.PutToRange(ref _val, _min, _max);
        }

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
            this.SuspendLayout();
            // 
            // ValueEditBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "ValueEditBox";
			this.Size = new Size(150, 35);
            this.Load += ValueEditBox_Load;
            this.MouseDown += ValueEditBox_MouseDown;
            this.MouseMove += ValueEditBox_MouseMove;
            this.Resize += ValueEditBox_Resize;
            this.Paint += ValueEditBox_Paint;
            this.MouseLeave += ValueEditBox_MouseLeave;
            this.ResumeLayout(false);
        }
    }
}
