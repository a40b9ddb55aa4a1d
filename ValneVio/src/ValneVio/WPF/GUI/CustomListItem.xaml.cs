using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ValneVio.WPF.GUI
{

    /// <summary>
    /// A list item that usually would go inside a CustomList.
    /// </summary>
    /// <remarks>
    /// Interaction logic for CustomListItem.xaml
    /// </remarks>
    public partial class CustomListItem : UserControl
    {

        #region Constructors

        /// <summary>
        /// Handlers are subscribed before IsSelected is set below, because its setter raises
        /// Selected or Unselected directly and needs a subscriber there to apply the unselected
        /// brushes.
        /// </summary>
        public CustomListItem()
        {
            InitializeComponent();

            // These empty default handlers keep the events non-null, so btnEdit_Click,
            // btnCustom_Click and DragAndDropInvoke can raise them without a null check.
            Edit += OnEdit;
            Delete += OnDelete;
            CustomAction += OnCustomAction;
            Selected += CustomListItem_Selected;
            Unselected += CustomListItem_Unselected;
            DragAndDrop += OnDragAndDrop;

            // This must come after the subscriptions above. It paints the border with the
            // unselected brushes through CustomListItem_Unselected.
            IsSelected = false;

            // Every action button starts hidden; the Available properties and CustomAction2Image
            // show them.
            editButton.Visibility = Visibility.Collapsed;
            deleteButton.Visibility = Visibility.Collapsed;
            customActionButton.Visibility = Visibility.Collapsed;
            customAction2Button.Visibility = Visibility.Collapsed;

            // This pushes the default size of 12 into both title text blocks, which the XAML does
            // not set.
            FontSize = fontSize;
        }
        public CustomListItem(string title) : this()
        {
            Title = title;
        }
        public CustomListItem(string title, Control child) : this(title)
        {
            Child = child;
        }
        public CustomListItem(string title, Control child, bool deleteAvailable, bool editAvailable, bool customActionAvailable) : this(title, child)
        {
            DeleteAvailable = deleteAvailable;
            EditAvailable = editAvailable;
            CustomActionAvailable = customActionAvailable;
        }
        /// <summary>
        /// This chains to the two-argument constructor, not the five-argument one, so the three
        /// flags are repeated here.
        /// </summary>
        public CustomListItem(string title, Control child, bool deleteAvailable, bool editAvailable, bool customActionAvailable, string customAction2Image) : this(title, child)
        {
            DeleteAvailable = deleteAvailable;
            EditAvailable = editAvailable;
            CustomActionAvailable = customActionAvailable;
            CustomAction2Image = customAction2Image;
        }

        #endregion

        #region Class Definitions

        #region Events

        public event CustomListItemEventHandler Delete;
        public event DCLIEventHandlerWithReturnBool AskBeforeDeleting;
        public event CustomListItemEventHandler Edit;
        public event CustomListItemEventHandler CustomAction;
        public event CustomListItemEventHandler CustomAction2;

        /// <summary>
        /// Occurs when a drag and drop makes the item move somewhere else.
        /// </summary>
        public event CustomListItemEventHandler DragAndDrop;

        /// <summary>
        /// Occurs when the item is selected.
        /// </summary>
        public event RoutedEventHandler Selected;

        /// <summary>
        /// Occurs when the item is unselected.
        /// </summary>
        public event RoutedEventHandler Unselected;

        #endregion

        #region Methods

        /// <summary>
        /// Call this method when the CustomListItem isn't used.<para/>
        /// Executing this will remove all the links between this item and other WPF objects, making it more free to GC collections.<para/>
        /// Yes, WPF events make memory leaks sometimes!
        /// </summary>
        public void Uninit()
        {
            // After this, clicking edit or custom action has no subscriber left to call.
            Edit = null;
            Delete = null;
            CustomAction = null;
            Selected = null;
            Unselected = null;
            DragAndDrop = null;
        }

        /// <summary>
        /// Forces the parent list to scroll to this item.
        /// </summary>
        public void ParentScrollToThis()
        {
            // Nothing happens when the item is not inside a CustomList's visual tree.
            CustomList parent = ParentList;
            if (parent == null)
                return;

            Grid g = parent.ScrollViewer.Content as Grid;

            // This is the item's top edge in the scrolled content's coordinates, which are the
            // same units as VerticalOffset.
            double pos = this.TranslatePoint(new Point(0, 0), g).Y;

            // Example: offset 300, item top at 250, so the view scrolls to 250 and the item's top
            // aligns with the viewport top.
            if (pos < parent.ScrollViewer.VerticalOffset) // need to scroll up
                parent.ScrollViewer.ScrollToVerticalOffset(pos);

            // Example: offset 0, viewport 200, item at 180 with height 40. The bottom is at 220,
            // which is past 200, so the view scrolls to 180 - 200 + 40 = 20 and the item's bottom
            // aligns with the viewport bottom.
            if (parent.ScrollViewer.VerticalOffset + parent.ScrollViewer.ActualHeight
                < (pos + this.ActualHeight)) // need to scroll down
                parent.ScrollViewer.ScrollToVerticalOffset(pos - parent.ScrollViewer.ActualHeight + this.ActualHeight);

        }

        /// <summary>
        /// Indirect way to set the tooltip on the CustomListItem.<para/>
        /// Useful for avoiding original ToolTip features.
        /// </summary>
        public UserControl ToolTipContent
        {
            set
            {
                // A new ToolTip is created on each set. It starts fully transparent so the timer
                // in UserControl_ToolTipOpening can fade it in.
                toolTip = new ToolTip()
                {
                    Content = value,
                };
                ToolTip = toolTip;
                toolTip.Opacity = 0;
                toolTip.Content = value;
            }
        }
        /// <summary>
        /// Gets or sets the tooltip duration in miliseconds.
        /// </summary>
        public int ToolTipDuration
        {
            // The stored show duration includes the initial delay and 100 ms for the fade-in, and
            // those are subtracted here. Example: a show duration of 3600 with a 500 ms delay
            // reads back as 3000.
            get => ToolTipService.GetShowDuration(this) - 100 - toolTipInitDelay;
            // Example: setting 3000 with a 500 ms delay stores 3000 + 100 + 500 = 3600 ms. The
            // extra 100 covers the ten 10 ms fade steps.
            set => ToolTipService.SetShowDuration(this, value + 100 + toolTipInitDelay);
        }
        /// <summary>
        /// Gets or sets the tooltip initial delay in miliseconds.<para/>
        /// This does not affect the pre-existing tooltip duration.
        /// </summary>
        public int ToolTipInitDelay
        {
            get => toolTipInitDelay;
            set
            {
                toolTipInitDelay = value;
                ToolTipDuration = ToolTipDuration; // forcing the tooltip to correct it's duration
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets whether or not this item will be available to delete with a delete button.
        /// </summary>
        public bool DeleteAvailable
        {
            get => deleteButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                    deleteButton.Visibility = Visibility.Visible;
                else
                    deleteButton.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Sets whether or not this item will be available to edit with an edit button.
        /// </summary>
        public bool EditAvailable
        {
            get => editButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                    editButton.Visibility = Visibility.Visible;
                else
                    editButton.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Sets whether or not this item will be available to do a custom action with a custom action button.
        /// </summary>
        public bool CustomActionAvailable
        {
            get => customActionButton.Visibility == Visibility.Visible;
            set
            {
                if (value)
                    customActionButton.Visibility = Visibility.Visible;
                else
                    customActionButton.Visibility = Visibility.Collapsed;
            }
        }
        public string CustomAction2Image
        {
            get => customAction2Image;
            set
            {
                customAction2Image = value;
                // Only the empty string hides the button. Any other value goes to new Uri(value),
                // which needs an absolute URI.
                if (value == string.Empty)
                {
                    customAction2Icon.Source = null;
                    customAction2Button.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // BeginInit/EndInit is used so UriSource is assigned before the bitmap starts
                    // loading.
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(value);
                    image.EndInit();
                    customAction2Icon.Source = image;
                    customAction2Button.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets or sets the FontSize of the Title and the DeleteQuestion textboxes.
        /// </summary>
        public double FontSize
        {
            get => fontSize;
            set
            {
                fontSize = value;
                titleShadow.FontSize = fontSize;
                titleText.FontSize = fontSize;
            }
        }
        /// <summary>
        /// Gets or sets the size of all the CustomListItem's buttons.
        /// </summary>
        public double ButtonSize
        {
            // 16 is the width and height the button canvases are drawn at in the XAML.
            get => buttonScaleTransform * 16; // default = 16
            set
            {
                // Example: ButtonSize 24 gives a scale of 1.5, and ButtonSize 8 gives 0.5.
                buttonScaleTransform = value / 16;

                // Only the canvases are scaled. The CustomAction2 image button keeps its XAML
                // size, and its Image stretches to fit on its own.
                deleteCanvas.RenderTransform =
                new System.Windows.Media.ScaleTransform(buttonScaleTransform, buttonScaleTransform);
                editCanvas.RenderTransform =
                new System.Windows.Media.ScaleTransform(buttonScaleTransform, buttonScaleTransform);
                customActionCanvas.RenderTransform =
                new System.Windows.Media.ScaleTransform(buttonScaleTransform, buttonScaleTransform);

                deleteButton.Width = value;
                deleteButton.Height = value;

                editButton.Width = value;
                editButton.Height = value;

                customActionButton.Width = value;
                customActionButton.Height = value;

                // Below the 16 px default, the left margin shrinks with the square of the scale.
                // Example: a scale of 0.5 gives 2 * 0.5 * 0.5 = 0.5 px.
                if (buttonScaleTransform < 1)
                { // so the items doesn't touch each other
                    titleText.Margin = new Thickness((2 * buttonScaleTransform) * buttonScaleTransform, 2, 2, 2);
                }
                else
                {
                    titleText.Margin = new Thickness(2, 2, 2, 2);
                }
                // The shadow copies the margin so it stays offset by exactly its 1,1 translate
                // from the text.
                titleShadow.Margin = titleText.Margin;
            }
        }

        public string Title
        {
            get => titleText.Text;
            set => titleText.Text = value;
        }
        public Brush TitleForeground
        {
            get => titleText.Foreground;

            set
            {
                titleText.Foreground = value;
                // Only solid brushes adjust the shadow and the button backgrounds. Gradient or
                // image brushes leave them as they were.
                if (value is SolidColorBrush solidValue)
                {
                    var color = solidValue.Color;

                    // A colour counts as light when its brightest channel is above 127. Example:
                    // (200, 30, 30) is light, and (100, 100, 100) is dark.
                    if (Math.Max(color.R, Math.Max(color.G, color.B)) > 127)
                    {
                        titleShadow.Foreground = Brushes.White;
                        // This is white at an alpha of 64 out of 255, a faint tint behind the
                        // buttons. The dark branch uses black at the same alpha.
                        var newColor = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));
                        customActionButton.Background = newColor;
                        editButton.Background = newColor;
                        deleteButton.Background = newColor;
                    }
                    else
                    {
                        titleShadow.Foreground = Brushes.Black;
                        var newColor = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0));
                        customActionButton.Background = newColor;
                        editButton.Background = newColor;
                        deleteButton.Background = newColor;
                    }
                }
            }
        }
        /// <summary>
        /// Returns whether or not this item is selected.
        /// </summary>
        public bool IsSelected
        {
            get => selected;

            set
            {
                selected = value;

                // Setting true again raises Selected again and scrolls again. There is no check
                // for an unchanged value.
                if (selected)
                {
                    Selected(this, null); // calls the method "CustomListItem_Selected"
                    // The scroll runs after the brushes change. It does nothing while the item has
                    // no parent list.
                    ParentScrollToThis();
                }
                else
                    Unselected(this, null); // calls the method "CustomListItem_Unselected"
            }
        }

        /// <summary>
        /// The UserControl that will be shown between the item buttons.
        /// </summary>
        public Control Child
        {
            get
            {
                // An empty grid returns null. Otherwise the first child is cast to Control, which
                // matches what the setter adds.
                if (childGrid.Children.Count == 0)
                    return null;
                return (Control)childGrid.Children[0];
            }

            set
            {
                // The grid holds at most one child. Null only clears it.
                childGrid.Children.Clear();
                if (value != null)
                    childGrid.Children.Add(value);
            }
        }

        /// <summary>
        /// A list of advanced controls that will be placed right by the side of the Title textbox.
        /// </summary>
        public List<UIElement> AdvancedControlsList
        {
            set
            {
                advancedPanel.Children.Clear();

                // Items are copied into the panel, so later changes to the list passed in are not
                // reflected.
                if (value != null)
                    foreach (UIElement item in value) advancedPanel.Children.Add(item);
            }
        }
        /// <summary>
        /// A list of advanced controls that will be placed right by the side of the Title textbox.
        /// </summary>
        public UIElementCollection AdvancedControls
        {
            get => advancedPanel.Children;

            set
            {
                // Clearing runs first. Passing the panel's own Children collection therefore ends
                // up with nothing to copy.
                advancedPanel.Children.Clear();

                if (value != null)
                {
                    var items = new List<UIElement>();
                    foreach (UIElement item in value) items.Add(item);
                    value.Clear();
                    foreach (UIElement item in items) advancedPanel.Children.Add(item);
                }
            }
        }

        /// <summary>
        /// Sets whether or not the element's buttons will hide when the element is not selected.
        /// </summary>
        public bool AutoHideButtons
        {
            get => autoHideButtons;
            set
            {
                autoHideButtons = value;
                // Buttons stay visible when the item is selected or when auto-hide is off. They
                // are collapsed only when auto-hide is on and the item is unselected.
                if (IsSelected || !value)
                    buttonsGrid.Visibility = Visibility.Visible;
                else
                    buttonsGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shortcut for the parent CustomList.
        /// </summary>
        public CustomList ParentList => WPFUtils.FindVisualParent<CustomList>(this);

        #region Delete Question Properties

        /// <summary>
        /// Sets whether or not the item will ask you for
        /// confirmation before deleting the item.
        /// </summary>
        public bool DeleteQuestionAvailable
        {
            get => canAskIfDelete;
            set => canAskIfDelete = value;
        }
        /// <summary>
        /// The question that will be asked if someone wants to
        /// delete the item. The default question is usually
        /// "Are you sure you want to delete %NAME%?" depending on
        /// if you have some sort of localization plugin.
        /// </summary>
        public string DeleteQuestion
        {
            get => deleteQuestion;
            set => deleteQuestion = value;
        }
        /// <summary>
        /// The title of the question's MessageBox that is asked
        /// when someone tries to delete the item.
        /// </summary>
        public string DeleteQuestionTitle
        {
            get => deleteQuestionTitle;
            set => deleteQuestionTitle = value;
        }

        #endregion

        #region Colors

        /// <summary>
        /// Sets the Padding/Margin of the CustomListItem's Child.
        /// </summary>
        public Thickness Padding
        {
            get => childGrid.Margin;
            set => childGrid.Margin = value;
        }


        /// <summary>
        /// The border color of the item when it's selected.
        /// </summary>
        public Brush SelectedBorderBrush
        {
            get => selectedbd;
            set
            {
                selectedbd = value;
                // The border repaints immediately in whichever state the item is in. The same
                // applies to the other three brush setters.
                Update();
            }
        }
        /// <summary>
        /// The border color of the item when it's unselected.
        /// </summary>
        public Brush UnselectedBorderBrush
        {
            get => unselectedbd;
            set
            {
                unselectedbd = value;
                Update();
            }
        }
        /// <summary>
        /// The background color of the item when it's selected.
        /// </summary>
        public Brush SelectedBrush
        {
            get => selectedbg;
            set
            {
                selectedbg = value;
                Update();
            }
        }
        /// <summary>
        /// The background color of the item when it's unselected.
        /// </summary>
        public Brush UnselectedBrush
        {
            get => unselectedbg;
            set
            {
                unselectedbg = value;
                Update();
            }
        }
        /// <summary>
        /// Shortcut for Border.BorderBrush.
        /// </summary>
        public Brush BorderBrush
        {
            get => selectionBorder.BorderBrush;
            // This writes the border directly, and the next selection change or Update overwrites
            // it.
            set => selectionBorder.BorderBrush = value;
        }

        #endregion

        #endregion

        #region Invokers

        /// <summary>
        /// Invokes a delete button click.
        /// </summary>
        public void DeleteClickInvoke()
        {
            deleteButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        /// <summary>
        /// Invokes a edit button click.
        /// </summary>
        public void EditClickInvoke()
        {
            editButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        /// <summary>
        /// Invokes a custom action button click.
        /// </summary>
        public void CustomActionClickInvoke()
        {
            customActionButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
        /// <summary>
        /// Invokes a drag and drop on this item.
        /// </summary>
        public void DragAndDropInvoke()
        {
            DragAndDrop(this);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// What happens when you click in the delete button?
        /// </summary>
        protected void OnDelete(CustomListItem sender)
        {

        }
        /// <summary>
        /// What happens when you click in the edit button?
        /// </summary>
        protected void OnEdit(CustomListItem sender)
        {

        }
        /// <summary>
        /// What happens when you click in the custom action button?
        /// </summary>
        protected void OnCustomAction(CustomListItem sender)
        {

        }
        /// <summary>
        /// What happens when a drag and drop makes the item move somewhere else?
        /// </summary>
        /// <param name="sender"></param>
        protected void OnDragAndDrop(CustomListItem sender)
        {

        }

        #region XAML

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Subscribers can veto by setting the ref flag to false. The flag starts as true, so
            // silence means proceed.
            if (AskBeforeDeleting != null)
            {
                bool b = true;
                AskBeforeDeleting(ref b, this);

                if (!b)
                    return;
            }

            // The confirmation box runs only after the AskBeforeDeleting check has passed.
            // Answering No stops before any Delete handler runs.
            if (canAskIfDelete)
            {
                string question = deleteQuestion;
                // An empty question falls back to a default that includes the current Title.
                if (question == string.Empty)
                    question = "Are you sure you want to delete " + Title + "?";

                if (MessageBox.Show(question, deleteQuestionTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
            }

            // Delete handlers run while the item is still in its parent list, and removal happens
            // after them.
            if (Delete != null)
                Delete(this);

            // ParentList is looked up again here, so the item is removed only if it is still in a
            // CustomList after the handlers ran.
            if (ParentList != null) // removes itself from the list
                ParentList.Items.Remove(this);
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            Edit(this);
        }
        private void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            CustomAction(this);
        }
        private void btnCustomAction2_Click(object sender, RoutedEventArgs e)
        {
            // CustomAction2 has no default subscriber, which is why it needs the null-conditional.
            CustomAction2?.Invoke(this);
        }

        private void CustomListItem_Selected(object sender, RoutedEventArgs e)
        {
            // When auto-hide is off, the visibility stays as AutoHideButtons set it.
            if (autoHideButtons)
                buttonsGrid.Visibility = Visibility.Visible;

            selectionBorder.Background = SelectedBrush;
            selectionBorder.BorderBrush = SelectedBorderBrush;
        }
        private void CustomListItem_Unselected(object sender, RoutedEventArgs e)
        {
            if (autoHideButtons)
                buttonsGrid.Visibility = Visibility.Collapsed;

            selectionBorder.Background = UnselectedBrush;
            selectionBorder.BorderBrush = UnselectedBorderBrush;
        }
        private void CustomListItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Child != null)
                Child.Width = selectionBorder.ActualWidth - 14; // 7 each side
        }

        #endregion

        #endregion

        #region Public Functions

        /// <summary>
        /// Invokes an event based on the specified MouseEventArgs
        /// </summary>
        /// <param name="mouseArgs"></param>
        /// <returns>A bool value representing if an event was successfully invoked.</returns>
        public bool InvokeEventsByMouse(MouseEventArgs mouseArgs)
        {
            // The position is relative to this item, so the hit test works whichever element
            // raised the mouse event.
            Point mousep = mouseArgs.GetPosition(this);

            var hitTest = this.InputHitTest(mousep);
            if (hitTest == null)
                return false;

            if (!(hitTest is DependencyObject visual))
                return false;

            // The hit is usually the Canvas or Image inside a button, so the walk goes up to the
            // enclosing Button. Any other button, or no button, returns false.
            var obj = WPFUtils.FindVisualParent<Button>(visual);
            if (obj == editButton)
            {
                EditClickInvoke();
                return true;
            }
            if (obj == deleteButton)
            {
                DeleteClickInvoke();
                return true;
            }
            if (obj == customActionButton)
            {
                CustomActionClickInvoke();
                return true;
            }

            return false;
        }
        #endregion

        #region ToolTip

        private void UserControl_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Without ToolTipContent set there is no custom tooltip to fade, and the built-in
            // behaviour is left alone.
            if (toolTip == null)
                return;

            lock (toolTipTimer)
            {
                toolTipTimer.Stop();
                toolTipTimer.Tick += this.toolTipTimer_Tick;
                // Each opening restarts the fade: opacity goes back to 0 and the delay counter to
                // 0.
                toolTip.Opacity = 0;
                toolTipI = 0;
                toolTipTimer.Start();
            }
        }

        private void toolTipTimer_Tick(object sender, EventArgs e)
        {
            if (toolTip == null)
            {
                toolTipTimer.Stop();
                return;
            }

            CommandManager.InvalidateRequerySuggested();  // Forces tooltip command to update

            lock (toolTipTimer)
            {
                // Each 10 ms tick adds 10 to the counter. With the default 500 ms delay, the
                // tooltip stays invisible for about 50 ticks.
                if (toolTipI < toolTipInitDelay)
                {
                    toolTipI += 10;
                }
                else if (toolTip.Opacity < 1)
                {
                    // After the delay, opacity rises 0.1 per tick, so it reaches 1 in about 10
                    // ticks (100 ms).
                    toolTip.Opacity += 0.1;
                }
                else
                {
                    toolTipTimer.Stop();
                    // The tick handler is detached once the fade finishes, and the next opening
                    // attaches it again.
                    toolTipTimer.Tick -= this.toolTipTimer_Tick;
                }
            }

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the interface based on things that are
        /// related to event changings, like border colors.
        /// </summary>
        void Update()
        {
            // This reapplies the brushes for the current state without raising Selected or
            // Unselected, so there is no scroll and no change to button visibility.
            if (IsSelected)
            {
                selectionBorder.Background = SelectedBrush;
                selectionBorder.BorderBrush = SelectedBorderBrush;
            }
            else
            {
                selectionBorder.Background = UnselectedBrush;
                selectionBorder.BorderBrush = UnselectedBorderBrush;
            }
        }

        #endregion

        #endregion

        #region Variables

        #region Private Variables

        string deleteQuestion = string.Empty;
        string deleteQuestionTitle = string.Empty;

        bool selected = false;
        bool canAskIfDelete = false;
        bool autoHideButtons = false;

        /// <summary>
        /// The 10 ms interval matches the step of 10 added to toolTipI on each tick.
        /// </summary>
        System.Windows.Threading.DispatcherTimer toolTipTimer = new System.Windows.Threading.DispatcherTimer()
        { Interval = new TimeSpan(0, 0, 0, 0, 10) };
        /// <summary>
        /// The delay is in milliseconds and is counted in ticks by toolTipTimer_Tick.
        /// </summary>
        int toolTipInitDelay = 500;
        int toolTipI = 0;

        System.Windows.Controls.ToolTip toolTip;
        System.Windows.Media.Brush selectedbg = new SolidColorBrush(Color.FromArgb(206, 240, 0, 255));
        System.Windows.Media.Brush selectedbd = new SolidColorBrush(Color.FromArgb(206, 240, 0, 255));
        System.Windows.Media.Brush unselectedbg = new SolidColorBrush(System.Windows.Media.Colors.Black);
        System.Windows.Media.Brush unselectedbd = new SolidColorBrush(System.Windows.Media.Colors.Black);

        double fontSize = 12;
        double buttonScaleTransform = 1;
        string customAction2Image = string.Empty;
        #endregion

        #endregion
    }
}
