using System.Collections.Generic;

namespace Reactivo.Data.Frames
{
    /// <summary>
    /// Represents a Curve in a Device(Frame)
    /// </summary>
    public class DFCurve
    {
        /// <summary>
        /// Defines the DFCurve
        /// </summary>
        /// <param name="curveID"></param>
        public DFCurve(uint curveID)
        {
            CurveID = curveID;
        }

        /// <summary>
        /// CurveID
        /// </summary>
        public uint CurveID { get; private set; }

        /// <summary>
        /// All Segments
        /// </summary>
        public List<DFSegment> Segments
        {
            get
            {
                return segments;
            }
        }

        /// <summary>
        /// Created empty and exposed as a live list, never replaced.
        /// </summary>
        private List<DFSegment> segments = new List<DFSegment>();
    }
}
