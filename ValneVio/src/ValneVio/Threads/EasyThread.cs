/*
 * Runs caller-supplied StartFunc, TickFunc and EndFunc hooks on one background thread. StartFunc
 * runs once, then TickFunc repeats with a SleepTime ms pause after each call, and EndFunc runs
 * once after a stop is requested. The single taskContext object is shared between the caller and
 * the worker and is passed to every hook. Start launches the worker; WaitForFinish raises
 * ShouldFinish, joins the thread and aborts it if it outlives Timeout.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using ValneVio.SystemUtils;

namespace ValneVio.Threads
{
    public class EasyThread
    {
        private Thread thread = null;

        public Action<EasyTaskContext> StartFunc;
        public Action<EasyTaskContext> TickFunc;
        public Action<EasyTaskContext> EndFunc;

        private int sleepTime = 5;
        private long timeout = 5000; // Time in ms

        /// <summary>
        /// One context per instance, kept across runs; Start only replaces its Data.
        /// </summary>
        EasyTaskContext taskContext = new EasyTaskContext() { ShouldFinish = false };

        public EasyThread()
        {
        }

        public int SleepTime
        {
            get { return sleepTime; }
            set { sleepTime = value; }
        }

        public long Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public bool ShouldFinish
        {
            get { return taskContext.ShouldFinish; }
        }

        public void Start(object contextData = null)
        {
            taskContext.Data = contextData;

            thread = new Thread(ThreadWork);
            thread.Start();
        }

        public bool WaitForFinish()
        {
            // The worker checks this flag once per loop, so it stops before its next TickFunc and
            // then runs EndFunc.
            taskContext.ShouldFinish = true;
            MeasureDuration md = new MeasureDuration(true);

            bool successfulTermination = false;
            while (md.MeasuredTime < this.Timeout)
            {
                // Pumping window messages between 50 ms joins keeps a UI-thread caller responsive
                // while it waits; with the default 5000 ms Timeout this allows on the order of 100
                // join attempts.
                Application.DoEvents();
                if (thread.Join(50) == true)
                {
                    successfulTermination = true;
                    break;
                }
            }

            if (successfulTermination == false)
            {
                thread.Abort();
            }

            thread = null;
            return true;
        }

        #region Private

        private void ThreadWork()
        {
            StartFunc?.Invoke(taskContext);

            MeasureDuration md = new MeasureDuration(true);
            while (true == true)
            {
                taskContext.CTMS = md.MeasuredTime;
                // Checked before the tick, so no TickFunc starts once ShouldFinish is seen; CTMS
                // is updated first, so EndFunc sees the last elapsed time.
                if (taskContext.ShouldFinish == true)
                {
                    break;
                }

                TickFunc?.Invoke(taskContext);
                Thread.Sleep(this.SleepTime);
            }

            EndFunc?.Invoke(taskContext);
        }

        #endregion
    }
}
