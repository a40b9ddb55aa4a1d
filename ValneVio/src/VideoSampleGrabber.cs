/*
 * Keeps the latest video frame in a 24-bit bitmap and hands copies to callers. BufferCB copies
 * each incoming sample buffer into bmp row by row. GrabImage copies bmp into the caller's bitmap
 * with the row order reversed. One lock on the instance guards bmp and mInfoHeader between the
 * callback, the reader and Close. Frames are ignored until SetBitmapInfoHeader has supplied the
 * dimensions.
 */
using DirectShowLib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ValneVio.Video.SampleGrabbers;

/// <summary>
/// Uses SampleGrabber() to copy a specific image out
/// of the stream, converting it as required.
/// </summary>
internal sealed class VideoSampleGrabber : IVideoSampleGrabber, ISampleGrabberCB
{
    private BitmapInfoHeader mInfoHeader;

    private Bitmap bmp;

    private Rectangle mBufferRect = new Rectangle(0, 0, 0, 0);
    
    public VideoSampleGrabber()
    {
        // Starts in the empty state: no header and no bitmap.
        Close();
    }

    public BitmapInfoHeader GetBitmapInfoHeader()
    {
        return mInfoHeader;
    }

    public void SetBitmapInfoHeader(BitmapInfoHeader in_pHeader)
    {
        mInfoHeader = in_pHeader;

        // Allocates the frame buffer and the lock rectangle used by both copy paths. It must run
        // before BufferCB will store frames.
        bmp = new Bitmap(mInfoHeader.Width, mInfoHeader.Height, PixelFormat.Format24bppRgb);
        mBufferRect = new Rectangle(0, 0, mInfoHeader.Width, mInfoHeader.Height);
    }
    
    public void Close()
    {
        lock (this)
        {
            mInfoHeader = null;
            if (bmp != null)
                bmp.Dispose();
            bmp = null;
        }            
    }

    public bool GrabImage(ref Bitmap out_bmp)
    {
        bool result = false;

        lock (this)
        {
            // With no frame buffer, a blank bitmap is returned along with false; it is sized from
            // mInfoHeader when one is set.
            if (bmp == null || (bmp.Width <= 0) || (bmp.Height <= 0))
            {
                out_bmp = mInfoHeader != null ? new Bitmap(mInfoHeader.Width, mInfoHeader.Height) : new Bitmap(1, 1);

                return result;
            }



            // out_bmp is reused when its size matches and replaced otherwise.
            if (out_bmp == null || bmp.Width != out_bmp.Width || bmp.Height != out_bmp.Height)
            {
                out_bmp = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format24bppRgb);
            }

            BitmapData srcData = bmp.LockBits(mBufferRect,

           ImageLockMode.ReadOnly,
                     PixelFormat.Format24bppRgb);

            BitmapData desData = out_bmp.LockBits(mBufferRect,

            ImageLockMode.WriteOnly,
            PixelFormat.Format24bppRgb);

            int SizeOfImage = srcData.Stride * srcData.Height;

            unsafe

            {

                // Rows are copied from last to first, which flips the image vertically. Example
                // with height 2 and stride 12: the pointer starts at byte 24 and steps back to 12.
                // Bytes 12 to 23 become output row 0, which moves the pointer to 24, and the
                // second step back returns it to 12. The next row steps to 0 and copies bytes 0 to
                // 11 into output row 1.
                byte* srcPtr = (byte*)srcData.Scan0.ToPointer() + SizeOfImage;

                byte* desPtr = (byte*)desData.Scan0.ToPointer();



                for (int y = 0; y < bmp.Height; ++y)
                {

                    srcPtr -= srcData.Stride;

                    for (int x = 0; x < srcData.Stride; ++x)

                    {

                        *desPtr++ = *srcPtr++;

                    }

                    srcPtr -= srcData.Stride;

                }

            }

            out_bmp.UnlockBits(desData);

            bmp.UnlockBits(srcData);

            result = true;
        }

        return result;
    }

    // BufferCB for ISampleGrabberCB interface.
    public int BufferCB(double in_time, IntPtr in_ptr, int in_len)
    {

        lock (this)
        {
            // Samples that arrive before a header and bitmap exist are dropped.
            if (mInfoHeader == null || mInfoHeader.Width <= 0 || mInfoHeader.Height <= 0 || bmp == null)

                return 0;

            int i = 0;



            unsafe

            {

                BitmapData data;

                byte* srcPtr = (byte*)in_ptr.ToPointer();

                byte* desPtr;



                // Source row length comes from ImageSize divided by Height. For example, 2,764,800
                // bytes over 720 rows gives 3840 bytes per row.
                int LineWidth = mInfoHeader.ImageSize / mInfoHeader.Height;



                data = bmp.LockBits(mBufferRect,

                          ImageLockMode.WriteOnly,

                          PixelFormat.Format24bppRgb);

                desPtr = (byte*)data.Scan0.ToPointer();



                for (int y = 0; y < mInfoHeader.Height; ++y)

                {

                    // Only Width times 3 bytes are copied per row. The source advances by
                    // LineWidth and the destination by its own Stride, so differing row padding is
                    // skipped.
                    for (i = 0; i < data.Width * 3; ++i)

                    {

                        desPtr[i] = srcPtr[i];

                    }



                    srcPtr += LineWidth;

                    desPtr += data.Stride;

                }



                bmp.UnlockBits(data);

            }

        }

        return 0;
    }

    // SampleCB for ISampleGrabberCB interface.
    public int SampleCB(double in_time, IMediaSample in_pSample)
    {

        // The per-sample callback does nothing here and returns 0.
        return 0;
    }

}
