using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// For easy usage.
    /// </summary>
    public class SplashScreen
    {
        /// <summary>
        /// The reference to the window
        /// </summary>
        private static SplashScreenWindow mSplashScreenWindow;

        /// <summary>
        /// Show a new splash screen window
        /// </summary>
        /// <param name="image">The path to the image as embedded resource</param>
        public static void Show(string image)
        {
            // Set it to be in the center of the screen

            int screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            // Bounds of the primary screen only; other monitors are not considered.
            int screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            // Replaces the stored reference, so a window from an earlier Show without Hide is no
            // longer reachable by Hide.
            mSplashScreenWindow = new SplashScreenWindow();
            mSplashScreenWindow.SetImage(VelveZo.SystemUtils.InheritedFinder.ApplicationAssembly, image);
            mSplashScreenWindow.Show();

            // Canvas.Left and Canvas.Top only take effect inside a Canvas, so a top-level window
            // is placed by its own startup location.
            Canvas.SetLeft(mSplashScreenWindow, screenWidth / 2 - mSplashScreenWindow.Width / 2);
            Canvas.SetTop(mSplashScreenWindow, screenHeight / 2 - mSplashScreenWindow.Height / 2);
        }

        /// <summary>
        /// displayWidth and displayHeight of 0 or less use the image's own size.
        /// </summary>
        public static void Show(System.Windows.Controls.Image image, int displayWidth, int displayHeight)
        {
            // Set it to be in the center of the screen

            int screenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            int screenHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

            mSplashScreenWindow = new SplashScreenWindow();
            mSplashScreenWindow.SetImage(image, displayWidth, displayHeight);
            mSplashScreenWindow.Show();

            Canvas.SetLeft(mSplashScreenWindow, screenWidth / 2 - mSplashScreenWindow.Width / 2);
            Canvas.SetTop(mSplashScreenWindow, screenHeight / 2 - mSplashScreenWindow.Height / 2);
        }

        /// <summary>
        /// Hide the splash screen window
        /// </summary>
        public static void Hide()
        {
            // Hide is safe to call repeatedly or without a previous Show.
            if (null == mSplashScreenWindow)
                return;

            mSplashScreenWindow.Close();
            mSplashScreenWindow = null;
        }
    }
}
