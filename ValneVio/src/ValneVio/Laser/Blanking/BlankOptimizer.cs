/*
 * Rebuilds a frame's point list around blanking. Each run of lit points is copied into a fixed
 * buffer, together with extra points at its start and a blanked copy of its last point. Repeat
 * counts from BlankSettings are then written into the points around each pair of blanked points.
 * OptimizeFrame runs these steps in order, since the multipliers depend on neighbours in the
 * finished buffer, and finally replaces frame.Points with the filled part of the buffer. The
 * buffer and its index are instance state reused by every call. Save and Load keep the settings in
 * XML elements.
 */
using System;
using System.Diagnostics;
using System.Xml;
using ValneVio.Mathematics;
using ValneVio.Xml;

namespace ValneVio.Laser.Blanking
{
    public class BlankOptimizer
    {
        /// <summary>
        /// The text is carried in the reason field, which OptimizeFrame logs when the buffer fills.
        /// </summary>
        private sealed class PointBufferOverflowException : Exception
        {
            public string reason = "Overflow of maxPointCount in BlankOptimizer. This shouldn't happen normally.";
        }

        /// <summary>
        /// This is the capacity of the shared output buffer; points beyond it are not stored.
        /// </summary>
        private const int maxPointCount = 3500;
        private BlankSettings settings = new BlankSettings();
        private LPoint[] buffer = new LPoint[maxPointCount];
        private int bufIndex = 0;

        public BlankOptimizer()
        {
        }

        public void OptimizeFrame(ref LFrame frame)
        {
            LPoint[] points = frame.Points;
            // Resetting the index makes each call fill the buffer from the start. Entries past
            // bufIndex from earlier calls are never copied out.
            bufIndex = 0;
            try
            {
                // On overflow, the points already buffered are kept, so the frame is cut off at
                // 3500 points rather than lost.
                OptimizePartialLaserPoints(ref points);
            }
            catch (PointBufferOverflowException e)
            {
                Trace.WriteLine(e.reason);
            }

            // This must run after all points are placed, because it reads and writes the points on
            // both sides of each blanked pair.
            AddMultipliers();

            // An empty or fully blanked frame leaves bufIndex at 0 and becomes an empty array.
            frame.Points = new LPoint[bufIndex];
            Array.Copy(buffer, frame.Points, bufIndex);
        }

        #region Public members

        public BlankSettings BlankSettings
        {
            get => this.settings;
            set => this.settings = value;
        }

        /// <summary>
        /// Only the settings are copied; the new instance gets its own empty buffer.
        /// </summary>
        public BlankOptimizer Clone()
        {
            BlankOptimizer o = new BlankOptimizer();
            o.BlankSettings = this.BlankSettings.Clone();
            return o;
        }

        #endregion

        #region XML

        /// <summary>
        /// The element names differ from the property names. LaserBlankBorder, BlankBlankBorder,
        /// BlankAxisBorder and LaserAxisBorder hold the laser-to-blank, blank-to-blank,
        /// blank-to-laser and laser-after-blank multipliers, and Load reads the same names.
        /// </summary>
        public void Save(XmlDocument doc, XmlElement parent)
        {
            XmlUtils.AppendElement(doc, parent, "LaserBlankBorder", settings.LaserToBlankMultiplier.ToString());
            XmlUtils.AppendElement(doc, parent, "BlankBlankBorder", settings.BlankToBlankMultiplier.ToString());
            XmlUtils.AppendElement(doc, parent, "BlankAxisBorder", settings.BlankToLaserMultiplier.ToString());
            XmlUtils.AppendElement(doc, parent, "LaserAxisBorder", settings.LaserAfterBlankMultiplier.ToString());
            XmlUtils.AppendElement(doc, parent, "BlankAtStart", settings.BlankAtStart.ToString());
        }

