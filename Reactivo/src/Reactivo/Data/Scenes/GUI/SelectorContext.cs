/*
 * Shared selection state between the selector canvas and the settings window. It holds the
 * selectable objects, the selected segment address, the segment adjustment list and the callback
 * fired when the selection changes.
 */
using ValneVio.Mathematics;

using System;
using System.Collections.Generic;

namespace Reactivo.Data.Scenes.GUI
{
    public class SelectorContext
    {
        public SelectorContext()
        {
        }

        public List<ISelectorObject> Objects { get; set; } = new List<ISelectorObject>();

        public SegmentAddress SelSeg
        {
            get
            {
                return selSeg;
            }
            set
            {
                selSeg = value;
            }
        }

        public List<SegmentVideoAdjustments> SegmentAdjustments { get; set; }

        public Action SelectionChanged;

        // selected segment
        SegmentAddress selSeg;
        
        public ISelectorObject GetSelObject()
        {
            if (selSeg == null)
            {
                return null;
            }

            ISelectorObject selectedObj = null;

            // Keeps the last object whose address SegmentAddress.Compare matches, or null if there
            // is none.
            Objects.ForEach(so => {
                if (SegmentAddress.Compare(SelSeg, so.SA))
                {
                    selectedObj = so;
                }
            });

            return selectedObj;
        }

        /// <summary>
        /// False if hasn't segment address - e.g. for SwitchMask this may happen
        /// </summary>
        public bool ContainsSegmentAdjustments(uint curveID, int segIndex)
        {
            // The list is null when the owner never assigned one, and then no segment counts as
            // adjusted.
            if (SegmentAdjustments == null)
            {
                return false;
            }

            SegmentAddress sa = new SegmentAddress(curveID, segIndex);
            return SegmentAdjustments.Exists(s => SegmentAddress.Compare(s.Address, sa));
        }


        public bool IsSegmentSelected(BezierCurve c, int segIndex)
        {
            if (selSeg == null)
            {
                return false;
            }

            // Matches by curve id and segment index values, so a different SegmentAddress instance
            // with the same values still counts as selected.
            return ((selSeg.CurveID == c.GetOrAssignCurveId()) && (selSeg.SegmentIndex == segIndex));
        }
    }
}
