using System;

namespace Reactivo.GUI {
  /// <summary>
  /// Event Args for the event that is fired after the hot key has been pressed.
  /// </summary>
  public class HotKeyEventArgs : EventArgs {
    #region Constructors
    public HotKeyEventArgs(HotKey hotKey) {
      HotKey = hotKey;
    }
    #endregion
    #region Properties
    public HotKey HotKey { get; private set; }
    #endregion
    #region Methods
    /// <summary>
    /// Forwards to HotKey, so a null key throws here.
    /// </summary>
    public override string ToString() {
      return HotKey.ToString();
    }
    #endregion
  }
}
