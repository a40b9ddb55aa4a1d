/*
 * Hosts a tree editor in a scrollable canvas and passes its notifications to the owner through
 * public delegate fields. Init wraps the given Tree in a TreeContext with a TreeStyle, creates a
 * TreeEditor, and attaches this control and treeCanvas to it as observers. Uninit undoes those
 * steps in reverse order and drops the editor. The editor calls back into DataChanged and
 * SelectionChanged, which raise the matching delegates and resize the canvas to the style's
 * minimum size so the surrounding ScrollViewer can scroll. Node additions come straight from the
 * Tree's NodeAdded event, not through the editor.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.WPF.GUI.TreeNamespace;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;
using ValneVio.Performance;
using Color = System.Windows.Media.Color;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Interaction logic for TreeUC.xaml
    /// </summary>
    public partial class TreeUC : UserControl, IObserver<
        TreeContext, TreeEditor, TreeSelection, TreeTool, TreeSubTool>
    {
        #region types
        public delegate void DSelectChanged(TreeSelection selection);
        public delegate void DDroped(TreeNode to, int index, object sender, DragEventArgs e);
        public delegate void DChanged(TreeNode item);
        public delegate void DAdded(TreeNode node);
        public delegate void DDeleted(TreeNode item);
        public delegate void DEdited(TreeNode item);
        public delegate void DVisibilityChanged(TreeNode item);
        public delegate void DHeaderContentDrawn(TreeNode node, DrawingContext dc, Rect area);
        /// <summary>
        /// handled is passed by ref so the owner can report that it consumed the press.
        /// </summary>
        public delegate void DHeaderContentClicked(TreeNode node, Point pos, Rect area, ref bool handled);
        #endregion
        #region variables
        Color tooltipTextColor = Colors.Gray;
        #endregion
        #region events
        /// <summary>
        /// These are public delegate fields rather than events, so assigning one with = replaces
        /// any earlier handler, and each call site checks for null first.
        /// </summary>
        public DSelectChanged SelectChanged = null;
        public DDroped Droped = null;
        public DChanged Changed = null;
        public DAdded Added = null;
        public DDeleted Deleted = null;
        public DEdited Edited = null;
        public DVisibilityChanged VisibilityChanged = null;
        public DHeaderContentDrawn HeaderContentDrawn;
        public DHeaderContentClicked HeaderContentClicked;
        #endregion
        #region reference_variables
        Tree tree;
        TreeEditor editor;
        #endregion
        #region properties
        public TreeEditor Editor => editor;
        public TreeStyle Style
        {
            get { return editor?.Context?.Style; }
        }
        public Color BackgroundTooltipTextColor
        {
            get => tooltipTextColor;
            set
            {
                tooltipTextColor = value;
                if (tooltipTextBlock != null) tooltipTextBlock.Foreground = new SolidColorBrush(value);
            }
        }
        public string BackgroundTooltipText
        {
            get => tooltipTextBlock.Text;
            set => tooltipTextBlock.Text = value;
        }
        #endregion
        #region constructors
        public TreeUC()
        {
            InitializeComponent();
            tooltipTextBlock.Foreground = new SolidColorBrush(tooltipTextColor);
        }
        public TreeUC(ValneVio.Abstract_Classes.Tree tree, int columns = 2, int itemWidth = 200, int headerContentWidth = 80, int itemHeaderHeight = 30)
        {
            InitializeComponent();
            Init(tree, columns, itemWidth, headerContentWidth, itemHeaderHeight);
        }
        #endregion
        /// <summary>
        /// Init must run before Uninit, key forwarding or drag and drop, because those use editor
        /// or tree. The parameterless constructor leaves this call to the caller.
        /// </summary>
        public void Init(ValneVio.Abstract_Classes.Tree tree, int columns = 2, int itemWidth = 200, int headerContentWidth = 80, int itemHeaderHeight = 30)
        {
            this.tree = tree;
            editor = new TreeEditor(new TreeContext(tree,
                new TreeStyle()
                {
                    Columns = columns,
                    ItemWidth = itemWidth,
                    HeaderContentWidth = headerContentWidth,
                    ItemHeaderHeight = itemHeaderHeight
                }, this));
            editor.Attach(this);
            editor.Attach(treeCanvas);
            tree.NodeAdded += Root_NodeAdded;
        }
        /// <summary>
        /// Unsubscribes and detaches in the reverse order of Init. After editor is set to null,
        /// FocusedKeyDown, FocusedKeyUp and CalculateCanvasSize return early, but the tree field is
        /// kept.
        /// </summary>
        public void Uninit()
        {
            tree.NodeAdded -= Root_NodeAdded;
            editor.Detach(treeCanvas);
            editor.Detach(this);
            editor = null;
        }
        public bool FocusedKeyDown(KeyEventArgs e)
        {
            if (editor == null) return false;
            return editor.KeyDown(e.Key);
        }
        public bool FocusedKeyUp(KeyEventArgs e)
        {
            if (editor == null) return false;
            return editor.KeyUp(e.Key);
        }
        /// <summary>
        /// Sizes the canvas from the current editor's style. Init assigns editor before attaching,
        /// so the editor is set by the time this runs.
        /// </summary>
        public void OnAttach(TreeEditor editor)
        {
            CalculateCanvasSize();
        }
        public void OnDetach(TreeEditor editor)
        {

        }
        /// <summary>
        /// A changed node whose ParentNode is null is reported through Deleted, and any other node
        /// through Changed. A changed Tree only resizes the canvas, and other objects are ignored.
        /// </summary>
        public void DataChanged(object changedObject)
        {
            if (changedObject is TreeNode)
            {
                TreeNode item = (TreeNode)changedObject;
                if (item.ParentNode == null)
                {
                    if (Deleted != null) Deleted(item);
                }
                else
                {
                    if (Changed != null) Changed(item);
                }
                CalculateCanvasSize();
            }
            else if (changedObject is Tree)
            {
                CalculateCanvasSize();
            }
        }
        public void SelectionChanged(object changedObject)
        {
            if (changedObject is TreeSelection)
            {
                TreeSelection selection = (TreeSelection)changedObject;
                if (SelectChanged != null) SelectChanged(selection);
                // The view scrolls to the selection only while the editor reports no mouse button
                // held, for example after keyboard navigation.
                if (!editor.MouseIsPressed) KeepItemOnView();
            }
            else if (changedObject is TreeAction)
            {
                TreeAction action = (TreeAction)changedObject;
                if (action.Type == TreeActionType.Edit)
                {
                    if (Edited != null) Edited(action.TreeItem);
                }
                if (action.Type == TreeActionType.VisibleChanged)
                {
                    if (VisibilityChanged != null) VisibilityChanged(action.TreeItem);
                    CalculateCanvasSize();
                }
            }
        }
        public void SelectedToolChanged()
        {

        }
        public void Refresh()
        {
            treeCanvas.Redraw();
        }
        /// <summary>
        /// Lets the owner draw a node's header content (HeaderContentDrawn).
        /// </summary>
        public void FormattedTextDrawCall(TreeNode node, DrawingContext dc, Rect area)
        {
            HeaderContentDrawn?.Invoke(node, dc, area);
        }
        /// <summary>
        /// Passes a press in a node's header content to the owner (HeaderContentClicked).
        /// </summary>
        public void MouseDownInNode(TreeNode node, Point pos, Rect area, ref bool handled)
        {
            HeaderContentClicked?.Invoke(node, pos, area, ref handled);
        }
        #region func
        /// <summary>
        /// Scrolls by the least amount that brings the first selected node fully into view, on each
        /// axis separately, with the system scroll bar thickness taken off the visible size.
        /// Example: VerticalOffset 100, viewHeight 300, and a node at top 380 that is 30 high.
        /// Since 100 + 300 - 30 = 370 &lt;= 380, the offset becomes 380 - 300 + 30 = 110, and the
        /// node's bottom at 410 lines up with the view's bottom edge.
        /// </summary>
        void KeepItemOnView()
        {
            TreeNode selectedItem = editor.Selection.SelectedFirst;
            if (selectedItem == null) return;
            int itemLeft, itemTop, itemWidth, itemHeight, viewHeight, viewWidth;
            Rect rect = editor.Context.RectOfNode(selectedItem);
            itemLeft = (int)rect.X;
            itemTop = (int)rect.Y;
            itemWidth = (int)rect.Width;
            itemHeight = (int)rect.Height;
            viewHeight = (int)(scrollViewer.ActualHeight - SystemParameters.HorizontalScrollBarHeight);
            viewWidth = (int)(scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth);
            if (itemTop < scrollViewer.VerticalOffset)
            {
                scrollViewer.ScrollToVerticalOffset(itemTop);
            }
            else if (scrollViewer.VerticalOffset + viewHeight - itemHeight <= itemTop)
            {
                scrollViewer.ScrollToVerticalOffset(itemTop - viewHeight + itemHeight);
            }
            if (itemLeft < scrollViewer.HorizontalOffset)
            {
                scrollViewer.ScrollToHorizontalOffset(itemLeft);
            }
            else if (scrollViewer.HorizontalOffset + viewWidth - itemWidth <= itemLeft)
            {
                scrollViewer.ScrollToHorizontalOffset(itemLeft - viewWidth + itemWidth);
            }
        }
        /// <summary>
        /// The canvas takes the style's minimum width and height as its explicit size, which the
        /// ScrollViewer uses as its scroll extent.
        /// </summary>
        void CalculateCanvasSize()
        {
            if (editor == null) return;
            TreeStyle style = editor.Context.Style;
            treeCanvas.Width = style.MinWidth;
            treeCanvas.Height = style.MinHeight;
        }
        /// <summary>
        /// When the style has AutoWidth set, a resize also redraws the canvas.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateCanvasSize();
            if (Style != null && Style.AutoWidth) Refresh();
        }
        private void Root_NodeAdded(TreeNode node)
        {
            if (Added != null) Added(node);
        }
        /// <summary>
        /// Drops are ignored unless Droped is set. If no node lies under the pointer, the tree's
        /// Root becomes the target. The target's Count is passed as the index, and the canvas is
        /// resized afterwards in case the handler added nodes.
        /// </summary>
        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (Droped == null) return;
            TreeNode item;
            Vector vec;
            Point pos = e.GetPosition(treeCanvas);
            if (!editor.Context.TreeNodeOnMouse(out item, out vec, pos))
                item = tree.Root;
            Droped(item, item.Count, sender, e);
            CalculateCanvasSize();
        }
        internal virtual void RaiseHeaderContentDrawn(ValneVio.Abstract_Classes.TreeNode node, System.Windows.Media.DrawingContext dc, System.Windows.Rect area)
        {
            if (this.HeaderContentDrawn != null)
            {
                this.HeaderContentDrawn(node, dc, area);
            }
        }
        /// <summary>
        /// Unlike MouseDownInNode, this resets handled to false before calling the handler, so with
        /// no handler it reports unhandled.
        /// </summary>
        internal virtual void RaiseHeaderContentClicked(ValneVio.Abstract_Classes.TreeNode node, System.Windows.Point pos, System.Windows.Rect area, ref bool handled)
        {
            handled = false;
            if (this.HeaderContentClicked != null)
            {
                this.HeaderContentClicked(node, pos, area, ref handled);
            }
        }
        #endregion
    }
}
