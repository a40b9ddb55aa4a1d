/*
 * Converts between HSV components scaled to 0..1 and the Performance Color type. HSVToColor uses
 * the six-sector formula, and ColorToHSV takes hue from System.Drawing and saturation and value
 * from the channel extremes.
 */
using System;
using System.Drawing;
using System.Windows.Media;

namespace ValneVio.WPF.GUI.ColorControls
{
    public class HSV
    {
        /// <summary>
        /// HSVを独自定義のColorに変換します
        /// </summary>
        public static Performance.Color HSVToColor(double hue, double saturation, double value)
        {
            int hi = (int)((hue * 6));
            // Hue 1.0 would give sector 6, so it is folded into sector 5. For example, hue 0.5,
            // saturation 1 and value 1 give sector 3 and f 0, which yields (0, 255, 255).
            if (hi == 6) hi--;
            double r, g, b, f, p, q, t;

            f = ((hue * 6) - hi);
            p = value * (1d - saturation);
            q = value * (1d - f * saturation);
            t = value * (1d - (1d - f) * saturation);

            r = g = b = 0;
            if (hi == 0) { r = value; g = t; b = p; }
            else if (hi == 1) { r = q; g = value; b = p; }
            else if (hi == 2) { r = p; g = value; b = t; }
            else if (hi == 3) { r = p; g = q; b = value; }
            else if (hi == 4) { r = t; g = p; b = value; }
            else if (hi == 5) { r = value; g = p; b = q; }

            return Performance.Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// 独自定義のColorをHSVに変換します
        /// </summary>
        public static void ColorToHSV(out double outHue, out double outSaturation, out double outValue, Performance.Color color)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            System.Drawing.Color tmp = System.Drawing.Color.FromArgb(color.R, color.G, color.B);
            // GetHue returns degrees from 0 to 360, so dividing by 360 gives the 0..1 range that
            // HSVToColor expects.
            outHue = tmp.GetHue() / 360.0;
            outSaturation = (max == 0) ? 0 : 1d - (1d * min / max);
            outValue = max / 255d;
        }
    }
}
