/*
 * Takes snapshots from a Video Mixing Renderer through its windowless control and turns them into
 * a Bitmap. GrabImage allows at most one successful grab every 50 milliseconds and frees each
 * image buffer that the renderer returns.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Drawing;
using System.Drawing.Imaging;

namespace ValneVio.Video.SampleGrabbers
{
    /// <summary>
    /// Sample grabber that is used when the VMR is used for rendering.
    /// </summary>
    class VMRSampleGrabber : IVideoSampleGrabber
    {
        #region Fields
        private IVMRWindowlessControl m_wlc;
        /// <summary>
        /// Earliest time in milliseconds at which the next grab is allowed; it starts at 0, so the
        /// first call always goes ahead.
        /// </summary>
        private long m_lastGrab;
        #endregion

        #region Constructors
        public VMRSampleGrabber(IVMRWindowlessControl wlc)
        {
            m_wlc = wlc;

            m_lastGrab = 0;
        }
        [DllImport("ole32.dll", EntryPoint = "CoTaskMemFree")]
        public static extern void CoTaskMemFree(IntPtr ptr);


        #endregion

        #region Methods
        public void Close()
        {
        }
        public bool GrabImage(ref Bitmap bitmap)
        {
            // Limit to 50ms
            long now = DateTime.Now.ToFileTime() / 10000;
            if (m_lastGrab > now)
            {
                return false;
            }
            IntPtr lpDib;
            // A negative HRESULT or a zero pointer fails the grab without moving the 50 ms window
            // forward.
            int hr = m_wlc.GetCurrentImage(out lpDib);
            if (hr < 0 || lpDib == IntPtr.Zero)
            {
                return false;
            }

            DIB2Bitmap.Convert(lpDib, ref bitmap);

            // The image buffer comes from GetCurrentImage and is freed with the COM task allocator
            // once it has been converted.
            CoTaskMemFree(lpDib);

            m_lastGrab = now + 50;

            return true;
        }
        #endregion

        #region Properties

        #endregion
    }
}
