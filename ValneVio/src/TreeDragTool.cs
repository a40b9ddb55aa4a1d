/*
 * Handles mouse and key input for a tree editor. A left click is tested against a node's hidden,
 * edit, delete and header-content rectangles in that order; otherwise it changes the selection and
 * records where the node was grabbed. Once the pointer moves past a threshold with the button
 * down, movable selected nodes go into dragNodes, and their original parent and index are stored
 * in pendingMoves. Each later move picks a drop target to highlight. Mouse-up or Escape ends the
 * drag through FinishDrag, which places the nodes and then calls RestoreDraggedNodes for whatever
 * is still in dragNodes.
 */
using ValneVio.Abstract_Classes;
using ValneVio.WPF;
using ValneVio.WPF.GUI;
using ValneVio.WPF.GUI.TreeNamespace;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;


/// <summary>
/// TreeEditSubTool for selecting/hiding/editing/dragging TreeNode
/// </summary>
/// 
internal sealed class TreeDragTool : TreeSubTool
{
    /// <summary>
    /// The node highlighted by DrawBackgroundRectangle during a drag. It is null when no allowed
    /// target was found.
    /// </summary>
    private TreeNode dropTarget;
    private bool isDragging;
    /// <summary>
    /// Temporary parent for the nodes being dragged. Draw renders its children at the mouse
    /// position.
    /// </summary>
    private DragSelectionNode dragNodes = new DragSelectionNode();
    /// <summary>
    /// Original parent and index of each dragged node, keyed by node. RestoreDraggedNodes uses it
    /// to put nodes back.
    /// </summary>
    private Dictionary<TreeNode, PendingMove> pendingMoves = new Dictionary<TreeNode, PendingMove>();
    /// <summary>
    /// Position of the mouse within the grabbed node at mouse-down. Draw subtracts it so the
    /// dragged block keeps the same offset from the cursor.
    /// </summary>
    private Vector grabOffset = new Vector(0, 0);
    /// <summary>
    /// The drag starts only once MouseMoving's length is greater than this value.
    /// </summary>
    private int dragThreshold = 10;
    /// <summary>
    /// Set when a click reaches the selection logic. FinishDrag clears it, so a new press is needed
    /// before another drag can start.
    /// </summary>
    private bool canDrag = true;

    public TreeDragTool(TreeEditor editor) : base(editor) { }


    /// <summary>
    /// Returns false after clicking empty space, which clears the selection, or when the header
    /// content handled the click. Otherwise it returns true.
    /// </summary>
    public override bool LeftMouseDown(Point mouseLocation, bool isControlKeyDown, bool isShiftKeyDown, bool isAltKeyDown)
    {
        base.LeftMouseDown(mouseLocation, isControlKeyDown, isShiftKeyDown, isAltKeyDown);

        TreeNode node;
        Vector offset;
        if (!editor.Context.TreeNodeOnMouse(out node, out offset, mouseLocation))
        {
            context.Selection.UnselectAll();
            return false;
        }

        // offset is relative to the node, so it is tested against the style's per-node rectangles.
        Point p = new Point(offset.X, offset.Y);

        Rect r = editor.Context.Style.HiddenRect(node);
        if (r.Contains(p))
        {
            HiddenRectMouse(node);
            return true;
        }

        r = editor.Context.Style.EditRect(node);
        if (r.Contains(p))
        {
            context.SelectionChanged(new TreeAction(TreeActionType.Edit, node));
            return true;
        }

        r = editor.Context.Style.DeleteRect(node);
        if (r.Contains(p))
        {
            // Deleting unselects the node and any selected node it contains, then removes it from its parent.
            for (int i = context.Selection.SelectedCount - 1; i >= 0; --i)
            {
                // The loop runs backwards because Unselect removes entries and would shift the
                // indices still to be visited.
                if (node.Contains(context.Selection[i]))
                {
                    context.Selection.Unselect(context.Selection[i]);
                }
            }
            if (context.Selection.IsSelected(node))
            {
                context.Selection.Unselect(node);
            }
            node.ParentNode.Remove(node);
            context.DataChanged(node);
            return true;
        }

        r = editor.Context.Style.HeaderContentRect(node);
        if (r.Contains(p))
        {
            bool isHandled = false;
            // The point is passed relative to the header content rectangle, not the node.
            context.UserControl.MouseDownInNode(node, new Point(p.X - r.X, p.Y - r.Y), r, ref isHandled);
            if (isHandled)
            {
                // When the content consumed the click, the selection and grab offset are left as
                // they were.
                return false;
            }
        }

        canDrag = true;

        if (isControlKeyDown)
        {//<--Ctrl Key Down
            if (context.Selection.IsSelected(node))
            {
                context.Selection.Unselect(node);
            }
            else
            {
                context.Selection.Select(node);
            }
        }
        else
        {
            // A plain click on an unselected node replaces the selection. A click on an already
            // selected node keeps the other selected nodes, so the whole group can be dragged.
            if (!context.Selection.IsSelected(node))
            {
                context.Selection.UnselectAll();
            }

            context.Selection.Select(node);
        }

        grabOffset = offset;
        return true;
    }

