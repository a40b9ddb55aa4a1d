/*
 * Hosts a list editor in which each child item shows a list control in itemsList and, while it is
 * selected, its settings control in settingsPanel. Every entry in childItems owns its list
 * control, and GetChildPair maps a clicked control back to its item by reference. The add button
 * asks for a title that is non-empty and unique, has the DemandToAdd callback build the item,
 * raises EventAdd and then calls Add. Save writes each item as an element with type and title
 * attributes. LoadItems rebuilds the list from such elements through
 * EventCreateEmptyChildItemByType.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ValneVio.Xml;

namespace ValneVio.WPF.GUI
{
    public partial class ListWithItemsUC
        : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The handler must set item to a new empty item for the type string read from XML, or to
        /// null to skip that element; LoadItems returns false when no handler is set.
        /// </summary>
        public delegate void DCreateEmptyChildItemByType(
            out ValneVio.WPF.GUI.ListWithItem.Item item,
            string typeStr);
        /// <summary>
        /// The index is the item's position in childItems, or -1 if the item is not in the list.
        /// </summary>
        public delegate void DItemChanged(int index, ValneVio.WPF.GUI.ListWithItem.Item item);
        public delegate void DDelete(int index, ValneVio.WPF.GUI.ListWithItem.Item item);
        public delegate void DAdd(int index, ValneVio.WPF.GUI.ListWithItem.Item item);

        /// <summary>
        /// The add button asks this callback for a new item and passes the current item count,
        /// which is the index the item will get. Setting item to null cancels the add.
        /// </summary>
        public delegate void DDemandToAdd(
            int index,
            out ValneVio.WPF.GUI.ListWithItem.Item item);

        public delegate void DSelect(ValneVio.WPF.GUI.ListWithItem.Item item);

        /// <summary>
        /// These are plain public delegate fields, not events, so assigning one replaces any
        /// handler set before.
        /// </summary>
        public DCreateEmptyChildItemByType EventCreateEmptyChildItemByType;
        public DItemChanged EventItemChanged;
        public DDelete EventDelete;
        public DAdd EventAdd;
        public DDemandToAdd DemandToAdd;
        public DSelect EventSelect;

        #region Дочерние элементы. Начало

        /// <summary>
        /// Items in the order they were added; the index arguments passed to the callbacks are
        /// positions in this list.
        /// </summary>
        private readonly List<ValneVio.WPF.GUI.ListWithItem.Item> childItems = new List<ValneVio.WPF.GUI.ListWithItem.Item>();
        /// <summary>
        /// The item whose settings control is shown, or null when nothing is selected.
        /// </summary>
        private ValneVio.WPF.GUI.ListWithItem.Item selectedItem;

        #endregion Дочерние элементы. Конец

        #region Стиль. Начало

        /// <summary>
        /// Opaque white; unlike the other brushes, changing it through TitleForeground does not
        /// restyle existing items.
        /// </summary>
        private System.Windows.Media.Brush titleForegroundBrush = new System.Windows.Media.SolidColorBrush
        (
            System.Windows.Media.Color.FromArgb
            (
                255,
                255,
                255,
                255
            )
        );

        /// <summary>
        /// The selected fill and the selected border start with the same partly transparent colour
        /// (alpha 206).
        /// </summary>
        private System.Windows.Media.Brush selectedBrush = new System.Windows.Media.SolidColorBrush
        (
            System.Windows.Media.Color.FromArgb
            (
                206,
                240,
                000,
                255
            )
        );

        private System.Windows.Media.Brush selectedBorderBrush = new System.Windows.Media.SolidColorBrush
        (
            System.Windows.Media.Color.FromArgb
            (
                206,
                240,
                000,
                255
            )
        );

        private System.Windows.Media.Brush unSelectedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
        private System.Windows.Media.Brush unSelectedBorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

        #endregion Стиль. Конец

        #region Стиль. Начало

        public string ItemsTitle
        {
            get { return this.itemsTitleBlock.Text; }
            set { this.itemsTitleBlock.Text = value; }
        }

        public string SettingsTitle
        {
            get { return this.settingsTitleBlock.Text; }
            set { this.settingsTitleBlock.Text = value; }
        }

        public System.Windows.Media.Brush TitleForeground
        {
            get { return this.titleForegroundBrush; }
            set { this.titleForegroundBrush = value; }
        }

        /// <summary>
        /// Each brush setter restyles every existing item at once.
        /// </summary>
        public System.Windows.Media.Brush SelectedBorderBrush
        {
            get { return this.selectedBorderBrush; }
            set
            {
                this.selectedBorderBrush = value;
                this.StylesRefresh();
            }
        }

        public System.Windows.Media.Brush UnselectedBorderBrush
        {
            get { return this.unSelectedBorderBrush; }
            set
            {
                this.unSelectedBorderBrush = value;
                this.StylesRefresh();
            }
        }

        public System.Windows.Media.Brush SelectedBrush
        {
            get { return this.selectedBrush; }
            set
            {
                this.selectedBrush = value;
                this.StylesRefresh();
            }
        }

        public System.Windows.Media.Brush UnselectedBrush
        {
            get { return this.unSelectedBrush; }
            set
            {
                this.unSelectedBrush = value;
                this.StylesRefresh();
            }
        }

        /// <summary>
        /// Each item reads the brushes back from this control in its own StylesRefresh; Add makes
        /// the same call for new items.
        /// </summary>
        private void StylesRefresh()
        {
            foreach (var li in this.childItems)
            {
                li.StylesRefresh(this);
            }
        }

        #endregion Стиль. Начало

        #region Открытые методы. Начало

        public ListWithItemsUC()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Deletes from the end, so the index of the last item stays valid on each pass;
        /// EventDelete is not raised here.
        /// </summary>
        public void Clear()
        {
            while (this.childItems.Count > 0)
            {
                this.Delete(this.childItems[this.childItems.Count - 1]);
            }
        }

        /// <summary>
        /// Drops each item's references to its list and settings controls without touching
        /// childItems or itemsList.
        /// </summary>
        public void ClearAllUserControls()
        {
            foreach (var item in this.childItems)
            {
                item.ListItemUC = null;
                item.SettingsUC = null;
            }
        }

        /// <summary>
        /// Styles the item before its control is shown, and hooks Selected and Delete so clicks on
        /// the control reach this list. Add raises no event; AddButton_Click raises EventAdd itself
        /// before calling it.
        /// </summary>
        public void Add(ValneVio.WPF.GUI.ListWithItem.Item item)
        {
            this.childItems.Add(item);
            var uc = item.ListItemUC;
            item.StylesRefresh(this);

            uc.Selected += this.Item_Selected;
            uc.Delete += this.Item_Delete;

            this.itemsList.Items.Add(uc);
        }

        /// <summary>
        /// Removal is by reference; the control is unhooked and removed even if the item was not in
        /// childItems. The selection is always cleared, even when another item was selected.
        /// </summary>
        public void Delete(ValneVio.WPF.GUI.ListWithItem.Item item)
        {
            this.childItems.Remove(item);
            var uc = item.ListItemUC;
            if (uc != null)
            {
                uc.Selected -= this.Item_Selected;
                uc.Delete -= this.Item_Delete;
                this.itemsList.Items.Remove(uc);
            }
            this.Select(null);
        }

        /// <summary>
        /// Sets the selection without raising EventSelect, unlike Item_Selected. Null only empties
        /// the settings panel; a non-null item is marked selected on its list control and its
        /// settings control is shown.
        /// </summary>
        public void Select(ValneVio.WPF.GUI.ListWithItem.Item item)
        {
            this.selectedItem = item;
            this.settingsPanel.Children.Clear();
            if (item == null)
            {
                return;
            }

            item.ListItemUC.IsSelected = true;
            this.settingsPanel.Children.Add(item.SettingsUC);
        }

        #endregion Открытые методы. Конец

        #region Закрытые методы. Начало

        /// <summary>
        /// Reports the item's position, or -1 if it is absent, to EventItemChanged when a handler
        /// is set.
        /// </summary>
        private void ItemChanged(ValneVio.WPF.GUI.ListWithItem.Item item)
        {
            var index = this.childItems.IndexOf(item);
            if (this.EventItemChanged != null)
            {
                this.EventItemChanged(index, item);
            }
        }

        /// <summary>
        /// Handles a list control's Selected event; a sender that belongs to no item leaves nothing
        /// selected and raises nothing.
        /// </summary>
        private void Item_Selected(object sender, RoutedEventArgs e)
        {
            var uc = sender as ValneVio.WPF.GUI.CustomListItem;
            if (uc == null)
            {
                return;
            }

            this.selectedItem = this.GetChildPair(uc);

            this.settingsPanel.Children.Clear();
            if (this.selectedItem == null)
            {
                return;
            }

            this.settingsPanel.Children.Add(this.selectedItem.SettingsUC);

            if (this.EventSelect != null)
            {
                this.EventSelect(this.selectedItem);
            }
        }

        /// <summary>
        /// Removes the item from childItems, clears the selection, then reports the index the item
        /// had. For example, deleting the second of three items reports index 1.
        /// </summary>
        private void Item_Delete(ValneVio.WPF.GUI.CustomListItem uc)
        {
            var li = this.GetChildPair(uc);
            var index = this.childItems.IndexOf(li);
            this.childItems.RemoveAt(index);

            this.Select(null);
            if (this.EventDelete != null)
            {
                this.EventDelete(index, li);
            }
        }

        /// <summary>
        /// Without a DemandToAdd handler the button does nothing.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.DemandToAdd == null)
            {
                return;
            }

            string itemTitle = string.Empty;
            // Loops until the entered title is non-empty and differs from every existing title;
            // itemTitle is passed by ref to receive the text.
            while (true)
            {
                var nw = new ValneVio.WPF.GUI.NameWindow("Название нового элемента");
                var result = nw.ShowDialog(ref itemTitle, this.addButton);
                // Only an explicit false cancels; a null dialog result is treated as confirmed.
                if (result.HasValue && (result.Value == false))
                {
                    return;
                }

                if (itemTitle == string.Empty)
                {
                    System.Windows.MessageBox.Show("Новый элемент должен иметь название!");
                    continue;
                }

                // Titles are compared exactly, so the check is case-sensitive.
                bool titleFree = true;
                foreach (ValneVio.WPF.GUI.ListWithItem.Item item in this.childItems)
                {
                    if (item.Title == itemTitle)
                    {
                        titleFree = false;
                        break;
                    }
                }
                if (titleFree)
                {
                    break;
                }
                
                System.Windows.MessageBox.Show("Элемент с таким именем ("+itemTitle+") уже есть!");
            }

            ValneVio.WPF.GUI.ListWithItem.Item li;

            // DemandToAdd and EventAdd both receive the current count, which is the index the item
            // will have once Add appends it: with 3 items, index 3.
            this.DemandToAdd(this.childItems.Count, out li);
            if (li == null)
            {
                return;
            }

            // The entered title overrides any title the callback set.
            li.Title = itemTitle;

            if (this.EventAdd != null)
            {
                this.EventAdd(this.childItems.Count, li);
            }

            this.Add(li);
        }

        #region Xml. Начало

        /// <summary>
        /// Writes one Item element per child in list order, with type and title as attributes. The
        /// item then adds its own content before the element is appended to parent.
        /// </summary>
        public void Save(
            ValneVio.Xml.XmlSaveFile saveFile,
            System.Xml.XmlElement parent)
        {
            foreach (ValneVio.WPF.GUI.ListWithItem.Item li in this.childItems)
            {
                var itemXml = saveFile.XmlDoc.CreateElement(ValneVio.WPF.GUI.ListWithItem.XmlNames.Item);

                ValneVio.Xml.XmlUtils.AppendAttribute(saveFile.XmlDoc, itemXml, ValneVio.WPF.GUI.ListWithItem.XmlNames.Type, li.Type);
                ValneVio.Xml.XmlUtils.AppendAttribute(saveFile.XmlDoc, itemXml, ValneVio.WPF.GUI.ListWithItem.XmlNames.Title, li.Title);

                li.Save(saveFile, itemXml);
                parent.AppendChild(itemXml);
            }
        }

        /// <summary>
        /// Returns false without touching the list when no factory handler is set. Otherwise it
        /// replaces the current items and returns true. Elements are skipped if they have another
        /// name, lack a type or title, get null from the factory, or fail in Load.
        /// </summary>
        internal bool LoadItems(
            ValneVio.Xml.XmlLoadFile loadFile,
            System.Xml.XmlNode parent)
        {
            // Если обработчик события EventCreateEmptyChildItemByType не
            // определён, то выходим с неудачей.
            if (this.EventCreateEmptyChildItemByType == null)
            {
                return false;
            }

            // Загружаем дочерние объекты.
            this.childItems.Clear();
            this.itemsList.Items.Clear();
            foreach (XmlNode itemXml in parent.ChildNodes)
            {
                if (itemXml.Name != ValneVio.WPF.GUI.ListWithItem.XmlNames.Item)
                {
                    continue;
                }

                ValneVio.WPF.GUI.ListWithItem.Item childItem;

                var typeStr = string.Empty;
                if (!ValneVio.Xml.XmlUtils.TryToLoadString(itemXml, ValneVio.WPF.GUI.ListWithItem.XmlNames.Type, ref typeStr))
                {
                    continue;
                }

                var title = string.Empty;
                if (!ValneVio.Xml.XmlUtils.TryToLoadString(itemXml, ValneVio.WPF.GUI.ListWithItem.XmlNames.Title, ref title))
                {
                    continue;
                }

                this.EventCreateEmptyChildItemByType(out childItem, typeStr);
                if (childItem == null)
                {
                    continue;
                }

                // The title is assigned before Load, so the item's own Load already sees it.
                childItem.Title = title;
                if (childItem.Load(loadFile, itemXml))
                {
                    this.Add(childItem);
                }
            }

            // Выходим с успешным результатом.
            return true;
        }

        #endregion Xml. Конец

        #region Вспомогательные методы. Начало

        /// <summary>
        /// Linear search by reference on the list control; returns null when no item owns uc.
        /// </summary>
        private ValneVio.WPF.GUI.ListWithItem.Item GetChildPair(ValneVio.WPF.GUI.CustomListItem uc)
        {
            foreach (ValneVio.WPF.GUI.ListWithItem.Item li in this.childItems)
            {
                if (ReferenceEquals(li.ListItemUC, uc))
                {
                    return li;
                }
            }
            return null;
        }

        #endregion Вспомогательные методы. Конец

        #endregion Закрытые методы. Конец
    }
}
