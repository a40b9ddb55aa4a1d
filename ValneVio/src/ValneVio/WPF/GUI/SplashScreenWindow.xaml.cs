using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Reflection;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Displaying a window before the actual main window. It is useful when the application
    /// after its launch needs some amount of initialization. During that time the user can see 
    /// a message of "splash window", in this way he can be aware of what is happening.
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        /// <summary>
        /// Create a new spalsh screen window
        /// </summary>
        public SplashScreenWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set the image for this splash screen
        /// </summary>
        /// <param name="imagePath">The path to the image without "/" at the start</param>
        public void SetImage(Assembly assembly, string imagePath)
        {
            Image image = new Image();

            // Both the given assembly and this one are unused; the image is resolved as a pack URI
            // from the application's resources.
            Assembly asm = Assembly.GetExecutingAssembly();

            StreamResourceInfo info = Application.GetResourceStream(new Uri("pack://application:,,,/" + imagePath));
            BitmapFrame frame = BitmapFrame.Create(info.Stream);
            image.Source = frame;

            // Set the Width and Height to  fit the image
            this.Width = frame.Width;
            this.Height = frame.Height;

            // The longer side is limited to 600 and the other scales with it, e.g. 1200 x 800
            // becomes 600 x 400.
            const int maxDim = 600;

            // The width or height must be maximum 600 pixels
            if (this.Width > this.Height)
            {
                if (maxDim < this.Width)
                {
                    this.Height *= (maxDim / this.Width);
                    this.Width = maxDim;
                }
            }
            else
            {
                if (maxDim < this.Height)
                {
                    this.Width *= (maxDim / this.Height);
                    this.Height = maxDim;
                }
            }

            // Set the image
            ImageBrush brush = new System.Windows.Media.ImageBrush(image.Source);

            backgroundGrid.Background = brush;
        }

        public void SetImage(System.Windows.Controls.Image usrImg, int displayWidth, int displayHeight)
        {
            this.Width = (displayWidth > 0) ? displayWidth : usrImg.Width;
            this.Height = (displayHeight > 0) ? displayHeight : usrImg.Height;

            ImageBrush brush = new System.Windows.Media.ImageBrush(usrImg.Source);

            backgroundGrid.Background = brush;
        }
    }
}
