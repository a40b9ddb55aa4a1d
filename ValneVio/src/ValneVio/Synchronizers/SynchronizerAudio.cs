using System;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using QuartzTypeLib;
using ValneVio.Xml;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Plugins;
using ValneVio.Audio;
using static ValneVio.SystemUtils.MiscSystemUtils;

namespace ValneVio.Synchronizers
{
    /// <summary>
    /// Returns time from actual audio file
    /// </summary>
    public class SynchronizerAudio : IPlugin, ISynchronizer
    {
        /// <summary>
        /// gets type name of synchronizer
        /// </summary>
        public string TypeName
        {
            get
            {
                return "Audio";
            }
        }
        /// <summary>
        /// name of the audio file
        /// </summary>
        private string audioFileName = string.Empty;
        /// <summary>
        /// display for audio file
        /// </summary>
        private WaveDisplay waveDisplay;
        // Following fields are for playback
        /// <summary>
        /// graph initialized status
        /// </summary>
        private bool isGraphInitialized;
        /// <summary>
        /// pause status
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// is playing
        /// status
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// played after end marker
        /// </summary>
        private bool isAfterEnd;
        /// <summary>
        /// start time
        /// </summary>
        private long startTime;
        /// <summary>
        /// paused at value
        /// </summary>
        private long pausedAt;
        /// <summary>
        /// playing graph
        /// </summary>
        private FilgraphManager graphManager;
        /// <summary>
        /// Duration interface
        /// </summary>
        private IMediaPosition mediaPosition;

