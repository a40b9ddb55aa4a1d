using System.Collections.Generic;

namespace Reactivo.Data.Frames
{
    /// <summary>
    /// Simple Class just to hold an List of ints
    /// Obsolete
    /// </summary>
    public class FrameCurveSegment
    {
        /// <summary>
        /// Defines the FrameCurveSegment
        /// </summary>
        public FrameCurveSegment()
        {
        }

        /// <summary>
        /// SegmentIndexes
        /// </summary>
        public List<int> SegmentIndexes { get; set; } = new List<int>();

        /// <summary>
        /// Gets a single item via an index
        /// </summary>
        public int this[int index]
        {
            // Throws ArgumentOutOfRangeException if the index is outside SegmentIndexes.
            get { return SegmentIndexes[index]; }
        }
    }
}
