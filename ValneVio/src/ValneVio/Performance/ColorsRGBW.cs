/*
 * Named ColorRGBW presets; each leaves W at 0 and all but Transparent are opaque, so Black and
 * Transparent differ only in alpha.
 */
namespace ValneVio.Performance
{
    public class ColorsRGBW
    {
        public ColorsRGBW() { }

        public static ColorRGBW Transparent = new ColorRGBW(0x0, 0x0, 0x0, 0x0, 0x0);
        public static ColorRGBW Black = new ColorRGBW(0x0, 0x0, 0x0);
        public static ColorRGBW Red = new ColorRGBW(0xFF, 0x0, 0x0);
        public static ColorRGBW Green = new ColorRGBW(0x0, 0xFF, 0x0);
        public static ColorRGBW Blue = new ColorRGBW(0x0, 0x0, 0xFF);
        public static ColorRGBW White = new ColorRGBW(0xFF, 0xFF, 0xFF);
    }
}
