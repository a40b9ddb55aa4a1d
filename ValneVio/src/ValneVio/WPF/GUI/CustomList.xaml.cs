/*
 * Hosts CustomListItem entries in either a stack panel or a wrap panel, with only the visible one
 * in use. IsWrap moves every item between the two panels, and Items, selection and counting all
 * read the active panel. Selection lives in each item's IsSelected flag. A preview left-button
 * handler turns presses into selection, clearing, double-click notification, item-level handling
 * or a drag-and-drop of the item or its child. An optional DropData handler can supply the drag
 * data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.SystemUtils;

namespace ValneVio.WPF.GUI
{
    public partial class CustomList : UserControl
    {
        /// <summary>
        /// Backing delegates for the DropData and DoubleClick events; the mouse handler invokes
        /// them directly after a null check.
        /// </summary>
        private DDropData dropDataEvent;
        private DDoubleClick doubleClickEvent;
        private bool isSelectable = true;
        
        public MiscSystemUtils.DVoid UnselectAllEvent;
        
        public event DDropData DropData
        {
            add { dropDataEvent += value; }
            remove { dropDataEvent -= value; }
        }
        
        public event DDoubleClick DoubleClick
        {
            add { doubleClickEvent += value; }
            remove { doubleClickEvent -= value; }
        }
        
        public CustomList()
        {
            InitializeComponent();
            Padding = new Thickness(0);
            Background = Brushes.Transparent;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            UseLayoutRounding = false;
            AllowDrop = true;
            Margin = new Thickness(0);
            BorderBrush = Brushes.Transparent;
            PreviewMouseLeftButtonDown += CustomList_PreviewMouseDown;
        }
        
        public bool IsWrap
        {
            // The wrap panel's visibility decides which panel is active, and Items always points
            // at that panel.
            get { return wrapPanel.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    if (IsWrap == true) return;
                    wrapPanel.Children.Clear();
                    // Children are moved one at a time from index 0, which keeps their order. Each
                    // is removed before being added, because a WPF element can have only one
                    // parent.
                    while (0 < stackPanel.Children.Count)
                    {
                        System.Windows.UIElement item = stackPanel.Children[0];
                        stackPanel.Children.Remove(item);
                        wrapPanel.Children.Add(item);
                    }
                    stackPanel.Children.Clear();
                    wrapPanel.Visibility = Visibility.Visible;
                    stackPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (IsWrap == false) return;
                    stackPanel.Children.Clear();
                    while (0 < wrapPanel.Children.Count)
                    {
                        System.Windows.UIElement item = wrapPanel.Children[0];
                        wrapPanel.Children.Remove(item);
                        stackPanel.Children.Add(item);
                    }
                    wrapPanel.Children.Clear();
                    wrapPanel.Visibility = Visibility.Collapsed;
                    stackPanel.Visibility = Visibility.Visible;
                }
            }
        }
        
        public bool IsSelectable { set { isSelectable = value; } get { return isSelectable; } }
        /// <summary>
        /// Members that read Items cast each child to CustomListItem with as. Any other child type
        /// yields null, and the member access that follows throws.
        /// </summary>
        public UIElementCollection Items { get { return InnerPanel().Children; } }
        
        public List<Control> ChildItems
        {
            get
            {
                var list = new List<Control>();
                foreach (var item in Items)
                {
                    list.Add((item as CustomListItem).Child);
                }
                return list;
            }
        }
        
        public ScrollViewer ScrollViewer { get { return scrollViewer; } }
        
        public CustomListItem SelectedItem
        {
            get
            {
                // Returns the first selected item found, or null when none is.
                foreach (var item in Items)
                {
                    if ((item as CustomListItem).IsSelected == true)
                        return (item as CustomListItem);
                }
                return null;
            }
            set
            {
                // Clears every selection before marking value; null just clears. Unlike
                // UnselectAll, this raises no UnselectAllEvent.
                foreach (var item in Items)
                {
                    if ((item as CustomListItem).IsSelected == true)
                        (item as CustomListItem).IsSelected = false;
                }
                if (value != null) value.IsSelected = true;
            }
        }
        
        public int SelectedIndex
        {
            get
            {
                var item = SelectedItem;
                if (item == null) return -1;
                return Items.IndexOf(item);
            }
            set
            {
                // Always unselects and raises UnselectAllEvent first. An index outside 0 to Count
                // - 1, such as -1, leaves nothing selected.
                UnselectAll();
                if (0 <= value && value < Items.Count)
                {
                    (Items[value] as CustomListItem).IsSelected = true;
                }
            }
        }
        
        /// <summary>
        /// Null when nothing is selected; otherwise the selected wrapper's Child.
        /// </summary>
        public Control SelectedItemChild { get { var item = SelectedItem; if (item == null) return item; return item.Child; } }
        
        private Panel InnerPanel()
        {
            if (IsWrap == true) return wrapPanel;
            else return stackPanel;
        }
        
        public void ScrollTo(CustomListItem item)
        {
            item.BringIntoView();
        }
        
        public uint Count(string title)
        {
            // Counts items whose Title equals title by ordinal string comparison; with no matches
            // the result is 0.
            uint count = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if ((Items[i] as CustomListItem).Title == title)
                    count++;
            }
            return count;
        }
        
        public void UnselectAll()
        {
            foreach (var item in Items)
            {
                if ((item as CustomListItem).IsSelected == true)
                    (item as CustomListItem).IsSelected = false;
            }
            if (UnselectAllEvent != null) UnselectAllEvent.Invoke();
        }
        
        /// <summary>
        /// Fills the list with two demonstration items and selects the first.
        /// </summary>
        public void Sample()
        {
            Items.Add(new CustomListItem("Button", new Button()));
            Items.Add(new CustomListItem("CheckButton", new CheckBox()));
            SelectedItem = Items[0] as CustomListItem;
        }
        
        private void CustomList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on the preview pass, before children see the press, so the list can claim the
            // click for selection and dragging.
            if (IsSelectable == false) return;
            var inputHit = ((FrameworkElement)sender).InputHitTest(e.GetPosition((FrameworkElement)sender));
            System.Windows.DependencyObject sourceMouseDown = (System.Windows.DependencyObject)inputHit;
            if (inputHit == null || sourceMouseDown == null) return;
            // Presses on buttons, check boxes and scroll bars, or on anything inside them, are
            // left to those controls.
            if (inputHit is Button) return;
            if (WPFUtils.FindVisualParent<Button>(sourceMouseDown) != null) return;
            if (WPFUtils.FindVisualParent<CheckBox>(sourceMouseDown) != null) return;
            if (WPFUtils.FindVisualParent<ScrollBar>(sourceMouseDown) != null) return;
            var clItemSource = WPFUtils.FindVisualParent<CustomListItem>(sourceMouseDown);
            if (inputHit is Button) return;
            // A click on empty space inside the list clears the selection.
            if (clItemSource == null)
            {
                UnselectAll();
                return;
            }
            SelectedItem = clItemSource;
            // The second press of a double click raises DoubleClick and starts no drag.
            if (e.ClickCount == 2)
            {
                if (doubleClickEvent != null) doubleClickEvent.Invoke(clItemSource);
                return;
            }
            if (clItemSource == null) return;
            // If the item reports that its own events consumed the press, no drag is started.
            bool addSubEvent = clItemSource.InvokeEventsByMouse(e);
            if (addSubEvent == true) return;
            // With a DropData handler, the payload comes from that handler. The drag source is the
            // item itself when already selected, otherwise its child.
            if (dropDataEvent != null)
            {
                dropDataEvent.Invoke(out object dropData);
                if (clItemSource.IsSelected == true)
                {
                    clItemSource.DragAndDropInvoke();
                    // DoDragDrop blocks until the drop completes or is cancelled. Setting Handled
                    // stops the press from travelling on to the item's own handlers.
                    System.Windows.DragDrop.DoDragDrop(clItemSource, dropData, DragDropEffects.Move);
                    e.Handled = true;
                }
                else
                {
                    this.SelectedItem = clItemSource;
                    clItemSource.IsSelected = true;
                    clItemSource.DragAndDropInvoke();
                    System.Windows.DragDrop.DoDragDrop(clItemSource.Child, dropData, DragDropEffects.Move);
                    e.Handled = true;
                }
            }
            else
            {
                // Without a DropData handler, the dragged object is its own payload: the item when
                // it has no child, otherwise the child.
                if (clItemSource.Child == null)
                {
                    if (clItemSource.IsSelected == true)
                    {
                        clItemSource.DragAndDropInvoke();
                        System.Windows.DragDrop.DoDragDrop(clItemSource, clItemSource, DragDropEffects.Move);
                        e.Handled = true;
                    }
                    else
                    {
                        this.SelectedItem = clItemSource;
                        clItemSource.IsSelected = true;
                        clItemSource.DragAndDropInvoke();
                        System.Windows.DragDrop.DoDragDrop(clItemSource, clItemSource, DragDropEffects.Move);
                        e.Handled = true;
                    }
                }
                else
                {
                    if (clItemSource.IsSelected == true)
                    {
                        clItemSource.DragAndDropInvoke();
                        System.Windows.DragDrop.DoDragDrop(clItemSource.Child, clItemSource.Child, DragDropEffects.Move);
                        e.Handled = true;
                    }
                    else
                    {
                        this.SelectedItem = clItemSource;
                        clItemSource.IsSelected = true;
                        clItemSource.DragAndDropInvoke();
                        System.Windows.DragDrop.DoDragDrop(clItemSource.Child, clItemSource.Child, DragDropEffects.Move);
                        e.Handled = true;
                    }
                }
            }
        }

        public delegate void DDoubleClick(CustomListItem item);
        /// <summary>
        /// Lets the handler supply the drag payload through its out parameter just before a drag
        /// starts.
        /// </summary>
        public delegate void DDropData(out object data);
    }
}
