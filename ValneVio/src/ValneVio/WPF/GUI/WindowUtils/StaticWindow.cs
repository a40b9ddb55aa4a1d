/*
 * A base window that remembers placement for each window kind across openings. A static dictionary
 * keyed by NameInStorage, the runtime type name unless overridden, takes position, size and state
 * in OnClosing and gives them back in OnInitialized. All windows that share a key share one
 * record. SaveWindows and LoadWindows write the dictionary to XML and read it back as storage
 * elements with a record attribute, and ResetWindowDimensions empties it.
 */
using ValneVio.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;

namespace ValneVio.WPF.GUI.WindowUtils
{
    public class StaticWindow
    : Window
    {
        #region static
        private static Dictionary<string, WindowScreenState> mWindowsDimensions
            = new Dictionary<string, WindowScreenState>();
        #endregion
        #region variables
        bool applySize = true;
        #endregion
        #region properties
        protected virtual string NameInStorage
        {
            get => this.GetType().Name;
        }
        protected bool ApplySize
        {
            get => applySize;
            set => applySize = value;
        }
        /// <summary>
        /// Builds a pack URI under Resources/GUI/ from the given file name, then assigns a copy of
        /// the loaded bitmap made by WPFUtils.CopyBitmapSource.
        /// </summary>
        protected string IconWithNoBug
        {
            set
            {
                Uri uri = new Uri(@"pack://application:,,,/Resources/GUI/" + value, UriKind.RelativeOrAbsolute);
                Icon = WPFUtils.CopyBitmapSource(BitmapFrame.Create(uri));
            }
        }
        #endregion
        public StaticWindow()
        {
            // OnInitialized later replaces this with SystemColors.ControlBrush.
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.SystemColors.WindowColor);
        }

        protected override void OnInitialized(EventArgs e)
        {
            Background = SystemColors.ControlBrush;
            base.OnInitialized(e);
            // A window with no stored record keeps its own layout. Size is restored only when
            // ApplySize is true, and a saved Minimized state is not reapplied.
            if (!mWindowsDimensions.ContainsKey(NameInStorage)) return;
            Left = mWindowsDimensions[NameInStorage].Rect.Left;
            Top = mWindowsDimensions[NameInStorage].Rect.Top;
            if (applySize)
            {
                Width = mWindowsDimensions[NameInStorage].Rect.Width;
                Height = mWindowsDimensions[NameInStorage].Rect.Height;
            }
            if (mWindowsDimensions[NameInStorage].State != WindowState.Minimized)
                WindowState = mWindowsDimensions[NameInStorage].State;

            // If the restored top-left corner lies on no screen, the window is centred on the
            // first screen. On a 1920 by 1080 screen at 0,0, an 800 by 600 window gets Left 560
            // and Top 240.
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                System.Drawing.Rectangle r = screen.Bounds;
                if (r.Contains((int)Left, (int)Top)) return;
            }
            if (System.Windows.Forms.Screen.AllScreens.Length == 0) return;
            System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.AllScreens[0];
            Left = scr.Bounds.Left + scr.Bounds.Width / 2 - Width / 2;
            Top = scr.Bounds.Top + scr.Bounds.Height / 2 - Height / 2;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // An empty NameInStorage stores nothing. An existing record is updated in place, and a
            // new key gets a new record.
            if (string.IsNullOrEmpty(NameInStorage))
            {
            }
            else if (mWindowsDimensions.ContainsKey(NameInStorage))
            {
                mWindowsDimensions[NameInStorage].Rect = new Rect(Left, Top, Width, Height);
                mWindowsDimensions[NameInStorage].State = WindowState;
            }
            else mWindowsDimensions.Add(NameInStorage, new WindowScreenState(new Rect(Left, Top, Width, Height), WindowState));
            base.OnClosing(e);
        }

        static public void SaveWindows(XmlSaveFile saveFile, XmlElement parent)
        {
            foreach (var kv in mWindowsDimensions)
            {
                XmlElement storage = saveFile.XmlDoc.CreateElement(@"storage");
                XmlUtils.AppendAttribute(saveFile.XmlDoc, storage, @"record", kv.Key);
                kv.Value.Save(saveFile, storage);
                parent.AppendChild(storage);
            }
        }

        static public void LoadWindows(XmlLoadFile loadFile, XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                string key;
                if (node.Name == @"storage" && XmlUtils.GetNodeAttribute(node, @"record", out key))
                {
                    WindowScreenState wds = new WindowScreenState();
                    if (wds.Load(loadFile, node))
                    {
                        // Dictionary.Add throws for a key that is already present, so loading into
                        // a dictionary that may hold the same keys needs ResetWindowDimensions
                        // first. Entries whose Load returns false are skipped.
                        mWindowsDimensions.Add(key, wds);
                    }
                }
            }
        }

        static public void ResetWindowDimensions()
        {
            mWindowsDimensions.Clear();
        }
    }

}
