/*
 * Provides a Windows Forms button that paints itself as a black-bordered swatch of its stored
 * color beside a small drop arrow. Clicking it opens a SoltetixColorPicker 20 pixels right of and
 * below the button's top-left screen corner. The picker gets the button's color group and current
 * color. While the modal picker is open, each color event it raises can update the swatch and is
 * passed on through ColorChanged. When the picker closes, its final selection is copied back into
 * the stored color. Mouse enter, leave and up only trigger a repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Button that shows the current color as a filled box with a drop arrow and opens a
    /// SoltetixColorPicker when clicked.
    /// </summary>
    public class SoltetixColorButton:Button
    {
        #region color changed by program
        /// <summary>
        /// Event data for a picked color; HandlePickerColorChanged reads a color only from
        /// arguments of this exact type.
        /// </summary>
        public class EAColorChanged : EventArgs
        {
            private Color color;

            public EAColorChanged(Color color)
            {
                Color = color;
            }

            public Color Color
            {
                get
                {
                    return color;
                }

                set
                {
                    color = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Color shown in the swatch; the click and picker handlers write this field directly
        /// rather than the property.
        /// </summary>
        private Color centerColor;
        /// <summary>
        /// Handed to every picker this button opens.
        /// </summary>
        private string colorGroup = "Default";

        public SoltetixColorButton():base()
        {
            MouseEnter += HandleMouseEnter;
            MouseLeave += HandleMouseLeave;
            MouseUp += HandleMouseUp;
            Paint += HandlePaint;
            MouseClick += HandleMouseClick;
        }

        public string ColorGroup
        {
            get
            {
                return colorGroup;
            }

            set
            {
                colorGroup = value;
            }
        }

        [System.ComponentModel.Category("Color change")]
        public event EventHandler ColorChanged;
        public Color CenterColor
        {
            get
            {
                return centerColor;
            }

            set
            {
                centerColor = value;
                Invalidate();
            }
        }

        private void HandleMouseEnter(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void HandleMouseLeave(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            Invalidate();
        }

        private void HandleMouseClick(object sender, MouseEventArgs e)
        {
            // Screen position of the button's top-left corner, shifted 20 pixels on each axis to
            // place the picker.
            Point location = PointToScreen(new Point(0, 0));
            location.X += 20;
            location.Y += 20;
            SoltetixColorPicker colorDropDown = new SoltetixColorPicker(location.X, location.Y);
            colorDropDown.ColorGroup = colorGroup;
            colorDropDown.ColorChanged += HandlePickerColorChanged;
            colorDropDown.SelectedColor = CenterColor;
            // Blocks until the picker closes; events the picker raises meanwhile arrive at
            // HandlePickerColorChanged.
            colorDropDown.ShowDialog();
            // Writing the field skips the property's Invalidate, and no ColorChanged is raised for
            // this final value.
            centerColor = colorDropDown.SelectedColor;
        }
        private void HandlePaint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;
            byte margin = 4;
            // For a 75x23 button: x=4, y=4, width 75-4-15-1=55, height 23-8-1=14; the right-hand
            // 16 pixels are left for the separator and arrow.
            Rectangle colorArea = new Rectangle(rect.Left + margin, rect.Top + margin, rect.Width - margin - 15 - 1, rect.Height - margin * 2 - 1);

            SolidBrush drawBrush = new SolidBrush(centerColor);
            g.FillRectangle(drawBrush, colorArea);
            Pen pen = new Pen(Color.Black);
            g.DrawRectangle(pen, colorArea);

            // Three lines form a downward arrow centred at x=Width-7: 5 pixels wide on row
            // Height/2-1, 3 wide on row Height/2, then a single column reaching Height/2+1.
            Point point1 = new Point(rect.Width - 9, rect.Height / 2 - 1);
            Point point2 = new Point(rect.Width - 5, rect.Height / 2 - 1);
            g.DrawLine(pen, point1, point2);

            point1 = new Point(rect.Width - 8, rect.Height / 2);
            point2 = new Point(rect.Width - 6, rect.Height / 2);
            g.DrawLine(pen, point1, point2);

            point1 = new Point(rect.Width - 7, rect.Height / 2);
            point2 = new Point(rect.Width - 7, rect.Height / 2 + 1);
            g.DrawLine(pen, point1, point2);

            // A dark line with a light line one pixel to its right gives an etched divider running
            // from y=4 to Height-5.
            pen = new Pen(SystemColors.ControlDark);
            point1 = new Point(rect.Width - 12, 4);
            point2 = new Point(rect.Width - 12, rect.Height - 5);
            g.DrawLine(pen, point1, point2);
            pen = new Pen(SystemColors.ControlLightLight);
            point1 = new Point(rect.Width - 11, 4);
            point2 = new Point(rect.Width - 11, rect.Height - 5);
            g.DrawLine(pen, point1, point2);
        }
        private void HandlePickerColorChanged(object sender, EventArgs e)
        {
            if (e is EAColorChanged)
            {
                EAColorChanged eaColorChanged = (EAColorChanged)e;
                centerColor = eaColorChanged.Color;
                Invalidate();
            }
            // Forwarded even when no color was taken, with the picker's own arguments but this
            // button as sender.
            if (ColorChanged != null)
            {
                ColorChanged(this, e);
            }
        }
    }
}
