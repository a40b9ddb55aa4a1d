/*
 * Selector object for one segment of a Bezier stroke, held as its two end LedLines.
 */
using Reactivo.Data.Scenes.GUI;

using ValneVio.Mathematics;

using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace Reactivo.Data.Scenes.GUI.Selectors
{
    class SOBezierSegment : ISelectorObject
    {
        public SOBezierSegment()
        {
        }

        public SegmentAddress SA { get; set; }

        public double DistanceFromPoint(Point p)
        {
            // Measures the distance to the straight line between the two main points, not to a
            // curved path.
            double dist = Distances.PtFromLineSegmentDistance(Pt1.GetMainPoint(), Pt2.GetMainPoint(), p);
            Trace.WriteLine(dist.ToString());
            return dist;
        }

        public void Draw(SelectorDrawSettings sds)
        {
            Pen chosenSegmentPen = sds.SegmentPen;
            if (sds.IsSelected)
            {
                chosenSegmentPen = sds.SelectedSegmentPen;
            }

            // Draws that same straight line, in red when selected and sky blue otherwise.
            sds.DC.DrawLine(chosenSegmentPen, Pt1.GetMainPoint(), Pt2.GetMainPoint());
        }

        public LedLine Pt1 { get; set; }

        public LedLine Pt2 { get; set; }
    }
}
