/*
 * Keeps a registry of open videos under small numeric IDs and, on each HandleAllVideos call,
 * restarts any playing video that has reached its stop position. OpenedVideo pairs a path with its
 * DirectShow controls and a playback status, while VideoThreadContext owns these entries and
 * closes each one as it is removed. The dictionary has no locking of its own.
 */
using System.Collections.Generic;
using System.Linq;
using ValneVio.SystemUtils;

namespace ValneVio.Video.VideoThread
{
    class OpenedVideo
    {
        public enum Status
        {
            None,
            Paused,
            Stopped,
            Playing
        }

        public string videoPath;
        public VideoControls controls;
        /// <summary>
        /// New entries start Paused, so HandleAllVideos skips them until the status is set to
        /// Playing.
        /// </summary>
        public Status status = Status.Paused;

        public OpenedVideo(string videoName, VideoControls vc)
        {
            videoPath = videoName;
            this.controls = vc;
        }

        public void LoopIfRequired()
        {
            if(status != Status.Playing)
                return;

            long currentPos, stopPosition;
            controls.MediaSeeking.GetPositions(out currentPos, out stopPosition);
            // Equal current and stop positions mean playback reached the end; seeking back to 0,
            // with the stop at the full duration, and calling Run restarts it from the beginning.
            if(currentPos == stopPosition)
            {
                long endPos;
                controls.MediaSeeking.GetDuration(out endPos);
                controls.MediaSeeking.SetPositions(0, DirectShowLib.AMSeekingSeekingFlags.AbsolutePositioning,
                                        endPos, DirectShowLib.AMSeekingSeekingFlags.AbsolutePositioning);
                controls.MediaControl.Run();
            }
        }

        /// <summary>
        /// Closes the video and releases all resources associated with it.
        /// </summary>
        public void Close()
        {
            EZLogger.Info("Closing video " + videoPath);
            if (controls != null)
            {
                controls.Close();
            }
            // Nulling controls makes a second Close skip the release.
            controls = null;
            videoPath = "";
        }
    }

    class VideoThreadContext
    {
        Dictionary<uint, OpenedVideo> videos = new Dictionary<uint, OpenedVideo>();

        public VideoThreadContext() {}

        public uint AddNewVideo(OpenedVideo video)
        {
            // Takes the lowest unused ID starting at 1, so freed IDs are reused: with 1, 2 and 4
            // taken, the result is 3.
            uint currentID = 1;
            while (videos.Keys.Contains(currentID))
                currentID++;
            videos.Add(currentID, video);
            return currentID;
        }
        public bool GetVideo(uint videoID, out OpenedVideo video)
        {
            try
            {
                video = videos[videoID];
                return true;
            }
            catch(KeyNotFoundException exc)
            {
                // An unknown ID is logged and reported as false with a null video, so CloseVideo
                // then does nothing.
                EZLogger.Error(exc.ToString());
                video = null;
                return false;
            }
        }

        public void CloseVideo(uint videoID)
        {
            OpenedVideo video;
            if (!GetVideo(videoID, out video))
                return;

            video.Close();
            videos.Remove(videoID);
        }
        public void CloseAll()
        {
            foreach (var video in videos)
                video.Value.Close();
            // Every entry is closed before the map is emptied.
            videos.Clear();
        }

        internal void HandleAllVideos()
        {
            foreach (var video in videos)
            {
                if (video.Value.status != OpenedVideo.Status.Playing)
                    continue;

                video.Value.LoopIfRequired();
                var vsg = video.Value.controls.VideoSampleGrabber;
            }
        }
    }
}
