namespace ValneVio.SystemUtils
{
    /// <summary>
    /// What a long-running work function reports its progress (0-100) and result to.
    /// </summary>
    public interface IProgressReceiver
    {
        void SetProgress(int progress);
        object[] GetData();
        bool EndStatus { get; set; }
        string EndMessage { get; set; }
    }

    public delegate void ProgressThreadDelegate(IProgressReceiver receiver);
}
