/*
 * Routes left-button gestures among three sub-tools. On a press, MappingDragTool is asked first
 * and stays current if it accepts the press; otherwise MappingSelectTool becomes current and the
 * base Tool handles the press. On release, the base finishes the gesture with the current
 * sub-tool, and then the plain MappingSubTool, whose double-click selects matching mappings,
 * becomes current again.
 */
using ValneVio.Editor;

namespace ValneVio.WPF.GUI
{
    public class MappingTool : Tool<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        private MappingSubTool dragNormalLayerGroupSub;
        private MappingDragTool dragMultiLayerGroupSub;
        private MappingSelectTool dragMappingScaleSub;

        public MappingTool(MappingEditor editor) : base(editor)
        {
            dragNormalLayerGroupSub = new MappingSubTool(editor);
            dragMultiLayerGroupSub = new MappingDragTool(editor);
            dragMappingScaleSub = new MappingSelectTool(editor);
            // For this array initializer to compile, MappingDragTool and MappingSelectTool must
            // both convert to MappingSubTool.
            subTools = new MappingSubTool[] { dragNormalLayerGroupSub, dragMultiLayerGroupSub, dragMappingScaleSub };
        }

        public override bool LeftMouseDown(System.Windows.Point pos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            if(dragMultiLayerGroupSub.LeftMouseDown(pos, ctrlIsDown, altIsDown, shiftIsDown))
            {
                SelectedSubTool = dragMultiLayerGroupSub;
                return true;
            }
            SelectedSubTool = dragMappingScaleSub;
            base.LeftMouseDown(pos, ctrlIsDown, altIsDown, shiftIsDown);
            return true;
        }
        public override void LeftMouseUp(System.Windows.Point pos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            base.LeftMouseUp(pos, ctrlIsDown, altIsDown, shiftIsDown);
            SelectedSubTool = dragNormalLayerGroupSub;
        }
    }
}
