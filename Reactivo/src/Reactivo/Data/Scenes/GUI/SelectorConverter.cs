/*
 * Turns device geometry into selector objects for the segment picker.
 */
using Reactivo.Data.Devices;
using Reactivo.Data.Scenes.GUI.Selectors;

using System;
using System.Collections.Generic;

namespace Reactivo.Data.Scenes.GUI
{
    class SelectorConverter
    {
        public SelectorConverter()
        {
        }

        public static List<ISelectorObject> Convert(Curve bg)
        {
            int i;
            List<ISelectorObject> list = new List<ISelectorObject>();
            foreach (BezierCurve c in bg.GetStrokes())
            {
                // A stroke of n points gives n-1 segments: 4 points give indexes 0 to 2, joining
                // points 0-1, 1-2 and 2-3, and strokes of 0 or 1 point give none.
                for (i = 0; i < c.GetPoints().Count - 1; i++)
                {
                    SOBezierSegment so = new SOBezierSegment()
                    {
                        SA = new SegmentAddress(c.GetOrAssignCurveId(), i),
                        Pt1 = c.GetPoints()[i].Clone(),
                        Pt2 = c.GetPoints()[i + 1].Clone(),
                    };
                    list.Add(so);
                }
            }
            return list;
        }

        public static List<ISelectorObject> Convert(IDevice3RD dev)
        {
            // Third-party devices supply their own selector objects.
            return dev.GetSelectors();
        }
    }
}
