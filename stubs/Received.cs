// Helper of the device stand-ins: the list their receive thread fills, and the wait of a test for enough items in it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stubs.Devices
{
    static class Received
    {
        /// <summary>Adds the item under the list's lock and wakes the waiters.</summary>
        internal static void Add<T>(List<T> items, T item)
        {
            lock (items)
            {
                items.Add(item);
                Monitor.PulseAll(items);
            }
        }

        /// <summary>Waits until the list holds at least <paramref name="count"/> items (or the timeout
        /// passed) and returns a copy of all so far.</summary>
        internal static List<T> WaitFor<T>(List<T> items, int count, int timeoutMs)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (items)
            {
                while (items.Count < count)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(items, left))
                        break;
                }
                return new List<T>(items);
            }
        }
    }
}
