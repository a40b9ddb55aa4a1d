using ValneVio.Abstract_Classes;

/// <summary>
/// Holds the nodes that are being dragged
/// </summary>
internal sealed class DragSelectionNode : TreeNode
{
    /// <summary>
    /// Container node; tree behaviour comes from TreeNode.
    /// </summary>
    public DragSelectionNode()
    {
    }
}
