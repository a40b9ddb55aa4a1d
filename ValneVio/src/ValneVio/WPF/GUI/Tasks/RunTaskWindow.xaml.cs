using System;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;


namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// This window runs the given task asynchronously. It displays
    /// a progress bar and a label of current task.
    /// </summary>
    public partial class RunTaskWindow : Window
    {
        /// <summary>
        /// Static, so every later window in the process opens with the size of the last one closed.
        /// </summary>
        private static Size? mWindowSize = null;

        private Action<RunTaskWindowContext> mOperationToRun;
        private RunTaskWindowContext mContext;
        private bool mTaskFinished = false;
        private CancellationTokenSource mTaskCancelToken = new CancellationTokenSource();

        public RunTaskWindow()
        {
            InitializeComponent();

            mContext = new RunTaskWindowContext(this);
        }

        /// <summary>
        /// A function with header:
        /// 
        /// void Function(RunTaskWindowContext context)
        /// 
        /// This method will be executed automatically in a separate
        /// task. To report useful information to the GUI, 
        /// the context could be used to change the status text 
        /// and the progress.
        /// The context allows cancelling the process externally. If an exception appears,
        /// it is catched by the RunTaskWindow.
        /// </summary>
        public Action<RunTaskWindowContext> ActionToRun
        {
            set { this.mOperationToRun = value; }
            get { return this.mOperationToRun; }
        }

        /// <summary>
        /// Context allows communication between the caller and the 
        /// actions running on another threads.
        /// </summary>
        public RunTaskWindowContext Context
        {
            get { return this.mContext; }
        }

        /// <summary>
        /// Call from the new task. It should be only called from the right
        /// thread.
        /// </summary>
        internal void UpdateStatusText()
        {
            // Must run on the UI thread; the context marshals the call through the Dispatcher.
            statusTextBox.Text = this.mContext.StatusText;
            statusTextBox.ScrollToEnd();
        }

        internal void UpdateProgress()
        {
            progressBar.Value = mContext.PercFinished;

            if (this.mContext.ShowPercentage == true)
            {
                // The progress bar runs from 0 to 1, so the text multiplies by 100, e.g. 0.375
                // shows "37.5%".
                percentageText.Text = (mContext.PercFinished * 100).ToString("0.0") + "%";
            }
        }

        internal void UpdateCurrentTask()
        {
            // Percentage and task name share one text field, so the task name is shown only when
            // the percentage is off.
            if (this.mContext.ShowPercentage == true)
            {
                return;
            }

            this.percentageText.Text = mContext.CurrentTask;
        }

        /// <summary>
        /// Called when the operation is about to be performed.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            if (true == mWindowSize.HasValue)
            {
                this.Width = mWindowSize.Value.Width;
                this.Height = mWindowSize.Value.Height;
            }

            // The token is set before the task starts so the action sees it at once.
            this.mContext.CancelToken = this.mTaskCancelToken.Token;
            // The token only stops the task before it starts; once running, the action has to
            // check it itself.
            Task task = Task.Factory.StartNew(() =>
            {
                this.mOperationToRun(this.mContext);
            },
            this.mContext.CancelToken);

            // Continues on the UI thread, which is why OperationFinished can touch the controls
            // directly.
            task.ContinueWith(this.OperationFinished,
                              TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Called when the window gets closed
        /// </summary>
        private void window_Closing(object sender, CancelEventArgs e)
        {
            // Saved before the cancel check so the size is remembered however the window closes.
            mWindowSize = new Size(this.Width, this.Height);

            // If the process has finished we do not interrupt after
            // closing, so nothing to do here.
            if (false == this.mTaskFinished)
            {
                // If user closes the window (e.g. with the window close button)
                // but the process is running, the process gets interupted 
                // asynchronously.
                this.mTaskCancelToken.Cancel();

                // Ideally, in the new task, we should check repeatedly 
                // the mTaskCancelToken.IsCancellationRequested to know 
                // that we can return immediately. 

                // If that could not be guaranteed, delay the termination
                // of the current window for 1 second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Called when user presses on the "Cancel" button.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            EZLogger.Info("User pressed the \"Cancel\" button");

            // If the task has already finished, the button closes the window.
            if (true == this.mTaskFinished)
            {
                Close();
            }

            // Also runs after Close above; that is harmless because cancelling a finished token
            // has no effect.
            this.mTaskCancelToken.Cancel();
        }

        private void OperationFinished(Task t)
        {
            // Change the text of the button
            cancelButton.Content = "Close";

            // Now, the Close button is active
            this.mTaskFinished = true;

            // Canceled only occurs if the token fired before the action started or the action
            // threw OperationCanceledException for this token.
            if (TaskStatus.Canceled == t.Status)
            {
                EZLogger.Info("Task has been cancelled");

                // Operation has been canceled.
                this.mContext.EndStatus = false;
            }

            if (TaskStatus.Faulted == t.Status)
            {
                this.mContext.EndStatus = false;
                this.mContext.EndException = t.Exception;
                EZLogger.Error("Exception appeared during execution of task");
                // Flatten merges nested AggregateExceptions, but only the outer message is logged.
                EZLogger.Error(t.Exception.Flatten().Message);

                // A failure keeps the window open by default so the user can read the status text.
                if (false == this.mContext.CloseAtFail)
                {
                    return;
                }
            }

            // The operation is over. The window should be closed.
            if (TaskStatus.RanToCompletion == t.Status)
            {
                EZLogger.Info("Task completed without errors");

                // A run that finished but set EndStatus to false counts as failed and follows
                // CloseAtFail.
                if ((false == this.mContext.EndStatus) && (false == this.mContext.CloseAtFail))
                {
                    return;
                }
                if (false == this.mContext.CloseAtSuccess)
                {
                    return;
                }
            }

            // Reached for a cancelled task too, so cancelling always closes the window.
            this.Close();
        }
    }

    /// <summary>
    /// Shared between the UI thread and the action; the setters push changes to the window through
    /// its Dispatcher.
    /// </summary>
    public class RunTaskWindowContext
    {
        private CancellationToken mCancelToken;
        private object mCustomData;
        private bool mEndStatus = true;
        private Exception mEndException = null;
        private RunTaskWindow mRunTaskWindow = null;

        private string mCurrentTextStatus;
        private double mPercFinished;
        private string mCurrentTask = null;
        /// <summary>
        /// Defaults: close on success, stay open on failure, show the percentage.
        /// </summary>
        private bool mCloseAtSucces = true;
        private bool mCloseAtFail = false;
        private bool mShowPercentage = true;

        /// <summary>
        /// Create a new context
        /// </summary>
        /// <param name="rtw"></param>
        public RunTaskWindowContext(RunTaskWindow rtw)
        {
            this.mRunTaskWindow = rtw;
        }

        /// <summary>
        /// The cancelation token. If it is cancelled the task needs to interrupt the running actions. 
        /// Important is to not delay the cancel request much, because the window might get closed 
        /// before the cancel operation could take effect.
        /// </summary>
        public CancellationToken CancelToken
        {
            get { return this.mCancelToken; }
            set { this.mCancelToken = value; }
        }

        /// <summary>
        /// Custom data for running different actions in a derived window class.
        /// </summary>
        public object CustomData
        {
            get { return this.mCustomData; }
            set { this.mCustomData = value; }
        }

        /// <summary>
        /// Set true if the co-task completed without errors and false otherwise.
        /// </summary>
        public bool EndStatus
        {
            get { return this.mEndStatus; }
            set { this.mEndStatus = value; }
        }

        /// <summary>
        /// If there was any exceptions during execution of co-task,
        /// then it is propagated to here.
        /// </summary>
        public Exception EndException
        {
            get { return this.mEndException; }
            set { this.mEndException = value; }
        }

        public bool CloseAtSuccess
        {
            get { return this.mCloseAtSucces; }
            set { this.mCloseAtSucces = value; }
        }

        public bool CloseAtFail
        {
            get { return this.mCloseAtFail; }
            set { this.mCloseAtFail = value; }
        }

        public bool ShowPercentage
        {
            get { return this.mShowPercentage; }
            set { this.mShowPercentage = value; }
        }

        /// <summary>
        /// The status text which is contained within the textbox. This property
        /// can be changed by the co-task during execution. The GUI will be informed about this.
        /// </summary>
        public string StatusText
        {
            set
            {
                this.mCurrentTextStatus = value;

                if (null != this.mRunTaskWindow)
                {
                    // Dispatcher.Invoke is synchronous, so the action waits until the UI thread
                    // has shown the text.
                    this.mRunTaskWindow.Dispatcher.Invoke(this.mRunTaskWindow.UpdateStatusText);
                }
            }

            get { return this.mCurrentTextStatus; }
        }

        /// <summary>
        /// The progress value is going from 0.0 to 1.0. If the value will be set
        /// from the co-task, the GUI will be informed and the progress bar will be updated.
        /// </summary>
        public double PercFinished
        {
            set
            {
                this.mPercFinished = value;
                // Clamped to [0, 1] to match the progress bar range, e.g. 1.2 is stored as 1.0.
                MathUtils.PutToRange(ref this.mPercFinished, 0.0, 1.0);

                if (null != this.mRunTaskWindow)
                {
                    this.mRunTaskWindow.Dispatcher.Invoke(this.mRunTaskWindow.UpdateProgress);
                }
            }

            get { return this.mPercFinished; }
        }

        /// <summary>
        /// The current task description can be modified from the co-task. In this case 
        /// the actual text of the co-task will be updated in the GUI automatically.
        /// </summary>
        public string CurrentTask
        {
            set
            {
                this.mCurrentTask = value;

                if (null != this.mRunTaskWindow)
                {
                    this.mRunTaskWindow.Dispatcher.Invoke(this.mRunTaskWindow.UpdateCurrentTask);
                }
            }

            get { return this.mCurrentTask; }
        }

        /// <summary>
        /// Add the given line the the status text in a new line.
        /// </summary>
        /// <param name="line"></param>
        public void AppendLineToStatusText(string line)
        {
            // Rebuilds the entire text and sends it all to the UI on each call, so the cost grows
            // with the log length.
            StringBuilder strb = new StringBuilder();
            strb.Append(this.mCurrentTextStatus);
            strb.AppendLine(line);

            this.StatusText = strb.ToString();
        }
    }
}
