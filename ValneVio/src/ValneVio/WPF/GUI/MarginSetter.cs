/*
 * Defines an attached Margin property for panels. Setting it on a Panel hooks the panel's Loaded
 * event, and on load every FrameworkElement child takes the panel's current attached Margin as its
 * own. Targets that are not panels are ignored, and children added after loading are left
 * untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// xamlで操作がしやすくなるよう、mariginプロパティを親から子に伝播させる
    /// </summary>
    public class MarginSetter
    {
        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(MarginSetter), new UIPropertyMetadata(new Thickness(), MarginChangedCallback));
        public static Thickness GetMargin(DependencyObject obj) => (Thickness)obj.GetValue(MarginProperty);
        public static void SetMargin(DependencyObject obj, Thickness value) => obj.SetValue(MarginProperty, value);
        /// <summary>
        /// WPF calls this only when the value changes, so assigning the default zero Thickness
        /// hooks nothing. Each change adds one more Loaded handler, and every handler reads the
        /// value current at load time.
        /// </summary>
        public static void MarginChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Panel panel))
            {
                return;
            }
            panel.Loaded += MarginLoaded;
        }

        private static void MarginLoaded(object sender, RoutedEventArgs e)
        {
            Panel panel = sender as Panel;
            foreach (UIElement child in panel.Children)
            {
                if (child is FrameworkElement childAsFramework)
                {
                    childAsFramework.Margin = GetMargin(panel);
                }
            }
        }
    }
}
