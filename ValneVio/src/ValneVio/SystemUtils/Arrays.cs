/*
 * Small static helpers: index range checks, byte-array comparison, a check that every item in a
 * collection compares equal, and a count of how often each item occurs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace ValneVio.SystemUtils
{
	public class Arrays
	{
        public Arrays()
        {
        }

        public static bool IsInArrayRange(int index, int count)
        {
            return (index >= 0) && (index < count);
        }

        public static bool IsInArrayRange(int index, ICollection collection)
        {
            return (index >= 0) && (index < collection.Count);
        }

        public static bool IsInArrayRange(int? index, ICollection collection)
        {
            // A null index is out of range.
            return (index != null) && (index >= 0) && (index < collection.Count);
        }

        public static bool CompareByteArrays(byte[] b1, byte[] b2)
        {
            if (b1.Length != b2.Length)
                return false;

            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i])
                    return false;
            }

            return true;
        }

        public static bool AreAllCollectionItemsEqual<T>(ICollection<T> collection)
            where T : IComparable
        {
            // An empty collection counts as not all equal, while a single item counts as equal.
            if (collection.Count <= 0)
            {
                return false;
            }

            T first = collection.First();
            foreach (T item in collection)
            {
                if (first.CompareTo(item) != 0)
                    return false;
            }

            return true;
        }

        public static Dictionary<T, int> GetItemRateDescending<T>(IEnumerable<T> collection)
            where T : IComparable<T>
        {
            Dictionary<T, int> dictionary = new Dictionary<T, int>();

            // Each distinct item gets its number of occurrences, so {a, b, a} gives a:2, b:1.
            foreach (T item in collection)
            {
                if (dictionary.ContainsKey(item))
                    dictionary[item]++;
                else
                    dictionary.Add(item, 1);
            }

            // The dictionary is rebuilt in descending count order; OrderByDescending is stable, so
            // items with equal counts keep the order in which they were first seen.
            dictionary = dictionary.OrderByDescending(a => a.Value).ToDictionary(a => a.Key, a => a.Value);
            return dictionary;
        }
    }
}
