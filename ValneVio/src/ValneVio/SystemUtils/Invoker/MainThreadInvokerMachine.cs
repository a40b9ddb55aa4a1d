using System.Windows.Threading;

namespace ValneVio.SystemUtils.Invoker
{
    /// <summary>
    /// A piece of work to be run on the main thread; Result holds what it gave.
    /// </summary>
    public abstract class InvokationCommand
    {
        public abstract void Invoke();
        public abstract object Result { get; }
    }

    /// <summary>
    /// Runs commands on the main thread's dispatcher and waits for them.
    /// </summary>
    public static class MainThreadInvokerMachine
    {
        public static Dispatcher MainDispatcher = Dispatcher.CurrentDispatcher;

        public static object InvokeCommand(InvokationCommand command)
        {
            if (MainDispatcher.CheckAccess())
                command.Invoke();
            else
                MainDispatcher.Invoke(command.Invoke);
            return command.Result;
        }
    }
}
