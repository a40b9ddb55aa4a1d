// Stand-in for MahApps.Metro's dialogs: a plain MessageBox and a small progress window.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK : MessageBoxButton.OKCancel;
            var answer = window != null ? MessageBox.Show(window, message, title, buttons) : MessageBox.Show(message, title, buttons);
            return Task.FromResult(answer == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return Task.FromResult(new ProgressDialogController(window, title, message, isCancelable, settings ?? new MetroDialogSettings()));
        }
    }

    /// <summary>
    /// A small modeless window with a message, a progress bar and, if cancelable, a button that
    /// closes it.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window window;
        private bool closed;

        /// <summary>True once the user pressed the dialog's negative (cancel) button.</summary>
        public bool IsCanceled { get; private set; }
        private readonly TextBlock text = new TextBlock { Margin = new Thickness(10) };
        private readonly ProgressBar bar = new ProgressBar { Height = 16, Margin = new Thickness(10), Maximum = 1 };

        internal ProgressDialogController(Window owner, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            text.Text = message;
            var panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(bar);
            if (isCancelable)
            {
                var cancel = new Button { Content = settings.NegativeButtonText, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
                cancel.Click += (s, e) => { IsCanceled = true; window.Close(); };
                panel.Children.Add(cancel);
            }
            window = new Window { Title = title, Content = panel, Width = 360, SizeToContent = SizeToContent.Height, Owner = owner, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            window.Closed += (s, e) => closed = true;
            window.Show();
        }

        public void SetProgress(double value)
        {
            window.Dispatcher.Invoke(() => bar.Value = value);
        }

        public void SetMessage(string message)
        {
            window.Dispatcher.Invoke(() => text.Text = message);
        }

        public Task CloseAsync()
        {
            window.Dispatcher.Invoke(() => { if (!closed) window.Close(); });
            return Task.CompletedTask;
        }
    }
}
