using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ValneVio.SystemUtils.Exceptions
{
    /// <summary>
    /// Routes unhandled exceptions to one handler. Exceptions caught in SafeThreads are queued and
    /// handed over on the GUI thread when it is idle; those that end the process are handled at
    /// once on the thread where they occur.
    /// </summary>
    public class UnhandledExceptionHandler
    {
        private Thread guiThread;
        private Action<Exception> handler;
        private readonly ConcurrentQueue<Exception> pending = new ConcurrentQueue<Exception>();

        public void Init(Thread guiThread, Action<Exception> handler)
        {
            this.guiThread = guiThread;
            this.handler = handler;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => handler(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)));
            System.Windows.Forms.Application.ThreadException += (s, e) => Report(e.Exception);
            SafeThread.HandleUnhandledException = o => Report(o as Exception ?? new Exception(Convert.ToString(o)));
        }

        /// <summary>
        /// Handles the exception now on the GUI thread, otherwise at the GUI thread's next idle.
        /// </summary>
        public void Report(Exception ex)
        {
            if (Thread.CurrentThread == guiThread)
                handler?.Invoke(ex);
            else
                pending.Enqueue(ex);
        }

        public void OnIdleFromGuiThread(object sender, EventArgs e)
        {
            while (pending.TryDequeue(out Exception ex))
                handler?.Invoke(ex);
        }
    }

    public static class UnhandledExceptionUtils
    {
        public static string EncodeStringForHTML(string text)
        {
            return System.Net.WebUtility.HtmlEncode(text);
        }
    }
}
