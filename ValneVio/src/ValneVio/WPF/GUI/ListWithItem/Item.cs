/*
 * Base type for entries of a ListWithItemsUC: it carries a title, lazily builds its list entry
 * control and its settings control through virtual factory methods, and reports changes through
 * EventSomethingChanged. Subclasses override Type, Save, Load and the two factory methods.
 */
using System;
using System.Windows.Controls;
using ValneVio.Xml;

namespace ValneVio.WPF.GUI.ListWithItem {
    public class Item {

        public delegate void DSomethingChanged(Item item);
        public DSomethingChanged EventSomethingChanged;


        CustomListItem listItemUC = null;
        Control settingsUC = null;
        string title = string.Empty;

        public Item() { }

        public virtual string Type { get { return StringTable.aft(614178585); } }

        public string Title { get { return title; } set { title = value; SomethingChanged(); } }

        public CustomListItem ListItemUC { 
            // Created on first access with the title at that moment; later Title changes do not
            // reach an existing control.
            get { if (listItemUC == null) {listItemUC = new CustomListItem(Title, CreateListItemContentUC(), true, false, false);} return listItemUC; }
            // Only null is accepted, which drops the cached control so the next get builds a new
            // one; other values are ignored.
            set { if (value == null) { listItemUC = null; } }
        }
        public Control SettingsUC { 
            get { if (settingsUC == null) {settingsUC = CreateSettingsUC();} return settingsUC; } 
            set { if (value == null) { settingsUC = null; } }
        }


        public virtual void Save(XmlSaveFile saveFile, System.Xml.XmlElement parent) { }
        public virtual bool Load(XmlLoadFile loadFile, System.Xml.XmlNode parent) { return true; }

        protected virtual Control CreateListItemContentUC() { return null;}
        protected virtual Control CreateSettingsUC() { return null; }



        /// <summary>
        /// Raised by the Title setter, and callable by subclasses for their own changes.
        /// </summary>
        public void SomethingChanged() { if (EventSomethingChanged != null) { EventSomethingChanged(this); } }
        public void StylesRefresh(ListWithItemsUC listUC) {
            // Reading ListItemUC creates the control if needed, so restyling an item also builds
            // it.
            CustomListItem i = ListItemUC;
            i.TitleForeground = listUC.TitleForeground;
            i.UnselectedBorderBrush = listUC.UnselectedBorderBrush;
            i.SelectedBorderBrush = listUC.SelectedBorderBrush;
            i.SelectedBrush = listUC.SelectedBrush;
            i.UnselectedBrush = listUC.UnselectedBrush;
        }
    }
}
