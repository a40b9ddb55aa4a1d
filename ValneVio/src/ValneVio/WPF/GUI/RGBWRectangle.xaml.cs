/*
 * Shows a ColorRGBW as two rectangles: the RGB part fills redRectangle, and the W part fills
 * whiteRectangle as a grey with all three channels equal to W.
 */
using System.Windows.Controls;
using System.Windows.Media;
using ValneVio.Performance;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for RGBWRectangle.xaml
    /// </summary>
    public partial class RGBWRectangle : UserControl
    {
        private ColorRGBW _color = ColorsRGBW.White;

        public RGBWRectangle()
        {
            this.InitializeComponent();
        }

        public ColorRGBW Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                // Each component is cast to byte for the WPF colour, and every set repaints both
                // rectangles.
                this.redRectangle.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)_color.R, (byte)_color.G, (byte)_color.B));
                this.whiteRectangle.Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)_color.W, (byte)_color.W, (byte)_color.W));
            }
        }
    }
}
