/*
 * Keeps one process-wide MultipleFrameTimeTracker and runs every operation on it under a lock on
 * that instance, so registering, removing, advancing counters and drawing never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneVio.Performance.FrameTrackers
{
    public class StaticTimeTrackers
    {
        static MultipleFrameTimeTracker mftt = new MultipleFrameTimeTracker();
        public static MultipleFrameTimeTracker MFTT { get => mftt; }

        /// <summary>
        /// Shows the last 60 durations of the first tracker: 100 ticks give 99 durations, so the
        /// span starts at tick 39 and ends at tick 99, the newest. Returns null when no tracker is
        /// registered.
        /// </summary>
        public static System.Drawing.Bitmap GetPreviewBitmap()
        {
            lock (mftt)
            {
                if (mftt.Trackers.Count == 0) return null;
                FrameTimeTracker ftt = mftt.Trackers[0];
                mftt.DrawFromPt = ftt.Durations.Count - 60;
                if (mftt.DrawFromPt < 0) mftt.DrawFromPt = 0;
                mftt.DrawNumOfPoints = 60;
                return mftt.PreviewBitmap;
            }
        }

        /// <summary>
        /// Advances every registered tracker's Counter, so ticks recorded afterwards fall into the
        /// next counter group and get the next color.
        /// </summary>
        public static void IncreaseCounter()
        {
            lock (mftt)
            {
                mftt.Trackers.ForEach(a => { a.Counter++; });
            }
        }

        /// <summary>
        /// Adding a tracker twice, or removing one that is not registered, is ignored.
        /// </summary>
        public static void AddTracker(FrameTimeTracker ftt)
        {
            lock (mftt)
            {
                if (!mftt.Trackers.Contains(ftt))
                {
                    mftt.AddTracker(ftt);
                }
            }
        }

        public static void RemoveTracker(FrameTimeTracker ftt)
        {
            lock (mftt)
            {
                if (mftt.Trackers.Contains(ftt))
                {
                    mftt.Trackers.Remove(ftt);
                }
            }
        }
    }
}
