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

        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object o) { return o is Color c && c == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }

        public System.Windows.Media.Color ToWindowsMediaColor()
        {
            return System.Windows.Media.Color.FromArgb(A, R, G, B);
        }
    }
}
