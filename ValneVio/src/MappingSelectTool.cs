/*
 * Implements the mapping editor's select tool. A left click that barely moves sets the cursor
 * cell, and a drag selects every mapping whose cells touch the dragged rectangle. Positions come
 * from the base MappingSubTool's press and move tracking. Cells are laid out row by row, so a cell
 * index splits into column (index % Columns) and row (index / Columns).
 */
using System;
using System.Windows;
using System.Windows.Media;

using ValneVio.WPF.GUI;

internal sealed class MappingSelectTool : MappingSubTool
{
    /// <summary>
    /// The maximum movement in each axis for a press and release to count as a click rather than a
    /// drag.
    /// </summary>
    public double tolerance = 8.0;
    public MappingSelectTool(MappingEditor editor) : base(editor)
    {
    }

    public override bool LeftMouseDown(Point position, bool shift, bool ctrl, bool alt)
    {
        base.LeftMouseDown(position, shift, ctrl, alt);
        return true;
    }

    public override void LeftMouseUp(Point position, bool shift, bool ctrl, bool alt)
    {
        base.LeftMouseUp(position, shift, ctrl, alt);
        // When the cursor is in use, a release within tolerance of the press counts as a click and
        // only moves the cursor.
        if (this.context.UseCursor && Math.Abs(this.MouseDownPos.X - this.MouseMovePos.X) < this.tolerance && Math.Abs(this.MouseDownPos.Y - this.MouseMovePos.Y) < this.tolerance)
        {
            int cursorIndex;
            this.editor.Context.FromPoint(out cursorIndex, position);
            this.context.Cursor = cursorIndex;
            return;
        }

        // A drag replaces the selection rather than adding to it.
        this.context.Selection.UnselectAll();
        Point mouseDownPos = this.MouseDownPos;
        Point mouseMovePos = this.MouseMovePos;
        // Both corners are clamped into 0 to AreaWidth - 1 and 0 to AreaHeight - 1, so FromPoint
        // gets a point inside the area even when the drag left it.
        if (mouseDownPos.X < 0.0)
        {
            mouseDownPos.X = 0.0;
        }

        if (mouseDownPos.Y < 0.0)
        {
            mouseDownPos.Y = 0.0;
        }

        if ((double)this.context.AreaWidth <= mouseDownPos.X)
        {
            mouseDownPos.X = (double)(this.context.AreaWidth - 1);
        }

        if ((double)this.context.AreaHeight <= mouseDownPos.Y)
        {
            mouseDownPos.Y = (double)(this.context.AreaHeight - 1);
        }

        if (mouseMovePos.X < 0.0)
        {
            mouseMovePos.X = 0.0;
        }

        if (mouseMovePos.Y < 0.0)
        {
            mouseMovePos.Y = 0.0;
        }

        if ((double)this.context.AreaWidth <= mouseMovePos.X)
        {
            mouseMovePos.X = (double)(this.context.AreaWidth - 1);
        }

        if ((double)this.context.AreaHeight <= mouseMovePos.Y)
        {
            mouseMovePos.Y = (double)(this.context.AreaHeight - 1);
        }

        int topLeft;
        // Three corners are enough: top-left gives the first column and row, top-right the last
        // column, and bottom-right the last row.
        this.context.FromPoint(out topLeft, new Point(Math.Min(mouseDownPos.X, mouseMovePos.X), Math.Min(mouseDownPos.Y, mouseMovePos.Y)));
        int topRight;
        this.context.FromPoint(out topRight, new Point(Math.Max(mouseDownPos.X, mouseMovePos.X), Math.Min(mouseDownPos.Y, mouseMovePos.Y)));
        int bottomRight;
        this.context.FromPoint(out bottomRight, new Point(Math.Max(mouseDownPos.X, mouseMovePos.X), Math.Max(mouseDownPos.Y, mouseMovePos.Y)));
        int firstColumn = topLeft % this.context.Columns;
        int lastColumn = topRight % this.context.Columns;
        int firstRow = topLeft / this.context.Columns;
        int lastRow = bottomRight / this.context.Columns;
        // A mapping occupies Size consecutive cells starting at its key and is selected if any of
        // them falls inside the column and row ranges. With 10 columns and corners 23 and 47
        // (columns 3 to 7, rows 2 to 4), a mapping at 40 of size 5 is selected because cell 43
        // lies at column 3, row 4.
        foreach (System.Collections.Generic.KeyValuePair<int, ValneVio.Abstract_Classes.DataMapping> keyValuePair in this.context.MappingList.Dictionary)
        {
            for (int i = keyValuePair.Key; i < keyValuePair.Key + keyValuePair.Value.Size; i++)
            {
                int column = i % this.context.Columns;
                int row = i / this.context.Columns;
                if (firstColumn <= column && column <= lastColumn && firstRow <= row && row <= lastRow)
                {
                    this.context.Selection.Select(keyValuePair.Value);
                    // Stops at the first matching cell, so each mapping is selected once.
                    break;
                }
            }
        }
    }

    public override void Draw(System.Windows.Media.DrawingContext drawingContext)
    {
        base.Draw(drawingContext);
        // No rectangle is drawn while the movement stays inside the click tolerance.
        if (Math.Abs(this.MouseDownPos.X - this.MouseMovePos.X) < this.tolerance && Math.Abs(this.MouseDownPos.Y - this.MouseMovePos.Y) < this.tolerance)
        {
            return;
        }

        System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(byte.MaxValue, byte.MaxValue, byte.MaxValue)), 2.0);
        // Draws a white 2-pixel outline over a white fill at alpha 50 of 255, so the cells
        // underneath stay visible.
        SolidColorBrush fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(50, byte.MaxValue, byte.MaxValue, byte.MaxValue));
        drawingContext.DrawRectangle(fill, pen, new System.Windows.Rect(Math.Min(this.MouseDownPos.X, this.MouseMovePos.X), Math.Min(this.MouseDownPos.Y, this.MouseMovePos.Y), Math.Abs(this.MouseMoving.X), Math.Abs(this.MouseMoving.Y)));
    }
}
