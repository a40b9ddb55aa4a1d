/*
 * A button that paints a swatch of CenterColor with a small drop-down arrow and, when clicked,
 * opens a WPF ColorListWindow to pick a new color. While the window is open, its ColorChanged
 * callback updates the swatch and raises OnColorChanged on every change. When the window closes,
 * the color is restored to its earlier value unless the dialog returned true, in which case the
 * window's final selection is used, and OnColorChanged is raised once more. The mouse enter, leave
 * and up handlers only invalidate, so the custom Paint handler redraws the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValneVio.Performance;
using ValneVio.WPF.GUI;
using Color = System.Drawing.Color;

namespace ValneVio.GUIUtils
{
    public class ColorButton : Button
    {
        public ColorButton()
        {
            MouseEnter += new EventHandler(ColorButton_MouseEnter);
            MouseLeave += new EventHandler(ColorButton_MouseLeave);
            MouseUp += new MouseEventHandler(ColorButton_MouseUp);
            Paint += new PaintEventHandler(ColorButton_Paint);
            MouseClick += new MouseEventHandler(ColorButton_MouseClick);
        }

        public delegate void DColorChanged();

        /// <summary>
        /// This is the backing delegate for OnColorChanged; it is null while nothing is subscribed,
        /// which is why it is invoked with ?.
        /// </summary>
        private DColorChanged mColorChanged;

        [System.ComponentModel.Category("Color")]
        public event DColorChanged OnColorChanged
        {
            add
            {
                mColorChanged = (DColorChanged)Delegate.Combine(mColorChanged, value);
            }
            remove
            {
                mColorChanged = (DColorChanged)Delegate.Remove(mColorChanged, value);
            }
        }

        private Color mColor;

        [System.ComponentModel.Category("Color")]
        public Color CenterColor
        {
            get
            {
                return mColor;
            }
            set
            {
                mColor = value;

                //Invalidate control:
                this.Invalidate();
            }
        }

        #region Event handlers
        private void ColorButton_MouseEnter(object sender,
            EventArgs e)
        {
            this.Invalidate();
        }

        private void ColorButton_MouseLeave(object sender,
            EventArgs e)
        {
            this.Invalidate();
        }

        private void ColorButton_MouseUp(object sender,
            MouseEventArgs e)
        {
            this.Invalidate();
        }

        void ColorButton_MouseClick(object sender, MouseEventArgs e)
        {
            // ShowDialog returns a bool?, so both false and null count as "not confirmed".
            bool result = true;
            // This positions the picker 20 pixels right of and below the button's top-left corner,
            // in screen coordinates.
            Point pos = this.PointToScreen(new Point(0, 0));
            pos.X += 20;
            pos.Y += 20;

            var window = new ColorListWindow
            {
                Left = pos.X,
                Top = pos.Y,
                SelectedColor = new ColorRGBW(CenterColor),
                ColorChanged = h =>
                {
                    CenterColor = h.ToDrawingColor();
                    mColorChanged?.Invoke();
                }
            };
            // The position is recomputed from the window's own size and applied again before the
            // window is shown.
            pos = Utils.FitWindowToScreen(pos, new Size((int)window.Width, (int)window.Height), 50, 50);

            window.Left = pos.X;
            window.Top = pos.Y;
            // This is captured before ShowDialog because the live ColorChanged callback overwrites
            // CenterColor while the window is open; the saved value is what gets restored when the
            // dialog is not confirmed.
            System.Drawing.Color oldColor = CenterColor;
            var x = new System.Windows.Interop.WindowInteropHelper(window);
            // Making this form's handle the owner of the WPF window ties the window to the form,
            // and the modeless keyboard interop lets keyboard input reach a WPF window opened from
            // WinForms.
            x.Owner = this.Handle;
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
            if (window.ShowDialog() != result)
            {
                CenterColor = oldColor;
            }
            else
            {
                CenterColor = window.SelectedColor.ToDrawingColor();
            }
            // This is raised after both branches, so subscribers also see the restored color after
            // a cancel.
            mColorChanged?.Invoke();
        }

        private void ColorButton_Paint(object sender,
            PaintEventArgs e)
        {
            //Created the needed objects to draw the control
            var graphObj = e.Graphics;
            Pen pen; Point p1, p2;// to draw the arrow

            // Get the rectangle of the control and choose two points on it
            Rectangle r1 = this.ClientRectangle;

            {
                // The swatch is inset 4 pixels at the left and top and leaves 15 pixels on the
                // right for the separator and arrow. For a 75x23 button it is the rectangle at (4,
                // 4) with size 55x14.
                byte cut = 4;
                Rectangle r = new Rectangle(
                    r1.Left + cut,
                    r1.Top + cut,
                    r1.Width - cut - 15 - 1,
                    r1.Height - cut * 2 - 1);
                SolidBrush brush = new SolidBrush(mColor);
                graphObj.FillRectangle(brush, r);
                pen = new Pen(Color.Black);
                graphObj.DrawRectangle(pen, r);

                // The arrow is drawn as rows of 5, 3 and 1 pixels centred on x = Width - 7,
                // forming a small downward triangle at mid-height.
                p1 = new Point(r1.Width - 9, r1.Height / 2 - 1);
                p2 = new Point(r1.Width - 5, r1.Height / 2 - 1);
                graphObj.DrawLine(pen, p1, p2);
                p1 = new Point(r1.Width - 8, r1.Height / 2);
                p2 = new Point(r1.Width - 6, r1.Height / 2);
                graphObj.DrawLine(pen, p1, p2);
                p1 = new Point(r1.Width - 7, r1.Height / 2);
                p2 = new Point(r1.Width - 7, r1.Height / 2 + 1);
                graphObj.DrawLine(pen, p1, p2);
            }

            {
                // A dark line at Width - 12 next to a light line at Width - 11 gives an etched
                // separator running from y = 4 to Height - 5.
                pen = new Pen(SystemColors.ControlDark);
                p1 = new Point(r1.Width - 12, 4);
                p2 = new Point(r1.Width - 12, r1.Height - 5);
                graphObj.DrawLine(pen, p1, p2);
                pen = new Pen(SystemColors.ControlLightLight);
                p1 = new Point(r1.Width - 11, 4);
                p2 = new Point(r1.Width - 11, r1.Height - 5);
                graphObj.DrawLine(pen, p1, p2);
            }
        }
        #endregion
    }
}
