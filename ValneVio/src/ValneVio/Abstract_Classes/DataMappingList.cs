/*
 * Places DataMapping items at integer start positions inside a fixed range of size slots, and
 * rejects any placement that overlaps another item or runs past the end. map holds
 * position-to-item; sizes remembers each item's MaxSize from when it was added. After every add or
 * remove, each item's MaxSize is capped to the gap up to the next item's start or to the range
 * end, and it is restored to the remembered value when the item leaves. Public mutators work under
 * lock(this), then raise the overridable OnChanged and the Changed delegate; item Changed events
 * are forwarded as ItemChanged.
 */
using System;
using System.Collections.Generic;

namespace ValneVio.Abstract_Classes
{
    public class DataMappingList
    {
        public delegate void DChanged(DataMappingList list);
        public delegate void DItemChanged(DataMapping item);
        public delegate void DItemPositionChanged(int position, DataMapping item);
        /// <summary>
        /// These are public delegate fields, not events, and are null until a caller assigns them,
        /// so every raise checks for null first.
        /// </summary>
        public DChanged Changed;
        public DItemChanged ItemChanged;
        public DItemPositionChanged ItemPositionChanged;

        public DataMappingList(int size)
        {
            this.size = size;
            OnChanged(this);
            if (Changed != null) Changed(this);
        }

        private int size;

        /// <summary>
        /// Maps start position to item; the placement rules keep the covered ranges from
        /// overlapping.
        /// </summary>
        private Dictionary<int, DataMapping> map = new Dictionary<int, DataMapping>();
        /// <summary>
        /// Holds each contained item's MaxSize as it was when added; gap capping never goes above
        /// it, and removal puts it back.
        /// </summary>
        private Dictionary<DataMapping, int> sizes = new Dictionary<DataMapping, int>();

        public int Count { get => map.Count; }
        public int Size { get => size; }

