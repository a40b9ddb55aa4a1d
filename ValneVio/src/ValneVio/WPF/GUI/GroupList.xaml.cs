/*
 * Hosts GroupListItem entries in either stackHost or wrapHost inside scroller. Only one of the two
 * panels is visible, and that visibility is the mode that IsWrap reads and Items follows.
 * Selection is single: SelectedItem clears every item's flag before setting one. A left press
 * records the pointer position. A move of more than 5 pixels with the button held calls
 * OnDragStart once per press, and a left release or a drop selects the item under the pointer.
 * OnDragStart, gated by IsSelectable, lets the item handle the gesture first and otherwise drags
 * the item or its Child with DragDrop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// GroupList.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GroupList : UserControl
    {
        /// <summary>
        /// Pointer position at the last left press, relative to this control; the drag threshold is
        /// measured from it.
        /// </summary>
        Point mouse_Pos_;
        /// <summary>
        /// Set once a drag has started for the current press, so later moves do not start another;
        /// cleared on the next press.
        /// </summary>
        bool down_ = false;
        MouseButtonEventArgs mouse_args_;
        /// <summary>
        /// Backs IsSelectable, which only gates drag start; a click release selects items whatever
        /// its value.
        /// </summary>
        bool selectable_ = false;
        public GroupList()
        {
            InitializeComponent();
            PreviewMouseWheel += MouseButtonWheel;
            PreviewMouseLeftButtonUp += MouseLeftButtonUp;
            Drop += OnDrop;
            PreviewMouseMove += (s, e) =>
            {
                if (e.LeftButton == MouseButtonState.Released)
                    return;
                if (down_ == true)
                    return;
                // E.g. a press at (100,100) followed by a move to (104,106) gives a Y distance of
                // 6, which exceeds 5, so down_ is set and the drag starts; a move to (103,104)
                // does nothing.
                Point position = e.GetPosition(this);
                //일정범위 안에 커서가 있으면 드래그 모션 발동 불가
                if (5 < Math.Abs(mouse_Pos_.X - position.X) || 5 < Math.Abs(mouse_Pos_.Y - position.Y))
                {
                    down_ = true;
                    OnDragStart(s, e);
                }
            };
            PreviewMouseLeftButtonDown += (s, e) =>
            {
                down_ = false;
                mouse_args_ = e;
                mouse_Pos_ = e.GetPosition(this);
            };
        }
        public System.Windows.Controls.ScrollViewer ScrollViewer
        {
            get
            {
                return scroller;
            }
        }
        /// <summary>
        /// Children of whichever panel is visible, so additions go into the current mode's panel.
        /// </summary>
        new public System.Windows.Controls.UIElementCollection Items
        {
            get
            {
                return SelectedPanel().Children;
            }
        }
        new public System.Windows.Controls.Orientation Orientation
        {
            get
            {
                return stackHost.Orientation;
            }
            set
            {
                stackHost.Orientation = value;
            }
        }
        new public GroupListItem SelectedItem
        {
            set
            {
                // Casts every child to GroupListItem, so the panel must hold only those; passing
                // null leaves nothing selected.
                foreach (GroupListItem item in Items)
                {
                    if (item.IsSelected == true)
                        item.IsSelected = false;
                }
                if (value != null)
                {
                    value.IsSelected = true;
                }
            }
            get
            {
                // First selected item in panel order, or null.
                foreach (GroupListItem item in Items)
                {
                    if (item.IsSelected == true)
                    {
                        return item;
                    }
                }
                return null;
            }
        }
        public System.Windows.Controls.Control SelectedItemChild
        {
            get
            {
                GroupListItem selected = SelectedItem;
                // Null when nothing is selected, otherwise the selected item's hosted control.
                if (selected == null) return selected;
                else return selected.Child;
            }
        }
        public List<System.Windows.Controls.Control> ChildItems
        {
            get
            {
                List<System.Windows.Controls.Control> childs = new List<System.Windows.Controls.Control>();
                foreach (var child in Items)
                {
                    // Relies on every child being a CustomListItem; the result keeps panel order.
                    childs.Add((child as CustomListItem).Child);
                }
                return childs;
            }
        }
        public bool IsWrap
        {
            set
            {
                if (value == true)
                {
                    // Already in wrap mode, so nothing moves.
                    if (IsWrap == true) return;
                    wrapHost.Children.Clear();
                    // Each child is removed before being added because a WPF element can have only
                    // one parent panel; taking index 0 each time keeps the order.
                    while (0 < stackHost.Children.Count)
                    {
                        UIElement remove = stackHost.Children[0];
                        stackHost.Children.Remove(remove);
                        wrapHost.Children.Add(remove);
                    }
                    stackHost.Children.Clear();
                    // This visibility pair is the mode flag that IsWrap's getter reads.
                    wrapHost.Visibility = Visibility.Visible;
                    stackHost.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (IsWrap == false) return;
                    stackHost.Children.Clear();
                    // Same in-order move in reverse, back into stackHost.
                    while (0 < wrapHost.Children.Count)
                    {
                        UIElement remove = wrapHost.Children[0];
                        wrapHost.Children.Remove(remove);
                        stackHost.Children.Add(remove);
                    }
                    wrapHost.Children.Clear();
                    wrapHost.Visibility = Visibility.Collapsed;
                    stackHost.Visibility = Visibility.Visible;
                }
            }
            get
            {
                return wrapHost.Visibility == Visibility.Visible;
            }
        }
        public double VerticalScrollBarOffset
        {
            set
            {
                scroller.ScrollToVerticalOffset(value);
            }
            get
            {
                return scroller.VerticalOffset;
            }
        }
        public uint Count(string title)
        {
            uint count = 0;
            // Counts the visible panel's items; ItemByChild below searches the same panel.
            for (int i = 0; i < Items.Count; i++)
            {
                // String == makes the match exact and case-sensitive.
                if (((GroupListItem)Items[i]).Title == title)
                {
                    count++;
                }
            }
            return count;
        }
        public bool IsSelectable
        {
            set
            {
                selectable_ = value;
            }
            get
            {
                return selectable_;
            }
        }
        public GroupListItem ItemByChild(System.Windows.Controls.Control child)
        {
            foreach (GroupListItem listItem in Items)
            {
                // Reference comparison: returns the item hosting this exact control, or null when
                // none does.
                if (listItem.Child == child)
                {
                    return listItem;
                }
            }
            return null;
        }
        //EVENT_HANDLER
        private void MouseButtonWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves a fixed 45 units whatever the size of Delta; a negative Delta
            // scrolls down.
            if (e.Delta < 0)
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset + 45);
            else
                scroller.ScrollToVerticalOffset(scroller.VerticalOffset - 45);
        }
        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selects the GroupListItem that WPFUtils.FindVisualParent finds above the hit
            // element; if that is null, the setter clears the selection.
            IInputElement hitElement = ((FrameworkElement)sender).InputHitTest(e.GetPosition((FrameworkElement)sender));
            DependencyObject targetElement = (DependencyObject)hitElement;
            if (hitElement == null || targetElement == null) return;
            SelectedItem = WPFUtils.FindVisualParent<GroupListItem>(targetElement);
        }
        /// <summary>
        /// 마우스 드래그할 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnDrop(object sender, DragEventArgs e)
        {
            IInputElement hitElement = ((FrameworkElement)sender).InputHitTest(e.GetPosition((FrameworkElement)sender));
            DependencyObject targetElement = (DependencyObject)hitElement;
            if (hitElement == null || targetElement == null) return;
            // Only selects the item under the drop point; the dragged data in e is not read here.
            SelectedItem = WPFUtils.FindVisualParent<GroupListItem>(targetElement);
        }
        void OnDragStart(object sender, MouseEventArgs e)
        {
            // sender is this control, because the PreviewMouseMove handler passes its own sender.
            if (IsSelectable == false) return;
            IInputElement hitElement = ((FrameworkElement)sender).InputHitTest(e.GetPosition((FrameworkElement)sender));
            DependencyObject targetElement = (DependencyObject)hitElement;
            if (hitElement == null || targetElement == null) return;
            // Presses on a Button, or on anything inside one, never start a drag, so buttons
            // within items keep working.
            if (hitElement is Button)
            {
                return;
            }
            if (WPFUtils.FindVisualParent<Button>(targetElement) != null)
            {
                return;
            }
            GroupListItem listItem = WPFUtils.FindVisualParent<GroupListItem>(targetElement);
            if (listItem == null)
                return;
            // Gestures inside the item's Expander are also left alone.
            if (WPFUtils.HasParent(targetElement, listItem.Expander)) return;
            SelectedItem = listItem;
            // The item gets the first chance to handle the mouse event; a true result ends the
            // drag start.
            if (listItem.InvokeEventsByMouse(e)) return;
            // Items without a Child are dragged as themselves; otherwise the Child is both drag
            // source and data.
            if (listItem.Child == null)
            {
                // Both branches end with the item selected and drag the same object; when
                // IsSelected is still false, the selection is first set through the sender and the
                // flag.
                if (listItem.IsSelected)
                {
                    // DragAndDropInvoke runs before DoDragDrop, which blocks until the drop ends.
                    listItem.DragAndDropInvoke();
                    DragDrop.DoDragDrop((DependencyObject)listItem, (object)listItem, DragDropEffects.Move);
                    e.Handled = true;
                    return;
                }
                ((GroupList)sender).SelectedItem = listItem;
                listItem.IsSelected = true;
                listItem.DragAndDropInvoke();
                DragDrop.DoDragDrop((DependencyObject)listItem, (object)listItem, DragDropEffects.Move);
                e.Handled = true;
            }
            else
            {
                if (listItem.IsSelected)
                {
                    listItem.DragAndDropInvoke();
                    DragDrop.DoDragDrop((DependencyObject)listItem.Child, (object)listItem.Child, DragDropEffects.Move);
                    e.Handled = true;
                    return;
                }
                ((GroupList)sender).SelectedItem = listItem;
                listItem.IsSelected = true;
                listItem.DragAndDropInvoke();
                DragDrop.DoDragDrop((DependencyObject)listItem.Child, (object)listItem.Child, DragDropEffects.Move);
                e.Handled = true;
            }
        }
        //FUNCTION
        private Panel SelectedPanel()
        {
            // Every item access goes through here, so Items, SelectedItem, Count and ItemByChild
            // see only the visible panel.
            if (IsWrap)
            {
                return wrapHost;
            }
            else
            {
                return stackHost;
            }
        }
        /// <summary>
        /// Adds three demonstration items to the visible panel, hosting a Button, a CheckBox and a
        /// CustomList.
        /// </summary>
        public void Sample()
        {
            Button button = new Button();
            button.Width = 100;
            button.Height = 25;
            Button button1 = new Button();
            button1.Width = 100;
            button1.Height = 25;
            Items.Add(new GroupListItem("sample", button, true));
            Items.Add(new GroupListItem("thisissample", new CheckBox(), true, true, true));
            CustomList list = new CustomList();
            Items.Add(new GroupListItem("list", list, true));
        }
    }
}
