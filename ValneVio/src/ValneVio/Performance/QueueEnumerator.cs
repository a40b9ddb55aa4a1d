using System.Collections;
using System.Collections.Generic;

namespace ValneVio.Performance
{
    /// <summary>
    /// Walks the first count slots of an array in storage order.
    /// </summary>
    public class QueueEnumerator<T> : IEnumerator<T>
    {
        private readonly T[] data;
        private readonly int count;
        private int position = -1;

        public QueueEnumerator(T[] data, int count)
        {
            this.data = data;
            this.count = count;
        }

        public T Current => data[position];
        object IEnumerator.Current => Current;
        public bool MoveNext() { return ++position < count; }
        public void Reset() { position = -1; }
        public void Dispose() { }
    }
}
