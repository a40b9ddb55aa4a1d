/*
 * Holds the DirectShow interfaces of one opened video together with its frame grabber, and tears
 * them down. Close stops playback before the references are dropped. It then closes the stored
 * grabber and releases the graph COM object, so stopped playback comes before release.
 */
using ValneVio.Video.SampleGrabbers;
using System;
using DirectShowLib;
namespace ValneVio.Video
{
    public class VideoControls
    {
        IVideoSampleGrabber videoSampleGrabber;
        public IGraphBuilder GraphBuilder
        {
            get { return graphBuilder; }
            set { graphBuilder = value; }
        }

        public IVideoSampleGrabber VideoSampleGrabber
        {
            get { return videoSampleGrabber; }
            set { videoSampleGrabber = value; }
        }
        public IMediaControl MediaControl
        {
            get { return mediaControl; }
            set { mediaControl = value; }
        }
        public IMediaSeeking MediaSeeking
        {
            get { return mediaSeeking; }
            set { mediaSeeking = value; }
        }

        public IMediaEvent MediaEvent
        {
            get { return mediaEvent; }
            set { mediaEvent = value; }
        }

        DirectShowLib.IMediaControl mediaControl;
        DirectShowLib.IMediaSeeking mediaSeeking;
        DirectShowLib.IMediaEvent mediaEvent;
        DirectShowLib.IGraphBuilder graphBuilder;

        /// <summary>
        /// Can be called on a partly built instance, because each member is checked for null first.
        /// A grabber never stored in VideoSampleGrabber, such as a custom one, is not closed here.
        /// </summary>
        public void Close()
        {
            if (MediaControl != null)
            {
                MediaControl.Stop();
            }
            MediaControl = null;
            MediaSeeking = null;
            MediaEvent = null;
            if (VideoSampleGrabber != null)
            {
                VideoSampleGrabber.Close();
            }
            if (graphBuilder != null)
            {
                // MediaControl and MediaSeeking were obtained by casting this same graph object,
                // so releasing it also ends their use. That is why they are set to null above.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
            }
            GC.Collect();
        }
    }
}
