/*
 * Turns a bound colour value into a SolidColorBrush. A Color is used as it is, and null becomes
 * transparent. A ColorRGBW becomes an opaque grey whose red, green and blue all take its W
 * channel, and anything else gives black. ConvertBack ignores its input and returns Colors.Black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ValneVio.Performance;
using Color = System.Windows.Media.Color;

namespace ValneVio.WPF.GUI
{
    [ValueConversion(typeof(Color), typeof(Brush))]
    public class WColorToSolidColorBrushConverter : IValueConverter
    {
        public WColorToSolidColorBrushConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) value = Colors.Transparent;

            Color color = Colors.Black;
            if (value is Color) color = (Color)value;
            if (value is ColorRGBW)
            {
                ColorRGBW c = (ColorRGBW)value;
                color = Color.FromArgb(255, c.W, c.W, c.W);
            }
            return new SolidColorBrush(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Colors.Black;
        }
    }
}
