/*
 * Provides a two-axis integer value picker: a plot area where a cross marks Position, a vertical
 * scrollbar strip on the right, a horizontal strip along the bottom, step buttons at their ends
 * and a reset button in the corner where they meet. Mouse down decides what the press has caught
 * (a button, a strip or the plot). Mouse move keeps updating the value while something is caught,
 * and mouse up releases it and stops the hold-to-repeat timer. Arrow keys, a context menu and a
 * copy buffer shared by every instance are further ways to set the value. Every user-driven change
 * ends in ResetPositionValue, which repaints and raises PositionChanged. The Y axis is drawn
 * flipped, so larger Y values sit higher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using ValneVio.Mathematics;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// PositionUserControl.
    /// </summary>
    public partial class PositionUC : CustomDrawControl
    {
        /// <summary>
        /// Backing delegate for PositionChanged; it is invoked only from ResetPositionValue, with
        /// null EventArgs.
        /// </summary>
        private EventHandler positionChange;
        [System.ComponentModel.Category("Value")]
        public event EventHandler PositionChanged
        {
            add { positionChange += value; }
            remove { positionChange -= value; }
        }

        /// <summary>
        /// Each appearance setter in this group calls Invalidate only while Utils.IsInDesignMode
        /// holds, so at run time a change shows at the control's next repaint.
        /// </summary>
        Color backgrColor = System.Drawing.SystemColors.Control;
        [System.ComponentModel.Category("Custom Appearance")]
        public Color BackgrColor
        {
            get { return backgrColor; }
            set
            { backgrColor = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        SolidBrush scrollbarBackgr = new SolidBrush(System.Drawing.SystemColors.ControlDark);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color ScrollbarBackgrColor
        { get { return scrollbarBackgr.Color; } set { scrollbarBackgr.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        SolidBrush scrollbarButtonBackgr = new SolidBrush(System.Drawing.SystemColors.ControlDarkDark);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color ScrollbarButtonColor
        { get { return scrollbarButtonBackgr.Color; } set { scrollbarButtonBackgr.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        SolidBrush centerButtonBackgr = new SolidBrush(System.Drawing.SystemColors.ControlLight);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color CenterButtonColor
        { get { return centerButtonBackgr.Color; } set { centerButtonBackgr.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        Pen buttonsOutline = new Pen(Color.Black);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color ButtonsOutlineColor
        { get { return buttonsOutline.Color; } set { buttonsOutline.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        Pen borderPen = new Pen(Color.Black);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color BorderPenColor
        { get { return borderPen.Color; } set { borderPen.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        Pen crossPen = new Pen(Color.Black);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color CrossColor
        { get { return crossPen.Color; } set { crossPen.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        Pen backgrCirclePen = new Pen(System.Drawing.SystemColors.ControlLight);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color CircleColor
        { get { return backgrCirclePen.Color; } set { backgrCirclePen.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        bool drawBackgrCircle = true;
        [System.ComponentModel.Category("Custom Appearance")]
        public bool DrawBackgrCircle
        {
            get { return drawBackgrCircle; }
            set { drawBackgrCircle = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        /// <summary>
        /// Sets the thickness of both strips and the side of every button square; the track math
        /// divides by Width - 3 * scrollbarsWidth and Height - 3 * scrollbarsWidth, so the control
        /// must be larger than three strip widths.
        /// </summary>
        int scrollbarsWidth = 10;
        [System.ComponentModel.Category("Custom Appearance")]
        public int ScrollbarsWidth
        {
            get { return scrollbarsWidth; }
            set { scrollbarsWidth = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        bool drawPositionText = true;
        [System.ComponentModel.Category("Custom Appearance")]
        public bool DrawPositionText
        {
            get { return drawPositionText; }
            set { drawPositionText = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        string descriptionText = string.Empty;
        [System.ComponentModel.Category("Custom Appearance")]
        public string DescriptionText
        {
            get { return descriptionText; }
            set { descriptionText = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        Font positinTextFnt = Utils.GetSafeFont((float)8);
        [System.ComponentModel.Category("Custom Appearance")]
        public Font PositionTextFont
        {
            get { return positinTextFnt; }
            set { positinTextFnt = value; if (Utils.IsInDesignMode) Invalidate(); }
        }

        SolidBrush positinTextColor = new SolidBrush(System.Drawing.SystemColors.ControlDark);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color PositionTextColor
        { get { return positinTextColor.Color; } set { positinTextColor.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }

        Pen scrollbarTickColor = new Pen(Color.Black);
        [System.ComponentModel.Category("Custom Appearance")]
        public Color ScrollbarTickColor
        { get { return scrollbarTickColor.Color; } set { scrollbarTickColor.Color = value; if (Utils.IsInDesignMode) Invalidate(); } }




        /// <summary>
        /// The default range is the span of short, -32768..32767, giving RangeLength 65535; every
        /// mapping divides by RangeLength, so RangeHigh must differ from RangeLow.
        /// </summary>
        int rangeLow = (int)short.MinValue;
        [System.ComponentModel.Category("Value")]
        public int RangeLow
        { get { return rangeLow; } set { rangeLow = value; Invalidate(); } }

        int rangeHigh = (int)short.MaxValue;
        [System.ComponentModel.Category("Value")]
        public int RangeHigh
        { get { return rangeHigh; } set { rangeHigh = value; Invalidate(); } }

        /// <summary>
        /// Setting Position from code repaints but neither raises PositionChanged nor passes the
        /// value through PutToRange.
        /// </summary>
        Point position = new Point(0, 0);
        [System.ComponentModel.Category("Value")]
        public Point Position
        { get { return position; } set { position = value; Invalidate(); } }

        /// <summary>
        /// Target of the corner button, the Center menu item and a right click when the context
        /// menu is off.
        /// </summary>
        Point positionDefault = new Point(0, 0);
        [System.ComponentModel.Category("Value")]
        public Point DefaultPosition
        { get { return positionDefault; } set { positionDefault = value; Invalidate(); } }


        /// <summary>
        /// Drawn unscaled at (1,1) inside the border; GetRecommendedBackgroundSize gives the size
        /// that exactly covers the plot area. The setter does not repaint.
        /// </summary>
        Bitmap backgrBitmap = null;
        [System.ComponentModel.Category("Functionality")]
        public Bitmap BackgrBitmap
        {
            get { return backgrBitmap; }
            set { backgrBitmap = value; }
        }

        bool catchFocusWhenMouseMove = false;
        [System.ComponentModel.Category("Functionality")]
        public bool CatchFocusWhenMouseMove
        {
            get { return catchFocusWhenMouseMove; }
            set { catchFocusWhenMouseMove = value; }
        }

        bool useContextMenu = false;
        [System.ComponentModel.Category("Functionality")]
        public bool UseContextMenu
        {
            get { return useContextMenu; }
            set { useContextMenu = value; }
        }

        /// <summary>
        /// Records what the current press grabbed; PositionUCMouseMove does nothing while it is
        /// NONE.
        /// </summary>
        PositionArea mouseCaught;
        /// <summary>
        /// Step action the timer runs while a step button is held; null when no step button is
        /// held.
        /// </summary>
        ValneVio.SystemUtils.MiscSystemUtils.DVoid buttonDelegate;
        /// <summary>
        /// Amount the step actions add or subtract; buttonClickTimer_Tick recomputes it before each
        /// step.
        /// </summary>
        int buttonstep = 1;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer buttonClickTimer;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem changeCenterToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem copyTolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem typeToolStripMenuItem;


        public PositionUC()
        {
            InitializeComponent();
            InitLanguage();
        }

        /// <summary>
        /// Static, so a value copied in one PositionUC can be pasted into any other in the same
        /// process; null means nothing has been copied yet.
        /// </summary>
        static Point? internalCopyBuffer = null;

        public Size GetRecommendedBackgroundSize()
        {
            // Plot area minus the border: for example, Width 110, Height 80 and scrollbarsWidth 10
            // give 99 x 69.
            return new Size(this.Width - scrollbarsWidth - 1, this.Height - scrollbarsWidth - 1);
        }

        protected override void PaintBitmap(Graphics memGr, Bitmap bitmap)
        {
            int w, h;

            // The background goes first so that the strips, circle, text, cross and border are
            // painted over it.
            if (backgrBitmap != null)
                memGr.DrawImage
                (
                    (Image)backgrBitmap,
                    1,
                    1
                );
            else
                memGr.Clear(backgrColor);

            //scrollbars
            memGr.FillRectangle(scrollbarBackgr, bitmap.Width - scrollbarsWidth, 0, scrollbarsWidth, bitmap.Height);
            // The bottom strip covers the full width and overlaps the right strip in the corner;
            // the buttons drawn next sit on top of both.
            memGr.FillRectangle(scrollbarBackgr, 0, bitmap.Height - scrollbarsWidth, bitmap.Width, scrollbarsWidth);

            //scrollbar buttons

            Rectangle r = this.topScrollbarButtonVRect();
            memGr.FillRectangle(scrollbarButtonBackgr, r);
            memGr.DrawRectangle(buttonsOutline, r);

            r = this.bottomScrollbarButtonVRect();
            memGr.FillRectangle(scrollbarButtonBackgr, r);
            memGr.DrawRectangle(buttonsOutline, r);

            r = this.leftScrollbarButtonHRect();
            memGr.FillRectangle(scrollbarButtonBackgr, r);
            memGr.DrawRectangle(buttonsOutline, r);

            r = this.rightScrollbarButtonHRect();
            memGr.FillRectangle(scrollbarButtonBackgr, r);
            memGr.DrawRectangle(buttonsOutline, r);


            r = this.centerButtonRect();
            memGr.FillRectangle(centerButtonBackgr, r);
            memGr.DrawRectangle(buttonsOutline, r);

            if (drawBackgrCircle)
            {
                // p and p2 are the pixel corners for the values a quarter and three quarters of
                // the way through the range on both axes. Y is flipped here and flipped back
                // inside RealtoVirtualCoords, so p is the top-left corner. With the default range
                // these values are -16385 and 16383, and the ellipse spans the middle half of the
                // plot.
                Point p = RealtoVirtualCoords(new Point(rangeLow + this.RangeLength() / 4, VirtualToRealYCoord(rangeLow + this.RangeLength() / 4)));
                Point p2 = RealtoVirtualCoords(new Point(rangeLow + 3 * this.RangeLength() / 4, VirtualToRealYCoord(rangeLow + 3 * this.RangeLength() / 4)));
                memGr.DrawEllipse(backgrCirclePen, p.X, p.Y, p2.X - p.X, p2.Y - p.Y);
            }

            //Central text
            if (drawPositionText)
            {
                StringBuilder sb = new StringBuilder();
                // The optional description takes the first line and "X, Y" the next, so an empty
                // description leaves only the coordinates.
                if (!string.IsNullOrEmpty(descriptionText))
                    sb.AppendLine(descriptionText);
                sb.AppendLine(position.X.ToString() + ", " + position.Y.ToString());

                // Same rectangle as the recommended background size, offset one pixel for the
                // border, so the text centres on the plot area.
                RectangleF tRect = new RectangleF(1, 1, this.Width - scrollbarsWidth - 1, this.Height - scrollbarsWidth - 1);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                memGr.DrawString(sb.ToString(), positinTextFnt, positinTextColor, tRect, sf);
            }

            // Each track runs between its two step buttons, from scrollbarsWidth to Width - 2 *
            // scrollbarsWidth, a length of Width - 3 * scrollbarsWidth. For example, Width 110,
            // scrollbarsWidth 10 and X 0 in the default range give 10 + 32768 * 80 / 65535 = 50.
            w = scrollbarsWidth + ((this.position.X - this.rangeLow) * (this.Width - 3 * scrollbarsWidth) / this.RangeLength());
            // The flipped Y makes larger values land nearer the top of the right strip.
            h = scrollbarsWidth + ((VirtualToRealYCoord(this.position.Y) - this.rangeLow) * (this.Height - 3 * scrollbarsWidth) / this.RangeLength());
            memGr.DrawLine(scrollbarTickColor, w, this.Height - scrollbarsWidth, w, this.Height);
            memGr.DrawLine(scrollbarTickColor, this.Width - scrollbarsWidth, h, this.Width, h);

            // The cross spans the plot area through the pixel that RealtoVirtualCoords gives for
            // Position.
            Point p3 = RealtoVirtualCoords(position);
            memGr.DrawLine(crossPen, 1, p3.Y, this.Width - scrollbarsWidth - 1, p3.Y);
            memGr.DrawLine(crossPen, p3.X, 1, p3.X, this.Height - scrollbarsWidth - 1);

            // Drawn last so nothing covers the border.
            memGr.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
        }

        /// <summary>
        /// Wired to MouseDown despite its name. The button check must come before the strip tests
        /// because every button square lies inside a strip; the corner button lies inside both.
        /// </summary>
        private void PositionUCMouseClicked(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (useContextMenu == false)
                {
                    ResetPositionValue(positionDefault);
                }
                else
                {
                    // Paste is offered only after something has been copied.
                    pasteToolStripMenuItem.Enabled = (internalCopyBuffer != null);
                    contextMenuStrip1.Show(this.PointToScreen(new Point(e.X, e.Y)));
                }
            }
            else if (ClickedButtonInvoke(e.X, e.Y))
            {
                buttonClickTimer.Enabled = true; // to keep scrolling if button is held down
                Invalidate();
            }
            //scrollbars
            else if (e.X > this.Width - scrollbarsWidth)
            {
                this.mouseCaught = PositionArea.VERTICALSCROLLBARCAUGHT;
                // Running the move handler at once applies the press point without waiting for
                // motion.
                PositionUCMouseMove(sender, e);
            }
            else if (e.Y > this.Height - scrollbarsWidth)
            {
                this.mouseCaught = PositionArea.HORIZONTALSCROLLBARCAUGHT;
                PositionUCMouseMove(sender, e);
            }
            //background position
            else
            {
                this.mouseCaught = PositionArea.VIRTUALBACKGROUNDCAUGHT;
                PositionUCMouseMove(sender, e);
            }
        }

        /// <summary>
        /// Once a strip is caught, only its axis changes, and dragging past the strip keeps
        /// updating until mouse up.
        /// </summary>
        private void PositionUCMouseMove(object sender, MouseEventArgs e)
        {
            if (catchFocusWhenMouseMove)
                this.Focus();

            if (this.mouseCaught == PositionArea.NONE)
                return;

            if (this.mouseCaught == PositionArea.VIRTUALBACKGROUNDCAUGHT)
            {
                // VirtualCoordtoReal already bounds the result, so a drag outside the control
                // stops at the range edges.
                ResetPositionValue(VirtualCoordtoReal(e.X, e.Y));
            }
            else if (this.mouseCaught == PositionArea.HORIZONTALSCROLLBARCAUGHT)
            {
                // Inverse of the tick formula in PaintBitmap. For example, e.X 50 with Width 110
                // and scrollbarsWidth 10 gives -32768 + 40 * 65535 / 80 = -1.
                int posW = rangeLow + (e.X - scrollbarsWidth) * this.RangeLength() / (this.Width - 3 * scrollbarsWidth);
                MathUtils.PutToRange(ref posW, rangeLow, rangeHigh);

                ResetPositionValue(new Point(posW, position.Y));

            }
            else if (this.mouseCaught == PositionArea.VERTICALSCROLLBARCAUGHT)
            {
                int posH = rangeLow + (e.Y - scrollbarsWidth) * this.RangeLength() / (this.Height - 3 * scrollbarsWidth);
                // The flip follows the scaling so the top of the track maps to high Y values.
                posH = VirtualToRealYCoord(posH);
                MathUtils.PutToRange(ref posH, rangeLow, rangeHigh);

                ResetPositionValue(new Point(position.X, posH));
            }
        }

        private void PositionUCMouseUp(object sender, MouseEventArgs e)
        {
            // Ends any drag and any hold-to-repeat; after this, mouse moves change nothing.
            this.mouseCaught = PositionArea.NONE;
            buttonClickTimer.Enabled = false;
            buttonDelegate = null;
        }

        /// <summary>
        /// Returns true when (x, y) lies in a button. The step buttons only store a step action, so
        /// nothing moves until the first timer tick 30 ms later. The corner button applies
        /// DefaultPosition at once and stores no action, so the ticks that follow find null and do
        /// nothing.
        /// </summary>
        private bool ClickedButtonInvoke(int x, int y)
        {
            if (this.topScrollbarButtonVRect().Contains(x, y))
            {
                // Y is drawn flipped, so the top button raises the value and moves the tick and
                // cross up, as the Up key does.
                buttonDelegate = new ValneVio.SystemUtils.MiscSystemUtils.DVoid(plusPilusButton);
                return true;
            }
            else if (this.bottomScrollbarButtonVRect().Contains(x, y))
            {
                buttonDelegate = new ValneVio.SystemUtils.MiscSystemUtils.DVoid(minusPilusButton);
                return true;
            }
            else if (this.leftScrollbarButtonHRect().Contains(x, y))
            {
                // The left and right actions write position.X directly; the timer tick then calls
                // ResetPositionValue to repaint and notify.
                buttonDelegate = new ValneVio.SystemUtils.MiscSystemUtils.DVoid
                (
                    delegate() { int p = this.position.X; p -= this.buttonstep; MathUtils.PutToRange(ref p, rangeLow, rangeHigh); this.position.X = p; }
                );
                return true;
            }
            else if (this.rightScrollbarButtonHRect().Contains(x, y))
            {
                buttonDelegate = new ValneVio.SystemUtils.MiscSystemUtils.DVoid
                (
                    delegate() { int p = this.position.X; p += this.buttonstep; MathUtils.PutToRange(ref p, rangeLow, rangeHigh); this.position.X = p; }
                );
                return true;
            }
            else if (this.centerButtonRect().Contains(x, y))
            {
                ResetPositionValue(positionDefault);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Step action for the top button: raises Y by buttonstep and runs the result through
        /// PutToRange with the range bounds.
        /// </summary>
        private void plusPilusButton()
        {
            int p = this.position.Y;
            p += this.buttonstep;
            MathUtils.PutToRange(ref p, rangeLow, rangeHigh);
            this.position.Y = p;
        }

        /// <summary>
        /// Step action for the bottom button, the mirror of plusPilusButton.
        /// </summary>
        private void minusPilusButton()
        {
            int p = this.position.Y;
            p -= this.buttonstep;
            MathUtils.PutToRange(ref p, rangeLow, rangeHigh);
            this.position.Y = p;
        }

        private void positionCenterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetPositionValue(positionDefault);
        }

        private void copyTolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the value into the shared buffer, as Ctrl+C does in PreProcessMessage.
            internalCopyBuffer = this.position;
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (internalCopyBuffer == null)
                return;

            this.ResetPositionValue(internalCopyBuffer.Value);
        }

        private void typeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog opens at the mouse cursor, prefilled with the current value in the same
            // "X, Y" form the paint code shows.
            ChangeString cs = new ChangeString(this.position.X.ToString() + ", " + this.position.Y.ToString(), LanguageTexts[4]);
            cs.Location = System.Windows.Forms.Cursor.Position;
            cs.StartPosition = FormStartPosition.Manual;

            if (cs.ShowDialog() != DialogResult.OK)
                return;

            // Splitting on comma, semicolon or 'x' accepts "10, -5", "10;-5" and "10x-5".
            // int.TryParse's default style tolerates the surrounding spaces. Anything that does
            // not yield exactly two parts, such as "1,2,3" or a lone number, is ignored.
            string[] points = cs.TextToEdit.Split(new char[]{ ',', ';', 'x' });

            if (points.Length != 2)
                return;

            int x, y;
            if (int.TryParse(points[0], out x) == false || int.TryParse(points[1], out y) == false)
                return;

            // Typed values are applied as entered.
            ResetPositionValue(new Point(x, y));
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
        /// Runs every 30 ms while enabled. ModifierKeys is compared for equality, so Shift alone
        /// gives a hundredth of the range (655 by default) and Control alone a tenth (6553); both
        /// held together leave the step at 1.
        /// </summary>
        private void buttonClickTimer_Tick(object sender, EventArgs e)
        {
            if (this.buttonDelegate == null)
                return;

            buttonstep = 1;
            if (Control.ModifierKeys == Keys.Shift)
                buttonstep = this.RangeLength() / 100;
            if (Control.ModifierKeys == Keys.Control)
                buttonstep = this.RangeLength() / 10;

            buttonDelegate();
            // The step action changed the field without notice; this call repaints and raises
            // PositionChanged.
            ResetPositionValue(position);
        }

        //utilities

        private Point RealtoVirtualCoords(Point p)
        {
            // Maps a value to a pixel in the plot area, which spans Width - scrollbarsWidth - 2
            // pixels starting at 1. For example, X 0 in the default range with Width 110 and
            // scrollbarsWidth 10 gives 1 + 32768 * 98 / 65535 = 50.
            return new Point(1 + (p.X - rangeLow) * (this.Width - scrollbarsWidth - 2) / this.RangeLength(),
                             1 + (VirtualToRealYCoord(p.Y) - rangeLow) * (this.Height - scrollbarsWidth - 2) / this.RangeLength());
        }

        /// <summary>
        /// Inverse of RealtoVirtualCoords, with Y flipped after scaling. For example, x 50 gives
        /// -32768 + 65535 * 49 / 98 = -1; both results then pass through PutToRange.
        /// </summary>
        private Point VirtualCoordtoReal(int x, int y)
        {
            int x1 = rangeLow + this.RangeLength() * (x - 1) / (this.Width - scrollbarsWidth - 2);
            int y1 = rangeLow + this.RangeLength() * (y - 1) / (this.Height - scrollbarsWidth - 2);

            y1 = VirtualToRealYCoord(y1);

            MathUtils.PutToRange(ref x1, rangeLow, rangeHigh);
            MathUtils.PutToRange(ref y1, rangeLow, rangeHigh);

            return new Point(x1, y1);
        }

        /// <summary>
        /// Mirrors y about the middle of the range and is its own inverse, since applying it twice
        /// returns y. In the default range 0 maps to -1 and -1 maps to 0.
        /// </summary>
        private int VirtualToRealYCoord(int y)
        {
            return rangeHigh - (y - rangeLow);
        }

        /// <summary>
        /// Stores p as given and raises PositionChanged when handlers exist; this is the only place
        /// the event is raised.
        /// </summary>
        private void ResetPositionValue(Point p)
        {
            this.position = p;
            Invalidate();
            if (positionChange != null)
                positionChange(this, null);
        }

        /// <summary>
        /// Consumes every key-down while focused, not only the arrows. Any other key re-applies the
        /// unchanged position and still raises PositionChanged. Up raises Y to match the flipped
        /// display.
        /// </summary>
        public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
        {
            if (msg.Msg == (int)Utils.Win32Messages.WM_KEYDOWN && this.Focused)
            {
                int posw = this.position.X, posh = this.position.Y;
                int step = 1;

                if (Control.ModifierKeys == Keys.Shift)
                    step = this.RangeLength() / 100;

                if (Control.ModifierKeys == Keys.Control)
                {
                    // With Control held, C and V copy and paste instead of stepping; any other key
                    // uses a tenth of the range as its step.
                    if ((int)msg.WParam == (int)Keys.C)
                    {
                        internalCopyBuffer = this.position;
                        return true;
                    }
                    else if ((int)msg.WParam == (int)Keys.V)
                    {
                        // An empty buffer still swallows Ctrl+V.
                        if (internalCopyBuffer == null)
                            return true;

                        ResetPositionValue(internalCopyBuffer.Value);
                        return true;
                    }
                    else
                        step = this.RangeLength()/10;
                }

                if ((int)msg.WParam == (int)Keys.Left)
                    posw -= step;
                if ((int)msg.WParam == (int)Keys.Right)
                    posw += step;
                if ((int)msg.WParam == (int)Keys.Down)
                    posh -= step;
                if ((int)msg.WParam == (int)Keys.Up)
                    posh += step;

                MathUtils.PutToRange(ref posw, rangeLow, rangeHigh);
                MathUtils.PutToRange(ref posh, rangeLow, rangeHigh);
                ResetPositionValue(new Point(posw, posh));
                return true;
            }
            else
                return base.PreProcessMessage(ref msg);
        }

        /// <summary>
        /// 65535 with the default range.
        /// </summary>
        private int RangeLength()
        {
            return rangeHigh - rangeLow;
        }

        /// <summary>
        /// Each button is a (scrollbarsWidth - 1) square, so its outline, which DrawRectangle draws
        /// one pixel wider than the rectangle, stays within the strip. This one is at the top of
        /// the right strip.
        /// </summary>
        private Rectangle topScrollbarButtonVRect()
        {
            return new Rectangle(this.Width - scrollbarsWidth, 0, scrollbarsWidth - 1, scrollbarsWidth - 1);
        }
        /// <summary>
        /// Bottom of the right strip, just above the corner.
        /// </summary>
        private Rectangle bottomScrollbarButtonVRect()
        {
            return new Rectangle(this.Width - scrollbarsWidth, this.Height - 2 * this.scrollbarsWidth, scrollbarsWidth - 1, scrollbarsWidth - 1);
        }
        /// <summary>
        /// Left end of the bottom strip.
        /// </summary>
        private Rectangle leftScrollbarButtonHRect()
        {
            return new Rectangle(0, this.Height - scrollbarsWidth, scrollbarsWidth - 1, scrollbarsWidth - 1);
        }
        /// <summary>
        /// Right end of the bottom strip, just left of the corner.
        /// </summary>
        private Rectangle rightScrollbarButtonHRect()
        {
            return new Rectangle(this.Width - 2 * this.scrollbarsWidth, this.Height - scrollbarsWidth, scrollbarsWidth - 1, scrollbarsWidth - 1);
        }
        /// <summary>
        /// The corner square where both strips meet.
        /// </summary>
        private Rectangle centerButtonRect()
        {
            return new Rectangle(this.Width - scrollbarsWidth, this.Height - scrollbarsWidth, scrollbarsWidth - 1, scrollbarsWidth - 1);
        }

        /// <summary>
        /// Sets the repeat timer to 30 ms, builds the context menu in caption order, and wires
        /// MouseDown, MouseMove and MouseUp to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonClickTimer = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.changeCenterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.typeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.copyTolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClickTimer
            // 
            this.buttonClickTimer.Interval = 30;
            this.buttonClickTimer.Tick += new System.EventHandler(this.buttonClickTimer_Tick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.changeCenterToolStripMenuItem,
            this.typeToolStripMenuItem,
            this.toolStripSeparator1,
            this.copyTolStripMenuItem,
            this.pasteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(110, 98);
            // 
            // changeCenterToolStripMenuItem
            // 
            this.changeCenterToolStripMenuItem.Name = "changeCenterToolStripMenuItem";
            this.changeCenterToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.changeCenterToolStripMenuItem.Text = "Center...";
            this.changeCenterToolStripMenuItem.Click += new System.EventHandler(this.positionCenterToolStripMenuItem_Click);
            // 
            // typeToolStripMenuItem
            // 
            this.typeToolStripMenuItem.Name = "typeToolStripMenuItem";
            this.typeToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.typeToolStripMenuItem.Text = "Type..";
            this.typeToolStripMenuItem.Click += new System.EventHandler(this.typeToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(106, 6);
            // 
            // copyTolStripMenuItem
            // 
            this.copyTolStripMenuItem.Name = "copyTolStripMenuItem";
            this.copyTolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.copyTolStripMenuItem.Text = "Copy..";
            this.copyTolStripMenuItem.Click += new System.EventHandler(this.copyTolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.pasteToolStripMenuItem.Text = "Paste..";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // PositionUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "PositionUC";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PositionUCMouseClicked);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PositionUCMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PositionUCMouseUp);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
