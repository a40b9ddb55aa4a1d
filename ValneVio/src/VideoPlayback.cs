/*
 * Holds a named video source and its DirectShow controls, restarts playback when it reaches the
 * end, and closes the controls on Release.
 */
using DirectShowLib;
using ValneVio.SystemUtils;
using ValneVio.Video;

internal partial class VideoPlayback
{
	public string sourceName;

	public VideoControls controls;

	public PlaybackState state = PlaybackState.Stopped;

	public VideoPlayback(string name, VideoControls videoControls)
	{
		sourceName = name;
		controls = videoControls;
	}
	
	public void RestartIfFinished()
	{
		if (state != PlaybackState.Playing)
		{
			return;
		}

		long position = 0L;
		long stop = 0L;
		controls.MediaSeeking.GetPositions(out position, out stop);
		// A position equal to the stop time means playback has ended; seeking back to 0 with the
		// full duration as the stop and calling Run restarts it.
		if (position == stop)
		{
			long duration = default(long);
			controls.MediaSeeking.GetDuration(out duration);
			controls.MediaSeeking.SetPositions(0L, AMSeekingSeekingFlags.AbsolutePositioning, duration, AMSeekingSeekingFlags.AbsolutePositioning);
			controls.MediaControl.Run();
		}
	}

	public void Release()
	{
		EZLogger.Info(StringTable.aft(614138190) + sourceName);
		
		if (controls != null)
		{
			this.controls.Close();
		}
		// Set to null after closing, so a second Release skips Close.
		controls = null;
		this.sourceName = string.Empty;
	}
}
