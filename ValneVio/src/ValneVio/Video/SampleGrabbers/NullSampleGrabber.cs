/*
 * Implements IVideoSampleGrabber with no frame source, for use when nothing is being captured.
 */
using System.Drawing;

namespace ValneVio.Video.SampleGrabbers
{
    /// <summary>
    /// Sample grabber that does nothing.
    /// </summary>
    class NullSampleGrabber : IVideoSampleGrabber
    {
        #region Constructors        

        public NullSampleGrabber()
        {
        }
        #endregion

        #region Methods
        public void Close()
        {
        }
        /// <summary>
        /// Reports success without touching bitmap, so the caller keeps whatever it already had.
        /// </summary>
        public bool GrabImage(ref Bitmap bitmap)
        {
            return true;
        }


        #endregion
    }
}
