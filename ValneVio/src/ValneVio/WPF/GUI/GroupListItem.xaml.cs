/*
 * A selectable, collapsible list entry for a GroupList: a title bar with an expander, edit and
 * delete buttons and extra controls, above a content area holding one child control. Selection,
 * expansion and brush changes restyle the border, background and expander glyph directly rather
 * than through XAML triggers. The constructor subscribes no-op handlers to the public events and
 * then applies the unselected style, so raising those events before Uninit does not meet a null
 * delegate. Deleting asks for confirmation, raises Delete and then removes the item from the
 * enclosing GroupList found through the visual tree.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValneVio.WPF.GUI {
    public partial class GroupListItem : UserControl {
        public event GroupListItemEventHandler Delete;
        public event GroupListItemEventHandler Edit;
        public event GroupListItemEventHandler Expanded;
        public event GroupListItemEventHandler Collapsed;
        public event GroupListItemEventHandler DragAndDrop;
        public event RoutedEventHandler Selected;
        public event RoutedEventHandler Unselected;



        /// <summary>
        /// Selected and unselected fill and border colours; each brush property's setter stores the
        /// new brush and calls StylesRefresh so the change shows at once.
        /// </summary>
        Brush selectedBrush = new SolidColorBrush(Color.FromArgb(70, 240, 0, 255));
        Brush unselectedBrush = new SolidColorBrush(Colors.Black);
        Brush selectedBorderBrush = new SolidColorBrush(Color.FromArgb(206, 240, 0, 255));
        Brush unselectedBorderBrush = new SolidColorBrush(Color.FromArgb(136, 0, 255, 255));

        /// <summary>
        /// Normal and mouse-over colour of the expander circle and its expand/collapse icons.
        /// </summary>
        Brush explodeButtonBrush = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170));
        Brush hoverExplodeButtonBrush = new SolidColorBrush(Color.FromArgb(255, 238, 238, 238));


        public GroupListItem() {
            InitializeComponent();

            // These no-op subscriptions keep each event non-null, so Edit(this) and
            // DragAndDrop(this) can be raised without a null check until Uninit clears them.
            Delete += OnDelete;
            Edit += OnEdit;

            Expanded += OnExpandedDefault;
            Collapsed += delegate (GroupListItem a) { };

            EditButton.Visibility = Visibility.Collapsed;
            DeleteButton.Visibility = Visibility.Collapsed;

            DragAndDrop += OnDragAndDrop;

            // Reads the brush properties at raise time, so brushes changed later take effect on
            // the next selection.
            Selected += delegate (object a, RoutedEventArgs b) {
                if (autoHideButtons) {
                    ButtonsGrid.Visibility = Visibility.Visible;
                }
                ItemBorder.BorderBrush = SelectedBorderBrush;
                ItemBorder.Background = SelectedBrush;
            };
            Unselected += OnUnselected;

            // Must come after the Unselected subscription above, because setting IsSelected raises
            // Unselected, which applies the unselected brushes.
            IsSelected = false;

            // Also sets the expander circle and icons to the normal expander brush, which nothing
            // else does before the mouse first enters the expander.
            StylesRefresh();
        }

        private bool _selected;
        private bool autoHideButtons = false;
        public GroupListItem(string title) : this() {
            Title = title;
        }
        public GroupListItem(string title, Control child) : this(title) {
            Child = child;
        }
        public GroupListItem(string title, Control child, bool isExpanded) : this(title, child) {
            IsExpanded = isExpanded;
        }
        public GroupListItem(string title, Control child, bool isExpanded, bool deleteAvailable, bool editAvailable) : this(title, child, isExpanded) {
            DeleteAvailable = deleteAvailable;
            EditAvailable = editAvailable;
        }

        /// <summary>
        /// Drops every subscriber except DragAndDrop; after this, setting IsSelected raises a null
        /// delegate, while IsExpanded and the delete button check for null.
        /// </summary>
        public void Uninit() {
            Delete = null;
            Edit = null;
            Expanded = null;
            Collapsed = null;
            Selected = null;
            Unselected = null;
        }

        public bool DeleteAvailable { 
            get { return DeleteButton.Visibility == Visibility.Visible; }
            set { 
                if (value) { DeleteButton.Visibility = Visibility.Visible; return; }
                DeleteButton.Visibility = Visibility.Collapsed;
            }
        }
        public bool EditAvailable {
            get { return EditButton.Visibility == Visibility.Visible; }
            set {
                if (value) { EditButton.Visibility = Visibility.Visible; return; }
                EditButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Setting always raises Selected or Unselected, even when the value does not change.
        /// </summary>
        public bool IsSelected {
            get { return _selected; }
            set {
                _selected = value;
                if (_selected) { Selected(this, null); return; }
                Unselected(this, null);
            }
        }

        public string Title {
            get { return (string)labeltitle.Content; }
            set { labeltitle.Content = value; }
        }
        public Brush TitleForeground { 
            get { return labeltitle.Foreground; }
            set { labeltitle.Foreground = value; }
        }
        public Control Child {
            // Returns only the first child of ContentGrid; the setter keeps at most one, clearing
            // the grid first and leaving it empty on null.
            get { if (ContentGrid.Children.Count == 0) {return null;} return (Control)ContentGrid.Children[0]; }
            set {ContentGrid.Children.Clear();  if (value != null) { ContentGrid.Children.Add(value); }}
        }

        public bool IsExpanded {
            // With expanding disabled the item reports itself as expanded and ignores the setter,
            // so its content visibility stays as it was.
            get { if (!AllowExpanding) { return true; }return ContentGrid.Visibility == Visibility.Visible; }
            set {
                if (!AllowExpanding) { return; }
                if (value) {
                    // Returns early when already in the requested state, so Expanded or Collapsed
                    // fires only on a real change.
                    if (ContentGrid.Visibility == Visibility.Visible) {return;}
                    ContentGrid.Visibility = Visibility.Visible;
                    CollapseIcon.Visibility = Visibility.Visible;
                    ExpandIcon.Visibility = Visibility.Collapsed;
                }else {
                    if (ContentGrid.Visibility == Visibility.Collapsed) { return; }
                    ContentGrid.Visibility = Visibility.Collapsed;
                    CollapseIcon.Visibility = Visibility.Collapsed;
                    ExpandIcon.Visibility = Visibility.Visible;
                }
                if (IsExpanded) { if (Expanded != null) { Expanded(this);} } else { if (Collapsed != null) {Collapsed(this);}}
            }
        }

        public bool AutoHideButtons { 
            get { return autoHideButtons; }
            set { 
                autoHideButtons = value;
                // Buttons are hidden only when auto-hide is switched on while the item is
                // unselected; in every other case they are shown, and selection changes later
                // toggle them.
                if (_selected == false && value == true) {
                    ButtonsGrid.Visibility = Visibility.Collapsed;
                }else ButtonsGrid.Visibility = Visibility.Visible;
            }
        }


        public GroupList ParentList {
            get {
                // Walks up the visual tree, so this is null while the item is not placed inside a
                // GroupList.
                return WPFUtils.FindVisualParent<GroupList>(this);
            }
        }

        public List<UIElement> AdvancedControlsList {
            set {
                AdvancedControlsPanel.Children.Clear();
                // Each element is added directly to the panel, so one that already has a parent
                // panel makes WPF throw.
                if (value != null) { foreach (var i in value) { AdvancedControlsPanel.Children.Add(i); } }
            }
        }

        public UIElementCollection AdvancedControls {
            get { return AdvancedControlsPanel.Children; }
            set {
                AdvancedControlsPanel.Children.Clear();
                if (value != null) {
                    var items = new List<UIElement>();
                    // The elements are copied out and the source collection cleared before adding,
                    // because a WPF element can belong to only one panel at a time and a
                    // collection cannot be changed while it is enumerated.
                    foreach (UIElement i in value) { items.Add(i); }
                    value.Clear();
                    foreach (var i in items) { AdvancedControlsPanel.Children.Add(i); }
                }
            }
        }


        public bool AllowExpanding {
            get { return ExpanderGrid.Visibility == Visibility.Visible; }
            set {
                if (value) { ExpanderGrid.Visibility = Visibility.Visible; return; }
                ExpanderGrid.Visibility = Visibility.Collapsed;
            }
        }


        public Thickness BorderThickness {
            get { return ItemBorder.BorderThickness; }
            set { ItemBorder.BorderThickness = value; }
        }
        public Thickness Padding {
            get { return ContentGrid.Margin; }
            set { ContentGrid.Margin = value; }
        }
        public CornerRadius CornerRadius {
            get { return ItemBorder.CornerRadius; }
            set { ItemBorder.CornerRadius = value; }
        }

        public Brush SelectedBrush {
            get { return selectedBrush; }
            set { selectedBrush = value; StylesRefresh(); }
        }
        public Brush UnselectedBrush {
            get { return unselectedBrush; }
            set { unselectedBrush = value; StylesRefresh(); }
        }

        public Brush SelectedBorderBrush {
            get { return selectedBorderBrush; }
            set { selectedBorderBrush = value; StylesRefresh(); }
        }
        public Brush UnselectedBorderBrush {
            get { return unselectedBorderBrush; }
            set { unselectedBorderBrush = value; StylesRefresh(); }
        }

        public Brush ExplodeButtonBrush {
            get { return explodeButtonBrush; }
            set { explodeButtonBrush = value; StylesRefresh(); }
        }
        public Brush HoverExplodeButtonBrush {
            get { return hoverExplodeButtonBrush; }
            set { hoverExplodeButtonBrush = value; StylesRefresh(); }
        }

        public Grid Expander {
            get { return ExpanderGrid; }
        }



        public void DeleteClickInvoke() {
            // Raises the button's Click routed event, which runs the same handler as a real click,
            // including the delete confirmation dialog.
            DeleteButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        public void EditClickInvoke() {
            EditButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        public void DragAndDropInvoke() {
            DragAndDrop(this);
        }

        protected void OnDelete(GroupListItem sender) {

        }

        protected void OnEdit(GroupListItem sender) {}

        private void OnExpandedDefault(GroupListItem a) {}

        /// <summary>
        /// Hit-tests the mouse position against this item, climbs to the nearest enclosing Button
        /// and clicks it if it is the edit or delete button; returns true only in those two cases,
        /// false for any other hit or none.
        /// </summary>
        public bool InvokeEventsByMouse(MouseEventArgs mouseArgs) {
            Point p = mouseArgs.GetPosition(this);
            var v = InputHitTest(p);
            DependencyObject d = (DependencyObject)v;
            if (v == null || d == null) { return false; }
            Control c = WPFUtils.FindVisualParent<Button>(d);
            if (c == EditButton) {
                EditClickInvoke();
                return true;
            }
            if (c == DeleteButton) {
                DeleteClickInvoke();
                return true;
            }
            return false;
        }

        protected void OnDragAndDrop(GroupListItem sender) {

        }

        private void OnUnselected(object a, RoutedEventArgs b) {
            if (autoHideButtons) {
                ButtonsGrid.Visibility = Visibility.Collapsed;
            }
            ItemBorder.BorderBrush = UnselectedBorderBrush;
            ItemBorder.Background = UnselectedBrush;
        }
        /// <summary>
        /// Both branches give the expander the normal brush; only the border and background differ
        /// with selection.
        /// </summary>
        void StylesRefresh() {
            if (IsSelected) {
                ItemBorder.BorderBrush = selectedBorderBrush;
                ItemBorder.Background = selectedBrush;

                ExpanderCircle.Stroke = explodeButtonBrush;
                CollapseIcon.Fill = explodeButtonBrush;
                ExpandIcon.Fill = explodeButtonBrush;
            } else {
                ItemBorder.BorderBrush = unselectedBorderBrush;
                ItemBorder.Background = unselectedBrush;

                ExpanderCircle.Stroke = explodeButtonBrush;
                CollapseIcon.Fill = explodeButtonBrush;
                ExpandIcon.Fill = explodeButtonBrush;
            }
        }


        /// <summary>
        /// Hover colouring is undone on leave by restoring the normal expander brush, not whatever
        /// was set before.
        /// </summary>
        private void OnExpanderMouseEnter(object a, MouseEventArgs b) {
            ExpanderCircle.Stroke = hoverExplodeButtonBrush;
            CollapseIcon.Fill = hoverExplodeButtonBrush;
            ExpandIcon.Fill = hoverExplodeButtonBrush;
        }
        private void OnExpanderMouseLeave(object a, MouseEventArgs b) {
            ExpanderCircle.Stroke = explodeButtonBrush;
            CollapseIcon.Fill = explodeButtonBrush;
            ExpandIcon.Fill = explodeButtonBrush;
        }


        /// <summary>
        /// Double-clicking the title and pressing the expander both toggle expansion; when
        /// AllowExpanding is false this does nothing.
        /// </summary>
        private void OnTitleDoubleClick(object a, MouseButtonEventArgs b) {
            IsExpanded = !IsExpanded;
        }

        private void OnExpanderPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            IsExpanded = !IsExpanded;
        }

        private void OnEditButtonClick(object sender, RoutedEventArgs e) {
            Edit(this);
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e) {
            // Answering No cancels; any other result continues, raising Delete before the item is
            // removed, so handlers still see it in its list.
            if (MessageBox.Show(StringTable.aft(614139408), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                return;
            }
            if (Delete != null) { Delete(this);}
            if (ParentList != null) {
                ParentList.Items.Remove(this);
            }
        }
    }
}
