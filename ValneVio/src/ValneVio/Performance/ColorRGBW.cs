/*
 * Holds one five-channel color as bytes: red, green, blue, a separate white channel and alpha. It
 * converts to and from System.Drawing, WPF and the plain Color type. Conversions in from those
 * three-channel types set W to 0, and conversions out drop W, so a round trip loses the white
 * channel. Channels can also be read and written by index through GetChannel and SetChannel, using
 * the *Order constants.
 */
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using System;

namespace ValneVio.Performance
{
    public struct ColorRGBW
    {
        /// <summary>
        /// Declared in the same order as the ROrder to AOrder constants, so casting a member to int
        /// gives the index that GetChannel and SetChannel accept.
        /// </summary>
        public enum ColorOrder { R, G, B, W, A }

        byte _r;
        byte _g;
        byte _b;
        byte _w;
        byte _a;

        /// <summary>
        /// Channel indices used by GetChannel and SetChannel; any other value makes both throw
        /// ArgumentException.
        /// </summary>
        public const int ROrder = 0;
        public const int GOrder = 1;
        public const int BOrder = 2;
        public const int WOrder = 3;
        public const int AOrder = 4;

        public ColorRGBW(Color c)
        {
            // Assigning a zeroed struct first gives every backing field a value, which a struct
            // constructor needs before it may call the property setters.
            this = new ColorRGBW();
            R = c.R;
            G = c.G;
            B = c.B;
            W = 0;
            A = c.A;
        }

        public ColorRGBW(System.Drawing.Color c)
        {
            this = new ColorRGBW();
            R = c.R;
            G = c.G;
            B = c.B;
            W = 0;
            A = c.A;
        }

        /// <summary>
        /// The three-byte form leaves W at 0, and both the three- and four-byte forms make the
        /// color opaque with A at 255.
        /// </summary>
        public ColorRGBW(byte r, byte g, byte b)
        {
            this = new ColorRGBW();
            R = r;
            G = g;
            B = b;
            W = 0;
            A = 255;
        }

        public ColorRGBW(byte r, byte g, byte b, byte w)
        {
            this = new ColorRGBW();
            R = r;
            G = g;
            B = b;
            W = w;
            A = 255;
        }

        public ColorRGBW(byte r, byte g, byte b, byte w, byte a)
        {
            this = new ColorRGBW();
            R = r;
            G = g;
            B = b;
            W = w;
            A = a;
        }

        /// <summary>
        /// Each of the five channels is interpolated on its own by MathUtils.LinearInterpolation;
        /// the byte casts drop the fractional part, so 127.9 becomes 127.
        /// </summary>
        public static ColorRGBW LinearInterpolation(ColorRGBW c1, ColorRGBW c2, float t)
        {
            float r = MathUtils.LinearInterpolation(c1.R, c2.R, t);
            float g = MathUtils.LinearInterpolation(c1.G, c2.G, t);
            float b = MathUtils.LinearInterpolation(c1.B, c2.B, t);
            float w = MathUtils.LinearInterpolation(c1.W, c2.W, t);
            float a = MathUtils.LinearInterpolation(c1.A, c2.A, t);
            return new ColorRGBW((byte)r, (byte)g, (byte)b, (byte)w, (byte)a);
        }

        public byte R
        {
            get => _r; 
            set => _r = value;
        }

        public byte G
        {
            get => _g; 
            set => _g = value;
        }

        public byte B
        {
            get => _b; 
            set => _b = value;
        }
        public byte W
        {
            get => _w; 
            set => _w = value;
        }
        public byte A
        {
            get => _a; 
            set => _a = value;
        }
        /// <summary>
        /// A is not checked, so a fully transparent color with zero R, G, B and W still counts as
        /// black.
        /// </summary>
        public bool IsBlack { get => R == 0 && B == 0 && G == 0 && W == 0; }

        /// <summary>
        /// Maps an *Order index to its channel, for example 3 returns W; an index outside 0 to 4
        /// throws ArgumentException.
        /// </summary>
        public byte GetChannel(int channelIndex)
        {
            if (channelIndex == ROrder)
                return R;
            if (channelIndex == GOrder)
                return G;
            if (channelIndex == BOrder)
                return B;
            if (channelIndex == WOrder)
                return W;
            if (channelIndex == AOrder)
                return A;
            throw new ArgumentException(StringTable.DecryptS(614198468));
        }

        /// <summary>
        /// Writes the one channel chosen by the same indices as GetChannel and leaves the other
        /// four alone; called on a copy of the struct, it does not change the original.
        /// </summary>
        public void SetChannel(int channelIndex, byte val)
        {
            if (channelIndex == ROrder)
            {
                R = val;
                return;
            }
            if (channelIndex == GOrder)
            {
                G = val;
                return;
            }
            if (channelIndex == BOrder)
            {
                B = val;
                return;
            }
            if (channelIndex == WOrder)
            {
                W = val;
                return;
            }
            if (channelIndex == AOrder)
            {
                A = val;
                return;
            }
            throw new ArgumentException(StringTable.DecryptS(614198468));
        }
        
