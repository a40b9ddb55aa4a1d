/*
 * Static helpers for ColorRGBW: recoloring a color by its brightness, and channel-by-channel
 * interpolation in the same way as ColorRGBW.LinearInterpolation.
 */
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

namespace ValneVio.Performance
{
    public static class ColorUtils
    {
        /// <summary>
        /// Takes the largest of c's R, G, B and W as a brightness and scales each of recolor's
        /// channels by it; alpha stays c's and recolor.A is ignored. With c = (100, 50, 0, 200) and
        /// recolor = (255, 128, 0, 0), the brightness is 200 and the result is (200, 100, 0, 0).
        /// </summary>
        public static ColorRGBW Recolor(ColorRGBW c, ColorRGBW recolor) //grayscale
        {
            byte max = c.R;
            if (c.G > max) max = c.G;
            if (c.B > max) max = c.B;
            if (c.W > max) max = c.W;
            c.R = (byte)((max * recolor.R)/255);
            c.G = (byte)((max * recolor.G)/255);
            c.B = (byte)((max * recolor.B)/255);
            c.W = (byte)((max * recolor.W)/255);
            return c;
        }

        public static ColorRGBW LinearInterpolation(ColorRGBW c1, ColorRGBW c2, float t)
        {
            return new ColorRGBW(
                (byte)MathUtils.LinearInterpolation(c1.R, c2.R, t),
                (byte)MathUtils.LinearInterpolation(c1.G, c2.G, t),
                (byte)MathUtils.LinearInterpolation(c1.B, c2.B, t),
                (byte)MathUtils.LinearInterpolation(c1.W, c2.W, t),
                (byte)MathUtils.LinearInterpolation(c1.A, c2.A, t));
        }
    }
}
