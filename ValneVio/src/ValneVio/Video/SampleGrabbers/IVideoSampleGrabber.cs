using System.Drawing;

namespace ValneVio.Video.SampleGrabbers
{
    /// <summary>
    /// A source of video frames as bitmaps.
    /// </summary>
    public interface IVideoSampleGrabber
    {
        void Close();

        /// <summary>
        /// Copies the current frame into bitmap; false when no frame could be had.
        /// </summary>
        bool GrabImage(ref Bitmap bitmap);
    }
}
