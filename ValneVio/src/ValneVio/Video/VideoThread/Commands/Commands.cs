/*
 * Command objects that VideoThread runs on its worker thread against a SessionRegistry of open
 * videos. VideoThread.ExecuteCommand queues a command, and the worker calls Execute and then sets
 * Result; on exception it also sets TextResult. The open commands build a VideoControls, register
 * it as a VideoPlayback to get a VideoID, and leave the graph paused. The other commands look the
 * playback up by VideoID through GetOpenVideo and drive its MediaControl and MediaSeeking,
 * recording the playback state on VideoPlayback. DirectShow times are in 100-nanosecond units,
 * while command times are in milliseconds.
 */
using DirectShowLib;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.Video.ObjectDetection;
using ValneVio.Video.SampleGrabbers;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ValneVio.Video.VideoThread.Commands
{
    #region VHCommand
    public class VHCommand
    {
        /// <summary>
        /// When true, ExecuteCommand blocks the caller until the worker has removed the command
        /// from the queue. It defaults to true in both constructors.
        /// </summary>
        bool waitForCommandFinish;
        public bool WaitForCommandFinish
        {
            get
            {
                return waitForCommandFinish;
            }
            set
            {
                waitForCommandFinish = value;
            }
        }

        uint videoID;
        public uint VideoID
        {
            get
            {
                return videoID;
            }
            set
            {
                videoID = value;
            }
        }

        /// <summary>
        /// Stays null until the worker has run the command. After that it holds true on a normal
        /// return and false after an exception.
        /// </summary>
        bool? result;

        public bool? Result
        {
            get { return result; }
            set { result = value; }
        }

        string textResult = string.Empty;

        public string TextResult
        {
            get { return textResult; }
            set { textResult = value; }
        }

        public VHCommand()
        {
            this.WaitForCommandFinish = true;
            this.VideoID = 0;
        }

        public VHCommand(uint videoID)
        {
            this.WaitForCommandFinish = true;
            this.VideoID = videoID;
        }


        /// <summary>
        /// Hooks for subclasses to override. The base implementations do nothing.
        /// </summary>
        internal virtual void OnBeforeExecute(SessionRegistry threadPrivateData) { }

        internal virtual void Execute(SessionRegistry threadPrivateData) { }

        internal virtual void OnAfterExecute(SessionRegistry threadPrivateData) { }

        /// <summary>
        /// Throws FtdiMessageException when VideoID is not registered. The worker catches that type
        /// separately and logs it without the internal-error line.
        /// </summary>
        internal virtual VideoPlayback GetOpenVideo(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = null;
            if (threadPrivateData.TryGet(this.VideoID, out vcd) == false)
            {
                throw new FtdiMessageException("Target Video ID not found.");
            }
            return vcd;
        }
    }
    #endregion VHCommand

    #region OpenVideo
    /// <summary>
    /// VideoID is not known at construction; Execute fills it from the registry. After the command
    /// finishes, the caller reads it to address the new video in later commands.
    /// </summary>
    public class OpenVideo : VHCommand
    {
        string videoName;
        ICustomSampleGrabber sampleGrabber;

        public OpenVideo(string videoName, ICustomSampleGrabber sg = null)
        {
            this.sampleGrabber = sg;
            this.videoName = videoName;
        }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoControls vc = null;
            if (VideoBuilder.TryToOpenVideo(this.videoName, out vc, this.sampleGrabber) == false)
            {
                throw new FtdiMessageException("Failed to open video.");
            }

            // Register returns the new VideoID, which the lookup below uses. Pausing cues the
            // graph, so the state starts as Paused instead of Stopped.
            this.VideoID = threadPrivateData.Register(new VideoPlayback(this.videoName, vc));

            EZLogger.Info("Successfully open Video, video name = " + this.videoName + " video id = " + this.VideoID.ToString());
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);
            vcd.controls.MediaControl.Pause();
            vcd.state = VideoPlayback.PlaybackState.Paused;
        }
    }
    #endregion OpenVideo

    #region OpenGRFFile
    /// <summary>
    /// Opens a saved graph file instead of building one. The graph must contain a filter named
    /// "Sample Grabber", which gets csg as its BufferCB callback and receives the connected frame
    /// header through Bmh.
    /// </summary>
    public class OpenGRFFile : VHCommand
    {

        string grfFileName;
        ICustomSampleGrabber sampleGrabber;
        public OpenGRFFile(string grfFileName, ICustomSampleGrabber csg)
        {
            this.sampleGrabber = csg;
            this.grfFileName = grfFileName;
        }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoControls vc = new VideoControls();

            try
            {
                vc.GraphBuilder = (IGraphBuilder)new FilterGraph();
                if (!GRFFileUtils.LoadGraphFile(vc.GraphBuilder, this.grfFileName))
                {
                    throw new Exception("Failed to load graph from GRF file.");
                }
                IBaseFilter temp = null;
                if (!GraphHelper.FindFilterByName(vc.GraphBuilder, "Sample Grabber", out temp))
                {
                    throw new Exception("Faild to find Sample Grabber");
                }
                ISampleGrabber iSampleGrabber = (ISampleGrabber)temp;
                DsError.ThrowExceptionForHR(iSampleGrabber.SetBufferSamples(true));
                DsError.ThrowExceptionForHR(iSampleGrabber.SetCallback((ISampleGrabberCB)this.sampleGrabber, 1));
                AMMediaType AMMedia = new AMMediaType();
                DsError.ThrowExceptionForHR(iSampleGrabber.GetConnectedMediaType(AMMedia));

                try
                {
                    if (AMMedia.formatType != FormatType.VideoInfo)
                    {
                        throw new Exception("Invalid media type");
                    }
                    VideoInfoHeader VIH = new VideoInfoHeader();
                    Marshal.PtrToStructure<VideoInfoHeader>(AMMedia.formatPtr, VIH);

                    this.sampleGrabber.Bmh = VIH.BmiHeader;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    DsUtils.FreeAMMediaType(AMMedia);
                }

                vc.MediaControl = (IMediaControl)vc.GraphBuilder;
                if (vc.MediaControl == null)
                {
                    throw new Exception("Failed to create IMediaControl interface");
                }
                vc.MediaSeeking = (IMediaSeeking)vc.GraphBuilder;
                if (vc.MediaSeeking == null)
                {
                    throw new Exception("Failed to create IMediaSeeking interface");
                }
            }
            catch (Exception ex)
            {
                vc.Close();
                this.Result = false;
                this.TextResult = ex.ToString();
                return;
            }
            this.VideoID = threadPrivateData.Register(new VideoPlayback(this.grfFileName, vc));
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);
            vcd.controls.MediaControl.Pause();
            vcd.state = VideoPlayback.PlaybackState.Paused;
        }

    }
    #endregion OpenGRFFile

    #region SetPosition
    public class SetPosition : VHCommand
    {
        uint timeMS;
        public SetPosition(uint videoID, uint timeMS) : base(videoID)
        { this.timeMS = timeMS; }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);

            long videoDuration;
            vcd.controls.MediaSeeking.GetDuration(out videoDuration);

            // ms -> 100ns units
            long targetDuration = this.timeMS * 10000L;
            // The target is passed to MathUtils.PutToRange with bounds 0 and the video duration.
            MathUtils.PutToRange(ref targetDuration, 0, videoDuration);

            // Start and stop are both set to the same absolute target.
            vcd.controls.MediaSeeking.SetPositions(targetDuration, AMSeekingSeekingFlags.AbsolutePositioning, targetDuration, AMSeekingSeekingFlags.AbsolutePositioning);
        }
    }
    #endregion SetPosition

    #region SetRate
    public class SetRate : VHCommand
    {
        double speedRate = 1.0;

        public SetRate(uint videoID, double rate) : base(videoID)
        {
            this.speedRate = rate;
        }

        /// <summary>
        /// The graph is paused while the rate changes, and Run is called again only when the stored
        /// state was Running. A paused or stopped video therefore stays that way.
        /// </summary>
        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);
            vcd.controls.MediaControl.Pause();
            vcd.controls.MediaSeeking.SetRate(this.speedRate);
            if (vcd.state == VideoPlayback.PlaybackState.Running)
            {
                vcd.controls.MediaControl.Run();
            }
        }
    }
    #endregion SetRate

    #region GetVideoInformation
    public class GetVideoInfo : VHCommand
    {
        VideoInfo info;

        public GetVideoInfo(uint videoID) : base(videoID) { }

        public VideoInfo Info { get { return info; } }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);

            long videoDuration;
            vcd.controls.MediaSeeking.GetDuration(out videoDuration);
            // For example, 600,000,000 units divided by 10000 gives 60000 ms.
            info.duration = (uint)(videoDuration / 10000);
            info.videoPath = vcd.sourceName;
        }

        public struct VideoInfo
        {
            public string videoPath;
            public uint duration;
        }
    }
    #endregion GetVideoInformation

    #region CloseVideo
    /// <summary>
    /// Uses the parameterless base constructor and then sets VideoID, which ends the same as
    /// base(videoID). Removing the video is delegated to SessionRegistry.Release.
    /// </summary>
    public class CloseVideo : VHCommand
    {
        public CloseVideo(uint videoID)
        {
            this.VideoID = videoID;
        }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            threadPrivateData.Release(this.VideoID);
        }
    }
    #endregion CloseVideo


    #region Play
    public class Play : VHCommand
    {
        public Play(uint videoID) : base(videoID) { }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);

            // Run may return 1 (S_FALSE), which means the graph is still moving to the running
            // state. That code is accepted alongside 0.
            int hr = vcd.controls.MediaControl.Run();
            if (hr != 0 && 1 != hr)
            {
                throw new FtdiMessageException("Failed to play video : return = " + hr.ToString("0x00"));
            }
            vcd.state = VideoPlayback.PlaybackState.Running;
        }
    }
    #endregion Play

    #region Pause
    public class Pause : VHCommand
    {
        public Pause(uint videoID) : base(videoID) { }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);
            vcd.controls.MediaControl.Pause();
            vcd.state = VideoPlayback.PlaybackState.Paused;
        }
    }
    #endregion

    #region Stop
    public class Stop : VHCommand
    {
        public Stop(uint videoID) : base(videoID) { }

        internal override void Execute(SessionRegistry threadPrivateData)
        {
            VideoPlayback vcd = GetOpenVideo(threadPrivateData);

            // Stops the graph, seeks back to 0 with the stop position at the full duration, then
            // pauses. The video is then cued at its start, while its recorded state is Stopped.
            vcd.controls.MediaControl.Stop();

            long thenStopPosition = 0;
            vcd.controls.MediaSeeking.GetDuration(out thenStopPosition);

            vcd.controls.MediaSeeking.SetPositions(0, AMSeekingSeekingFlags.AbsolutePositioning, thenStopPosition, AMSeekingSeekingFlags.AbsolutePositioning);

            vcd.controls.MediaControl.Pause();
            vcd.state = VideoPlayback.PlaybackState.Stopped;
        }
    }
    #endregion Stop
}
