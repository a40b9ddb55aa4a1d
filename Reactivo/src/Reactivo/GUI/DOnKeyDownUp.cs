/*
 * Delegate type for handlers that receive a WPF KeyEventArgs.
 */
using System.Windows.Input;

namespace Reactivo.GUI
{
    public delegate void DOnKeyDownUp(KeyEventArgs e);
}
