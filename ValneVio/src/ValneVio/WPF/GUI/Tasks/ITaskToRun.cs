namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// A job run by RunTaskWindow / RunTasksParallelWindow, which poll its progress.
    /// </summary>
    public interface ITaskToRun
    {
        /// <summary>Fraction of completion, 0.0 to 1.0.</summary>
        double RelFinish { get; }

        /// <summary>Set by the runner to ask DoWork to stop early.</summary>
        bool ShouldFinish { set; }

        string ActualTaskDescription { get; }

        void DoWork();
    }
}
