/*
 * Simulates a long job for the task window: DoWork loops until WaitDuration time units have
 * passed, updating a progress fraction and a step label about every 100 ms, and stops early once
 * ShouldFinish is set.
 */
using System;
using ValneVio.SystemUtils;
using System.Threading;

namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// Simple demo implementation of the task to run in the RunTaskWindow.
    /// </summary>
    public class DemoTask : ITaskToRun
    {
        private bool mShouldStop;
        private double mRelFinish;
        private long mWaitDuration = 10000;
        private string mActTaskDescription = String.Empty;

        public DemoTask()
        {
        }

        public double RelFinish
        {
            get { return this.mRelFinish; }
        }

        public bool ShouldFinish
        {
            set { this.mShouldStop = value; }
        }

        public long WaitDuration
        {
            get { return this.mWaitDuration; }
            set { this.mWaitDuration = value; }
        }

        public string ActualTaskDescription
        {
            get { return this.mActTaskDescription; }
        }

        public void DoWork()
        {
            MeasureDuration mdDuration = new MeasureDuration(true);

            // Progress is updated only while the measured time is below WaitDuration, so after the
            // loop the fraction stays under 1.0.
            while (mdDuration.MeasuredTime < this.WaitDuration)
            {
                this.mRelFinish = (double)(mdDuration.MeasuredTime) / (double)(this.WaitDuration);
                // The label counts ten steps from the fraction: 0.0 gives step 1, and 0.35 gives
                // 10 * 0.35 + 1 = 4.5, truncated to step 4.
                this.mActTaskDescription = "Performing task " + ((int)(10 * this.mRelFinish + 1)).ToString() + "...";

                if (this.mShouldStop == true)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }
    }
}
