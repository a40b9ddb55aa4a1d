using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace Reactivo.GUI {
  /// <summary>
  /// Registers global hotkeys on a window handle (RegisterHotKey) and raises HotKeyPressed on
  /// WM_HOTKEY.
  /// </summary>
  public class HotKeyHost {
    private const int WM_HOTKEY = 0x0312;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    private readonly IntPtr handle;
    private readonly Dictionary<int, HotKey> hotKeys = new Dictionary<int, HotKey>();
    private int nextId = 0;

    public HotKeyHost(HwndSource hwndSource) {
      handle = hwndSource.Handle;
      hwndSource.AddHook(WndProc);
    }

    /// <summary>
    /// Registers the hotkey; throws HotKeyAlreadyRegisteredException when Windows refuses it
    /// (another program holds the combination).
    /// </summary>
    public void AddHotKey(HotKey hotKey) {
      int id = ++nextId;
      // ModifierKeys' values are the MOD_ALT/MOD_CONTROL/MOD_SHIFT/MOD_WIN flags.
      if (hotKey.Enabled && !RegisterHotKey(handle, id, (uint)hotKey.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(hotKey.Key)))
        throw new HotKeyAlreadyRegisteredException("Hotkey " + hotKey + " is already registered", hotKey, new Win32Exception(Marshal.GetLastWin32Error()));
      hotKeys.Add(id, hotKey);
    }

    public void RemoveHotKey(HotKey hotKey) {
      foreach (KeyValuePair<int, HotKey> pair in hotKeys) {
        if (pair.Value == hotKey) {
          UnregisterHotKey(handle, pair.Key);
          hotKeys.Remove(pair.Key);
          return;
        }
      }
    }

    public void RemoveAll() {
      foreach (int id in hotKeys.Keys)
        UnregisterHotKey(handle, id);
      hotKeys.Clear();
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
      HotKey hotKey;
      if (msg == WM_HOTKEY && hotKeys.TryGetValue(wParam.ToInt32(), out hotKey)) {
        hotKey.OnHotKeyPressed();
        handled = true;
      }
      return IntPtr.Zero;
    }
  }
}
