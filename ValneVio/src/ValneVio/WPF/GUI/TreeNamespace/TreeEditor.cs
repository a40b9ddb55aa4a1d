/*
 * Editor for a tree context with a single TreeTool, which is selected as soon as the editor is
 * constructed.
 */
using ValneVio.Editor;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeEditor : Editor<TreeContext, TreeEditor, TreeSelection, TreeTool, TreeSubTool>
    {

        public TreeEditor(TreeContext context)
                : base(context)
        {
            tools = new TreeTool[] { new TreeTool(this) };

            this.SelectedTool = tools[0];
        }
    }
}