        public IEnumerable<KeyValuePair<int, DataMapping>> Dictionary
        {
            get
            {
                // The lock is taken on the first MoveNext and held until the enumeration finishes
                // or is disposed, so other threads calling locked members wait while a caller
                // iterates.
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> item in map)
                    {
                        yield return item;
                    }
                }
            }
        }
        public IEnumerable<DataMapping> Items
        {
            get
            {
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> item in map)
                    {
                        yield return item.Value;
                    }
                }
            }
        }
        public IEnumerable<int> Positions
        {
            get
            {
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> item in map)
                    {
                        yield return item.Key;
                    }
                }
            }
        }

        public DataMapping this[int pos]
        {
            get
            {
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> item in map)
                    {
                        // Half-open range test: an item at 4 with Size 3 covers 4, 5 and 6, so
                        // this[7] skips it. Returns null when pos falls in no item.
                        if (item.Key <= pos && pos < item.Key + item.Value.Size)
                        {
                            return item.Value;
                        }
                    }
                }
                return null;
            }
            set
            {
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> item in map)
                    {
                        // Replaces only an item that starts exactly at pos; it does not check
                        // sizes or overlap.
                        if (item.Key == pos)
                        {
                            // Moves the event subscription and the remembered size over to the new
                            // item; the MaxSize caps of neighbours are not recomputed, and no
                            // change event is raised.
                            item.Value.Changed -= DataMap_Changed;
                            sizes.Remove(item.Value);
                            value.Changed += DataMap_Changed;
                            sizes[value] = value.MaxSize;
                            map[item.Key] = value;
                            // Returning right after the write ends the enumeration before it can
                            // continue over the modified dictionary.
                            return;
                        }
                    }
                }
            }
        }
        public int this[DataMapping item]
        {
            get
            {
                lock (this)
                {
                    foreach (KeyValuePair<int, DataMapping> i in map)
                    {
                        if (i.Value == item)
                        {
                            return i.Key;
                        }
                    }
                }
                // Also returned for an item not in the list, the same as for an item at position
                // 0; Contains is what tells the two apart.
                return 0;
            }
            set
            {
                SetPos(value, item);
            }
        }

        public bool Add(int pos, DataMapping item)
        {
            bool res = _Add(pos, item);
            OnChanged(this);
            if (Changed != null) Changed(this);
            return res;
        }
        public bool Remove(DataMapping item)
        {
            bool res = _Remove(item);
            OnChanged(this);
            if (Changed != null) Changed(this);
            return res;
        }
        public void Clear()
        {
            lock (this)
            {
                foreach (DataMapping item in map.Values)
                {
                    item.Changed -= DataMap_Changed;
                }
                map.Clear();
                sizes.Clear();
            }
            OnChanged(this);
            if (Changed != null) Changed(this);
        }
        public bool SetPos(int pos, DataMapping item)
        {
            lock (this)
            {
                // Contains runs first because this[item] cannot signal absence.
                if (!Contains(item)) return false;
                int prev = this[item];
                if (prev == pos) return false;
                // Saved before _Remove drops the entry; restoring it on the next line makes _Add
                // record the same remembered size again.
                int oldSize = sizes[item];
                if (!_Remove(item)) return false;
                item.MaxSize = (ushort) oldSize;
                if (!_Add(pos, item))
                {
                    // Puts the item back at its old start, which was just vacated and already
                    // passed the bounds check.
                    _Add(prev, item);
                    return false;
                }
            }

            // _Remove has already raised Changed once inside the lock, before these.
            OnChanged(this);
            if (Changed != null) Changed(this);
            OnItemPositionChanged(pos, item);
            if (ItemPositionChanged != null) ItemPositionChanged(pos, item);
            return true;
        }
        /// <summary>
        /// Overlap test of half-open ranges using each item's Size: an item at 10 with Size 5
        /// occupies 10 to 14, so IsFree(14, 2) is false and IsFree(15, 2) is true. It does not
        /// check against the list's size and takes no lock.
        /// </summary>
        public bool IsFree(int index, int size)
        {
            foreach (KeyValuePair<int, DataMapping> item in map)
            {
                int pos = item.Key;
                int s = item.Value.Size;
                if (pos < index + size && index < pos + s)
                {
                    return false;
                }
            }
            return true;
        }
        public bool Contains(DataMapping item)
        {
            foreach (KeyValuePair<int, DataMapping> i in map)
            {
                if (i.Value == item)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tells whether new_ could take orig's start: the range must end within size and must not
        /// overlap any item other than orig, whose own range is ignored.
        /// </summary>
        public bool CanBeChanged(DataMapping orig, DataMapping new_)
        {
            if (!Contains(orig)) return false;
            int origPos = this[orig];
            if (size < origPos + new_.Size) return false;
            foreach (KeyValuePair<int, DataMapping> item in map)
            {
                if (item.Value != orig && item.Key + item.Value.Size > origPos && origPos + new_.Size > item.Key)
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void OnChanged(DataMappingList list) { }
        protected virtual void OnItemPositionChanged(int position, DataMapping item) { }

        /// <summary>
        /// Forwards an item's change as ItemChanged; the ItemInfo argument is dropped.
        /// </summary>
        private void DataMap_Changed(DataMapping item, DataMapping.ItemInfo ev2)
        {
            if (ItemChanged != null) ItemChanged(item);
        }
        private bool _Add(int pos, DataMapping item)
        {
            lock (this)
            {
                // Rejects, in this order, an item already present, a range ending past size (with
                // 20 slots, pos 18 and Size 3 fails), and any overlap.
                if (Contains(item)) return false;
                if (size < pos + item.Size) return false;

                foreach (KeyValuePair<int, DataMapping> item2 in map)
                {
                    if (item2.Key + item2.Value.Size > pos && pos + item.Size > item2.Key)
                    {
                        // not free
                        return false;
                    }
                }

                item.Changed += DataMap_Changed;
                sizes.Add(item, item.MaxSize);
                map.Add(pos, item);
                // Recomputes every item's MaxSize as the smallest of its remembered size, the
                // distance to the nearest later start and the distance to the end. With size 20,
                // an item at 0 remembered as 8 and an item at 5 remembered as 10, the first gets
                // min(8, 5) = 5 and the second min(10, 15) = 10.
                foreach (KeyValuePair<int, DataMapping> dmi1 in map)
                {
                    int s = int.MaxValue;
                    foreach (KeyValuePair<int, DataMapping> dmi2 in map)
                    {
                        // Starts are unique keys, so >= with a different item acts as a strictly
                        // later start.
                        if (dmi1.Value != dmi2.Value && dmi2.Key >= dmi1.Key && dmi2.Key - dmi1.Key < s)
                        {
                            s = dmi2.Key - dmi1.Key;
                        }
                    }
                    if (this.Size - dmi1.Key < s) s = this.Size - dmi1.Key;
                    dmi1.Value.MaxSize = (ushort) Math.Min(sizes[dmi1.Value], s);
                }
            }
            return true;
        }
        /// <summary>
        /// Does the same capping as the loop in _Add, after a removal, so items before the freed
        /// range regain room up to their remembered size.
        /// </summary>
        private void _Recap()
        {
            foreach (KeyValuePair<int, DataMapping> dmi1 in map)
            {
                int s = this.Size - dmi1.Key;
                foreach (KeyValuePair<int, DataMapping> dmi2 in map)
                {
                    if (dmi2.Key > dmi1.Key && dmi2.Key - dmi1.Key < s) s = dmi2.Key - dmi1.Key;
                }
                dmi1.Value.MaxSize = (ushort) Math.Min(sizes[dmi1.Value], s);
            }
        }
        private bool _Remove(DataMapping item)
        {
            lock (this)
            {
                foreach (KeyValuePair<int, DataMapping> i in map)
                {
                    if (i.Value == item)
                    {
                        item.Changed -= DataMap_Changed;
                        map.Remove(i.Key);
                        // Gives the leaving item its remembered MaxSize back before its entry is
                        // dropped.
                        item.MaxSize = (ushort) sizes[item];
                        sizes.Remove(item);
                        _Recap();
                        OnChanged(this);
                        // Remove and SetPos raise Changed again after this, so one call notifies
                        // more than once.
                        if (Changed != null) Changed(this);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
