/*
 * Shows a color swatch that can also print its channel values. The picker button opens a modal
 * ColorListWindow at the cursor. While the dialog is open, each change goes through the Color
 * setter and raises PreviewColorChanged. Confirming raises ColorChanged. Cancelling restores the
 * color saved in tempColor before the dialog opened. WindowOpened fires before the dialog is
 * shown, and WindowClosed fires last with the result, so listeners see open, previews, then commit
 * or revert, then close.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValneVio.Performance;
using ValneVio.SystemUtils;

namespace ValneVio.WPF.GUI
{
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// Backing value for Color. Writing the field directly, as the cancel path does, skips the
        /// repaint and events that the Color setter performs.
        /// </summary>
        private ColorRGBW color = ColorsRGBW.Transparent;
        private bool useRGBW = false;
        private bool displayValues = false;
        private string buttonText = "Apply";
        /// <summary>
        /// Snapshot of the color taken when the picker dialog opens, so a cancelled dialog can
        /// restore it after live previews have overwritten color.
        /// </summary>
        private ColorRGBW tempColor = ColorsRGBW.Transparent;
        
        /// <summary>
        /// Optional callbacks, each checked for null before it is invoked.
        /// </summary>
        public MiscSystemUtils.DVoid WindowOpened;
        public DCloseWindow WindowClosed;
        public DColorChanged ColorChanged, PreviewColorChanged;
        
        public ColorPicker()
        {
            InitializeComponent();
            previewBorder.Background = new SolidColorBrush(color.ToWindowsMediaColor());
        }
        
        public ColorRGBW Color
        {
            set
            {
                color = value;
                previewBorder.Background = new SolidColorBrush(color.ToWindowsMediaColor());
                whiteRectangle.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.W, color.W, color.W));
                
                // Text and icon contrast depends on the brightest of R, G and B, ignoring W and
                // alpha. For example (100, 50, 127) peaks at 127 and gets light gray, while (0,
                // 128, 0) peaks at 128 and gets black.
                var maxUsable = color.R;
                maxUsable = System.Math.Max(color.G, maxUsable);
                maxUsable = System.Math.Max(color.B, maxUsable);
                
                if (maxUsable < 128)
                {
                    valueText.Foreground = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    iconPath.Fill = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    iconPath.Stroke = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                    whiteRectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                }
                else
                {
                    valueText.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    iconPath.Fill = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    iconPath.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    whiteRectangle.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                
                if (DisplayValues)
                {
                    // Fully transparent colors show the button caption instead of numbers.
                    // Otherwise the channels are space-separated: R 255, G 10, B 0, W 40 with
                    // UseRGBW gives "255 10 0 40".
                    if (color.A == 0)
                    {
                        valueText.Text = ButtonText;
                    }
                    else
                    {
                        var builder = new System.Text.StringBuilder();
                        builder.Append(color.R.ToString() + " ");
                        builder.Append(color.G.ToString() + " ");
                        builder.Append(color.B.ToString());
                        if (UseRGBW == true)
                            builder.Append(" " + color.W.ToString());
                        valueText.Text = builder.ToString();
                    }
                }
            }
            get { return color; }
        }
        
        public bool UseRGBW { set { useRGBW = value; } get { return useRGBW; } }
        public bool DisplayValues { set { displayValues = value; } get { return displayValues; } }
        
        public string ButtonText
        {
            set
            {
                // Null and empty both become an empty caption with a zero-width separator; any
                // other text gets a 10-unit gap. The caption replaces whatever valueText showed,
                // including channel values, until Color is set again.
                if (string.IsNullOrEmpty(value))
                {
                    buttonText = string.Empty;
                    buttonSeparator.Width = 0;
                }
                else
                {
                    buttonText = value;
                    buttonSeparator.Width = 10;
                }
                valueText.Text = buttonText;
            }
            get { return buttonText; }
        }
        
        /// <summary>
        /// Opens the list dialog at a given screen point with no owner. Every change inside the
        /// dialog is committed at once through ColorList_ColorChanged, and a true result commits
        /// the final selection again. Nothing is reverted on cancel. Returns the dialog result.
        /// </summary>
        public bool? ShowColorListWindow(Point clwPos)
        {
            var colorListWindow = new ColorListWindow
            {
                UseRGBW = UseRGBW,
            };
            colorListWindow.Left = clwPos.X;
            colorListWindow.Top = clwPos.Y;
            // Left and Top are assigned first because the adjust helpers receive the window itself
            // and return corrected coordinates for it.
            colorListWindow.Left = WPFUtils.AdjustWindowLeftToScreen(colorListWindow);
            colorListWindow.Top = WPFUtils.AdjustWindowTopToScreen(colorListWindow);
            colorListWindow.ColorChanged += ColorList_ColorChanged;
            colorListWindow.SelectedColor = Color;
            var dialogResult = colorListWindow.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                ColorList_ColorChanged(colorListWindow.SelectedColor);
            }
            return dialogResult;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Evaluated once on load, so UseRGBW must already be set by then for the W parts to be
            // hidden.
            if (!UseRGBW)
            {
                whiteSeparator.Visibility = Visibility.Collapsed;
                whiteRectangle.Visibility = Visibility.Collapsed;
            }
            valueText.Text = ButtonText;
            listButton.Style = null;
        }
        private void Rectangle_ColorBox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to ancestors of the color box.
            e.Handled = true;
        }
        private void Button_Picker_Click(object sender, RoutedEventArgs e)
        {
            tempColor = Color;
            var colorListWindow = new ColorListWindow()
            {
                UseRGBW = UseRGBW,
                Owner = Window.GetWindow(this)
            };
            // The mouse position relative to this control is converted to screen coordinates so
            // the dialog opens at the cursor.
            var relativePoint = PointToScreen(System.Windows.Input.Mouse.GetPosition(this));
            colorListWindow.Left = relativePoint.X;
            colorListWindow.Top = relativePoint.Y;
            colorListWindow.Left = WPFUtils.AdjustWindowLeftToScreen(colorListWindow);
            colorListWindow.Top = WPFUtils.AdjustWindowTopToScreen(colorListWindow);
            // Live changes take the preview path, raising PreviewColorChanged rather than
            // ColorChanged until the dialog is confirmed.
            colorListWindow.ColorChanged += ColorList_PreviewColorChanged;
            colorListWindow.SelectedColor = Color;
            ColorList_WindowLoading();
            var dialogResult = colorListWindow.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                ColorList_ColorChanged(colorListWindow.SelectedColor);
                ColorList_WindowClosed(true);
            }
            else
            {
                // The saved color is pushed back through the setter, so the swatch repaints and
                // preview listeners receive the original color, undoing their preview.
                color = tempColor;
                ColorList_PreviewColorChanged(color);
                ColorList_WindowClosed(false);
            }
        }

        private void ColorList_ColorChanged(ColorRGBW color)
        {
            Color = color;
            if (ColorChanged != null) ColorChanged.Invoke(Color);
        }
        private void ColorList_PreviewColorChanged(ColorRGBW color)
        {
            Color = color;
            if (PreviewColorChanged != null) PreviewColorChanged.Invoke(Color);
        }
        private void ColorList_WindowLoading()
        {
            if (WindowOpened != null) WindowOpened.Invoke();
        }
        private void ColorList_WindowClosed(bool result)
        {
            // A false result restores the snapshot before repainting the swatch; listeners then
            // learn whether the change was kept.
            if (!result) color = tempColor;
            previewBorder.Background = new SolidColorBrush(color.ToWindowsMediaColor());
            if (WindowClosed != null) WindowClosed.Invoke(result);
        }
        
        public delegate void DCloseWindow(bool result);
        public delegate void DColorChanged(ColorRGBW color);
    }
}
