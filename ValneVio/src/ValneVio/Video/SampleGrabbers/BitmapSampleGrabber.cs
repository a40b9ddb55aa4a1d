/*
 * Keeps the most recent video frame passed to the DirectShow sample grabber callback, so callers
 * can copy it into a 24-bit RGB Bitmap. Setting Header sizes an internal frame bitmap. BufferCB
 * copies each incoming buffer into that bitmap, and GrabImage copies it out to the caller with its
 * rows flipped vertically. BufferCB, GrabImage and Close lock the same object, so a copy never
 * runs while a frame is being written or released.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using DirectShowLib;

namespace ValneVio.Video.SampleGrabbers
{
    /// <summary>
    ///     Represents the interface to the DirectShow SampleGrabber.
    /// </summary>
    internal class BitmapSampleGrabber : ISampleGrabberCB, IVideoSampleGrabber
    {
        #region Fields

        /// <summary>
        /// Frame format from the grabber; it stays null until Header is set and after Close.
        /// </summary>
        private BitmapInfoHeader m_Bmh;
        /// <summary>
        /// Holds the most recent frame; BufferCB writes it and GrabImage reads it.
        /// </summary>
        private Bitmap monitor;
        private Rectangle m_imageDimensions = new Rectangle(0, 0, 0, 0);

        #endregion

        #region Constructors

        /// <summary>
        /// Close is called here so a new grabber starts with no header and no frame buffer.
        /// </summary>
        public BitmapSampleGrabber()
        {
            Close();
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Closes the sample grabber and releases all resources
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                m_Bmh = null;

                if (monitor != null)
                {
                    monitor.Dispose();
                }
                monitor = null;
                new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns true after copying the stored frame; bitmap is replaced when it is null or a
        /// different size, and reused otherwise.
        /// </summary>
        public unsafe bool GrabImage(ref Bitmap bitmap)
        {
            lock (this)
            {
                // If the image is invalid or the dimensions are wrong, just return
                if (monitor == null || monitor.Width <= 0 || monitor.Height <= 0)
                {
                    // With no frame buffer yet, the caller gets a blank bitmap of the header size,
                    // when a header is set, and false.
                    bitmap = m_Bmh != null ? new Bitmap(m_Bmh.Width, m_Bmh.Height) : new Bitmap(1, 1);
                    return false;
                }

                if (bitmap == null || monitor.Width != bitmap.Width || monitor.Height != bitmap.Height)
                {
                    bitmap = new Bitmap(monitor.Width, monitor.Height, PixelFormat.Format24bppRgb);
                }

                #region Copy the image

                // To help performance, instead of setting pixel values use the pointers directly to transfer the image
                var from = monitor.LockBits(m_imageDimensions, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var to = bitmap.LockBits(m_imageDimensions, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);


                // Example: with a stride of 12 and a height of 2, Size is 24, so the first output
                // row gets source bytes 12 to 23 and the second gets bytes 0 to 11.
                int Size = from.Stride * from.Height;
                var pSrc = (byte*)(@from.Scan0.ToPointer()) + Size;
                var pDst = (byte*)to.Scan0.ToPointer();

                for (var row = 0; row < monitor.Height; row++)
                {
                    pSrc -= from.Stride;
                    for (var col = 0; col < from.Stride; col++)
                    {
                        *pDst = *pSrc;
                        pDst++;
                        pSrc++;
                    }

                    // After a row is copied, pSrc sits back where it started that row, and this
                    // step plus the one at the loop's top moves it up one full row.
                    pSrc -= from.Stride;
                }

                // Unlock the bits
                bitmap.UnlockBits(to);
                monitor.UnlockBits(from);

                #endregion

                return true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter builds a new frame buffer and copy rectangle from the header's width and
        /// height, which BufferCB needs before it will copy anything.
        /// </summary>
        public BitmapInfoHeader Header
        {
            get
            {
                return m_Bmh;
            }
            set
            {
                m_Bmh = value;
                monitor = new Bitmap(m_Bmh.Width, m_Bmh.Height, PixelFormat.Format24bppRgb);
                m_imageDimensions = new Rectangle(0, 0, m_Bmh.Width, m_Bmh.Height);
            }
        }

        #endregion

        #region ISampleGrabberCB Members

        /// <summary>
        /// Does nothing and returns 0 until a header with a positive width and height is set.
        /// </summary>
        public unsafe int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            lock (this)
            {
                if ((m_Bmh == null) || (m_Bmh.Width <= 0) || (m_Bmh.Height <= 0) || (monitor == null))
                {
                    return 0;
                }

                var pSrc = (byte*)pBuffer.ToPointer();

                // Source row step is the header's image size divided by its height; for example,
                // an ImageSize of 24 with a Height of 2 gives 12 bytes per row.
                var adjustment = (m_Bmh.ImageSize / m_Bmh.Height);
                // Copy the image
                var pBitmap = monitor.LockBits(m_imageDimensions, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var pDst = (byte*)pBitmap.Scan0.ToPointer();

                // Image is upside down
                for (var row = 0; row < m_Bmh.Height; row++)
                {
                    // Only Width * 3 bytes are copied per row, so for a width of 3 the source step
                    // of 12 skips 3 padding bytes.
                    for (var i = 0; i < pBitmap.Width * 3; i++)
                    {
                        pDst[i] = pSrc[i];
                    }

                    pSrc += adjustment;
                    pDst += pBitmap.Stride;
                }

                monitor.UnlockBits(pBitmap);
            }

            return 0;
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }

        #endregion
    }
}