        public void Load(XmlNode parent)
        {
            // Every child node is offered to all five lookups. Each setting is read before the
            // call and stored after it, so whatever the helper leaves in value becomes the
            // setting. BlankAtStart is passed a 0 to 100 range; the others get 0 to 50.
            for (XmlNode xn = parent.FirstChild; xn != null; xn = xn.NextSibling)
            {
                byte value = settings.LaserToBlankMultiplier;
                XmlUtils.TryToLoadByte(xn, "LaserBlankBorder", 0, 50, 10, ref value);
                settings.LaserToBlankMultiplier = value;
                value = settings.BlankToBlankMultiplier;
                XmlUtils.TryToLoadByte(xn, "BlankBlankBorder", 0, 50, 0, ref value);
                settings.BlankToBlankMultiplier = value;
                value = settings.BlankToLaserMultiplier;
                XmlUtils.TryToLoadByte(xn, "BlankAxisBorder", 0, 50, 15, ref value);
                settings.BlankToLaserMultiplier = value;
                value = settings.LaserAfterBlankMultiplier;
                XmlUtils.TryToLoadByte(xn, "LaserAxisBorder", 0, 50, 0, ref value);
                settings.LaserAfterBlankMultiplier = value;
                value = settings.BlankAtStart;
                XmlUtils.TryToLoadByte(xn, "BlankAtStart", 0, 100, 0, ref value);
                settings.BlankAtStart = value;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// For each lit run, this adds the point just before the run, then a copy of that point
        /// with the run's first color, then the run itself, then a blanked copy of its last point.
        /// Example: B0, lit L1 L2, B3, lit L4 gives B0, B0 with L1's color, L1, L2, blanked L2, B3,
        /// B3 with L4's color, L4, blanked L4.
        /// </summary>
        private void OptimizePartialLaserPoints(ref LPoint[] frame)
        {
            LPoint bp;
            int i = 0;
            bool wasPreviousPointBlanked = false;
            while (i < frame.Length)
            {
                while (frame[i].IsBlank)
                {
                    i++;
                    if (i == frame.Length)
                    {
                        break;
                    }
                }

                if (i == frame.Length)
                {
                    break;
                }

                // Only the first run can take this branch, because the flag is set here and never
                // cleared.
                if (!wasPreviousPointBlanked)
                {
                    if (i > 0)
                    {
                        FinishPointForLaser(ref frame[i - 1]);
                        bp = frame[i - 1];
                        bp.r = frame[i].r;
                        bp.g = frame[i].g;
                        bp.b = frame[i].b;
                        FinishPointForLaser(ref bp);
                    }
                    else
                    {
                        Trace.WriteLine("usao u poslednju tacku u frejmu ");
                        // When the run starts at index 0 there is no previous point, so only the
                        // blanked copy of the first lit point is added here.
                        bp = frame[i];
                        bp.MakeBlank();
                        FinishPointForLaser(ref bp);
                    }

                    wasPreviousPointBlanked = true;
                }
                else
                {
                    // i is at least 1 here, because an earlier run and at least one blanked point
                    // have already been consumed.
                    FinishPointForLaser(ref frame[i - 1]);
                    bp = frame[i - 1];
                    bp.r = frame[i].r;
                    bp.g = frame[i].g;
                    bp.b = frame[i].b;
                    FinishPointForLaser(ref bp);
                }


                // The loop leaves i on the first blanked point after the run, or at frame.Length.
                // The run has at least one point, so frame[i - 1] below is its last point.
                for (; i < frame.Length && !frame[i].IsBlank; i++)
                {
                    FinishPointForLaser(ref frame[i]);
                }

                bp = frame[i - 1];
                bp.MakeBlank();
                FinishPointForLaser(ref bp);
            }
        }

        /// <summary>
        /// The throw unwinds the whole scan back to OptimizeFrame, leaving the buffer full.
        /// </summary>
        private void FinishPointForLaser(ref LPoint p)
        {
            if (bufIndex == maxPointCount)
                throw new PointBufferOverflowException();
            buffer[bufIndex] = p;
            bufIndex++;
        }

        private void AddMultipliers()
        {
            // Example with the defaults 10, 0, 15 and 0: blanked points at 4 and 5 set points 3 to
            // 6 to 10, 0, 15 and 0, and i += 2 plus the loop step resumes the scan at 7. Blanked
            // points at the last two indices are not handled as a pair. Points left untouched keep
            // their incoming multiplier.
            for (int i = 0; i < bufIndex; i++)
            {
                if (buffer[i].IsBlank)
                {
                    // A blanked first point gets BlankAtStart, 30 by default. With more than three
                    // points, the second-to-last point gets the laser-to-blank value, the last
                    // point gets the blank-to-blank value, and point 1 gets the laser-after-blank
                    // value.
                    if (i == 0)
                    {
                        buffer[i].multiplier = settings.BlankAtStart;
                        if (bufIndex > 3)
                        {
                            buffer[bufIndex - 2].multiplier = settings.LaserToBlankMultiplier;
                            buffer[bufIndex - 1].multiplier = settings.BlankToBlankMultiplier;
                            buffer[1].multiplier = settings.LaserAfterBlankMultiplier;
                        }
                    }
                    else if (i < bufIndex - 2)
                    {
                        if (buffer[i + 1].IsBlank)
                        {
                            // point1 - laser on
                            buffer[i - 1].multiplier = settings.LaserToBlankMultiplier;
                            // point2 - blank
                            buffer[i].multiplier = settings.BlankToBlankMultiplier;
                            // point3 - blank
                            buffer[i + 1].multiplier = settings.BlankToLaserMultiplier;
                            // point4 - laser on
                            buffer[i + 2].multiplier = settings.LaserAfterBlankMultiplier;
                            // skipping two points
                            i += 2;
                        }
                        else
                        {
                            //only one blank point? Should not happen because we don't have closed single dots in our frame
                            Trace.WriteLine("Blank #1");
                        }
                    }
                }
            }
        }

        #endregion
    }
}
