using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValneVio.WPF
{
    /// <summary>
    /// Owns one Bgr32 WriteableBitmap for direct pixel drawing. Call Init first, then draw only
    /// between LockToDraw and Unlock.
    /// </summary>
    public class WriteableBitmapLocker
    {
        #region Members

        private WriteableBitmap _wbitmap;
        /// <summary>
        /// Bgr32 uses 4 bytes per pixel. GetPixelPtr hard-codes that size, so changing this format
        /// also requires changing the pixel arithmetic there.
        /// </summary>
        public readonly PixelFormat UsedFormat = PixelFormats.Bgr32;

        #endregion    //public members

        #region Ctors
        public WriteableBitmapLocker() { }
        #endregion // Ctors

        #region Public Properties

        public WriteableBitmap WriteableBitmap
        {
            get
            {
                return _wbitmap;
            }
        }

        public int Stride
        {
            get
            {
                // Bytes per row. This can be larger than width * 4, so row addressing must use it
                // rather than the pixel width.
                return _wbitmap.BackBufferStride;
            }
        }
        #endregion //public properties

        #region Public Api
        /// <summary>
        /// Replaces any earlier bitmap, so a reference taken from the WriteableBitmap property
        /// before this call no longer points at the one being drawn.
        /// </summary>
        public void Init(int width, int height)
        {
            _wbitmap = new WriteableBitmap(width, height, 96, 96, UsedFormat, null);
        }

        /// <summary>
        /// Begni an image processing period with this.
        /// </summary>
        /// <returns>returns back buffer address if memory is locked successfully</returns>
        public System.IntPtr LockToDraw()
        {
            // Any failure, including calling this before Init, returns IntPtr.Zero. Callers must
            // check for zero before writing through the pointer.
            try
            {
                _wbitmap.Lock();
                return _wbitmap.BackBuffer;
            }
            catch
            {
                return System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Return address of pixel at point (Only use within Lock and UnLock block).
        /// </summary>
        public System.IntPtr GetPixelPtr(int x, int y, System.IntPtr pBitmapBackBuffer)
        {
            // Example: with a stride of 400, the pixel at x=10, y=2 lies at 2 * 400 + 10 * 4 = 840
            // bytes into the buffer. No bounds check is made.
            return pBitmapBackBuffer + y * _wbitmap.BackBufferStride + x * 4;
        }

        /// <summary>
        /// Unlock and display image to UI
        /// </summary>
        public void Unlock()
        {
            // Marks the whole bitmap dirty, so the full image is redrawn after each unlock,
            // however small the change was.
            _wbitmap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, _wbitmap.PixelWidth, _wbitmap.PixelHeight));
            _wbitmap.Unlock();
        }
        #endregion //public api
    }
}
