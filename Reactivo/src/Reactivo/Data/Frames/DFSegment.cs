using System.Collections.Generic;

namespace Reactivo.Data.Frames
{
    /// <summary>
    /// Represents a Segment of a Curve of a Device(Frame)
    /// </summary>
    public class DFSegment
    {
        /// <summary>
        /// Points of the Segment
        /// </summary>
        public List<FramePoint> Points
        {
            get
            {
                return points;
            }
        }

        /// <summary>
        /// Callers add to this list directly.
        /// </summary>
        private List<FramePoint> points = new List<FramePoint>();
    }
}
