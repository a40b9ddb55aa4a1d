/*
 * Holds the view state for a redraw: the visible area in logical coordinates, the pixel size, the
 * window size and the transforms from logical to display coordinates and back. The properties are
 * plain get and set with no cross-checks, so keeping the two transforms inverse to each other is
 * up to whoever fills them.
 */
using System.Windows;
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    public class RedrawContext
    {
        private Rect _visibleLogicalRect;
        /// <summary>
        /// Defaults are identity transforms, a pixel size of 1, a 1 by 1 window and a zero-sized
        /// rect at the origin.
        /// </summary>
        private double _pixelSize = 1;
        private Size _windowSize = new Size(1, 1);
        private GeneralTransform _logicalToDisplay = Transform.Identity;
        private GeneralTransform _displayToLogical = Transform.Identity;

        public Rect VisibleLogicalRect
        {
            get { return _visibleLogicalRect; }
            set { _visibleLogicalRect = value; }
        }

        public double PixelSize
        {
            get { return _pixelSize; }
            set { _pixelSize = value; }
        }

        public Size WindowSize
        {
            get { return _windowSize; }
            set { _windowSize = value; }
        }

        public GeneralTransform LogicalToDisplay
        {
            get { return _logicalToDisplay; }
            set { _logicalToDisplay = value; }
        }

        public GeneralTransform DisplayToLogical
        {
            get { return _displayToLogical; }
            set { _displayToLogical = value; }
        }

        public override string ToString()
        {
            // Prints only the pixel size and window size, each with eight decimals in the current
            // culture, and leaves out the rect and the transforms.
            return "PixelSize=" + PixelSize.ToString("F8") + " WindowWidth=" + WindowSize.Width.ToString("F8") + " WindowHeight=" + WindowSize.Height.ToString("F8");
        }
    }
}
