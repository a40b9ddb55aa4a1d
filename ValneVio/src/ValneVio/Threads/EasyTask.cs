namespace ValneVio.Threads
{
    /// <summary>
    /// State shared by the start, tick and end functions of an EasyThread.
    /// </summary>
    public class EasyTaskContext
    {
        /// <summary>Set to true to end the tick loop.</summary>
        public volatile bool ShouldFinish;
        /// <summary>The object given to Start.</summary>
        public object Data;
        /// <summary>Milliseconds since the tick loop began.</summary>
        public long CTMS;
    }

    /// <summary>
    /// An EasyThread driven by one tick function.
    /// </summary>
    public class EasyTask : EasyThread
    {
        public System.Action<EasyTaskContext> Tick { get => TickFunc; set => TickFunc = value; }
    }
}
