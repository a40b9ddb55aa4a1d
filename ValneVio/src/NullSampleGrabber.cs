/*
 * Grabber stub: Close does nothing, and GrabImage returns true and leaves the image unchanged.
 */
using System.Drawing;
using ValneVio.Video.SampleGrabbers;

internal sealed class NullSampleGrabber : IVideoSampleGrabber
{
	public void Close()
	{
	}

	public bool GrabImage(ref Bitmap image)
	{
		return true;
	}
}
