/*
 * Keeps forms usable on the display. FitFormToScreen compares the form's size with the working
 * area of the screen holding a form-sized rectangle at the origin. If either side is too big, it
 * moves the form to that area's corner, optionally shrinks the oversized sides, and turns on
 * AutoScroll. AssureFormIsWholeOnScreen moves a form back inside the virtual screen, leaving a
 * 10-pixel margin.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class FormUtils
    {
        public FormUtils()
        {
        }

        public static void FitFormToScreen(Form form, bool enableResize = true)
        {
            int x = 0, y = 0;

            Rectangle windowSize = new Rectangle(x, y, form.Size.Width, form.Size.Height);
            Rectangle screen = Screen.GetWorkingArea(windowSize);

            bool X = false;
            if (windowSize.Width > screen.Width)
            {
                windowSize.Width = screen.Width;
                X = true;
            }

            bool Y = false;
            if (windowSize.Height > screen.Height)
            {
                windowSize.Height = screen.Height;
                Y = true;
            }

            // A form that already fits is left fully untouched, AutoScroll included.
            if (!X && !Y)
                return;

            form.Location = new Point(screen.X, screen.Y);
            form.StartPosition = FormStartPosition.Manual;
            // Example: a 1400-wide form on a 1280-wide area gets width 1280, while with
            // enableResize false it keeps 1400 and relies on scrolling.
            if (enableResize == true)
            {
                if (X)
                    form.Width = windowSize.Width;
                if (Y)
                    form.Height = windowSize.Height;
            }

            form.AutoScroll = true;
        }

        public static void AssureFormIsWholeOnScreen(Form form)
        {
            const int WHOLE_AREA_MARGIN = 10;
            if ((form.Location.X + form.ClientSize.Width + WHOLE_AREA_MARGIN) > SystemInformation.VirtualScreen.Right)
            {
                form.Location = new Point(SystemInformation.VirtualScreen.Right - form.ClientSize.Width - WHOLE_AREA_MARGIN, form.Location.Y);
            }

            // The left check runs after the right one, so a form wider than the virtual screen
            // ends up with its left edge visible.
            if (form.Location.X < SystemInformation.VirtualScreen.X)
            {
                form.Location = new Point(SystemInformation.VirtualScreen.X + WHOLE_AREA_MARGIN, form.Location.Y);
            }

            if ((form.Location.Y + form.ClientSize.Height + WHOLE_AREA_MARGIN) > SystemInformation.VirtualScreen.Bottom)
            {
                form.Location = new Point(form.Location.X, SystemInformation.VirtualScreen.Bottom - form.ClientSize.Height - WHOLE_AREA_MARGIN);
            }

            if (form.Location.Y < SystemInformation.VirtualScreen.Y)
            {
                form.Location = new Point(form.Location.X, SystemInformation.VirtualScreen.Y + WHOLE_AREA_MARGIN);
            }
        }
    }
}