    public override void MouseMove(Point mouseLocation, bool isLeftButtonDown, bool isControlKeyDown, bool isShiftKeyDown, bool isAltKeyDown)
    {
        base.MouseMove(mouseLocation, isLeftButtonDown, isControlKeyDown, isShiftKeyDown, isAltKeyDown);

        if (!isLeftButtonDown || !canDrag)
        {
            return;
        }

        // For example, with a threshold of 10, moving 11 units from the press starts the drag,
        // while moving 10 does not.
        if (!isDragging && dragThreshold < MouseMoving.Length)
        {
            StartDrag();
        }

        TreeNode node;
        Vector offset;
        if (!editor.Context.TreeNodeOnMouse(out node, out offset, mouseLocation))
        {
            return;
        }

        // The target is chosen in this order: the node itself accepting a direct add, then an add
        // with a missing node, then an add with a moving destination, then the nearest ancestor
        // accepting a direct add. FinishDrag follows the same order.
        TreeNode target = node;
        List<TreeNode> nodes = dragNodes.AllNodes;
        bool isAllowed = target.IsAllowedToAdd(nodes);
        if (!isAllowed)
        {
            TreeNode missingNode;
            isAllowed = target.IsAllowedToAddWithMissingNode(out missingNode, nodes);
        }
        if (!isAllowed)
        {
            TreeNode destination;
            isAllowed = target.IsAllowedToAddWithMovingDestination(out destination, nodes);
        }
        if (!isAllowed)
        {
            // If no ancestor accepts, the loop ends with target null, so dropTarget becomes null.
            for (target = target.ParentNode; target != null; target = target.ParentNode)
            {
                if (target.IsAllowedToAdd(nodes))
                {
                    isAllowed = true;
                    break;
                }
            }
        }

        dropTarget = isAllowed ? target : null;
    }

    public override void LeftMouseUp(Point mouseLocation, bool isControlKeyDown, bool isShiftKeyDown, bool isAltKeyDown)
    {
        base.LeftMouseUp(mouseLocation, isControlKeyDown, isShiftKeyDown, isAltKeyDown);

        if (isDragging)
        {
            FinishDrag();
        }

        // Cleared so no highlight is left over after the button is released.
        dropTarget = null;
    }