        /// <summary>
        /// returns duration
        /// </summary>
        public long Duration
        {
            get
            {
                lock (this)
                {
                    if (isGraphInitialized)
                    {
                        // DirectShow reports seconds; this converts them to milliseconds. The int
                        // cast limits the result to about 24 days.
                        return (int)(mediaPosition.Duration * 1000.0d);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// property
        /// </summary>
        public bool CanBeRepeated
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// dispaly control
        /// </summary>
        public SynchronizerUserControl UC
        {
            get
            {
                return new SynchronizerAudioUC
                {
                    Synchronizer = this
                };
            }
        }
        /// <summary>
        /// spectrum
        /// </summary>
        public object SpecialData
        {
            get
            {
                return this.waveDisplay;
            }
        }
        /// <summary>
        /// property
        /// </summary>
        public string AudioFile
        {
            get
            {
                return this.audioFileName;
            }
            set
            {
                lock (this)
                {
                    // Close clears the file name, so the new value must be assigned after it.
                    this.Close();
                    this.audioFileName = value;
                    this.waveDisplay = new WaveDisplay();
                    if (!this.waveDisplay.Initialize(this.audioFileName))
                    {
                        this.waveDisplay = null;
                    }
                    // The graph is built only to confirm DirectShow can render the file. It is
                    // then released, and playback rebuilds it on demand.
                    if (!this.InitGraph())
                    {
                        this.audioFileName = string.Empty;
                        return;
                    }
                    this.StopGraph();
                    this.graphManager = null;
                    this.mediaPosition = null;
                    // The forced collection and finalizer pass release the COM graph objects now
                    // rather than later, so the file is no longer held open.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
        }
        /// <summary>
        /// has settings dialog
        /// </summary>
        public bool HasSettingsDialog()
        {
            return true;
        }
        /// <summary>
        /// resource is playing?
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
        }
        /// <summary>
        /// resource is paused?
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return this.isPaused;
            }
        }
        /// <summary>
        /// displays settings dialog
        /// </summary>
        public void DisplaySettingsDialog(out bool wasChanged)
        {
            SynchronizerAudioWindow dialog = new SynchronizerAudioWindow
            {
                SA = this,
            };
            dialog.ShowDialog();
            wasChanged = dialog.WasChanged;
        }
        /// <summary>
        /// called before displaying
        /// returns false when cannot initilizatie
        /// </summary>
        public bool Init()
        {
            return true;
        }
        /// <summary>
        /// Starts displaying from given time. Should be in medium (!) priority thread
        /// returns false when cannot begin display from given time (or domething 
        /// else goes wrong!)
        /// </summary>
        public bool Play(long playFrom)
        {
            lock (this)
            {
                isAfterEnd = false;
                if (!isGraphInitialized)
                {
                    if (!InitGraph())
                    { // Not Initialized
                        isPaused = false;
                        isPlaying = true;
                        isAfterEnd = true;
                        // Without a graph, time runs from the clock as if the audio had already
                        // ended, so GetTime still advances from playFrom.
                        startTime = CurrentTimeMs - (playFrom - Duration);
                        return false;
                    }
                }
                // playFrom here is in milliseconds, while CurrentPosition below takes seconds.
                if (Duration < playFrom)
                { // play only begin
                    mediaPosition.CurrentPosition = playFrom;
                    isPaused = false;
                    isPlaying = true;
                    isAfterEnd = true;
                    // Past the end, time is extrapolated: GetTime adds elapsed clock time to
                    // Duration, and startTime is shifted so the result equals playFrom now.
                    startTime = CurrentTimeMs - (playFrom - Duration);
                    graphManager.Pause();
                    graphManager.Run();
                    return true;
                }
                if (playFrom < 0)
                {
                    return false;
                }
                // This lifts the short StopTime that PauseAt may have set, so playback runs to the
                // end of the file.
                mediaPosition.StopTime = mediaPosition.Duration;
                if (isPaused)
                { // siply pause
                    isPaused = false;
                }
                isPlaying = true;
                // The graph is paused before the seek and run afterwards, so the new position
                // takes effect before playback restarts.
                graphManager.Pause();
                mediaPosition.CurrentPosition = playFrom / 1000d;
                if (mediaPosition.Duration <= mediaPosition.CurrentPosition)
                {
                    isAfterEnd = true;
                    startTime = CurrentTimeMs;
                }
                graphManager.Run();
                return true;
            }
        }
        /// <summary>
        /// stops the resource (but doesn't reset it to the beggining!)
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (isGraphInitialized)
                {
                    if (graphManager != null)
                    {
                        graphManager.Stop();
                        // The graph is dropped here, so the next Play, Pause or Resume builds a
                        // new one through InitGraph.
                        graphManager = null;  // destroys interface!
                    }
                    isPaused = false;
                    isGraphInitialized = false;
                    isPlaying = false;
                }
            }
        }
        /// <summary>
        /// pauses the resource
        /// </summary>
        public void Pause()
        {
            lock (this)
            {
                if (!isGraphInitialized)
                {
                    if (!InitGraph())
                    { // Not Initialized
                        return;
                    }
                }
                graphManager.Pause();
                // The current position is cached so GetTime can return it without querying the
                // graph while paused.
                pausedAt = (int)(mediaPosition.CurrentPosition * 1000.0d);
                isPaused = true;
                return;
            }
        }
        /// <summary>
        /// pause the resource at given time
        /// </summary>
        public void PauseAt(long time)
        {
            lock (this)
            {
                isAfterEnd = false;
                if (!isGraphInitialized)
                {
                    if (!InitGraph())
                    { // Not Initialized
                        return;
                    }
                }
                if (time < 0 || Duration < time)
                {
                    return;
                }
                isPaused = true;
                pausedAt = time;
                try
                {
                    mediaPosition.CurrentPosition = pausedAt / 1000d;
                    // StopTime two seconds past the position lets the graph run briefly, which
                    // renders the paused frame, and then stop by itself.
                    mediaPosition.StopTime = pausedAt / 1000f + 2d;
                }
                catch (ArgumentException e)
                {
                    EZLogger.Error(e.ToString() + " when setting : " + (pausedAt / 1000d).ToString() + " (had: " + this.mediaPosition.Duration);
                    // If the seek is rejected, the position falls back to the start so the graph
                    // is left in a usable state.
                    mediaPosition.CurrentPosition = 0.0d;
                    mediaPosition.StopTime = 0.0d;
                }
                if (mediaPosition.Duration <= mediaPosition.CurrentPosition)
                {
                    this.isAfterEnd = true;
                    startTime = CurrentTimeMs;
                }
                graphManager.Run();
            }
        }
        /// <summary>
        /// resumes the display from place where it was pauesd
        /// </summary>
        public void Resume()
        {
            lock (this)
            {
                if (!isGraphInitialized)
                {
                    if (!InitGraph())
                    { // Not Initialized
                        return;
                    }
                }
                mediaPosition.StopTime = mediaPosition.Duration;
                isPaused = false;
                graphManager.Run();
            }
        }
        /// <summary>
        /// gets actual time (for video); thread safety, must be called from high priority thread!
        /// </summary>
        /// <returns>time, or -1 if uncapable to return time</returns>
        public long GetTime()
        {
            lock (this)
            {
                if (this.isPaused)
                {
                    return this.pausedAt;
                }
                if (!this.isGraphInitialized)
                {
                    // Without a graph, only clock-based time is available, measured from
                    // startTime.
                    return CurrentTimeMs - this.startTime;
                }
                if (isAfterEnd)
                {
                    return (long)(mediaPosition.Duration * 1000.0d) + CurrentTimeMs - this.startTime;
                }
                // The end is detected lazily here: from now on, time is extrapolated from the
                // clock, starting at Duration.
                if (this.mediaPosition.Duration <= this.mediaPosition.CurrentPosition)
                {
                    isAfterEnd = true; // one thread can change variable!
                    startTime = CurrentTimeMs;
                }
                return (long)(mediaPosition.CurrentPosition * 1000.0d);
            }
        }
        /// <summary>
        /// Gets full plugin name, with namespace
        /// </summary>
        public string GetName()
        {
            return "ValneVio.Plugins.SynchronizerAudio";
        }
        /// <summary>
        /// Gets display name
        /// </summary>
        public string GetDisplayName()
        {
            return GetName();
        }
        /// <summary>
        /// closes the resource and frees the memory
        /// </summary>
        public void Close()
        {
            // Only the wave display and the file name are released here; the playback graph is
            // left alone.
            if (waveDisplay != null)
            {
                waveDisplay.Close();
                waveDisplay = null;
            }
            this.audioFileName = string.Empty;
        }
        /// <summary>
        /// Saves the synchronizer to the xml document
        /// </summary>
        public void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            string imafile = this.audioFileName;
            // ChangedResources maps old paths to new ones, so a file that was converted or moved
            // is saved under its new path.
            if (saveFile.Context.ChangedResources.ContainsKey(imafile))
            {
                imafile = saveFile.Context.ChangedResources[imafile];
            }
            XmlUtils.StoreRelativePathIfPossible(saveFile.XmlDoc, parent, "AudioFile", imafile, saveFile.FileName);
        }
        /// <summary>
        /// Loads the synchronizer from the xml document
        /// </summary>
        public bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            XmlNode node = parent.FirstChild;
            bool load = false;
            while (node != null)
            {
                if ("AudioFile" == node.Name)
                {
                    string afile = string.Empty;
                    if (XmlUtils.GetPathFromNode(node, loadFile.FileName, out afile))
                    {
                        if (loadFile.Context.ChangedResources.ContainsKey(afile))
                        {
                            afile = loadFile.Context.ChangedResources[afile];
                        }
                        // The graph is not built on load; it is created lazily by the first Play
                        // or Pause.
                        audioFileName = afile;
                        this.waveDisplay = new WaveDisplay();
                        if (!this.waveDisplay.Initialize(this.audioFileName))
                        {
                            this.waveDisplay = null;
                        }
                        load = true;
                    }
                }
                node = node.NextSibling;
            }
            return load;
        }
        /// <summary>
        /// initializes the directShow graph for amplitude
        /// </summary>
        private bool InitGraph()
        {
            // Any earlier graph is stopped and released first, so only one graph is alive at a
            // time.
            StopGraph();
            try
            {
                // This creates the DirectShow filter graph manager by its COM class ID.
                graphManager = (FilgraphManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("{E436EBB3-524F-11CE-9F53-0020AF0BA770}")));
                graphManager.RenderFile(audioFileName);
                mediaPosition = ((object)graphManager) as IMediaPosition;
            }
            catch (System.Exception e)
            {
                // Partially created interfaces are cleared, so later calls see no graph.
                FreeGraph();
                EZLogger.Error(e.ToString());
                return false;
            }
            isGraphInitialized = true;
            return true;
        }
        /// <summary>
        /// stops the amplitude tracking
        /// </summary>
        private void StopGraph()
        {
            if (isGraphInitialized)
            {
                if (graphManager != null)
                {
                    graphManager.Stop();
                    graphManager = null;  // destroys interface!
                }
                isGraphInitialized = false;
            }
        }
        /// <summary>
        /// frees memory with regards to directShow end
        /// </summary>
        private void FreeGraph()
        {
            mediaPosition = null;
            graphManager = null;
        }
    }
}
