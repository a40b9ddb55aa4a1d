using System;
using System.Collections.Generic;
using System.Collections;

using ValneVio.Mathematics;

namespace ValneVio.Performance
{
    /// <summary>
    /// fixed capacity queue, that can be aliased as an array
    /// </summary>
    public class QueueFixedArray<T> : IEnumerable<T>
    {
        /// <summary>
        /// number of elements in queue
        /// </summary>
        private int count;
        /// <summary>
        /// index of empty element at the end
        /// </summary>
        private int endIndex;
        /// <summary>
        /// data
        /// </summary>
        private T[] data = new T[1000];

        /// <summary>
        /// count
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }
        }

        /// <summary>
        /// maximal number of elements 
        /// </summary>
        public int Capacity
        {
            get
            {
                return this.data.Length;
            }
            set
            {
                // Changing capacity discards every stored element instead of copying them across.
                this.data = new T[value];
                count = 0;
                endIndex = 0;
            }
        }

        /// <summary>
        /// index operator array-like [] operator
        /// </summary>
        public T this[int i]
        {
            get
            {
                if (i >= count)
                {
                    throw new IndexOutOfRangeException();
                }

                // Logical index i counts from the oldest element; the oldest sits count slots
                // before endIndex, wrapped with SafeModulo so a negative difference still lands in
                // range. Example: capacity 5, endIndex 1, count 5 gives oldest at slot 1, so i = 4
                // maps to slot 0.
                int index = MathUtils.SafeModulo(MathUtils.SafeModulo(endIndex - count, data.Length) + i, data.Length);
                return data[index];
            }
        }

        /// <summary>
        /// enumerator interface
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Elements are yielded through the indexer, so the order is oldest first.
            for (int i = 0; i < count; ++i)
            {
                yield return this[i];
            }
        }

        /// <summary>
        /// enumerator implementation
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// clear old data
        /// </summary>
        public void Clear()
        {
            this.data = new T[this.data.Length];
            count = 0;
            endIndex = 0;
        }

        /// <summary>
        /// adds new element at the end (overwrites old first element, if this is last place)
        /// </summary>
        public void Add(T item)
        {
            // Once full, this slot holds the oldest element, so writing here overwrites it and the
            // queue keeps the newest Capacity items.
            this.data[endIndex] = item;
            ++endIndex;
            if (endIndex == this.data.Length)
            {
                endIndex = 0;
            }
            ++count;
            // count is capped at the capacity; from then on every Add replaces the oldest element.
            if (count > this.data.Length)
            {
                count = this.data.Length;
            }
        }
    }
    
}
