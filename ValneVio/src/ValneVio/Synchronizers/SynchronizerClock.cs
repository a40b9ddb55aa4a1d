using System;
using System.Windows;

using ValneVio.Xml;
using ValneVio.SystemUtils.Plugins;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Using system clock to display synchronizer
    /// </summary>
    public class SynchronizerClock : IPlugin, ISynchronizer
    {
        /// <summary>
        /// gets synchronizer type name
        /// </summary>
        public string TypeName
        {
            get
            {
                return "System";
            }
        }
        /// <summary>
        /// start time
        /// </summary>
        private long startTime;
        /// <summary>
        /// pause time
        /// </summary>
        private long pauseTime;
        /// <summary>
        /// pause status
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// play status
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// gets 0; duration of clock is undefinded
        /// </summary>
        public long Duration
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// restart after finish
        /// </summary>
        public bool CanBeRepeated
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// play state
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
        }
        /// <summary>
        /// play state
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }
        }
        /// <summary>
        /// data is empty
        /// </summary>
        public object SpecialData
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// determins if sync has settings dialog
        /// </summary>
        public bool HasSettingsDialog()
        {
            return false;
        }
        /// <summary>
        /// dummy method
        /// </summary>
        public void DisplaySettingsDialog(out bool wasChanged)
        {
            wasChanged = false;
        }
        /// <summary>
        /// dummy method
        /// </summary>
        public bool Init()
        {
            return true;
        }
        /// <summary>
        /// plays resource
        /// </summary>
        public bool Play(long playFrom)
        {
            this.pauseTime = GetSystemTimeMs();
            // startTime is back-dated so GetTime returns playFrom at this moment.
            this.startTime = this.pauseTime - playFrom;
            isPaused = false;
            isPlaying = true;
            return true;
        }
        /// <summary>
        /// stops resource
        /// </summary>
        public void Stop()
        {
            isPlaying = false;
        }
        /// <summary>
        /// pause
        /// </summary>
        public void Pause()
        {
            if(!isPaused)
            {
                // pauseTime stores elapsed play time while paused, but holds the absolute clock
                // reading while running.
                this.pauseTime = GetSystemTimeMs() - this.startTime;
            }
            // A second Pause keeps the first paused time.
            isPaused = true;
        }
        /// <summary>
        /// pause at time
        /// </summary>
        public void PauseAt(long time)
        {
            // Unlike the audio synchronizer, this does not check the time against any bounds.
            this.pauseTime = time;
            isPaused = true;
        }
        /// <summary>
        /// resume
        /// </summary>
        public void Resume()
        {
            // The start is shifted so elapsed time continues from the paused value. This relies on
            // pauseTime holding elapsed time, not a clock reading.
            this.startTime = GetSystemTimeMs() - this.pauseTime;
            isPaused = false;
        }
        /// <summary>
        /// gets time
        /// </summary>
        public long GetTime()
        {
            if (isPaused)
            {
                return this.pauseTime;
            }
            else
            {
                // pauseTime is reused as scratch for the clock reading; it only means elapsed time
                // while paused.
                this.pauseTime = GetSystemTimeMs();
                // Stop does not freeze this value, so time keeps advancing after Stop.
                return this.pauseTime - this.startTime;
            }
        }
        /// <summary>
        /// System clock display
        /// </summary>
        public SynchronizerUserControl UC
        {
            get
            {
                return new SynchronizerClockUC
                {
                    Synchronizer = this
                };
            }
        }
        /// <summary>
        /// gets name
        /// </summary>
        public string GetName()
        {
            return "ValneVio.Plugins.SynchronizerSystemClock";
        }
        /// <summary>
        /// gets display name
        /// </summary>
        public string GetDisplayName()
        {
            return GetName();
        }
        /// <summary>
        /// dummy method
        /// </summary>
        public void Close()
        {
        }
        /// <summary>
        /// dummy method
        /// </summary>
        public void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
        {
        }
        /// <summary>
        /// dummy method
        /// </summary>
        public bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
        {
            return true;
        }
        /// <summary>
        /// Gets system time
        /// </summary>
        private static long GetSystemTimeMs()
        {
            // The file time is in 100 ns ticks, so dividing by 10000 gives milliseconds. Local
            // time is used, so clock changes move the result.
            return System.DateTime.Now.ToFileTime() / 10000;
        }
    }
}
