/*
 * Blends two colors channel by channel with MathUtils.LinearInterpolation, applying the same
 * factor t to alpha, red, green and blue. One overload is an extension method for
 * System.Drawing.Color; the other works on Performance.Color.
 */
using System.Drawing;
using ValneVio.Mathematics;

namespace ValneVio.GUIUtils
{
    public static class ColorExtenstions
    {
        public static Color LinearInterpolation(this Color c1, float t, Color c2)
        {
            // Each channel is cast to byte separately before the color is rebuilt.
            return Color.FromArgb(
                (byte)MathUtils.LinearInterpolation(c1.A, c2.A, t),
                (byte)MathUtils.LinearInterpolation(c1.R, c2.R, t),
                (byte)MathUtils.LinearInterpolation(c1.G, c2.G, t),
                (byte)MathUtils.LinearInterpolation(c1.B, c2.B, t));
        }

        /// <summary>
        /// This overload has no "this" modifier, so it must be called as
        /// ColorExtenstions.LinearInterpolation(...) rather than as an extension method.
        /// </summary>
        public static Performance.Color LinearInterpolation(Performance.Color c1, float t, Performance.Color c2)
        {
            return ValneVio.Performance.Color.FromArgb(
                (byte)MathUtils.LinearInterpolation(c1.A, c2.A, t),
                (byte)MathUtils.LinearInterpolation(c1.R, c2.R, t),
                (byte)MathUtils.LinearInterpolation(c1.G, c2.G, t),
                (byte)MathUtils.LinearInterpolation(c1.B, c2.B, t));
        }
    }
}
