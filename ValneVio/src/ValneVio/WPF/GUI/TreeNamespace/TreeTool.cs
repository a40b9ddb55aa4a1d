/*
 * Routes left-button presses on the tree between a click sub-tool and a moving sub-tool, keeping
 * the click sub-tool active whenever the moving one doesn't take the press.
 */
using System.Windows;
using ValneVio.Abstract_Classes;
using ValneVio.Editor;

namespace ValneVio.WPF.GUI.TreeNamespace
{
    public class TreeTool : Tool<TreeContext, TreeEditor,TreeSelection, TreeTool, TreeSubTool>
    {
        TreeDragTool clickSubTool;
        TreeSubTool movingSubTool;

        public TreeTool(TreeEditor editor)
            : base(editor)
        {
            // Both sub-tools are listed in subTools, the click sub-tool first, and the click
            // sub-tool starts selected.
            ClickSubTool = new TreeDragTool(editor);
            MovingSubTool = new TreeSubTool(editor);
            subTools = new TreeSubTool[]
            {
                ClickSubTool, MovingSubTool
            };

             SelectedSubTool= ClickSubTool;
        }

        public override bool LeftMouseDown(Point pos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            // The moving sub-tool is asked first and kept active only if it reports the press
            // handled. Otherwise the click sub-tool is selected before base.LeftMouseDown runs.
            // The method always returns true.
            if (MovingSubTool.LeftMouseDown(pos, ctrlIsDown, altIsDown, shiftIsDown))
            {
                SelectedSubTool = MovingSubTool;
                return true;
            }

            SelectedSubTool = ClickSubTool;
            base.LeftMouseDown(pos, ctrlIsDown, altIsDown, shiftIsDown);

            return true;
        }

        public override void LeftMouseUp(Point pos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            // The base handles the release first, and then the click sub-tool is restored for the
            // next press.
            base.LeftMouseUp(pos, ctrlIsDown, altIsDown, shiftIsDown);
            SelectedSubTool = ClickSubTool;
        }


        /// <summary>
        /// Typed as TreeDragTool, which is stored in the TreeSubTool array and so derives from
        /// TreeSubTool.
        /// </summary>
        private TreeDragTool ClickSubTool
        {
            get
            {
                return clickSubTool;
            }
            set
            {
                clickSubTool = value;
            }

        }


        private TreeSubTool MovingSubTool
        {
            get
            {
                return movingSubTool;
            }
            set
            {
                movingSubTool = value;
            }

        }
    }
}
