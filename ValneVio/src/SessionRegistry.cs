/*
 * Maps numeric handles to VideoPlayback sessions held in one dictionary. Register assigns a
 * handle, TryGet resolves it, Release and ReleaseAll release each playback before dropping it, and
 * RunReadyCaptures polls sessions in the Ready state.
 */
using ValneVio.SystemUtils;
using System.Collections.Generic;
using System.Linq;

sealed class SessionRegistry
{
    Dictionary<uint, VideoPlayback> sessions = new Dictionary<uint, VideoPlayback>();

    public SessionRegistry()
    {
    }

    /// <summary>
    /// Picks the lowest free handle from 1 up, reusing freed ones: with 1, 2 and 4 taken, the new
    /// session gets 3.
    /// </summary>
    public uint Register(VideoPlayback aUnit)
    {
        uint id = 1; // Avoid 0 stream ID since we use it to signify special (e.g. invalid/non-existent)
                     // stream handles.
        while (sessions.Keys.Contains(id))
            id++;
        sessions.Add(id, aUnit);
        return id;
    }

    /// <summary>
    /// An unknown handle is logged as an error and yields false with a null stream instead of
    /// throwing.
    /// </summary>
    public bool TryGet(uint aHandle, out VideoPlayback aStream)
    {
        try
        {
            aStream = sessions[aHandle];
        }
        catch (KeyNotFoundException ex)
        {
            EZLogger.Error(ex.ToString());
            aStream = null;
            return false;
        }

        return true;
    }

    public void Release(uint aHandle)
    {
        if (!TryGet(aHandle, out VideoPlayback aStream))
        {
            return;
        }

        aStream.Release();

        sessions.Remove(aHandle);
    }

    public void ReleaseAll()
    {
        foreach (var keyValuePair in sessions)
        {
            keyValuePair.Value.Release();
        }
        sessions.Clear();
    }

    internal void RunReadyCaptures()
    {
        foreach (var keyValuePair in sessions)
        {
            // Only Ready sessions are asked to restart if finished.
            if (keyValuePair.Value.state == VideoPlayback.PlaybackState.Ready)
            {
                keyValuePair.Value.RestartIfFinished();
                var deviceWithHardwareControlling = keyValuePair.Value.controls.VideoSampleGrabber;
            }
        }
    }
}
