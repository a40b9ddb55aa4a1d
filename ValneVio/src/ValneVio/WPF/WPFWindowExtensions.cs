/*
 * Extension helpers for WPF windows: they wrap a window's native handle as a WinForms
 * IWin32Window, bring a lost window back onto the desktop, and place a window at the mouse cursor,
 * all using SystemParameters screen metrics.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ValneVio.WPF
{
    public static class WPFWindowExtensions
    {
        /// <summary>
        /// Get winform's window from WPF Window.
        /// </summary>
        /// <param name="parent">WPF Window</param>
        /// <returns></returns>
        public static System.Windows.Forms.IWin32Window GetWin32Window(this System.Windows.Window parent)
        {
            return new Wpf32Window(parent);
        }

        /// <summary>
        /// Move window to position of window exists.
        /// </summary>
        /// <param name="w"></param>
        public static void MoveWindowToVisibleArea(this Window w)
        {
            Rect VirtualScreenRect = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

            // If the top-left corner is outside the whole virtual desktop (all monitors), the
            // window is capped at 90% of the primary screen and centred on it. For example,
            // 2000x1000 on a 1920x1080 primary becomes 1728x972 at (96, 54).
            if (!VirtualScreenRect.Contains(new Point(w.Left, w.Top)))
            {
                if (w.Width > SystemParameters.PrimaryScreenWidth * 0.9) w.Width = SystemParameters.PrimaryScreenWidth * 0.9;
                if (w.Height > SystemParameters.PrimaryScreenHeight * 0.9) w.Height = SystemParameters.PrimaryScreenHeight * 0.9;

                w.Left = SystemParameters.PrimaryScreenWidth / 2 - w.Width / 2;
                w.Top = SystemParameters.PrimaryScreenHeight / 2 - w.Height / 2;
            }
            else
            {
                // Otherwise only right and bottom overflow are corrected, with a 5-unit margin.
                // For example, virtual right 1920, Left 1800 and Width 400 give Left 1515.
                if (w.Left + w.Width > VirtualScreenRect.Right) w.Left = VirtualScreenRect.Right - w.Width - 5;
                if (w.Top + w.Height > VirtualScreenRect.Bottom) w.Top = VirtualScreenRect.Bottom - w.Height - 5;
            }
        }

        /// <summary>
        /// Move window to mouse position.
        /// </summary>
        public static void DisplayAtMousePosition(this Window w, Vector? offset = null)
        {
            Point p = Mouse.GetPosition(w);
            Point windowTopLeft = w.PointToScreen(p);

            double offsetX = offset?.X ?? 0;
            double offsetY = offset?.Y ?? 0;

            w.Left = windowTopLeft.X + offsetX;
            w.Top = windowTopLeft.Y + offsetY;
        }
    }
}
