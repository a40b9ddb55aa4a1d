/*
 * Delegate types plus process-wide clocks: a Stopwatch started in the static constructor gives
 * microseconds since the class was initialized, and the wall clock gives milliseconds.
 */
using System;
using System.Diagnostics;

namespace ValneVio.SystemUtils
{
	public class MiscSystemUtils
	{
		public delegate void DDouble(double value);
		public delegate void DFloat(float value);
		public delegate void DInt(int value);
		public delegate void DUShort(ushort value);
		public delegate void DVoid();

		private static Stopwatch stopWatchRunningTime;
		/// <summary>
		/// Stopwatch ticks per microsecond, computed with integer division.
		/// </summary>
		private static long divUsInHz;

		static MiscSystemUtils()
		{
			stopWatchRunningTime = new Stopwatch();
			divUsInHz = Stopwatch.Frequency / 1000000;
			stopWatchRunningTime.Start();
		}

		public static long CurrentTimeMs
		{
			get { return (DateTime.Now).ToFileTime() / 10000; }
		}

		public static long CurrentTimeUs
		{
			get { return stopWatchRunningTime.ElapsedTicks / divUsInHz; }
		}

		public static string ConvertTimeMsToString(long timeMs)
		{
			// Formats as hours:minutes:seconds:hundredths; 3723450 gives "01:02:03:45".
			return (timeMs / 1000 / 60 / 60).ToString("D2") + ":" +
				   (timeMs / 1000 / 60 % 60).ToString("D2") + ":" +
				   (timeMs / 1000 % 60).ToString("D2") + ":" +
				   (timeMs % 1000 / 10).ToString("D2");
		}
	}
}
