/*
 * Runs a single static background thread that executes every video command and owns all open
 * videos through one SessionRegistry. Callers submit commands with ExecuteCommand, which appends
 * under listLocker and can poll until the worker has removed the command. On each pass the worker
 * checks the exit flag, drains the list, runs ready captures and sleeps 10 ms. When it exits, it
 * releases every registered video. Start must run before ExecuteCommand accepts commands.
 */
using ValneVio.SystemUtils;
using ValneVio.Video.VideoThread.Commands;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ValneVio.Video.VideoThread
{
    public class VideoThread
    {
        static SafeThread videoHandlerThread = null;

        enum VideoThreadState { ContinueFlag, ExitFlag }
        static VideoThreadState controlFlag = VideoThreadState.ExitFlag;
        static object controlFlagLocker = new object();

        static EnhancedList<VHCommand> cmdList = new EnhancedList<VHCommand>();
        static SessionRegistry threadPrivateData = new SessionRegistry();
        static object listLocker = new object();

        /// <summary>
        /// Does nothing on a second call. The flag is set to ContinueFlag before the thread starts,
        /// so commands are accepted from then on.
        /// </summary>
        public static void Start()
        {
            if (videoHandlerThread != null)
                return;

            videoHandlerThread = new SafeThread(VHThreadFunction);
            videoHandlerThread.Thread.Name = "Video Handler Thread";
            videoHandlerThread.Thread.Priority = ThreadPriority.Normal;
            controlFlag = VideoThreadState.ContinueFlag;
            videoHandlerThread.Thread.Start();
        }

        /// <summary>
        /// Sets the exit flag and then waits in 50 ms joins, pumping Windows messages between them
        /// so that a UI caller keeps responding. Commands still queued when the flag is seen are
        /// not executed.
        /// </summary>
        public static void Close()
        {
            EZLogger.Error("Wait for Video Thread to stop.");
            lock (controlFlagLocker)
            {
                controlFlag = VideoThreadState.ExitFlag;
            }
            do
            {
                Application.DoEvents();
            } while (videoHandlerThread.Thread.Join(50) == false);
            if (videoHandlerThread.Thread.ThreadState == System.Threading.ThreadState.Running)
            {
                videoHandlerThread.Thread.Abort();
                EZLogger.Error("Failed to stop Video Thread gracefully, Thread was terminated.");
            }

        }

        /// <summary>
        /// Returns false without queuing when the thread is not running. Because the worker sets
        /// Result before removing the command, a waiting caller can read Result as soon as this
        /// returns. The wait loop also ends when the worker thread is no longer alive.
        /// </summary>
        public static bool ExecuteCommand(VHCommand cmd)
        {
            lock (controlFlagLocker)
            {
                if (controlFlag != VideoThreadState.ContinueFlag)
                    return false;
            }

            lock (listLocker)
            {
                cmdList.Add(cmd);
            }

            //stop calling thread until cmd is finished by Video Thread.
            if (cmd.WaitForCommandFinish == false)
                return true;

            do
            {
                lock (listLocker)
                {
                    if (cmdList.Contains(cmd) == false)
                    {
                        /*command is finished.*/
                        return true;
                    }
                }
                Thread.Sleep(10);
            } while (videoHandlerThread.Thread.IsAlive == true);

            EZLogger.Error("Video Handler Thread is not available.");

            return true;
        }

        static void VHThreadFunction()
        {
            EZLogger.Error("Video Handler Thread started.");

            for (; ; )
            {
                lock (controlFlagLocker)
                {
                    if (controlFlag == VideoThreadState.ExitFlag) { break; }
                }

                // listLocker is held while commands run, so ExecuteCommand's add and completion
                // checks wait until the whole batch and RunReadyCaptures have finished.
                lock (listLocker)
                {
                    while (cmdList.Count != 0)
                    {
                        try
                        {
                            // Each pass takes the last item in the list and removes it only after
                            // Result is set, so a waiting caller does not see it finish early.
                            cmdList.LastItem.Execute(threadPrivateData);
                            cmdList.LastItem.Result = true;
                        }
                        catch (FtdiMessageException ex)
                        {
                            EZLogger.Error(ex.ToString());
                            cmdList.LastItem.Result = false;
                            cmdList.LastItem.TextResult = ex.ToString();
                        }
                        catch (Exception ex)
                        {
                            EZLogger.Error("Internal error in Video thread.");
                            EZLogger.Error(ex.ToString());
                            cmdList.LastItem.Result = false;
                            cmdList.LastItem.TextResult = ex.ToString();
                        }
                        cmdList.RemoveAt(cmdList.LastItemIndex);
                    }
                    threadPrivateData.RunReadyCaptures();
                }
                Thread.Sleep(10); //release thread
            }
            // Runs after the loop ends, so every video registered on this thread is released on
            // this same thread.
            threadPrivateData.ReleaseAll();

            EZLogger.Error("Video Handler Thread exited.");
        }
    }
}
