using System.Reflection;

namespace ValneVio.Performance
{
    /// <summary>
    /// An instance whose methods AvoidMultipleCalling queues; among queued calls of one method
    /// only those with the highest Weight run.
    /// </summary>
    public interface ICaller
    {
        int Weight { get; }
    }

    /// <summary>
    /// One queued call of AvoidMultipleCalling.
    /// </summary>
    public class CallEntry
    {
        public ICaller Caller;
        public MethodInfo Method;
        public object[] Args;

        public CallEntry(ICaller caller, MethodInfo method, object[] args)
        {
            Caller = caller;
            Method = method;
            Args = args;
        }
    }
}
