/*
 * Runs the registered functions off the calling thread, one run at a time. Call only records that
 * a run is wanted and with which parameter, where the latest parameter wins. AssureCall starts a
 * run when one is pending and none is active. The completion callback clears the active run and
 * logs any exception.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace ValneVio.SystemUtils
{
	public class DelayedAsyncCaller
	{
        public delegate void DParamFunc(object param);

        public DelayedAsyncCaller()
		{
		}

        public bool IsInCall { get { return _asyncCaller != null; } }

        public void Call(object param = null)
        {
            // With no functions registered the request is dropped, not kept.
            if (functionsToCall == null)
                return;

            _asyncWaiting = true;
            _asyncParam = param;
        }

        public void AssureCall()
        {
            if (!_asyncWaiting)
                return;

            // A request made during an active run stays pending until AssureCall is called again
            // after that run ends.
            if (_asyncCaller != null)
                return;

            _asyncWaiting = false;
            DParamFunc funcs = functionsToCall;
            // BeginInvoke needs a delegate with a single target, so the possibly multicast list is
            // wrapped in one delegate; the list is copied first, so functions added later run only
            // from the next call.
            _asyncCaller = new DParamFunc(funcs.Invoke).BeginInvoke(_asyncParam, InvocationEnded, this);
        }

        public void AddFunc(DParamFunc func)
        {
            functionsToCall += func;
        }

        private static void InvocationEnded(IAsyncResult ar)
        {
            DelayedAsyncCaller asyncCaller = (DelayedAsyncCaller)ar.AsyncState;

            try
            {
                ((DParamFunc)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }
            finally
            {
                asyncCaller._asyncCaller = null;
            }
        }

        public DParamFunc functionsToCall;

        private IAsyncResult _asyncCaller = null;
        private bool _asyncWaiting;
        private object _asyncParam;
    }
}
