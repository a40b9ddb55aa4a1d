/*
 * Draws the ticks of several FrameTimeTracker instances as a timeline bitmap, one row per tracker,
 * each tick a short vertical mark placed by its time and labeled in milliseconds. Reading
 * PreviewBitmap redraws into a new Bitmap every time. The time window comes from DrawLastXUs when
 * set, measured back from tracker 0's last tick; otherwise it spans the earliest to latest tick of
 * all trackers. A positive DrawFromPt with DrawNumOfPoints narrows the window to a span of tracker
 * 0's ticks. Marks are colored by tick counter, and in relative mode labels are measured from each
 * counter's earliest tick across all trackers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ValneVio.Performance.FrameTrackers
{
    using Color = System.Drawing.Color;

    public class MultipleFrameTimeTracker
    {
        List<FrameTimeTracker> trackers = new List<FrameTimeTracker>();
        int bitmapWidth = 2400; public int BitmapWidth { get => bitmapWidth; set => bitmapWidth = value; }
        int lineHeight = 40; public int LineHeight { get => lineHeight; set => lineHeight = value; }
        bool drawRelativeCounterTimes = false; public bool DrawRelativeCounterTimes { get => drawRelativeCounterTimes; set => drawRelativeCounterTimes = value; }
        /// <summary>
        /// Start index and length of a span of tracker 0's ticks that narrows the drawn window; the
        /// drawing code applies them only when both are positive.
        /// </summary>
        int drawFromPt = -1; public int DrawFromPt { get => drawFromPt; set => drawFromPt = value; }
        int drawNumOfPoints = -1; public int DrawNumOfPoints { get => drawNumOfPoints; set => drawNumOfPoints = value; }
        /// <summary>
        /// Width of the window in microseconds, ending at tracker 0's last tick; zero or less uses
        /// the full range of all trackers.
        /// </summary>
        long drawLastXUs; public long DrawLastXUs { get => drawLastXUs; set => drawLastXUs = value; }

        /// <summary>
        /// Indexed by Counter modulo its 11 entries, so counter 13 is drawn in Purple and
        /// consecutive counters get different colors.
        /// </summary>
        Color[] trackerColors = new Color[] { Color.Red, Color.Blue, Color.Purple, Color.BlueViolet, Color.Firebrick, Color.Green, Color.LightPink, Color.SlateGray, Color.Moccasin, Color.ForestGreen, Color.Plum };
        
        Bitmap previewBitmap;
        /// <summary>
        /// Each read redraws into a new Bitmap sized from the current settings and tracker count.
        /// </summary>
        public Bitmap PreviewBitmap { get { MakePreviewBitmap(); return previewBitmap; } }
        public List<FrameTimeTracker> Trackers { get => trackers; set => trackers = value; }

        /// <summary>
        /// Maps each counter value to the earliest TimeUs of any tick with that counter in any
        /// tracker; rebuilt before each draw in relative mode.
        /// </summary>
        Dictionary<int, long> perCounterInitTimeUs = new Dictionary<int, long>();

        public MultipleFrameTimeTracker()
        {
            DrawRelativeCounterTimes = true;
        }

        public void AddTracker(FrameTimeTracker t)
        {
            trackers.Add(t);
        }

        /// <summary>
        /// Sets the span to the last numOfPts ticks of the chosen tracker: with 100 ticks and
        /// numOfPts 60, DrawFromPt becomes 40. Does nothing when IsInArrayRange rejects
        /// trackerIndex.
        /// </summary>
        public void DrawLastNumberOfPts(int numOfPts, int trackerIndex = 0)
        {
            if (!ValneVio.SystemUtils.Arrays.IsInArrayRange(trackerIndex, trackers))
                return;
            DrawFromPt = trackers[trackerIndex].TickPoints.Count - numOfPts;
            if(DrawFromPt < 0)
                DrawFromPt = 0;
            DrawNumOfPoints = numOfPts;
        }

        void MakePreviewBitmap()
        {
            if (drawRelativeCounterTimes)
                UpdatePerCounterInitialTime();
            // One extra LineHeight is reserved for the top row, which holds only a gray guide
            // line.
            previewBitmap = new Bitmap(BitmapWidth, LineHeight * (trackers.Count + 1));
            using (Graphics g = Graphics.FromImage(previewBitmap))
            {
                g.Clear(Color.White);
                // Returning inside the using block still disposes the Graphics and leaves the
                // bitmap as drawn so far.
                if (trackers.Count == 0) return;
                Pen p = new Pen(Color.LightGray);
                g.DrawLine(p, 0, LineHeight / 2, BitmapWidth, LineHeight / 2);
                long minT = long.MinValue;
                long maxT = long.MaxValue;
                // For example, a last tick at 5,000,000 µs with DrawLastXUs of 100,000 gives a
                // window from 4,900,000 to 5,000,000; if tracker 0 has no ticks, nothing more is
                // drawn.
                if (DrawLastXUs > 0)
                {
                    lock (trackers[0])
                    {
                        if (trackers.Count == 0 || trackers[0].TickPoints.Count == 0) return;
                        maxT = trackers[0].TickPoints.Last().TimeUs;
                    }
                    minT = maxT - DrawLastXUs;
                }
                else
                {
                    if (!GetMinMaxTime(out minT, out maxT))
                        return;
                }
                // Equal bounds would make the position division below divide by zero, so nothing
                // is drawn.
                if (minT == maxT) return;

                // The span's bounds replace the window edges only when their indices fall inside
                // tracker 0's ticks.
                if (DrawFromPt > 0 && DrawNumOfPoints > 0)
                {
                    if (DrawFromPt < trackers[0].Times.Count)
                        minT = trackers[0].Times[DrawFromPt];
                    if (DrawFromPt + DrawNumOfPoints < trackers[0].Times.Count)
                        maxT = trackers[0].Times[DrawFromPt + DrawNumOfPoints];
                }

                Font f = ValneVio.GUIUtils.Utils.GetSafeFont(8, StringTable.DecryptS(614190076), FontStyle.Bold);
                SolidBrush sb = new SolidBrush(Color.Black);
                SolidBrush grayBr = new SolidBrush(Color.LightGray);
                for (int ti = 0; ti < trackers.Count; ti++)
                {
                    List<FrameTimeTracker.TickPoint> ticks;
                    List<long> durations;
                    // Ticks may be added on another thread, which the tracker does under
                    // lock(this), so the ticks and their durations are copied under that lock.
                    lock (trackers[ti])
                    {
                        ticks = trackers[ti].TickPoints.ToList();
                        durations = trackers[ti].Durations;
                    }
                    // Row centers start one LineHeight below the guide line: with LineHeight 40,
                    // tracker 0 is at y 60 and tracker 1 at y 100. The name sits 20 pixels above
                    // the center and each mark spans 10 pixels either side of it.
                    float y = LineHeight / 2 + (1 + ti) * LineHeight;
                    g.DrawString(trackers[ti].Name, f, grayBr, 5, y - 20);
                    // Starts at 1 because durations[i − 1] is the gap from the previous tick to
                    // tick i, and tick 0 has no previous tick.
                    for (int i = 1; i < ticks.Count; i++)
                    {
                        p.Color = trackerColors[ticks[i].Counter % trackerColors.Length];
                        sb.Color = trackerColors[ticks[i].Counter % trackerColors.Length];
                        long t = ticks[i].TimeUs;
                        // Position as a fraction of the window: minT 1,000,000, maxT 1,100,000 and
                        // t 1,050,000 give 0.5, drawn at x 1200 on a 2400-pixel bitmap. Ticks
                        // whose fraction falls outside 0 to 1 are skipped.
                        float x = (float)(t - minT) / (float)(maxT - minT);
                        float ms = durations[i - 1] / 1000.0f;
                        float sy = y - LineHeight / 2;
                        // Relative labels apply only when the ticks hold more than one counter
                        // value. A tick later than its counter's earliest tick shows the time
                        // since that tick, moved 9 pixels down. The earliest tick itself shows the
                        // gap from the previous counter's start. With counter 4 starting at
                        // 1,983,000 and counter 5 at 2,000,000, counter 5's first tick reads 17
                        // and its tick at 2,004,500 reads 4.5.
                        if (drawRelativeCounterTimes && perCounterInitTimeUs.Count > 1)
                        {
                            if(perCounterInitTimeUs.ContainsKey(ticks[i].Counter))
                            {
                                if (t != perCounterInitTimeUs[ticks[i].Counter])
                                {
                                    ms = (float)(t - perCounterInitTimeUs[ticks[i].Counter]) / 1000.0f;
                                    sy += 9;
                                }
                                else
                                {
                                    if (perCounterInitTimeUs.ContainsKey(ticks[i].Counter-1))
                                        ms = ((float)(perCounterInitTimeUs[ticks[i].Counter] - perCounterInitTimeUs[ticks[i].Counter - 1])) / 1000.0f;
                                }
                            }
                        }
                        if (ValneVio.Mathematics.MathUtils.IsInRange(x, 0.0f, 1.0f))
                        {
                            float sx = x * BitmapWidth;
                            g.DrawLine(p, sx, y - 10, sx, y + 10);
                            // Per-tracker switches decide whether the millisecond label and the
                            // tick's text are drawn; the text goes at the row center, below the
                            // number.
                            if (trackers[ti].DrawNumbers)
                            {
                                g.DrawString("" + ms.ToString(StringTable.DecryptS(614191254)), f, sb, sx, sy);
                            }
                            if (trackers[ti].DrawText && !String.IsNullOrEmpty(ticks[i].Text))
                            {
                                g.DrawString(ticks[i].Text, f, sb, sx, y);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the smallest TimeUs seen for each counter over every tick of every tracker, so a
        /// counter's start is its earliest tick in any tracker.
        /// </summary>
        void UpdatePerCounterInitialTime()
        {
            perCounterInitTimeUs.Clear();
            foreach (var t in trackers)
            {
                // Under the tracker's lock, as ticks may be added on another thread.
                lock (t)
                {
                    foreach (var tt in t.TickPoints)
                    {
                        if (perCounterInitTimeUs.ContainsKey(tt.Counter))
                        {
                            if (perCounterInitTimeUs[tt.Counter] > tt.TimeUs)
                            {
                                perCounterInitTimeUs[tt.Counter] = tt.TimeUs;
                            }
                        }
                        else
                        {
                            perCounterInitTimeUs.Add(tt.Counter, tt.TimeUs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes each tracker's first and last tick as its bounds, so it relies on ticks being
        /// stored in time order. Returns false, with the long.MinValue and long.MaxValue starting
        /// values, when no tracker has ticks.
        /// </summary>
        bool GetMinMaxTime(out long minT, out long maxT)
        {
            bool set = false;
            minT = long.MinValue;
            maxT = long.MaxValue;
            for (int ti = 0; ti < trackers.Count; ti++)
            {
                List<long> times = trackers[ti].Times;
                if (times.Count == 0) continue;
                if (!set)
                {
                    minT = times[0];
                    maxT = times.Last();
                    set = true;
                }
                else
                {
                    if (times[0] < minT) minT = times[0];
                    if (times.Last() > maxT) maxT = times.Last();
                }
            }
            return set;
        }

        /// <summary>
        /// Earliest first tick over all trackers, or long.MinValue when none has ticks.
        /// </summary>
        public long MinTime
        {
            get
            {
                bool set = false;
                long minT = long.MinValue;
                for (int ti = 0; ti < trackers.Count; ti++)
                {
                    List<long> times = trackers[ti].Times;
                    if (times.Count == 0) continue;
                    if (!set)
                    {
                        minT = times[0];
                        set = true;
                    }
                    else
                    {
                        if (times[0] < minT) minT = times[0];
                    }
                }
                return minT;
            }
        }
    }
}
