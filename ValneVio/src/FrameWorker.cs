/*
 * Runs a dedicated thread that hands the most recently queued frame to a DeviceLink. QueueFrame
 * stores the frame under a lock on frameEvent and signals it. The worker waits up to 100 ms on the
 * stop or frame event and passes its current frame to the link on every pass, timeouts included.
 * Stop signals the thread and pumps Windows messages until it exits.
 */
using System.Threading;
using System.Windows.Forms;
using ValneVio.Laser;
using ValneVio.SystemUtils;

internal sealed class FrameWorker
{
	private SafeThread workerThread;

	private LFrame pendingFrame;

	private DeviceLink link;

	private ManualResetEvent stopEvent = new ManualResetEvent(initialState: false);

	private ManualResetEvent frameEvent = new ManualResetEvent(initialState: false);

	public FrameWorker(string deviceName)
	{
		link = new DeviceLink(deviceName);
		workerThread = new SafeThread(WorkerLoop);
		workerThread.Thread.Name = StringTable.aft(614197062) + deviceName;
		workerThread.Thread.Priority = System.Threading.ThreadPriority.Normal;
		workerThread.Thread.Start();
	}

	public bool IsConnected()
	{
		return link.cqk();
	}

	public int GetStatusCode()
	{
		return link.cqj();
	}

	public string GetLastMessage()
	{
		return link.cqi();
	}

	public void Stop()
	{
		stopEvent.Set();
		do
		{
			Application.DoEvents();
		}
		while (!workerThread.Thread.Join(50));
	}

	public bool QueueFrame(LFrame frame)
	{
		lock (frameEvent)
		{
			pendingFrame = frame;
			frameEvent.Set();
		}
		return true;
	}

	private void WorkerLoop()
	{
		WaitHandle[] waitHandles = new WaitHandle[2] { stopEvent, frameEvent };
		int signaled = -1;
		LFrame frame = new LFrame(0);
		long lastSentMs = 0L;
		while (true)
		{
			signaled = WaitHandle.WaitAny(waitHandles, 100);
			if (signaled == 0)
			{
				break;
			}
			if (signaled == 1)
			{
				lock (frameEvent)
				{
					frame = pendingFrame;
					pendingFrame = null;
					frameEvent.Reset();
				}
			}
			if (link.cqm(frame))
			{
				lastSentMs = MiscSystemUtils.CurrentTimeMs;
			}
			// If cqm has not returned true for more than 2000 ms, cql is called on every pass
			// until a send succeeds again.
			if (MiscSystemUtils.CurrentTimeMs > lastSentMs + 2000)
			{
				link.cql();
			}
		}
		link.cqn();
		link.cql();
	}
}
