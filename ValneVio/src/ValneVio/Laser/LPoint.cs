/*
 * A value type for one laser point: position x, y and z, colour r, g and b, an auxiliary channel,
 * and a multiplier that is summed as a repeat count by the frame classes. The factory methods fill
 * everything except z, which stays 0. A point counts as blank when all colour channels and
 * auxiliary are zero. Because it is a struct, changes made through a copy never reach the original
 * stored in an array or list.
 */
using System;
using System.Drawing;
using ValneVio.Xml;
using ValneVio.Mathematics;
using ValneVio.GUIUtils;

namespace ValneVio.Laser
{
    public struct LPoint
    {
        public float x;
        public float y;
        public float z;
        public byte r;
        public byte g;
        public byte b;
        public byte auxiliary;
        public byte multiplier;

        //==============================================================
        public static LPoint MakePoint(float x, float y, byte multiplier, Color color)
        {
            // The alpha of the colour is ignored and auxiliary is set to 0.
            return MakePoint(x, y, multiplier, color.R, color.G, color.B, 0);
        }

        /// <summary>
        /// z is not set and stays 0; b2 becomes the auxiliary channel.
        /// </summary>
        public static LPoint MakePoint(float x, float y, byte multiplier, byte r, byte g, byte b, byte b2 = 0)
        {
            return new LPoint()
            {
                x = x,
                y = y,
                multiplier = multiplier,
                r = r,
                g = g,
                b = b,
                auxiliary = b2
            };
        }

        //==============================================================
        public static bool PointsAreSame(LPoint p1, LPoint p2)
        {
            return PointsAreSame(p1, p2, 0);
        }

        public static bool PointsAreSame(LPoint p1, LPoint p2, float tolerance)
        {
            // Compares x and y within the tolerance and colour and auxiliary exactly, and ignores
            // z and multiplier. With tolerance 0.5, x values 1.0 and 1.4 still match if the
            // colours agree.
            return
                System.Math.Abs(p1.x - p2.x) <= tolerance &&
                System.Math.Abs(p1.y - p2.y) <= tolerance &&
                p1.r == p2.r &&
                p1.g == p2.g &&
                p1.b == p2.b &&
                p1.auxiliary == p2.auxiliary;
        }

        //==============================================================
        public bool IsBlank
        {
            get
            {
                if (r == 0 &&
                    g == 0 &&
                    b == 0 &&
                    auxiliary == 0)
                    return true;
                else
                    return false;
            }
        }

        public Color Color
        {
            // The result is always fully opaque, and auxiliary is not part of it.
            get { return Color.FromArgb(r, g, b); }
            set
            {
                r = value.R;
                g = value.G;
                b = value.B;
                // Setting a colour clears auxiliary, unlike SetRGB, which leaves it as it is.
                auxiliary = 0;
            }
        }

        //==============================================================
        public void SetRGB(byte r, byte g, byte b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public void SetRGB(Color c)
        {
            r = c.R;
            g = c.G;
            b = c.B;
        }

        //==============================================================
        public void MultiplyColor(float t)
        {
            // For t between 0 and 1 each channel stays in byte range, and the cast truncates: 0.5
            // times 255 gives 127.5, stored as 127.
            r = (byte)(t * r);
            g = (byte)(t * g);
            b = (byte)(t * b);
            auxiliary = (byte)(t * auxiliary);
        }

        public void MakeBlank()
        {
            r = 0;
            g = 0;
            b = 0;
            auxiliary = 0;
        }
        //==============================================================
        public override string ToString()
        {
            string s;
            if (IsBlank)
                s = "BLANK";
            else
                s = r.ToString() + ", " + g.ToString() + ", " + b.ToString() + "; ";
            // For example a red point with multiplier 2 at (1.5, 3) reads "255, 0, 0; *2; (1.5, 3;
            // ".
            s += "*" + multiplier.ToString() + "; ";
            s += "(" + x.ToString() + ", " + y.ToString() + "; ";
            return s;
        }

    }
}
