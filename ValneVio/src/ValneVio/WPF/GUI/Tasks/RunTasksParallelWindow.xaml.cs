/*
 * Runs a list of ITaskToRun jobs on thread-pool tasks, at most MaxParallelTasks at a time, and
 * shows progress for each job and for the whole list while the window is open. Loading the window
 * starts a BackgroundWorker whose loop starts new jobs and reaps finished ones. Its progress
 * reports run Bw_ProgressChanged on the UI thread, which reads the shared runningTasks list under
 * the same lock. Closing the window asks every job to finish, cancels the worker and blocks until
 * it stops. When the worker ends by itself, the window closes with DialogResult true on success or
 * false if a job faulted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ValneVio;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// Interaction logic for RunTasksParallelWindow.xaml
    /// </summary>
    public partial class RunTasksParallelWindow : Window
    {
        /// <summary>
        /// Index of the next job in TasksToRun to start, so it is also the count of jobs started so
        /// far. The worker resets it to 0 at the start of each run.
        /// </summary>
        int lastRunTaskIndex = 0;

        int maxParallelTasks = 4;

        public int MaxParallelTasks
        {
            get { return maxParallelTasks; }
            set { maxParallelTasks = value; }
        }



        /// <summary>
        /// Set this list and MaxParallelTasks before the window is shown, because the worker starts
        /// reading them as soon as the window loads.
        /// </summary>
        List<ITaskToRun> tasksToRun = new List<ITaskToRun>();

        public List<ITaskToRun> TasksToRun
        {
            get { return tasksToRun; }
            set { tasksToRun = value; }
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="RunTasksParallelWindow"/> class.
        /// </summary>
        public RunTasksParallelWindow()
        {
            InitializeComponent();
        }


        BackgroundWorker bw = new BackgroundWorker();

        bool isClosing = false;

        /// <summary>
        /// Jobs that have started and have not yet been reaped, each paired with its task. Both the
        /// worker thread and the UI thread use this list, so both lock on it.
        /// </summary>
        List<(Task task, ITaskToRun taskInfo)> runningTasks = new List<(Task task, ITaskToRun taskInfo)>();


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {


            bw.DoWork += Bw_DoWork;
            bw.ProgressChanged += Bw_ProgressChanged;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;

            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;

            bw.RunWorkerAsync();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            isClosing = true;

            // Flags every job, including ones not yet started, so that a job started afterwards
            // also sees the request.
            TasksToRun.ForEach(f => f.ShouldFinish = true);


            bw.CancelAsync();

            // Blocks the close until the worker stops. Pumping messages meanwhile lets the
            // worker's posted progress and completion events still run on this thread.
            while (true)
            {
                if (!bw.IsBusy)
                    break;
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            StringBuilder str = new StringBuilder();

            double totalProgress = 0;
            double runningProgress = 0;

            int runningTasksCount = 0;

            lock (runningTasks)
            {
                for (var i = 0; i < runningTasks.Count; i++)
                {
                    var runningTask = runningTasks[i];

                    // Shows the job's fraction done as a two-digit percentage: RelFinish 0.456
                    // gives (int)45.6 = 45, printed as "45%".
                    str.AppendLine($"Task {i + 1}: {(int)(runningTask.taskInfo.RelFinish * 100):00}% {runningTask.taskInfo.ActualTaskDescription}");
                    runningProgress += runningTask.taskInfo.RelFinish;
                }

                runningTasksCount = runningTasks.Count;

                // Jobs started minus jobs still running gives the number of finished jobs, clamped
                // to the length of the list.
                int counter = lastRunTaskIndex - runningTasksCount;

                MathUtils.PutToRange(ref counter, 0, TasksToRun.Count);

                totalProgress = (double)counter / TasksToRun.Count;

                // Finished jobs count in full and running jobs by their fraction; the average
                // multiplied by the count reduces to runningProgress / TasksToRun.Count. For
                // example, with 10 jobs, 6 started and 4 running at 0.5 each, counter is 2, so the
                // total is 0.2 + 2.0/10 = 0.4 and the bar shows 40.
                if (runningTasksCount > 0)
                    totalProgress += (runningProgress / runningTasksCount) * runningTasksCount / TasksToRun.Count;
            }

            statusLabel.Content = str.ToString();
            progressBar.Value = (int)(100.0 * totalProgress);
        }

        /// <summary>
        /// Runs on the worker thread: every 50 ms drops completed jobs, starts new ones up to
        /// MaxParallelTasks in list order, and reports progress. It exits when no job is running
        /// and none is left to start, or rethrows the exception of a job that faulted.
        /// </summary>
        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            lastRunTaskIndex = 0;

            while (true)
            {
                if (worker.CancellationPending)
                {
                    // Every running job is asked to finish and the worker then waits for all of
                    // them, so cancellation returns only after each started job has ended.
                    lock (runningTasks)
                    {
                        foreach (var task in runningTasks)
                        {
                            task.taskInfo.ShouldFinish = true;
                        }
                    }

                    List<Task> waitTasks = new List<Task>();

                    foreach (var task in runningTasks)
                    {
                        waitTasks.Add(task.task);
                    }

                    Task.WaitAll(waitTasks.ToArray());

                    // Marks the run as cancelled; Bw_RunWorkerCompleted sees this as e.Cancelled.
                    e.Cancel = true;
                    return;
                }

                lock (runningTasks)
                {
                    for (var runningJobIndex = 0; runningJobIndex < runningTasks.Count; runningJobIndex++)
                    {
                        if (runningTasks[runningJobIndex].task.IsCompleted)
                        {
                            // Waiting on a faulted task rethrows its exception wrapped in an
                            // AggregateException, which ends DoWork. The BackgroundWorker then
                            // passes it on as e.Error.
                            if (runningTasks[runningJobIndex].task.IsFaulted)
                                runningTasks[runningJobIndex].task.Wait();

                            runningTasks.RemoveAt(runningJobIndex);
                            // Steps the index back so the element that moved into the removed slot
                            // is checked as well.
                            runningJobIndex--;
                        }
                    }

                    while (runningTasks.Count < MaxParallelTasks)
                    {
                        if (lastRunTaskIndex == TasksToRun.Count)
                            break;

                        // Copied into a loop-local variable so each lambda captures its own job
                        // rather than the changing index.
                        var task = TasksToRun[lastRunTaskIndex];

                        var newTask = Task.Factory.StartNew(() => task.DoWork());

                        runningTasks.Add((newTask, TasksToRun[lastRunTaskIndex]));

                        lastRunTaskIndex++;

                        System.Diagnostics.Trace.WriteLine("Running task " + lastRunTaskIndex);
                    }

                    // Ends the loop once nothing is running and nothing is left to start. An empty
                    // TasksToRun ends it on the first pass, before any progress is reported.
                    if (runningTasks.Count == 0)
                        break;
                }
                // The percentage passed here is not used; Bw_ProgressChanged recomputes progress
                // from runningTasks.
                worker.ReportProgress(0);

                System.Threading.Thread.Sleep(50);
            }

        }

        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run, or any run ending while Window_Closing is already closing the
            // window, skips DialogResult and Close.
            if (e.Cancelled || isClosing)
            {
                return;
            }

            // A faulted job leaves e.Error set, which gives DialogResult false; a run that
            // finishes cleanly gives true.
            DialogResult = e.Error == null;

            this.Close();
        }
    }
}
