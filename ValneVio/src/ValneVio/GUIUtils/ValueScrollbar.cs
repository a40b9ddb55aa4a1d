/*
 * An integer slider control that draws itself into an off-screen bitmap and copies that bitmap to
 * the screen. The bitmap is rebuilt at each resize to match the control. A left press starts a
 * drag, and the horizontal mouse position is mapped to a value and reported through ValueChanged
 * on the press and on every move until release. A right press restores the default. Paint, the
 * mouse handlers and the value mapping share the bitmap, the drag state and the current value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ValneVio.Mathematics;


namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Horizontal slider for integers with a knob that shows the value and a text centred behind
    /// it.
    /// </summary>
    public class ValueScrollbar : UserControl
	{
	    /// <summary>
	    /// ValueChanged is declared as a plain EventHandler, so handlers must cast the arguments to
	    /// this type to read the value at the time of raising.
	    /// </summary>
	    public class VSEventArgs : EventArgs
        {
            private int _val = 0;

            public VSEventArgs() { }

            public VSEventArgs(int value) { _val = value; }

            public int Value { get { return _val; } set { _val = value; } }
        }

    /// <summary>
    /// progress is SELECTED_INNER from a left press until any release; moves change the value only
    /// in that state.
    /// </summary>
    public enum DragState {IDLE, SELECTED_INNER, SELECTED_OUTER}

    public event EventHandler ValueChanged;

    private Color _backColor = Color.Blue;
    private Color _hBarColor = Color.Black;
    private Color _iFrameColor = Color.Black;
    private Color _iFillColor = Color.LightBlue;
    private Color _fontColor = Color.FromArgb(0, 128, 255);
    private Color _numColor = Color.White;
    private int _fontSize = 8;
    private string _bgText = string.Empty;
    private int _val = 0;
    private int _min = 0;
    private int _max = 100;
    private int _def = 0;
    private int _sliderSize = 30;
    /// <summary>
    /// Sized to the control, or null below 5 by 5, in which case Paint draws nothing and
    /// GetValueFromMouse throws.
    /// </summary>
    private Bitmap _bmp = null;

    private IContainer components = null;

    /// <summary>
    /// Starts as IDLE, the first enum member.
    /// </summary>
    private DragState progress;

    public ValueScrollbar() {
		    InitializeComponent();
    }

    public int Value
    {
        // Setting Value neither clamps nor raises ValueChanged.
        set { _val = value; Invalidate(); }
        get { return _val; }
    }

    public int LowRange
    {
        set { _min = value; Invalidate(); }
        get { return _min; }
    }

    public int HighRange
    {
        set { _max = value; Invalidate(); }
        get { return _max; }
    }

    public int DefaultValue
    {
        set { _def = value; Invalidate(); }
        get { return _def; }
    }

    public int SliderSize
    {
        set { _sliderSize = value; Invalidate(); }
        get { return _sliderSize; }
    }

    public Color BackgroundColor
    {
        set { _backColor = value; Invalidate(); }
        get { return _backColor; }
    }

    public Color OuterRectOutColor
    {
        set { _hBarColor = value; Invalidate(); }
        get { return _hBarColor; }
    }

    public Color InnerRectOutColor
    {
        set { _iFrameColor = value; Invalidate(); }
        get { return _iFrameColor; }
    }

    public Color InnerRectFillColor
    {
        set { _iFillColor = value; Invalidate(); }
        get { return _iFillColor; }
    }

    public Color TextColor
    {
        set { _numColor = value; Invalidate(); }
        get { return _numColor; }
    }

    public int TextSize
    {
        set { _fontSize = value; Invalidate(); }
        get { return _fontSize; }
    }

    public string BackgroundText
    {
        set { _bgText = value; Invalidate(); }
        get { return _bgText; }
    }

    public Color BackgroundTextColor
    {
        set { _fontColor = value; Invalidate(); }
        get { return _fontColor; }
    }



    private void ValueScrollbar_Paint(object a, PaintEventArgs b)
    {
        if (_bmp == null)
            return;

        // Everything is drawn into the bitmap and copied in one call at the end, which together
        // with the empty OnPaintBackground avoids flicker.
        Graphics g = Graphics.FromImage(_bmp);

        //draw the background
        Brush b2 = new SolidBrush(_backColor);
        // Fills inside the one-pixel border, which the frame then draws over.
        g.FillRectangle(b2, 1, 1, _bmp.Width - 2, _bmp.Height - 2);

        //draw the outer frame
        Pen p1 = new Pen(_hBarColor);
        Rectangle outFrame = new Rectangle(0, 0, _bmp.Width - 1, _bmp.Height - 1);
        g.DrawRectangle(p1, outFrame);

        //draw background text
        Brush b3 = new SolidBrush(_fontColor);
        Font f11 = Utils.GetSafeFont(_fontSize);
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        sf.LineAlignment = StringAlignment.Center;
        // The background text is drawn before the knob, so the knob hides it where they overlap.
        g.DrawString(_bgText, f11, b3, outFrame, sf);

        //draw inner frame rectangle
        int innerPos = 0;
        if (_max > _min)
        {
            // Knob offset scales from 0 to the width less the knob and margins; with width 206,
            // knob 30, range 0 to 100 and value 50 it is 86.
            innerPos =
                (int) ((float) (_val - _min)/(_max - _min)*(_bmp.Width - 4 - _sliderSize));
        }
        else
        {
            // An empty or inverted range centres the knob.
            innerPos = (_bmp.Width - 4 - _sliderSize) / 2;
        }
        Pen p2 = new Pen(_iFrameColor);
        // The outline starts 2 pixels in, so at the largest offset its right edge is 2 pixels from
        // the border: width 206 and knob 30 give offset 172 and an outline from 174 to 204.
        g.DrawRectangle(p2, 2 + innerPos, 2, _sliderSize, _bmp.Height - 5);

        //draw inner fill rectangle
        Brush b1 = new SolidBrush(_iFillColor);
        // The fill sits one pixel inside the outline, and the value is centred in it with the same
        // centring format.
        Rectangle innerFrame = new Rectangle(3 + innerPos, 3, _sliderSize - 2, _bmp.Height - 7);
        g.FillRectangle(b1, innerFrame);

        //draw the value inside the inner rect
        Brush b4 = new SolidBrush(_numColor);
        g.DrawString(_val.ToString(), f11, b4, innerFrame, sf);

        b.Graphics.DrawImage(_bmp, 0, 0);
    }

    private void ValueScrollbar_Resize(object a, EventArgs b)
    {
        if (this.Size.Width < 5 || this.Size.Height < 5)
        {
            _bmp = null;
            return;
        }

        // The bitmap matches the control size so Paint can copy it at 0,0.
        _bmp = new Bitmap(this.Size.Width, this.Size.Height);
        Invalidate();
    }

    private void ValueScrollbar_MouseDown(object a, MouseEventArgs b)
    {
        if (b.Button == MouseButtons.Left)
        {
            progress = DragState.SELECTED_INNER;
            // Capturing the mouse keeps moves and the release arriving while the drag leaves the
            // control.
            Capture = true;
            // The value is set at the press itself, so a click jumps the knob to the clicked point
            // before any drag.
            GetValueFromMouse(b.X);
            VerifyCallback();
            Invalidate();
        }

        if (b.Button == MouseButtons.Right)
        {
            // DefaultValue is applied as stored, without clamping to LowRange and HighRange.
            _val = _def;
            VerifyCallback();
            Invalidate();
        }
    }

    private void ValueScrollbar_MouseMove(object a, MouseEventArgs b)
    {
        // ValueChanged fires on every move while dragging, even if the mapped value is unchanged.
        if (progress == DragState.SELECTED_INNER) {
            GetValueFromMouse(b.X);
            Invalidate(false);
            VerifyCallback();
        }
    }

    private void ValueScrollbar_MouseUp(object a, MouseEventArgs b)
    {
        // Any button release ends the drag, including a right release.
        Capture = false;
        progress = DragState.IDLE;
    }

    /// <summary>
    /// Unlike the knob drawing, this maps over the whole width: x 103 of 206 gives 50 for range 0
    /// to 100.
    /// </summary>
    private void GetValueFromMouse(int mousePosition)
    {
        // Throws when the control was resized below 5 by 5 and has no bitmap.
        if (_bmp == null)
            throw new NullReferenceException();

        int v = 0;
        if (_max > _min)
        {
            // The cast truncates toward zero, so a captured mouse at x -20 of 206 gives -9 for
            // range 0 to 100 before clamping lifts it to 0.
            v = _min + (int)((float)mousePosition / _bmp.Width * (_max - _min));
        }
        else
        {
            v = _min;
        }

        // Clamped because the mouse can be outside the control while captured.
        MathUtils.PutToRange(ref v, _min, _max);

        _val = v;
    }

    private void VerifyCallback()
    {
        VSEventArgs e = new VSEventArgs(_val);
        // With no subscribers, nothing is raised.
        if (ValueChanged != null)
        {
            ValueChanged(this, e);
        }
    }

    /// <summary>
    /// Left empty so the background is not painted under the bitmap.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs pevent) {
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
    /// The direct call to the Resize handler at the end creates the bitmap at the default 206 by
    /// 45, so the first Paint has something to draw without waiting for a resize.
    /// </summary>
    private void InitializeComponent()  {
			this.SuspendLayout();
			// 
			// ValueScrollbar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Name = "ValueScrollbar";
			this.Size = new System.Drawing.Size(206, 45);
			this.Load += new System.EventHandler((a, b) => {  });
            this.MouseDown += ValueScrollbar_MouseDown;
            this.MouseMove += ValueScrollbar_MouseMove;
            this.Resize += ValueScrollbar_Resize;
            this.Paint += ValueScrollbar_Paint;
            this.MouseUp += ValueScrollbar_MouseUp;
            ValueScrollbar_Resize(this, EventArgs.Empty);
            this.ResumeLayout(false);

		}
	}
}
