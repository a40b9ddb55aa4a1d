using System;

namespace ValneVio.Abstract_Classes
{
    /// <summary>
    /// A command queued in a CommandMachine.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// A newer command of the same type replaces this one while it waits.
        /// </summary>
        bool CanBeDiscarded { get; }

        /// <summary>
        /// Type of command that must have run first, or null.
        /// </summary>
        Type RequiredExecutedCmd { get; }
    }

    /// <summary>
    /// Runs the commands a CommandMachine hands it.
    /// </summary>
    public interface ICommandMaster
    {
        void Execute(ICommand command);
    }
}
