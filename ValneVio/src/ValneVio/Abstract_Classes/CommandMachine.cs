/*
 * Queues commands from any thread and runs them in batches through an ICommandMaster. Run adds to
 * the locked queue. ExecuteAllCommands takes the whole queue at once and runs commands that have
 * no prerequisite. It then runs those whose RequiredExecutedCmd type has already run without
 * throwing, in this batch or an earlier one, and puts the rest back for the next call.
 */
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;

namespace ValneVio.Abstract_Classes
{
    public class CommandMachine
    {
        private ICommandMaster _master;
        private EnhancedList<ICommand> _commandList = new EnhancedList<ICommand>();
        /// <summary>
        /// Types that ran without throwing. The list is never cleared, so a prerequisite met once
        /// stays met in later batches.
        /// </summary>
        private List<Type> _executedCmdsTypesList = new List<Type>();

        public CommandMachine(ICommandMaster commandMaster)
        {
            _master = commandMaster;
        }

        /// <summary>
        /// Drops every queued command of exactly the same runtime type whose CanBeDiscarded is
        /// true, then queues the new one last.
        /// </summary>
        public void Run(ICommand command)
        {
            lock (_commandList)
            {
                int index = 0;
                // The index only advances when nothing was removed, because RemoveAt shifts the
                // next element into the current slot.
                while (index < _commandList.Count)
                {
                    if (_commandList[index].CanBeDiscarded && _commandList[index].GetType() == command.GetType())
                    {
                        _commandList.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
                _commandList.Add(command);
            }
        }

        public void ExecuteAllCommands()
        {
            try
            {
                // The queue is copied and emptied under the lock, so commands run without holding
                // it. Anything Run adds meanwhile waits for the next call.
                EnhancedList<ICommand> copy = new EnhancedList<ICommand>();
                lock (_commandList)
                {
                    foreach (ICommand command in _commandList)
                    {
                        copy.Add(command);
                    }
                    _commandList.Clear();
                }

                List<ICommand> commandForRepetition = new List<ICommand>();
                foreach (ICommand command in copy)
                {
                    if (command.RequiredExecutedCmd == null)
                    {
                        ExecuteCommand(command);
                    }
                    else
                    {
                        commandForRepetition.Add(command);
                    }
                }

                // This is a single pass. A deferred command whose prerequisite is a deferred
                // command further down this list isn't run now and goes back to the queue.
                for (int i = 0; i < commandForRepetition.Count; i++)
                {
                    ICommand command = commandForRepetition[i];
                    bool execut = false;
                    foreach (Type type in _executedCmdsTypesList)
                    {
                        if (command.RequiredExecutedCmd == type)
                        {
                            execut = true;
                            break;
                        }
                    }

                    if (execut)
                    {
                        ExecuteCommand(command);
                        // Nulled once tried, even if it threw, so it isn't requeued.
                        commandForRepetition[i] = null;
                    }
                }

                lock (_commandList)
                {
                    // Requeued commands go behind any that Run added during execution, and they
                    // skip Run's discard check.
                    foreach (ICommand removeAddCommand in commandForRepetition)
                    {
                        if (removeAddCommand != null) { _commandList.Add(removeAddCommand); }
                    }
                }
            }
            catch (Exception e)
            {
                // A command's own exception is caught where it runs; any other ends the batch and
                // is only logged.
                ValneVio.SystemUtils.EZLogger.Info("Exception in CommandMachine.ExecuteAllCommands, message: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs one command and records its type. A command that throws is logged and its type is
        /// not recorded, and the rest of the batch still runs.
        /// </summary>
        private void ExecuteCommand(ICommand command)
        {
            try
            {
                _master.Execute(command);
                AddTypeToExecutedList(command.GetType());
            }
            catch (Exception e)
            {
                ValneVio.SystemUtils.EZLogger.Info("Exception in CommandMachine.ExecuteAllCommands, message: " + e.ToString());
            }
        }

        private void AddTypeToExecutedList(Type type)
        {
            foreach (Type t in _executedCmdsTypesList)
            {
                if (t == type) return;
            }

            _executedCmdsTypesList.Add(type);
        }
    }
}
