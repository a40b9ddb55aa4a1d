/*
 * Shows a WaitingWindow on its own STA background thread, centred on where the parent window stood
 * when the bar was constructed, so the dialog runs its own message loop apart from the caller's
 * thread. Title and Close reach the dialog through its Dispatcher. The gate lock and
 * closeRequested flag cover a Close that runs before the thread has created the dialog.
 */
using ValneVio.SystemUtils;
using System.Windows;

namespace ValneVio.WPF.GUI
{
    public class WaitingBar
    {
        double stageLeft, stageTop;
        System.Threading.Thread thread;
        WaitingWindow dialog;
        string ti = string.Empty;
        readonly object gate = new object();
        bool closeRequested;

        public string Title
        {
            get => ti;
            set
            {
                ti = value;
                var d = dialog;
                if (d != null) d.Dispatcher.Invoke(new System.Action(() => d.Title = value));
            }
        }

        public WaitingBar(Window parentWindow)
        {
            stageLeft = parentWindow.Left + parentWindow.ActualWidth / 2;
            stageTop = parentWindow.Top + parentWindow.ActualHeight / 2;
            thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadStart));
        }

        public void Open()
        {
            // A Thread can be started only once, so each WaitingBar opens only once. As a
            // background thread, it does not keep the process alive.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Closes on the dialog's own thread. Calling it before ThreadStart has created the dialog
        /// keeps the dialog from being shown.
        /// </summary>
        public void Close()
        {
            lock (gate)
            {
                if (dialog == null)
                {
                    closeRequested = true;
                    return;
                }
            }
            dialog.Dispatcher.Invoke(new MiscSystemUtils.DVoid(Close__), new object[] { });
        }

        private void Close__()
        {
            dialog.Close();
        }

        private void ThreadStart()
        {
            lock (gate)
            {
                // If Close has already run, no dialog is created. Otherwise ShowDialog blocks this
                // thread until Close__ closes the window.
                if (closeRequested) return;
                dialog = new WaitingWindow();
            }
            dialog.Title = ti;
            dialog.Left = stageLeft - dialog.Width / 2;
            dialog.Top = stageTop - dialog.Height / 2;
            dialog.ShowDialog();
        }
    }
}
