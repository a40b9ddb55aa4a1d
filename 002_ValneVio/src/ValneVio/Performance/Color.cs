namespace ValneVio.Performance
{
    /// <summary>
    /// Plain ARGB colour with one byte per channel, free of WPF and GDI+.
    /// </summary>
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }

        public System.Windows.Media.Color ToWindowsMediaColor()
        {
            return System.Windows.Media.Color.FromArgb(A, R, G, B);
        }
    }
}
