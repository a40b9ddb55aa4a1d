/*
 * Keeps a color square and a hue slider in step for one RGBW color. Changing either control pushes
 * the new HSV into the other, rebuilds the color from HSV with the previous W channel kept, and
 * raises ColorChanged. Setting Color pushes its HSV into both controls, but only once they have a
 * nonzero size. The Loaded and SizeChanged handlers repeat that sync, so a color set earlier still
 * appears.
 */
using System.Windows;
using System.Windows.Controls;
using ColorPickers;
using ValneVio.WPF.GUI.ColorControls;

namespace ValneVio.WPF.GUI
{
    public partial class ColorRing : UserControl
    {
        private Performance.ColorRGBW color = Performance.ColorsRGBW.White;
        public ColorPicker.DColorChanged ColorChanged;
        
        public ColorRing()
        {
            InitializeComponent();
            colorSquare.HsvChanged += HSVChangedHandler;
            hueSlider.HsvChanged += ColorSelectedHandler;
        }
        
        public Performance.ColorRGBW Color
        {
            set { color = value; ColorSelectionChanged(); }
            get { return color; }
        }
        
        private void ColorSelectionChanged()
        {
            // Before layout the controls report zero size, so syncing is skipped here and retried
            // from the Loaded and SizeChanged handlers.
            if (hueSlider.ActualHeight == 0 || hueSlider.ActualWidth == 0 || colorSquare.ActualHeight == 0 || colorSquare.ActualWidth == 0) return;
            HSV.ColorToHSV(out double h, out double s, out double v, color.ToSoltetixColor());
            hueSlider.SetHSV(h, s, v);
            colorSquare.SetHSV(h, s, v);
        }
        
        private void HSVChangedHandler(double h, double s, double v)
        {
            hueSlider.SetHSV(h, s, v);
            // HSV carries no white channel, so W is saved and copied onto the rebuilt color.
            var w = color.W;
            color = new Performance.ColorRGBW(HSV.HSVToColor(h, s, v));
            color.W = w;
            if (ColorChanged != null) ColorChanged.Invoke(this.color);
        }
        
        private void ColorSelectedHandler(double h, double s, double v)
        {
            colorSquare.SetHSV(h, s, v);
            var w = color.W;
            color = new Performance.ColorRGBW(HSV.HSVToColor(h, s, v));
            color.W = w;
            if (ColorChanged != null) ColorChanged.Invoke(this.color);
        }
        
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ActualHeight == 0 || ActualWidth == 0) return;
            // After a 10-unit margin, the square takes the limiting side and the slider a tenth of
            // it. At 200 by 150 the inner area is 190 by 140; since 140 < 171, the square is 140
            // and the slider is 14 wide and 135 tall. At 100 by 300 the square is 81 and the
            // slider is 9 by 76.
            double width = ActualWidth - 10;
            double height = ActualHeight - 10;
            if (width <= 0 || height <= 10) return;
            if (height < width * 0.9)
            {
                colorSquare.Width = height;
                colorSquare.Height = height;
                hueSlider.Width = height * (1 - 0.9);
                hueSlider.Height = height - 5;
            }
            else
            {
                colorSquare.Width = width * 0.9;
                colorSquare.Height = width * 0.9;
                hueSlider.Width = width * (1 - 0.9);
                hueSlider.Height = width * 0.9 - 5;
            }
            ColorSelectionChanged();
        }
        
        private void StackPanel_Main_Loaded(object sender, RoutedEventArgs e)
        {
            ColorSelectionChanged();
        }
    }
}
