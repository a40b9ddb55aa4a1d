/*
 * On double-click, hit-tests the mouse position and clears the selection. If a mapping lies under
 * the cursor, it then selects every mapping in the context's list whose Compare matches that
 * mapping; a miss only clears the selection. Draw paints nothing.
 */
using ValneVio.Abstract_Classes;
using ValneVio.Editor;
using System.Windows;
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    public class MappingSubTool : SubTool<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        public MappingSubTool(MappingEditor editor) : base(editor)
        {
        }
        public override void Draw(DrawingContext dc)
        {
        }
        public override void DoubleClick(Point mousePos, bool ctrlIsDown, bool altIsDown, bool shiftIsDown)
        {
            // Only the index is used; the second out value is discarded.
            context.FromPoint(out int mouseHoldingIndex, out _, mousePos);
            DataMapping dataMappingOfMouse = context.MappingList[mouseHoldingIndex];
            if (dataMappingOfMouse == null)
            {
                context.Selection.UnselectAll();
                return;
            }
            editor.Selection.UnselectAll();
            //マウスのあるマッピングと同じマッピングを選択
            foreach (var map in editor.Context.MappingList.Dictionary)
            {
                if (map.Value.Compare(dataMappingOfMouse))
                {
                    context.Selection.Select(map.Value);
                }
            }
        }
    }
}
