/*
 * Gives tasks a shared base that stores progress, a stop request, a current description and the
 * last error, and checks a batch of such tasks for errors afterwards. Subclasses implement DoWork
 * and publish progress and description through protected setters, while outside callers request a
 * stop through ShouldFinish and read the rest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// This implementation can handle to indicate that the tasks does finish itself
    /// based on the provided input for the RunTaskWindow.
    /// </summary>
    public abstract class DefaultTaskToRun : ITaskToRun
    {
        private double mrelFinish;
        private bool mshouldFinish;
        private string mActTaskDesc;
        /// <summary>
        /// Starts empty rather than null, so a task that never sets an error counts as OK in
        /// AreAllTasksOk.
        /// </summary>
        private string mLastError = String.Empty;

        protected DefaultTaskToRun()
        {
        }

        public double RelFinish
        {
            get
            {
                return this.mrelFinish;
            }

            protected set
            {
                this.mrelFinish = value;
            }
        }

        public bool ShouldFinish
        {
            // Only subclasses can read the stop request; setting it interrupts nothing by itself,
            // so DoWork has to check it.
            protected get
            {
                return this.mshouldFinish;
            }

            set
            {
                this.mshouldFinish = value;
            }
        }

        public string ActualTaskDescription
        {
            get
            {
                return this.mActTaskDesc;
            }

            protected set
            {
                this.mActTaskDesc = value;
            }
        }

        public string LastError
        {
            get
            {
                return this.mLastError;
            }

            set
            {
                this.mLastError = value;
            }
        }

        public abstract void DoWork();
    }

    public static class DefaultTaskUtils
    {
        public static bool AreAllTasksOk(List<ITaskToRun> tasks, 
                                         out string errStr)
        {
            StringBuilder sb = new StringBuilder();
            bool ret = true;

            // Each element is cast to DefaultTaskToRun, so the list must hold only that type;
            // errors are joined one per line, e.g. two failing tasks give two lines and a false
            // result.
            foreach (DefaultTaskToRun tsk in tasks)
            {
                if (false == string.IsNullOrEmpty(tsk.LastError))
                {
                    ret = false;

                    sb.AppendLine(tsk.LastError);
                }
            }

            if (true == ret)
            {
                errStr = string.Empty;
                return true;
            }
            else
            {
                errStr = sb.ToString();
                return false;
            }
        }
    }
}
