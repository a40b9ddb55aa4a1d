/*
 * SettingsViewModel wraps a SettContext. Each of its commands runs a newly built command object
 * through Context.RunCommand, and it relays the context's DataChanged and RedrawRequired events to
 * the view as property notifications and a RedrawRequired callback. SettingsWindow creates the
 * view model, binds it as DataContext, and mirrors list box selection into the context's selection
 * set and back. It also registers Ctrl+Shift+G to run the background grab command. Closing the
 * window runs a closing command, unregisters hotkeys, closes the context and then runs
 * SceneHotkeyRegistrar.
 */
using Reactivo.Data;
using Reactivo.Data.Devices;
using Reactivo.GUI.Settings.Commands;
using Shell;
using ValneVio.Performance;
using ValneVio.SystemUtils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Reactivo.GUI.Settings
{
    /// <summary>
    /// Holds a SettContext from construction until Close sets Context to null. Any member that
    /// reads Context after that throws a NullReferenceException.
    /// </summary>
    internal class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The window also passes this same instance to its DrawCanvas, so the canvas and the view
        /// model share one context.
        /// </summary>
        internal SettContext Context { get; private set; } = new SettContext();

        public SettingsViewModel()
        {
            // Init runs before the two handlers below are attached, so if it raises DataChanged or
            // RedrawRequired, this view model does not react.
            Context.RunCommand(new Init());

            Context.DataChanged += OnDataChanged;
            Context.RedrawRequired += OnRedrawRequired;

            // Each invocation builds a new command object, so no command state carries over from
            // one click to the next.
            SearchDevices = new RelayCommand((c) => { Context.RunCommand(new Search()); }, null);
            // The current tool's DeletePressed always runs first, and UpdateWEDevices runs after
            // it.
            DeletePointsCurves = new RelayCommand((c) => { Context.CurrentTool.DeletePressed(); Context.RunCommand(new UpdateWEDevices()); }, null);
            Undo = new RelayCommand((c) => { Context.RunCommand(new DoUndo()); }, null);
            Redo = new RelayCommand((c) => { Context.RunCommand(new DoRedo()); }, null);

            // The list order fixes the indexes used below: 0 is CurveEditTool and 1 is
            // ShapeEditTool. All four tools share Context.BGContext.
            Tools = new ObservableCollection<ToolBase>() {
                new CurveEditTool(Context.BGContext),
                new ShapeEditTool(Context.BGContext),
                new ResizeTool(Context.BGContext),
                new RotateTool(Context.BGContext)
            };

            AddDevice = new RelayCommand((c) => { Context.RunCommand(new AddDevice()); }, null);
            EditDevice = new RelayCommand((c) => { Context.RunCommand(new EditDevice()); }, null);
            DeleteDevice = new RelayCommand((c) => { Context.RunCommand(new DeleteDevice()); }, null);

            SetBrightness = new RelayCommand((c) => { Context.RunCommand(new SetBrightness()); }, null);
            GrabBackground = new RelayCommand((c) => { Context.RunCommand(new GrabBackground()); }, null);
            OpenBackground = new RelayCommand((c) => { Context.RunCommand(new OpenBackground()); }, null);
            ClearBackground = new RelayCommand((c) => { Context.RunCommand(new ClearBackground()); }, null);
            DisplayDeviceWebSettings = new RelayCommand((c) => { Context.RunCommand(new DisplayDeviceWebSettings()); }, null);
            SetGrid = new RelayCommand((c) => { Context.RunCommand(new SetGrid()); }, null);

            // With one or more devices, ShapeEditTool starts selected; with none, CurveEditTool
            // does. The SelectedTool setter also raises PropertyChanged and calls RedrawRequired,
            // but nothing is subscribed to either yet.
            if (Context.CurrentData.Devices.Count > 0)
                SelectedTool = Tools[1];
            else
                SelectedTool = Tools[0];
        }

        /// <summary>
        /// Stored in BGContext rather than here. SettingsWindow sets it in an object initializer
        /// before InitializeComponent runs.
        /// </summary>
        public Window Parent { get => Context.BGContext.GetHostWindow(); set => Context.BGContext.SetHostWindow(value); }

        public ICommand SearchDevices { get; private set; }
        public ICommand AddDevice { get; private set; }
        public ICommand DeletePointsCurves { get; private set; }
        public ICommand Undo { get; private set; }
        public ICommand Redo { get; private set; }

        public ICommand GrabBackground { get; private set; }
        public ICommand OpenBackground { get; private set; }
        public ICommand ClearBackground { get; private set; }

        public ICommand EditDevice { get; private set; }
        public ICommand DeleteDevice { get; private set; }
        public ICommand SetBrightness { get; private set; }
        public ICommand DisplayDeviceWebSettings { get; private set; }
        public ICommand SetGrid { get; private set; }

        /// <summary>
        /// Backed by the context's delegate, so a += from the window reads it, combines it and
        /// writes it back to Context.SelectionChanged.
        /// </summary>
        public Action SelectionChanged { get => Context.SelectionChanged; set => Context.SelectionChanged = value; }
        /// <summary>
        /// Invoked with ?. everywhere, so a null value is simply skipped. The window adds its
        /// redraw handler after construction.
        /// </summary>
        public Action RedrawRequired { get; set; }

        /// <summary>
        /// Every get builds a new collection that copies Context.CurrentData.Devices in order. A
        /// position here therefore equals the position in CurrentData.Devices, and the window's
        /// selection ints rely on that.
        /// </summary>
        public ObservableCollection<ReactivoDevice> Devices
        {
            get
            {
                var devices = new ObservableCollection<ReactivoDevice>();
                Context.CurrentData.Devices.ForEach(d => { devices.Add(d); });
                return devices;
            }
        }
        private ObservableCollection<ToolBase> tools;
        public ObservableCollection<ToolBase> Tools { get => tools; private set => tools = value; }

        /// <summary>
        /// Reads and writes the overlay scene's flag directly and raises no change notification.
        /// </summary>
        public bool HighlightEnabled { get => Context.OverlayScene.IsActivated; set => Context.OverlayScene.IsActivated = value; }
        /// <summary>
        /// The setter redraws before notifying: OnRedrawRequired calls RedrawRequired and then
        /// executes a RenderSceneCommand.
        /// </summary>
        public bool GridEnabled { get => Context.BGContext.GetEditState().GetUseGrid(); set { Context.BGContext.GetEditState().SetUseGrid(value); OnRedrawRequired(); OnPropertyChange(nameof(GridEnabled)); } }

        /// <summary>
        /// The current tool lives in the context. Setting it notifies the binding and asks the view
        /// to redraw, but unlike GridEnabled it runs no RenderSceneCommand.
        /// </summary>
        public ToolBase SelectedTool { get => Context.CurrentTool; set { Context.CurrentTool = value; OnPropertyChange(nameof(SelectedTool)); RedrawRequired?.Invoke(); } }

        /// <summary>
        /// Takes the list positions of the selected devices, loads them into the selection set,
        /// then adds a temporary selection. For example, rows 0 and 2 selected gives [0, 2].
        /// </summary>
        public void SelectDevices(List<int> selectedDevices)
        {
            Context.BGContext.GetSelectionSet().LoadUniverses(selectedDevices);
            Context.AddTemporarySelection();
        }

        public List<int> GetSelectedDevices()
        {
            // Reads the ints back from the selection set in its own order, using GetUniverse on
            // each entry. The window compares them with list positions.
            return Context.BGContext.GetSelectionSet().GetUniverses().Select(sel => sel.GetUniverse()).ToList();
        }

        /// <summary>
        /// After this, Context is null. The window calls this near the end of its Closed handler,
        /// after DataContext has already been cleared.
        /// </summary>
        public void Close()
        {
            Context.Close();
            Context = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers this does nothing, which is the case while the constructor runs.
        /// </summary>
        protected void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handler for Context.DataChanged. Raising PropertyChanged for Devices makes a binding
        /// read the getter again, which builds a new copy; the view is then asked to redraw.
        /// </summary>
        private void OnDataChanged()
        {
            OnPropertyChange(nameof(Devices));
            RedrawRequired?.Invoke();
        }

        /// <summary>
        /// Used for Context.RedrawRequired and the grid setter. The view callback runs first, then
        /// a new RenderSceneCommand executes.
        /// </summary>
        private void OnRedrawRequired()
        {
            RedrawRequired?.Invoke();
            new RenderSceneCommand().Execute();
        }
    }

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : ReactivoMetroWindow
    {
        /// <summary>
        /// Created in the constructor, then closed and set to null in MetroWindow_Closed.
        /// </summary>
        private SettingsViewModel svm;
        /// <summary>
        /// Ctrl+Shift+G, added to the hotkey host on Loaded and removed on Closed.
        /// </summary>
        HotKey grabHotKey = new HotKey(Key.G, ModifierKeys.Control | ModifierKeys.Shift, true);

        public SettingsWindow()
        {
            // Parent is set before InitializeComponent, so BGContext already holds this window
            // before the XAML tree is built.
            svm = new SettingsViewModel()
            {
                Parent = this
            };

            InitializeComponent();

            // PreviewKeyDown tunnels, so Escape is seen here before any child control handles it.
            PreviewKeyDown += HandleEsc;

            LoadIcon("settings.ico");

            // Bindings in the XAML resolve against svm once it is assigned here.
            DataContext = svm;
            // These handlers are added after SettingsViewModel's constructor has finished, so Init
            // and the initial tool selection did not reach them.
            svm.SelectionChanged += OnSelectionChanged;
            svm.RedrawRequired += OnRedraw;
        }

        /// <summary>
        /// The canvas gets the same SettContext as the view model. RemoveAll runs before AddHotKey,
        /// so hotkeys registered earlier are dropped while this window is loaded.
        /// </summary>
        private void ReactivoMetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            drawCanvas.Canvas = new DrawCanvas()
            {
                SettContext = svm.Context
            };

            grabHotKey.HotKeyPressed += GrabHotKey_HotKeyPressed;
            AppServices.GetHotKeyHost().RemoveAll();
            try
            {
                AppServices.GetHotKeyHost().AddHotKey(grabHotKey);
            }
            catch (Exception)
            {
                EZLogger.Error("Hotkey for background grabbing is already used by another application");
            }

            // Runs last, once the canvas exists and the hotkey is either registered or has failed.
            svm.Context.RunCommand(new OnSettingsWindowLoaded());
        }

        /// <summary>
        /// Teardown order matters. The closing command runs while the context is still alive, then
        /// the hotkey is removed and its handler detached. DataContext is cleared so bindings stop
        /// reading svm, and only then is svm closed and dropped. SceneHotkeyRegistrar runs after
        /// RemoveAll.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            svm.Context.RunCommand(new OnSettingsWindowClosed());
            AppServices.GetHotKeyHost().RemoveHotKey(grabHotKey);
            AppServices.GetHotKeyHost().RemoveAll();
            grabHotKey.HotKeyPressed -= GrabHotKey_HotKeyPressed;
            DataContext = null;
            svm.Close();
            svm = null;

            new SceneHotkeyRegistrar().Execute();
        }

        /// <summary>
        /// Uses the same GrabBackground command object that the view model exposes to bindings.
        /// </summary>
        private void GrabHotKey_HotKeyPressed(object sender, HotKeyEventArgs e)
        {
            svm.GrabBackground.Execute(null);
        }

        /// <summary>
        /// Delete works with any modifiers. Ctrl+Z and Ctrl+Y fire only when Control is the sole
        /// modifier, because Modifiers is compared for equality; Ctrl+Shift+Z does nothing.
        /// </summary>
        private void ReactivoMetroWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                svm.DeletePointsCurves.Execute(null);
            }

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Z)
                {
                    svm.Undo.Execute(null);
                }

                if (e.Key  == Key.Y)
                {
                    svm.Redo.Execute(null);
                }
            }
        }

        /// <summary>
        /// Set while OnSelectionChanged writes IsSelected on list items, so the SelectionChanged
        /// events those writes raise are not fed back into the view model.
        /// </summary>
        bool updating = false;

        /// <summary>
        /// Rebuilds the whole selection from the list box. Each item found in SelectedItems
        /// contributes its position, so selecting items 1 and 3 sends [1, 3].
        /// </summary>
        private void LbDevices_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (updating)
                return;

            var selectedDevices = new List<int>();
            for (int cnt = 0; cnt < lbDevices.Items.Count; cnt++)
            {
                var dev = lbDevices.Items[cnt];
                var itm = (System.Windows.Controls.ListBoxItem)lbDevices.ItemContainerGenerator.ContainerFromItem(dev);
                if (lbDevices.SelectedItems.Contains(dev))
                    selectedDevices.Add(cnt);
            }

            // The canvas is redrawn directly here, without going through RedrawRequired.
            svm.SelectDevices(selectedDevices);
            drawCanvas.Redraw();
        }

        private void LbDevices_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                svm.DeleteDevice.Execute(null);
            }
        }

        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            svm.SetGrid.Execute(null);
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Escape closes with DialogResult set to true, while bOK_Click only calls Close. Setting
        /// DialogResult requires that the window was opened with ShowDialog.
        /// </summary>
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Pushes the context's selection into the list box. Each item's container is selected
        /// exactly when its position is among the returned ints; for example, [1] selects only item
        /// 1. Items with no generated container, such as virtualized rows, are skipped. The
        /// updating flag keeps LbDevices_SelectionChanged from echoing these changes, and the
        /// canvas redraws afterwards.
        /// </summary>
        private void OnSelectionChanged()
        {
            updating = true;
            var selectedDevices = svm.GetSelectedDevices();

            for (int cnt = 0; cnt < lbDevices.Items.Count; cnt++)
            {
                var dev = lbDevices.Items[cnt];
                var itm = (System.Windows.Controls.ListBoxItem)lbDevices.ItemContainerGenerator.ContainerFromItem(dev);
                if (itm != null)
                    itm.IsSelected = selectedDevices.Contains(cnt);
            }

            updating = false;
            drawCanvas.Redraw();
        }

        private void OnRedraw()
        {
            drawCanvas.Redraw();
        }
    }
}
