/*
 * Holds global output settings for minimum scan rate and frames per second, clamps them when they
 * are set, and derives a frame's scan rate in points per second from them.
 */
using ValneVio.Mathematics;

namespace ValneVio.Laser.Output
{
    public class LaserOutputUtils
    {
        private static uint minScanrate = 1000;
        public static uint MinScanrate
        {
            get { return minScanrate; }
            set 
            {
                minScanrate = value;
                // Values below 1000 are raised to 1000.
                MathUtils.PutToRange(ref minScanrate, 1000, uint.MaxValue);
            }
        }
        private static byte fps = 35;
        public static byte Fps 
        {
            get { return fps; }
            set 
            { 
                fps = value;
                // Assigned rates are clamped to 5 through 100.
                MathUtils.PutToRange(ref fps, (byte)5, (byte)100);
            }
        }

        public static uint CountScanrate(LFrame frame)
        {
            // For example, ScanratePerc 100, 500 points and Fps 35 give 100 * 500 * 35 / 100 =
            // 17500; results below minScanrate are raised to it.
            uint scanrate = (uint)(frame.ScanratePerc * frame.TotalNumberOfPoints * Fps / 100);
            if (scanrate < minScanrate)
                scanrate = minScanrate;

            return scanrate;
        }

        public static uint LimitFrameScanrate(LFrame frame, uint maxScanrate)
        {
            uint scanrate = CountScanrate(frame);
            if (scanrate < maxScanrate)
                return scanrate;

            // The percentage is scaled by the ratio of limit to current rate. For example, with a
            // rate of 20000, a limit of 10000 and 100 percent, 100 * 10000 / 20000 = 50, then 50 *
            // 100 / 100 = 50 percent. The frame is changed in place.
            frame.ScanratePerc = (int)((long)(100 * maxScanrate / scanrate) * frame.ScanratePerc / 100);

            return CountScanrate(frame);            
        }
    }
}