    public override bool KeyDown(Key key, uint flags)
    {

        if (key == Key.Escape)
        {
            // Putting the nodes back first means FinishDrag only resets the drag state. The pair
            // runs even when no drag is active, which still clears canDrag.
            RestoreDraggedNodes();
            FinishDrag();
        }
        else if (key == Key.Delete)
        {
            // The selection is copied before UnselectAll so the removal loop does not iterate a
            // collection that unselecting changes.
            List<TreeNode> tempList = new List<TreeNode>();
            foreach (TreeNode selectedNode in this.context.Selection.Selected)
                tempList.Add(selectedNode);
            this.context.Selection.UnselectAll();
            foreach (TreeNode selectedNode in tempList)
            {
                this.context.Tree.Remove(selectedNode);
            }

        }
        else if (key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
        {
            this.context.Selection.SelectedAll();
        }

        // Every key, including the handled ones, is also passed to the base tool.
        return base.KeyDown(key, flags);
    }

    public override void Draw(DrawingContext dc)
    {
        base.Draw(dc);

        TreeStyle style = context.Style;
        // The block is one item wide plus the left and right margins, and as tall as ContentHeight
        // of dragNodes. When nothing is dragged, dragNodes has no children to draw.
        DrawChildren(dc, dragNodes, new Rect(MouseMovePos.X - grabOffset.X, MouseMovePos.Y - grabOffset.Y,
            style.ItemWidth + style.ItemMargin.Left + style.ItemMargin.Right, style.ContentHeight(dragNodes)));
    }

    /// <summary>
    /// Flips the hidden flag. When the node becomes hidden, any selected node it contains is
    /// unselected, so nothing hidden stays selected.
    /// </summary>
    private void HiddenRectMouse(TreeNode node)
    {
        node.IsHidden = !node.IsHidden;

        if (node.IsHidden)
        {
            for (int i = context.Selection.SelectedCount - 1; i >= 0; --i)
            {
                if (node.Contains(context.Selection[i]))
                {
                    context.Selection.Unselect(context.Selection[i]);
                }
            }
        }
        context.SelectionChanged(new TreeAction(TreeActionType.VisibleChanged, node));
    }

    private void StartDrag()
    {
        if (context.Selection == null)
        {
            return;
        }

        isDragging = true;

        // Only nodes with AllowMoving are lifted. The parent and index are read before
        // dragNodes.Add, so they describe the node's place before the drag.
        foreach (TreeNode node in context.Selection.Selected)
        {
            if (node.AllowMoving)
            {
                pendingMoves.Add(node, new PendingMove { originalParent = node.ParentNode, originalIndex = node.ParentNode.IndexOf(node) });
                dragNodes.Add(node);
            }
        }
    }

    /// <summary>
    /// Re-inserts the nodes in ascending order of original index so each lands back at its recorded
    /// position. Example: the parent was [A,B,C,D] and B(1) and D(3) were dragged, leaving [A,C]. B
    /// goes in at 1, giving [A,B,C], then D goes in at 3, giving [A,B,C,D]. The while loop ends
    /// only when dragNodes is empty.
    /// </summary>
    private void RestoreDraggedNodes()
    {
        List<TreeNode> restored = new List<TreeNode>();
        int index = 0;
        while (dragNodes.Count != 0)
        {
            for (int i = dragNodes.Count - 1; 0 <= i; i--)
            {
                TreeNode node = dragNodes[i];
                if (pendingMoves[node].originalIndex == index)
                {
                    restored.Add(node);
                    dragNodes.Remove(node);
                }
            }
            index++;
        }

        foreach (TreeNode node in restored)
        {
            PendingMove move = pendingMoves[node];
            move.originalParent.Insert(move.originalIndex, node);
        }

        context.DataChanged(context.Tree);
    }

    private void FinishDrag()
    {
        // Both flags are cleared first, so no further drag or drop highlight happens for this
        // press.
        canDrag = false;
        isDragging = false;

        List<TreeNode> nodes = new List<TreeNode>();
        foreach (TreeNode node in dragNodes.Nodes)
        {
            nodes.Add(node);
        }

        // Falls back to the tree root when the mouse is not over a node.
        TreeNode target = editor.Context.Tree.Root;

        TreeNode nodeOnMouse;
        Vector offset;
        if (editor.Context.TreeNodeOnMouse(out nodeOnMouse, out offset, MouseMovePos))
        {
            target = nodeOnMouse;
            // A hidden drop target is shown again so the moved nodes are visible.
            if (nodeOnMouse.IsHidden)
            {
                nodeOnMouse.IsHidden = false;
            }
        }

        TreeNode missingNode;
        TreeNode destination;
        if (target.IsAllowedToAdd(nodes))
        {
            foreach (TreeNode node in nodes)
            {
                target.Add(node);
            }
        }
        else if (target.IsAllowedToAddWithMissingNode(out missingNode, nodes))
        {
            // The missing node is added to the target, and the dragged nodes go under the missing
            // node.
            target.Add(missingNode);
            foreach (TreeNode node in nodes)
            {
                missingNode.Add(node);
            }
        }
        else if (target.IsAllowedToAddWithMovingDestination(out destination, nodes))
        {
            // The destination takes the target's former index in its parent and holds both the
            // target and the dragged nodes.
            TreeNode parent = target.ParentNode;
            int index = parent.IndexOf(target);
            destination.Add(target);
            foreach (TreeNode node in nodes)
            {
                destination.Add(node);
            }
            parent.Insert(index, destination);
        }
        else
        {
            // If no ancestor accepts the nodes, nothing is placed here.
            for (TreeNode ancestor = target.ParentNode; ancestor != null; ancestor = ancestor.ParentNode)
            {
                if (ancestor.IsAllowedToAdd(nodes))
                {
                    ancestor.Add(nodes);
                    break;
                }
            }
        }

        // Any nodes still held in dragNodes go back to their original places before the drag state
        // is cleared.
        RestoreDraggedNodes();
        dragNodes.Clear();
        pendingMoves.Clear();
    }

    protected override void DrawBackgroundRectangle(DrawingContext dc, TreeNode node, Brush background, Pen pen, Rect rect)
    {
        // Only the current drop target is painted with the selected background while dragging;
        // other nodes use their normal brush.
        if (isDragging && ReferenceEquals(node, dropTarget))
        {
            WPFUtils.DrawRectangle(dc, new SolidColorBrush(context.Style.SelectedBackground), pen, rect, context.Style.CornerRadius);
            return;
        }

        WPFUtils.DrawRectangle(dc, background, pen, rect, context.Style.CornerRadius);
    }

    /// <summary>
    /// Where a dragged node came from, stored per node in pendingMoves.
    /// </summary>
    private struct PendingMove
    {
        public int originalIndex;
        public TreeNode originalParent;
    }
}
