/*
 * Maps each byte input to a byte output along a piecewise linear curve through control points kept
 * in X order, and answers lookups from a 256-entry table. Every change to the points, whether by
 * insertion, clearing, loading or cloning, rebuilds the whole table through Interpolate, so
 * GetValue is a single array read. New points are accepted only inside the area rectangle, edges
 * included. Save writes the area and then each point in stored order. Load reads that layout back
 * and keeps only points in non-decreasing X order.
 */
namespace ValneVio.Mathematics.LinearFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;
    using Xml;

    public class LinearByteFunction
    {
        public LinearByteFunction(Rectangle areaRect)
        {
            // area has to be set first: with no points yet, the rebuild fills all 256 entries with
            // area.Y.
            area = areaRect;
            RebuildLookupTable();
        }

        public LinearByteFunction(Rectangle areaRect, string name)
            : this(areaRect)
        {
            functionName = name;
        }

        /// <summary>
        /// Rectangle and Point here are the nested byte structs. Traced outputs: inputs up to 30
        /// give 0, 60 gives 0 + (30 * 6) / 60 = 3, 135 gives 6 + (45 * 1) / 90 = 6 after
        /// truncation, and 180 or more gives 7.
        /// </summary>
        public static LinearByteFunction MakeDefaultLaserAnchorFunc()
        {
            LinearByteFunction func = new LinearByteFunction(new Rectangle(0, 0, 180, 20));
            func.InsertPoint(new Point(30, 0));
            func.InsertPoint(new Point(90, 6));
            func.InsertPoint(new Point(180, 7));
            return func;
        }

        public Rectangle AreaRect
        {
            get
            {
                return area;
            }
        }

        public string Name
        {
            get
            {
                return functionName;
            }

            set
            {
                functionName = value;
            }
        }

        public byte GetValue(byte x)
        {
            // Any byte is a valid index into the 256-entry table, so no range check or
            // interpolation happens here.
            return lookupTable[(int)x];
        }

        public bool AddPoint(byte x, byte y)
        {
            return InsertPoint(new Point(x, y));
        }

        public void Clear()
        {
            controlPoints = new Point[0];
            RebuildLookupTable();
        }

        public LinearByteFunction Clone()
        {
            // The constructor builds a table from no points, so the table is rebuilt once the
            // points are copied. Copying the array of structs gives the clone its own points, so
            // later changes to either function leave the other alone.
            LinearByteFunction function = new LinearByteFunction(area);
            function.controlPoints = new Point[controlPoints.Length];
            controlPoints.CopyTo(function.controlPoints, 0);
            function.functionName = functionName;
            function.RebuildLookupTable();

            return function;
        }

        public void Save(XmlDocument doc, XmlElement parent)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle((int)area.X, (int)area.Y, (int)area.Width, (int)area.Height);
            XmlUtils.SaveRectangle(doc, parent, StringTable.aft(614197209), rect);
            // Points go out in stored X order. Load drops a point whose X is below the previous
            // one, so this order is what lets a saved curve reload whole.
            for (int i = 0; i < controlPoints.Length; i++)
            {
                XmlElement points = doc.CreateElement(StringTable.aft(614197218));
                XmlUtils.AppendAttribute(doc, points, StringTable.aft(614181243), controlPoints[i].X.ToString());
                XmlUtils.AppendAttribute(doc, points, StringTable.aft(614197230), controlPoints[i].Y.ToString());
                parent.AppendChild(points);
            }
        }

        /// <summary>
        /// Only the direct children of parent are read, and area keeps its current value if no
        /// child loads as the rectangle. It returns true whenever it completes. byte.Parse throws
        /// on an attribute that is not an integer from 0 to 255, so such input ends in an
        /// exception, not false.
        /// </summary>
        public bool Load(XmlNode parent)
        {
            System.Drawing.Rectangle rect = default(System.Drawing.Rectangle);
            List<Point> points = new List<Point>();
            var node = parent.FirstChild;
            for (; node != null; node = node.NextSibling)
            {
                if (XmlUtils.TryToLoadRectange(node, StringTable.aft(614197209), ref rect))
                {
                    // Each field is clamped to 0..255 before the byte casts below, so a stored
                    // width of 300 becomes 255 rather than wrapping to 44.
                    if (rect.X < 0)
                    {
                        rect.X = 0;
                    }

                    if (rect.X > 255)
                    {
                        rect.X = 255;
                    }

                    if (rect.Y < 0)
                    {
                        rect.Y = 0;
                    }

                    if (rect.Y > 255)
                    {
                        rect.Y = 255;
                    }

                    if (rect.Width < 0)
                    {
                        rect.Width = 0;
                    }

                    if (rect.Width > 255)
                    {
                        rect.Width = 255;
                    }

                    if (rect.Height < 0)
                    {
                        rect.Height = 0;
                    }

                    if (rect.Height > 255)
                    {
                        rect.Height = 255;
                    }

                    area.X = (byte)rect.X;
                    area.Y = (byte)rect.Y;
                    area.Width = (byte)rect.Width;
                    area.Height = (byte)rect.Height;
                }

                if (node.Name == StringTable.aft(614197218))
                {
                    Point point = new Point(0, 0);
                    string data;
                    int validAttributesCount = 0;
                    if (XmlUtils.GetNodeAttribute(node, StringTable.aft(614181243), out data))
                    {
                        point.X = byte.Parse(data);
                        validAttributesCount++;
                    }

                    if (XmlUtils.GetNodeAttribute(node, StringTable.aft(614197230), out data))
                    {
                        point.Y = byte.Parse(data);
                        validAttributesCount++;
                    }

                    // A point element lacking either attribute is skipped. Loaded points are not
                    // checked against the area as InsertPoint checks them.
                    if (validAttributesCount == 2)
                    {
                        if (points.Count > 0)
                        {
                            // Keeps X non-decreasing, which the forward scan in Interpolate
                            // depends on: an equal X is kept, while a point at X 30 that follows
                            // one at X 90 is dropped.
                            if (point.X >= points[points.Count - 1].X)
                            {
                                points.Add(point);
                            }
                        }
                        else
                        {
                            points.Add(point);
                        }
                    }
                }
            }

            controlPoints = new Point[points.Count];
            points.CopyTo(controlPoints);
            RebuildLookupTable();

            return true;
        }

        private byte Interpolate(byte x)
        {
            if (controlPoints.Length == 0)
            {
                return area.Y;
            }

            if (x <= controlPoints[0].X)
            {
                return controlPoints[0].Y;
            }

            int i = 0;
            // Stops at the first point whose X is at least x. Here x is past the first point, so i
            // ends at 1 or more and i - 1 below is a valid index.
            while (i < controlPoints.Length && controlPoints[i].X < x)
            {
                i++;
            }

            if (i >= controlPoints.Length)
            {
                return controlPoints[controlPoints.Length - 1].Y;
            }

            Point point1 = controlPoints[i];
            Point point2 = controlPoints[i - 1];
            int div = point1.X - point2.X;
            if (div == 0)
            {
                return point2.Y;
            }

            // Integer division truncates toward zero, so fractional steps are dropped rather than
            // rounded; the result lies between the two neighbouring Y values.
            int res = point2.Y + ((x - point2.X) * (point1.Y - point2.Y)) / div;
            MathUtils.PutToRange(ref res, 0, 255);
            return (byte)res;
        }

        private void RebuildLookupTable()
        {
            for (int i = 0; i < 256; i++)
            {
                lookupTable[i] = Interpolate((byte)i);
            }
        }

        private bool InsertPoint(Point pt)
        {
            // All four edges are inclusive, with Right and Bottom taken from the nested
            // Rectangle's X + Width and Y + Height.
            if (pt.X < area.X || area.Right < pt.X || pt.Y < area.Y || area.Bottom < pt.Y)
            {
                return false;
            }

            if (controlPoints.Length == 0)
            {
                controlPoints = new Point[1];
                controlPoints[0] = pt;
                RebuildLookupTable();
                return true;
            }

            var tmp = new List<Point>();
            if (pt.X < controlPoints[0].X)
            {
                tmp.Add(pt);
                tmp.AddRange(controlPoints);
                controlPoints = new Point[tmp.Count];
                tmp.CopyTo(controlPoints);
                RebuildLookupTable();
                return true;
            }

            tmp.AddRange(controlPoints);
            int i = 0;
            // i is the first index whose X is at least pt.X, so a point whose X is already present
            // goes before the existing one: inserting (90, 2) into (30, 0), (90, 6) gives (30, 0),
            // (90, 2), (90, 6).
            while (i < controlPoints.Length && controlPoints[i].X < pt.X)
            {
                i++;
            }

            if (i < controlPoints.Length)
            {
                tmp.Insert(i, pt);
            }
            else
            {
                tmp.Add(pt);
            }

            controlPoints = new Point[tmp.Count];
            tmp.CopyTo(controlPoints);
            RebuildLookupTable();

            return true;
        }

        private byte[] lookupTable = new byte[256];

        /// <summary>
        /// Sorted by X with duplicates allowed, and replaced by a new array on every change rather
        /// than edited in place.
        /// </summary>
        private Point[] controlPoints = new Point[0];

        private Rectangle area = new Rectangle(0, 0, 255, 255);

        private string functionName = string.Empty;

        public struct Point
        {
            public Point(byte x, byte y)
            {
                X = x;
                Y = y;
            }

            public byte X;

            public byte Y;
        }

        public struct Rectangle
        {
            public Rectangle(byte x, byte y, byte width, byte height)
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }

            public byte Left
            {
                get
                {
                    return X;
                }
            }

            public byte Right
            {
                get
                {
                    // Adding two bytes yields an int in C#, so a sum up to 510 reaches
                    // MathUtils.PutToRange unwrapped, before the cast back to byte.
                    int right = X + Width;
                    MathUtils.PutToRange(ref right, 0, 255);
                    return (byte)right;
                }
            }

            public byte Top
            {
                get
                {
                    return Y;
                }
            }

            public byte Bottom
            {
                get
                {
                    int bottom = Y + Height;
                    MathUtils.PutToRange(ref bottom, 0, 255);
                    return (byte)bottom;
                }
            }

            public byte X;

            public byte Y;

            public byte Width;

            public byte Height;
        }
    }
}
