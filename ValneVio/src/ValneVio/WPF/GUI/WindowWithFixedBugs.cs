using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// A Window-class, which fixes some Window-class's behaviour, which are not
    /// intuitive or just bugs.
    /// </summary>
    public class WindowWithFixedBugs : Window
    {
        public WindowWithFixedBugs()
        {
        }

        protected internal string IconWithNoBug
        {
            set
            {
                Uri uri = new Uri("pack://application:,,," + value, UriKind.RelativeOrAbsolute);
                // The decoded frame goes through a PNG round trip, so the icon gets a frozen copy
                // rather than the frame itself.
                this.Icon = (ImageSource)WPFUtils.CopyBitmapSource(BitmapFrame.Create(uri));
            }
        }
    }
}
