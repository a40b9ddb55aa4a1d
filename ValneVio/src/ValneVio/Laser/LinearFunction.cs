/*
 * A piecewise linear function from int x to int y, defined by points inside an area rectangle.
 * AddPoint keeps the points in ascending X order with no repeated X and rejects points outside the
 * area. GetValue interpolates between neighbouring points and clamps beyond both ends. Save writes
 * the area and the points as XML children of a parent element. Load reads them back and drops any
 * point whose X is lower than the previous one.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Collections.Generic;
using ValneVio.Xml;

namespace ValneVio.Laser
{
    public class LinearFunction
    {
        /// <summary>
        /// AddPoint keeps this sorted by X with unique X values; the Points setter and Load can
        /// still bring in an equal X.
        /// </summary>
        Point[] _points = new Point[0];
        Rectangle _areaRect = new Rectangle(0, 0, 0, 0);
        string _name = string.Empty;

        public LinearFunction(Rectangle areaRect)
        {
            _areaRect = areaRect;
        }

        public LinearFunction(Rectangle areaRect, string name):
            this(areaRect)
        {
            _name = name;
        }

        /// <summary>
        /// The area spans x 0..180 and y 0..20. For example GetValue(60) lies between (30,0) and
        /// (90,6) and gives 0 + 30/60 * 6 = 3.
        /// </summary>
        public static LinearFunction MakeDefaultLaserAnchorFunc()
        {
            LinearFunction func = new LinearFunction(new Rectangle(0, 0, 180, 20));
            func.AddPoint(new Point(30, 0));
            func.AddPoint(new Point(90, 6));
            func.AddPoint(new Point(180, 7));
            return func;
        }

        //==================================
        public Rectangle AreaRect
        {
            get { return _areaRect; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Point[] Points
        {
            get { return _points; }
            set { _points = value; }
        }
        
        // ===================================
        public int GetValue(int x)
        {
            // With no points the function returns the top edge of the area.
            if (_points.Length == 0)
                return _areaRect.Y;

            // At or left of the first point the value is clamped to the first Y.
            if (x <= _points[0].X)
                return _points[0].Y;

            int i = 0;
            // Finds the first point whose X is not below x. Since x is past the first point here,
            // i is at least 1 and i - 1 is valid.
            while (
                i < _points.Length &&
                _points[i].X < x)
                i++;

            // Right of the last point the value is clamped to the last Y.
            if (i >= _points.Length)
                return _points[_points.Length - 1].Y;

            int ax = _points[i].X - _points[i - 1].X;
            // Two points with the same X would make ax zero; returning the left Y avoids dividing
            // by zero.
            if (ax == 0)
                return _points[i - 1].Y;
            // The cast truncates: x = 120 between (90,6) and (180,7) gives 6 + 30/90 * 1 = 6.33,
            // returned as 6.
            return (int)(_points[i - 1].Y + ((float)(x - _points[i - 1].X) / (float)ax * (_points[i].Y - _points[i - 1].Y)));
        }

        // ===================================
        public bool AddPoint(int x, int y)
        {
            return AddPoint(new Point(x, y));
        }

        public bool AddPoint(Point pt)
        {
            // check range
            if (pt.X < _areaRect.X || _areaRect.Right < pt.X ||
                pt.Y < _areaRect.Y || _areaRect.Bottom < pt.Y)
                return false;

            // edit Y if X exists
            for (int i = 0; i < _points.Length; i++)
            {
                if (_points[i].X == pt.X)
                {
                    // Point is a struct, so this writes into the array element itself; because X
                    // is unchanged, the order stays valid.
                    _points[i].Y = pt.Y;
                    return true;
                }
            }

            if (_points.Length == 0)
            {
                _points = new Point[1];
                _points[0] = pt;
                return true;
            }

            // insert new point
            List<Point> list = new List<Point>();

            // A point left of all others goes to the front.
            if (pt.X < _points[0].X)
            {
                list.Add(pt);
                list.AddRange(_points);
                _points = new Point[list.Count];
                list.CopyTo(_points);
                return true;
            }

            list.AddRange(_points);
            
            // Finds the first point with a larger X (equal X was handled above), which is where
            // the new point belongs.
            int j = 0;
            while (
                j < _points.Length &&
                _points[j].X < pt.X)
                j++;

            if (j < _points.Length)
                list.Insert(j, pt);
            else
                list.Add(pt);

            // Each insert builds a new array, so any array taken earlier from Points keeps the old
            // contents.
            _points = new Point[list.Count];
            list.CopyTo(_points);

            return true;
        }

        public void Clear()
        {
            _points = new Point[0];
        }

        public LinearFunction Clone()
        {
            // Copies the point array so the clone and the original can be edited separately.
            LinearFunction nlf = new LinearFunction(_areaRect); 
            nlf._points = new Point[_points.Length];
            _points.CopyTo(nlf._points, 0);
            nlf._name = _name;
            return nlf;
        }

        // save/load
        public void Save(XmlDocument doc, XmlElement parent)
        {
            // Writes the area element first, then one LFunctionPt element with X and Y attributes
            // per point, all as children of parent.
            XmlUtils.SaveRectangle(doc, parent, "LFunction_Area", _areaRect);
            for (int i = 0; i < _points.Length; i++)
            {
                XmlElement ep = doc.CreateElement("LFunctionPt");
                XmlUtils.AppendAttribute(doc, ep, "X", _points[i].X.ToString());
                XmlUtils.AppendAttribute(doc, ep, "Y", _points[i].Y.ToString());
                parent.AppendChild(ep);
            }
        }

        public bool Load(XmlNode parent)
        {
            // Only direct children of parent are read.
            XmlNode child = parent.FirstChild;
            List<Point> pts = new List<Point>();
            Rectangle r = new Rectangle();
            while (child != null)
            {
                if (XmlUtils.TryToLoadRectange(child, "LFunction_Area", ref r))
                {
                    _areaRect = r;
                }
                if (child.Name == "LFunctionPt")
                {
                    Point pt = new Point(0, 0);

                    int cnt = 0;
                    string v;
                    if (XmlUtils.GetNodeAttribute(child, "X", out v))
                    {
                        // A value that is not an integer makes int.Parse throw FormatException,
                        // and Load stops there.
                        pt.X = int.Parse(v);
                        cnt++;
                    }
                    if (XmlUtils.GetNodeAttribute(child, "Y", out v))
                    {
                        pt.Y = int.Parse(v);
                        cnt++;
                    }
                    // Points that lack X or Y are ignored.
                    if (cnt == 2)
                    {
                        if (pts.Count > 0)
                        {
                            // A point with X lower than the last one kept is dropped, while an
                            // equal X is kept: X values 10, 30, 20 load as 10, 30.
                            if(pt.X >= pts[pts.Count - 1].X)
                                pts.Add(pt);
                        }
                        else
                            pts.Add(pt);
                    }
                }
                child = child.NextSibling;
            }
            // The loaded points replace the old ones even when none were found, but the area keeps
            // its old value if no area element was present. The method always returns true.
            _points = new Point[pts.Count];
            pts.CopyTo(_points);
            return true;
        }

    }

}
