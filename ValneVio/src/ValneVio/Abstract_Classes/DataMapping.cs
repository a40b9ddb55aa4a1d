/*
 * Lays out titled items on a row of Size slots, each item covering slots Pos up to Pos + Size, and
 * moves items that no longer fit into a trash list. Methods that add, move or remove items finish
 * with OrderFromSmallestPos, which keeps _items sorted by Pos; GetItemFreeSpace, GetFromTrash and
 * Swap rely on that order. Listeners hear of changes through the Changed delegate and then the
 * virtual OnChanged hook. The item argument is null for layout changes and is the item itself when
 * that item raises its own Changed. Save and Load round-trip everything through XML, each Item as
 * a plugin.
 */
using ValneVio.SystemUtils.Plugins;
using ValneVio.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValneVio.Abstract_Classes
{
    public class DataMapping
    {
        /// <summary>
        /// Default color for items built from titles and by the parameterless Item constructor. It
        /// is shared by all mappings.
        /// </summary>
        private static Color colorForNewItem = Colors.Orange;
        public delegate void DChanged(DataMapping dataMapping, ItemInfo item);
        /// <summary>
        /// Mapping-wide notification. The item argument is null after layout changes and is the
        /// item itself when MyItem_Changed forwards an item's own Changed.
        /// </summary>
        public DChanged Changed = null;
        public delegate void DItemChanged(ItemInfo item);
        public delegate void DItemSelected(ItemInfo item);
        public DItemSelected ItemSelected = null;

        //PROPERTIES 
        protected ushort size = 1;
        protected ushort minSize = 1;
        protected ushort maxSize = 1;

        /// <summary>
        /// Column titles are padded with empty strings up to the maxSize argument as passed, before
        /// it is clamped. Each title becomes a one-slot item that Add places right after the
        /// previous one. With size and maxSize 3 and titles A, B, C, D, the items take slots 0, 1
        /// and 2, and D, which would end at 4, goes straight to the trash. Items are trashed
        /// whatever useTrash says; the flag only decides whether Save writes the trash.
        /// </summary>
        public DataMapping(ushort size, ushort minSize, ushort maxSize, bool useTrash, string[] itemTitles, string[] columnTitles)
        {
            int titleCount = 0;
            if (columnTitles != null)
            {
                foreach (string title in columnTitles)
                {
                    _columnTitles.Add(title);
                }
                titleCount = columnTitles.Length;
            }
            for (int i = titleCount; i < maxSize; i++)
            {
                _columnTitles.Add(string.Empty);
            }

            this.size = size;
            // size itself is not clamped into this range here; only the Size setter clamps it.
            this.minSize = minSize < 1 ? (ushort)1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            _useTrash = useTrash;

            int index = 0;
            foreach (string title in itemTitles)
            {
                // Index counts titles in order, including titles whose items end up in the trash.
                Add(new Item() { Title = title, Size = 1, Index = index++, Color = colorForNewItem });
            }
            OrderFromSmallestPos();
        }

        /// <summary>
        /// Uses the caller's Item objects themselves, not copies. Each item's Size is raised to at
        /// least 1 and Index is set to its array position. Add then recomputes Pos from the items
        /// already placed, subscribes to the item's Changed, and may move the item to the trash.
        /// </summary>
        public DataMapping(ushort size, ushort minSize, ushort maxSize, bool useTrash, Item[] items, string[] columnTitles)
        {
            int titleCount = 0;
            if (columnTitles != null)
            {
                foreach (string title in columnTitles)
                {
                    _columnTitles.Add(title);
                }
                titleCount = columnTitles.Length;
            }
            for (int i = titleCount; i < maxSize; i++)
            {
                _columnTitles.Add(string.Empty);
            }

            this.size = size;
            this.minSize = minSize < 1 ? (ushort)1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            _useTrash = useTrash;

            ushort pos = 0;
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i].Size < 1) items[i].Size = 1;
                items[i].Pos = pos;
                items[i].Index = i;
                pos += items[i].Size;
            }
            foreach (Item item in items)
            {
                Add(item);
            }
            OrderFromSmallestPos();
        }

        /// <summary>
        /// Wraps each ItemInfo in a new Item, which also copies the UserControl reference, then
        /// lays the items out as the Item[] constructor does.
        /// </summary>
        public DataMapping(ushort size, ushort minSize, ushort maxSize, bool useTrash, ItemInfo[] items, string[] columnTitles)
        {
            int titleCount = 0;
            if (columnTitles != null)
            {
                foreach (string title in columnTitles)
                {
                    _columnTitles.Add(title);
                }
                titleCount = columnTitles.Length;
            }
            for (int i = titleCount; i < maxSize; i++)
            {
                _columnTitles.Add(string.Empty);
            }

            this.size = size;
            this.minSize = minSize < 1 ? (ushort)1 : minSize;
            this.maxSize = maxSize < minSize ? minSize : maxSize;
            _useTrash = useTrash;

            ushort pos = 0;
            for (int i = 0; i < items.Length; i++)
            {
                Item item = new Item(items[i]);
                if (item.Size < 1) item.Size = 1;
                item.Pos = pos;
                item.Index = i;
                pos += item.Size;
                Add(item);
            }
            OrderFromSmallestPos();
        }

        public ushort Size
        {
            get { return size; }
            set
            {
                // The value is clamped into minSize..maxSize, then every item ending past it moves
                // to the trash. With Size 5 and an item at Pos 2 with Size 2 (ending at 4),
                // setting Size to 3 trashes it, while setting 4 keeps it. Listeners are notified
                // even when nothing changed.
                ushort v = value;
                if (v < minSize) v = minSize;
                if (maxSize < v) v = maxSize;

                // Items to move are collected first, because removing from _items inside its own
                // foreach would throw.
                List<ItemInfo> items = new List<ItemInfo>();
                foreach (Item item in _items)
                {
                    if (v < item.Pos + item.Size)
                    {
                        items.Add(item as ItemInfo);
                    }
                }
                foreach (ItemInfo item in items)
                {
                    _items.Remove(item as Item);
                    _trash.Add(item as Item);
                }
                
                this.size = v;
                OrderFromSmallestPos();

                if (Changed != null) Changed(this, null);
                OnChanged(null);
            }
        }

        public ushort MinSize
        {
            get
            { return minSize; }
        }

        public ushort MaxSize
        {
            get { return maxSize; }
            set
            {
                // A value at or below minSize + 1 becomes minSize + 1. A MaxSize below the current
                // Size goes through the Size setter, which trashes items past the new end.
                // ColumnTitles is not padded here; SetTitle grows it on demand.
                if (value <= minSize + 1) value = (ushort)(minSize + 1);
                maxSize = value;
                if (maxSize < size) Size = maxSize;
            }
        }

        /// <summary>
        /// Kept sorted by Pos. OrderFromSmallestPos replaces this list object, so a list obtained
        /// earlier from Items stops tracking the mapping after any reorder.
        /// </summary>
        private List<Item> _items = new List<Item>();
        /// <summary>
        /// Items that didn't fit or were trashed, in the order they arrived. They keep their
        /// Changed subscription.
        /// </summary>
        private List<Item> _trash = new List<Item>();
        /// <summary>
        /// One entry per column. The constructors and SetTitle pad it with empty strings.
        /// </summary>
        private List<string> _columnTitles = new List<string>();
        public List<string> ColumnTitles { get { return _columnTitles; } }
        public List<Item> Items { get { return _items; } }

        private bool _useTrash;
        public bool UseTrash { get { return _useTrash; } }

        /// <summary>
        /// View of an item for the GUI. Pos and Size are read-only here, so layout changes go
        /// through DataMapping methods such as Swap, SetItemPosSize and InsertToTrash.
        /// </summary>
        public interface ItemInfo
        {
            string Title { get; set; }
            int Index { get; set; }
            Color Color { get; set; }
            ushort Pos { get; }
            ushort Size { get; }
            UserControl UserControl { get; set; }
            bool Compare(ItemInfo item);
        }

        /// <summary>
        /// Builds a new list on each access, in Pos order.
        /// </summary>
        public List<ItemInfo> GUIItems
        {
            get
            {
                List<ItemInfo> guiItems = new List<ItemInfo>();
                foreach (Item i in _items)
                {
                    guiItems.Add(i as ItemInfo);
                }
                return guiItems;
            }
        }

        public List<ItemInfo> Trash
        {
            get
            {
                List<ItemInfo> guiItems = new List<ItemInfo>();
                foreach (Item i in _trash)
                {
                    guiItems.Add(i as ItemInfo);
                }
                return guiItems;
            }
        }

        /// <summary>
        /// Returns true only when both mappings hold the same number of items and each pair, in
        /// order, matches on Pos, Size, Title, Index and Color. Trash, the mapping sizes and the
        /// column titles are not compared.
        /// </summary>
        public bool Compare(DataMapping dataMapping)
        {
            if (GUIItems.Count != dataMapping.GUIItems.Count)
                return false;
            for (int i = 0; i < GUIItems.Count; i++)
            {
                if (!GUIItems[i].Compare(dataMapping.GUIItems[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Copies another mapping's state into this one. The old items are unsubscribed first; a
        /// new DItemChanged instance removes the earlier one because delegates with the same target
        /// and method are equal. The incoming items and trash are cloned, which drops their
        /// UserControl, and then subscribed, so the source keeps its own objects.
        /// </summary>
        public virtual void Set(DataMapping mapping)
        {
            size = mapping.size;
            minSize = mapping.minSize;
            maxSize = mapping.maxSize;
            _useTrash = mapping._useTrash;

            foreach (Item item in _items)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }

            _items.Clear();
            foreach (Item item in mapping._items)
            {
                Item myItem = item.Clone();
                myItem.Changed += new DItemChanged(MyItem_Changed);
                _items.Add(myItem);
            }

            foreach (Item item in _trash)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }

            _trash.Clear();
            foreach (Item item in mapping._trash)
            {
                Item myItem = item.Clone();
                myItem.Changed += new DItemChanged(MyItem_Changed);
                _trash.Add(myItem);
            }

            _columnTitles.Clear();
            foreach (string title in mapping._columnTitles)
            {
                _columnTitles.Add(title);
            }

            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        /// <summary>
        /// Items are discarded, not moved to the trash, and Size is left unchanged.
        /// </summary>
        public void ClearItems()
        {
            foreach (Item item in _items)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }

            _items.Clear();
            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        public void ClearTrash()
        {
            foreach (Item item in _trash)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }

            _trash.Clear();
            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        /// <summary>
        /// The item is removed from _items if present. RefreshSizeAndItemsPos then compacts the
        /// rest leftward and recomputes Size through the Size setter, which notifies listeners once
        /// before the notification below.
        /// </summary>
        public void InsertToTrash(Item item)
        {
            //if it's in trash already
            if (_trash.Contains(item))
                return;

            _items.Remove(item);
            _trash.Add(item);
            RefreshSizeAndItemsPos();

            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        /// <summary>
        /// Appends the item after the last item, which has the highest Pos because _items is
        /// sorted, and sets Size to exactly the item's new end. A mapping of Size 10 whose last
        /// item ends at 3 therefore shrinks to 4 when a one-slot item comes back. If the end passes
        /// maxSize, the clamp can trash items, including this one. Both paths return false.
        /// </summary>
        public bool GetFromTrash(Item item)
        {
            if (_items.Contains(item))
                return false;

            if (_items.Count != 0)
            {
                Item last = _items[_items.Count - 1];
                _items.Add(item);
                _trash.Remove(item);
                item.Pos = (ushort)(last.Pos + last.Size);
                Size = (ushort)(item.Pos + item.Size);
            }
            else
            {
                // it's first item in mapping
                _items.Add(item);
                _trash.Remove(item);
                item.Pos = 0;
                Size = (ushort)(item.Pos + item.Size);
            }

            OrderFromSmallestPos();

            return false;
        }

        /// <summary>
        /// It returns the item at the stated position
        /// </summary>
        public string GetItem(ushort pos)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Pos <= pos && pos < _items[i].Pos + _items[i].Size)
                {
                    return _items[i].Title;
                }
            }
            return null;
        }

        public virtual void OnSelectItem(ItemInfo item)
        {
            if (ItemSelected != null)
                ItemSelected(item);
        }

        /// <summary>
        /// Exchanges the two start positions, then shifts items so none overlap. Example: A at 0
        /// with Size 1 and B at 1 with Size 3 first become B at 0 and A at 1. B starts first and is
        /// larger, so A moves right by 2 to 3, giving B on 0-3 and A on 3-4. The same item twice,
        /// or anything that isn't an Item, is ignored.
        /// </summary>
        public void Swap(ItemInfo guiItem1, ItemInfo guiItem2)
        {
            if (guiItem1 == guiItem2)
                return;

            Item item1 = guiItem1 as Item;
            Item item2 = guiItem2 as Item;
            if (item1 == null || item2 == null)
                return;

            //swap start positions
            ushort pos = item1.Pos;
            item1.Pos = item2.Pos;
            item2.Pos = pos;

            // From here on, item1 is the item that now starts first.
            if (item2.Pos < item1.Pos)
            {
                Item tempItem = item1;
                item1 = item2;
                item2 = tempItem;
            }

            OrderFromSmallestPos();

            //recalculate end position item
            if (item1.Size < item2.Size)
            {
                // The earlier item is smaller, so the later one moves left by the difference. The
                // backward pass then pulls earlier items left until none ends past the start of
                // the next.
                item2.Pos -= (ushort)(item2.Size - item1.Size);

                int endPos = _items[_items.Count - 1].Pos;
                for (int i = _items.Count - 2; 0 <= i; i--)
                {
                    Item item = _items[i];
                    if (item.Pos + item.Size <= endPos)
                    {
                        endPos = item.Pos;
                        continue;
                    }
                    int delta = item.Pos + item.Size - endPos;
                    item.Pos -= (ushort)(delta);
                    endPos = item.Pos;
                }
            }
            else if (item2.Size < item1.Size)
            {
                item2.Pos += (ushort)(item1.Size - item2.Size);

                // startPos is the end of the previous item. Each item starting before it is moved
                // to it, which pushes later overlapping items right.
                ushort startPos = (ushort)(_items[0].Pos + _items[0].Size);
                for (int i = 1; i < _items.Count; i++)
                {
                    Item item = _items[i];
                    if (startPos <= item.Pos)
                    {
                        startPos = (ushort)(item.Pos + item.Size);
                        continue;
                    }
                    item.Pos = startPos;
                    startPos = (ushort)(item.Pos + item.Size);
                }
            }

            OrderFromSmallestPos();

            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        /// <summary>
        /// This base version always returns null.
        /// </summary>
        public virtual object Convert(object input)
        {
            return null;
        }

        /// <summary>
        /// For the existing item it return pos and size (if the item exists), otherwise set pos = -1;
        /// </summary>
        public void GetItemPosSize(string item, out int pos, out int size)
        {
            pos = -1;
            size = 0;

            // Looks up by title in _items only and takes the first match, so a trashed item
            // reports pos -1.
            int index = GetItemIndex(item);
            if (index == -1)
            {
                return;
            }

            pos = _items[index].Pos;
            size = _items[index].Size;
        }

        /// <summary>
        /// return false if it goes beyond the frames or if another item already takes this space
        /// </summary>
        /// <returns></returns>
        public bool SetItemPosSize(string item, int pos, int size)
        {
            int index = GetItemIndex(item);
            if (index == -1)
            {
                return false;
            }

            int fromPos, freeSize;
            // The free window is measured at the new pos with this item excluded, so the item may
            // overlap its old place. The move succeeds only if pos to pos + size lies inside the
            // window. When pos falls inside another item, freeSize is 0 and any positive size
            // fails. Size, minSize and maxSize are not consulted beyond the window.
            GetItemFreeSpace(_items[index], out fromPos, out freeSize, pos);
            if (pos < fromPos || fromPos + freeSize < pos + size)
                return false;

            _items[index].Pos = (ushort)pos;
            _items[index].Size = (ushort)size;
            OrderFromSmallestPos();

            if (Changed != null) Changed(this, null);
            OnChanged(null);

            return true;
        }

        public bool Containts(string item)
        {
            return GetItemIndex(item) != -1;
        }

        /// <summary>
        /// Places the new item right after the furthest item end, so earlier gaps are never filled.
        /// With items ending at 3, a new item starts at 3. If it then ends past Size, InsertToTrash
        /// moves it to the trash, so listeners may be notified more than once. Add returns true
        /// even then.
        /// </summary>
        public bool Add(Item newItem)
        {
            ushort pos = 0;

            foreach (Item item in _items)
            {
                if (pos < (item.Pos + item.Size))
                {
                    pos = (ushort)(item.Pos + item.Size);
                }
            }

            newItem.Pos = pos;
            newItem.Changed += new DItemChanged(MyItem_Changed);
            _items.Add(newItem);

            if (size < (newItem.Pos + newItem.Size))
            {
                InsertToTrash(_items[_items.Count - 1]);
            }

            OrderFromSmallestPos();

            if (Changed != null) Changed(this, null);
            OnChanged(null);

            return true;
        }

        /// <summary>
        /// Grows the list with empty strings until index exists. SetTitle(4, ...) on a list of 2
        /// adds three entries, then sets the last.
        /// </summary>
        public void SetTitle(int index, string title)
        {
            for (int i = _columnTitles.Count; i <= index; i++)
            {
                _columnTitles.Add(string.Empty);
            }
            _columnTitles[index] = title;
        }

        /// <summary>
        /// Removes the first item with that title outright, without trashing it, changing Size or
        /// moving the other items.
        /// </summary>
        public void Remove(string dataItem)
        {
            int index = GetItemIndex(dataItem);
            if (index == -1)
                return;
            _items[index].Changed -= new DItemChanged(MyItem_Changed);
            _items.RemoveAt(index);

            OrderFromSmallestPos();

            if (Changed != null) Changed(this, null);
            OnChanged(null);
        }

        /// <summary>
        /// Called after the Changed delegate with the same item argument. Empty here.
        /// </summary>
        protected virtual void OnChanged(ItemInfo item)
        {

        }

        /// <summary>
        /// Compacts items toward slot 0 in Pos order. Then Size becomes the last item's end clamped
        /// into minSize..maxSize, or minSize when there are no items. For each item, p walks down
        /// from its Pos to 0; at every p not inside another item, the item moves to the start of
        /// the free window if it is smaller than the window. Example: with Size 4 and a single item
        /// at Pos 2 and Size 1, the window from 0 spans 4 slots, so the item moves to 0 and Size
        /// becomes 1, or minSize if that is larger.
        /// </summary>
        protected void RefreshSizeAndItemsPos()
        {
            OrderFromSmallestPos();

            //Сдвиг влево
            for (int i = 0; i < _items.Count; i++)
            {
                Item item = _items[i];
                for (int p = item.Pos; 0 <= p; p--)
                {
                    int fromPos, freeSize;
                    if (!GetItemFreeSpace(item, out fromPos, out freeSize, p))
                    {
                        continue;
                    }

                    // The comparison is strict, so an item exactly as large as its window stays
                    // where it is.
                    if (item.Size < freeSize)
                    {
                        item.Pos = (ushort)fromPos;
                    }
                }
            }

            if (0 < _items.Count)
            {
                Item lastItem = _items[_items.Count - 1];
                if (lastItem.Pos + lastItem.Size < minSize)
                {
                    Size = minSize;
                }
                else if (maxSize < lastItem.Pos + lastItem.Size)
                {
                    Size = maxSize;
                }
                else
                {
                    Size = (ushort)(lastItem.Pos + lastItem.Size);
                }
            }
            else
            {
                Size = minSize;
            }

            OrderFromSmallestPos();
        }

        /// <summary>
        /// return false in case if there is no free space from position p up to end
        /// </summary>
        private bool GetItemFreeSpace(Item item, out int fromPos, out int freeSize, int p)
        {
            fromPos = 0;
            freeSize = size;

            foreach (Item i in _items)
            {
                if (i == item)
                    continue;

                if (i.Pos <= p && p < i.Pos + i.Size)
                {
                    freeSize = 0;
                    return false;
                }

                if (i.Pos <= p && fromPos < i.Pos + i.Size)
                {
                    int delta = i.Pos + i.Size - fromPos;
                    fromPos = fromPos + delta;
                    freeSize = freeSize - delta;
                }

                if (p <= i.Pos && i.Pos < fromPos + freeSize)
                {
                    int delta = fromPos + freeSize - i.Pos;
                    freeSize = freeSize - delta;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes Size, MinSize, MaxSize and UseTrash, then an Items element with each item saved
        /// as a plugin. The Trash element is written only when UseTrash is set, and the column
        /// titles come last. Load reads the same element names.
        /// </summary>
        public virtual void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
        {
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.Size, size.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.MinSize, minSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.MaxSize, maxSize.ToString());
            XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.UseTrash, _useTrash.ToString());

            System.Xml.XmlElement itemsNode = saveFile.XmlDoc.CreateElement(DataMappingXML.Items);
            foreach (Item item in _items)
            {
                PluginUtils.SavePlugin(DataMappingXML.Item, item, saveFile, itemsNode);
            }
            parent.AppendChild(itemsNode);

            if (UseTrash)
            {
                System.Xml.XmlElement trashNode = saveFile.XmlDoc.CreateElement(DataMappingXML.Trash);
                foreach (Item item in _trash)
                {
                    PluginUtils.SavePlugin(DataMappingXML.Item, item, saveFile, trashNode);
                }
                parent.AppendChild(trashNode);
            }

            System.Xml.XmlElement result = saveFile.XmlDoc.CreateElement(DataMappingXML.ColumnTitles);
            foreach (string title in _columnTitles)
            {
                XmlUtils.AppendElement(saveFile.XmlDoc, result, DataMappingXML.ItemTitle, title);
            }
            parent.AppendChild(result);
        }

        /// <summary>
        /// Unsubscribes and clears both lists, then checks every child node of parent against each
        /// element. result counts each scalar value read and each Items element; Trash and
        /// ColumnTitles are not counted, and true needs at least five counts. A failed item returns
        /// false at once, leaving only the items read so far. No Changed notification is raised.
        /// </summary>
        public virtual bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
        {
            foreach (Item item in _items)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }
            foreach (Item item in _trash)
            {
                item.Changed -= new DItemChanged(MyItem_Changed);
            }

            _items.Clear();
            _trash.Clear();

            int result = 0;
            foreach (System.Xml.XmlNode node in parent.ChildNodes)
            {
                //USE TRASH
                bool useTrash = false;
                if (XmlUtils.TryToLoadBool(node, DataMappingXML.UseTrash, ref useTrash))
                {
                    _useTrash = useTrash;
                    result++;
                }

                //SIZE
                ushort size = 1;
                if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.Size, 1, 65535, ref size))
                {
                    this.size = size;
                    result++;
                }

                //MIN SIZE
                ushort minSize = 1;
                if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.MinSize, 1, 65535, ref minSize))
                {
                    this.minSize = minSize;
                    result++;
                }

                //MAX SIZE
                ushort maxSize = 1;
                if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.MaxSize, 1, 65535, ref maxSize))
                {
                    this.maxSize = maxSize;
                    result++;
                }

                //ITEMS
                if (node.Name == DataMappingXML.Items)
                {
                    foreach (System.Xml.XmlNode itemNode in node.ChildNodes)
                    {
                        IPlugin loadedPlugin = null;
                        if (PluginUtils.TryToLoadPlugin(DataMappingXML.Item, loadFile, itemNode, typeof(Item), System.Reflection.Assembly.GetExecutingAssembly(), out loadedPlugin))
                        {
                            Item item = loadedPlugin as Item;
                            item.Changed += new DItemChanged(MyItem_Changed);
                            _items.Add(item);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    result++;
                }

                //TRASH
                if (node.Name == DataMappingXML.Trash)
                {
                    foreach (System.Xml.XmlNode itemNode in node.ChildNodes)
                    {
                        IPlugin loadedPlugin = null;
                        if (PluginUtils.TryToLoadPlugin(DataMappingXML.Item, loadFile, itemNode, typeof(Item), System.Reflection.Assembly.GetExecutingAssembly(), out loadedPlugin))
                        {
                            Item item = loadedPlugin as Item;
                            item.Changed += new DItemChanged(MyItem_Changed);
                            _trash.Add(item);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                //COLUMN TITLES
                if (node.Name == DataMappingXML.ColumnTitles)
                {
                    // Titles are replaced only when a ColumnTitles element is present; otherwise
                    // the current titles stay.
                    _columnTitles.Clear();
                    foreach (System.Xml.XmlNode titleNode in node.ChildNodes)
                    {
                        _columnTitles.Add(titleNode.InnerText);
                    }
                }
            }

            OrderFromSmallestPos();
            return 5 <= result;
        }

        /// <summary>
        /// Forwards an item's own Changed to listeners with that item as the argument. Trashed
        /// items stay subscribed and are forwarded too.
        /// </summary>
        private void MyItem_Changed(ItemInfo item)
        {
            if (Changed != null) Changed(this, item);
            OnChanged(item);
        }

        /// <summary>
        /// Selection sort into a new list. Each round picks the not-yet-taken item with the
        /// smallest Pos; on equal Pos the item earlier in the current order wins, so ties keep
        /// their order. The _items reference is then replaced with the new list.
        /// </summary>
        protected void OrderFromSmallestPos()
        {
            List<Item> result = new List<Item>();
            while (result.Count != _items.Count)
            {
                Item temp = null;
                foreach (Item item in _items)
                {
                    if (result.Contains(item))
                        continue;
                    if (temp == null)
                    {
                        temp = item;
                        continue;
                    }
                    if (item.Pos < temp.Pos)
                    {
                        temp = item;
                        continue;
                    }
                }
                result.Add(temp);
            }

            _items = result;
        }

        /// <summary>
        /// Exact, case-sensitive title match against _items only. The first match wins, and -1
        /// means none.
        /// </summary>
        private int GetItemIndex(string item)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Title == item)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Mutable item that serves both as a layout entry and as a save-file plugin. Setting Pos
        /// or Size directly neither raises Changed nor reorders the mapping; the DataMapping
        /// methods that move items do both themselves.
        /// </summary>
        public class Item : ItemInfo, IPlugin
        {
            private ushort pos;
            private ushort size;
            private string title;
            private int index;
            private Color color;
            public DItemChanged Changed;
            private UserControl guiElement;

            public Item()
            {
                title = string.Empty;
                index = 0;
                pos = 0;
                size = 1;
                color = colorForNewItem;
            }

            /// <summary>
            /// Copies every ItemInfo value, including the UserControl reference, whereas Clone
            /// leaves it null. Changed starts empty.
            /// </summary>
            public Item(ItemInfo itemInfo)
            {
                pos = itemInfo.Pos;
                size = itemInfo.Size;
                index = itemInfo.Index;
                title = itemInfo.Title;
                color = itemInfo.Color;
                guiElement = itemInfo.UserControl;
            }

            public virtual string TypeName
            {
                get
                {
                    return DataMappingXML.Item;
                }
            }

            public ushort Pos
            {
                get { return pos; }
                set
                {
                    pos = value;
                }
            }

            public ushort Size
            {
                get { return size; }
                set
                {
                    size = value;
                }
            }

            public string Title
            {
                get { return title; }
                set { title = value; }
            }

            public int Index
            {
                get
                {
                    return index;
                }
                set
                {
                    index = value;
                }
            }

            public Color Color
            {
                get { return color; }
                set { color = value; }
            }

            public UserControl UserControl
            {
                get { return guiElement; }
                set { guiElement = value; }
            }

            public bool Compare(ItemInfo item)
            {
                return pos == item.Pos && size == item.Size && title == item.Title && index == item.Index && color == item.Color;
            }

            /// <summary>
            /// The copy has no Changed subscribers and no UserControl; Set subscribes its clones
            /// itself.
            /// </summary>
            public virtual Item Clone()
            {
                return new Item()
                {
                    pos = this.pos,
                    size = this.size,
                    index = this.index,
                    title = this.title,
                    color = this.color,
                    guiElement = null,
                };
            }

            public virtual void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent)
            {
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.ItemPos, Pos.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.Size, Size.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.ItemTitle, Title.ToString());
                XmlUtils.AppendElement(saveFile.XmlDoc, parent, DataMappingXML.ItemIndex, this.Index.ToString());
                XmlUtils.SaveWPFColor(saveFile.XmlDoc, parent, DataMappingXML.ItemColor, Color);
            }

            /// <summary>
            /// Fields start at values that fail the final check (Size 0, empty Title, Transparent
            /// color). A node missing the size, title or color element, or one storing a
            /// transparent color, therefore loads as false. Pos and Index are optional and stay 0.
            /// </summary>
            public virtual bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent)
            {
                Pos = 0;
                Size = 0;
                Title = string.Empty;
                Index = 0;
                Color = Colors.Transparent;

                foreach (System.Xml.XmlNode node in parent.ChildNodes)
                {
                    //POS
                    ushort pos = 1;
                    if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.ItemPos, 0, 65535, ref pos))
                    {
                        Pos = pos;
                    }

                    //SIZE
                    ushort size = 1;
                    if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.Size, 1, 65535, ref size))
                    {
                        Size = size;
                    }

                    //TITLE
                    string title = string.Empty;
                    if (XmlUtils.TryToLoadString(node, DataMappingXML.ItemTitle, ref title))
                    {
                        Title = title;
                    }

                    //INDEX
                    ushort index = 0;
                    if (XmlUtils.TryToLoadUInt16(node, DataMappingXML.ItemIndex, 0, 65535, ref index))
                    {
                        Index = index;
                    }

                    //COLOR
                    Color color = new Color();
                    if (XmlUtils.TryToLoadWPFColor(node, DataMappingXML.ItemColor, ref color))
                    {
                        Color = color;
                    }
                }

                if (Pos < 0 || Size <= 0 || Title == string.Empty || Color == Colors.Transparent)
                    return false;

                return true;
            }
        }
    }
}
