/*
 * Serves as the binding source for the main window, offering its actions as commands and the scene
 * list and selection as properties. Each command either creates a command object and runs it or
 * restores the main window, and almost none hold state of their own. Scenes and SelectedScene
 * store nothing: each read pulls fresh data from the workspace or the scene address state. So
 * callers must raise a change through UpdateListOfScenes or UpdateSelectedScene for the bindings
 * to read them again.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Reactivo.Data;
using Reactivo.Data.Scenes;
using Reactivo.Data.Scenes.ColorScene;
using Reactivo.Data.Scenes.Grabber;
using Reactivo.GUI.Settings;
using System.ComponentModel;

namespace Reactivo.GUI
{
    internal class MainWindowViewModel : INotifyPropertyChanged
    {
        public MainWindowViewModel()
        {
            this.DisplayMainWindow = new RelayCommand(c =>
            {
                // Restoring reverses what minimising did: the normal state, the taskbar button
                // back, then focus.
                AppServices.GetMainWindow().WindowState = WindowState.Normal;
                AppServices.GetMainWindow().ShowInTaskbar = true;
                AppServices.GetMainWindow().Activate();

            });

            this.EditScene = new RelayCommand(c =>
            {
                new SceneSettingsCommand().Execute();
            });

            this.AddScreenGrabber = new RelayCommand(c =>
            {
                var cm = new AddSceneCommand();
                // New scenes get a fixed default name; AddSceneCommand decides where they go.
                cm.SetScene(new SceneGrabber {Name = "New Grabber"});
                cm.Execute();
            });

            this.AddColorScene = new RelayCommand(c =>
            {
                var cm = new AddSceneCommand();
                cm.SetScene(new SColor {Name = "New Color"});
                cm.Execute();
            });

            this.Open = new RelayCommand(c =>
            {
                new OpenWorkspaceCommand().Execute();
            });
            this.Save = new RelayCommand(c =>
            {
                var cmd = new SaveWorkspaceCommand();
                // Save and SaveAs share one command and differ only in the prompt flag: false
                // saves without asking, and true asks for a location.
                cmd.SetPromptOnSave(false);
                cmd.Execute();
            });
            this.SaveAs = new RelayCommand(c =>
            {
                var cmd = new SaveWorkspaceCommand();
                cmd.SetPromptOnSave(true);
                cmd.Execute();
            });
            this.New = new RelayCommand(c =>
            {
                var cm = new NewWorkspaceCommand();
                // The workspace is replaced without asking to save the current one first.
                cm.SetSaveDeclined(true);
                cm.Execute();
            });

            this.CopyScene = new RelayCommand(c =>
            {
                new CopySceneCommand().Execute();
            });
            this.PasteScene = new RelayCommand(c =>
            {
                new PasteSceneCommand().Execute();
            });
            this.DeleteScene = new RelayCommand(c =>
            {
                new DeleteSceneCommand().Execute();
            });

            this.SetHotkey = new RelayCommand(c =>
            {
                new AssignHotkeyCommand().Execute();

            });
        }

        /// <summary>
        /// These six commands are created once, when the view model is built, and are bound
        /// directly.
        /// </summary>
        public ICommand GeneralSettings { get; } = new UserSettingsCommand();
        public ICommand ReactivoSettings { get; } = new OpenSettingsCommand();
        public ICommand NanoleafSettings { get; } = new NanoleafSettingsCommand();
        public ICommand EnableDisableWindowsStartup { get; } = new ToggleStartupCommand();
        public ICommand ShowManual { get; } = new ShowHelpCommand();
        public ICommand ShowAbout { get; } = new ShowAboutCommand();

        public ICommand DisplayMainWindow { get; private set; }
        public ICommand EditScene { get; private set; }
        public ICommand CopyScene { get; private set; }
        public ICommand PasteScene { get; private set; }
        public ICommand DeleteScene { get; private set; }
        public ICommand SetHotkey { get; private set; }
        public ICommand AddScreenGrabber { get; private set; }
        public ICommand AddColorScene { get; private set; }
        public ICommand New { get; private set; }
        public ICommand Open { get; private set; }
        public ICommand Save { get; private set; }
        public ICommand SaveAs { get; private set; }

        /// <summary>
        /// Each read builds a new collection from the first bank's scenes only, so the list is
        /// empty when the workspace has no banks and later banks are never shown.
        /// </summary>
        public ObservableCollection<Scene> Scenes
        {
            get
            {
                var banks = AppServices.GetWorkspace().GetElem<WEBanks>();
                var alist = new ObservableCollection<Scene>();
                if (banks.Banks.Count > 0)
                {
                    banks.Banks[0].Scenes.ForEach(s => alist.Add(s));
                }

                return alist;
            }
        }

        public Scene SelectedScene
        {
            // The selection is not stored here; it is looked up from the current scene address
            // each time it is read.
            get => SceneLookup.GetScene(AppServices.GetSceneAddressState().GetAddress());
            set
            {
                // Setting the selection runs SelectSceneCommand instead of storing the value, and
                // the getter then reflects whatever address that command sets.
                var cmd = new SelectSceneCommand();
                cmd.SetScene(value);
                cmd.Execute();
            }
        }

        public void UpdateListOfScenes()
        {
            // Raising the change makes the bindings call the getter again, which builds a fresh
            // collection.
            this.OnPropertyChange("Scenes");
        }

        public void UpdateSelectedScene()
        {
            this.OnPropertyChange("SelectedScene");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChange(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
