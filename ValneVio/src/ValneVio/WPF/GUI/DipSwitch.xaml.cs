/*
 * Shows a row of numbered switches whose on/off states form a binary number, with switch 0 as the
 * least significant bit. SwitchWidth and Value act only on switches that already exist, so
 * NumOfSwitch must be set before them. Setting Value writes the bits without raising ValueChanged.
 * A mouse release on a switch reads the bits back through GetSwitchValue and raises ValueChanged.
 * UpdateColor pushes both colors to the border and to each switch, on load and whenever either
 * color is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace ValneVio.WPF.GUI
{
    public partial class DipSwitch : UserControl
    {
        /// <summary>
        /// Receives the integer read from the switches after a mouse release on one of them.
        /// </summary>
        public delegate void ValueChangedHandler(int value);
        public event ValueChangedHandler ValueChanged;

        List<Switch> SwitchList = new List<Switch>();
        Color _BackgroundColor = Colors.Black;
        Color _ForegroundColor = Colors.White;

        public DipSwitch()
        {
            InitializeComponent();
        }

        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                UpdateColor();
            }
        }
        public Color ForegroundColor
        {
            get { return _ForegroundColor; }
            set
            {
                _ForegroundColor = value;
                UpdateColor();
            }
        }
        public int NumOfSwitch
        {
            set
            {
                // Each assignment appends value switches after any already present, labelled 1 to
                // value, each with the default width 20.
                for (int i = 0; i < value; i++)
                {
                    Switch mSwitch = new Switch();
                    mSwitch.Width = 20;
                    mSwitch.stateLabel.Content = i + 1;
                    mSwitch.PreviewMouseUp += OnClicked;
                    SwitchList.Add(mSwitch);
                    switchPanel.Children.Add(mSwitch);
                }
            }
        }
        public int SwitchWidth
        {
            set
            {
                // Only switches that exist now are resized; switches added later still get width
                // 20.
                foreach (var switchUi in SwitchList)
                {
                    switchUi.Width = value;
                }
            }
        }
        public int Value
        {
            set
            {
                string binaryStr = Convert.ToString(value, 2);
                int len = binaryStr.Length;
                // Clearing first means bits not written below stay off. E.g. 5 gives "101": switch
                // 0 on, switch 1 off, switch 2 on, then len reaches 0 and the loop stops; bits
                // above the switch count are dropped.
                AllOff();
                for (int i = 0; i < SwitchList.Count; i++)
                {
                    SwitchList[i].Active = binaryStr[--len] == '1' ? true : false;
                    if (len == 0) break;
                }
            }
        }
        protected void OnValueChanged(int value)
        {
            ValueChanged?.Invoke(value);
        }
        private void UpdateColor()
        {
            switchBorder.Background = new SolidColorBrush(_BackgroundColor);
            switchBorder.BorderBrush = new SolidColorBrush(_ForegroundColor);
            for (int i = SwitchList.Count - 1; i >= 0; i--)
            {
                SwitchList[i].BackgroundColor = _BackgroundColor;
                SwitchList[i].ForegroundColor = _ForegroundColor;
            }
        }
        private void AllOff()
        {
            foreach (var mSwitch in SwitchList)
            {
                mSwitch.Active = false;
            }
        }
        private int GetSwitchValue()
        {
            string value = String.Empty;
            // Reads from the last switch to the first so switch 0 becomes the rightmost, least
            // significant digit: on, off, on reads as "101", which is 5.
            for (int i = SwitchList.Count - 1; i >= 0; i--)
            {
                if (SwitchList[i].Active)
                    value += "1";
                else
                    value += "0";
            }
            return Convert.ToInt32(value, 2);
        }
        //EVENTS
        private void OnClicked(object sender, MouseButtonEventArgs e)
        {
            OnValueChanged(GetSwitchValue());
        }

        /// <summary>
        /// Applies the colors once loaded, reaching the switches created before then.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateColor();
        }
    }
}
