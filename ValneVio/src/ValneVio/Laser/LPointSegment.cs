/*
 * A run of laser points stored in an EnhancedList and flagged as blank or shape. It also carries
 * bookkeeping set from outside: the original point count, whether the run was originally closed,
 * the distance to the next segment and a free object slot. IsClosed works out from geometry
 * whether the path ends close to where it started. It uses one static threshold that all segments
 * share.
 */
using System;
using ValneVio.Xml;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;

namespace ValneVio.Laser
{
    public class LPointSegment
    {
        EnhancedList<LPoint> _points = new EnhancedList<LPoint>();
        bool _isBlank;
        int _originalPointCount;
        bool _isOriginallyClosed;
        float _distanceToNext;
        object _customData;

        /// <summary>
        /// Shared by every segment and in the same units as point coordinates; changing it affects
        /// every later IsClosed call.
        /// </summary>
        public static int ClosedSegmentDistance = 350;

        //===========================================================
        public LPointSegment()
        {
        }

        //===========================================================
        public bool IsBlank
        {
            get { return _isBlank; }
            set { _isBlank = value; }
        }
       
        public EnhancedList<LPoint> Points
        {
            get { return _points; }
            set { _points = value; }
        }
       
        public int OriginalPointCount
        {
            get { return _originalPointCount; }
            set { _originalPointCount = value; }
        }
       
        public bool IsOriginallyClosed
        {
            get { return _isOriginallyClosed; }
            set { _isOriginallyClosed = value; }
        }
       
        public float DistanceToNext
        {
            get { return _distanceToNext; }
            set { _distanceToNext = value; }
        }

        public object CustomData
        {
            get { return _customData; }
            set { _customData = value; }
        }

        //===========================================================
        public override string ToString()
        {
            // For example "SHAPE: 4; first: 1.000, 2.000; last: 5.000, 6.000".
            string s = (_isBlank ? "BLANK" : "SHAPE") + ": " + _points.Count.ToString();
            if (_points.Count > 0)
                s += "; first: " + _points[0].x.ToString("n3") + ", " + _points[0].y.ToString("n3");
            if (_points.Count > 1)
                s += "; last: " + _points.LastItem.x.ToString("n3") + ", " + _points.LastItem.y.ToString("n3");
            return s;
        }
        
        public LPoint this[int i]
        {
            get { return _points[i]; }
            set { _points[i] = value; }
        }

        //===========================================================
        public bool IsClosed()
        {
            // Fewer than two points never count as closed.
            if (_points.Count < 2)
                return false;

            // minp and maxp are struct copies used as bounding box corners, so changing them
            // leaves the list untouched.
            LPoint minp = _points[0];
            LPoint maxp = _points[0];
            for (int i = 1; i < _points.Count; i++)
            {
                if (_points[i].x < minp.x)
                    minp.x = _points[i].x;
                if (_points[i].y < minp.y)
                    minp.y = _points[i].y;
                if (_points[i].x > maxp.x)
                    maxp.x = _points[i].x;
                if (_points[i].y > maxp.y)
                    maxp.y = _points[i].y;
            }

            // Both tests compare against the squared threshold, so no square root is needed.
            double d1 = Distances.SquarePtDistance(minp.x, minp.y, maxp.x, maxp.y);
            // A segment whose bounding box diagonal is under the threshold is too small to call
            // closed. With 350, a diagonal of 300 gives 90000, below 122500, so the result is
            // false.
            if (d1 < ClosedSegmentDistance * ClosedSegmentDistance)
                return false;

            // A large enough segment is closed when its first and last points lie within the
            // threshold of each other.
            double d = Distances.SquarePtDistance(_points[0].x, _points[0].y, _points.LastItem.x, _points.LastItem.y);
            return d < ClosedSegmentDistance * ClosedSegmentDistance;
        }
        
    }

}
