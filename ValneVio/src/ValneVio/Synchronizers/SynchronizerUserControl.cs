/*
 * Base user control that notifies subscribers through a parameterless callback field and, on
 * Close, lets the subclass tear down its GUI before detaching every subscriber.
 */
using ValneVio.SystemUtils;
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.Synchronizers
{
    public abstract class SynchronizerUserControl : System.Windows.Controls.UserControl
    {
        public MiscSystemUtils.DVoid synchronizerChanged;

        protected SynchronizerUserControl()
        {
        }

        public void Close()
        {
            CloseGUI();
            // Cleared after CloseGUI, so changes raised during teardown still reach subscribers.
            synchronizerChanged = null;
        }

        protected void SynchronizerChanged()
        {
            if (synchronizerChanged != null)
                synchronizerChanged?.Invoke();
        }

        protected abstract void CloseGUI();
    }
}
