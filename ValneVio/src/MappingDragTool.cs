using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ValneVio.Abstract_Classes;
using ValneVio.WPF.GUI;

/// <summary>
/// The mapping tool to move datas
/// </summary>
sealed class MappingDragTool : MappingSubTool
{
    #region attributes

    /// <summary>
    /// The offset positions: the number to add to the cursor position.
    /// </summary>
    private Dictionary<DataMapping, int> deltaPositions = new Dictionary<DataMapping, int>();

    /// <summary>
    /// THe mouse position of click on left down.
    /// </summary>
    private Vector initialClickLDown;
    #endregion
    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">The related MappingEditor</param>
    public MappingDragTool(MappingEditor context) : base(context)
    {
    }
    #endregion
    #region overridden mouse routines
    /// <summary>
    /// The mouse left button down event
    /// </summary>
    /// <param name="position">The position over the children panel</param>
    /// <param name="isSelectionEnabled">The multi selection</param>
    /// <param name="isMappingEnabled">unused</param>
    /// <param name="isMailletEnabled">unused</param>
    /// <returns></returns>
    override public bool LeftMouseDown(Point position, bool isSelectionEnabled, bool isMappingEnabled, bool isMailletEnabled)
    {
        // Returns false when the click hits no mapping, and true otherwise so other sub-tools also
        // receive the event.
        base.LeftMouseDown(position, isSelectionEnabled, isMappingEnabled, isMailletEnabled);

        // get the mapping over the position
        Vector offset;
        int posInMapping;
        context.FromPoint(out posInMapping, out offset, position);
        // An empty spot yields null, which clears the whole selection.
        DataMapping dm = context.MappingList[posInMapping];
        if (dm == null)
        {
            // if no mapping, clear the selection
            deltaPositions.Clear();
            context.Selection.UnselectAll();
            return false; // false = do not send events to other MappingSubTool
        }

        // change the selection state if we are holding control 
        if (isSelectionEnabled && context.Selection.IsSelected(dm))  
        {
            context.Selection.Unselect(dm);
            deltaPositions.Remove(dm);                
            return true;  // true = send events to other MappingSubTool
        }

        // if selection and mapping not holding control, clear the selection first.
        if (!isSelectionEnabled && !context.Selection.IsSelected(dm))  
        {
            deltaPositions.Clear();
            context.Selection.UnselectAll();
        }

        context.Selection.Select(dm);
        // for each mapping, store it's distance from the cursor.
        foreach (DataMapping dmsel in context.Selection.Selected)
        {
            // Offsets are recomputed for the whole selection on every press, for example cursor 40
            // and mapping at 30 give 10.
            deltaPositions[dmsel] = posInMapping - context.MappingList[dmsel];
        }
        // Kept so later moves use the grab point inside the mapping, not its origin.
        initialClickLDown = offset;

        return true;
    }

    /// <summary>
    /// A mouse move event
    /// </summary>
    /// <param name="position">The position over the children panel</param>
    /// <param name="isMouseCaptured">True if mouse button is down</param>
    /// <param name="isSelectionEnabled"></param>
    /// <param name="isMappingEnabled"></param>
    /// <param name="isMailletEnabled"></param>
    override public void MouseMove(Point position, bool isMouseCaptured, bool isSelectionEnabled, bool isMappingEnabled, bool isMailletEnabled)
    {
        base.MouseMove(position, isMouseCaptured, isSelectionEnabled, isMappingEnabled, isMailletEnabled);
        if (!isMouseCaptured)
            return;

       foreach(DataMapping dmsel in context.Selection.Selected)
        {
            int newpos;
            // Assumes every selected mapping got an offset at the last press; a mapping selected
            // some other way would throw here.
            int oldpos =  deltaPositions[dmsel];

            int mouse;
            context.FromPoint(out mouse, position - initialClickLDown);

            // calculate the new position, put it in range if necessary
            if (mouse - oldpos < 0)
            {
                newpos = 0;
            }
            else
            {
                newpos = mouse - oldpos;
            }

            // Checked after the lower clamp, so a mapping larger than the list ends with a
            // negative start.
            if (context.MappingList.Size < newpos + dmsel.Size)
            {
                newpos = context.MappingList.Size - dmsel.Size;
            }
            
            // set the new position
            context.MappingList[dmsel] = newpos;
        }

        // Raised once after all the selected mappings are moved, not once per mapping.
        context.DataChanged(context.MappingList);
    }

    /// <summary>
    /// Event handler of the left button up
    /// </summary>
    /// <param name="position">The position over the children panel</param>
    /// <param name="isSelectionEnabled">unused</param>
    /// <param name="isMappingEnabled">unused</param>
    /// <param name="isMailletEnabled">unused</param>
    override public void LeftMouseUp(Point position, bool isSelectionEnabled, bool isMappingEnabled, bool isMailletEnabled)
    {
        base.LeftMouseUp(position, isSelectionEnabled, isMappingEnabled, isMailletEnabled);
    }

    /// <summary>
    /// Draw the tool
    /// </summary>
    /// <param name="drawingContext">The drawing context to draw into</param>
    override public void Draw(DrawingContext drawingContext)
    {
        base.Draw(drawingContext);
        
    }
    #endregion
}
