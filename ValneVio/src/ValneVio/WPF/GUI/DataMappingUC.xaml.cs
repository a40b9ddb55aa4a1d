/*
 * Edits one DataMapping as a horizontal strip of Size cells under column titles. Items are drawn
 * as DataMappingItemUC controls, and an optional trash panel sits beside the strip. Redraw
 * rebuilds everything from the mapping; it runs on load, on enable changes, on the mapping's
 * Changed event and after each drop edit. A drag starts from an item's MouseDown. A drop on
 * another item swaps the two or restores from trash, a drop on the canvas moves the item to
 * position 0 or restores it, and a drop on the trash area moves the item there. The array
 * constructor merges several mappings into a new one when all of them share the same item titles.
 */
using ValneVio.Abstract_Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ValneVio.WPF.GUI
{
    /// <summary>
    /// Логика взаимодействия для DataMappingUC.xaml
    /// </summary>
    public partial class DataMappingUC : UserControl
    {

        /// <summary>
        /// Re-raised with the same arguments whenever the bound mapping reports a change.
        /// </summary>
        public DataMapping.DChanged Changed;
        /// <summary>
        /// Only read and cleared in OnMouseUp.
        /// </summary>
        private bool dragged;
        private DataMapping dataMapping;
        /// <summary>
        /// Leaves dataMapping null, so Redraw draws nothing until Init supplies a mapping.
        /// </summary>
        public DataMappingUC()
        {
            dataMapping = null;
            InitializeComponent();
        }

        public DataMappingUC(DataMapping dataMapping)
        {
            this.dataMapping = dataMapping;
            dataMapping.Changed += DataMapping_Changed;
            InitializeComponent();
        }
        /// <summary>
        /// Builds one combined mapping from several mappings; if they can't be combined,
        /// dataMapping stays null and the control draws nothing.
        /// </summary>
        public DataMappingUC(DataMapping[] mappings)
        {            
            uint allSize = 0;
            ushort minSize = ushort.MaxValue;
            ushort maxSize = 0;

            bool useTrash = false;

            List<string> title = new List<string>();


            
            // Collects the following: UseTrash is set if any mapping uses it, MinSize is the
            // smallest, MaxSize is the largest, and sizes are summed.
            foreach (DataMapping m in mappings)
            {
                if (m.UseTrash)
                    useTrash = true;
                if (minSize > m.MinSize)
                    minSize = m.MinSize;
                if (maxSize < m.MaxSize)
                    maxSize = m.MaxSize;
                allSize += m.Size;


                // Each title index is taken from the first mapping large enough to have it. For
                // example, sizes 3 then 5 take titles 0–2 from the first mapping and titles 3–4
                // from the second.
                for (int i = title.Count; i < m.Size; i++)
                    title.Add(m.ColumnTitles[i]);
            }
            // Every later mapping is compared with the first one. Both must have the same item
            // count, and each of its titles must appear among the first mapping's titles; order is
            // ignored. An empty array counts as not equal.
            bool isEquals = true;
            DataMapping tmp = mappings.Length > 0 ? mappings[0] : null;
            for (int i = 1; i < mappings.Length; i++)
            {
                DataMapping current = mappings[i];
                if (current.GUIItems.Count != tmp.GUIItems.Count)
                {
                    isEquals = false;
                    break;
                }
                int count = 0;
                for (int j = 0; j < current.GUIItems.Count; j++)
                {
                    for (int k = 0; k < tmp.GUIItems.Count; k++)
                    {
                        if(current.GUIItems[j].Title == tmp.GUIItems[k].Title)
                        {
                            count++;
                            break;
                        }
                    }
                }
                if(count != current.GUIItems.Count)
                {
                    isEquals = false;
                    break;
                }
            }
            if (mappings.Length == 0)
                isEquals = false;

            if(!isEquals)
            {
                InitializeComponent();
                return;
            }

            // Groups mappings whose item titles match in the same order and counts each group's
            // members. j only advances when nothing was removed. Indexing by k stays in range
            // because the item counts were already checked to be equal.
            List<DataMapping> similarMappings = new List<DataMapping>();
            List<ushort> similarCount = new List<ushort>();

            foreach (DataMapping m in mappings)
            {
                similarMappings.Add(m);
                similarCount.Add(1);
            }

            for (int i = 0; i < similarMappings.Count; i++)
            {
                for (int j = i + 1; j < similarMappings.Count;)
                {
                    
                    bool isSimilar = true;
                    for (int k = 0; k < similarMappings[i].GUIItems.Count; k++)
                    {
                        if (similarMappings[i].GUIItems[k].Title != similarMappings[j].GUIItems[k].Title)
                        {
                            isSimilar = false;
                            break;
                        }
                    }
                    if (isSimilar)
                    {
                        similarCount[i]++;
                        similarMappings.RemoveAt(j);
                        similarCount.RemoveAt(j);
                    }
                    else
                        j++;
                }
            }

            // Takes the largest group's item layout; on a tie, the earliest group wins.
            ushort max = similarCount[0];
            DataMapping similar = similarMappings[0];
            for (int i = 0; i < similarMappings.Count; i++)
            {
                if (max < similarCount[i])
                {
                    max = similarCount[i];
                    similar = similarMappings[i];
                }
            }

            // Size is the average with 0.5 added before truncation: sizes 3 and 4 give (7 + 0.5) /
            // 2 = 3.75, which truncates to 3.
            dataMapping = new DataMapping((ushort)(((allSize + 0.5) / mappings.Length)), minSize, maxSize, useTrash, similar.GUIItems.ToArray(), title.ToArray());
            dataMapping.Changed += DataMapping_Changed;
            InitializeComponent();
        }

        /// <summary>
        /// These are static, so changing them affects every instance and every DataMappingItemUC,
        /// which reads ItemWidth and ItemHeight too.
        /// </summary>
        public static int ItemWidth = 25;
        public static int ItemHeight = 25;
        public static int BorderWidth = 3;
        public static int TitleHeight = 20;

        public void Init(DataMapping dataMapping)
        {
            this.dataMapping = dataMapping;
            dataMapping.Changed += DataMapping_Changed;
            InitializeComponent();
        }

        /// <summary>
        /// Looks for the item, first among the grid items and then in the trash, by the control
        /// reference each DataMappingItemUC stores. Because Redraw creates new controls, only
        /// controls from the latest Redraw match; otherwise the result is null.
        /// </summary>
        public DataMapping.ItemInfo GetItemInfo(DataMappingItemUC itemUC)
        {
            foreach (DataMapping.ItemInfo item in dataMapping.GUIItems)
            {
                if (item.UserControl == itemUC)
                    return item;
            }
            foreach (DataMapping.ItemInfo item in dataMapping.Trash)
            {
                if (item.UserControl == itemUC)
                    return item;
            }
            return null;
        }


        protected void sizeChanged_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;



        }
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (dragged)
            {
                Point p = e.GetPosition(gridCanvas);
                // Rounds the pointer to the nearest cell boundary. ItemWidth / 2 is an integer,
                // 12, so X = 60 gives (60 + 12) / 25 = 2.88, which becomes a size of 2.
                ushort w = (ushort)((p.X + ItemWidth / 2) / ItemWidth);


                dataMapping.Size = w;
                Redraw();
                dragged = false;
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                Mouse.Capture(null);
                base.OnMouseUp(e);
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The control's height is the title row plus one item row plus 2 px.
            this.Height = 2 + TitleHeight + ItemHeight;
            Redraw();
        }

        private void DataMapping_Changed(DataMapping initiator, DataMapping.ItemInfo changedItem)
        {
            if (Changed != null)
                Changed(initiator, changedItem);
            Redraw();
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Redraw();
        }

        private void TrashArea_Drop(object sender, DragEventArgs e)
        {
            // The drag payload is the item control itself, put there by
            // DataMappingItemUC_MouseDown.
            if (!(e.Data.GetData(typeof(DataMappingItemUC)) is DataMappingItemUC itemUC))
                return;
            e.Handled = true;
            // An item already in the trash is ignored, so a drop never adds it twice.
            if (dataMapping.Trash.Contains(itemUC.Item))
                return;
            dataMapping.InsertToTrash(itemUC.Item as DataMapping.Item);
            Redraw();

            return;

        }
        /// <summary>
        /// Rebuilds from scratch. Size 4 gives a canvas of 3·2 + 4·25 = 106 px wide and 3·2 + 20 +
        /// 25 = 51 px tall.
        /// </summary>
        private void Redraw()
        {
            if (dataMapping == null)
                return;

            gridCanvas.Children.Clear();

            gridCanvas.Width = BorderWidth * 2 + dataMapping.Size * ItemWidth;
            gridCanvas.Height = BorderWidth * 2 + TitleHeight + ItemHeight;



            Rectangle rectangle1 = new Rectangle
            {
                Width = BorderWidth,
                Height = TitleHeight,
                StrokeThickness = 0,
                Fill = Brushes.DarkGray
            };
            Canvas.SetLeft(rectangle1, 0);
            Canvas.SetTop(rectangle1, 1);
            gridCanvas.Children.Add(rectangle1);

            Rectangle rectangle2 = new Rectangle
            {
                Width = BorderWidth - 1,
                Height = TitleHeight,
                StrokeThickness = 0,
                Fill = Brushes.DarkGray
            };
            // The right gray cap starts just past the last cell: for Size 4 that is 3 + 100 + 1 =
            // 104.
            Canvas.SetLeft(rectangle2, BorderWidth + dataMapping.Size * ItemWidth + 1);
            Canvas.SetTop(rectangle2, 1);
            gridCanvas.Children.Add(rectangle2);

            //DrawTitles
            for (int i = 0; i < dataMapping.ColumnTitles.Count; i++)
            {
                // Titles past the current Size are not drawn.
                if (i >= dataMapping.Size)
                    break;
                TextBlock result = new TextBlock
                {
                    Text = dataMapping.ColumnTitles[i],
                    Width = ItemWidth - 1,
                    Height = TitleHeight,
                    Margin = new Thickness(1, 0, 1, 0),
                    Foreground = Brushes.White,
                    Background = Brushes.DarkGray,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                gridCanvas.Children.Add(result);
                Canvas.SetLeft(result, BorderWidth + i * ItemWidth);
                Canvas.SetTop(result, 1);
            }


            if (dataMapping.UseTrash)
            {
                trashPanel.Visibility = Visibility.Visible;
                trashArrow.Visibility = Visibility.Visible;
                trashCanvas.Visibility = Visibility.Visible;
            }
            else
            {
                trashPanel.Visibility = Visibility.Collapsed;
                trashArrow.Visibility = Visibility.Collapsed;
                trashCanvas.Visibility = Visibility.Collapsed;
            }


            //Draw vertical lines
            for (int i = 0; i <= dataMapping.Size; i++)
            {
                // Size + 1 separators mark every cell boundary, including both outer edges.
                Line line = new Line
                {
                    X1 = BorderWidth + i * ItemWidth,
                    Y1 = 0,
                    X2 = BorderWidth + i * ItemWidth,
                    Y2 = BorderWidth + TitleHeight + ItemHeight + gridCanvas.Margin.Bottom + BorderWidth,
                    Stroke = Brushes.DarkGray,
                    StrokeThickness = 1
                };
                gridCanvas.Children.Add(line);
            }


            //Draw Items
            foreach (DataMapping.ItemInfo item in dataMapping.GUIItems)
            {
                DataMappingItemUC tmp = new DataMappingItemUC(item);

                // Only items in the grid get a Drop handler; items in the trash can be dragged but
                // are not drop targets.
                tmp.MouseDown += DataMappingItemUC_MouseDown;
                tmp.Drop += DataMappingItemUC_Drop;
                gridCanvas.Children.Add(tmp);

                // Each item is placed at its own cell: Pos 2 lands at 3 + 50 = 53 px.
                Canvas.SetLeft(tmp, BorderWidth + item.Pos * ItemWidth);
                Canvas.SetTop(tmp, BorderWidth + TitleHeight);
            }





            //Draw Trash
            trashPanel.Children.Clear();

            foreach (DataMapping.ItemInfo item in dataMapping.Trash)
            {
                DataMappingItemUC tmp = new DataMappingItemUC(item);

                tmp.MouseDown += DataMappingItemUC_MouseDown;

                trashPanel.Children.Add(tmp);
            }
            // When the control is disabled, everything just built is removed, leaving only the
            // canvas size and the trash visibility.
            if (!IsEnabled)
            {
                gridCanvas.Children.Clear();
                trashPanel.Children.Clear();
            }


        }

        private void DataMappingItemUC_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(!(sender is DataMappingItemUC sourceItemUC))
                return;
            // Selects the item first, then starts a drag whose payload is the item control.
            dataMapping.OnSelectItem(GetItemInfo(sourceItemUC));
            DragDrop.DoDragDrop(this, sender, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
        }

        private void DataMappingItemUC_Drop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(DataMappingItemUC)) is DataMappingItemUC sourceItemUC))
                return;

            if (!(sender is DataMappingItemUC targetItemUC))
                return;


            // Marking the drop handled keeps ancestors' ordinary Drop handlers from also running
            // on it.
            e.Handled = true;
            // A source item from the trash is restored whatever it was dropped on. Otherwise the
            // two items swap, unless the item was dropped on itself.
            if (dataMapping.Trash.Contains(sourceItemUC.Item))
            {
                dataMapping.GetFromTrash(sourceItemUC.Item as DataMapping.Item);
            }
            else
            {
                if (sourceItemUC == targetItemUC)
                    return;
                dataMapping.Swap(sourceItemUC.Item, targetItemUC.Item);
            }
            Redraw();

            return;
        }

        private void GridCanvas_Drop(object sender, DragEventArgs e)
        {
            if (!(e.Data.GetData(typeof(DataMappingItemUC)) is DataMappingItemUC itemUC))
                return;

            e.Handled = true;

            // An item whose title the mapping doesn't report is taken as coming from the trash and
            // is restored. A known item is moved to position 0 and keeps its size.
            if (!dataMapping.Containts(itemUC.Item.Title))
            {
                dataMapping.GetFromTrash(itemUC.Item as DataMapping.Item);
                Redraw();
                return;
            }
            dataMapping.SetItemPosSize(itemUC.Item.Title, 0, itemUC.Item.Size);
            Redraw();
        }
    }
}
