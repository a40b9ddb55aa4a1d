/*
 * Runs a repeating callback from a DispatcherTimer that ticks about every 10 ms on the dispatcher
 * of the thread that called Init. Start and Stop do nothing before Init or after Uninit, and they
 * ignore repeated calls. Stop calls the optional stop callback with null sender and arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ValneVio.WPF.GUI
{
    public class WPFAnimation
    {
        DispatcherTimer timer = null;
        EventHandler midFunc = null, afterFunc = null;
        bool isRunning = false;

        public WPFAnimation()
        {

        }

        public void Init(EventHandler iterateFunc, EventHandler stopFunc = null)
        {
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(iterateFunc);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            midFunc = iterateFunc;
            afterFunc = stopFunc;
            isRunning = false;
        }
        public void Uninit()
        {
            if (timer == null) return;
            Stop();
            // A new delegate over the same method compares equal to the one added in Init, so this
            // removes that handler.
            timer.Tick -= new EventHandler(midFunc);
            midFunc = null;
            afterFunc = null;
            isRunning = false;
            timer = null;
        }
        public void Start()
        {
            if (timer == null) return;
            if (isRunning) return;
            timer.Start();
            isRunning = true;
        }
        public void Stop()
        {
            if (timer == null) return;
            if (!isRunning) return;
            timer.Stop();
            if (afterFunc != null) afterFunc(null, null);
            isRunning = false;
        }
    }
}
