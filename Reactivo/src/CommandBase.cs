/*
 * Adapts ICommand so subclasses override a parameterless Execute; CanExecute returns true unless
 * overridden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


class CommandBase : ICommand
{
    public event EventHandler CanExecuteChanged;

    public virtual bool CanExecute(object parameter)
    {
        return true;
    }

    public void Execute(object parameter)
    {
        Execute();
    }

    public virtual void Execute() { }
}
