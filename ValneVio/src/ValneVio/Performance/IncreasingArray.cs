/*
 * Growable array that appends into a backing array and enlarges it on demand. Items exposes that
 * backing array, which is usually longer than Count, so only its first Count entries are
 * meaningful.
 */
using System;

namespace ValneVio.Performance
{
    public class IncreasingArray<T>
    {
        int increasingSize = 100;
        public const int DefaultIncreaseSize = 100;
        T[] items = new T[100];
        int count;

        public IncreasingArray() : this(0) { }
        /// <summary>
        /// Zero keeps the 100-slot default array; any other size replaces it.
        /// </summary>
        public IncreasingArray(int initialSize = 0)
        {
            if (initialSize == 0)
                return;
            items = new T[initialSize];
        }

        public int IncreasingSize { get => increasingSize; set => increasingSize = value; }
        public T[] Items { get => items; set => items = value; }
        /// <summary>
        /// Needs Count greater than 0.
        /// </summary>
        public T LastItem { get => items[count - 1]; set => items[count - 1] = value; }
        public int Count { get => count; }

        /// <summary>
        /// Only the count is reset; old items stay in the backing array until they are overwritten.
        /// </summary>
        public void Clear()
        {
            count = 0;
        }

        /// <summary>
        /// A full array grows by IncreasingSize: with the default, the 101st item enlarges 100
        /// slots to 200.
        /// </summary>
        public void Add(T newItem)
        {
            if(items.Length == count)
            {
                IncreaseMaxSizeTo(items.Length + increasingSize);
            }
            items[count++] = newItem;
        }

        public T[] ToArray()
        {
            int num = count;
            T[] arr = new T[num];
            Array.Copy(items, 0, arr, 0, num);
            return arr;
        }

        /// <summary>
        /// When the items do not fit, the array grows to exactly the combined count, with no spare
        /// slots.
        /// </summary>
        public void Append(IncreasingArray<T> ia2)
        {
            IncreaseMaxSizeTo(count + ia2.count);
            Array.Copy(ia2.items, 0, items, count, ia2.count);
            count += ia2.count;
        }

        public void Append(T[] array)
        {
            IncreaseMaxSizeTo(count + array.Length);
            Array.Copy(array, 0, items, count, array.Length);
            count += array.Length;
        }

        /// <summary>
        /// Never shrinks, and only the first Count items are copied into the new array.
        /// </summary>
        public void IncreaseMaxSizeTo(int newMaxSize)
        {
            if (newMaxSize <= items.Length)
                return;
            var newItems = new T[newMaxSize];
            Array.Copy(items, 0, newItems, 0, count);
            items = newItems;
        }
    }
}
