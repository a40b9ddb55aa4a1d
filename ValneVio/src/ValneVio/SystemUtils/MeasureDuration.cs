/*
 * Accumulating stopwatch built on MiscSystemUtils.CurrentTimeUs. A start timestamp marks a running
 * interval, StopMeasure folds that interval into the stored total, and reading the time adds any
 * running interval without stopping it.
 */
namespace ValneVio.SystemUtils
{
	public class MeasureDuration
	{
		#region Constants

		public const long SecondMs = 1000;

		public const long MinuteMs = SecondMs * 60;

		public const long HourMs = MinuteMs * 60;

		public const long DayMs = HourMs * 24;

		public const long WeekMs = DayMs * 7;

		#endregion Constants

		#region Fields

		private long mesuredTimeTemp = 0;

		/// <summary>
		/// Zero means not running; StopMeasure and MeasuredTimeUs test for it.
		/// </summary>
		private long mesuringStartTime = 0;

		#endregion Fields

		#region Ctor

		public MeasureDuration(bool autostart = true)
		{
			if (autostart)
			{
				StartMeasure();
			}
		}

		#endregion Ctor

		#region Public interface

		/// <summary>
		/// Microseconds divided by 1000, which gives milliseconds: 2,500,000 us reads as 2500.
		/// </summary>
		public long MeasuredTime => MeasuredTimeUs / SecondMs;

		public long MeasuredTimeUs
		{
			get
			{
				long time = mesuredTimeTemp;
				if (mesuringStartTime != 0)
				{
					time += MiscSystemUtils.CurrentTimeUs - mesuringStartTime;
				}
				return time;
			}
		}

		/// <summary>
		/// Calling this while running restarts the interval and drops the time since the earlier
		/// start.
		/// </summary>
		public void StartMeasure()
		{
			mesuringStartTime = MiscSystemUtils.CurrentTimeUs;
		}

		public bool StopMeasure()
		{
			if (mesuringStartTime == 0)
			{
				return false;
			}
			mesuredTimeTemp += MiscSystemUtils.CurrentTimeUs - mesuringStartTime;
			mesuringStartTime = 0;
			return true;
		}

		public void Reset()
		{
			mesuredTimeTemp = 0;
			mesuringStartTime = 0;
		}

		public void ResetAndStart()
		{
			Reset();
			StartMeasure();
		}

		#endregion Public interface
	}
}
