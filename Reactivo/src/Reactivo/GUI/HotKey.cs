using System;
using System.Windows.Input;

namespace Reactivo.GUI {
  /// <summary>
  /// A global hotkey: key and modifiers, registered through HotKeyHost.
  /// </summary>
  public class HotKey {
    public HotKey(Key key, ModifierKeys modifiers, bool enabled) {
      Key = key;
      Modifiers = modifiers;
      Enabled = enabled;
    }

    public Key Key { get; private set; }
    public ModifierKeys Modifiers { get; private set; }
    /// <summary>
    /// Only an enabled hotkey is registered with Windows.
    /// </summary>
    public bool Enabled { get; set; }

    public event EventHandler<HotKeyEventArgs> HotKeyPressed;

    internal void OnHotKeyPressed() {
      HotKeyPressed?.Invoke(this, new HotKeyEventArgs(this));
    }

    public override string ToString() {
      return Modifiers == ModifierKeys.None ? Key.ToString() : Modifiers.ToString().Replace(", ", " + ") + " + " + Key;
    }
  }
}
