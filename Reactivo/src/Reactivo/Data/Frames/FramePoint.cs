using ValneVio.Performance;
using System.Windows;

namespace Reactivo.Data.Frames
{
    /// <summary>
    /// Represents a Point in a DeviceFrame
    /// </summary>
    public class FramePoint
    {
        /// <summary>
        /// The diameter of the Pixel for rendering
        /// </summary>
        public int PixelDiameter { get; set; } = 1; //mm

        /// <summary>
        /// The gradient of the Pixel for rendering
        /// </summary>
        public float Gradient { get; set; } = 0.03f;

        /// <summary>
        /// The Position of the Pixel (from Capture Area)
        /// </summary>
        public Point Pos { get; set; }

        /// <summary>
        /// The Color of the Pixel
        /// </summary>
        public ColorRGBW Color { get; set; }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Throws if Color is null.
            return Pos.X.ToString("F2") + "/" + Pos.Y.ToString("F2") + " " + Color.ToString() + " " + PixelDiameter.ToString() + "mm";
        }
    }
}
