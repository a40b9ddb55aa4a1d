/*
 * Recolors a color by taking its brightest RGB channel as a level and scaling the target color by
 * that level. One overload takes the WPF Color and the other takes the Performance Color type.
 */
using System.Windows.Media;

namespace ValneVio.WPF
{
	public static class ColorExtensions
	{
        /// <summary>
        /// 色の明度を保ったまま、別の色に再着色した色を返します
        /// </summary>
        /// <param name="c"></param>
        /// <param name="recolor"></param>
        /// <returns></returns>
        public static Color Recolor(Color c, Color recolor)
        {
            // The largest of R, G and B is the level that is kept. For (100, 50, 200) the level is
            // 200, so recolor (255, 128, 0) gives (200, 100, 0), because integer division
            // truncates 25600/255 to 100.
            byte maxValue = c.R;
            if (c.G > maxValue) maxValue = c.G;
            if (c.B > maxValue) maxValue = c.B;
            c.R = (byte)(maxValue * recolor.R / byte.MaxValue);
            c.G = (byte)(maxValue * recolor.G / byte.MaxValue);
            c.B = (byte)(maxValue * recolor.B / byte.MaxValue);
            return c;
        }

        /// <summary>
        /// 色の明度を保ったまま、別の色に再着色した色を返します
        /// （独自定義Colorバージョン）
        /// </summary>
        /// <param name="c"></param>
        /// <param name="recolor"></param>
        /// <returns></returns>
        public static Performance.Color Recolor(Performance.Color c, Performance.Color recolor)
        {
            byte maxValue = c.R;
            if (c.G > maxValue) maxValue = c.G;
            if (c.B > maxValue) maxValue = c.B;
            c.R = (byte)(maxValue * recolor.R / byte.MaxValue);
            c.G = (byte)(maxValue * recolor.G / byte.MaxValue);
            c.B = (byte)(maxValue * recolor.B / byte.MaxValue);
            return c;
        }
    }
}
