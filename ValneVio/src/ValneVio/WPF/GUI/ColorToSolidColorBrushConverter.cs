/*
 * Turns a WPF Color or a ColorRGBW into a SolidColorBrush for bindings. Null becomes transparent,
 * and any other value type falls back to black.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    [System.Windows.Data.ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.Brush))]
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { value = System.Windows.Media.Colors.Transparent; }
            Color color = Colors.Black;
            if (value is Color) color = (Color)value;
            if (value is Performance.ColorRGBW) color = ((Performance.ColorRGBW)value).ToWindowsMediaColor();
            return new SolidColorBrush(color);
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Ignores the brush and returns black whatever was passed.
            return Colors.Black;
        }
    }
}
