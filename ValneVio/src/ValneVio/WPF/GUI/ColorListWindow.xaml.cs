/*
 * A dialog for picking a color from a user color list, or editing it with RGB(W) and HSV
 * scrollbars and a hue ring. The list, the window bounds and the settings file name are static, so
 * they carry over between windows. The list is loaded from the XML settings file on first load, or
 * filled with defaults, and saved back when the window closes. Every input path writes
 * selectedColor, refreshes the other controls from it, and raises ColorChanged only after Loaded
 * has finished.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.GUIUtils;
using ValneVio.WPF;
using ColorPickers;
using ValneVio.SystemUtils;
using ValneVio.Performance;
using ValneVio.Xml;
using ValneVio.WPF.GUI.ColorControls;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// 着色設定ダイアログ
    /// </summary>
    public partial class ColorListWindow : Window
    {
        /// <summary>
        /// Returns the array itself, so entries written through it are what refreshText shows the
        /// next time a window loads.
        /// </summary>
        public static string[] LanguageTexts => languageTexts;

        /// <summary>
        /// 4色モードですか
        /// </summary>
        public bool UseRGBW { get; set; } = false;

        /// <summary>
        /// 選択されている色を取得します
        /// </summary>
        public ColorRGBW SelectedColor
        {
            get
            {
                return selectedColor;
            }
            set
            {
                // Setting the color refreshes the preview, the RGBW scrollbars, the hue ring (when
                // the edit tab is selected) and the HSV scrollbars, but unlike the input handlers
                // it never raises ColorChanged.
                selectedColor = value;
                setColorRingColor();
                refreshDesignationtTab();
                refreshHSVTab();
                setColorRingSelectedColor();
                refreshHSVScrollBars();
            }
        }

        #region Load/Save window params
        /// <summary>
        /// Indexed by position: 0 to 11 label the title, tabs, buttons and scrollbars in
        /// refreshText. Entries 12 and 13 are passed to the reset confirmation, and 13 also labels
        /// the reset button.
        /// </summary>
        private static string[] languageTexts = new[]
        {
               "Recoloring Settings",
               "Color List",
               "Custom Color",
               "Add Selected Color to Color List",
               "Remove Selected Color from Color List",
               "Red",
               "Green",
               "Blue",
               "Hue",
               "Saturation",
               "Brightness",
               "White",
               "Do you want to reset user color list?",
               "Reset"
        };

        /// <summary>
        /// Static, so shared by every window: the settings file path, the last window bounds and
        /// the user color list.
        /// </summary>
        static string _xmlFileName = string.Empty;
        static Rect? _lastRect = null;
        static EnhancedList<ColorRGBW> _userColorList = new EnhancedList<ColorRGBW>();

        /// <summary>
        /// 設定ファイル
        /// </summary>
        public static string ColorSettingsFile
        {
            get
            {
                return _xmlFileName;
            }
            set
            {
                _xmlFileName = value;
            }
        }

        private void colorListWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Short-circuit: the file is read only while the shared list is empty, so later
            // windows reuse the list in memory, and defaults are used only when loading also
            // fails.
            if (_userColorList.Count == 0 && !LoadColorListFromSettingsFile())
            {
                InitDefaultColorSettings();
            }
            if (!UseRGBW) WhiteScrollbar.Visibility = Visibility.Collapsed;
            refreshColorList();
            // Selects the first list entry equal to the incoming color, if there is one; no match
            // leaves the list unselected.
            for (int i = 0; i < _userColorList.Count; i++)
            {
                if (_userColorList[i] == selectedColor)
                {
                    ColorListBox.SelectedIndex = i;
                    break;
                }
            }
            // Restores the bounds saved by the last Closing of any window.
            if (_lastRect.HasValue)
            {
                Left = _lastRect.Value.Left;
                Top = _lastRect.Value.Top;
                Width = _lastRect.Value.Width;
                Height = _lastRect.Value.Height;
            }
            // Set only here, so handlers that run before loading ends update the controls without
            // raising ColorChanged.
            colorChanageEnabled = true;
            refreshText();
            this.MoveWindowToVisibleArea();
        }

        private void colorListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Bounds are kept in memory only. The list is written to the file, which is skipped
            // when no file name is set.
            _lastRect = new Rect(Left, Top, Width, Height);
            SaveColorListToSettingsFile();
        }

        void refreshText()
        {
            Title = languageTexts[0];
            ListTab.Header = languageTexts[1];
            EditTab.Header = languageTexts[2];
            AddButton.Content = languageTexts[3];
            RemoveButton.Content = languageTexts[4];
            RedScrollbar.DescText = languageTexts[5];
            GreenScrollbar.DescText = languageTexts[6];
            BlueScrollbar.DescText = languageTexts[7];
            HueScrollbar.DescText = languageTexts[8];
            SaturationScrollbar.DescText = languageTexts[9];
            BrightnessScrollbar.DescText = languageTexts[10];
            WhiteScrollbar.DescText = languageTexts[11];
            ResetButton.Content = languageTexts[13];
        }

        /// <summary>
        /// Replaces the shared list with a new one: 8 pure colors; 8 shades each of gray, red,
        /// green, blue, yellow, magenta and cyan; 8 white-only shades when UseRGBW is on; and 12
        /// mixed colors. That gives 76 entries, or 84 with UseRGBW.
        /// </summary>
        private void InitDefaultColorSettings()
        {
            _userColorList = new EnhancedList<ColorRGBW>();
            _userColorList.Add(new ColorRGBW(0, 0, 0));
            _userColorList.Add(new ColorRGBW(255, 0, 0));
            _userColorList.Add(new ColorRGBW(0, 255, 0));
            _userColorList.Add(new ColorRGBW(0, 0, 255));
            _userColorList.Add(new ColorRGBW(255, 255, 0));
            _userColorList.Add(new ColorRGBW(255, 0, 255));
            _userColorList.Add(new ColorRGBW(0, 255, 255));
            _userColorList.Add(new ColorRGBW(255, 255, 255));
            // Eight shade levels from 32 to 255, reused by every loop below.
            byte[] gray = new byte[] { 32, 64, 96, 128, 160, 192, 224, 255 };
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(gray[i], gray[i], gray[i]));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(gray[i], 0, 0));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(0, gray[i], 0));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(0, 0, gray[i]));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(gray[i], gray[i], 0));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(gray[i], 0, gray[i]));
            }
            for (int i = 0; i < gray.Length; i++)
            {
                _userColorList.Add(new ColorRGBW(0, gray[i], gray[i]));
            }
            if (UseRGBW)
            {
                for (int i = 0; i < gray.Length; i++)
                {
                    _userColorList.Add(new ColorRGBW(0, 0, 0,gray[i]));
                }
            }
            _userColorList.Add(new ColorRGBW(0, 64, 128));
            _userColorList.Add(new ColorRGBW(0, 128, 255));
            _userColorList.Add(new ColorRGBW(0, 128, 64));
            _userColorList.Add(new ColorRGBW(0, 255, 128));
            _userColorList.Add(new ColorRGBW(64, 0, 128));
            _userColorList.Add(new ColorRGBW(128, 0, 255));
            _userColorList.Add(new ColorRGBW(128, 0, 64));
            _userColorList.Add(new ColorRGBW(255, 0, 128));
            _userColorList.Add(new ColorRGBW(64, 128, 0));
            _userColorList.Add(new ColorRGBW(128, 255, 0));
            _userColorList.Add(new ColorRGBW(128, 64, 0));
            _userColorList.Add(new ColorRGBW(255, 128, 0));
        }

        private void setColorRingColor()
        {
            PreviewBorder.Background = new SolidColorBrush(selectedColor.ToWindowsMediaColor());
        }

        private void refreshHSVTab()
        {
        }

        private void refreshDesignationtTab()
        {
            RedScrollbar.Value = selectedColor.R;
            GreenScrollbar.Value = selectedColor.G;
            BlueScrollbar.Value = selectedColor.B;
            WhiteScrollbar.Value = selectedColor.W;
        }

        /// <summary>
        /// HSV values in 0..1 are scaled to the 0..255 scrollbar range and truncated, so a hue of
        /// 0.5 becomes 127.
        /// </summary>
        private void refreshHSVScrollBars()
        {
            double hue;
            double sat;
            double bri;
            HSV.ColorToHSV(out hue, out sat, out bri, selectedColor.ToSoltetixColor());
            HueScrollbar.Value = (int)(hue * 255);
            SaturationScrollbar.Value = (int)(sat * 255);
            BrightnessScrollbar.Value = (int)(bri * 255);
        }

        /// <summary>
        /// Rebuilds every item from the shared list, so list indices and ColorListBox indices stay
        /// equal, which the add, remove and load code rely on.
        /// </summary>
        private void refreshColorList()
        {
            ColorListBox.Items.Clear();
            for (int i = 0; i < _userColorList.Count; i++)
            {
                var item = new ColorItemViewModel(_userColorList[i]);
                item.SetIsVisible(UseRGBW);
                ColorListBox.Items.Add(item);
            }
        }

        private void setColorRingSelectedColor()
        {
            // Outside the edit tab the ring is left as it is, and a later call, such as from
            // colorListBoxItem_1_Selected, brings it up to date.
            if (!EditTab.IsSelected) return;
            HueRing.Color = selectedColor;
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation first; declining leaves the list unchanged.
            if (!MessageBoxUtils.ShowYesNoQuesion(languageTexts[12], languageTexts[13]))
            {
                return;
            }
            InitDefaultColorSettings();
            refreshColorList();
        }

        private void colorListBox_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A SelectedIndex of -1 leaves SelectedItem null, which colorListBox_SelectionChanged
            // ignores.
            ColorListBox.SelectedIndex = -1;
        }

        private void ButtonAppendColor_Click(object sender, RoutedEventArgs e)
        {
            // Builds the new entry from the RGB and white scrollbars with alpha 255, then switches
            // to the list tab and selects the entry as the last item.
            _userColorList.Add(new ColorRGBW((byte)RedScrollbar.Value, (byte)GreenScrollbar.Value, (byte)BlueScrollbar.Value, (byte)WhiteScrollbar.Value, 255));
            ListTab.IsSelected = true;
            refreshColorList();
            ColorListBox.SelectedIndex = _userColorList.Count - 1;
        }



        private void ButtonLostColor_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed when no item is selected or when the index falls outside the
            // shared list.
            if (ColorListBox.SelectedIndex < 0) return;
            if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(ColorListBox.SelectedIndex, _userColorList)) return;
            _userColorList.RemoveAt(ColorListBox.SelectedIndex);
            refreshColorList();
        }

        private void colorListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicking a list item accepts the dialog the same way OK does.
            DialogResult = true;
            Close();
        }

        private void colorListBoxItem_1_Selected(object sender, RoutedEventArgs e)
        {
            setColorRingSelectedColor();
        }

        /// <summary>
        /// Returns false, leaving the shared list as it was, when the file cannot be opened or
        /// holds no readable Color entry. Otherwise the list is replaced by the colors read, in
        /// file order.
        /// </summary>
        private bool LoadColorListFromSettingsFile()
        {
            XmlLoadFile xml = new XmlLoadFile();
            if (!xml.Open(_xmlFileName, "ColorList", null))
            {
                return false;
            }


            var result = new List<ColorRGBW>();
            foreach (System.Xml.XmlNode item in xml.RootNode.ChildNodes)
            {
                // Starting value passed by ref; nodes that fail to parse are skipped rather than
                // added as black.
                var color = ColorsRGBW.Black;
                if (XmlUtils.TryToLoadRGBWColor(item, "Color", ref color))
                {
                    result.Add(color);
                }
            }
            xml.Close();
            if (result.Count == 0) { return false; }
            _userColorList.Clear();
            foreach (var item in result)
            {
                _userColorList.Add(item);
            }
            return true;
        }

        private void SaveColorListToSettingsFile()
        {
            if (string.IsNullOrEmpty(_xmlFileName)) { return; }
            XmlSaveFile xml = new XmlSaveFile();
            System.Xml.XmlElement root;
            // Writes one Color element for each list entry under a ColorList root; if Init fails,
            // nothing is written.
            if (!xml.Init("ColorList", out root, _xmlFileName, null))
            {
                return;
            }
            foreach (var item in _userColorList)
            {
                XmlUtils.SaveRGBWColor(xml.XmlDoc, root, "Color", item);
            }
            xml.Close();
        }

        #endregion

        /// <summary>
        /// The color that every handler reads and writes; the controls are refreshed from it after
        /// each change.
        /// </summary>
        ColorRGBW selectedColor = ColorsRGBW.Black;
        bool colorChanageEnabled = false;

        /// <summary>
        /// 色が変化したときに発生するイベントです
        /// </summary>
        public ColorPicker.DColorChanged ColorChanged;

        public ColorListWindow()
        {
            InitializeComponent();

            // Ring edits update the other controls from the new color and, once loading has
            // finished, raise ColorChanged.
            HueRing.ColorChanged += (ColorRGBW c) =>
            {
                selectedColor = c;
                refreshHSVScrollBars();
                setColorRingColor();
                refreshDesignationtTab();
                refreshHSVTab();
                if (colorChanageEnabled && ColorChanged != null)
                {
                    ColorChanged(selectedColor);
                }
            };
        }

        private void RGBScrollbar_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Builds the color from all four scrollbars, so a change to any RGB or white bar
            // yields the full color.
            selectedColor = new ColorRGBW((byte)RedScrollbar.Value, (byte)GreenScrollbar.Value, (byte)BlueScrollbar.Value, (byte)WhiteScrollbar.Value);
            setColorRingColor();
            refreshDesignationtTab();
            refreshHSVTab();
            setColorRingSelectedColor();
            refreshHSVScrollBars();
            if (colorChanageEnabled && ColorChanged != null)
            {
                ColorChanged(selectedColor);
            }
        }

        private void HSVScrollbar_ValueChanged(object sender, RoutedEventArgs e)
        {
            double hue = HueScrollbar.Value / 255d;
            double sat = SaturationScrollbar.Value / 255d;
            double bri = BrightnessScrollbar.Value / 255d;
            // HSVToColor has no white channel, so W is saved before the conversion and copied back
            // after it.
            byte w = selectedColor.W;
            selectedColor = new ColorRGBW(HSV.HSVToColor(hue, sat, bri));
            selectedColor.W = w;
            // Unlike the RGB handler, this one does not write back to the HSV scrollbars.
            setColorRingColor();
            refreshDesignationtTab();
            refreshHSVTab();
            setColorRingSelectedColor();
            if (colorChanageEnabled && ColorChanged != null)
            {
                ColorChanged(selectedColor);
            }
        }

        private void colorListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection, for example after the list is cleared or a mouse press resets
            // SelectedIndex, changes nothing.
            if (ColorListBox.SelectedItem == null) return;
            selectedColor = ((ColorItemViewModel)ColorListBox.SelectedItem).Color;
            setColorRingColor();
            refreshDesignationtTab();
            setColorRingSelectedColor();
            refreshHSVScrollBars();
            if (colorChanageEnabled && ColorChanged != null)
            {
                ColorChanged(selectedColor);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
