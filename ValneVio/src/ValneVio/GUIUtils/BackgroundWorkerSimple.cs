// BackgroundWorkerSimple, written from its callers: a background thread that raises GuiUpdate on the starting thread's dispatcher about 60 times a second.
using System;
using System.Threading;
using System.Windows.Threading;

namespace ValneVio.GUIUtils
{
    public class BackgroundWorkerSimple
    {
        private volatile bool running;

        public event Action GuiUpdate;

        public int IntervalMs { get; set; } = 16;

        public void Start()
        {
            if (running)
                return;
            running = true;
            var dispatcher = Dispatcher.CurrentDispatcher;
            var thread = new Thread(() =>
            {
                while (running && !dispatcher.HasShutdownStarted)
                {
                    // Checked again on the GUI thread, so no update runs after Stop returns there.
                    dispatcher.Invoke(() => { if (running) GuiUpdate?.Invoke(); });
                    Thread.Sleep(IntervalMs);
                }
            }) { IsBackground = true, Name = "BackgroundWorkerSimple" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
        }
    }
}
