/*
 * Public, freely changeable drawing settings for a debug frame view: whether to draw multipliers
 * and points, plus colours and sizes for normal and selected points.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ValneVio.Laser.LaserDebug
{
    public class FrameDisplayProps
    {
        // points props
        public bool drawMultipliers = true;
        /// <summary>
        /// An alpha of 128 draws these markers half transparent.
        /// </summary>
        public Color multiplierColor = Color.FromArgb(128, 255, 128, 0);
        public Color blankMultiplierColor = Color.FromArgb(128, 255, 255, 255);

        public bool drawPoints = true;
        public Color pointsColor = Color.Orange;
        public Color selectedPointColor = Color.Aqua;
        public SizeF pointSize = new SizeF(3, 3);
        public SizeF selectedPointSize = new SizeF(8, 8);
    }
}
