/*
 * Holds one frame of laser points in a growable buffer that can be cleared and refilled, together
 * with a scan rate percentage and a name. Only the first Count entries of the buffer's Items array
 * are treated as points. ToLFrame copies those points out into a separate LFrame. The two
 * AppendFrame overloads add another frame's points to the end and keep the lower of the two scan
 * rates.
 */
using ValneVio.Performance;
using ValneVio.Xml;

namespace ValneVio.Laser
{
    public class LFrameNoAlloc
    {
        IncreasingArray<LPoint> _points = null;
        int _scanratePerc = 100;
        string _name = string.Empty;

        //==============================================================================================================
        public LFrameNoAlloc(int pointCount = 0)
        {
            _points = new IncreasingArray<LPoint>(pointCount);
        }

        public IncreasingArray<LPoint> Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public int PointCount
        {
            get { return _points.Count; }
        }

        public int ScanratePerc
        {
            get { return _scanratePerc; }
            set {  _scanratePerc = value; }
        }

        /// <summary>
        /// Reads and writes the backing Items array directly, so callers must keep index below
        /// PointCount for the result to be a real point.
        /// </summary>
        public LPoint this[int index]
        {
            get { return _points.Items[index]; }
            set { _points.Items[index] = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Each point counts as many times as its multiplier, so points with multipliers 1, 2 and 3
        /// give 6.
        /// </summary>
        public int TotalNumberOfPoints
        {
            get
            {
                int num = 0;
                for (int i = 0; i < _points.Count; i++)
                {
                    num += _points.Items[i].multiplier;
                }
                return num;
            }
        }

        //==============================================================================================================
        public LFrame ToLFrame()
        {
            int cnt = _points.Count;
            LFrame frm = new LFrame(cnt);
            // LPoint is a struct, so the copy gives the new frame its own values and later edits
            // to this buffer do not reach it.
            System.Array.Copy(_points.Items, 0, frm.Points, 0, cnt);
            frm.ScanratePerc = _scanratePerc;
            frm.Name = _name;
            return frm;
        }

        //==============================================================================================================
        public void Clear()
        {
            _points.Clear();
            // Restores the same defaults a new instance starts with, so the object can be reused
            // for the next frame.
            _scanratePerc = 100;
            _name = string.Empty;
        }
        
        public void AppendFrame(LFrameNoAlloc frame)
        {
            // Null and empty frames are skipped, so they cannot lower the scan rate.
            if (frame == null || frame.PointCount == 0)
                return;
            // The merged frame keeps the slower rate: 100 merged with 60 gives 60.
            if (frame._scanratePerc < _scanratePerc)
                _scanratePerc = frame._scanratePerc;
            _points.Append(frame._points);
        }

        public void AppendFrame(LFrame frame)
        {
            if (frame == null || frame.PointCount == 0)
                return;
            if (frame.ScanratePerc < _scanratePerc)
                _scanratePerc = frame.ScanratePerc;
            _points.Append(frame.Points);
        }

    }

}
