/*
 * Turns a window width into a value that shrinks as the width grows, for a WPF multi-binding; only
 * the first bound value is read.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Converts the size of the window to some ScrollEdit control to 
    /// define its width.
    /// </summary>
    public class ScrollbarSizeConverter : IMultiValueConverter
    {
        public ScrollbarSizeConverter() {
        }

        public object Convert(object[] values, Type targetType, 
                              object parameter,
                              CultureInfo culture)
        {
            double windowWidth = System.Convert.ToDouble(values[0]);

            // The result falls faster than 1/width: a width of 1000 gives 100 / 1000^1.2, about
            // 100 / 3981 = 0.025, and a width of 0 gives positive infinity.
            double retValue= 100/ Math.Pow(windowWidth, 1.2f);

            return retValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, 
                                    object parameter, 
                                    CultureInfo culture)
        {
            return null;
        }
    }
}
