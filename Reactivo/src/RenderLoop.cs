using Reactivo.Data.Scenes;
using ValneVio.Mathematics;
using ValneVio.SystemUtils;
using ValneVio.Threads;
using System.Collections.Generic;

/// <summary>
/// Periodic rendering of scenes to the output devices
/// </summary>
sealed class RenderLoop
{
    /// <summary>
    /// Number of ticks
    /// </summary>
    private long _TickCount;

    /// <summary>
    /// Render thread
    /// </summary>
    private EasyThread _RenderThread = new EasyThread();

    /// <summary>
    /// Render session
    /// </summary>
    private RenderSession _Session = new RenderSession();

    /// <summary>
    /// Frame sinks waiting for submitting
    /// </summary>
    private List<IFrameSink> _Pending = new List<IFrameSink>();

    /// <summary>
    /// Durations of last frames
    /// </summary>
    private List<long> _FrameTimes = new List<long>();

    /// <summary>
    /// Constructor, starts the rendering
    /// </summary>
    public RenderLoop()
    {
        EZLogger.LogFunctionNameInfo();
        // The constructor starts rendering at once, so a RenderLoop cannot be created without
        // starting its thread.
        _Session.GetTimer().Start();
        _RenderThread.SleepTime = 10;
        _RenderThread.TickFunc = renderTick;
        _RenderThread.Start(null);
    }

    /// <summary>
    /// Add a frame sink, which is submitted on next tick
    /// </summary>
    /// <param name="sink"></param>
    public void Enqueue(IFrameSink sink)
    {
        // Enqueue is called from other threads while the render thread drains the list. Both sides
        // lock the same object, and sinks are submitted in the order they arrived.
        lock (this)
        {
            _Pending.Add(sink);
        }
    }

    /// <summary>
    /// Stop the rendering
    /// </summary>
    public void Stop()
    {
        // The timer stops before the thread is joined, and renderers are closed only after the
        // last tick has finished.
        _Session.GetTimer().Stop();
        _RenderThread.WaitForFinish();
        EZLogger.Info("RenderLoop::Stop average frame time [ms]: " + averageFrameTime().ToString("F2"));
        _Session.CloseRenderers();
    }

    /// <summary>
    /// One tick of rendering
    /// </summary>
    /// <param name="ctx"></param>
    private void renderTick(EasyTaskContext ctx)
    {
        _TickCount++;
        MeasureDuration duration = new MeasureDuration(true);

        // Submit the waiting sinks
        lock (this)
        {
            while (_Pending.Count > 0)
            {
                _Pending[0].Submit(_Session);
                _Pending.RemoveAt(0);
            }
        }

        // The frame is cleared each tick and all scenes draw into it, then the active scene draws
        // last on top.
        _Session.GetFrame().MakeBlack();

        // Render all scenes
        foreach (Scene scene in _Session.GetScenes())
        {
            scene.Render(_Session);
        }

        if (_Session.GetActiveScene() != null)
            _Session.GetActiveScene().Render(_Session);

        // Present the frame on all outputs
        foreach (OutputDevice output in _Session.GetRenderers())
        {
            output.Present(_Session.GetFrame());
        }

        // Save the duration
        _FrameTimes.Add(duration.MeasuredTime);
        // Only the last 1000 frame times are kept, so the average reflects recent frames.
        while (_FrameTimes.Count > 1000)
            _FrameTimes.RemoveAt(0);

        // Adapt the sleep time
        if (_TickCount % 10 == 0)
        {
            // Aims for about 40 ms per frame, render time plus sleep, within a sleep of 0 to 50
            // ms. For example, an average of 15 ms gives a sleep of 25 ms.
            int sleep = 40 - (int)averageFrameTime();
            MathUtils.PutToRange(ref sleep, 0, 50);
            _RenderThread.SleepTime = sleep;
        }

        updateStateDisplay();
    }

    /// <summary>
    /// Average duration of frames
    /// </summary>
    /// <returns></returns>
    private float averageFrameTime()
    {
        if (_FrameTimes.Count == 0)
            return 0f;

        long total = 0;
        _FrameTimes.ForEach(t => total += t);
        // Adding longs cannot overflow for 1000 samples of normal durations, and the float
        // division keeps the fraction.
        return (float)total / (float)_FrameTimes.Count;
    }

    /// <summary>
    /// Show the found nodes
    /// </summary>
    private void updateStateDisplay()
    {
        _Session.GetStateDisplay().ApplyDeviceEntries(_Session.GetTimer().GetNodes());
    }
}
