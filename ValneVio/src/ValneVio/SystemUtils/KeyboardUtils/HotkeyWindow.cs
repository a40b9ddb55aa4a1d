using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValneVio.SystemUtils.KeyboardUtils
{
    /// <summary>
    /// Modifier keys of a hotkey; the values match ModifierKeys and the MOD_* flags of RegisterHotKey.
    /// </summary>
    [Flags]
    public enum eKeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    /// <summary>
    /// A key with its modifiers.
    /// </summary>
    public class Hotkey
    {
        public Key Key { get; set; } = Key.None;
        public eKeyModifiers Modifiers { get; set; } = eKeyModifiers.None;

        public override string ToString()
        {
            return Modifiers == eKeyModifiers.None ? Key.ToString() : Modifiers.ToString().Replace(", ", " + ") + " + " + Key;
        }
    }

    /// <summary>
    /// Dialog that captures the next key pressed, with its modifiers, as a hotkey.
    /// </summary>
    public class HotkeyWindow : Window
    {
        private readonly TextBlock keyText = new TextBlock { Text = "Press the hotkey", Margin = new Thickness(10), FontSize = 16 };

        public Hotkey Hotkey { get; } = new Hotkey();

        public HotkeyWindow()
        {
            Title = "Hotkey";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Button ok = new Button { Content = "OK", Width = 75, Margin = new Thickness(5), IsEnabled = false };
            Button cancel = new Button { Content = "Cancel", Width = 75, Margin = new Thickness(5) };
            ok.Click += (s, e) => DialogResult = true;
            cancel.Click += (s, e) => DialogResult = false;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { MinWidth = 250 };
            panel.Children.Add(keyText);
            panel.Children.Add(buttons);
            Content = panel;

            // Every key goes to the hotkey, so the buttons are clicked with the mouse.
            PreviewKeyDown += (s, e) =>
            {
                e.Handled = true;
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt ||
                    key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin)
                    return;
                Hotkey.Key = key;
                Hotkey.Modifiers = (eKeyModifiers)Keyboard.Modifiers;
                keyText.Text = Hotkey.ToString();
                ok.IsEnabled = true;
            };
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
    }
}
