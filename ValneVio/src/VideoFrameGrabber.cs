/*
 * Takes snapshots from a VMR windowless renderer at most once every 50 milliseconds.
 */
using DirectShowLib;
using ValneVio.Video.SampleGrabbers;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

internal sealed class VideoFrameGrabber : IVideoSampleGrabber
{
    private long nextGrabTime;
    private IVMRWindowlessControl windowlessControl;
    [DllImport("ole32.dll")]
    public static extern void CoTaskMemFree(IntPtr p0);
    public VideoFrameGrabber(IVMRWindowlessControl control)
    {
        this.windowlessControl = control;
        this.nextGrabTime = 0L;
    }

    public void Close()
    {
    }

    public bool GrabImage(ref Bitmap image)
    {
        // FILETIME counts 100-nanosecond ticks, so dividing by 10000 gives milliseconds. Because
        // nextGrabTime starts at 0, the first call always attempts a grab.
        long now = DateTime.Now.ToFileTime() / 10000L;
        if (this.nextGrabTime > now)
        {
            return false;
        }

        IntPtr ppDib;
        int hr = this.windowlessControl.GetCurrentImage(out ppDib);
        // A failed HRESULT or a null image pointer returns false and leaves image untouched.
        if (hr < 0 || ppDib == IntPtr.Zero)
        {
            return false;
        }
        BitmapConverter.cuf(ppDib, ref image);
        // The DIB returned by GetCurrentImage is allocated for the caller and must be released
        // with CoTaskMemFree once converted.
        VideoFrameGrabber.CoTaskMemFree(ppDib);
        this.nextGrabTime = now + 50L;
        return true;
    }
}
