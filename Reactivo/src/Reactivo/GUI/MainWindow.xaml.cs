/*
 * Runs the application's main window and keeps it reachable from a Windows Forms tray icon after
 * minimising has removed its taskbar button. The constructor registers the window with
 * AppServices, binds the main view model and puts up the tray icon. Left-clicking the icon runs
 * the view model's DisplayMainWindow command to bring the window back, and right-clicking opens
 * the window's context menu. Load, first render and close each hand their work to a command
 * object, and closing also disposes the icon.
 */
using MahApps.Metro.Controls;
using Reactivo.GUI.Settings;
using ValneVio.SystemUtils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace Reactivo.GUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ReactivoMetroWindow
    {
        // The way back once minimising has dropped the taskbar button.
        private readonly NotifyIcon notifyIcon = new NotifyIcon();

        public MainWindow()
        {
            // The view model's DisplayMainWindow command reaches this window through
            // AppServices.GetMainWindow, so the window is registered first, before the XAML is
            // built.
            AppServices.SetMainWindow(this);
            InitializeComponent();

            LoadIcon("Reactivo.GUI.Images.ReactivoIco.ico");

            this.DataContext = AppServices.GetMainViewModel();
            // The menu item's check mark mirrors the real startup setting, and it is read again
            // before each time the menu is shown.
            this.miStartWithWin.IsChecked = ToggleStartupCommand.IsStartupEnabled();

            // The tray icon is read from a file beside the executable, and the icon text follows
            // the window title.
            notifyIcon.Icon = new System.Drawing.Icon(ExeDirWithEndSlash + "Reactivo.GUI.Images.ReactivoIco.ico");
            notifyIcon.Text = Title;
            notifyIcon.MouseClick += NotifyIcon_MouseClick;
            notifyIcon.Visible = true;
        }

        #region Events

        /// <summary>
        /// Left click opens the window; right click shows its context menu (Open / Start with
        /// Windows / Exit).
        /// </summary>
        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The startup state may have been changed elsewhere since the menu was last shown,
                // so it is read again first.
                this.miStartWithWin.IsChecked = ToggleStartupCommand.IsStartupEnabled();
                this.ContextMenu.IsOpen = true;
            }
            else
            {
                // Other buttons count as a left click; OnOpenClick does not use its event
                // arguments, so null is passed for them.
                OnOpenClick(sender, null);
            }
        }

        /// <summary>
        /// Logs the hotkey, then opens the scene bound to it through OpenSceneByHotKeyCommand.
        /// </summary>
        public void SceneHotkey_HotKeyPressed(object sender, HotKeyEventArgs e)
        {
            EZLogger.Info("[MainWindow], HotKeyPressed: " + e.ToString());

            var cmd = new OpenSceneByHotKeyCommand();
            cmd.SetHotKey(e.HotKey);
            cmd.Execute();
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            new InitializeCommand().Execute();

            // If the DirectX surface cannot render after initialisation, a notice is shown in
            // place of the render.
            if (!dxForm.IsReadyForRendering)
            {
                tbNoDX.Visibility = Visibility.Visible;
            }
        }

        private void ReactivoMetroWindow_ContentRendered(object sender, EventArgs e)
        {
            // Runs after the first frame has been drawn, so the first-run setup appears over a
            // visible window.
            new FirstRunSetupCommand().Execute();
        }

        private void ReactivoMetroWindow_Closed(object sender, EventArgs e)
        {
            // The tray icon is disposed before the close command runs.
            notifyIcon.Dispose();
            new CloseWindowCommand().Execute();
        }

        private void ReactivoMetroWindow_StateChanged(object sender, EventArgs e)
        {
            // Only minimising hides the taskbar button; DisplayMainWindow turns it back on when
            // the window is restored.
            if (WindowState != WindowState.Minimized)
            {
                return;
            }

            ShowInTaskbar = false;
        }

        private void OnOpenClick(object sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            AppServices.GetMainViewModel().DisplayMainWindow.Execute(null);
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            EZLogger.LogFunctionNameInfo();
            this.Close();
        }

        private void MiStartWithWin_Click(object sender, RoutedEventArgs e)
        {
            new ToggleStartupCommand().Execute();
            // The check mark is read back from the startup state after the toggle, not simply
            // inverted.
            this.miStartWithWin.IsChecked = ToggleStartupCommand.IsStartupEnabled();
        }

        #endregion
    }
}
