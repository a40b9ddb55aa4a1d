using System.Windows.Input;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// A control that handles the keys while it has the focus; returns true when it used the key.
    /// </summary>
    public interface FocusedUC
    {
        bool FocusedKeyDown(KeyEventArgs e);
        bool FocusedKeyUp(KeyEventArgs e);
    }
}
