/*
 * A waiting dialog that, once its native handle exists, clears one bit of the value GetWindowLong
 * returns for index -16 and writes the rest back through user32.
 */
using ValneVio.WPF.GUI.WindowUtils;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ValneVio.WPF.GUI
{
    public partial class WaitingWindow : WindowWithFixedBugs
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(nint hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        public WaitingWindow()
        {
            // The handler is attached before InitializeComponent so it is in place when
            // SourceInitialized fires, the first point at which the window has a native handle.
            SourceInitialized += WaitingWindow_SourceInitialized;
            InitializeComponent();
        }

        private void WaitingWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            int context = GetWindowLong(helper.Handle, -16);
            SetWindowLong(helper.Handle, -16, context & ~0x80000);
        }
    }
}