        /// <summary>
        /// WPF's Color has no white channel, so W is dropped here, and FromWindowsMediaColor sets
        /// it back to 0.
        /// </summary>
        public System.Windows.Media.Color ToWindowsMediaColor()
        {
            return System.Windows.Media.Color.FromArgb(A, R, G, B);
        }

        public static ColorRGBW FromWindowsMediaColor(System.Windows.Media.Color color)
        {
            return new ColorRGBW(color.R, color.G, color.B, 0, color.A);
        }

        public Color ToSoltetixColor()
        {
            return Color.FromArgb(A, R, G, B);
        }

        public static ColorRGBW FromSoltetixColor(Color c)
        {
            return new ColorRGBW(c.R, c.G, c.B, 0, c.A);
        }

        public System.Drawing.Color ToDrawingColor()
        {
            return System.Drawing.Color.FromArgb(A, R, G, B);
        }

        /// <summary>
        /// BitConverter reads the four bytes in the machine's byte order, and W is not included. On
        /// a little-endian machine R lands in the lowest byte, so R=255, G=0, B=0, A=128 gives
        /// 0x800000FF.
        /// </summary>
        public uint ToUInt32RGBA()
        {
            byte[] arr = new byte[] { R, G, B, A };
            return BitConverter.ToUInt32(arr, 0);
        }
        
        /// <summary>
        /// Equality compares all five channels, W included, so two colors that match after
        /// ToDrawingColor can still be unequal here.
        /// </summary>
        public static bool operator ==(ColorRGBW left, ColorRGBW right)
        {
            return left.A == right.A && left.R == right.R && left.G == right.G && left.B == right.B && left.W == right.W;
        }
        public static bool operator !=(ColorRGBW left, ColorRGBW right)
        {
            return left.A != right.A || left.R != right.R || left.G != right.G || left.B != right.B || left.W != right.W;
        }
        public override bool Equals(object obj)
        {
            ColorRGBW cthis = (ColorRGBW)obj;
            return cthis == this;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Every channel is overwritten. As with the constructors, the three-byte form clears W and
        /// both forms make the color opaque.
        /// </summary>
        public void Set(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            W = 0;
            A = 255;
        }

        public void Set(byte r, byte g, byte b, byte w)
        {
            R = r;
            G = g;
            B = b;
            W = w;
            A = 255;
        }

        /// <summary>
        /// Zeroing alpha too gives the same value as ColorsRGBW.Transparent.
        /// </summary>
        public void Clear()
        {
            R = 0; G = 0; B = 0;
            W = 0;
            A = 0;
        }

        /// <summary>
        /// Folds the white channel into R, G and B for display on an RGB screen: each color channel
        /// keeps two thirds of itself and gains a third of W. For R=255, G=0, B=0, W=90, w is 30
        /// and the result is 200, 30, 30 with W cleared. The largest possible sum, 170 + 85, still
        /// fits in a byte.
        /// </summary>
        public void ConvertToRGBPreview()
        {
            if (W == 0) return; //its not white and it must be displayed as such
            int w = W / 3;
            R = (byte)(2 * R / 3 + w);
            G = (byte)(2 * G / 3 + w);
            B = (byte)(2 * B / 3 + w);
            W = 0;
        }

        /// <summary>
        /// Only R, G and B are used. b receives the mean of the largest and smallest channel, and s
        /// follows the lightness-based saturation formula, so s and b are in 0 to 1 and h is in
        /// degrees from 0 to 360. For R=255, G=128, B=0: max is 1, min is 0, b is 0.5, s is 1 and h
        /// is about 0.502 × 60 ≈ 30.
        /// </summary>
        public void ToHSB(out float h, out float s, out float b)
        {
            float min, max, delta;

            float r = R / 255.0f;
            float g = G / 255.0f;
            float bl = B / 255.0f;

            min = r;
            if (g < min) min = g;
            if (bl < min) min = bl;

            max = r;
            if (g > max) max = g;
            if (bl > max) max = bl;

            delta = max - min;

            b = (max + min) / 2;
            if (max != min)
            {
                if ((max + min) / 2 <= 0.5)
                    s = (max - min) / (max + min);
                else
                    s = (max - min) / (2 - max - min);
            }
            else
                s = 0;

            h = 0;
            // When all three channels are equal, delta is 0, so hue stays 0 and the divisions
            // below are never reached.
            if ((R != G) || (G != B))
            {
                if (r == max)
                    h = (g - bl) / delta;
                else if (g == max)
                    h = 2 + (bl - r) / delta;
                else if (bl == max)
                    h = 4 + (r - g) / delta;

                h = h * 60.0f;
                // A red maximum with blue above green gives a negative hue, which is wrapped into
                // 0 to 360 here.
                if (h < 0) h = h + 360;
            }
        }

        /// <summary>
        /// Lists all five channels in R, G, B, W, A order, joined by fixed separators taken from
        /// StringTable.
        /// </summary>
        public override string ToString()
        {
            return StringTable.DecryptS(614198519) + R.ToString() + StringTable.DecryptS(614172021) + G.ToString() + StringTable.DecryptS(614172021) + B.ToString() + StringTable.DecryptS(614172021) + W.ToString() + StringTable.DecryptS(614191037) + A.ToString();
        }
    }
}
