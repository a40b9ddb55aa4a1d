/*
 * Shows a DataMappingList as a grid of cells driven by a MappingEditor. Init builds the editor
 * around a MappingContext and attaches both this control and mappingCanvas as observers. It then
 * sizes the canvas and the row-label panel from the list size and the column count.
 * UpdateScrollViews and RedrawColumnTitles recompute the row count by ceiling division and switch
 * the scroll bars on or off; with AutoWidth set, the column count follows the scroller width.
 * Selection changes scroll the first selected mapping into view and are passed on through
 * SelectedChanged, and drops on the canvas become a cell index passed on through Drop.
 */
using ValneVio.Abstract_Classes;
using ValneVio.Editor;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Логика взаимодействия для DataMappingListUC.xaml
    /// </summary>
    public partial class DataMappingListUC : UserControl, IObserver<MappingContext, MappingEditor, MappingSelection, MappingTool, MappingSubTool>
    {
        /// <summary>
        /// These public delegate fields are invoked directly and stay null until a caller assigns
        /// them.
        /// </summary>
        public DSelectedChanged SelectedChanged;
        public DDrop Drop;
        private MappingEditor editor;
        private bool autoWidth = false;
        /// <summary>
        /// With this constructor the editor stays null, so Refresh, the scroll helpers and the key
        /// handlers do nothing, or return false, until Init is called.
        /// </summary>
        public DataMappingListUC()
        {
            InitializeComponent();
        }
        public DataMappingListUC(DataMappingList mappingList , int columns = 20, int itemWidth = 30, int itemHeight = 30)
        {
            InitializeComponent();
            Init(mappingList, columns, itemWidth, itemHeight);
        }

        public MappingEditor Editor => editor;
        public bool AutoWidth { get => autoWidth; set { autoWidth = value; } }

        public void Init(DataMappingList mappingList, int columns = 20, int itemWidth = 30, int itemHeight = 30)
        {
            // Each call builds a fresh editor and context from the given list and dimensions.
            editor = new MappingEditor(new MappingContext(mappingList, columns, itemWidth, itemHeight));
            editor.Attach(this);
            editor.Attach(mappingCanvas);

            // This is ceiling division: 45 cells in 20 columns give 3 rows, so with 30 px cells
            // the content is 600 × 90 px.
            int rows = (mappingList.Size + columns - 1) / columns;
            int w = (columns) * itemWidth;
            int h = (rows) * itemHeight;
            // Math.Max makes the canvas fill at least the visible scroller area, minus any scroll
            // bar that is shown.
            mappingCanvas.Width = Math.Max(w, compareW());
            mappingCanvas.Height = Math.Max(h, compareH());
            // The row-label panel is as tall as the content, so its labels line up with the rows.
            columnLabelPanel.Height = h;
            UpdateScrollViews();
            RedrawColumnTitles();

        }
        public void Refresh()
        {
            UpdateScrollViews();
            RedrawColumnTitles();
            // A column count of zero would make the canvas's row arithmetic meaningless, so the
            // redraw is skipped in that case.
            if (editor.Context.Columns != 0)
                mappingCanvas.Redraw();
        }
        public bool AddFromCursor(DataMapping item)
        {
            bool added = editor.AddFromCursor(item);
            DataMappingList mappingList = editor.Context.MappingList;
            // The cursor moves past the item: an item that starts at cell 4 with Size 3 puts it at
            // 7. It then steps forward over occupied cells to the first free one. This runs
            // whether or not the add succeeded.
            int oldCursorPos = (editor.Context.MappingList[item] + item.Size);
            int cursor = oldCursorPos;
            while (!mappingList.IsFree(cursor, 1))
                cursor++;
            editor.Context.Cursor = cursor;
            if (added)
                mappingCanvas.Redraw();
            return added;
        }

        #region observing operations
        /// <summary>
        /// Of the observer callbacks, only SelectionChanged does anything here.
        /// </summary>
        public void OnAttach(MappingEditor editor)
        {
        }
        public void OnDetach(MappingEditor editor)
        {
        }
        public void DataChanged(object changedObject)
        {
        }
        public void SelectionChanged(object changedObject)
        {
            // Auto-scrolling is skipped while the mouse button is held in the editor.
            if (!editor.MouseIsPressed)
                focusSelected();
            if (SelectedChanged != null)
                SelectedChanged(editor.Selection);
        }
        public void SelectedToolChanged()
        {
        }
        #endregion
        /// <summary>
        /// Gives the width actually visible for content; compareH does the same for height. Both
        /// take off the scroll bar size only while that bar is visible.
        /// </summary>
        private double compareW()
        {
            if (listScroller.VerticalScrollBarVisibility == ScrollBarVisibility.Visible)
                return listScroller.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            return listScroller.ActualWidth;
        }
        private double compareH()
        {
            if (listScroller.HorizontalScrollBarVisibility == ScrollBarVisibility.Visible)
                return listScroller.ActualHeight - SystemParameters.HorizontalScrollBarHeight;
            return listScroller.ActualHeight;
        }


        /// <summary>
        /// Scrolls the listScroller as little as needed to bring the first selected mapping into
        /// view.
        /// </summary>
        private void focusSelected()
        {
            int x, y, offsetX, offsetY;
            DataMapping mapping = editor.Selection.SelectedFirst;

            if (mapping == null)
                return;

            int index = editor.Context.MappingList[mapping];
            int column = index % editor.Context.Columns;
            // Example: index 47 with 20 columns and 30 px cells gives row 2 and column 7, so y =
            // 60 and x = 210.
            y = index / editor.Context.Columns * editor.Context.ItemHeight;
            x = column * editor.Context.ItemWidth;
            // The viewport size here always has the scroll bar size taken off, whether or not the
            // bar is visible.
            offsetY = (int)(listScroller.ActualHeight - SystemParameters.HorizontalScrollBarHeight);
            offsetX = (int)(listScroller.ActualWidth - SystemParameters.VerticalScrollBarWidth);

            // If the cell is above the view, its top is aligned with the top of the view. If its
            // bottom would fall below the view, it is scrolled so that its bottom edge meets the
            // bottom of the view.
            if (y < listScroller.VerticalOffset)
                listScroller.ScrollToVerticalOffset(y);
            else
            if (listScroller.VerticalOffset + offsetY - editor.Context.ItemHeight <= y)
                listScroller.ScrollToVerticalOffset(y - offsetY + editor.Context.ItemHeight);

            // The horizontal check uses the mapping's full width, so every cell it covers is
            // brought into view, not just its first cell.
            int tw = editor.Context.ItemWidth * mapping.Size;
            if (x < listScroller.HorizontalOffset)
                listScroller.ScrollToHorizontalOffset(x);


            else
            if (listScroller.HorizontalOffset + offsetX - tw <= x)
                listScroller.ScrollToHorizontalOffset(x - offsetX + tw);


        }

        /// <summary>
        /// Despite its name, this draws one label per row, showing the index of that row's first
        /// cell: with 20 columns the labels are "0", "20", "40" and so on. It also resizes the
        /// canvas the same way Init does.
        /// </summary>
        private void RedrawColumnTitles()
        {
            if (editor == null)
                return;
            if (editor.Context.Columns == 0)
                return;
            int completeFilledRowCount;
            int columns = editor.Context.Columns;
            int rows;
            int w = editor.Context.ItemWidth;
            int h = editor.Context.ItemHeight;

            DataMappingList mapping = editor.Context.MappingList;

            columnLabelPanel.Children.Clear();

            rows = (mapping.Size + columns - 1) / columns;
            int width = (columns) * w;
            int height = (rows) * h;

            mappingCanvas.Width = Math.Max(width, compareW());
            mappingCanvas.Height = Math.Max(height, compareH());
            columnLabelPanel.Height = height;
            double listBoxWidth = columnLabelPanel.Width;
            // The break at completeFilledRowCount == rows means exactly rows labels are added.
            for (completeFilledRowCount = 0; completeFilledRowCount <= rows; completeFilledRowCount++)
            {
                if (completeFilledRowCount == rows)
                    break;
                Label tmp = new Label
                {
                    Content = (completeFilledRowCount * columns).ToString(),
                    Foreground = Brushes.Black,
                    Width = listBoxWidth,
                    Height = h
                };
                columnLabelPanel.Children.Add(tmp);
            }

        }
        /// <summary>
        /// Does nothing before layout has given the scroller a width. Shows each scroll bar only
        /// when the content is larger than the scroller in that direction.
        /// </summary>
        private void UpdateScrollViews()
        {
            if (editor == null)
                return;
            if (editor.Context.Columns == 0 || listScroller.ActualWidth == 0)
                return;

            if(autoWidth)
            {
                // With autoWidth, as many whole columns as fit are used; a 310 px width with 30 px
                // items gives 10 columns, and a width below one item still keeps 1.
                editor.Context.Columns = Math.Max(1, (int)listScroller.ActualWidth / editor.Context.ItemWidth);
                // The titles must be redrawn here because a new column count changes both the row
                // count and the label values.
                RedrawColumnTitles();
                if (editor.Context.Columns != 0)
                    mappingCanvas.Redraw();
            }

            DataMappingList mapping = editor.Context.MappingList;
            int columns = editor.Context.Columns;
            int width = editor.Context.ItemWidth;
            int height = editor.Context.ItemHeight;
            // Uses the column count that the AutoWidth branch may just have changed.
            int rows = (mapping.Size + columns - 1) / columns;
            int w = (columns) * width;
            int h = (rows) * height;
            if (w <= listScroller.ActualWidth)
            {
                listScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                titleScroller.Height = Math.Max(0, ActualHeight);
            }
            else
            {
                listScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                // The title column is shortened by the scroll bar height, so its labels stay
                // aligned with the visible rows above the bar.
                titleScroller.Height = Math.Max(0, ActualHeight - SystemParameters.HorizontalScrollBarHeight);
            }
            if (h <= listScroller.ActualHeight)
            {
                listScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                listScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
        }

        /// <summary>
        /// Returns the editor's result for the key, or false before Init.
        /// </summary>
        public bool FocusedKeyDown(KeyEventArgs e)
        {
            if (editor == null)
                return false;
            return editor.KeyDown(e.Key);
        }
        public bool FocusedKeyUp(KeyEventArgs e)
        {
            if (editor == null)
                return false;
            return editor.KeyUp(e.Key);
        }

        /// <summary>
        /// Attaches this control again after an Unloaded detach; the IsAttached check keeps it from
        /// being attached twice.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (editor == null)
                return;
            if (!editor.IsAttached(this))
                editor.Attach(this);

            
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (editor == null)
                return;
            // Only this control is detached; mappingCanvas stays attached to the editor.
            editor.Detach(this);
        }

        private void listScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender != listScroller)
                return;
            // Keeps the row labels scrolled vertically in step with the grid.
            titleScroller.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollViews();
        }

        private void mappingCanvas_Drop(object sender, DragEventArgs e)
        {
            Point p = e.GetPosition(mappingCanvas);

            // Converts the drop point to a cell index. An index equal to Size, one past the last
            // cell, is still passed on; only larger indexes are rejected.
            editor.Context.FromPoint(out int index, p);

            if (editor.Context.MappingList.Size < index)
                return;
            if(Drop != null)
                Drop(index, sender, e);
            
        }

        public delegate void DDrop(int to, object sender, DragEventArgs e);
        public delegate void DSelectedChanged(MappingSelection selection);
    }
}
