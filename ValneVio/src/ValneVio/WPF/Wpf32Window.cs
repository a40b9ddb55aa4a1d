/*
 * Adapts a WPF window to the WinForms IWin32Window interface by reading its native handle once, at
 * construction, through WindowInteropHelper; Handle returns that stored value afterwards.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace ValneVio.WPF
{
    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        IntPtr _hwnd;

        public Wpf32Window(Window wpfWindow)
        {
            var interopHelper = new WindowInteropHelper(wpfWindow);
            _setHandle(interopHelper.Handle);
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        private void _setHandle(IntPtr hWnd)
        {
            _hwnd = hWnd;
        }
    }
}
