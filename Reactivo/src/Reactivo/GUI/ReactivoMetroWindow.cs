/*
 * A MahApps window base that remembers each window's position, size and state between runs, keyed
 * by NameInStorage. On initialization it routes the window's preview key events to overridable
 * handlers. It then restores the saved rectangle and state from a dictionary held in the shared
 * ini storage item. On closing it writes the current rectangle and state back into that same
 * dictionary. ReactivoMetroWindowStorage is the ini item that reads and writes this dictionary as
 * MetroWindow XML elements, each with a Name attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using ValneVio.IniFile;
using ValneVio.SystemUtils;
using ValneVio.WPF.GUI.WindowUtils;
using ValneVio.WPF;
using ValneVio.Xml;
using System.Xml;

namespace Reactivo.GUI
{
    public partial class ReactivoMetroWindow : MetroWindow
    {
        /// <summary>
        /// When false, OnInitialized restores only Left and Top and keeps the window's own Width
        /// and Height.
        /// </summary>
        private bool applySize = true;

        public ReactivoMetroWindow()
        {
        }
        public static void MoveWindowToVisibleArea(Window w)
        {
            w.MoveWindowToVisibleArea();
        }
        /// <summary>
        /// Key into the stored window dictionary, defaulting to the runtime type name. Two open
        /// windows of the same type therefore share one saved entry, and the one closed last wins.
        /// </summary>
        protected virtual string NameInStorage => GetType().Name;

        protected bool ApplySize { get => applySize; set => applySize = value; }

        /// <summary>
        /// The executable's folder, ending with a separator.
        /// </summary>
        protected static string ExeDirWithEndSlash => ImportantWindowsDirectories.GetExePath();

        /// <summary>
        /// Setter-only: the value is a path relative to the executable folder. The frame decoded
        /// from that file is passed through WPFUtils.CopyBitmapSource before it is assigned to
        /// Icon.
        /// </summary>
        protected string IconWithNoBug
        {
            set
            {
                var fromUri = BitmapFrame.Create(new Uri(ExeDirWithEndSlash + value, UriKind.RelativeOrAbsolute));
                Icon = WPFUtils.CopyBitmapSource(fromUri);
            }
        }

        /// <summary>
        /// Appends NameInStorage to Path.GetDirectoryName of the app data directory, which is its
        /// parent unless the path ends with a separator. Each get checks the disk and creates the
        /// folder if it is missing.
        /// </summary>
        protected string InitDirectory
        {
            get
            {
                var dir = Path.GetDirectoryName(AppEnvironment.GetAppDataDirectory()) + "\\" + NameInStorage;
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public void AddKeyDownEvent(FrameworkElement control, DOnKeyDownUp keyDown)
        {
        }
        public void RemoveKeyDownEvent(FrameworkElement control)
        {
        }
        public void AddKeyUpEvent(FrameworkElement control, DOnKeyDownUp keyDown)
        {
        }
        public void RemoveKeyUpEvent(FrameworkElement control)
        {
        }

        /// <summary>
        /// Subclass hook called from PreviewKeyDown. The returned bool is ignored by
        /// StaticWindow_KeyDown, so overrides must set e.Handled to stop the key from routing
        /// further.
        /// </summary>
        protected virtual bool OnStaticWindowKeyDown(KeyEventArgs e)
        {
            return true;
        }

        protected virtual bool OnStaticWindowKeyUp(KeyEventArgs e)
        {
            return true;
        }

        private void StaticWindow_KeyDown(object sender, KeyEventArgs e)
        {
            OnStaticWindowKeyDown(e);
        }

        private void StaticWindow_KeyUp(object sender, KeyEventArgs e)
        {
            OnStaticWindowKeyUp(e);
        }

        protected void LoadIcon(string filePath = "reactivo.ico")
        {
            IconWithNoBug = filePath;
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Preview events tunnel from the window down to the focused element, so these handlers
            // see every key before any child control does.
            PreviewKeyDown += StaticWindow_KeyDown;
            PreviewKeyUp += StaticWindow_KeyUp;

            base.OnInitialized(e);

            // With no saved entry, as on the first run for this window name, the window keeps its
            // XAML size and position.
            if (!StoredWindows.ContainsKey(NameInStorage))
                return;

            Left = StoredWindows[NameInStorage].Rect.Left;
            Top = StoredWindows[NameInStorage].Rect.Top;

            if (applySize)
            {
                Width = StoredWindows[NameInStorage].Rect.Width;
                Height = StoredWindows[NameInStorage].Rect.Height;
            }

            // A window closed while minimized keeps its default state on reopening instead of
            // starting minimized.
            if (StoredWindows[NameInStorage].State != WindowState.Minimized)
            {
                WindowState = StoredWindows[NameInStorage].State;
            }

            // Called last, so it works on the restored position and size.
            MoveWindowToVisibleArea(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // A null or empty name saves nothing.
            if (string.IsNullOrEmpty(NameInStorage))
                return;

            if (StoredWindows.ContainsKey(NameInStorage))
            {
                // Width and Height are stored even when ApplySize is false; only the restore skips
                // them.
                StoredWindows[NameInStorage].Rect = new System.Windows.Rect(Left, Top, Width, Height);
                StoredWindows[NameInStorage].State = WindowState;
            }
            else
                StoredWindows.Add(NameInStorage, new WindowScreenState(new System.Windows.Rect(Left, Top, Width, Height), WindowState));

            base.OnClosing(e);
        }

        /// <summary>
        /// Looked up on every access from the global ini items, so every read and write goes
        /// straight into the dictionary that ReactivoMetroWindowStorage saves.
        /// </summary>
        private Dictionary<string, WindowScreenState> StoredWindows => AppServices.GetIniItems().GetItem<ReactivoMetroWindowStorage>().WindowDimensions;
    }

    /// <summary>
    /// Ini item named MetroWindow that holds one WindowScreenState per window name.
    /// </summary>
    class ReactivoMetroWindowStorage : IIniFileItem2
    {
        private Dictionary<string, WindowScreenState> windowDimensions = new Dictionary<string, WindowScreenState>();

        public ReactivoMetroWindowStorage()
        {
        }

        public string Name => "MetroWindow";

        public Dictionary<string, WindowScreenState> WindowDimensions => windowDimensions;

        /// <summary>
        /// Adds an entry for each MetroWindow child that has a Name attribute and whose
        /// WindowScreenState loads successfully. Other nodes are skipped, and the method returns
        /// true regardless. Dictionary.Add throws on a repeated Name.
        /// </summary>
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node.Name == "MetroWindow" && XmlUtils.GetNodeAttribute(node, "Name", out string name))
                {
                    var storedWindow = new WindowScreenState();
                    if (storedWindow.Load(loadFile, node))
                        WindowDimensions.Add(name, storedWindow);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one MetroWindow element per entry, with the key as the Name attribute and the
        /// state's own data inside, which is the shape Load reads back.
        /// </summary>
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var entry in WindowDimensions)
            {
                XmlElement childNode = saveFile.XmlDoc.CreateElement("MetroWindow");
                XmlUtils.AppendAttribute(saveFile.XmlDoc, childNode, "Name", entry.Key);
                entry.Value.Save(saveFile, childNode);
                parent.AppendChild(childNode);
            }
        }
    }
}
