/*
 * Records timestamps in microseconds, each tagged with the current Counter and optional text, and
 * derives the durations between consecutive timestamps with their minimum and maximum. Every
 * method that touches the tick list locks on the tracker itself, and MultipleFrameTimeTracker
 * takes the same lock when it copies the ticks to draw them. A non-zero MaxTickPoints turns the
 * list into a sliding window by dropping the oldest ticks before each add.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValneVio.Performance.FrameTrackers
{
    public class FrameTimeTracker
    {
        public class TickPoint
        {
            long timeUs; public long TimeUs { get => timeUs; set => timeUs = value; }
            int counter; public int Counter { get => counter; set => counter = value; }
            string text; public string Text { get => text; set => text = value; }
        }

        string name; public string Name { get => name; set => name = value; }
        List<TickPoint> tickPoints = new List<TickPoint>();
        bool drawNumbers = true; public bool DrawNumbers { get => drawNumbers; set => drawNumbers = value; }
        bool drawText; public bool DrawText { get => drawText; set => drawText = value; }
        /// <summary>
        /// Copied into every new tick; StaticTimeTrackers.IncreaseCounter raises it so that later
        /// ticks form a new group.
        /// </summary>
        int counter; public int Counter { get => counter; set => counter = value; }

        /// <summary>
        /// Returns a new list copied under the lock, so the caller can iterate it while ticks are
        /// still being added.
        /// </summary>
        public List<long> Times { get { lock (this) { return TickPoints.Select(e => e.TimeUs).ToList(); } } }
        public List<TickPoint> TickPoints { get => tickPoints; }
        long maxDuration; public long MaxDuration { get => maxDuration; set => maxDuration = value; }
        long minDuration; public long MinDuration { get => minDuration; set => minDuration = value; }
        /// <summary>
        /// Recomputes the list on every read and, as a side effect, resets MinDuration and
        /// MaxDuration.
        /// </summary>
        public List<long> Durations { get => GetDurations(); }
        long maxTickPoints; public long MaxTickPoints { get => maxTickPoints; set => maxTickPoints = value; }

        public void RememberTime(string text = null)
        {
            lock (this)
            {
                CheckMaxTickPoints();
                long now = ValneVio.SystemUtils.MiscSystemUtils.CurrentTimeUs;
                tickPoints.Add(new TickPoint() { TimeUs = now, Counter = counter, Text = text });
            }
        }

        public void RememberTime(long ct, string text = null)
        {
            lock (this)
            {
                CheckMaxTickPoints();
                tickPoints.Add(new TickPoint() { TimeUs = ct, Counter = counter, Text = text });
            }
        }

        public void Clear()
        {
            lock (this)
            {
                tickPoints.Clear();
                MaxDuration = long.MaxValue;
                MinDuration = long.MaxValue;
            }
        }

        /// <summary>
        /// n ticks give n − 1 durations: times 0, 16000 and 33000 give 16000 and 17000, leaving
        /// MinDuration at 16000 and MaxDuration at 17000. With fewer than two ticks the list is
        /// empty and both stay at long.MaxValue.
        /// </summary>
        public List<long> GetDurations()
        {
            lock (this)
            {
                MaxDuration = long.MaxValue;
                MinDuration = long.MaxValue;
                List<long> durs = new List<long>();
                for (int i = 0; i < tickPoints.Count - 1; i++)
                {
                    durs.Add(tickPoints[i + 1].TimeUs - tickPoints[i].TimeUs);
                }
                if (durs.Count > 0)
                {
                    MaxDuration = durs[0];
                    MinDuration = durs[0];
                    for (int i = 1; i < durs.Count; i++)
                    {
                        if (durs[i] > MaxDuration) MaxDuration = durs[i];
                        if (durs[i] < MinDuration) MinDuration = durs[i];
                    }
                }
                return durs;
            }
        }

        /// <summary>
        /// Called only under the lock. Zero means no limit; otherwise the oldest ticks are dropped
        /// until the count is below MaxTickPoints − 1, so with a limit of 5 the list holds 4 ticks
        /// after the add.
        /// </summary>
        void CheckMaxTickPoints()
        {
            if (maxTickPoints == 0) return;
            while (tickPoints.Count >= maxTickPoints - 1) //one to add later
            {
                tickPoints.RemoveAt(0);
            }
        }
    }
}
