/*
 * Edits a time span that is held as one millisecond count and shown in four numeric edit controls
 * for hours, minutes, seconds and milliseconds. The getters for Hours, Minutes, Seconds and
 * MiliSeconds derive each part from timeMs. Each setter or edit handler rebuilds timeMs from one
 * new part plus the other three current parts. Setting TimeMs pushes the parts into the edit
 * controls, and a change in an edit control updates timeMs and raises TimeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for TimeEdit.xaml
    /// </summary>
    public partial class TimeEdit : UserControl
    {
        public TimeEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parts are not range-checked, so a large part simply carries into the total: 0 h and
        /// 90 min gives 5,400,000 ms, the same as 1 h 30 min. Multiplying by long literals keeps
        /// the sum in 64 bits.
        /// </summary>
        static public long FormatTimeToLongTime(int hours, int minutes, int seconds, int miliSeconds)
        {
            return (miliSeconds + seconds * 1000L + minutes * 1000L * 60L + hours * 1000L * 60L * 60L);
        }

        public delegate void DTimeLongChanged(long time);
        public event DTimeLongChanged TimeChanged;

        private long timeMs;

        public long TimeMs
        {
            get { return timeMs; }
            // Only this setter updates the edit controls.
            set { timeMs = value; RetrieveTimeLongToEditControls(); }
        }


        private void RetrieveTimeLongToEditControls()
        {
            this.milliSecondsEdit.Value = MiliSeconds;
            this.secondsEdit.Value = Seconds;
            this.minutesEdit.Value = Minutes;
            this.hoursEdit.Value = Hours;
        }


        /// <summary>
        /// Exposed as one more than the edit control's maximum, so HoursMax 24 allows hours 0 to
        /// 23.
        /// </summary>
        public int HoursMax
        {
            get { return (int)this.hoursEdit.MaxValue + 1; }
            set { this.hoursEdit.MaxValue = value - 1; }
        }

        /// <summary>
        /// Hours is not wrapped to a day. For example, 3,723,004 ms gives 1 h, 2 min, 3 s and 4 ms,
        /// and 90,000,000 ms gives 25 h.
        /// </summary>
        public int Hours
        {
            get
            {
                var longTimeMs = timeMs;

                var ms = longTimeMs % 1000;
                var result = (longTimeMs / 1000);

                var s = result % 60;
                result /= 60;

                var m = result % 60;
                result /= 60;

                var h = (result);

                return (int)h;
            }
            // Setting a single part neither updates the edit controls nor raises TimeChanged.
            set { timeMs = FormatTimeToLongTime(value, Minutes, Seconds, MiliSeconds); }
        }

        public int Minutes
        {
            get
            {
                var longTimeMs = timeMs;

                var ms = longTimeMs % 1000;
                var result = (longTimeMs / 1000);

                var s = result % 60;
                result /= 60;

                var m = result % 60;

                return (int)m;
            }
            set { timeMs = FormatTimeToLongTime(Hours, value, Seconds, MiliSeconds); }
        }

        public int Seconds
        {
            get
            {
                var longTimeMs = timeMs;

                var ms = longTimeMs % 1000;
                var result = (longTimeMs / 1000);

                var s = result % 60;

                return (int)s;
            }
            set { timeMs = FormatTimeToLongTime(Hours, Minutes, value, MiliSeconds); }
        }

        public int MiliSeconds
        {
            get { return (int)(timeMs % 1000); }
            set { timeMs = FormatTimeToLongTime(Hours, Minutes, Seconds, value); }
        }



        /// <summary>
        /// Each edit handler takes its own part from its edit control and the other parts from the
        /// stored time, then notifies listeners with the new total.
        /// </summary>
        private void iscrH_ValueChanged(object sender, EventArgs e)
        {
            timeMs = FormatTimeToLongTime((int)hoursEdit.Value, Minutes, Seconds, MiliSeconds);

            TimeChanged?.Invoke(timeMs);
        }

        private void ScrollEdit_ValueChanged(object sender, EventArgs e)
        {
            timeMs = FormatTimeToLongTime(Hours, (int)minutesEdit.Value, Seconds, MiliSeconds);

            TimeChanged?.Invoke(timeMs);
        }

        private void iscrS_ValueChanged(object sender, EventArgs e)
        {
            timeMs = FormatTimeToLongTime(Hours, Minutes, (int)secondsEdit.Value, MiliSeconds);

            TimeChanged?.Invoke(timeMs);
        }

        private void ScrollEdit_ValueChanged_1(object sender, EventArgs e)
        {
            timeMs = FormatTimeToLongTime(Hours, Minutes, Seconds, (int)milliSecondsEdit.Value);

            TimeChanged?.Invoke(timeMs);
        }
    }
}
